namespace RENVETRO.DataModels.DB;

/// <summary>
/// One recording run of a device; its polls are stored as <see cref="RecordingPoll"/> rows.
/// </summary>
public class RecordingSession
{
    public long Id { get; set; }

    /// <summary>
    /// The device that was recorded.
    /// </summary>
    public int DataSourceId { get; set; }

    public string? Name { get; set; }

    public DateTime StartedAt { get; set; }

    /// <summary>
    /// Null while the session is still running.
    /// </summary>
    public DateTime? StoppedAt { get; set; }

    public AutoStopReason? AutoStopReason { get; set; }

    public int ParameterCount { get; set; }
}
