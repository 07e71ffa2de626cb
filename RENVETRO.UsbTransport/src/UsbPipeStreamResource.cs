/*
 * Lets the NModbus RTU master read and write through the host pipe by turning stream calls into
 * pipe Read and Write commands. Each fresh read asks the host for up to 512 bytes from the input
 * pipe. Any bytes beyond what the caller asked for are kept and served by later Read calls before
 * the host is asked again. This class's Read and Write do not consult ReadTimeout and
 * WriteTimeout; the manager sets the transfer timeout on the host. The manager owns this resource
 * and shares it with every connection, so Dispose leaves the client open.
 */
using NModbus.IO;
using RENVETRO.UsbTransport;

namespace RENVETRO.UsbTransport
{
    /// <summary>
    /// Adapts the USB pipe client into an NModbus <see cref="IStreamResource"/>.
    /// Reads and writes Modbus RTU bytes through the USB host pipe.
    /// </summary>
    public sealed class UsbPipeStreamResource : IStreamResource
    {
        private readonly UsbPipeClient _client;

        internal UsbPipeStreamResource(UsbPipeClient client, int readTimeout, int writeTimeout)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            ReadTimeout = readTimeout;
            WriteTimeout = writeTimeout;
        }

        public int InfiniteTimeout => -1;

        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }

        private const int UsbReadBufferSize = 512;
        private int _readBufferOffset;
        private int _readBufferCount;
        private byte[] _readBuffer = Array.Empty<byte>();

        public int Read(byte[] buffer, int offset, int count)
        {
            // If the previous read returned more data than requested,
            // serve from leftover buffer instead of issuing a new read.
            if (_readBufferCount > 0)
            {
                // For example, with 7 leftover bytes and a request for 5, the call returns 5 and
                // leaves 2 bytes, starting 5 further in, for the next call.
                int availableFromBuffer = Math.Min(count, _readBufferCount);
                Buffer.BlockCopy(_readBuffer, _readBufferOffset, buffer, offset, availableFromBuffer);
                _readBufferOffset += availableFromBuffer;
                _readBufferCount -= availableFromBuffer;
                return availableFromBuffer;
            }

            var (status, data) = _client.Read(AldeliaUsbConstants.PipeIn, UsbReadBufferSize);
            
            if (status != 0)
                throw new IOException($"USB read failed: 0x{status:X8}");
                
            // Status 0 with no bytes is raised as a TimeoutException instead of being returned as
            // a zero count.
            if (data.Length == 0)
                throw new TimeoutException("USB read timeout — no data received.");

            int toCopy = Math.Min(count, data.Length);
            Buffer.BlockCopy(data, 0, buffer, offset, toCopy);

            // If the hardware returned more data than the caller asked for,
            // store the leftover for the next Read() call.
            if (data.Length > toCopy)
            {
                // The array returned by the client is kept as the buffer itself, and only the
                // offset and count track the unread part.
                _readBuffer = data;
                _readBufferOffset = toCopy;
                _readBufferCount = data.Length - toCopy;
            }

            return toCopy;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            var (status, _) = _client.Write(AldeliaUsbConstants.PipeOut, buffer.AsSpan(offset, count));
            
            if (status != 0)
                throw new IOException($"USB write failed: 0x{status:X8}");
        }

        public void DiscardInBuffer()
        {
            // Clear any leftover data from a prior large read before the pipe reset.
            _readBufferOffset = 0;
            _readBufferCount = 0;
            // After the local leftovers are cleared, the host is also told to reset the input
            // pipe, and that call's status is not checked.
            _client.ResetPipe(AldeliaUsbConstants.PipeIn);
        }

        public void Dispose()
        {
            // The pipe client is shared — do not dispose it here.
            // The owning UsbModbusConnection disposes its own NModbusHelper.
            // The shared client is disposed by the process manager on shutdown.
        }
    }
}
