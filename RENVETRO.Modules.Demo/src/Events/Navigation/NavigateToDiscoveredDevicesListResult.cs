/*
 * Prism event whose subscribers receive navigation parameters wrapped in SimpleContextEventArgs.
 */
using Prism.Regions;

namespace RENVETRO.Modules.Demo.Events.Navigation;

public sealed class NavigateToDiscoveredDevicesListResult : PubSubEvent<SimpleContextEventArgs>
{
}
