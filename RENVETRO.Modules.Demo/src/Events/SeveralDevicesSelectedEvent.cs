using RENVETRO.Modules.Demo.ViewModels;
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
internal class SeveralDevicesSelected : PubSubEvent<SeveralDevicesSelectedArgs>
{
}
/// <summary>
/// The parameter is named id but holds the selected tree items, stored without copying.
/// </summary>
public class SeveralDevicesSelectedArgs(List<TreeItemViewModel> id)
{
    public readonly List<TreeItemViewModel> SelectedItems = id;
}
