/*
 * Owns one host process per application and one shared pipe client to it, and hands that client to
 * every USB Modbus connection. EnsureRunning starts the host with a fresh random pipe name.
 * GetOrCreateClient connects to that pipe, runs Init for a vendor and product pair and sets the
 * timeout, then, outside the lock, polls until the device reports connected.
 * GetOrCreateStreamResource wraps whatever client is already connected, so it must follow a
 * successful GetOrCreateClient. A count of live connections blocks switching to another product
 * while any are open, and Shutdown or Dispose closes the client before waiting on or killing the
 * process.
 */
using System.Diagnostics;
using System.Threading;
using ModbusWrapper.Utils;

namespace RENVETRO.UsbTransport
{
    /// <summary>
    /// Process singleton that manages a single AldeliaUsbHost.exe instance and a shared pipe connection.
    ///
    /// Each <see cref="UsbModbusConnection"/> (one per device) shares the same pipe client,
    /// but creates its own Modbus helper with the correct slave address.
    ///
    /// Thread safety: all shared-state mutations are protected by a lock.
    /// </summary>
    public sealed class UsbHostProcessManager : IDisposable
    {
        /// <summary>
        /// Lazy with only a factory uses its default thread-safe mode, so the single instance is
        /// created once on first use of Instance.
        /// </summary>
        private static readonly Lazy<UsbHostProcessManager> _lazy =
            new Lazy<UsbHostProcessManager>(() => new UsbHostProcessManager());

        public static UsbHostProcessManager Instance => _lazy.Value;

        private Process _hostProcess;
        private string _pipeName;
        private UsbPipeClient _sharedClient;
        private UsbPipeStreamResource _sharedStreamResource;
        /// <summary>
        /// True only after Init returned status 0 on the current client; cleared whenever the
        /// client is replaced or a new Init is attempted.
        /// </summary>
        private bool _isWinDriverInitialized;
        private int _lastInitProductId;
        /// <summary>
        /// Timeout last sent to the host; reset to 0 on cleanup so a new client receives SetTimeout
        /// for any nonzero timeout.
        /// </summary>
        private int _lastTimeoutMs;
        /// <summary>
        /// Number of live UsbModbusConnection objects, guarded by _lock and never allowed below
        /// zero.
        /// </summary>
        private int _activeConnectionCount;
        private bool _isDisposed;
        private readonly object _lock = new object();

        private UsbHostProcessManager()
        {
        }

        /// <summary>
        /// False when no process was started, when cleanup set the field to null, or when the
        /// process has exited.
        /// </summary>
        public bool IsRunning => _hostProcess is {HasExited: false};
        public bool IsClientConnected => _sharedClient != null && _sharedClient.IsConnected && IsRunning;

        /// <summary>
        /// Starts the AldeliaUsbHost.exe process if not already running and returns the pipe name.
        /// The lock ensures only one process instance.
        /// </summary>
        public string EnsureRunning()
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            lock (_lock)
            {
                // Both conditions are needed: a live process with no pipe name would leave nothing
                // to return.
                if (IsRunning && _pipeName != null)
                    return _pipeName;

                // Stale state from a dead process — clean up first
                CleanupProcess();

                // A new GUID in the dashless N format gives each host start its own pipe name, so
                // a restarted host never shares a name with an earlier one.
                _pipeName = $"AldeliaUsb_{Guid.NewGuid():N}";
                const string exeName = AldeliaUsbConstants.HostExeName;

                var exePath = Path.Combine(AppContext.BaseDirectory, exeName);
                if (!File.Exists(exePath))
                    throw new FileNotFoundException(
                        $"USB host executable not found at: {exePath}", exePath);

                // The host receives the full pipe path as its only argument; stderr is redirected
                // so an immediate failure can report the host's error text.
                var startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = $@"\\.\pipe\{_pipeName}",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                };

                _hostProcess = Process.Start(startInfo)
                    ?? throw new InvalidOperationException($"Failed to start {exeName}");

                // Catches only a host that already died at this point; a slower failure shows up
                // later as a failed pipe connect.
                if (_hostProcess.HasExited)
                {
                    string stderr = _hostProcess.StandardError.ReadToEnd();
                    throw new InvalidOperationException(
                        $"{exeName} exited immediately with code {_hostProcess.ExitCode}. stderr: {stderr}");
                }

