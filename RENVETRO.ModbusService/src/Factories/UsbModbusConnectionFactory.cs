/*
 * Builds USB Modbus connections from connection descriptors and rejects descriptors whose
 * transport is not a USB config. The legacy overload turns communication parameters into a
 * descriptor and forwards it, so both overloads end in the same creation call.
 */
using ModbusWrapper.Abstractions;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using RENVETRO.DataModels.Config;
using RENVETRO.Services.Interfaces.Connection;
using RENVETRO.UsbTransport;
using Utils;

namespace RENVETRO.ModbusService.Factories;

internal sealed class UsbModbusConnectionFactory : IModbusConnectionFactory
{
    /// <inheritdoc />
    public Task<IModbusConnection?> CreateAsync(ConnectionDescriptor descriptor, CancellationToken token = default)
    {
        if (descriptor.Transport is not UsbTransportConfig cfg)
            throw new ArgumentException("Expected UsbTransportConfig", nameof(descriptor));

        // Milliseconds become whole seconds by integer division, e.g. 2500 ms gives 2 and anything
        // below 1000 ms gives 0.
        return Task.FromResult<IModbusConnection?>(UsbModbusConnection.CreateUsbModbusConnection(
            descriptor.DeviceId,
            (ushort)(descriptor.TimeoutMs / 1000),
            cfg.ProductId,
            NModbusLoggingLevel.None
        ));
    }

    /// <inheritdoc />
    [Obsolete("Use CreateAsync(ConnectionDescriptor) instead")]
    public Task<IModbusConnection?> CreateAsync(
        CommunicationParameters parameters, ushort timeout, CancellationToken token = default)
    {
        var descriptor = CommunicationParametersBridge.ToDescriptor(parameters, CommunicationTypes.Usb);
        // Seconds go back to milliseconds so the round trip keeps the value, e.g. 3 becomes 3000
        // and then 3 again.
        return CreateAsync(descriptor with { TimeoutMs = timeout * 1000u }, token);
    }
}
