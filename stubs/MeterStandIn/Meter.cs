// Meter stand-in: the meter's registers, password lock and Modbus request handling (see Program.cs for the
// register file and the behaviour).
using System.Globalization;
using System.Text.RegularExpressions;

namespace MeterStandIn
{
    /// <summary>
    /// The holding registers of one meter and its answers to Modbus request PDUs (FC 03 and FC 16).
    /// Safe to use from several connections at once.
    /// </summary>
    public sealed class Meter
    {
        private const byte IllegalFunction = 1;
        private const byte IllegalDataAddress = 2;
        private const byte IllegalDataValue = 3;

        private readonly Dictionary<int, ushort> _registers = new();
        private readonly object _lock = new();
        private bool _unlocked;

        /// <summary>Unit id answered on a serial line.</summary>
        public byte UnitId { get; set; } = 1;

        /// <summary>The meter's password; null leaves writes open.</summary>
        public int? Password { get; set; }

        /// <summary>First of the two registers of the authorization register.</summary>
        public ushort? AuthRegister { get; set; }

        /// <summary>The meter's data-log files; null when the register file names none.</summary>
        public DataLogFiles? DataLogs { get; set; }

        private bool IsLocked => Password.HasValue && !_unlocked;

        /// <summary>Sets registers from address on.</summary>
        public void SetWords(ushort address, params ushort[] words)
        {
            lock (_lock)
            {
                for (var i = 0; i < words.Length; i++)
                {
                    _registers[address + i] = words[i];
                }
            }
        }

        /// <summary>Reads the register file at path.</summary>
        public static Meter Load(string path) => Parse(File.ReadAllText(path));

