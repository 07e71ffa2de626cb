/*
 * Describes one alert for the user, with a type, texts, an action command and dismissibility, and
 * each instance gets a fresh Id when created.
 */
using System.Windows.Input;

namespace RENVETRO.Services.Interfaces.DialogService;

public class AlertItem
{
    public AlertType AlertType { get; init; }
    public string    Description { get; init; }
    public string    ActionText { get; init; }
    public ICommand  ActionCommand { get; init; }
    public bool      IsDismissible { get; init; }
    public Guid      Id { get; } = Guid.NewGuid();
    public string Title { get; init; } = string.Empty;
}
