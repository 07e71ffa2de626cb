// Stand-in for EntityFrameworkCore.Jet, the EF Core provider for Microsoft Access (Jet/ACE over OLE DB), which no registry serves and
// which runs on Windows only. UseJet hands on to the served SQLite provider on the file the connection string names: that file is
// then a SQLite database, not the Access format. Only the members DbAccess calls.
using EntityFrameworkCore.Jet.Data;
using EntityFrameworkCore.Jet.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Microsoft.EntityFrameworkCore;

public static class JetDbContextOptionsExtensions
{
    /// <summary>
    /// Opens the file named by "Data Source" (created when missing); "Provider" is not used.
    /// </summary>
    public static DbContextOptionsBuilder UseJet(this DbContextOptionsBuilder optionsBuilder, string connectionString,
        Action<JetDbContextOptionsBuilder>? jetOptionsAction = null)
    {
        var jetConnection = new JetConnectionStringBuilder(DataAccessProviderType.OleDb) { ConnectionString = connectionString };
        var sqliteConnection = new SqliteConnectionStringBuilder
        {
            DataSource = jetConnection.DataSource,
            Mode = SqliteOpenMode.ReadWriteCreate
        };
        optionsBuilder.UseSqlite(sqliteConnection.ToString());
        ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension(new JetOptionsExtension());
        optionsBuilder.AddInterceptors(new JetFunctionsInterceptor());
        jetOptionsAction?.Invoke(new JetDbContextOptionsBuilder(optionsBuilder));
        return optionsBuilder;
    }

    /// <summary>
    /// True when the context was configured with <see cref="UseJet"/>.
    /// </summary>
    public static bool IsJet(this DatabaseFacade database)
        => database.GetService<IDbContextOptions>().FindExtension<JetOptionsExtension>() is not null;
}
