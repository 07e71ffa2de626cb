namespace RENVETRO.Firmware.IntelHex;

/// <summary>
/// One Intel-HEX record. The byte counts and offset bytes are kept verbatim from
/// the source line; the <see cref="Type"/> discriminates how a downstream
/// consumer should interpret <see cref="Data"/>.
/// </summary>
/// <param name="Length">
/// Number of data bytes (0–255), as declared by the line's length byte.
/// </param>
/// <param name="Address">
/// 16-bit offset within the current 64 KiB segment. Carried verbatim from the
/// line; callers that need the linear 32-bit address must combine with the
/// most-recent extended-address record.
/// </param>
/// <param name="Type">
/// Discriminator. <c>Data</c> carries the actual flashable bytes;
/// the others are framing/metadata records emitted by the encoder.
/// </param>
/// <param name="Data">
/// The payload bytes (length == <paramref name="Length"/>). Empty for
/// <c>EndOfFile</c>. The memory is a shared buffer reused by the parser for
/// the next line; callers must copy if they keep it.
/// </param>
/// <param name="Checksum">
/// The 8-bit two's-complement sum-of-fields checksum from the line.
/// The parser verifies this against the recomputed value, so every record
/// the caller sees has already been integrity-checked.
/// </param>
public readonly record struct HexRecord(
    byte Length,
    ushort Address,
    HexRecordType Type,
    ReadOnlyMemory<byte> Data,
    byte Checksum);
