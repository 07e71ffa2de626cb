/*
 * Describes USB devices listed by the host process and watches one device's connection by polling.
 * When polling starts, the watcher records the connected state once. A timer then probes the pipe
 * client at a fixed interval and raises DeviceChanged only when the probed state differs from the
 * last recorded one; a probe that throws counts as disconnected. The poll lock and the recorded
 * state are shared between timer callbacks. Dispose sets a flag that later callbacks check before
 * probing, and StartPolling can be called again because it tears down any earlier timer first.
 */
namespace RENVETRO.UsbTransport
{
    /// <summary>
    /// Represents a USB device reported by the USB host process.
    /// </summary>
    /// <param name="VendorId">USB Vendor ID.</param>
    /// <param name="ProductId">USB Product ID.</param>
    /// <param name="InterfaceNumber">USB interface number for multi-interface devices.</param>
    public record UsbDeviceInfo(ushort VendorId, ushort ProductId, uint InterfaceNumber);

    /// <summary>
    /// Provides polling-based disconnect detection for a USB device by periodically
    /// probing the device status and firing a <see cref="DeviceChanged"/> event when
    /// the connection state changes.
    /// </summary>
    /// <remarks>
    /// This watcher uses timer-based polling
    /// via <see cref="UsbPipeClient.IsDeviceConnected"/>.
    ///
    /// Polling occurs on a ThreadPool thread managed by <see cref="System.Threading.Timer"/>.
    /// The <see cref="DeviceChanged"/> event handler executes on that ThreadPool thread,
    /// not the thread that called <see cref="StartPolling"/>.
    /// </remarks>
    public sealed class UsbDeviceWatcher : IDisposable
    {
        private System.Threading.Timer _timer;
        private readonly UsbPipeClient _client;
        /// <summary>
        /// Last state captured at start or reported; each probe is compared against it, so only
        /// transitions raise the event. Written by StartPolling and, under _pollLock, by the poll
        /// callback.
        /// </summary>
        private bool _lastKnownState;
        private bool _isDisposed;
        private readonly object _pollLock = new object();

        /// <summary>
        /// Fired when the device connection state changes (connected → disconnected
        /// or disconnected → connected). The event handler runs on a ThreadPool thread.
        /// </summary>
        public event EventHandler<UsbDeviceChangedEventArgs> DeviceChanged;

        internal UsbDeviceWatcher(UsbPipeClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Starts polling the device status at the specified interval.
        /// </summary>
        /// <param name="intervalMs">Polling interval in milliseconds. Default is 2000 (2 seconds).</param>
        /// <exception cref="ObjectDisposedException">Thrown if the watcher has been disposed.</exception>
        public void StartPolling(int intervalMs = 2000)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            // Disposing any earlier timer first means calling StartPolling twice changes the
            // interval instead of leaving two timers probing the same client.
            StopPolling();

            // Capture initial state
            try
            {
                _lastKnownState = _client.IsDeviceConnected();
            }
            catch
            {
                // If the first probe throws, the device is taken as absent, so a later successful
                // probe reports a connect event.
                _lastKnownState = false;
            }

            // dueTime equals period, so with the default 2000 the first poll fires 2000 ms after
            // start and then every 2000 ms, using the state captured above as its baseline.
            _timer = new System.Threading.Timer(
                PollCallback, null,
                dueTime: intervalMs,
                period: intervalMs);
        }

        /// <summary>
        /// Stops the polling timer without disposing the watcher.
        /// </summary>
        public void StopPolling()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void PollCallback(object? state)
        {
            // A callback already queued when Dispose runs exits here without probing the client.
            if (_isDisposed)
                return;

            // Overlapping timer callbacks take turns, so each change of state is seen and reported once.
            lock (_pollLock)
            {
                try
                {
                    bool currentState = _client.IsDeviceConnected();

                    if (currentState != _lastKnownState)
                    {
                        _lastKnownState = currentState;
                        // The handler runs while _pollLock is held, so a slow handler delays the
                        // next callback's probe.
                        DeviceChanged?.Invoke(this, new UsbDeviceChangedEventArgs
                        {
                            IsConnected = currentState,
                        });
                    }
                }
                catch
                {
                    // Probe failed — transition to disconnected state
                    if (_lastKnownState)
                    {
                        _lastKnownState = false;
                        DeviceChanged?.Invoke(this, new UsbDeviceChangedEventArgs
                        {
                            IsConnected = false,
                        });
                    }
                }
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // Setting the flag before stopping the timer makes any callback still in flight return
            // early.
            _isDisposed = true;
            StopPolling();
        }
    }

    /// <summary>
    /// Provides data for the <see cref="UsbDeviceWatcher.DeviceChanged"/> event.
    /// </summary>
    public class UsbDeviceChangedEventArgs : EventArgs
    {
        /// <summary>
        /// <c>true</c> if the device is now connected; <c>false</c> if disconnected.
        /// </summary>
        public bool IsConnected { get; init; }
    }
}
