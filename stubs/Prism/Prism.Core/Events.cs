// Stands in for Prism.Events of the Prism.Core package, which cannot be had here: only the members the code calls.
using System.Collections.Concurrent;
using System.Reflection;

namespace Prism.Events;

/// <summary>
/// Where a subscriber is called: on the publishing thread, through the SynchronizationContext current when it
/// subscribed (inline when there was none), or on the thread pool.
/// </summary>
public enum ThreadOption
{
    PublisherThread,
    UIThread,
    BackgroundThread
}

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

/// <summary>
/// Holds one instance per event type, so every publisher and subscriber of a type meet on the same event.
/// </summary>
public class EventAggregator : IEventAggregator
{
    private readonly ConcurrentDictionary<Type, EventBase> _events = new();

    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        => (TEventType)_events.GetOrAdd(typeof(TEventType), _ => new TEventType());
}

/// <summary>
/// Returned by Subscribe; disposing it or passing it to Unsubscribe ends the subscription.
/// </summary>
public sealed class SubscriptionToken(Action<SubscriptionToken> unsubscribe) : IDisposable
{
    public void Dispose() => unsubscribe(this);
}

public abstract class EventBase
{
    private readonly List<Subscription> _subscriptions = [];

    /// <summary>
    /// Unless kept alive, the subscriber's target is held weakly: a collected subscriber drops out at the next publish.
    /// </summary>
    private sealed class Subscription(Delegate action, ThreadOption threadOption, bool keepAlive, Func<object?, bool>? filter, SubscriptionToken token)
    {
        private readonly Delegate? _strong = keepAlive || action.Target is null ? action : null;
        private readonly WeakReference? _target = keepAlive || action.Target is null ? null : new WeakReference(action.Target);
        private readonly MethodInfo _method = action.Method;
        private readonly Type _type = action.GetType();

        public ThreadOption ThreadOption { get; } = threadOption;
        public SynchronizationContext? Context { get; } = SynchronizationContext.Current;
        public Func<object?, bool>? Filter { get; } = filter;
        public SubscriptionToken Token { get; } = token;

        public Delegate? Action => _strong ?? (_target!.Target is { } target ? Delegate.CreateDelegate(_type, target, _method) : null);
    }

    protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Func<object?, bool>? filter)
    {
        var token = new SubscriptionToken(Unsubscribe);
        lock (_subscriptions)
            _subscriptions.Add(new Subscription(action, threadOption, keepSubscriberReferenceAlive, filter, token));
        return token;
    }

    protected void InternalPublish(object? payload, Action<Delegate> call)
    {
        var live = new List<(Subscription Subscription, Delegate Action)>();
        lock (_subscriptions)
            foreach (var subscription in _subscriptions.ToList())
            {
                if (subscription.Action is { } action)
                    live.Add((subscription, action));
                else
                    _subscriptions.Remove(subscription);
            }

        foreach (var (subscription, action) in live)
        {
            if (subscription.Filter?.Invoke(payload) == false)
                continue;
            switch (subscription.ThreadOption)
            {
                case ThreadOption.UIThread when subscription.Context is not null:
                    subscription.Context.Post(_ => call(action), null);
                    break;
                case ThreadOption.BackgroundThread:
                    _ = Task.Run(() => call(action));
                    break;
                default:
                    call(action);
                    break;
            }
        }
    }

    protected void InternalUnsubscribe(Delegate action)
    {
        lock (_subscriptions)
            _subscriptions.RemoveAll(s => Equals(s.Action, action));
    }

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscriptions)
            _subscriptions.RemoveAll(s => s.Token == token);
    }
}

/// <summary>
/// An event without payload.
/// </summary>
public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
        => InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive, null);

    public void Publish() => InternalPublish(null, action => ((Action)action)());

    public void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);
}

public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
        bool keepSubscriberReferenceAlive = false, Predicate<TPayload>? filter = null)
        => InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive, filter is null ? null : payload => filter((TPayload)payload!));

    public void Publish(TPayload payload) => InternalPublish(payload, action => ((Action<TPayload>)action)(payload));

    public void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
}
