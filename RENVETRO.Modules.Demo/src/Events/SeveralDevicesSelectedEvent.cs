using RENVETRO.Modules.Demo.ViewModels;
using Prism.Events;

namespace RENVETRO.Modules.Demo.Events;
internal class SeveralDevicesSelected : PubSubEvent<SeveralDevicesSelectedArgs>
{
}
/// <summary>
/// Holds the selected tree items, stored without copying.
/// </summary>
public class SeveralDevicesSelectedArgs(List<TreeItemViewModel> selectedItems)
{
    public readonly List<TreeItemViewModel> SelectedItems = selectedItems;
}
