namespace RENVETRO.DataModels.DB;

/// <summary>
/// One poll row of a recording session; PollIndex orders the rows of a session.
/// </summary>
public class RecordingPoll
{
    public long Id { get; set; }

    public long SessionId { get; set; }

    public long PollIndex { get; set; }
}
