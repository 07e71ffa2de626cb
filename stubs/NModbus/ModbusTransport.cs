// Stand-in for the NModbus package: the transports under a master. Modbus RTU frames over a stream resource
// ([slave][pdu][CRC-16 low, high]) and Modbus TCP frames over a socket (MBAP header [transaction][0][length][unit][pdu]),
// one transaction at a time, with retries.
using System.IO;
using NModbus.IO;

namespace NModbus
{
    public interface IModbusTransport : IDisposable
    {
        /// <summary>How many times a request is sent again after a timeout or a broken reply (default 3).</summary>
        int Retries { get; set; }

        /// <summary>Pause before a retry, and before asking a busy slave again (default 250 ms).</summary>
        int WaitToRetryMilliseconds { get; set; }

        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        IStreamResource StreamResource { get; }
    }

    internal abstract class ModbusTransport : IModbusTransport
    {
        private const byte Acknowledge = 5;
        private const byte SlaveDeviceBusy = 6;

        private readonly object _syncLock = new object();

        protected ModbusTransport(IStreamResource streamResource, IModbusLogger logger)
        {
            StreamResource = streamResource ?? throw new ArgumentNullException(nameof(streamResource));
            Logger = logger;
        }

        public int Retries { get; set; } = 3;

        public int WaitToRetryMilliseconds { get; set; } = 250;

        public int ReadTimeout
        {
            get => StreamResource.ReadTimeout;
            set => StreamResource.ReadTimeout = value;
        }

        public int WriteTimeout
        {
            get => StreamResource.WriteTimeout;
            set => StreamResource.WriteTimeout = value;
        }

        public IStreamResource StreamResource { get; }

        protected IModbusLogger Logger { get; }

        /// <summary>
        /// Sends a request PDU (function code first) to one slave and returns its reply PDU.
        /// Timeouts, I/O faults and broken frames send the request again, up to <see cref="Retries"/> times;
        /// a busy slave is asked again, an acknowledging slave is waited for; any other exception reply
        /// throws <see cref="SlaveException"/>.
        /// </summary>
        internal byte[] UnicastMessage(byte slaveAddress, byte[] requestPdu)
        {
            lock (_syncLock)
            {
                var attempt = 1;
                var busy = 0;
                while (true)
                {
                    try
                    {
                        WriteRequest(slaveAddress, requestPdu);
                        var acknowledged = 0;
                        while (true)
                        {
                            var reply = ReadResponse(slaveAddress, requestPdu[0]);
                            if ((reply[0] & 0x80) == 0)
                            {
                                return reply;
                            }

                            if (reply[1] == Acknowledge && acknowledged++ < Retries)
                            {
                                // The slave took the request and answers later: read again.
                                Thread.Sleep(WaitToRetryMilliseconds);
                                continue;
                            }

                            if (reply[1] == SlaveDeviceBusy && busy++ < Retries)
                            {
                                Logger.Log(LoggingLevel.Warning, $"Slave {slaveAddress} is busy; asking again.");
                                Thread.Sleep(WaitToRetryMilliseconds);
                                break;
                            }

                            throw new SlaveException(slaveAddress, reply[0], reply[1]);
                        }
                    }
                    catch (Exception e) when (e is TimeoutException || e is IOException || e is FormatException)
                    {
                        if (attempt++ > Retries)
                        {
                            throw;
                        }

                        Logger.Log(LoggingLevel.Warning, $"{e.GetType().Name}: {e.Message} Retry {attempt - 1} of {Retries}.");
                        Thread.Sleep(WaitToRetryMilliseconds);
                    }
                }
            }
        }

        protected abstract void WriteRequest(byte slaveAddress, byte[] requestPdu);

        /// <summary>Reads one reply frame and returns its PDU (function code first).</summary>
        protected abstract byte[] ReadResponse(byte slaveAddress, byte functionCode);

        /// <summary>Reads exactly count bytes; a stream that ends first is an I/O fault.</summary>
        protected byte[] Read(int count)
        {
            var buffer = new byte[count];
            var done = 0;
            while (done < count)
            {
                var read = StreamResource.Read(buffer, done, count - done);
                if (read == 0)
                {
                    throw new IOException("The stream ended before the reply was complete.");
                }

                done += read;
            }

            return buffer;
        }

        protected void LogFrame(string direction, byte[] frame)
        {
            if (Logger.ShouldLog(LoggingLevel.Trace))
            {
                Logger.Log(LoggingLevel.Trace, $"{direction}: {BitConverter.ToString(frame)}");
            }
        }

