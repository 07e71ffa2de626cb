/*
 * Declares a Prism event carrying an id and a reload flag; omitted arguments give id 0 and a full
 * reload.
 */
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
public class Navigate2SelectedTreeItemEvent : PubSubEvent<Navigate2SelectedTreeItemEventArgs>
{
}
public class Navigate2SelectedTreeItemEventArgs(int id = 0, bool fullReload = true)
{
    internal readonly int Id = id;
    internal readonly bool FullReload = fullReload;
}
