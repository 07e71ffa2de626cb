namespace RENVETRO.DataModels.DB;

/// <summary>
/// A recording session as listed: its row plus the number of polls it holds.
/// </summary>
public class RecordingSessionSummary
{
    public long Id { get; set; }

    public string? Name { get; set; }

    public DateTime StartedAt { get; set; }

    public DateTime? StoppedAt { get; set; }

    public int ParameterCount { get; set; }

    public AutoStopReason? AutoStopReason { get; set; }

    public int PollCount { get; set; }
}
