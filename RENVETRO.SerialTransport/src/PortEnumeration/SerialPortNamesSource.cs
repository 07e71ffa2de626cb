using System.IO.Ports;

namespace RENVETRO.SerialTransport.PortEnumeration;

/// <summary>
/// Platform-native serial port enumeration via <see cref="SerialPort"/>.
/// </summary>
internal sealed class SerialPortNamesSource : ISerialPortSource
{
    public string Name => nameof(SerialPort) + "." + nameof(SerialPort.GetPortNames);

    /// <summary>
    /// Names from this source may carry trailing nul characters, which the enumerator strips.
    /// </summary>
    public IEnumerable<string> GetPortNames()
        => System.IO.Ports.SerialPort.GetPortNames();
}
