/*
 * Holds an observable alert list; alerts are added, removed, and have auto-dismiss paused or
 * resumed by Guid id.
 */
using System.Collections.ObjectModel;

namespace RENVETRO.Services.Interfaces.DialogService;

public interface IAlertService
{
    ObservableCollection<AlertItem> Alerts { get; }

    void AddAlert(AlertItem alert);

    void RemoveAlert(Guid alertId);

    void PauseAutoDismiss(Guid alertId);

    void ResumeAutoDismiss(Guid alertId);
}
