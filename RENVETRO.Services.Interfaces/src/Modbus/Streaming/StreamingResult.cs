namespace RENVETRO.Services.Interfaces.Modbus.Streaming;

/// <summary>
/// Outcome of a streaming operation. Modelled as a closed set of nested records
/// (the base constructor is private), so callers pattern-match on the variant.
/// 
/// Equivalent to a Rust enum, or to F#'s discriminated unions.
/// </summary>
public abstract record StreamingResult
{
    /// <summary>
    /// Private so only the nested records below can derive; a new outcome means a new nested record
    /// here, and every switch over the variants must handle it.
    /// </summary>
    private StreamingResult()
    {
    }

    /// <summary>All records delivered and ACK'd. Success path.</summary>
    public sealed record Success : StreamingResult;

    /// <summary>
    /// Caller cancelled via token. Phase indicates how far we got — useful for
    /// deciding whether the wire is in a known state.
    /// </summary>
    public sealed record Cancelled(StreamingPhase Phase) : StreamingResult;

    /// <summary>
    /// Device NACK'd the session itself (handshake rejected, end-of-session
    /// rejected). Reason code is device-defined; treat as opaque.
    /// </summary>
    public sealed record DeviceRejected(string ReasonCode, string? Detail = null) : StreamingResult;

    /// <summary>
    /// Lower-level comms error — connection failed, timed out, malformed response.
    /// Distinct from DeviceRejected because the device wasn't rejecting anything;
    /// the session never reached that point.
    /// </summary>
    public sealed record CommunicationError(Exception Exception) : StreamingResult;

    /// <summary>
    /// We sent all the records but the device's end-of-session ACK didn't match
    /// our expectation (e.g. says it received fewer records than we sent).
    /// </summary>
    public sealed record IncompleteStream(int RecordsSent, int RecordsExpected) : StreamingResult;
}
