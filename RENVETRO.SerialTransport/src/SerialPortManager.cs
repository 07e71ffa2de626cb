using ModbusWrapper.Utils;
using RENVETRO.DataModels.Config;
using RJCP.IO.Ports;

namespace RENVETRO.SerialTransport;

/// <summary>
/// Process singleton holding one <see cref="SharedSerialPort"/> per port name, so every connection to a
/// device on that port shares one open port and one Modbus master.
/// </summary>
internal sealed class SerialPortManager
{
    private static readonly Lazy<SerialPortManager> _lazy = new(() => new SerialPortManager());

    public static SerialPortManager Instance => _lazy.Value;

    private readonly Dictionary<string, SharedSerialPort> _ports = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _lock = new();

    private SerialPortManager()
    {
    }

    /// <summary>
    /// Returns the open shared port with these settings, opening it on first use, and counts one more
    /// user. A port still used with other settings is refused.
    /// </summary>
    public SharedSerialPort Acquire(string portName, BaudRates baudRate, byte dataBits, Parity parity, bool rts,
        int timeoutMs, NModbusLoggingLevel loggingLevel)
    {
        lock (_lock)
        {
            if (_ports.TryGetValue(portName, out var shared))
            {
                if (shared.IsOpen && shared.MatchesConfig(baudRate, dataBits, parity, rts))
                {
                    shared.IncrementRefCount();
                    return shared;
                }

                if (shared.IsOpen && shared.RefCount > 0)
                {
                    throw new InvalidOperationException(
                        $"Port {portName} is in use with other settings by {shared.RefCount} connection(s).");
                }

                // Closed, faulted or unused: it makes way for the new settings.
                _ports.Remove(portName);
                if (shared.RefCount <= 0) shared.Dispose();
            }

            shared = new SharedSerialPort(
                new SerialPortStreamPort(portName, baudRate, dataBits, parity, rts, timeoutMs), timeoutMs, loggingLevel);
            shared.IncrementRefCount();
            _ports[portName] = shared;
            return shared;
        }
    }

    /// <summary>
    /// Counts one user less; the last one closes the port.
    /// </summary>
    public void Release(SharedSerialPort shared)
    {
        lock (_lock)
        {
            if (shared.DecrementRefCount() > 0) return;

            if (_ports.TryGetValue(shared.PortName, out var current) && ReferenceEquals(current, shared))
            {
                _ports.Remove(shared.PortName);
            }

            shared.Dispose();
        }
    }

    /// <summary>
    /// A port that failed (e.g. unplugged) is marked faulted, so its connections report closed, and is
    /// forgotten; the next use opens it anew. Its last user closes it.
    /// </summary>
    public void HandlePortFault(string portName)
    {
        lock (_lock)
        {
            if (!_ports.Remove(portName, out var shared)) return;

            shared.MarkFaulted();
            if (shared.RefCount <= 0) shared.Dispose();
        }
    }
}
