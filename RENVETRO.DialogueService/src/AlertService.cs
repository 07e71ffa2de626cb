/*
 * Tracks the on-screen alerts and, keyed by alert id, one pending removal per alert. Adding or
 * resuming starts a fresh timer, while pausing or removing cancels it. Each timer runs as a
 * joinable task that waits the delay, switches to the main thread and then removes the alert.
 */
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Threading;
using RENVETRO.Services.Interfaces.DialogService;

namespace RENVETRO.DialogueService;

/// <summary>
/// The toast alerts on screen. Each alert is removed <see cref="AutoDismissDelay"/> after it is added or resumed,
/// unless paused meanwhile. Call it on the UI thread; removals after the delay switch back to it.
/// </summary>
public sealed class AlertService : IAlertService
{
    public static readonly TimeSpan AutoDismissDelay = TimeSpan.FromSeconds(5);

    private readonly JoinableTaskContext _joinableTaskContext;
    /// <summary>
    /// Holds at most one live source per alert id, because Resume always cancels the old one before
    /// storing a new one.
    /// </summary>
    private readonly Dictionary<Guid, CancellationTokenSource> _dismissals = new();

    public AlertService(JoinableTaskContext joinableTaskContext)
    {
        _joinableTaskContext = joinableTaskContext;
    }

    public ObservableCollection<AlertItem> Alerts { get; } = new();

    public void AddAlert(AlertItem alert)
    {
        Alerts.Add(alert);
        // Starts the five-second countdown as soon as the alert is shown.
        ResumeAutoDismiss(alert.Id);
    }

    public void RemoveAlert(Guid alertId)
    {
        // The timer is cancelled first, so a removed alert leaves no pending removal behind.
        PauseAutoDismiss(alertId);
        var alert = Alerts.FirstOrDefault(a => a.Id == alertId);
        if (alert is not null)
            Alerts.Remove(alert);
    }

    public void PauseAutoDismiss(Guid alertId)
    {
        // Pausing an id that has no timer does nothing.
        if (_dismissals.Remove(alertId, out var dismissal))
            dismissal.Cancel();
    }

    public void ResumeAutoDismiss(Guid alertId)
    {
        PauseAutoDismiss(alertId);
        // An id that is not on screen gets no timer.
        if (Alerts.All(a => a.Id != alertId))
            return;
        var dismissal = new CancellationTokenSource();
        _dismissals[alertId] = dismissal;
        // The task is not awaited, so Resume returns at once while the countdown runs on its own.
        _ = _joinableTaskContext.Factory.RunAsync(async () =>
        {
            try
            {
                await Task.Delay(AutoDismissDelay, dismissal.Token);
                // A cancel that arrives after the delay but before the thread switch still stops
                // the removal.
                await _joinableTaskContext.Factory.SwitchToMainThreadAsync(dismissal.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            // Runs on the main thread; RemoveAlert also drops this id's entry from _dismissals.
            RemoveAlert(alertId);
        });
    }
}
