namespace Renvetro.Utils.Enums;

/// <summary>
/// The button a user closed a dialog with; None when the dialog was dismissed without a choice.
/// </summary>
public enum DialogResult
{
    None,
    OK,
    Cancel,
    Yes,
    No
}
