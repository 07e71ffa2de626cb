/*
 * Declares a Prism event reusing the id-and-name device record payload type.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class RemoveDeviceEvent : PubSubEvent<ManipulateDeviceRecordEventArgs>
{
}
