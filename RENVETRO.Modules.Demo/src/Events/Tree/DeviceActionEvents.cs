/*
 * Two Prism events sharing one mutable payload: a device id and whether its item should be
 * expanded.
 */
namespace RENVETRO.Modules.Demo.Events.Tree;

public sealed class CreateNewDeviceItemEvent : PubSubEvent<DeviceActionEventArgs>
{
}

public sealed class UpdateDeviceItemEvent : PubSubEvent<DeviceActionEventArgs>
{
}

public sealed class DeviceActionEventArgs
{
    public int  Id     { get; set; }
    public bool Expand { get; set; }
}
