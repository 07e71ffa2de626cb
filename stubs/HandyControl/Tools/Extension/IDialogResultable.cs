// Stands in for HandyControl.Tools.Extension.IDialogResultable<T> of the HandyControl package, which cannot be had
// here: the contract of a dialog's view-model.
namespace HandyControl.Tools.Extension;

/// <summary>
/// The view-model of a dialog: its result, and the action that closes the dialog (set by whoever shows it).
/// </summary>
public interface IDialogResultable<T>
{
    T Result { get; set; }

    Action CloseAction { get; set; }
}
