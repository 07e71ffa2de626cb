namespace RENVETRO.Firmware.IntelHex;

/// <summary>
/// Intel HEX record types. All six are parsed and surfaced to the caller as
/// <see cref="HexRecord.Type"/>; their fields (<c>Data</c>) are passed through
/// verbatim without any address arithmetic.
/// </summary>
public enum HexRecordType : byte
{
    /// <summary>Type 00 — data record carrying <c>LL</c> bytes to be written at the current address pointer.</summary>
    Data = 0x00,

    /// <summary>Type 01 — end-of-file marker; ends the stream.</summary>
    EndOfFile = 0x01,

    /// <summary>Type 02 — extended segment address (paragraph adjustment for 8086-style 20-bit linear bases).</summary>
    ExtendedSegmentAddress = 0x02,

    /// <summary>Type 03 — start segment address (CS:IP execution start).</summary>
    StartSegmentAddress = 0x03,

    /// <summary>Type 04 — extended linear address (upper 16 bits of a 32-bit linear base).</summary>
    ExtendedLinearAddress = 0x04,

    /// <summary>Type 05 — start linear address (EIP execution start).</summary>
    StartLinearAddress = 0x05,
}
