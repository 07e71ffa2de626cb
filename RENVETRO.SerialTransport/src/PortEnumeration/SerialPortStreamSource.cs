/*
 * Adapts the RJCP SerialPortStream port listing to ISerialPortSource, reusing one stream instance,
 * which is created with the source and not opened here, for every call.
 */
using RJCP.IO.Ports;

namespace RENVETRO.SerialTransport.PortEnumeration;

/// <summary>
/// Enumerates serial ports using RJCP SerialPortStream.GetPortNames().
/// </summary>
internal sealed class SerialPortStreamSource : ISerialPortSource
{
    private readonly SerialPortStream _serialPortStream = new();

    public string Name => nameof(SerialPortStream) + "." + nameof(SerialPortStream.GetPortNames);

    public IEnumerable<string> GetPortNames()
        => _serialPortStream.GetPortNames();
}
