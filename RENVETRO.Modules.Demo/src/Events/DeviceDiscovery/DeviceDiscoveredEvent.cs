/*
 * Prism event carrying one DeviceScanInfo; the property isn't required, so it can be null.
 */
using RENVETRO.Services.Interfaces.Modbus.Dto;

namespace RENVETRO.Modules.Demo.Events.DeviceDiscovery;

public sealed class DeviceDiscoveredEvent : PubSubEvent<DeviceDiscoveredEventArgs>
{
}

public sealed class DeviceDiscoveredEventArgs
{
    public DeviceScanInfo DiscoveredDevice { get; init; }
}