        public void Dispose() => StreamResource.Dispose();
    }

    /// <summary>Modbus RTU: [slave][pdu][CRC-16/MODBUS low byte][high byte].</summary>
    internal sealed class ModbusRtuTransport : ModbusTransport
    {
        public ModbusRtuTransport(IStreamResource streamResource, IModbusLogger logger) : base(streamResource, logger)
        {
        }

        protected override void WriteRequest(byte slaveAddress, byte[] requestPdu)
        {
            var frame = new byte[requestPdu.Length + 3];
            frame[0] = slaveAddress;
            requestPdu.CopyTo(frame, 1);
            var crc = Crc16(frame, frame.Length - 2);
            frame[^2] = (byte)crc;
            frame[^1] = (byte)(crc >> 8);

            // Bytes left from an earlier, abandoned reply would be taken for this one.
            StreamResource.DiscardInBuffer();
            LogFrame("TX", frame);
            StreamResource.Write(frame, 0, frame.Length);
        }

        protected override byte[] ReadResponse(byte slaveAddress, byte functionCode)
        {
            // Slave, function code and two more bytes tell how long the rest is: an exception reply has
            // one byte more, a read reply its byte count plus one, a write reply four.
            var head = Read(4);
            int rest;
            if ((head[1] & 0x80) != 0)
            {
                rest = 1;
            }
            else if (head[1] == 3)
            {
                rest = head[2] + 1;
            }
            else if (head[1] == 16)
            {
                rest = 4;
            }
            else
            {
                throw new IOException($"Reply with unexpected function code 0x{head[1]:X2}.");
            }

            var frame = new byte[4 + rest];
            head.CopyTo(frame, 0);
            Read(rest).CopyTo(frame, 4);
            LogFrame("RX", frame);

            if (Crc16(frame, frame.Length - 2) != (ushort)(frame[^2] | frame[^1] << 8))
            {
                throw new IOException("The CRC of the reply does not match its bytes.");
            }

            if (frame[0] != slaveAddress)
            {
                throw new IOException($"Reply from slave {frame[0]} to a request for slave {slaveAddress}.");
            }

            if ((frame[1] & 0x7F) != functionCode)
            {
                throw new IOException($"Reply with function code 0x{frame[1]:X2} to a request with 0x{functionCode:X2}.");
            }

            return frame[1..^2];
        }

        /// <summary>CRC-16/MODBUS (reflected polynomial 0xA001, start 0xFFFF) of the first count bytes.</summary>
        internal static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }
    }

    /// <summary>Modbus TCP: MBAP header [transaction id][protocol 0][length][unit id] before the PDU.</summary>
    internal sealed class ModbusIpTransport : ModbusTransport
    {
        private ushort _transactionId;

        public ModbusIpTransport(IStreamResource streamResource, IModbusLogger logger) : base(streamResource, logger)
        {
        }

        protected override void WriteRequest(byte slaveAddress, byte[] requestPdu)
        {
            _transactionId++;
            var length = requestPdu.Length + 1;
            var frame = new byte[requestPdu.Length + 7];
            frame[0] = (byte)(_transactionId >> 8);
            frame[1] = (byte)_transactionId;
            frame[4] = (byte)(length >> 8);
            frame[5] = (byte)length;
            frame[6] = slaveAddress;
            requestPdu.CopyTo(frame, 7);
            LogFrame("TX", frame);
            StreamResource.Write(frame, 0, frame.Length);
        }

        protected override byte[] ReadResponse(byte slaveAddress, byte functionCode)
        {
            while (true)
            {
                var header = Read(7);
                var transactionId = (ushort)(header[0] << 8 | header[1]);
                var length = header[4] << 8 | header[5];
                if (header[2] != 0 || header[3] != 0 || length < 2 || length > 254)
                {
                    throw new IOException("The reply is no Modbus TCP frame.");
                }

                var pdu = Read(length - 1);
                LogFrame("RX", [.. header, .. pdu]);

                // A late reply to an earlier request that timed out is dropped.
                if (transactionId != _transactionId)
                {
                    continue;
                }

                if (header[6] != slaveAddress)
                {
                    throw new IOException($"Reply from unit {header[6]} to a request for unit {slaveAddress}.");
                }

                if ((pdu[0] & 0x7F) != functionCode)
                {
                    throw new IOException($"Reply with function code 0x{pdu[0]:X2} to a request with 0x{functionCode:X2}.");
                }

                return pdu;
            }
        }
    }
}
