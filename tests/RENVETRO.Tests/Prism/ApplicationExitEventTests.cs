using IEEE519.Utils;
using Prism.Events;

// Not "RENVETRO.Tests.Prism": that namespace would hide the Prism namespaces from the other tests.
namespace RENVETRO.Tests.PrismEvents;

public class ApplicationExitEventTests
{
    private readonly List<ApplicationExitEventArgs> _received = [];

    private void OnExit(ApplicationExitEventArgs args) => _received.Add(args);

    [Fact]
    public void PublishingApplicationExitReachesEverySubscriber()
    {
        IEventAggregator aggregator = new EventAggregator();
        var other = new List<ApplicationExitEventArgs>();
        aggregator.GetEvent<ApplicationExitEvent>().Subscribe(OnExit);
        aggregator.GetEvent<ApplicationExitEvent>().Subscribe(other.Add, keepSubscriberReferenceAlive: true);

        var args = new ApplicationExitEventArgs();
        aggregator.GetEvent<ApplicationExitEvent>().Publish(args);

        Assert.Same(args, Assert.Single(_received));
        Assert.Same(args, Assert.Single(other));
    }
}
