namespace RENVETRO.Firmware.IntelHex;

/// <summary>
/// Thrown by <see cref="IntelHexParser"/> when an Intel-HEX record is structurally
/// malformed: missing colon, truncated line, bad hex character, checksum mismatch,
/// length mismatch, unknown record type, or a missing EOF record at end-of-stream.
/// </summary>
/// <remarks>
/// Every instance carries the 1-based <see cref="LineNumber"/> of the offending
/// record and a stable <see cref="ReasonCode"/> — the human message is
/// for logs only, the code is the contract.
/// </remarks>
[Serializable]
public sealed class IntelHexFormatException : Exception
{
    /// <summary>Creates a format exception tied to a specific line.</summary>
    /// <param name="lineNumber">1-based line where the problem was found.</param>
    /// <param name="reasonCode">Stable short code (e.g. <c>"checksum"</c>, <c>"bad-hex-digit"</c>, <c>"truncated-line"</c>, <c>"no-eof"</c>).</param>
    /// <param name="message">Human-readable description (log-only).</param>
    public IntelHexFormatException(int lineNumber, string reasonCode, string message)
        : base(message)
    {
        // LineNumber and ReasonCode are set by both constructors so callers can switch on
        // ReasonCode regardless of which overload threw.
        LineNumber = lineNumber;
        ReasonCode = reasonCode;
    }

    /// <summary>Creates a format exception with an inner exception (e.g. propagated IO failure).</summary>
    /// <param name="lineNumber">1-based line where the problem was found.</param>
    /// <param name="reasonCode">Stable short code (see <see cref="IntelHexFormatException(int,string,string)"/>).</param>
    /// <param name="message">Human-readable description (log-only).</param>
    /// <param name="inner">The underlying exception.</param>
    public IntelHexFormatException(int lineNumber, string reasonCode, string message, Exception inner)
        : base(message, inner)
    {
        LineNumber = lineNumber;
        ReasonCode = reasonCode;
    }

    /// <summary>1-based line number of the offending record (for end-of-stream, the last line read).</summary>
    public int LineNumber { get; }

    /// <summary>
    /// Stable machine-readable reason tag, safe for resource lookup:
    /// <c>"missing-colon"</c>,
    /// <c>"checksum"</c>,
    /// <c>"bad-hex-digit"</c>,
    /// <c>"truncated-line"</c>,
    /// <c>"no-eof"</c>,
    /// <c>"unknown-record-type"</c>.
    /// </summary>
    public string ReasonCode { get; }
}
