// Meter stand-in: the meter's data-log files, served through file registers (see Program.cs for the "logs" and
// "log <n>" lines of the register file).
namespace MeterStandIn
{
    /// <summary>
    /// The meter's data logs, each a list of records of words with its own read position. The file-number register
    /// selects a log; the position register reads and sets the selected log's position (the register after it a section
    /// number, kept as written), the reset register sets it to 0; the count register reads the selected log's number of records; the record window reads the record at the
    /// position (zeros past the last record or the record's end). Writing 1 to the instruction register deletes the
    /// selected log's records; it is the only one of these registers locked by the password.
    /// </summary>
    public sealed class DataLogFiles(ushort file, ushort position, ushort reset, ushort count, ushort instruction, ushort windowStart, ushort windowEnd)
    {
        private readonly Dictionary<int, List<ushort[]>> _records = new();
        private readonly Dictionary<int, ushort> _positions = new();
        private ushort _selected;
        private ushort _section;

        /// <summary>Appends a record to log fileNumber.</summary>
        public void AddRecord(ushort fileNumber, ushort[] words) => Records(fileNumber).Add(words);

        /// <summary>Whether a write to the address needs the password: true for the instruction register, false for the
        /// other writable file registers, null for addresses that are not writable file registers.</summary>
        public bool? NeedsPassword(int address) =>
            address == instruction ? true : address == file || address == position || address == position + 1 || address == reset ? false : null;

        public bool TryRead(int address, out ushort word)
        {
            var records = Records(_selected);
            var at = _positions.GetValueOrDefault(_selected);
            if (address >= windowStart && address <= windowEnd)
            {
                var record = at < records.Count ? records[at] : [];
                word = address - windowStart < record.Length ? record[address - windowStart] : (ushort)0;
                return true;
            }

            word = address == file ? _selected
                : address == position ? at
                : address == position + 1 ? _section
                : address == count ? (ushort)records.Count
                : (ushort)0;
            return NeedsPassword(address) is not null || address == count;
        }

        /// <summary>Acts on a write to a writable file register (see <see cref="NeedsPassword"/>).</summary>
        public void Write(int address, ushort word)
        {
            if (address == file)
            {
                _selected = word;
            }
            else if (address == position)
            {
                _positions[_selected] = word;
            }
            else if (address == position + 1)
            {
                _section = word;
            }
            else if (address == reset)
            {
                _positions[_selected] = 0;
            }
            else if (address == instruction && word == 1)
            {
                Records(_selected).Clear();
                _positions[_selected] = 0;
            }
        }

        private List<ushort[]> Records(ushort fileNumber) =>
            _records.TryGetValue(fileNumber, out var records) ? records : _records[fileNumber] = [];
    }
}
