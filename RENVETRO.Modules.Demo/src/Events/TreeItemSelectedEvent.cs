/*
 * Declares a Prism event whose payload pairs an id with a display string, both init-settable.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class TreeItemSelectedEvent : PubSubEvent<TreeItemSelectedEventArgs>
{
}
public class TreeItemSelectedEventArgs(int id, string displayMember)
{
    public int Id { get; init; } = id;
    public string DisplayMember { get; init; } = displayMember;
}