                // stderr is drained (and dropped) while the host runs, so a full pipe never blocks it.
                _hostProcess.BeginErrorReadLine();
                return _pipeName;
            }
        }

        /// <summary>
        /// Scans for USB devices without requiring a specific product ID.
        /// Starts the host process, inits the driver with VID only (PID=0),
        /// enumerates devices, then disconnects. Safe to call before "Test Connection".
        /// </summary>
        public UsbDeviceInfo[] ScanForDevices()
        {
            string pipeName;

            lock (_lock)
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);

                // Quick check: if the host is already running and our client is connected,
                // reuse it instead of starting a new process (avoids conflicts).
                if (_sharedClient != null && _sharedClient.IsConnected && IsRunning)
                {
                    return _sharedClient.ListDevices();
                }
            }

            // The lock was released above, so starting the host, connecting and the 2-second wait
            // below do not block other manager calls.
            pipeName = EnsureRunning();
            using UsbPipeClient tempClient = new UsbPipeClient();

            // This client is disposed at method exit by the using declaration and never becomes
            // the shared client.
            tempClient.Connect(pipeName, timeoutMs: 5000);

            // Init with VID only, PID=0 → accepts all devices of the vendor.
            uint initStatus = tempClient.Init(vid: AldeliaUsbConstants.VendorId, pid: 0);
            // A nonzero Init status yields an empty array rather than an exception, so callers see
            // no devices when none of the vendor's hardware responds.
            if (initStatus != 0)
            {
                // Device may not be present — that's OK for scanning
                return Array.Empty<UsbDeviceInfo>();
            }

            // Give the host a moment to complete the initial device reset
            Thread.Sleep(2000);

            UsbDeviceInfo[] devices = tempClient.ListDevices();
            return devices;
        }

        /// <summary>
        /// Gets or creates the shared pipe client. Both the data plane (ReadHoldingRegisters,
        /// WriteSingleRegister, ReadCoils) and the status plane (HasConnectivity, GetDeviceStatus)
        /// use the same single pipe connection.
        /// </summary>
        internal UsbPipeClient GetOrCreateClient(int productId, int timeoutMs)
        {
            UsbPipeClient client;

            lock (_lock)
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);

                // Client exists, connected, and initialized with same product ID — reuse
                if (_sharedClient is {IsConnected: true} && IsRunning &&
                    _isWinDriverInitialized && _lastInitProductId == productId)
                {
                    return _sharedClient;
                }

                // Re-initialization for a different product ID is only allowed
                // while no connections are active.
                if (_isWinDriverInitialized && _lastInitProductId != productId)
                {
                    // Throwing here keeps a new Init on the shared client from switching the
                    // device under connections that are still open.
                    if (_activeConnectionCount > 0)
                    {
                        throw new InvalidOperationException(
                            $"Cannot re-initialize USB for product 0x{productId:X4} while {_activeConnectionCount} " +
                            $"active connection(s) exist for product 0x{_lastInitProductId:X4}. " +
                            "Dispose existing connections first.");
                    }
                }

                // Process died or client disconnected — clean up and restart
                if (!IsRunning || _sharedClient is null or {IsConnected: false})
                {
                    // CleanupClient also clears the stream resource, the Init flag and the stored
                    // timeout, so the new client is initialized and given its timeout below.
                    CleanupClient();
                    var pipeName = EnsureRunning();
                    _sharedClient = new UsbPipeClient();
                    try
                    {
                        _sharedClient.Connect(pipeName, timeoutMs: 5000);
                    }
                    catch
                    {
                        // The half-made client is disposed and cleared, so the next call starts
                        // again from the null-client case.
                        _sharedClient.Dispose();
                        _sharedClient = null;
                        throw;
                    }
                    // A fresh pipe connection has not been sent Init, so the check below must run
                    // it.
                    _isWinDriverInitialized = false;
                }

                // For example, after Init for product 0x1234, a call for 0x5678 with no open
                // connections passes the guard above and runs Init again here.
                if (!_isWinDriverInitialized || _lastInitProductId != productId)
                {
                    // A failed init leaves the host with no device open, whichever product was open before.
                    _isWinDriverInitialized = false;
                    uint initStatus = _sharedClient.Init(vid: AldeliaUsbConstants.VendorId, (ushort)productId);
                    if (initStatus != 0)
                        throw new IOException($"USB Init failed with status: 0x{initStatus:X8}");
                    _isWinDriverInitialized = true;
                    _lastInitProductId = productId;
                }

                // SetTimeout is sent only when the value changed; because cleanup resets the
                // stored value to 0, a 3000 ms timeout is sent again after every reconnect.
                if (timeoutMs != _lastTimeoutMs)
                {
                    _sharedClient.SetTimeout((uint)timeoutMs);
                    _lastTimeoutMs = timeoutMs;
                }

                client = _sharedClient;
            }

            // Wait briefly for the device read pipe to enumerate, but do NOT hold the manager lock.
            // Holding _lock in a busy-wait loop would block concurrent callers of GetOrCreateClient/Dispose.
            bool deviceConnected = false;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // Probes about every 500 ms until DeviceWaitTimeoutSec elapses; each probe is a full
            // command round trip that queues behind other commands on the shared client.
            while (sw.Elapsed.TotalSeconds < AldeliaUsbConstants.DeviceWaitTimeoutSec)
            {
                if (client.IsDeviceConnected())
                {
                    deviceConnected = true;
                    break;
                }
                Thread.Sleep(500);
            }

            // The host stays initialized and the client stays shared; only this caller gets null.
            if (!deviceConnected)
                return null; // Device not present

            return client;
        }

        /// <summary>
        /// Returns the shared stream resource for UsbTransport integration.
        /// </summary>
        internal UsbPipeStreamResource GetOrCreateStreamResource(int timeoutMs)
        {
            lock (_lock)
            {
                ObjectDisposedException.ThrowIf(_isDisposed, this);
                // Returns null when no connected client exists, which is why it depends on
                // GetOrCreateClient having run first.
                if (_sharedClient == null || !_sharedClient.IsConnected)
                    return null;

                if (_sharedStreamResource == null)
                {
                    _sharedStreamResource = new UsbPipeStreamResource(
                        _sharedClient, readTimeout: timeoutMs, writeTimeout: timeoutMs);
                }
                else
                {
                    // One stream resource is shared, so a new timeout applies to every connection
                    // using it and the last caller's value wins.
                    _sharedStreamResource.ReadTimeout = timeoutMs;
                    _sharedStreamResource.WriteTimeout = timeoutMs;
                }

                return _sharedStreamResource;
            }
        }

        /// <summary>
        /// Increments the active connection reference count.
        /// Called when a <see cref="UsbModbusConnection"/> is successfully created.
        /// </summary>
        internal void IncrementConnectionCount()
        {
            lock (_lock)
            {
                _activeConnectionCount++;
            }
        }

        /// <summary>
        /// Decrements the active connection reference count.
        /// Called when a <see cref="UsbModbusConnection"/> is disposed.
        /// </summary>
        internal void DecrementConnectionCount()
        {
            lock (_lock)
            {
                // Clamped at zero so an unmatched decrement cannot make the count negative and let
                // a later product switch pass while a connection is open.
                if (_activeConnectionCount > 0)
                    _activeConnectionCount--;
            }
        }

        /// <summary>
        /// Disposes the shared client, waits for the host process to exit and kills it
        /// if it does not exit within the timeout. Safe to call multiple times.
        /// </summary>
        public void Shutdown(TimeSpan timeout)
        {
            lock (_lock)
            {
                // Also drops the stream resource and Init flag, so a later GetOrCreateClient
                // rebuilds everything.
                CleanupClient();

                if (_hostProcess is null or {HasExited: true})
                {
                    CleanupProcess();
                    return;
                }

                // The timeout is cast to int milliseconds; after a kill, a further wait of up to
                // one second lets the process finish ending.
                try
                {
                    // Pipe is closed above, now wait for process exit
                    if (!_hostProcess.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        _hostProcess.Kill();
                        _hostProcess.WaitForExit(1000);
                    }
                }
                catch (InvalidOperationException)
                {
                    // Process already exited between check and kill
                }
                finally
                {
                    // Runs on every path, so the Process handle and pipe name are released even
                    // when waiting or killing throws.
                    CleanupProcess();
                }
            }
        }

        private void CleanupClient()
        {
            _sharedStreamResource = null;
            if (_sharedClient != null)
            {
                try { _sharedClient.Dispose(); } catch { /* Ignore */ }
                _sharedClient = null;
            }
            _isWinDriverInitialized = false;
            _lastTimeoutMs = 0;
        }

        private void CleanupProcess()
        {
            CleanupClient();
            if (_hostProcess != null)
            {
                try { _hostProcess.Dispose(); } catch { /* Ignore */ }
                _hostProcess = null;
            }
            _pipeName = null;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;
                // Only the first Dispose gets past this flag to run Shutdown; afterwards the
                // manager's public entry points throw ObjectDisposedException.
                _isDisposed = true;
            }

            // Use the same shutdown path so _hostProcess is properly waited on / killed.
            Shutdown(TimeSpan.FromSeconds(3));
        }
    }
}
