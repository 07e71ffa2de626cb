using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using RENVETRO.DataModels.DB;

namespace RENVETRO.DataAccess;

/// <summary>
/// The count runs for a context's whole lifetime, not per query, so the third LogValue read
/// reports 3. One instance serves every context (EF keeps materialization interceptors among its
/// internal services, which a new instance per context would build anew each time).
/// </summary>
public class LogValueReadInterceptor(Action<DbContext, int> onEntitiesRead) : IMaterializationInterceptor
{
	private readonly Action<DbContext, int> _onEntitiesRead = onEntitiesRead;
	private readonly ConditionalWeakTable<DbContext, StrongBox<int>> _recordCounts = new();

	public object? InitializedInstance(
		MaterializationInterceptionData materializationData,
		object entity)
	{
		if (entity is LogValue)
		{
			var recordCount = _recordCounts.GetOrCreateValue(materializationData.Context);
			_onEntitiesRead?.Invoke(materializationData.Context, Interlocked.Increment(ref recordCount.Value));
		}

		return entity;
	}
}
