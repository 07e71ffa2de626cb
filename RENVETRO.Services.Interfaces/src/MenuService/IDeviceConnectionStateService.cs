namespace RENVETRO.Services.Interfaces.MenuService;

/// <summary>
/// Service for managing device connection state polling
/// </summary>
public interface IDeviceConnectionStateService : IDisposable
{
    /// <summary>
    /// Gets the last known connection state for a device
    /// </summary>
    /// <param name="deviceId">Device identifier</param>
    /// <returns>True if online, False if offline, null if unknown</returns>
    bool? GetLastKnownIsOnline(int deviceId);

    /// <summary>
    /// Sets the connection state for a device
    /// </summary>
    /// <param name="deviceId">Device identifier</param>
    /// <param name="isOnline">Connection state</param>
    void SetConnectionState(int deviceId, bool isOnline);

    /// <summary>
    /// Records a successful communication with a device (any read or write) and fires
    /// <see cref="LastSuccessfulCommunicationChanged"/> so tiles re-render. The throttle
    /// window is checked in the fresh-write path only; cache hits bypass throttling
    /// so the tile indicator never goes stale.
    /// </summary>
    void RecordSuccessfulCommunication(int deviceId);

    /// <summary>
    /// UTC timestamp of the last successful communication with a device, or null if no
    /// communication has happened this session. In-memory, resets on app restart.
    /// </summary>
    DateTime? GetLastSuccessfulCommunicationUtc(int deviceId);

    /// <summary>
    /// True when the device had a successful communication event within the given window.
    /// Returns false when no event has been recorded for this device — Unknown is treated
    /// as "not recent" so callers fall through to their probe path.
    /// </summary>
    bool IsRecentlyCommunicated(int deviceId, TimeSpan threshold);

    /// <summary>
    /// App-wide acquire on the device-access semaphore — the bus is half-duplex, so only one
    /// device read/write runs at a time. Blocks until a permit is free.
    /// </summary>
    Task AcquireDeviceAccessAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Releases the device-access permit after a <see cref="AcquireDeviceAccessAsync"/>
    /// window. Single-threaded callers must release from the same async continuation that
    /// acquired; cross-thread pairing would trip the semaphore's release-count assertion.
    /// </summary>
    void ReleaseDeviceAccess();
}
