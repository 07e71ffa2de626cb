/*
 * Prism event whose args default to id 0 and a full reload; both fields are internal to this
 * assembly.
 */
namespace RENVETRO.Modules.Demo.Events.Tree;

public class Navigate2SelectedTreeItemEvent : PubSubEvent<Navigate2SelectedTreeItemEventArgs>
{
}

public class Navigate2SelectedTreeItemEventArgs(int id = default, bool fullReload = true)
{
    internal readonly int Id = id;
    internal readonly bool FullReload = fullReload;
}
