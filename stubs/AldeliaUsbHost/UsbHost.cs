// USB host stand-in: the pipe server and its commands (protocol at the top of Program.cs).
using System.Buffers.Binary;
using System.IO.Pipes;
using MeterStandIn;

namespace AldeliaUsbHost
{
    /// <summary>
    /// Serves the pipe protocol of AldeliaUsbHost.exe with one attached meter behind it.
    /// </summary>
    public sealed class UsbHost
    {
        private const ushort VendorId = 0x1204;
        private const ushort ProductId = 0x0010;
        private const byte RspOk = 0x81;
        private const byte RspError = 0x82;
        private const uint TransferTimeout = 0x20000015;
        /// <summary>Any non-zero status is a failure to the client.</summary>
        private const uint NoDevice = 1;
        private const int MaxInnerLength = 2 + 8192;

        private readonly ModbusRtuSlave _meter;
        private int _clients;
        private bool _served;
        private long _idleSinceTicks = Environment.TickCount64;

        public UsbHost(ModbusRtuSlave meter)
        {
            _meter = meter;
        }

        /// <summary>
        /// Accepts clients on the pipe until none has been connected for the idle time (before the first
        /// client: the start time).
        /// </summary>
        public async Task RunAsync(string pipeName, TimeSpan start, TimeSpan idle)
        {
            using var stop = new CancellationTokenSource();
            var watch = Task.Run(async () =>
            {
                while (Volatile.Read(ref _clients) > 0 || Environment.TickCount64 - Interlocked.Read(ref _idleSinceTicks)
                       < (Volatile.Read(ref _served) ? idle : start).TotalMilliseconds)
                {
                    await Task.Delay(100);
                }

                stop.Cancel();
            });

            while (!stop.IsCancellationRequested)
            {
                var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await server.WaitForConnectionAsync(stop.Token);
                }
                catch (OperationCanceledException)
                {
                    await server.DisposeAsync();
                    break;
                }

                Interlocked.Increment(ref _clients);
                Volatile.Write(ref _served, true);
                _ = Task.Run(() =>
                {
                    try
                    {
                        using (server)
                        {
                            Serve(server);
                        }
                    }
                    catch (IOException)
                    {
                        // The client went away in the middle of a message.
                    }
                    finally
                    {
                        Interlocked.Exchange(ref _idleSinceTicks, Environment.TickCount64);
                        Interlocked.Decrement(ref _clients);
                    }
                });
            }

            await watch;
        }

        /// <summary>
        /// Answers one client's commands until it disconnects.
        /// </summary>
        private void Serve(Stream pipe)
        {
            var initialized = false;
            var pending = Array.Empty<byte>();
            var header = new byte[4];
            while (ReadExact(pipe, header))
            {
                var length = BinaryPrimitives.ReadUInt32LittleEndian(header);
                if (length is < 2 or > MaxInnerLength)
                {
                    return;
                }

                var inner = new byte[length];
                if (!ReadExact(pipe, inner))
                {
                    return;
                }

                var (tag, seq) = (inner[0], inner[1]);
                var payload = inner.AsSpan(2);
                byte[] data = [];
                var status = 0u;
                var error = false;
                switch (tag)
                {
                    case 0x01:
                        var vid = BinaryPrimitives.ReadUInt16LittleEndian(payload);
                        var pid = BinaryPrimitives.ReadUInt16LittleEndian(payload[2..]);
                        initialized = vid == VendorId && pid is 0 or ProductId;
                        status = initialized ? 0 : NoDevice;
                        break;
                    case 0x02 when initialized:
                        pending = _meter.HandleFrame(payload[4..].ToArray()) ?? [];
                        data = UInt32(payload.Length - 4);
                        break;
                    case 0x03 when initialized && pending.Length > 0:
                        var count = Math.Min(pending.Length, (int)BinaryPrimitives.ReadUInt32LittleEndian(payload[4..]));
                        data = [.. UInt32(count), .. pending[..count]];
                        pending = pending[count..];
                        break;
                    case 0x03:
                        (error, status) = (true, initialized ? TransferTimeout : NoDevice);
                        break;
                    case 0x04:
                        pending = [];
                        break;
                    case 0x05:
                    case 0x08:
                        break;
                    case 0x06:
                        data = [initialized ? (byte)1 : (byte)0];
                        break;
                    case 0x07:
                        initialized = false;
                        break;
                    case 0x09:
                        data = initialized ? [.. UInt32(1), (byte)ProductId, (byte)(ProductId >> 8), 0, 0, .. UInt32(0)] : UInt32(0);
                        break;
                    default:
                        (error, status) = (true, NoDevice);
                        break;
                }

                byte[] reply = [.. UInt32(2 + 4 + data.Length), error ? RspError : RspOk, seq, .. UInt32((int)status), .. data];
                pipe.Write(reply);
                pipe.Flush();
            }
        }

        private static byte[] UInt32(int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(bytes, (uint)value);
            return bytes;
        }

        /// <summary>Fills the buffer; false when the client closed the pipe first.</summary>
        private static bool ReadExact(Stream pipe, byte[] buffer)
        {
            var total = 0;
            while (total < buffer.Length)
            {
                var read = pipe.Read(buffer, total, buffer.Length - total);
                if (read == 0)
                {
                    return false;
                }

                total += read;
            }

            return true;
        }
    }
}
