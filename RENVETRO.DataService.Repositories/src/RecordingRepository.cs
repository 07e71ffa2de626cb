using Microsoft.EntityFrameworkCore;
using RENVETRO.DataAccess;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.DataService;

namespace RENVETRO.DataService.Repositories;

/// <summary>
/// Every public method is its own transaction. The repository creates DbAccess instances via
/// IRecordingDbContextFactory so concurrent threads each get a fresh context.
/// </summary>
public class RecordingRepository : IRecordingRepository
{
    private readonly IRecordingDbContextFactory _factory;

    public RecordingRepository(IRecordingDbContextFactory factory)
    {
        // A null factory fails here at construction rather than on the first repository call.
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    public async Task<long> CreateSessionAsync(RecordingSession session, CancellationToken cancellationToken = default)
    {
        await using var ctx = _factory.Create();
        ctx.Set<RecordingSession>().Add(session);
        await ctx.SaveChangesAsync(cancellationToken);
        // EF populates session.Id on save for identity columns.
        return session.Id;
    }

    public async Task UpdateSessionStoppedAsync(
        long sessionId,
        DateTime stoppedAt,
        AutoStopReason reason,
        int parameterCount,
        CancellationToken cancellationToken = default)
    {
        await using var ctx = _factory.Create();
        var session = await ctx.Set<RecordingSession>()
            .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken);
        // A missing session is ignored rather than treated as an error, so stopping an already
        // deleted session has no effect.
        if (session is null) return;

        session.StoppedAt = stoppedAt;
        session.AutoStopReason = reason;
        session.ParameterCount = parameterCount;
        await ctx.SaveChangesAsync(cancellationToken);
    }

    public async Task AppendPollAsync(RecordingPoll poll, CancellationToken cancellationToken = default)
    {
        await using var ctx = _factory.Create();
        ctx.Set<RecordingPoll>().Add(poll);
        await ctx.SaveChangesAsync(cancellationToken);
    }

    public IRecordingAppendSession BeginAppendSession()
    {
        // Long-lived context per session so the EF change-tracker overhead is amortized over
        // many polls. The caller MUST dispose the session promptly on Stop — leaking these
        // contexts is a slow memory leak that's easy to miss in dev.
        return new RecordingAppendSession(_factory.Create());
    }

    public async Task<IReadOnlyList<RecordingSessionSummary>> GetSessionsAsync(
        int deviceId, int take, int skip, CancellationToken cancellationToken = default)
    {
        await using var ctx = _factory.Create();
        return await ctx.Set<RecordingSession>()
            .AsNoTracking()
            .Where(s => s.DataSourceId == deviceId)
            .OrderByDescending(s => s.Id)
            .Skip(skip)
            .Take(take)
            .Select(s => new RecordingSessionSummary
            {
                Id = s.Id,
                Name = s.Name,
                StartedAt = s.StartedAt,
                StoppedAt = s.StoppedAt,
                ParameterCount = s.ParameterCount,
                AutoStopReason = s.AutoStopReason,
                PollCount = ctx.Set<RecordingPoll>().Count(p => p.SessionId == s.Id),
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<RecordingSession?> GetSessionDetailAsync(long sessionId, CancellationToken cancellationToken = default)
    {
        // The detail view fetches the session row only; polls are streamed separately so a
        // year-long session doesn't try to materialize a quarter-million rows in one shot.
        await using var ctx = _factory.Create();
        return await ctx.Set<RecordingSession>()
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken);
    }

    /// <summary>
    /// Streams polls in PollIndex order. Async-iterator so the caller can pipe results into
    /// a chart's data buffer or a CSV writer without buffering the whole session.
    /// </summary>
    public async IAsyncEnumerable<RecordingPoll> StreamPollsAsync(
        long sessionId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The context is disposed only when enumeration ends or the enumerator is disposed,
        // because the method body resumes past the loop at that point.
        await using var ctx = _factory.Create();

        var query = ctx.Set<RecordingPoll>()
            .AsNoTracking()
            .Where(p => p.SessionId == sessionId)
            .OrderBy(p => p.PollIndex)
            .AsAsyncEnumerable();

        // Iterating here keeps the context alive until the caller finishes enumerating or disposes
        // the enumerator, so the caller must not hold the enumerator open longer than the rows are
        // needed.
        await foreach (var p in query.WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            yield return p;
        }
    }

    public async Task DeleteSessionAsync(long sessionId, CancellationToken cancellationToken = default)
    {
        await using var ctx = _factory.Create();
        var session = await ctx.Set<RecordingSession>()
            .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken);
        // Deleting a missing session is a no-op, so repeated deletes do not throw.
        if (session is null) return;

        // Any polls of the session are removed only if the model configures a cascade delete; this
        // method removes only the session row.
        ctx.Set<RecordingSession>().Remove(session);
        await ctx.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Adapter that wraps one DbAccess instance for the life of a recording.
    /// </summary>
    private sealed class RecordingAppendSession : IRecordingAppendSession, IAsyncDisposable
    {
        private readonly DbAccess _ctx;

        public RecordingAppendSession(DbAccess ctx)
        {
            _ctx = ctx;
        }

        public async Task AppendPollAsync(RecordingPoll poll, CancellationToken cancellationToken = default)
        {
            // The change tracker keeps every appended poll as tracked after save, so memory grows
            // with the number of polls until the session is disposed.
            _ctx.Set<RecordingPoll>().Add(poll);
            await _ctx.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Disposing the session disposes its context; the session has no other state.
        /// </summary>
        public ValueTask DisposeAsync() => _ctx.DisposeAsync();
    }
}

/// <summary>
/// Simple abstraction that returns a fresh DbAccess context per call.
/// </summary>
public interface IRecordingDbContextFactory
{
    DbAccess Create();
}
