// Meter stand-in: Modbus TCP server (MBAP framing) in front of a Meter.
using System.Net;
using System.Net.Sockets;

namespace MeterStandIn
{
    /// <summary>
    /// Serves a <see cref="Meter"/> over Modbus TCP, any number of clients at once, every unit id.
    /// Start on port 0 to get a free port (see <see cref="Port"/>).
    /// </summary>
    public sealed class ModbusTcpServer : IDisposable
    {
        private readonly Meter _meter;
        private readonly List<TcpClient> _clients = new();
        private readonly CancellationTokenSource _stop = new();
        private TcpListener? _listener;

        public ModbusTcpServer(Meter meter)
        {
            _meter = meter;
        }

        /// <summary>The port listened on.</summary>
        public int Port => ((IPEndPoint)_listener!.LocalEndpoint).Port;

        public void Start(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
            _listener.Start();
            _ = AcceptAsync(_listener);
        }

        /// <summary>Stops listening and drops every client.</summary>
        public void Stop()
        {
            _stop.Cancel();
            _listener?.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Dispose());
                _clients.Clear();
            }
        }

        public void Dispose() => Stop();

        private async Task AcceptAsync(TcpListener listener)
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(_stop.Token).ConfigureAwait(false);
                }
                catch (Exception e) when (e is OperationCanceledException or SocketException or ObjectDisposedException)
                {
                    return;
                }

                lock (_clients)
                {
                    _clients.Add(client);
                }

                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var header = new byte[7];
                while (true)
                {
                    // [transaction id][protocol 0][length][unit id] then length - 1 bytes of PDU.
                    await stream.ReadExactlyAsync(header, _stop.Token).ConfigureAwait(false);
                    var length = header[4] << 8 | header[5];
                    if (header[2] != 0 || header[3] != 0 || length is < 2 or > 254)
                    {
                        return;
                    }

                    var pdu = new byte[length - 1];
                    await stream.ReadExactlyAsync(pdu, _stop.Token).ConfigureAwait(false);
                    var reply = _meter.Process(pdu);
                    var frame = new byte[7 + reply.Length];
                    header.AsSpan(0, 4).CopyTo(frame);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    reply.CopyTo(frame, 7);
                    await stream.WriteAsync(frame, _stop.Token).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (e is EndOfStreamException or IOException or OperationCanceledException or ObjectDisposedException or SocketException)
            {
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }

                client.Dispose();
            }
        }
    }
}
