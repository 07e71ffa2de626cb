/*
 * Builds serial Modbus connections from a connection descriptor whose transport must be a serial
 * config, taking data bits and parity from the config's data-format text. The obsolete overload
 * turns legacy communication parameters into a descriptor and passes it through the descriptor
 * overload, so both entry points share one construction path.
 */
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using RENVETRO.DataModels.Config;
using RENVETRO.SerialTransport;
using RENVETRO.Services.Interfaces.Connection;
using T4Utils;
using Utils;

namespace RENVETRO.ModbusService.Factories;

/// <summary>
/// Holds no state, so one instance can serve any number of calls.
/// </summary>
internal sealed class SerialModbusConnectionFactory : IModbusConnectionFactory
{
    /// <inheritdoc />
    public Task<IModbusConnection?> CreateAsync(ConnectionDescriptor descriptor, CancellationToken token = default)
    {
        // Each factory handles one transport type, and a mismatched config is a caller error.
        if (descriptor.Transport is not SerialTransportConfig cfg)
            throw new ArgumentException("Expected SerialTransportConfig", nameof(descriptor));

        // The connection is built synchronously and wrapped in a completed task; the millisecond
        // timeout is divided by the serial multiplier and cast to int, which truncates.
        return Task.FromResult<IModbusConnection?>(
            SerialModbusConnection.CreateSerialModbusConnection(
                cfg.PortName,
                cfg.BaudRate,
                ModbusMapParser.ParseDataBitsFromDataFormat(cfg.DataFormat),
                ModbusMapParser.ParseParityFromDataFormat(cfg.DataFormat),
                descriptor.DeviceId,
                cfg.RtsMode,
                (int)(descriptor.TimeoutMs / SerialConstants.TimeoutMultiplierMs),
                NModbusLoggingLevel.None
            ));
    }

    /// <inheritdoc />
    [Obsolete("Use CreateAsync(ConnectionDescriptor) instead")]
    public Task<IModbusConnection?> CreateAsync(
        CommunicationParameters parameters, ushort timeout, CancellationToken token = default)
    {
        // Routing through the descriptor overload keeps its transport type check in force for
        // legacy callers.
        var descriptor = CommunicationParametersBridge.ToDescriptor(parameters, CommunicationTypes.Serial);
        // The timeout given in seconds is turned into milliseconds to match the descriptor.
        return CreateAsync(descriptor with { TimeoutMs = timeout * 1000u }, token);
    }
}
