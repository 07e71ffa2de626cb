using ModbusWrapper.Abstractions;
using ModbusWrapper.Implementation;
using ModbusWrapper.Interfaces;
using ModbusWrapper.Utils;
using RENVETRO.DataModels.Config;
using Renvetro.Utils;
using RJCP.IO.Ports;

namespace RENVETRO.SerialTransport;

/// <summary>
/// Modbus RTU connection to one device on a serial port. Connections to devices on the same port share
/// the port and its Modbus master through <see cref="SerialPortManager"/>; each keeps its own device id.
/// </summary>
public sealed class SerialModbusConnection : ModbusConnectionBase
{
    private SharedSerialPort _sharedPort;

    private SerialModbusConnection(SharedSerialPort sharedPort, byte deviceId)
    {
        _sharedPort    = sharedPort;
        _modbusHelper  = sharedPort.ModbusHelper;
        _deviceAddress = deviceId;
    }

    /// <summary>
    /// Opens (or shares) the port with these settings; the timeout, in seconds, applies to each read
    /// and write. A missing or busy port throws.
    /// </summary>
    public static IModbusConnection? CreateSerialModbusConnection(string portName, BaudRates baudRate, byte dataBits,
        Parity parity, byte deviceId, bool rts, int timeoutSeconds, NModbusLoggingLevel loggingLevel)
    {
        var sharedPort = SerialPortManager.Instance.Acquire(
            portName, baudRate, dataBits, parity, rts, timeoutSeconds * SerialConstants.TimeoutMultiplierMs, loggingLevel);
        return new SerialModbusConnection(sharedPort, deviceId);
    }

    public override bool IsClosed => _isDisposed || !_sharedPort.IsOpen;

    /// <summary>
    /// Gets whether the underlying port is still usable.
    /// </summary>
    public bool IsHealthy => !IsClosed;

    /// <summary>
    /// The port name.
    /// </summary>
    public override string GetAddress() => _sharedPort.PortName;

    /// <summary>
    /// The baud rate, as a number.
    /// </summary>
    public override string GetPort() => SerialPortMapping.ConvertBaudRateToNumber(_sharedPort.BaudRate)?.ToString();

    /// <summary>
    /// Same port, baud rate and device id.
    /// </summary>
    public override bool Equals(ConnectionDescriptor? descriptor)
    {
        return descriptor?.Transport is SerialTransportConfig serialConfig
               && string.Equals(serialConfig.PortName, _sharedPort.PortName, StringComparison.OrdinalIgnoreCase)
               && serialConfig.BaudRate == _sharedPort.BaudRate
               && descriptor.DeviceId == _deviceAddress;
    }

    [Obsolete("Use Equals(ConnectionDescriptor) instead")]
    public override bool Equals(Utils.CommunicationParameters? cp) =>
        cp is not null &&
        string.Equals(cp.PortName, _sharedPort.PortName, StringComparison.OrdinalIgnoreCase) &&
        cp.BaudRate == _sharedPort.BaudRate &&
        cp.DeviceConnectionId == _deviceAddress;

    public override bool Equals(object obj) => base.Equals(obj);

    public override int GetHashCode() => base.GetHashCode();

    public override string ToString() => $"Serial:{GetAddress()}:{_sharedPort.BaudRate}:{_deviceAddress}";

    /// <summary>
    /// Releases this connection's share of the port; the shared master is not disposed here, the last
    /// connection on the port closes both.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;

        _isDisposed   = true;
        _modbusHelper = null;
        SerialPortManager.Instance.Release(_sharedPort);
    }
}
