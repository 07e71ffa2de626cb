/*
 * Declares two navigation entry points: one takes a tree selection event's arguments and the other
 * a meter menu payload.
 */
using RENVETRO.Modules.Demo.Events;
using RENVETRO.Modules.Demo.Events.Navigation;

namespace RENVETRO.Modules.Demo.Services
{
    public interface IMeterMenuNavigationService
    {
        void NavigateToMeterMenu(TreeItemSelectedEventArgs args);
        void NavigateToContentView(MeterMenuNavigationPayload payload);
    }
}
