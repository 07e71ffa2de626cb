/*
 * Opens TCP Modbus connections from a descriptor carrying a TCP transport config, passing the port
 * as text and the timeout in whole seconds. The obsolete overload bridges legacy parameters into a
 * descriptor and reuses that path.
 */
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.TcpTransport;
using Utils;

namespace RENVETRO.ModbusService.Factories;

internal sealed class TcpModbusConnectionFactory : IModbusConnectionFactory
{
    /// <inheritdoc />
    public async Task<IModbusConnection?> CreateAsync(ConnectionDescriptor descriptor, CancellationToken token = default)
    {
        // A descriptor without a TCP transport config is rejected before any connection is
        // attempted.
        if (descriptor.Transport is not TcpTransportConfig cfg)
            throw new ArgumentException("Expected TcpTransportConfig", nameof(descriptor));

        // Integer division truncates the timeout, so 2500 ms becomes 2 s and anything under 1000
        // ms becomes 0.
        return await TcpModbusConnection.CreateTcpModbusConnection(
            cfg.Address,
            cfg.Port.ToString(),
            descriptor.DeviceId,
            (ushort)(descriptor.TimeoutMs / 1000),
            token,
            NModbusLoggingLevel.None
        ).ConfigureAwait(false);
    }

    /// <inheritdoc />
    [Obsolete("Use CreateAsync(ConnectionDescriptor) instead")]
    public async Task<IModbusConnection?> CreateAsync(
        CommunicationParameters parameters, ushort timeout, CancellationToken token = default)
    {
        // Seconds round-trip unchanged, e.g. 5 becomes 5000 ms and back to 5.
        var descriptor = CommunicationParametersBridge.ToDescriptor(parameters, CommunicationTypes.Tcp);
        // The seconds timeout replaces whatever timeout the bridged descriptor carried.
        return await CreateAsync(descriptor with { TimeoutMs = timeout * 1000u }, token).ConfigureAwait(false);
    }
}
