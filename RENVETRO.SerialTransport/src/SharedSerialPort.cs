using RJCP.IO.Ports;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.DataModels.Config;
using Utils;
using ModbusWrapper.Utils;

namespace RENVETRO.SerialTransport;

/// <summary>
/// Wraps an <see cref="ISerialPort"/> with an <see cref="NModbusHelper"/> and a reference count
/// shared by its users.
/// </summary>
internal sealed class SharedSerialPort : IDisposable
{
    /// <summary>
    /// Owned by this wrapper and disposed with it.
    /// </summary>
    private readonly ISerialPort _port;
    private          int         _refCount;
    private volatile bool        _isDisposed;
    private volatile bool        _isFaulted;

    public NModbusHelper ModbusHelper { get; }

    public string   PortName => _port.PortName;
    public BaudRates BaudRate => _port.BaudRate;
    public byte      DataBits => _port.DataBits;
    public Parity    Parity   => _port.Parity;
    public bool      Rts      => _port.Rts;
    /// <summary>
    /// A faulted or disposed port reports closed even if the underlying port still says open.
    /// </summary>
    public bool      IsOpen   => !_isDisposed && !_isFaulted && _port.IsOpen;
    public bool      IsFaulted => _isFaulted;

    /// <summary>
    /// Marks the port as faulted so it no longer reports itself as open.
    /// The port object is not disposed here.
    /// </summary>
    internal void MarkFaulted() => _isFaulted = true;

    public SharedSerialPort(ISerialPort port, int timeoutMs, NModbusLoggingLevel loggingLevel = NModbusLoggingLevel.Off)
    {
        _port       = port;
        // One master per port is shared by all users of this wrapper.
        ModbusHelper = port.CreateMaster(timeoutMs, loggingLevel);
    }

    /// <summary>True iff every given setting matches this shared port's settings.</summary>
    public bool MatchesConfig(BaudRates baudRate, byte dataBits, Parity parity, bool rts) =>
        BaudRate == baudRate && DataBits == dataBits && Parity == parity && Rts == rts;

    // ── ref-count ─────────────────────────────────────────────────────────────
    public int IncrementRefCount() => Interlocked.Increment(ref _refCount);
    /// <summary>
    /// Callers decide when to dispose from the returned count; this class never disposes itself at
    /// zero.
    /// </summary>
    public int DecrementRefCount() => Interlocked.Decrement(ref _refCount);
    public int RefCount            => Volatile.Read(in _refCount);

    // ── IDisposable ──────────────────────────────────────────────────────────
    public void Dispose()
    {
        // The check and set are not atomic, so two threads calling at once could both dispose.
        if (_isDisposed) return;

        _isDisposed = true;
        ModbusHelper?.Dispose();
        _port.Dispose();
    }
}
