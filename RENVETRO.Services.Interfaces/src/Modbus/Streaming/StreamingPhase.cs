namespace RENVETRO.Services.Interfaces.Modbus.Streaming;

/// <summary>
/// Phase of a streaming session: the preamble/handshake, the records, then the end of session.
/// </summary>
public enum StreamingPhase
{
    Idle,
    Handshake,
    Streaming,
    EndOfSession
}
