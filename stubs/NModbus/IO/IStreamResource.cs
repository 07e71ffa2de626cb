// Stand-in for the NModbus package: NModbus.IO.IStreamResource, the byte stream an RTU master talks over.
namespace NModbus.IO
{
    /// <summary>
    /// A duplex byte stream (serial port, USB pipe, socket) that a Modbus transport reads and writes.
    /// </summary>
    public interface IStreamResource : IDisposable
    {
        /// <summary>The timeout value that means "wait forever".</summary>
        int InfiniteTimeout { get; }

        /// <summary>Milliseconds a read may wait before it throws TimeoutException (or IOException).</summary>
        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        /// <summary>Drops bytes received but not yet read; called before every request.</summary>
        void DiscardInBuffer();

        /// <summary>Reads up to count bytes; returns how many were read.</summary>
        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);
    }
}
