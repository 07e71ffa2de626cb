/*
 * Before every synchronous or asynchronous save, counts each entity the change tracker holds as
 * Added and passes that number to the callback given at construction. It also holds two static
 * helpers: one swaps a log value in a collection for an existing entity matched by
 * UniqueIdentifier, and the other walks an entry's related entities.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using RENVETRO.DataModels.DB;

namespace RENVETRO.DataAccess;

public class LogValueReuseInterceptor : SaveChangesInterceptor {
    /// <summary>
    /// Each interceptor reports to the callback it was constructed with.
    /// </summary>
    private readonly Action<int> _onNewEntitiesAdded;
    
    public LogValueReuseInterceptor(Action<int> onNewEntitiesAdded) {
        _onNewEntitiesAdded = onNewEntitiesAdded;
    }

    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result) {
        HandleLogDuplicates(eventData.Context);
        return base.SavingChanges(eventData, result);
    }

    public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = new CancellationToken()) {
        HandleLogDuplicates(eventData.Context);
        return await base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    /// <summary>
    /// Counts added entities of every type, not only LogValue, and runs before EF writes anything,
    /// so the number is what this save is about to insert; a null callback is skipped.
    /// </summary>
    private void HandleLogDuplicates(DbContext context) {
        ImmutableArray<EntityEntry<LogValue>> added = context.ChangeTracker.Entries<LogValue>().Where(e => e.State == EntityState.Added).ToImmutableArray();
        int changes = context.ChangeTracker.Entries().Count(e => e.State == EntityState.Added);
        _onNewEntitiesAdded?.Invoke(changes);
    }

    /// <summary>
    /// When a field shares the added value's UniqueIdentifier, it is removed and existingEntity is
    /// added in its place; otherwise the collection is left unchanged.
    /// </summary>
    private static void UpdateFields(ICollection<LogValue> fields, LogValue addedValue, LogValue existingEntity) {
        LogValue existingField = fields.FirstOrDefault(f => f.UniqueIdentifier == addedValue.UniqueIdentifier);
        if(existingField != null) {
            fields.Remove(existingField);
            fields.Add(existingEntity);
        }
    }
    /// <summary>
    /// Lazily yields entries for the entities reached from the given one: each element of every
    /// non-null collection navigation, each non-null reference, then principals of foreign keys
    /// that have no navigation. Foreign keys already covered by a navigation are remembered so they
    /// are not looked up twice.
    /// </summary>
    private static IEnumerable<EntityEntry> GetRelatedEntries(DbContext context, EntityEntry entry) {
        IEntityType entityType = entry.Metadata;
        HashSet<IForeignKey> handledForeignKeys = new HashSet<IForeignKey>();
        
        // Navigations
        foreach (INavigation navigation in entityType.GetNavigations()) {
            if (navigation.IsCollection) {
                if ((entry.Collection(navigation.Name).CurrentValue is IEnumerable<object> collection)) {
                    foreach (object relatedEntity in collection) {
                        yield return context.Entry(relatedEntity);
                    }
                }
            }
            else {
                object relatedEntity = entry.Reference(navigation.Name).CurrentValue;
                if (relatedEntity != null) {
                    yield return context.Entry(relatedEntity);
                }
            }

            handledForeignKeys.Add(navigation.ForeignKey);
        }

        // FKs
        foreach (IForeignKey foreignKey in entityType.GetForeignKeys().Except(handledForeignKeys)) {
            object[] keyValues = foreignKey.Properties
                                           .Select(p => entry.Property(p.Name).CurrentValue)
                                           .ToArray();

            // A key with any null part cannot name a principal and is skipped; Find returns a
            // tracked entity if there is one and otherwise queries the database.
            if (keyValues.All(v => v != null)) {
                object relatedEntity = context.Find(foreignKey.PrincipalEntityType.ClrType, keyValues);
                if (relatedEntity != null) {
                    yield return context.Entry(relatedEntity);
                }
            }
        }
    }
}
