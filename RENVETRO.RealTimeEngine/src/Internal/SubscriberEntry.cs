namespace RENVETRO.RealTimeEngine.Internal;

/// <summary>
/// Stores one subscriber's state: its ids, its data callback and optional error callback, the
/// interval it requested, and when it last received data.
/// </summary>
internal sealed class SubscriberEntry
{
    public required string SubscriberId { get; init; }
    public required string ConsumerId { get; init; }
    public required Action<DatasetSnapshot> OnData { get; init; }
    public Action<RealTimeErrorInfo>? OnError { get; init; }
    public int? RequestedPollingIntervalMs { get; set; }
    public DateTime LastDeliveredUtc { get; set; } = DateTime.MinValue;
}
