/*
 * Prism events for a meter menu: a payload-free cancellation, and a request naming the target view
 * and device id.
 */
namespace RENVETRO.Modules.Demo.Events.Navigation;

public class MeterMenuNavigationCancelledEvent : PubSubEvent
{
}

public class MeterMenuNavigationRequestedEvent : PubSubEvent<MeterMenuNavigationPayload>
{
}

public class MeterMenuNavigationPayload
{
    public required string ViewName { get; init; }
    public string ViewMode { get; init; }
    public required int DeviceId { get; init; }
    public string PageTitle { get; init; }
}
