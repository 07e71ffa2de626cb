/*
 * Lets background code drive a firmware progress dialog through its view model. Each update method
 * returns right away after queuing work onto the UI thread through the joinable task factory. The
 * disposed flag is checked before queuing and again once on the UI thread, so updates queued
 * before Dispose are dropped. Cancel clicks in the view model go to the handle's CancelRequested
 * property. Dispose clears that link, sets the flag once, and closes the dialog synchronously on
 * the UI thread.
 */
using Microsoft.VisualStudio.Threading;
using RENVETRO.Services.Interfaces.DialogService;
using RENVETRO.Services.Interfaces.Modbus.Streaming;
using RENVETRO.DialogueService.ViewModels;

namespace RENVETRO.DialogueService;

/// <summary>
/// Wraps a <see cref="FirmwareUpdateProgressDialogViewModel"/> and provides thread-safe access.
/// All UI dispatches go through the JTF to guarantee main-thread execution.
/// </summary>
internal sealed class FirmwareUpdateProgressDialogHandle : IFirmwareUpdateProgressDialogHandle
{
    private readonly FirmwareUpdateProgressDialogViewModel _viewModel;
    private readonly JoinableTaskContext _joinableTaskContext;
    /// <summary>
    /// 0 while live, 1 once disposed; an int so Interlocked.Exchange can make the transition
    /// exactly once.
    /// </summary>
    private int _disposed;

    internal FirmwareUpdateProgressDialogHandle(
        FirmwareUpdateProgressDialogViewModel viewModel,
        JoinableTaskContext joinableTaskContext)
    {
        _viewModel = viewModel;
        _joinableTaskContext = joinableTaskContext;

        // The lambda reads CancelRequested when it is invoked, so a handler assigned after
        // construction still receives clicks.
        _viewModel.CancelRequested = () => CancelRequested?.Invoke();
    }

    public Action? CancelRequested { get; set; }

    public void UpdateProgress(double percent, StreamingPhase phase, TimeSpan? estimatedTimeRemaining)
    {
        if (Volatile.Read(ref _disposed) != 0) return;

        // Clamped before dispatch to the 0–100 range, e.g. 120 becomes 100 and -5 becomes 0.
        var clampedPercent = percent < 0 ? 0 : (percent > 100 ? 100 : percent);

        // Fire-and-forget: the caller does not wait for the UI update, and several quick calls may
        // queue several updates.
        _joinableTaskContext.Factory.RunAsync(async () =>
        {
            await _joinableTaskContext.Factory.SwitchToMainThreadAsync();

            // Re-check disposed flag: SwitchToMainThreadAsync may complete after Dispose()
            if (Volatile.Read(ref _disposed) != 0) return;

            _viewModel.Percent = clampedPercent;
            _viewModel.Phase = phase;
            _viewModel.EstimatedTimeRemaining = estimatedTimeRemaining;
        });
    }

    public void DisableCancel()
    {
        if (Volatile.Read(ref _disposed) != 0) return;

        _joinableTaskContext.Factory.RunAsync(async () =>
        {
            await _joinableTaskContext.Factory.SwitchToMainThreadAsync();

            if (Volatile.Read(ref _disposed) != 0) return;

            // Only disables the cancel option; an already-assigned CancelRequested handler stays
            // attached.
            _viewModel.CanCancel = false;
        });
    }

    public void SetDeviceRebooting(bool isDeviceRebooting)
    {
        if (Volatile.Read(ref _disposed) != 0) return;

        _joinableTaskContext.Factory.RunAsync(async () =>
        {
            await _joinableTaskContext.Factory.SwitchToMainThreadAsync();

            if (Volatile.Read(ref _disposed) != 0) return;

            _viewModel.IsDeviceRebooting = isDeviceRebooting;
        });
    }

    /// <summary>
    /// Safe to call more than once: callbacks are cleared on every call, but only the first call
    /// gets past the exchange and closes the dialog.
    /// </summary>
    public void Dispose()
    {
        // Unregister from VM first: stops cancel dispatches from VM button clicks.
        _viewModel.CancelRequested = null;
        CancelRequested = null;

        // Setting the flag before the close makes any update still waiting for the UI thread
        // return early.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;

        // Do the final close on the main thread.
        _joinableTaskContext.Factory.Run(async () =>
        {
            await _joinableTaskContext.Factory.SwitchToMainThreadAsync();
            _viewModel.CloseAction?.Invoke();
        });
    }
}
