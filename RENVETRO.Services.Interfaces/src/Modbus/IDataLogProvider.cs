using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.DB;
using System.Runtime.CompilerServices;
using System.Security;

namespace RENVETRO.Services.Interfaces.Modbus;

/// <summary>
/// Reads and manages device data logs over a given descriptor.
/// </summary>
public interface IDataLogProvider
{
    /// <summary>
    /// Raised whenever a selected log's header record is unreadable - most commonly when the
    /// active data precedes 2018 and carries a sequence number the record type's schema does
    /// not define, which the generated marshaller rejects. The argument is that sequence
    /// number. Informational and optional: an unreadable header drops the log from the
    /// retrieval silently otherwise.
    /// </summary>
    event Action<ushort>? RecordCorrupted;

    /// <summary>
    /// Null startDate or endDate leaves that end of the range open.
    /// </summary>
    Task<DataLog> GetDataLogAsync(ConnectionDescriptor descriptor, string dataLogNumber, DateTime? startDate, DateTime? endDate);

    /// <summary>
    /// Yields one info entry per requested log number as it is read; token stops the enumeration.
    /// </summary>
    IAsyncEnumerable<DataLogInfo> GetDataLogList(ConnectionDescriptor descriptor, CancellationToken token, params byte[] dataLogsNumbers);

    Task<(DateTime startDateTime, DateTime endDateTime)> GetDataLogTimeRange(string dataLogNumber, ConnectionDescriptor descriptor);

    /// <summary>
    /// Returns null when the record has no readable timestamp.
    /// </summary>
    Task<DateTime?> GetRecordTimestampAsync(ConnectionDescriptor descriptor, string dataLogNumber, ushort sequenceNumber, ushort sectionNumber);

    (string dataLogOffset, string dataLogLength, string dataLogChangePosition, string dataLogInstructions, string dataLogReset, string active, string arFileNumber) GetFileOperationIndexes(ConnectionDescriptor descriptor);

    /// <summary>
    /// Writes the log setup to the device, so it needs the authorization password.
    /// </summary>
    Task SetDataLogListAsync(ConnectionDescriptor descriptor, SecureString password, CancellationToken token, IReadOnlyList<DataLogInfo> dataLogInfos);
}
