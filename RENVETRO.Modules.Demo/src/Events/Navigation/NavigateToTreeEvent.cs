/*
 * Prism event carrying navigation parameters inside a SimpleContextEventArgs payload.
 */
using Prism.Regions;

namespace RENVETRO.Modules.Demo.Events.Navigation;

public sealed class NavigateToTreeEvent : PubSubEvent<SimpleContextEventArgs>
{
}
