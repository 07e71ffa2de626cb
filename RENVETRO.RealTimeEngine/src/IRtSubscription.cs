namespace RENVETRO.RealTimeEngine;

/// <summary>Per-subscriber handle returned by <see cref="IRealTimeDataService.Subscribe"/>.</summary>
public interface IRtSubscription : IDisposable
{
    /// <summary>Raises the subscriber-requested polling interval (max wins). Throttling is delivery-side only.</summary>
    void ChangeRate(int requestedPollingIntervalMs);
}
