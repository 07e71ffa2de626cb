// Stands in for the contracts of Prism.Services.Dialogs (Prism.Core/Prism.Wpf packages, which cannot be had here):
// only the members the code calls. The dialog service itself is in Prism.Wpf.
using Prism.Common;

namespace Prism.Services.Dialogs;

public interface IDialogService
{
    /// <summary>
    /// Shows the dialog registered under <paramref name="name"/> modally; the callback receives how it closed.
    /// </summary>
    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

/// <summary>
/// Implemented by a dialog's view-model.
/// </summary>
public interface IDialogAware
{
    string Title { get; }

    /// <summary>Raised by the view-model to close the dialog with a result.</summary>
    event Action<IDialogResult> RequestClose;

    bool CanCloseDialog();

    void OnDialogClosed();

    void OnDialogOpened(IDialogParameters parameters);
}

public interface IDialogParameters
{
    T GetValue<T>(string key);
}

public class DialogParameters : ParametersBase, IDialogParameters
{
}

public enum ButtonResult
{
    None,
    OK,
    Cancel,
    Abort,
    Yes,
    No
}

public interface IDialogResult
{
    ButtonResult Result { get; }

    IDialogParameters Parameters { get; }
}

public class DialogResult(ButtonResult result, IDialogParameters? parameters = null) : IDialogResult
{
    public ButtonResult Result { get; } = result;

    public IDialogParameters Parameters { get; } = parameters ?? new DialogParameters();
}
