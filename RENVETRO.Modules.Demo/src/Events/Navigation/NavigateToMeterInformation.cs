/*
 * Prism event delivering a SimpleContextEventArgs with navigation parameters to its subscribers.
 */
using Prism.Regions;

namespace RENVETRO.Modules.Demo.Events.Navigation;

public sealed class NavigateToMeterInformation : PubSubEvent<SimpleContextEventArgs>
{
}
