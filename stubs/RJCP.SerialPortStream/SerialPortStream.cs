// Stand-in for the RJCP.SerialPortStream package (namespace RJCP.IO.Ports): the members RENVETRO calls,
// handing each one on to System.IO.Ports.SerialPort, which also works on Linux (/dev/tty*, pseudo-terminals).
using System.IO.Ports;

namespace RJCP.IO.Ports
{
    /// <summary>Parity bit; the values are those of System.IO.Ports.Parity.</summary>
    public enum Parity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }

    /// <summary>Stop bits; the value is that of System.IO.Ports.StopBits.</summary>
    public enum StopBits
    {
        One = 1
    }

    /// <summary>Flow control; the values are those of System.IO.Ports.Handshake.</summary>
    public enum Handshake
    {
        None = 0,
        RequestToSend = 2
    }

    /// <summary>
    /// A serial port opened by name, read and written as a byte stream.
    /// </summary>
    public class SerialPortStream : IDisposable
    {
        private readonly SerialPort _port;

        public SerialPortStream()
        {
            _port = new SerialPort();
        }

        public SerialPortStream(string port)
        {
            _port = new SerialPort(port);
        }

        public string PortName { get => _port.PortName; set => _port.PortName = value; }
        public int BaudRate { get => _port.BaudRate; set => _port.BaudRate = value; }
        public int DataBits { get => _port.DataBits; set => _port.DataBits = value; }
        public Parity Parity { get => (Parity)_port.Parity; set => _port.Parity = (System.IO.Ports.Parity)value; }
        public StopBits StopBits { get => (StopBits)_port.StopBits; set => _port.StopBits = (System.IO.Ports.StopBits)value; }
        public Handshake Handshake { get => (Handshake)_port.Handshake; set => _port.Handshake = (System.IO.Ports.Handshake)value; }
        /// <summary>Milliseconds; -1 waits forever. A read that times out throws TimeoutException.</summary>
        public int ReadTimeout { get => _port.ReadTimeout; set => _port.ReadTimeout = value; }
        public int WriteTimeout { get => _port.WriteTimeout; set => _port.WriteTimeout = value; }
        public bool IsOpen => _port.IsOpen;

        /// <summary>Names of the serial ports on this machine.</summary>
        public string[] GetPortNames() => SerialPort.GetPortNames();

        public void Open() => _port.Open();

        public void Close() => _port.Close();

        public int Read(byte[] buffer, int offset, int count) => _port.Read(buffer, offset, count);

        public void Write(byte[] buffer, int offset, int count) => _port.Write(buffer, offset, count);

        public void DiscardInBuffer() => _port.DiscardInBuffer();

        public void Dispose() => _port.Dispose();
    }
}
