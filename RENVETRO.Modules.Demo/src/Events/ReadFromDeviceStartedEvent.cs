/*
 * Declares a Prism event whose payload holds an id and a silent flag defaulting to false.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class ReadFromDeviceStartedEvent : PubSubEvent<ReadFromDeviceStartedEventArgs>
{
}
public class ReadFromDeviceStartedEventArgs(int id, bool isSilent = false)
{
    internal int Id { get; } = id;
    internal bool IsSilent { get; } = isSilent;
}
