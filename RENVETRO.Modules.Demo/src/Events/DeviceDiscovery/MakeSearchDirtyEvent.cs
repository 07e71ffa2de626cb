/*
 * Prism event with no payload; publishing it is the whole message.
 */
namespace RENVETRO.Modules.Demo.Events.DeviceDiscovery;

public sealed class MakeSearchDirtyEvent : PubSubEvent 
{
}
