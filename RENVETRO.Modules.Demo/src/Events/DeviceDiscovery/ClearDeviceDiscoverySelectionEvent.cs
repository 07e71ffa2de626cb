/*
 * Parameterless Prism event: publishing it passes no data to subscribers.
 */
namespace RENVETRO.Modules.Demo.Events.DeviceDiscovery;

public sealed class ClearDeviceDiscoverySelectionEvent : PubSubEvent 
{
}
