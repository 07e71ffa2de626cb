namespace RENVETRO.Services.Interfaces.MenuService;

/// <summary>
/// Service interface for building menu structures from existing config infrastructure
/// </summary>
public interface IMenuStructureProvider
{
    /// <summary>
    /// Gets the menu structure for a specific device model
    /// </summary>
    /// <param name="modelName">The device model name (e.g., "PXR 35", "PXR 40")</param>
    /// <returns>A read-only list of menu groups for the device model</returns>
    IReadOnlyList<MenuGroupDefinition> GetMenuStructure(string modelName);
}
