namespace RENVETRO.RealTimeEngine;

/// <summary>
/// In-process lease that keeps monitoring polling paused until disposed.
/// </summary>
public interface IRealTimePauseLease : IAsyncDisposable
{
    /// <summary>Marks engine buffers for eviction when the lease is released.</summary>
    void RequestEvictOnResume();
}
