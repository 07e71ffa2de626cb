using System.Windows.Input;
using RENVETRO.Services.Interfaces.MenuService;

namespace RENVETRO.Modules.Demo.ViewModels.MeterMenu;

/// <summary>
/// A group of the meter menu: its own entry and the items of its sub-menu, each shown through the menu's command.
/// </summary>
public class MenuGroupViewModel(MenuGroupDefinition definition, ICommand navigateCommand)
{
    public MenuItemDefinition Item => definition.Item;

    public string Label => definition.Item.Label;

    public IReadOnlyList<MenuItemDefinition> Children => definition.Children;

    public bool HasChildren => definition.HasChildren;

    public ICommand NavigateCommand { get; } = navigateCommand;
}
