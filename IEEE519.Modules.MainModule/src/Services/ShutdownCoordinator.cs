using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IEEE519.Modules.MainModule.Services;

/// <summary>
/// Single coordinator for every shutdown entry point. <see cref="BeginShutdown"/> is idempotent
/// via <see cref="Interlocked.CompareExchange(ref int, int, int)"/>; subsequent calls log "second shutdown
/// ignored" and return. The coordinator:
/// <list type="number">
///   <item><description>Cancels its own <see cref="ShutdownToken"/>.</description></item>
///   <item><description>Disposes <see cref="System.IDisposable"/> resources registered via
///     <see cref="RegisterForDispose"/> in FIFO order.</description></item>
///   <item><description>Restores foreground focus to the parent application on the
///     WPF dispatcher via <see cref="Helpers.ParentAppFocus.RestoreToParentApp"/>. On exception,
///     logs a warning.</description></item>
///   <item><description>Invokes the WPF shutdown delegate, then schedules a watchdog that calls
///     <see cref="Environment.Exit"/> with the original exit code after the watchdog delay
///     (default 2s, configurable for tests).</description></item>
/// </list>
///
/// <para><b>Test injection:</b> the <see cref="ShutdownCoordinator(ILogger, Action{int}?, Action{int}?, Action?, TimeSpan?)"/>
/// overload lets tests substitute the process-exit + WPF-shutdown delegates with assertable doubles.</para>
/// </summary>
public sealed class ShutdownCoordinator : IShutdownCoordinator, IDisposable
{
    private const int StateIdle = 0;
    private const int StateShuttingDown = 1;

    private readonly CancellationTokenSource _cts = new();
    private readonly CancellationTokenSource _watchdogCts = new();
    private readonly object _disposableLock = new();
    private readonly List<IDisposable> _disposables = new();
    private readonly ILogger _logger;
    private readonly Action<int> _exitProcess;
    private readonly Action<int> _wpfShutdown;
    private readonly Action _focusRestore;
    private readonly TimeSpan _watchdogDelay;

    private Task? _watchdogTask;
    private int _state = StateIdle;
    private int _disposed;

    /// <summary>Production ctor. <see cref="Environment.Exit(int)"/> + WPF
    /// <see cref="Application.Shutdown()"/> default to the production delegates.</summary>
    public ShutdownCoordinator()
        : this(logger: null, exitProcess: null, wpfShutdown: null, focusRestore: null, watchdogDelay: null) { }

    /// <summary>Test-friendly ctor. Each delegate is optional (production defaults wired
    /// when null). <paramref name="watchdogDelay"/> is the wait between WPF shutdown
    /// invocation and forced process exit; default 2s.
    /// <paramref name="exitProcess"/> and <paramref name="wpfShutdown"/> accept the same
    /// <c>int</c> exit code as <see cref="BeginShutdown"/>.</summary>
    public ShutdownCoordinator(
        ILogger? logger,
        Action<int>? exitProcess,
        Action<int>? wpfShutdown,
        Action? focusRestore,
        TimeSpan? watchdogDelay)
    {
        _logger = logger ?? NullLogger.Instance;
        _exitProcess = exitProcess ?? Environment.Exit;
        _wpfShutdown = wpfShutdown ?? DefaultWpfShutdown;
        _focusRestore = focusRestore ?? Helpers.ParentAppFocus.RestoreToParentApp;
        _watchdogDelay = watchdogDelay ?? TimeSpan.FromSeconds(2);
    }

    public CancellationToken ShutdownToken => _cts.Token;

    public bool IsShuttingDown => Volatile.Read(in _state) == StateShuttingDown;

    public void RegisterForDispose(IDisposable resource)
    {
        ArgumentNullException.ThrowIfNull(resource);

        lock (_disposableLock)
        {
            // This check runs under the same lock that DisposeAllRegistered takes for its
            // snapshot. A resource is therefore either in the snapshot or disposed here, never
            // missed and never disposed twice by the coordinator.
            if (IsShuttingDown)
            {
                // Already in shutdown; dispose synchronously to avoid leak.
                SafeDispose(resource);
                return;
            }

            _disposables.Add(resource);
        }
    }

