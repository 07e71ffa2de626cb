/*
 * Prism event passing navigation parameters to subscribers through SimpleContextEventArgs.
 */
using Prism.Regions;

namespace RENVETRO.Modules.Demo.Events.Navigation;

public sealed class NavigateToDeviceDiscovery : PubSubEvent<SimpleContextEventArgs>
{
}
