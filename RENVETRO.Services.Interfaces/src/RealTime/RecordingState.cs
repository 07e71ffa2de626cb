namespace RENVETRO.Services.Interfaces.RealTime;

/// <summary>
/// Whether a recording session is running.
/// </summary>
public enum RecordingState
{
    Idle,
    Recording
}

/// <summary>
/// State of the link a running recording polls over; Unknown before the first poll.
/// </summary>
public enum RecordingConnectionStatus
{
    Unknown,
    Connected,
    Disconnected
}
