/*
 * Declares a Prism event whose payload carries a single internal id.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class WriteToDeviceStartedEvent : PubSubEvent<WriteToDeviceStartedEventArgs>
{
}
public class WriteToDeviceStartedEventArgs(int id)
{
    internal int Id { get; } = id;
}