    public void BeginShutdown(
        int exitCode = 0,
        string? reason = null,
        [CallerMemberName] string? callerMemberName = null,
        [CallerFilePath] string? callerFilePath = null)
    {
        // Only the first caller moves the state from idle to shutting down. Every later caller
        // sees the non-idle value and returns, so each step below runs at most once per instance.
        var previous = Interlocked.CompareExchange(ref _state, StateShuttingDown, StateIdle);
        if (previous != StateIdle)
        {
            _logger.LogDebug(
                "ShutdownCoordinator: second BeginShutdown(exitCode={ExitCode}, reason={Reason}) from {Caller} ignored (already shutting down).",
                exitCode, reason ?? "(none)", callerMemberName);
            return;
        }

        _logger.LogInformation(
            "ShutdownCoordinator: BeginShutdown(exitCode={ExitCode}, reason={Reason}) from {Caller} ({File}).",
            exitCode, reason ?? "(none)", callerMemberName, callerFilePath);

        // Step 1: cancel our own token so background loops stop polling immediately.
        TryCancelToken();

        // Step 2: dispose registered resources in FIFO order.
        DisposeAllRegistered();

        // Step 3: marshal foreground-focus restore through the WPF dispatcher.
        InvokeFocusRestoreOnDispatcher();

        // Step 4: invoke WPF shutdown.
        SafeInvoke(() => _wpfShutdown(exitCode), label: "wpfShutdown");

        // Step 5: schedule watchdog.
        _watchdogTask = Task.Delay(_watchdogDelay, _watchdogCts.Token)
            .ContinueWith(
                _ => SafeInvoke(() => _exitProcess(exitCode), label: "exitProcess"),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default);
    }

    public void Dispose()
    {
        // Dispose can be called more than once; only the first call does any work.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;

        try { _watchdogCts.Cancel(); } catch { }
        try { _cts.Cancel(); } catch { }

        try
        {
            // The wait is capped at one second so Dispose cannot hang. If the watchdog is already
            // running the exit delegate, this may return before that delegate finishes.
            _watchdogTask?.Wait(TimeSpan.FromSeconds(1));
        }
        catch (AggregateException ae) when (ae.InnerExceptions.All(e => e is TaskCanceledException or OperationCanceledException))
        {
            // Expected — watchdog was canceled. Observe to suppress TaskScheduler.UnobservedTaskException logging.
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "ShutdownCoordinator: watchdog observation surfaced unexpected fault.");
        }

        // The sources are disposed only after the wait, so the pending delay never sees a disposed
        // token source.
        try { _watchdogCts.Dispose(); } catch { }
        try { _cts.Dispose(); } catch { }
    }

    /// <summary>
    /// Marshal <c>focusRestore</c> through the WPF dispatcher so it runs on the UI thread.
    ///
    /// Fallback chain: dispatcher → safe inline invoke.
    /// </summary>
    private void InvokeFocusRestoreOnDispatcher()
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Once the dispatcher has begun shutting down, queued work may never run, so focus restore
        // is invoked inline on the calling thread instead.
        if (dispatcher is null || dispatcher.HasShutdownStarted)
        {
            SafeInvoke(_focusRestore, label: "focus-restore");
            return;
        }

        if (dispatcher.CheckAccess())
        {
            // Already on UI thread — invoke directly.
            SafeInvoke(_focusRestore, label: "focus-restore");
            return;
        }

        // Fire-and-forget marshal to UI thread — but don't crash on dispatcher unavailability.
        try
        {
            // The queued operation is not awaited, so focus restore may run after WPF shutdown has
            // been requested. Its exceptions go through SafeInvoke and are logged.
            dispatcher.InvokeAsync(() => SafeInvoke(_focusRestore, label: "focus-restore"));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "ShutdownCoordinator: dispatcher marshaling for focus-restore threw.");
        }
    }

    private void TryCancelToken()
    {
        try
        {
            _cts.Cancel();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "ShutdownCoordinator: CancellationTokenSource.Cancel threw.");
        }
    }

    private void DisposeAllRegistered()
    {
        IDisposable[] snapshot;
        lock (_disposableLock)
        {
            // The list is copied and cleared under the lock, and the copy is disposed outside it.
            // A Dispose call that registers another resource then cannot deadlock, and a second
            // drain finds the list empty.
            snapshot = _disposables.ToArray();
            _disposables.Clear();
        }

        foreach (var d in snapshot)
        {
            SafeDispose(d);
        }
    }

    private void SafeDispose(IDisposable resource)
    {
        try
        {
            resource.Dispose();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "ShutdownCoordinator: disposable {Type} threw during shutdown.", resource.GetType().FullName);
        }
    }

    private void SafeInvoke(Action action, string label)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "ShutdownCoordinator: {Label} threw.", label);
        }
    }

    private static void DefaultWpfShutdown(int exitCode)
    {
        var app = Application.Current;
        // With no Application there is nothing to shut down. Process exit is then left to the
        // watchdog.
        if (app is null) return;

        // Pass the real exit code so callers can distinguish success from failure.
        if (app.Dispatcher.CheckAccess())
        {
            app.Shutdown(exitCode);
        }
        else
        {
            // Shutdown must run on the UI thread. BeginInvoke queues it without blocking the
            // caller.
            app.Dispatcher.BeginInvoke(new Action(() => app.Shutdown(exitCode)));
        }
    }
}
