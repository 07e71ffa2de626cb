using ModbusWrapper.Abstractions;
using RENVETRO.CQRS;

namespace RENVETRO.Services.Interfaces.Commands;

/// <summary>
/// Device write that sets the meter clock, either to DateTime or to the current time.
/// </summary>
public class SyncTimeCommand : IDeviceWriteCommand
{
    // SyncTimeCommand doesn't require authorization
    public bool ShowConfirmation => false;

    public required int DeviceId { get; init; }

    // Transport descriptor snapshotted at construction. Reading the meter's clock and writing
    // the new value both flow over this descriptor.
    public required ConnectionDescriptor Descriptor { get; init; }

    public required string ModelName { get; init; }

    public required DateTime DateTime { get; init; }
    /// <summary>
    /// When true, the current time is used in place of DateTime at execution; defaults to false.
    /// </summary>
    public bool UseCurrentTime { get; init; } = false;
}
