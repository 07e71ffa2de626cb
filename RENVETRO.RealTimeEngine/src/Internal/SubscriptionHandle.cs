namespace RENVETRO.RealTimeEngine.Internal;

/// <summary>
/// Passes one subscriber's rate changes and its one-time unsubscribe to callbacks supplied by its
/// creator, each tagged with the dataset name and subscriber id.
/// </summary>
internal sealed class SubscriptionHandle : IRtSubscription
{
    private int _disposed;
    private Action<string, string>? _onDispose;
    private readonly Action<string, string, int> _onChangeRate;

    public SubscriptionHandle(
        string datasetName,
        string subscriberId,
        Action<string, string> onDispose,
        Action<string, string, int> onChangeRate)
    {
        DatasetName = datasetName;
        SubscriberId = subscriberId;
        _onDispose = onDispose;
        _onChangeRate = onChangeRate;
    }

    public string DatasetName { get; }

    public string SubscriberId { get; }

    public void ChangeRate(int requestedPollingIntervalMs)
    {
        // The volatile read sees a disposal made on another thread, so rate requests made after
        // disposal are dropped.
        if (Volatile.Read(ref _disposed) != 0)
        {
            return;
        }

        _onChangeRate(DatasetName, SubscriberId, requestedPollingIntervalMs);
    }

    public void Dispose()
    {
        // The atomic exchange lets only the first Dispose call, even among concurrent ones, invoke
        // the unsubscribe callback. Nulling the callback then releases whatever it references.
        if (Interlocked.Exchange(ref _disposed, 1) == 0)
        {
            _onDispose?.Invoke(DatasetName, SubscriberId);
            _onDispose = null;
        }
    }
}
