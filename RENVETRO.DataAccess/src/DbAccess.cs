/*
 * Provides the Entity Framework Core context for the application's database. It picks SQLite or
 * Access (Jet over OLE DB) from the extension of a single data-source path, which is kept in a
 * static field shared by all instances. Constructors set that path. OnConfiguring wires up the
 * matching provider along with interceptors that raise this context's events, and OnModelCreating
 * declares indexes, check constraints and cascade deletes. Before each save, every added or
 * modified DataLogRecord has its data blob refreshed before the base save runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using RENVETRO.DataModels.DB;
using RENVETRO.Services.Interfaces.OptionsService;
using IsolationLevel = System.Data.IsolationLevel;

namespace RENVETRO.DataAccess;

public class DbAccess : DbContext {
    /// <summary>
    /// Static, so whichever constructor ran last decides the database for every instance, including
    /// the static IsJet and IsSqlite checks.
    /// </summary>
    private static string _databaseFilePath;

    /// <summary>
    /// GetDataSource keeps a path that is already set and otherwise falls back to configuration,
    /// throwing if no valid path turns up.
    /// </summary>
    public DbAccess() {
        _databaseFilePath = GetDataSource();
    }

    /// <summary>
    /// Overwrites the shared path without validating it; a blank value makes OnConfiguring leave
    /// the options unconfigured.
    /// </summary>
    public DbAccess(IOptionsProvider optionsProvider) {
        _databaseFilePath = optionsProvider.GetOption("DataSource");
    }
    
    /// <summary>
    /// Both checks go through GetDataSource, so they throw when no valid path can be found; a file
    /// named 'plant.MDB' counts as Jet, 'plant.db' as SQLite, and any other extension as neither.
    /// </summary>
    public static bool IsJet() => IsExtension("mdb", GetDataSource());
    public static bool IsSqlite() => IsExtension("db", GetDataSource());

    /// <summary>
    /// Path.GetExtension returns the suffix with its dot, such as '.db', which is trimmed to 'db'
    /// and compared ignoring case.
    /// </summary>
    private static bool IsExtension(string extension, string databaseFilePath)
        => string.Equals(Path.GetExtension(databaseFilePath).Trim('.'), extension, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Lookup order is the current static value, then DataSource in the app settings, then the same
    /// key in '&lt;entry module name&gt;.config' opened explicitly; once a non-blank value is
    /// stored, configuration is not read again.
    /// </summary>
    private static string GetDataSource() {
        if(string.IsNullOrWhiteSpace(_databaseFilePath)) {
            _databaseFilePath = ConfigurationManager.AppSettings["DataSource"];
            if(string.IsNullOrWhiteSpace(_databaseFilePath)) {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if(entryAssembly == null) {
                    throw new InvalidOperationException("No entry assembly found.");
                }

                ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap
                {
                    ExeConfigFilename = $"{entryAssembly.ManifestModule.Name}.config"
                };
                _databaseFilePath = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None).AppSettings.Settings["DataSource"]?.Value;
            }
        }
        // A blank result, or any character from Path.GetInvalidPathChars, ends in
        // InvalidDataException quoting the value.
        if(string.IsNullOrWhiteSpace(_databaseFilePath) || _databaseFilePath.Any(f => Path.GetInvalidPathChars().Contains(f))) {
            throw new InvalidDataException("DB file name invalid: `" + _databaseFilePath + "`");
        }
        return _databaseFilePath;
    }
    
    /// <summary>
    /// Does nothing when options were supplied from outside or no path is set. At most one provider
    /// branch applies; an unknown extension configures no provider but still adds the interceptors,
    /// lazy-loading proxies and Debug logging of warnings.
    /// </summary>
    [SupportedOSPlatform("windows")]
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
        if(optionsBuilder.IsConfigured || string.IsNullOrWhiteSpace(_databaseFilePath)) {
            return;
        }
        if(IsSqlite()) {

            // ReadWriteCreate creates the SQLite file when it is missing, and split queries load
            // each included collection with its own statement.
            SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder
            {
                Mode = SqliteOpenMode.ReadWriteCreate,
                DataSource = _databaseFilePath,
            };
            
            optionsBuilder.UseSqlite(connectionStringBuilder.ToString(), providerOptions => providerOptions.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery));
        }
        if(IsJet()) {
            // Uses the Access database engine through OLE DB, keeps milliseconds in date values
            // and retries failed commands through the Jet execution strategy.
            EntityFrameworkCore.Jet.Data.JetConnectionStringBuilder connectionStringBuilder = new EntityFrameworkCore.Jet.Data.JetConnectionStringBuilder(EntityFrameworkCore.Jet.Data.DataAccessProviderType.OleDb)
            {
                Provider = "Microsoft.ACE.OLEDB.16.0",
                DataSource = _databaseFilePath,
            };

            optionsBuilder.UseJet(connectionStringBuilder.ToString(), providerOptions => {
                providerOptions.EnableMillisecondsSupport();
                providerOptions.EnableRetryOnFailure();
                providerOptions.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery);
                providerOptions.ExecutionStrategy(dependencies => new EntityFrameworkCore.Jet.Storage.Internal.JetExecutionStrategy(dependencies));
			});
			
			// The lambda reads the event only when a command runs, so handlers subscribed after
			// configuration are still called.
			optionsBuilder.AddInterceptors(new CommandInterceptor(() => CommandExecuted?.Invoke()));
		}
		optionsBuilder.AddInterceptors(new ParameterReuseInterceptor());
		optionsBuilder.AddInterceptors(LogValueReadCounter);

		optionsBuilder.UseLazyLoadingProxies();
        optionsBuilder.LogTo(s => { Debug.WriteLine(s); }, LogLevel.Warning);
    }
    /// <summary>
    /// EF's parameterless SaveChanges() forwards to this overload, so blobs are refreshed on both
    /// paths before the base save detects and writes changes.
    /// </summary>
    public override int SaveChanges(bool acceptAllChangesOnSuccess) {
        UpdateDataBlobsBeforeSave();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default) {
        UpdateDataBlobsBeforeSave();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    /// <summary>
    /// Entries&lt;T&gt;() runs change detection first, so edits made since the last save are seen;
    /// on an 8-core machine up to 80 records are updated at once.
    /// </summary>
    private void UpdateDataBlobsBeforeSave() {
        IEnumerable<DataLogRecord> recordsToUpdate = ChangeTracker.Entries<DataLogRecord>()
                                                                  .Where(e => e.State is EntityState.Added or EntityState.Modified)
                                                                  .Select(e => e.Entity);

        Parallel.ForEach(recordsToUpdate, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount * 10 }, record => {
            record.UpdateDataBlob();
        });
    }
    
    /// <summary>
    /// One for all contexts: a new materialization interceptor per context would make EF build its
    /// internal services for each context, and EF refuses that after twenty.
    /// </summary>
    private static readonly LogValueReadInterceptor LogValueReadCounter =
        new((context, count) => ((DbAccess)context).LogValueReadFromDb?.Invoke(count));

    /// <summary>
    /// Only wired up for Jet databases, in OnConfiguring.
    /// </summary>
    public event Action CommandExecuted;
    public event Action<int> NewEntitiesAdded;
    public event Action<int> LogValueReadFromDb;

    [SupportedOSPlatform("windows")]
    protected override void OnModelCreating(ModelBuilder modelBuilder) {
        // Jet SQL names the length function Len and SQLite names it LENGTH; on SQLite the
        // constraint reads 'LENGTH(ParameterName) >= 1', which rejects an empty name.
        string lengthFunction = Database.IsJet() ? "Len" : "LENGTH";

        base.OnModelCreating(modelBuilder);
        modelBuilder.Entity<Parameter>(p => {
            p
               .Property(pa => pa.UniqueIdentifier)
               .HasMaxLength(256);
            p
               .HasIndex(pa => pa.UniqueIdentifier)
               .IsUnique();
        });

        modelBuilder.Entity<ConfigValue>(c => {
            // Deleting a parameter deletes its config values.
            c.HasOne(cv => cv.Parameter)
             .WithMany()
             .OnDelete(DeleteBehavior.Cascade);

            c.ToTable("ConfigValue", t => {
                t.HasCheckConstraint("CK_ConfigValue_ParameterName_MinLength", lengthFunction + "(ParameterName) >= 1");
            });

            c.HasIndex(cv => cv.ParameterName);
            c.HasIndex(cv => cv.ParameterIdentifier);
        });

        modelBuilder.Entity<LogValue>(c =>
        {
            c.HasOne(cv => cv.Parameter)
             .WithMany()
             .OnDelete(DeleteBehavior.Cascade);

            c.ToTable("LogValue", t => {
                t.HasCheckConstraint("CK_LogValue_ParameterName_MinLength", lengthFunction + "(ParameterName) >= 1");
            });

            c.HasIndex(cv => cv.ParameterName);
            c.HasIndex(cv => cv.ParameterIdentifier);
        });

        modelBuilder.Entity<Group>(g => {
            // The parent is optional; deleting a parent group deletes its child groups.
            g.HasOne(gr => gr.ParentGroup)
             .WithMany()
             .IsRequired(false)
             .OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<Device>(d => {
            // Every device needs a group, a name and a model; deleting a group deletes its
            // devices.
            d.HasOne(dev => dev.Group)
             .WithMany()
             .IsRequired()
             .OnDelete(DeleteBehavior.Cascade);

            _ = d.Property(dev => dev.Name)
                 .IsRequired();
            _ = d.Property(dev => dev.Model)
                 .IsRequired();

            // A device's configuration values go with it.
            d.HasMany(dev => dev.ConfigValue)
             .WithOne()
             .OnDelete(DeleteBehavior.Cascade);

        });

        // Recordings and reports are reached through Set<T>() by the repositories; a session's polls
        // go with it.
        modelBuilder.Entity<RecordingSession>();
        modelBuilder.Entity<RecordingPoll>(p => {
            // Polls carry no navigation to their session, so the relationship is declared through
            // SessionId alone; reports hang on DeviceId the same way.
            p.HasOne<RecordingSession>()
             .WithMany()
             .HasForeignKey(poll => poll.SessionId)
             .OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<CommissioningReport>(r => {
            r.HasOne<Device>()
             .WithMany()
             .HasForeignKey(report => report.DeviceId)
             .OnDelete(DeleteBehavior.Cascade);
        });
    }
}
