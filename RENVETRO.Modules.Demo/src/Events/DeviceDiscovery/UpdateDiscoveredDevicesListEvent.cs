/*
 * Prism event whose payload carries two nullable settings, host-name display and communication
 * type, so a publisher can leave either unset.
 */
using RENVETRO.DataModels.Config;

namespace RENVETRO.Modules.Demo.Events.DeviceDiscovery;

public sealed class UpdateDiscoveredDevicesListEvent : PubSubEvent<UpdateDiscoveredDevicesListEventArgs> 
{
}

public sealed class UpdateDiscoveredDevicesListEventArgs
{
    public bool?              ShowHostNames       { get; init; }
    public CommunicationTypes? CommunicationType  { get; init; }
}
