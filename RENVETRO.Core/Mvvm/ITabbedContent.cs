using System.Windows.Input;

namespace RENVETRO.Core.Mvvm;

/// <summary>
/// The view-model of a tab page: its read and send commands, status and link state, and its activation for a device.
/// </summary>
public interface ITabbedContent
{
    ICommand ReadFromDeviceCommand { get; }

    ICommand WriteToDeviceCommand { get; }

    string StatusMessage { get; }

    bool IsOnline { get; }

    Task ActivateAsync(int deviceId, string? viewMode);

    void Deactivate();
}

/// <summary>
/// A tab page told when its tab is shown and left.
/// </summary>
public interface ITabSelectionAware
{
    void OnTabSelected();

    void OnTabDeselected();
}
