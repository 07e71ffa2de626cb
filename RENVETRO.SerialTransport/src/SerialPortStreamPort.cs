using ModbusWrapper.Utils;
using RENVETRO.DataModels.Config;
using Renvetro.Utils;
using RJCP.IO.Ports;

namespace RENVETRO.SerialTransport;

/// <summary>
/// <see cref="ISerialPort"/> over an RJCP <see cref="SerialPortStream"/>, opened with its settings
/// (one stop bit; RTS handshake when asked) when constructed.
/// </summary>
internal sealed class SerialPortStreamPort : ISerialPort
{
    private readonly SerialPortStream _stream;

    public string    PortName { get; }
    public BaudRates BaudRate { get; }
    public byte      DataBits { get; }
    public Parity    Parity   { get; }
    public bool      Rts      { get; }
    public bool      IsOpen   => _stream.IsOpen;

    /// <summary>
    /// Opens the port; the timeout applies to each read and write. An unknown baud rate, a missing or
    /// busy port throws, and nothing stays open.
    /// </summary>
    public SerialPortStreamPort(string portName, BaudRates baudRate, byte dataBits, Parity parity, bool rts, int timeoutMs)
    {
        var baudNumber = SerialPortMapping.ConvertBaudRateToNumber(baudRate)
                         ?? throw new ArgumentOutOfRangeException(nameof(baudRate), baudRate, "Unknown baud rate");

        PortName = portName;
        BaudRate = baudRate;
        DataBits = dataBits;
        Parity   = parity;
        Rts      = rts;

        _stream = new SerialPortStream(portName)
        {
            BaudRate     = baudNumber,
            StopBits     = StopBits.One,
            DataBits     = dataBits,
            Parity       = parity,
            Handshake    = rts ? Handshake.RequestToSend : Handshake.None,
            WriteTimeout = timeoutMs,
            ReadTimeout  = timeoutMs
        };

        try
        {
            _stream.Open();
        }
        catch
        {
            _stream.Dispose();
            throw;
        }
    }

    public NModbusHelper CreateMaster(int timeoutMs, NModbusLoggingLevel loggingLevel) =>
        NModbusHelper.CreateModbusMaster(_stream, timeoutMs, loggingLevel);

    public void Dispose()
    {
        _stream.Close();
        _stream.Dispose();
    }
}
