using System.Globalization;
using System.Security;
using Microsoft.Extensions.Logging;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.ConfigService;
using Utils;

namespace RENVETRO.ModbusService;

/// <summary>
/// Reads a meter's data logs and moves, resets and deletes its log files. The registers of the file operations are the
/// model's LogOperationIndexes in the catalogue; a log's name is its DataLogNames entry, and its record fields are the
/// parameters of the chapters of the "FileTransfer" view "DataLogs" named after it, read from the record window at the
/// file position.
/// </summary>
public class DataLogProvider
{
    public const string FileTransferName = "FileTransfer";
    public const string DataLogsViewName = "DataLogs";
    public const string FileNumberOperation = "File number";
    public const string FilePositionOperation = "File position";
    public const string FileResetOperation = "File reset";
    public const string RecordsCountOperation = "Records count";
    public const string FileInstructionsOperation = "File instructions";

    /// <summary>
    /// Written to the file-instructions register: deletes the selected file's records.
    /// </summary>
    private const ushort DeleteFileInstruction = 1;

    internal const ushort AuthorizationRegister = 44378;

    private readonly IConfigProvider _configService;
    private readonly ILogger _loggingService;
    private readonly IModbusConnectionPool _connectionPool;

    public DataLogProvider(IConfigProvider configService, ILogger loggingService, IModbusConnectionPool connectionPool)
    {
        _configService = configService;
        _loggingService = loggingService;
        _connectionPool = connectionPool;
    }

    /// <summary>
    /// The log's records whose time lies in the range (a null bound leaves that end open), in one section.
    /// </summary>
    public async Task<DataLog> GetDataLogAsync(CommunicationParameters cp, CommunicationTypes communicationType,
        string dataLogNumber, DateTime? startDate, DateTime? endDate)
    {
        var name = _configService.GetDataLogName(cp.ModelName, dataLogNumber)
                   ?? throw new ArgumentException($"{cp.ModelName} has no data log {dataLogNumber}.");
        var fields = (_configService.GetAllDataLogSubChapters(FileTransferName, DataLogsViewName, name) ?? [])
            .SelectMany(parameters => parameters).ToArray();
        var windowStart = (ushort)fields.Min(p => p.StartRegister!.Value);
        var windowEnd = (ushort)fields.Max(p => p.EndRegister!.Value);

        return await WithFileAsync(cp, communicationType, dataLogNumber, null, async conn =>
        {
            var section = new Section();
            var count = await conn.ReadValueAsync<ushort>(Register(cp, RecordsCountOperation)).ConfigureAwait(false);
            for (ushort recordNumber = 0; recordNumber < count; recordNumber++)
            {
                await conn.WriteValuesAsync(Register(cp, FilePositionOperation), new ushort[] { recordNumber, 0 }).ConfigureAwait(false);
                var words = await conn.ReadHoldingRegistersAsync(windowStart, windowEnd).ConfigureAwait(false);
                var record = new DataLogRecord(fields.Select(p => new LogValue
                {
                    Parameter = p,
                    Value = Convert.ToString(conn.StackWords(words[(int)(p.StartRegister!.Value - windowStart)..(int)(p.EndRegister!.Value - windowStart + 1)],
                        p.ParameterValType!), CultureInfo.InvariantCulture)
                }));
                if ((startDate is null || record.RecordDateTime >= startDate) && (endDate is null || record.RecordDateTime <= endDate))
                {
                    section.Records.Add(record);
                }
            }

            return new DataLog { Name = name, Sections = [section] };
        }).ConfigureAwait(false);
    }

    public async Task DeleteFileAsync(string dataLogNumber, CommunicationParameters cp, CommunicationTypes communicationType, SecureString password)
    {
        await WithFileAsync(cp, communicationType, dataLogNumber, password, async conn =>
        {
            await conn.WriteValueAsync(Register(cp, FileInstructionsOperation), DeleteFileInstruction).ConfigureAwait(false);
            return true;
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the statistic index to the parameter's register, which clears that statistic of the counter.
    /// </summary>
    public async Task ClearCounterAsync(Parameter parameter, long statisticIndex, CommunicationParameters cp,
        CommunicationTypes communicationType, SecureString password)
    {
        await WithFileAsync(cp, communicationType, null, password, async conn =>
        {
            await conn.WriteValueAsync(checked((ushort)parameter.StartRegister!.Value), checked((ushort)statisticIndex)).ConfigureAwait(false);
            return true;
        }).ConfigureAwait(false);
    }

    public async Task ResetFilePositionAsync(string dataLogNumber, CommunicationParameters cp, CommunicationTypes communicationType)
    {
        await WithFileAsync(cp, communicationType, dataLogNumber, null, async conn =>
        {
            await conn.WriteValueAsync(Register(cp, FileResetOperation), (ushort)1).ConfigureAwait(false);
            return true;
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Moves the file's read position to the record of the section.
    /// </summary>
    public async Task SetFilePositionAsync(ushort recordNumber, string dataLogNumber, CommunicationParameters cp,
        CommunicationTypes communicationType, ushort sectionNumber)
    {
        await WithFileAsync(cp, communicationType, dataLogNumber, null, async conn =>
        {
            await conn.WriteValuesAsync(Register(cp, FilePositionOperation), new[] { recordNumber, sectionNumber }).ConfigureAwait(false);
            return true;
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the operation on a pooled connection, authorized with the password when one is given (a wrong one throws
    /// SecurityException) and with the log file selected when a number is given; the authorization is cleared after.
    /// </summary>
    private async Task<T> WithFileAsync<T>(CommunicationParameters cp, CommunicationTypes communicationType, string? dataLogNumber,
        SecureString? password, Func<IModbusConnection, Task<T>> operation)
    {
        var conn = await _connectionPool.CreateConnection(cp, communicationType, CancellationToken.None).ConfigureAwait(false);
        if (conn?.IsClosed ?? true)
        {
            throw new ModbusWrapperException($"Could not connect to the {cp}");
        }

        try
        {
            if (password is not null)
            {
                conn.SetAuthorization(AuthorizationRegister, ParameterProvider.SecureToInt(password) ?? -1);
                if (await conn.TryAuthorizeAndVerifyAsync().ConfigureAwait(false) == false)
                {
                    throw new SecurityException("Incorrect password.");
                }
            }

            if (dataLogNumber is not null)
            {
                await conn.WriteValueAsync(Register(cp, FileNumberOperation), ushort.Parse(dataLogNumber, CultureInfo.InvariantCulture)).ConfigureAwait(false);
            }

            return await operation(conn).ConfigureAwait(false);
        }
        finally
        {
            if (password is not null && !conn.IsClosed)
            {
                _loggingService.LogTrace("Authorization clearing after a data-log file operation.");
                await conn.CleanAuthorization().ConfigureAwait(false);
            }

            _connectionPool.DisposeConnection(conn);
        }
    }

    private ushort Register(CommunicationParameters cp, string operation) =>
        ushort.Parse(_configService.GetLogOperationIndex(cp.ModelName, operation)
                     ?? throw new InvalidOperationException($"{cp.ModelName} has no register for the data-log operation '{operation}'."),
            CultureInfo.InvariantCulture);
}
