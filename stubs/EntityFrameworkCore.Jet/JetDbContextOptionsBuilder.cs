// Stand-in for EntityFrameworkCore.Jet (see JetDbContextOptionsExtensions.cs): the provider options DbAccess sets, applied to the
// SQLite provider the stand-in hands on to.
using EntityFrameworkCore.Jet.Storage.Internal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Sqlite.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Storage;

namespace EntityFrameworkCore.Jet.Infrastructure;

public class JetDbContextOptionsBuilder(DbContextOptionsBuilder optionsBuilder)
    : RelationalDbContextOptionsBuilder<JetDbContextOptionsBuilder, SqliteOptionsExtension>(optionsBuilder)
{
    /// <summary>
    /// Access keeps whole seconds unless asked; SQLite keeps a date's full precision, so there is nothing to switch on.
    /// </summary>
    public virtual JetDbContextOptionsBuilder EnableMillisecondsSupport() => this;

    /// <summary>
    /// Retries an operation that failed because the database file was busy or locked.
    /// </summary>
    public virtual JetDbContextOptionsBuilder EnableRetryOnFailure()
        => ExecutionStrategy(dependencies => new JetRetryingExecutionStrategy(dependencies));

    public new virtual JetDbContextOptionsBuilder ExecutionStrategy(Func<ExecutionStrategyDependencies, IExecutionStrategy> getExecutionStrategy)
        => base.ExecutionStrategy(getExecutionStrategy);
}
