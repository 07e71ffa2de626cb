/*
 * Keeps each device's last known online flag and its last successful-communication time in two
 * concurrent dictionaries keyed by device id, with no persistence. It also holds one gate that
 * serialises device access across all devices. Callers pair AcquireDeviceAccessAsync with
 * ReleaseDeviceAccess. Timestamps come from the injected TimeProvider, so IsRecentlyCommunicated
 * can be driven by a fake clock.
 */
using RENVETRO.Services.Interfaces.MenuService;
using System.Collections.Concurrent;

namespace RENVETRO.OptionsService;

/// <summary>
/// In-memory connection state cache per device with device-access serialization
/// and successful-communication timestamps for fallback-grace lifecycle policy.
/// </summary>
public class DeviceConnectionStateService : IDeviceConnectionStateService, IDisposable
{
    private readonly ConcurrentDictionary<int, bool> _cache = new();
    private readonly ConcurrentDictionary<int, DateTime> _lastCommunicationUtc = new();
    /// <summary>
    /// One slot shared by every device id, so access to one device blocks access to all others;
    /// each Release must match a completed acquire.
    /// </summary>
    private readonly SemaphoreSlim _deviceAccessSemaphore = new(1, 1);
    private readonly TimeProvider _timeProvider;
    private bool _disposed;

    /// <summary>
    /// Creates a DeviceConnectionStateService with an injectable time provider for testability.
    /// </summary>
    public DeviceConnectionStateService(TimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    /// <inheritdoc />
    public bool? GetLastKnownIsOnline(int deviceId)
    {
        // Null means no state was ever recorded for the device, which is distinct from a stored
        // false.
        return _cache.TryGetValue(deviceId, out var isOnline) ? isOnline : null;
    }

    /// <inheritdoc />
    public void SetConnectionState(int deviceId, bool isOnline)
    {
        _cache[deviceId] = isOnline;
    }

    /// <inheritdoc />
    public void RecordSuccessfulCommunication(int deviceId)
    {
        // Overwrites any earlier time, so only the most recent success is kept.
        _lastCommunicationUtc[deviceId] = _timeProvider.GetUtcNow().UtcDateTime;
    }

    /// <inheritdoc />
    public DateTime? GetLastSuccessfulCommunicationUtc(int deviceId)
    {
        return _lastCommunicationUtc.TryGetValue(deviceId, out var utc) ? utc : null;
    }

    /// <inheritdoc />
    public bool IsRecentlyCommunicated(int deviceId, TimeSpan threshold)
    {
        if (!_lastCommunicationUtc.TryGetValue(deviceId, out var lastCommUtc))
            return false;

        var elapsed = _timeProvider.GetUtcNow().UtcDateTime - lastCommUtc;
        // Inclusive bound: last success at 10:00:00 with a 30 s threshold, checked at 10:00:30,
        // gives elapsed 30 s and returns true.
        return elapsed <= threshold;
    }

    /// <inheritdoc />
    public async Task AcquireDeviceAccessAsync(CancellationToken cancellationToken = default)
    {
        // If the token is cancelled first, this throws without taking the slot, so the caller must
        // not release.
        await _deviceAccessSemaphore.WaitAsync(cancellationToken);
    }

    /// <inheritdoc />
    public void ReleaseDeviceAccess()
    {
        _deviceAccessSemaphore.Release();
    }

    /// <summary>
    /// Disposes the device access semaphore.
    /// </summary>
    public void Dispose()
    {
        // The flag makes a second Dispose call a no-op.
        if (_disposed) return;
        _disposed = true;
        _deviceAccessSemaphore.Dispose();
        GC.SuppressFinalize(this);
    }
}
