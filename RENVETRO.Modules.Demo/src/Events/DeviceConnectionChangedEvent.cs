/*
 * Prism event announcing that a device, identified by id, went online or offline.
 */
namespace RENVETRO.Modules.Demo.Events;

public class DeviceConnectionChangedEvent : PubSubEvent<DeviceConnectionChangedPayload>
{
}

public class DeviceConnectionChangedPayload
{
    public required int DeviceId { get; init; }
    public required bool IsOnline { get; init; }
}
