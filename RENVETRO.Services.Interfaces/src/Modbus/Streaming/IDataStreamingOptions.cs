using System;
using System.Collections.Generic;

namespace RENVETRO.Services.Interfaces.Modbus.Streaming;

/// <summary>
/// Options for the device data streaming protocol.
/// </summary>
/// <param name="PollCadence">Wall-clock cadence between consecutive polls.</param>
/// <param name="DataRegister">Modbus holding register where the device writes streamed records.</param>
/// <param name="StatusRegister">Modbus holding register the host reads to detect the device's state.</param>
/// <param name="ErrorRegister">Modbus holding register reporting device errors.</param>
/// <param name="FunctionRegister">Modbus holding register where the host writes function commands.</param>
/// <param name="MaxReadyWaitTicks">Upper bound on the number of ticks the host waits for the device to become ready.</param>
/// <param name="PreambleWrites">Ordered collection of initial register writes. Empty when the device requires no preamble.</param>
/// <param name="RecordSuffix">Byte sequence that ends a record. Empty when no suffix is used.</param>
/// <param name="AuthorizationRegister">Modbus holding register used for authorization, or 0 when none is used.</param>
public sealed record DataStreamingOptions(
    TimeSpan PollCadence,
    ushort DataRegister,
    ushort StatusRegister,
    ushort ErrorRegister,
    ushort FunctionRegister,
    int MaxReadyWaitTicks,
    IReadOnlyList<PreambleWrite> PreambleWrites,
    IReadOnlyList<byte> RecordSuffix,
    ushort AuthorizationRegister) : IDataStreamingOptions
{
    /// <summary>
    /// Convenience constructor for callers that have no preamble writes, record suffix or authorization register.
    /// </summary>
    public DataStreamingOptions(
        TimeSpan PollCadence,
        ushort DataRegister,
        ushort StatusRegister,
        ushort ErrorRegister,
        ushort FunctionRegister,
        int MaxReadyWaitTicks)
        : this(PollCadence, DataRegister, StatusRegister, ErrorRegister, FunctionRegister, MaxReadyWaitTicks, Array.Empty<PreambleWrite>(), Array.Empty<byte>(), 0)
    {
    }

    /// <summary>
    /// Convenience constructor for callers that have no authorization register.
    /// </summary>
    public DataStreamingOptions(
        TimeSpan PollCadence,
        ushort DataRegister,
        ushort StatusRegister,
        ushort ErrorRegister,
        ushort FunctionRegister,
        int MaxReadyWaitTicks,
        IReadOnlyList<PreambleWrite> PreambleWrites,
        IReadOnlyList<byte> RecordSuffix)
        : this(PollCadence, DataRegister, StatusRegister, ErrorRegister, FunctionRegister, MaxReadyWaitTicks, PreambleWrites, RecordSuffix, 0)
    {
    }
}

/// <summary>
/// One Modbus preamble write — a single holding-register write.
/// <see cref="Register"/> is the device-side register address;
/// <see cref="Value"/> is the value to write.
/// </summary>
/// <param name="Register">Modbus holding-register address.</param>
/// <param name="Value">16-bit value to write.</param>
public readonly record struct PreambleWrite(
    ushort Register,
    ushort Value);

/// <summary>
/// Options for the device data streaming protocol; see <see cref="DataStreamingOptions"/>.
/// </summary>
public interface IDataStreamingOptions
{
    TimeSpan PollCadence { get; }
    ushort DataRegister { get; }
    ushort StatusRegister { get; }
    ushort ErrorRegister { get; }
    ushort FunctionRegister { get; }
    int MaxReadyWaitTicks { get; }
    IReadOnlyList<PreambleWrite> PreambleWrites { get; }
    IReadOnlyList<byte> RecordSuffix { get; }
    ushort AuthorizationRegister { get; }
}
