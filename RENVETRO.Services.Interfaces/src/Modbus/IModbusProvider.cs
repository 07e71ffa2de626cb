/*
 * Device access over Modbus. Every device call receives CommunicationParameters and, in most
 * cases, a CommunicationTypes value. It covers reading data logs, their time ranges and listings,
 * general memory counters, raw register ranges and parameter values. It also covers writing values
 * under password authorization and deleting, positioning or clearing device files and counters.
 * Two events report problems found while reading: a corrupted record identified by a ushort, and a
 * fetched value lying outside its expected range.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using Utils;

namespace RENVETRO.Services.Interfaces.Modbus;

public interface IModbusProvider
{
    event Action<ushort> RecordCorrupted;
	Task<DataLog> GetDataLogAsync(CommunicationParameters communicationParameters, CommunicationTypes communicationTypes,
	                              string dataLogNumber, DateTime? startDate, DateTime? endDate);
	/// <summary>
	/// Data log numbers are passed as params bytes, so callers can list any number of logs. The
	/// token stops the streamed enumeration.
	/// </summary>
	IAsyncEnumerable<DataLogInfo> GetDataLogList(CommunicationParameters cp, CommunicationTypes communicationType, CancellationToken token, params byte[] dataLogsNumbers);
	Task<(DateTime first, DateTime last)> GetDataLogTimeRange(string dataLogNumber, CommunicationParameters cp,
	                                                             CommunicationTypes communicationTypes);
	(string generalCounter, string flushTimer, string timer, string step, string apply, string flush, string close) GetFileOperationIndexes(CommunicationParameters cp);
	Task<(uint totalTransactionGross, uint totalProgramHours)> GetGeneralMemoryInfoAsync(CommunicationParameters cp,
	                                CommunicationTypes communicationType);
	/// <summary>
	/// The range is given as a start address and a register count. The result is typed object
	/// because its shape depends on the register content.
	/// </summary>
	Task<object> GetSingleRangeValueAsync((ushort startAddress, ushort length) range, CommunicationParameters cp,
	                                      CommunicationTypes communicationType, CancellationToken token);
	Task<IEnumerable<ConfigValue>> GetValues(CommunicationParameters cp, CommunicationTypes communicationType,
	                                         IEnumerable<Parameter> queryList, CancellationToken token = default, bool finalize = true);
	/// <summary>
	/// Here finalize defaults to false, while GetValues and SetValues default it to true.
	/// </summary>
	Task<double> PollPtRatioAsync(CommunicationParameters cp, CommunicationTypes communicationType, string dbInstanceModel,
	                              CancellationToken token, bool finalize = false);
	/// <summary>
	/// Returns the device error code together with the register that caused it. ptValue is supplied
	/// alongside the values, and authorization is requested unless withAuthorization is false.
	/// </summary>
	Task<(ushort errorCode, int registerInError)> SetValues(CommunicationParameters cp, CommunicationTypes communicationType,
	                                IEnumerable<ConfigValue> data, double ptValue, SecureString password, 
	                                bool withAuthorization = true, bool finalize = true, CancellationToken token=default);
	Task CleanAuthorizationAsync(CommunicationParameters cp, CommunicationTypes communicationType,
	                             CancellationToken token);
	/// <summary>
	/// Handlers receive the parameter value definition and the raw fetched object, which may be
	/// null.
	/// </summary>
	event Action<ConfigValue, object?> FetchedValueIsOutOfRange;
	Task DeleteFileAsync(string dataLogNumber, CommunicationParameters cp, CommunicationTypes communicationType, SecureString password);
	Task ClearCounterAsync(Parameter parameter, long statisticIndex, CommunicationParameters commParams,
	                       CommunicationTypes protocol,
	                       SecureString password);
	Task ResetFilePositionAsync(string dataLogNumber, CommunicationParameters cp, CommunicationTypes communicationType);
	Task SetFilePositionAsync(ushort recordNumber, string dataLogNumber, CommunicationParameters cp, CommunicationTypes communicationType);
}
