using Microsoft.Extensions.Logging.Abstractions;
using ModbusWrapper.Utils;
using RENVETRO.UsbTransport;

namespace RENVETRO.Tests.SerialUsb;

/// <summary>
/// Modbus RTU over USB: the USB transport starts the USB host stand-in (AldeliaUsbHost.exe, beside the tests),
/// which answers as a PM130P meter (stubs/MeterStandIn/PM130P.registers).
/// </summary>
public sealed class UsbModbusConnectionTests : IDisposable
{
    public void Dispose() => UsbHostProcessManager.Instance.Shutdown(TimeSpan.FromSeconds(3));

    [Fact]
    public async Task ReadsTheMeterThroughTheUsbHost()
    {
        using var connection = UsbModbusConnection.CreateUsbModbusConnection(1, 2, loggingLevel: NModbusLoggingLevel.None)!;

        Assert.False(connection.IsClosed);
        Assert.Equal("PM130P", await connection.ReadValueAsync(1000, 1007));
        Assert.Equal(12345678u, await connection.ReadValueAsync<uint>((ushort)1008));
        Assert.Equal(1, new UsbScannerProvider(NullLogger.Instance).GetAttachedDeviceCount());
    }
}
