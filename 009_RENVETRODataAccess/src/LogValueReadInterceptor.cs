using Microsoft.EntityFrameworkCore.Diagnostics;
using RENVETRO.DataModels.DB;

namespace RENVETRO.DataAccess;

/// <summary>
/// The count runs for the interceptor's whole lifetime, not per query, so the third LogValue read
/// reports 3.
/// </summary>
public class LogValueReadInterceptor(Action<int> onEntitiesRead) : IMaterializationInterceptor
{
	private readonly Action<int> _onEntitiesRead = onEntitiesRead;
	private int _recordCount;

	public object? InitializedInstance(
		MaterializationInterceptionData materializationData,
		object entity)
	{
		if (entity is LogValue)
		{
			Interlocked.Increment(ref _recordCount);
			_onEntitiesRead?.Invoke(_recordCount);
		}

		return entity;
	}
}
