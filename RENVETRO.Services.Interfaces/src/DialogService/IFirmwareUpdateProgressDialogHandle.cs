/*
 * Lets a caller drive a firmware progress dialog: percent, phase and ETA, disabling cancel, reboot
 * state, and a cancel-request callback.
 */
using RENVETRO.Services.Interfaces.Modbus.Streaming;

namespace RENVETRO.Services.Interfaces.DialogService;

public interface IFirmwareUpdateProgressDialogHandle : IDisposable
{
    void UpdateProgress(double percent, StreamingPhase phase, TimeSpan? estimatedTimeRemaining);

    void DisableCancel();

    void SetDeviceRebooting(bool isDeviceRebooting);

    Action? CancelRequested { get; set; }
}
