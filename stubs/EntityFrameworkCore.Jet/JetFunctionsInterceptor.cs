// Stand-in for EntityFrameworkCore.Jet (see JetDbContextOptionsExtensions.cs): Access SQL functions the callers' raw SQL uses,
// made known to the SQLite engine behind the stand-in.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace EntityFrameworkCore.Jet.Infrastructure;

/// <summary>
/// Registers Access's Len(text) (the length of a text, null for null) on every connection opened.
/// </summary>
internal sealed class JetFunctionsInterceptor : DbConnectionInterceptor
{
    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData) => AddFunctions(connection);

    public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData,
        CancellationToken cancellationToken = default)
    {
        AddFunctions(connection);
        return Task.CompletedTask;
    }

    private static void AddFunctions(DbConnection connection)
        => ((SqliteConnection)connection).CreateFunction("Len", (string? text) => text?.Length);
}
