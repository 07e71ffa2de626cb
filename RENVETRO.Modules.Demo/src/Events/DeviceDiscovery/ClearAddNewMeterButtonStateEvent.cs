/*
 * Prism event carrying no payload; subscribers receive only the bare signal.
 */
namespace RENVETRO.Modules.Demo.Events.DeviceDiscovery;

public sealed class ClearAddNewMeterButtonStateEvent : PubSubEvent 
{
}
