using ModbusWrapper.Abstractions;
using RENVETRO.CQRS;
using RENVETRO.Firmware;
using System.Security;

namespace RENVETRO.Services.Interfaces.Commands;

/// <summary>
/// Uploads a validated firmware file to the device. When <see cref="PreAuthorizedPassword"/>
/// is not set, a single confirmation dialog is the authorization gate; otherwise the
/// caller-supplied password is used and the dialog is skipped.
/// </summary>
public sealed class UploadFirmwareCommand : IPreAuthorizedCommand, IDeviceWriteCommand
{
    /// <summary>
    /// Identifies the target device; the write itself goes over Descriptor, not a lookup by this
    /// id.
    /// </summary>
    public required int DeviceId { get; init; }

    /// <summary>
    /// The confirmation dialog is shown only when no pre-authorized password was supplied, so
    /// exactly one authorization path runs.
    /// </summary>
    public bool ShowConfirmation => PreAuthorizedPassword is null;

    // Locked Transport at command-build time. The handler NEVER touches RenvetroAppManager.Instance.Service —
    // the connection service may be SWAPPED by a sibling window between command construction and
    // execution, and the streaming session's underlying
    // write handle must be pinned to THIS device, not whatever connection the user just switched to.
    public required ConnectionDescriptor Descriptor { get; init; }

    public required string ModelName { get; init; }

    // Validated firmware file (model + device-variant match has already been confirmed at the
    // VM's validation seam). The handler does NOT re-validate — the strategy produces records
    // from the raw bytes the user just confirmed.
    public required FirmwareFileInfo File { get; init; }

    // Dialog text used only when PreAuthorizedPassword is null (confirm/cancel flow).
    public string AuthorizationDialogTitle => "Upload firmware to device?";

    /// <summary>
    /// Warns that the meter reboots and drops offline, so the user expects the connection loss
    /// after upload.
    /// </summary>
    public string AuthorizationDialogMessage => "The meter will reboot after the upload completes and will be offline until it reconnects.";

    /// <summary>
    /// The remember-password checkbox is never offered for firmware upload.
    /// </summary>
    public bool ShowRememberOption => false;

    // Optional caller-owned level-3 password. When set, the command skips the confirmation
    // dialog and streams using this SecureString directly (caller retains ownership).
    public SecureString? PreAuthorizedPassword { get; init; }
}
