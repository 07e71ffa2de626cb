namespace RENVETRO.CQRS;

/// <summary>
/// A command that writes to a device. Commands that need authorization show the authorization
/// dialog with the title, message and remember option below; a command declares its own to
/// replace the default wording.
/// </summary>
public interface IDeviceWriteCommand
{
    /// <summary>
    /// True when a confirmation is shown before the write.
    /// </summary>
    bool ShowConfirmation { get; }

    int DeviceId { get; }

    string AuthorizationDialogTitle => "Write Changes to Device?";

    /// <summary>
    /// Null leaves the dialog's own wording.
    /// </summary>
    string? AuthorizationDialogMessage => null;

    bool ShowRememberOption => true;
}
