using System.Collections.Concurrent;
using System.Text.Json;
using RENVETRO.Services.Interfaces.MenuService;
using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.OptionsService;

/// <summary>
/// Provides menu state persistence via the options provider using <c>MenuState_{deviceId}</c> option keys.
/// </summary>
public class MenuStateService : IMenuStateService
{
    private readonly IOptionsProvider _optionsProvider;
    /// <summary>
    /// Caches one instance per device so the options provider is read at most once per device until
    /// it is cleared.
    /// </summary>
    private readonly ConcurrentDictionary<int, DeviceMenuState> _cache = new();

    private const string KeyPrefix = "MenuState_";
    private const string GlobalExpandedKey = "MenuState_GlobalExpanded";

    /// <summary>
    /// Creates a new <see cref="MenuStateService"/> backed by the given options provider.
    /// </summary>
    public MenuStateService(IOptionsProvider optionsProvider)
    {
        _optionsProvider = optionsProvider;
    }

    /// <inheritdoc />
    public DeviceMenuState GetMenuState(int deviceId)
    {
        // Under concurrency the factory can run more than once for the same id, but only one
        // result is kept.
        var state = _cache.GetOrAdd(deviceId, id =>
        {
            var json = _optionsProvider.GetOption($"{KeyPrefix}{id}");
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // A JSON literal null yields the default state rather than a null entry.
                    return JsonSerializer.Deserialize<DeviceMenuState>(json) ?? CreateDefault(id);
                }
                catch (JsonException)
                {
                    // Corrupt JSON: fall through to default
                }
            }

            return CreateDefault(id);
        });

        // Return a detached copy so mutations by the caller (e.g. adding to the
        // returned state's ExpandedGroupIds) do not corrupt the shared cached instance.
        return new DeviceMenuState
        {
            DeviceId = state.DeviceId,
            LastVisitedMenuItemId = state.LastVisitedMenuItemId,
            ExpandedGroupIds = state.ExpandedGroupIds != null
                ? new HashSet<string>(state.ExpandedGroupIds)
                : new HashSet<string>()
        };
    }

    /// <inheritdoc />
    public void SaveMenuState(DeviceMenuState state)
    {
        // Store a snapshot so later caller mutations don't change what's cached
        // or what was persisted.
        var stored = new DeviceMenuState
        {
            DeviceId = state.DeviceId,
            LastVisitedMenuItemId = state.LastVisitedMenuItemId,
            ExpandedGroupIds = state.ExpandedGroupIds != null
                ? new HashSet<string>(state.ExpandedGroupIds)
                : new HashSet<string>()
        };
        // The cache is updated before persisting, so if SetOption throws, the cache and the store
        // disagree.
        _cache[stored.DeviceId] = stored;

        var json = JsonSerializer.Serialize(stored);
        _optionsProvider.SetOption($"{KeyPrefix}{stored.DeviceId}", json);
    }

    /// <inheritdoc />
    public void ClearMenuState(int deviceId)
    {
        _cache.TryRemove(deviceId, out _);
        // Persists an empty string, which the settings store treats as a request to remove the
        // entry.
        _optionsProvider.SetOption($"{KeyPrefix}{deviceId}", string.Empty);
    }

    /// <inheritdoc />
    public bool HasMenuState(int deviceId)
    {
        // A cached entry counts even when it holds only the default created by GetMenuState.
        if (_cache.ContainsKey(deviceId))
            return true;

        var json = _optionsProvider.GetOption($"{KeyPrefix}{deviceId}");
        return !string.IsNullOrEmpty(json);
    }

    /// <inheritdoc />
    public bool GetGlobalMenuExpanded()
    {
        var json = _optionsProvider.GetOption(GlobalExpandedKey);
        // A missing or unparsable value falls through to the expanded default.
        if (bool.TryParse(json, out var value))
            return value;
        return true; // default: expanded
    }

    /// <inheritdoc />
    public void SaveGlobalMenuExpanded(bool isExpanded)
    {
        // Writes "True" or "False"; bool.TryParse reads either case back.
        _optionsProvider.SetOption(GlobalExpandedKey, isExpanded.ToString());
    }

    /// <summary>
    /// A new default object each time, so no two devices share a HashSet.
    /// </summary>
    private static DeviceMenuState CreateDefault(int deviceId)
    {
        // Default with "dashboard" as the last visited item; only SaveMenuState
        // updates LastVisitedMenuItemId.
        return new DeviceMenuState
        {
            DeviceId = deviceId,
            LastVisitedMenuItemId = "dashboard",
            ExpandedGroupIds = new HashSet<string>()
        };
    }
}
