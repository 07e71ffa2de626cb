using ModbusWrapper.Abstractions;
using RENVETRO.CQRS;
using RENVETRO.Services.Interfaces.ResetDeviceLogs;

namespace RENVETRO.Services.Interfaces.Commands;

/// <summary>
/// Device write that clears the selected device logs over a fixed descriptor.
/// </summary>
public sealed class ResetDeviceLogsCommand : IDeviceWriteCommand
{
    // Confirmation and password are owned by the UI layer; skip the engine's inline dialogs.
    public bool ShowConfirmation => false;

    public required int DeviceId { get; init; }

    // Transport descriptor for the handler's direct IModbusMaster.Write call. Snapshotted at
    // VM-init time so the handler can hit the device without a mid-write service switch.
    public required ConnectionDescriptor Descriptor { get; init; }

    public required string ModelName { get; init; }

    /// <summary>
    /// Items the user picked for reset; the handler reports per-item state back through Result.
    /// </summary>
    public required IReadOnlyList<SelectedResetItem> SelectedItems { get; init; }

    // Populated by the handler so the UI can render BusConflict / WriteFailed / DataLogNotFound
    // banners with the specific per-item state. Null on cancel / handler bypass.
    public ResetExecutionResult? Result { get; set; }
}
