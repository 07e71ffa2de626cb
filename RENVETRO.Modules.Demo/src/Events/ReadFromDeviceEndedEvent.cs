/*
 * Declares a Prism event whose payload type holds no data at all.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class ReadFromDeviceEndedEvent : PubSubEvent<ReadFromDeviceEndedEventArgs>
{
}
public class ReadFromDeviceEndedEventArgs
{
}
