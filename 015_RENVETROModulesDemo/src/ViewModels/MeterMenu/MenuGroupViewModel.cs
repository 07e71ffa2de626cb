using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace RENVETRO.Modules.Demo.ViewModels.MeterMenu;

/// <summary>
/// A group of the meter menu with its items.
/// </summary>
public class MenuGroupViewModel : BindableBase
{
    public ObservableCollection<object> Children { get; } = [];

    public bool HasChildren => Children.Count > 0;
}
