namespace RENVETRO.Services.Interfaces.MenuService;

/// <summary>
/// Service interface for managing device menu state persistence
/// </summary>
public interface IMenuStateService
{
    /// <summary>
    /// Gets the persisted menu state for a specific device.
    /// Returns null if no state has been saved for the device.
    /// </summary>
    /// <param name="deviceId">The device identifier</param>
    /// <returns>The saved menu state or null if not found</returns>
    DeviceMenuState? GetMenuState(int deviceId);

    /// <summary>
    /// Saves the menu state for a specific device
    /// </summary>
    /// <param name="state">The menu state to save</param>
    void SaveMenuState(DeviceMenuState state);

    /// <summary>
    /// Clears the menu state for a specific device
    /// </summary>
    /// <param name="deviceId">The device identifier</param>
    void ClearMenuState(int deviceId);

    /// <summary>
    /// Checks if a menu state exists for a device
    /// </summary>
    /// <param name="deviceId">The device identifier</param>
    /// <returns>True if state exists, false otherwise</returns>
    bool HasMenuState(int deviceId);

    /// <summary>
    /// Returns the persisted app-wide menu-pane expanded preference.
    /// </summary>
    bool GetGlobalMenuExpanded();

    /// <summary>
    /// Persists the app-wide menu-pane expanded preference. The next time any device window
    /// opens it is seeded with this value rather than the model default, so the user's
    /// last expand/collapse choice is remembered across tiles within a single app session.
    /// </summary>
    void SaveGlobalMenuExpanded(bool isExpanded);
}
