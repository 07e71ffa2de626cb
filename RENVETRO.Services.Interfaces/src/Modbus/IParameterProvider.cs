/*
 * Declares the Modbus access used to talk to meters: reading configuration and log values, reading
 * one register range, writing values with optional password authorization, clearing that
 * authorization, and reading the name, serial number and memory figures. Every operation comes in
 * two forms, one addressed by CommunicationParameters plus a CommunicationTypes value and one
 * addressed by a ConnectionDescriptor.
 */
using System.Security;
using ModbusWrapper.Abstractions;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using Utils;

namespace RENVETRO.Services.Interfaces.Modbus;

/// <summary>
/// Meter reads and writes over Modbus, addressed by connection parameters and link type or by a
/// connection descriptor.
/// </summary>
public interface IParameterProvider
{
    /// <summary>
    /// Raised with the value read when it falls outside the parameter's range.
    /// </summary>
    event Action<ConfigValue, object>? FetchedValueIsOutOfRange;

    /// <summary>
    /// Unlike GetValues, this method gives the cancellation token no default.
    /// </summary>
    Task<IEnumerable<LogValue>> GetLogValues(CommunicationParameters cp, CommunicationTypes communicationType, IEnumerable<Parameter> queryList, CancellationToken token, bool finalize = true);

    Task<IEnumerable<ConfigValue>> GetValues(CommunicationParameters cp, CommunicationTypes communicationType, IEnumerable<Parameter> queryList, CancellationToken token = default, bool finalize = true);

    Task<object?> GetSingleRangeValueAsync((ushort, ushort) range, CommunicationParameters cp, CommunicationTypes communicationType, CancellationToken token);

    /// <summary>
    /// The result pairs an exception register with an exception code. withAuthorization must be
    /// given here, while the descriptor overload defaults it to true.
    /// </summary>
    Task<(ushort exceptionRegister, int exceptionCode)> SetValues(CommunicationParameters cp, CommunicationTypes communicationType, IEnumerable<ConfigValue> data, SecureString password, bool withAuthorization, bool finalize = true, CancellationToken token = default, int readTimeoutMs = 1000);

    Task CleanAuthorizationAsync(CommunicationParameters cp, CommunicationTypes communicationType, CancellationToken token);

    /// <summary>
    /// The name and the serial number may each be null independently.
    /// </summary>
    Task<(string? Name, string? SerialNumber)> GetNameAndSerialNumberAsync(CommunicationParameters communicationParameters, CommunicationTypes communicationType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Neither overload of GetGeneralMemoryInfoAsync takes a cancellation token, so a caller cannot
    /// cancel this read.
    /// </summary>
    Task<(ulong memorySize, ulong freeMemory)> GetGeneralMemoryInfoAsync(CommunicationParameters cp, CommunicationTypes communicationType);

    Task<IEnumerable<ConfigValue>> GetValues(ConnectionDescriptor descriptor, IEnumerable<Parameter> queryList, CancellationToken token = default, bool finalize = true);

    Task<object?> GetSingleRangeValueAsync((ushort, ushort) range, ConnectionDescriptor descriptor, CancellationToken token);

    Task<(ushort exceptionRegister, int exceptionCode)> SetValues(ConnectionDescriptor descriptor, IEnumerable<ConfigValue> data, SecureString password, bool withAuthorization = true, bool finalize = true, CancellationToken token = default, int readTimeoutMs = 1000);

    Task CleanAuthorizationAsync(ConnectionDescriptor descriptor, CancellationToken token);

    Task<(string? Name, string? SerialNumber)> GetNameAndSerialNumberAsync(ConnectionDescriptor descriptor, CancellationToken cancellationToken = default);

    Task<(ulong memorySize, ulong freeMemory)> GetGeneralMemoryInfoAsync(ConnectionDescriptor descriptor);
}
