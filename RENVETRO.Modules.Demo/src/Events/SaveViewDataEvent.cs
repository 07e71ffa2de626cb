/*
 * Declares a Prism event whose payload holds only an id.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class SaveViewDataEvent : PubSubEvent<SaveViewDataEventArgs>
{
}
public class SaveViewDataEventArgs(int id)
{
    internal int Id { get; } = id;
}
