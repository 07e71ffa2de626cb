using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.DataService;

/// <summary>
/// Scoped append surface over a single recording session. Wraps one DuckDB <c>DuckDBAppender</c>
/// instance so the caller can append many polls without re-creating the appender per call.
/// Dispose to flush, commit the underlying transaction, and release the writer queue.
/// </summary>
public interface IRecordingAppendSession : IAsyncDisposable
{
    /// <summary>
    /// Appends one poll's <see cref="RecordingPoll"/> rows to the <c>recording_polls</c> table on
    /// the session-bound writer task. Awaiting the returned task confirms the rows are now visible
    /// to writer-task SELECTs and will be flushed to disk on the next CHECKPOINT or session dispose.
    /// </summary>
    Task AppendPollAsync(RecordingPoll poll, CancellationToken cancellationToken = default);
}