        /// <summary>Reads a register file's text.</summary>
        public static Meter Parse(string text)
        {
            var meter = new Meter();
            var lineNumber = 0;
            foreach (var rawLine in text.Split('\n'))
            {
                lineNumber++;
                var line = Regex.Replace(rawLine, "#(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$).*", "").Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                var parts = line.Split('=', 2);
                if (parts.Length != 2)
                {
                    throw new FormatException($"Line {lineNumber}: expected '<address> = <values>'.");
                }

                var key = parts[0].Trim();
                var value = parts[1].Trim();
                if (key.Equals("password", StringComparison.OrdinalIgnoreCase))
                {
                    meter.Password = int.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (key.Equals("auth", StringComparison.OrdinalIgnoreCase))
                {
                    meter.AuthRegister = ushort.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (key.Equals("logs", StringComparison.OrdinalIgnoreCase))
                {
                    var r = value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(a => ushort.Parse(a, CultureInfo.InvariantCulture)).ToArray();
                    meter.DataLogs = r.Length == 7
                        ? new DataLogFiles(r[0], r[1], r[2], r[3], r[4], r[5], r[6])
                        : throw new FormatException($"Line {lineNumber}: expected 'logs = <file> <position> <reset> <count> <instruction> <window start> <window end>'.");
                }
                else
                {
                    var words = Regex.Matches(value, "\"[^\"]*\"|\\S+").SelectMany(m => ToWords(m.Value, lineNumber)).ToArray();
                    if (key.StartsWith("log ", StringComparison.OrdinalIgnoreCase))
                    {
                        (meter.DataLogs ?? throw new FormatException($"Line {lineNumber}: a 'logs' line must come first."))
                            .AddRecord(ushort.Parse(key[4..].Trim(), CultureInfo.InvariantCulture), words);
                    }
                    else
                    {
                        meter.SetWords(ushort.Parse(key, CultureInfo.InvariantCulture), words);
                    }
                }
            }

            return meter;
        }

        private static IEnumerable<ushort> ToWords(string token, int lineNumber)
        {
            if (token.StartsWith('"'))
            {
                var text = token.Trim('"');
                for (var i = 0; i < text.Length; i += 2)
                {
                    yield return (ushort)(text[i] | (i + 1 < text.Length ? text[i + 1] << 8 : 0));
                }

                yield break;
            }

            var typed = token.Split(':', 2);
            ulong bits;
            int count;
            switch (typed.Length == 2 ? typed[0].ToLowerInvariant() : "")
            {
                case "u32":
                    (bits, count) = (uint.Parse(typed[1], CultureInfo.InvariantCulture), 2);
                    break;
                case "i32":
                    (bits, count) = ((uint)int.Parse(typed[1], CultureInfo.InvariantCulture), 2);
                    break;
                case "u64":
                    (bits, count) = (ulong.Parse(typed[1], CultureInfo.InvariantCulture), 4);
                    break;
                case "i64":
                    (bits, count) = ((ulong)long.Parse(typed[1], CultureInfo.InvariantCulture), 4);
                    break;
                case "":
                    var word = token.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        ? int.Parse(token[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                        : int.Parse(token, CultureInfo.InvariantCulture);
                    if (word is < short.MinValue or > ushort.MaxValue)
                    {
                        throw new FormatException($"Line {lineNumber}: '{token}' does not fit a register.");
                    }

                    (bits, count) = ((ushort)word, 1);
                    break;
                default:
                    throw new FormatException($"Line {lineNumber}: unknown value '{token}'.");
            }

            for (var i = 0; i < count; i++)
            {
                yield return (ushort)(bits >> (16 * i));
            }
        }

        /// <summary>
        /// Answers a request PDU (function code first) with a reply PDU: the data, or the function code plus
        /// 0x80 and an exception code.
        /// </summary>
        public byte[] Process(byte[] pdu)
        {
            lock (_lock)
            {
                var functionCode = pdu.Length > 0 ? pdu[0] : (byte)0;
                return functionCode switch
                {
                    3 => ReadHoldingRegisters(pdu),
                    16 => WriteMultipleRegisters(pdu),
                    _ => Error(functionCode, IllegalFunction)
                };
            }
        }

        private byte[] ReadHoldingRegisters(byte[] pdu)
        {
            if (pdu.Length != 5)
            {
                return Error(3, IllegalDataValue);
            }

            var start = pdu[1] << 8 | pdu[2];
            var count = pdu[3] << 8 | pdu[4];
            if (count is 0 or > 125)
            {
                return Error(3, IllegalDataValue);
            }

            var reply = new byte[2 + count * 2];
            reply[0] = 3;
            reply[1] = (byte)(count * 2);
            for (var i = 0; i < count; i++)
            {
                if (!TryRead(start + i, out var word))
                {
                    return Error(3, IllegalDataAddress);
                }

                reply[2 + i * 2] = (byte)(word >> 8);
                reply[3 + i * 2] = (byte)word;
            }

            return reply;
        }

        private bool TryRead(int address, out ushort word)
        {
            if (IsAuthAddress(address))
            {
                // Locked: the 32-bit register reads -1; open: 0.
                word = IsLocked ? (ushort)0xFFFF : (ushort)0;
                return true;
            }

            if (DataLogs?.TryRead(address, out word) == true)
            {
                return true;
            }

            return _registers.TryGetValue(address, out word);
        }

        private bool IsAuthAddress(int address) => AuthRegister is { } auth && (address == auth || address == auth + 1);

        private byte[] WriteMultipleRegisters(byte[] pdu)
        {
            if (pdu.Length < 6)
            {
                return Error(16, IllegalDataValue);
            }

            var start = pdu[1] << 8 | pdu[2];
            var count = pdu[3] << 8 | pdu[4];
            if (count is 0 or > 123 || pdu[5] != count * 2 || pdu.Length != 6 + count * 2)
            {
                return Error(16, IllegalDataValue);
            }

            var words = new ushort[count];
            var touchesOthers = false;
            for (var i = 0; i < count; i++)
            {
                words[i] = (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]);
                if (IsAuthAddress(start + i))
                {
                    continue;
                }

                if (DataLogs?.NeedsPassword(start + i) is { } needsPassword)
                {
                    touchesOthers |= needsPassword;
                    continue;
                }

                if (!_registers.ContainsKey(start + i))
                {
                    return Error(16, IllegalDataAddress);
                }

                touchesOthers = true;
            }

            var auth = AuthRegister ?? -1;
            var authOffset = auth - start;
            var touchesAuth = IsAuthAddress(start) || IsAuthAddress(start + count - 1) || (authOffset >= 0 && authOffset < count);
            // The authorization register is written whole (both words), and other registers only while open (of the data-log
            // registers only the instruction register is locked).
            if ((touchesAuth && (authOffset < 0 || authOffset + 1 >= count)) || (touchesOthers && IsLocked))
            {
                return Error(16, IllegalDataValue);
            }

            for (var i = 0; i < count; i++)
            {
                if (DataLogs?.NeedsPassword(start + i) is not null)
                {
                    DataLogs.Write(start + i, words[i]);
                }
                else if (!IsAuthAddress(start + i))
                {
                    _registers[start + i] = words[i];
                }
            }

            if (touchesAuth)
            {
                var written = words[authOffset] | words[authOffset + 1] << 16;
                _unlocked = Password.HasValue && written == Password.Value;
            }

            return pdu[..5];
        }

        private static byte[] Error(byte functionCode, byte exceptionCode) => [(byte)(functionCode | 0x80), exceptionCode];
    }
}
