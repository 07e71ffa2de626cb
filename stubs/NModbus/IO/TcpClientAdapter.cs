// Stand-in for the NModbus package: the stream resource over a connected TcpClient that the Modbus TCP master uses.
using System.Net.Sockets;

namespace NModbus.IO
{
    /// <summary>
    /// Reads and writes the socket of a connected <see cref="TcpClient"/>. The timeouts are the socket's
    /// receive and send timeouts, in milliseconds; 0 waits forever.
    /// </summary>
    public sealed class TcpClientAdapter : IStreamResource
    {
        private readonly TcpClient _tcpClient;

        public TcpClientAdapter(TcpClient tcpClient)
        {
            _tcpClient = tcpClient ?? throw new ArgumentNullException(nameof(tcpClient));
        }

        public int InfiniteTimeout => 0;

        public int ReadTimeout
        {
            get => _tcpClient.ReceiveTimeout;
            set => _tcpClient.ReceiveTimeout = value;
        }

        public int WriteTimeout
        {
            get => _tcpClient.SendTimeout;
            set => _tcpClient.SendTimeout = value;
        }

        /// <summary>A socket keeps no stale request bytes; replies to earlier requests are told apart by transaction id.</summary>
        public void DiscardInBuffer()
        {
        }

        public int Read(byte[] buffer, int offset, int count) => _tcpClient.GetStream().Read(buffer, offset, count);

        public void Write(byte[] buffer, int offset, int count) => _tcpClient.GetStream().Write(buffer, offset, count);

        public void Dispose() => _tcpClient.Dispose();
    }
}
