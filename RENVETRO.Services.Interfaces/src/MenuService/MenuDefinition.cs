/*
 * Describes menu entries as immutable records: a group wraps one item plus a list of child items,
 * and reports having children only when that list is non-empty.
 */
namespace RENVETRO.Services.Interfaces.MenuService;

public record MenuItemDefinition
{
    public required string Id { get; init; }
    
    public required string Label { get; init; }
    
    public required string IconKey { get; init; }
    
    public string? ViewName { get; init; }
    
    public string? ViewMode { get; init; }
    
    public string? BadgeText { get; init; }
    
    public bool EnabledWhenDisconnected { get; init; }
}

public record MenuGroupDefinition
{
    public required MenuItemDefinition Item { get; init; }
    
    /// <summary>
    /// Defaults to empty, so a group built without children reports HasChildren as false.
    /// </summary>
    public IReadOnlyList<MenuItemDefinition> Children { get; init; } = [];
    
    public bool HasChildren => Children.Count > 0;

}
