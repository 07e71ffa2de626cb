using RENVETRO.DataModels.DB;

namespace RENVETRO.Services.Interfaces.DataService;

/// <summary>
/// Repository for the data-recording feature's two child tables:
/// <see cref="RecordingSession"/> (one row per recording run) and
/// <see cref="RecordingPoll"/> (one row per parameter per poll cycle).
///
/// <para>
/// Lifecycle pressure stays dedicated to the Hybrid polling path: callers reach this repository
/// only through the writer-task PollJob. Nothing on the Hybrid request path
/// (<c>IModbusMaster</c>, poll-config cache, connection pool) is touched here.
/// </para>
/// </summary>
public interface IRecordingRepository
{
    // ----- Session lifecycle -----

    Task<long> CreateSessionAsync(RecordingSession session, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stamps the stop time, reason and final parameter count on a session row.
    /// </summary>
    Task UpdateSessionStoppedAsync(
        long sessionId,
        DateTime stoppedAt,
        AutoStopReason reason,
        int parameterCount,
        CancellationToken cancellationToken = default);

    // ----- Poll rows -----

    Task AppendPollAsync(RecordingPoll poll, CancellationToken cancellationToken = default);

    /// <summary>
    /// Opens a session-scoped append handle backed by a single DuckDB <c>DuckDBAppender</c>. The
    /// handle keeps a reference to the same writer task, so callers may interleave
    /// <see cref="AppendPollAsync(RecordingPoll, CancellationToken)"/> calls and append-session
    /// rows freely. Dispose ends the underlying appender and commits its transaction before the
    /// returned <see cref="IAsyncDisposable"/> completes.
    /// </summary>
    IRecordingAppendSession BeginAppendSession();

    // ----- Queries -----

    Task<IReadOnlyList<RecordingSessionSummary>> GetSessionsAsync(
        int deviceId,
        int take,
        int skip,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null when no session has that id.
    /// </summary>
    Task<RecordingSession?> GetSessionDetailAsync(long sessionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Streams poll rows one at a time, so a long session is not loaded into memory at once.
    /// </summary>
    IAsyncEnumerable<RecordingPoll> StreamPollsAsync(long sessionId, CancellationToken cancellationToken = default);

    /// <summary>Manual-mode delete — removes the session row and its polls atomically.</summary>
    Task DeleteSessionAsync(long sessionId, CancellationToken cancellationToken = default);
}
