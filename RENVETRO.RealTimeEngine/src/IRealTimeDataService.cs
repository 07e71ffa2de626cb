using ModbusWrapper.Abstractions;

namespace RENVETRO.RealTimeEngine;

/// <summary>Service-facing subscription to the shared consolidated polling bus.</summary>
public interface IRealTimeDataService : IDisposable
{
    /// <summary>Registers a subscriber and returns a disposable handle with a synchronous rate-change channel.</summary>
    IRtSubscription Subscribe(RealTimeSubscriptionRequest request);

    /// <summary>Pauses the polling loop.</summary>
    void Pause();

    /// <summary>Resumes the polling loop.</summary>
    void Resume();

    /// <summary>Pauses polling, flushes in-flight reads, and evicts engine state until the lease is disposed.</summary>
    Task<IRealTimePauseLease> PauseForAsync(ConnectionDescriptor descriptor, CancellationToken token = default);

    /// <summary>
    /// IsPolling and IsPaused are reported as separate flags, so the service exposes both states
    /// independently.
    /// </summary>
    bool IsPolling { get; }

    /// <summary>
    /// True while polling is suspended through Pause or an active pause lease.
    /// </summary>
    bool IsPaused { get; }

    /// <summary>Device identifier of the last armed poll plan, or <c>null</c> when idle.</summary>
    int? ActiveDeviceId { get; }

    /// <summary>Number of currently registered subscribers.</summary>
    int SubscriberCount { get; }

    /// <summary>Effective polling interval derived from registered subscriber requests.</summary>
    int PollingIntervalMs { get; set; }

    /// <summary>Captures operational counters for the debug panel.</summary>
    RtEngineDiagnostics GetDiagnostics();
}
