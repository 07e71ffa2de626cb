/*
 * Two Prism events; the second's args pair a Prism region with navigation parameters, substituting
 * an empty set when none are given.
 */
using Prism.Regions;

namespace RENVETRO.Modules.Demo.Events.Navigation;

public sealed class CloseLastRegionEvent : PubSubEvent<SimpleContextEventArgs>
{
}

public sealed class CloseAfterCurrentRegion : PubSubEvent<CloseAfterCurrentRegionArgs>
{
}

public sealed class CloseAfterCurrentRegionArgs(IRegion region, NavigationParameters parameters = null)
    : SimpleContextEventArgs(parameters ?? new NavigationParameters())
{
    public IRegion Region { get; } = region;
}
