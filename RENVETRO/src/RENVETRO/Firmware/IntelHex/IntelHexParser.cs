using System.Buffers;
using System.Text;

namespace RENVETRO.Firmware.IntelHex;

/// <summary>
/// Lazy, pull-based reader for Intel-HEX firmware images. Yields one
/// <see cref="HexRecord"/> per non-blank input line; the stream stops at (and
/// includes) the first <see cref="HexRecordType.EndOfFile"/> record.
/// </summary>
/// <remarks>
/// Only the structural checks performed here are the parser's responsibility:
/// per-line tokenisation, hex-digit parsing, length match, and sum-of-fields
/// checksum verification. Address arithmetic across extended-address
/// records (types 2 and 4) is the caller's responsibility, since the meaning of
/// the running base address depends on which addressing scheme the target
/// device expects.
/// </remarks>
public static class IntelHexParser
{
    /// <summary>
    /// Streams records from an already-open <see cref="TextReader"/> one line
    /// at a time. Memory profile is O(max-data-bytes-per-line), not O(file).
    /// </summary>
    /// <param name="reader">An open text reader. Caller retains ownership.</param>
    /// <param name="token">Optional cancellation. Polled between lines.</param>
    /// <returns>A lazy enumerable; iterating it throws <see cref="IntelHexFormatException"/> on the first malformed line.</returns>
    public static IEnumerable<HexRecord> Parse(TextReader reader, CancellationToken token = default)
    {
        if (reader is null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        // Splitting the null check from the iterator makes it throw at call time; inside an
        // iterator it would only fire on the first MoveNext.
        return ParseCore(reader, token);
    }

    /// <summary>
    /// Convenience that wraps <paramref name="stream"/> in a <see cref="StreamReader"/>
    /// and disposes the reader when the enumerator is disposed. The stream itself is left open.
    /// </summary>
    public static IEnumerable<HexRecord> Parse(Stream stream, CancellationToken token = default)
    {
        if (stream is null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        // leaveOpen keeps the caller's stream alive; the StreamReader is owned here and disposed
        // with the enumerator.
        return ParseCoreWithOwnedReader(new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 4096, leaveOpen: true), token);
    }

    private static IEnumerable<HexRecord> ParseCoreWithOwnedReader(StreamReader reader, CancellationToken token)
    {
        // Disposal runs when enumeration completes, throws, or the caller stops early and disposes
        // the enumerator.
        using (reader)
        {
            foreach (var rec in ParseCore(reader, token))
            {
                yield return rec;
            }
        }
    }

    private static IEnumerable<HexRecord> ParseCore(TextReader reader, CancellationToken token)
    {
        // The length byte allows at most 255 data bytes per record, so 256
        // always fits without re-allocating per line. Return the buffer in
        // `finally`, including the throw paths.
        var dataBuffer = ArrayPool<byte>.Shared.Rent(256);
        var lineNumber = 0;
        var sawEof = false;

        try
        {
            for (string? line; (line = reader.ReadLine()) is not null;)
            {
                // Checked before each line is parsed, so cancellation takes effect on the next
                // MoveNext, not mid-line.
                token.ThrowIfCancellationRequested();
                // Blank lines still advance the counter so reported line numbers match the file.
                lineNumber++;

                if (IsBlank(line))
                {
                    continue;
                }

                var record = ParseLine(line, lineNumber, dataBuffer);

                if (record.Type == HexRecordType.EndOfFile)
                {
                    sawEof = true;
                    yield return record;
                    // Anything after the EOF record is never read or validated.
                    yield break;
                }

                yield return record;
            }

            // A stream with only blank lines or no lines at all also lands here, with lineNumber
            // as the last line read (0 when empty).
            if (!sawEof)
            {
                throw new IntelHexFormatException(
                    lineNumber,
                    reasonCode: "no-eof",
                    message: "Intel-HEX stream ended without an EOF (:00000001FF) record.");
            }
        }
        finally
        {
            // The buffer goes back to the pool even on exceptions or early disposal, so any
            // HexRecord.Data still held by a caller then points at pooled memory that may be
            // reused.
            ArrayPool<byte>.Shared.Return(dataBuffer, clearArray: false);
        }
    }

    private static bool IsBlank(string line)
    {
        for (var i = 0; i < line.Length; i++)
        {
            if (!char.IsWhiteSpace(line[i]))
            {
                return false;
            }
        }
        return true;
    }

    private static HexRecord ParseLine(string line, int lineNumber, byte[] dataBuffer)
    {
        // Strip surrounding whitespace (CR/LF, trailing spaces). The Intel HEX
        // convention is one record per CRLF-terminated line.
        var trimmed = line.AsSpan().Trim();

        // Leading whitespace is trimmed first, so "  :00..." is accepted.
        if (trimmed.IsEmpty || trimmed[0] != ':')
        {
            throw new IntelHexFormatException(
                lineNumber,
                reasonCode: "missing-colon",
                message: $"Line {lineNumber} does not begin with ':'.");
        }

        var body = trimmed[1..];

        // An odd count would misalign every two-character byte read below.
        if (body.Length % 2 != 0)
        {
            throw new IntelHexFormatException(
                lineNumber,
                reasonCode: "truncated-line",
                message: $"Line {lineNumber} has an odd number of hex digits ({body.Length}).");
        }

        // Minimum record is `:00000001FF` (5 bytes incl. checksum).
        if (body.Length < 10)
        {
            throw new IntelHexFormatException(
                lineNumber,
                reasonCode: "truncated-line",
                message: $"Line {lineNumber} is shorter than the minimum Intel-HEX record (5 bytes).");
        }

        // body length in hex chars must be exactly 2 * (1 + 2 + 1 + N + 1) = 2N + 10.
        var totalBytes = body.Length / 2;
        // ReadByte throws bad-hex-digit on the first non-hex character it reaches, so errors are
        // reported in field order.
        var lengthByte = ReadByte(body, 0, lineNumber);

        // For ":00000001FF" the body is 10 chars: totalBytes 5, lengthByte 0, so 5 + 0 matches.
        if (5 + lengthByte != totalBytes)
        {
            throw new IntelHexFormatException(
                lineNumber,
                reasonCode: "truncated-line",
                message: $"Line {lineNumber} length byte claims {lengthByte} data bytes but the line carries {totalBytes - 5}.");
        }

        var addrHi = ReadByte(body, 2, lineNumber);
        var addrLo = ReadByte(body, 4, lineNumber);
        var address = (ushort)((addrHi << 8) | addrLo);

        var typeByte = ReadByte(body, 6, lineNumber);

        if (!IsKnownRecordType(typeByte))
        {
            throw new IntelHexFormatException(
                lineNumber,
                reasonCode: "unknown-record-type",
                message: $"Line {lineNumber} has an unknown record type 0x{typeByte:X2}.");
        }

        var type = (HexRecordType)typeByte;

        // lengthByte is at most 255, so the 256-byte rented buffer always fits.
        for (var i = 0; i < lengthByte; i++)
        {
            dataBuffer[i] = ReadByte(body, 8 + (i * 2), lineNumber);
        }

        var expectedChecksum = ReadByte(body, 8 + (lengthByte * 2), lineNumber);

        // Checksum is two's-complement of the sum of the length + address +
        // type + data bytes, modulo 256. Sum as int to avoid intermediate
        // overflow before masking.
        int sum = lengthByte + addrHi + addrLo + typeByte;

        for (var i = 0; i < lengthByte; i++)
        {
            sum += dataBuffer[i];
        }

        // For ":00000001FF": sum = 1, -1 & 0xFF = 0xFF, matching the stored checksum.
        var checksum = (byte)(-sum & 0xFF);

        if (checksum != expectedChecksum)
        {
            throw new IntelHexFormatException(
                lineNumber,
                reasonCode: "checksum",
                message: $"Line {lineNumber} checksum mismatch: expected 0x{checksum:X2}, got 0x{expectedChecksum:X2}.");
        }

        // A view over the shared buffer; the next parsed line overwrites these bytes.
        var payload = new ReadOnlyMemory<byte>(dataBuffer, 0, lengthByte);

        return new HexRecord(
            Length: lengthByte,
            Address: address,
            Type: type,
            Data: payload,
            Checksum: expectedChecksum);
    }

    private static bool IsKnownRecordType(byte b) => b is
        (byte)HexRecordType.Data
        or (byte)HexRecordType.EndOfFile
        or (byte)HexRecordType.ExtendedSegmentAddress
        or (byte)HexRecordType.StartSegmentAddress
        or (byte)HexRecordType.ExtendedLinearAddress
        or (byte)HexRecordType.StartLinearAddress;

    private static byte ReadByte(ReadOnlySpan<char> hex, int charOffset, int lineNumber)
    {
        var hi = HexValue(hex[charOffset], lineNumber);
        var lo = HexValue(hex[charOffset + 1], lineNumber);
        // Example: "BC" gives hi 11, lo 12, so (11 << 4) | 12 = 0xBC.
        return (byte)((hi << 4) | lo);
    }

    private static int HexValue(char c, int lineNumber) => c switch
    {
        >= '0' and <= '9' => c - '0',
        >= 'A' and <= 'F' => c - 'A' + 10,
        >= 'a' and <= 'f' => c - 'a' + 10,
        _ => throw new IntelHexFormatException(
            lineNumber,
            reasonCode: "bad-hex-digit",
            message: $"Line {lineNumber} contains non-hex character '{c}'."),
    };
}
