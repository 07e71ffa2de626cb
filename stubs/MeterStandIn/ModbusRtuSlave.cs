// Meter stand-in: Modbus RTU slave (CRC-16 framing) in front of a Meter, on a serial port or any stream.
namespace MeterStandIn
{
    /// <summary>
    /// Answers Modbus RTU frames [unit][pdu][CRC low][CRC high] addressed to the meter's unit id.
    /// </summary>
    public sealed class ModbusRtuSlave
    {
        private readonly Meter _meter;

        public ModbusRtuSlave(Meter meter)
        {
            _meter = meter;
        }

        /// <summary>
        /// The reply frame to one request frame; null, as a slave on a bus stays silent, when the frame is for
        /// another unit or its CRC does not match.
        /// </summary>
        public byte[]? HandleFrame(byte[] frame)
        {
            if (frame.Length < 4 || Crc16(frame, frame.Length - 2) != (frame[^2] | frame[^1] << 8) || frame[0] != _meter.UnitId)
            {
                return null;
            }

            var reply = _meter.Process(frame[1..^2]);
            var result = new byte[reply.Length + 3];
            result[0] = frame[0];
            reply.CopyTo(result, 1);
            var crc = Crc16(result, result.Length - 2);
            result[^2] = (byte)crc;
            result[^1] = (byte)(crc >> 8);
            return result;
        }

        /// <summary>
        /// Serves a serial stream until cancelled. A request ends when its length is complete (FC 03 and FC 16)
        /// or, for any other, at a pause of 50 ms.
        /// </summary>
        public void Serve(Stream port, CancellationToken token)
        {
            port.ReadTimeout = 50;
            var buffer = new List<byte>();
            var chunk = new byte[256];
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var read = port.Read(chunk, 0, chunk.Length);
                    buffer.AddRange(chunk.AsSpan(0, read));
                }
                catch (TimeoutException)
                {
                    Answer(port, buffer, buffer.Count);
                    continue;
                }

                var length = buffer.Count < 2 ? 0 : buffer[1] switch
                {
                    3 => 8,
                    16 when buffer.Count >= 7 => 9 + buffer[6],
                    _ => 0
                };
                if (length > 0 && buffer.Count >= length)
                {
                    Answer(port, buffer, length);
                }
            }
        }

        private void Answer(Stream port, List<byte> buffer, int length)
        {
            if (length == 0)
            {
                return;
            }

            var reply = HandleFrame(buffer.GetRange(0, length).ToArray());
            buffer.RemoveRange(0, length);
            if (reply != null)
            {
                port.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>CRC-16/MODBUS (reflected polynomial 0xA001, start 0xFFFF) of the first count bytes.</summary>
        public static ushort Crc16(byte[] data, int count)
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
}
