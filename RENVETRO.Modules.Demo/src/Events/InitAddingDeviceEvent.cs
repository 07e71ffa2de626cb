/*
 * Declares a Prism event whose payload holds an id and an item name that defaults to empty.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class InitAddingDeviceEvent : PubSubEvent<ManipulateDeviceRecordEventArgs>
{
}
public class ManipulateDeviceRecordEventArgs(int id, string itemName = "")
{
    internal string ItemName { get; } = itemName;
    internal int Id { get; } = id;
}
