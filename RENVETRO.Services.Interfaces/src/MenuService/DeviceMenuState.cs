/*
 * Holds one device's menu state: the device id, the last visited item (starting at "dashboard")
 * and the set of expanded group ids.
 */
namespace RENVETRO.Services.Interfaces.MenuService;

public class DeviceMenuState
{
    public const string DefaultMenuItemId = "dashboard";

    public int DeviceId { get; set; }

    public string LastVisitedMenuItemId { get; set; } = DefaultMenuItemId;

    /// <summary>
    /// Being a set, adding a group id that is already there leaves it unchanged.
    /// </summary>
    public HashSet<string> ExpandedGroupIds { get; set; } = [];
}
