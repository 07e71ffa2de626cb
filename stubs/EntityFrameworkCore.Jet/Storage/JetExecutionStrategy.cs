// Stand-in for EntityFrameworkCore.Jet (see ../JetDbContextOptionsExtensions.cs): its execution strategies.
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace EntityFrameworkCore.Jet.Storage.Internal;

/// <summary>
/// Runs each operation once.
/// </summary>
public class JetExecutionStrategy(ExecutionStrategyDependencies dependencies) : IExecutionStrategy
{
    public bool RetriesOnFailure => false;

    public TResult Execute<TState, TResult>(TState state, Func<DbContext, TState, TResult> operation,
        Func<DbContext, TState, ExecutionResult<TResult>>? verifySucceeded)
        => operation(dependencies.CurrentContext.Context, state);

    public Task<TResult> ExecuteAsync<TState, TResult>(TState state, Func<DbContext, TState, CancellationToken, Task<TResult>> operation,
        Func<DbContext, TState, CancellationToken, Task<ExecutionResult<TResult>>>? verifySucceeded, CancellationToken cancellationToken = default)
        => operation(dependencies.CurrentContext.Context, state, cancellationToken);
}

/// <summary>
/// Retries (up to 6 times, waiting at most 30 s) an operation that failed on a busy or locked database file.
/// </summary>
public class JetRetryingExecutionStrategy(ExecutionStrategyDependencies dependencies)
    : ExecutionStrategy(dependencies, DefaultMaxRetryCount, DefaultMaxDelay)
{
    private const int SqliteBusy = 5;
    private const int SqliteLocked = 6;

    protected override bool ShouldRetryOn(Exception exception)
        => exception is SqliteException { SqliteErrorCode: SqliteBusy or SqliteLocked };
}
