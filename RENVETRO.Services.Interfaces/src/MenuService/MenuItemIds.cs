namespace RENVETRO.Services.Interfaces.MenuService;

/// <summary>
/// Stable IDs for top-level menu items whose rendering or behaviour is keyed off
/// the id rather than the display name. <c>DeviceMenuViewModel</c> is the single
/// source of truth for the integer form used as <c>TabHeaders</c> enum values.
/// </summary>
public static class MenuItemIds
{
    /// <summary>
    /// These ids are matched as strings; renaming one breaks the items keyed to it.
    /// </summary>
    public const string Dashboard = "dashboard";
    public const string Communication = "communication";
    public const string LiveReading = "live-reading";

    /// <summary>Only installed when <c>ModelAppearance.SupportsLiveReading</c> is true.</summary>
    public const string DataLogging = "data-logging";
}
