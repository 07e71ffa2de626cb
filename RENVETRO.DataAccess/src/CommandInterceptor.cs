/*
 * An Entity Framework Core interceptor that calls one callback after every command that succeeds,
 * whichever of the six execution paths runs, and passes each result on unchanged. A failed command
 * goes to the interceptor's failure hooks, which are not overridden, so it triggers no callback.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace RENVETRO.DataAccess;

/// <summary>
/// Calls back once after each command the database has executed (reader, non-query or scalar, sync or async).
/// </summary>
public class CommandInterceptor(Action onExecuted) : DbCommandInterceptor
{
    /// <summary>
    /// A null action is allowed; the ?. calls below then do nothing.
    /// </summary>
    private readonly Action _onExecuted = onExecuted;

    public override DbDataReader ReaderExecuted(DbCommand command, CommandExecutedEventData eventData, DbDataReader result)
    {
        // For readers this runs once the reader is returned, before any row is read.
        _onExecuted?.Invoke();
        return result;
    }

    public override ValueTask<DbDataReader> ReaderExecutedAsync(DbCommand command, CommandExecutedEventData eventData, DbDataReader result,
        CancellationToken cancellationToken = default)
    {
        // The async variants call the callback synchronously and hand back an already completed
        // ValueTask; the cancellation token is not consulted.
        _onExecuted?.Invoke();
        return ValueTask.FromResult(result);
    }

    public override int NonQueryExecuted(DbCommand command, CommandExecutedEventData eventData, int result)
    {
        _onExecuted?.Invoke();
        return result;
    }

    public override ValueTask<int> NonQueryExecutedAsync(DbCommand command, CommandExecutedEventData eventData, int result,
        CancellationToken cancellationToken = default)
    {
        _onExecuted?.Invoke();
        return ValueTask.FromResult(result);
    }

    public override object? ScalarExecuted(DbCommand command, CommandExecutedEventData eventData, object? result)
    {
        _onExecuted?.Invoke();
        return result;
    }

    public override ValueTask<object?> ScalarExecutedAsync(DbCommand command, CommandExecutedEventData eventData, object? result,
        CancellationToken cancellationToken = default)
    {
        _onExecuted?.Invoke();
        return ValueTask.FromResult(result);
    }
}
