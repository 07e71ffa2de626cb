using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using RENVETRO.DataModels.DB;

namespace RENVETRO.DataAccess;

/// <summary>
/// Before a save, each added Parameter whose UniqueIdentifier matches a stored row or an earlier
/// added Parameter is detached, and its ConfigValue and LogValue entries are repointed, so each
/// identifier is written once.
/// </summary>
public class ParameterReuseInterceptor : SaveChangesInterceptor
{
	public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
	{
		HandleParameterDuplicates(eventData.Context!).Wait();
		return base.SavingChanges(eventData, result);
	}

	public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
		DbContextEventData eventData,
		InterceptionResult<int> result,
		CancellationToken cancellationToken = new CancellationToken())
	{
		await HandleParameterDuplicates(eventData.Context!);
		return await base.SavingChangesAsync(eventData, result, cancellationToken);
	}

	private static async Task HandleParameterDuplicates(DbContext context)
	{
		await Task.Run(() =>
		{
			var parameterEntries = context.ChangeTracker.Entries<Parameter>()
				.Where(e => e.State == EntityState.Added).ToList();

			if (parameterEntries == null)
			{
				return;
			}

			// Collect unique identifiers to minimize database queries
			var uniqueIdentifiers = parameterEntries
				.Select(e => e.Entity.UniqueIdentifier)
				.ToImmutableHashSet();

			// Prefetch existing parameters in a single query
			var existingParameters = context
				.Set<Parameter>()
				.Where(p => uniqueIdentifiers.Contains(p.UniqueIdentifier))
				.ToDictionary(p => p.UniqueIdentifier);

			// Every tracked ConfigValue and LogValue is grouped by ParameterIdentifier, whatever
			// its state, so a single pass finds the values to repoint.
			var cvCollection = context.ChangeTracker.Entries<ConfigValue>()
				.ToLookup(cv => cv.Entity.ParameterIdentifier);

			var lvCollection = context.ChangeTracker.Entries<LogValue>()
				.ToLookup(lv => lv.Entity.ParameterIdentifier);

			foreach (var entry in parameterEntries)
			{
				// A hit is either a stored row or an added Parameter cached further down in this
				// same pass.
				if (existingParameters.TryGetValue(entry.Entity.UniqueIdentifier, out var existingParameter))
				{
					// The parameter already exists; update references in ConfigValue entries
					UpdateConfigValueReferences(cvCollection, lvCollection, entry.Entity.UniqueIdentifier, existingParameter);

					// Prevent the new Parameter from being saved
					entry.State = EntityState.Detached;
				}
				else
				{
					// A new parameter will be added
					// Since parameters are parsed in chronological order, this indicates the FIRST time the parameter is being saved.
					// We MUST cache the uniqueIdentifier into existingParameters dictionary to ensure that subsquent parameters with the same ID will not be re-added to the DB
					UpdateConfigValueReferences(cvCollection, lvCollection, entry.Entity.UniqueIdentifier, entry.Entity);
					// The key is known to be absent, so Add cannot throw, and a later added entry
					// with this identifier takes the branch above.
					existingParameters.Add(entry.Entity.UniqueIdentifier, entry.Entity);
				}
			}
		});
	}

	/// <summary>
	/// An identifier with no matching values yields empty groups, and nothing changes.
	/// </summary>
	private static void UpdateConfigValueReferences(ILookup<int?, EntityEntry<ConfigValue>> cvCollection, ILookup<int?, EntityEntry<LogValue>> lvCollection, int uniqueIdentifier, Parameter newParameter)
	{
		// Update ConfigValue entries to reference the existing Parameter
		var relevantCvs = cvCollection[uniqueIdentifier];
		var relevantLvs = lvCollection[uniqueIdentifier];
		foreach (var configValueEntry in relevantCvs)
		{
			configValueEntry.Entity.Parameter = newParameter;
		}

		foreach (var logValueEntry in relevantLvs)
		{
			logValueEntry.Entity.Parameter = newParameter;
		}
	}
}
