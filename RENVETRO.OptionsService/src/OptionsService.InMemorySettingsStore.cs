/*
 * Implements the settings store with three in-memory concurrent dictionaries. Scalars and named
 * dictionaries use ordinal, case-sensitive keys. Menu states are keyed by device id, so data is
 * lost on exit.
 */
using System.Collections.Concurrent;
using RENVETRO.Services.Interfaces.MenuService;

namespace RENVETRO.OptionsService;

/// <summary>
/// Non-persistent <see cref="ISettingsStore"/>.
/// All data lives in memory and is lost on process exit.
/// </summary>
internal sealed class InMemorySettingsStore : ISettingsStore
{
    private readonly ConcurrentDictionary<string, string> _scalars = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, Dictionary<string, string>> _dicts = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<int, DeviceMenuState> _menuStates = new();

    public string? GetValue(string key) => _scalars.TryGetValue(key, out var v) ? v : null;

    public void SetValue(string key, string value) => _scalars[key] = value;

    public IReadOnlyDictionary<string, string>? GetDictionary(string key) =>
        _dicts.TryGetValue(key, out var v) ? v : null;

    /// <summary>
    /// Copies the input with an ordinal comparer, so later changes to the caller's dictionary do
    /// not reach the store.
    /// </summary>
    public void SetDictionary(string key, IReadOnlyDictionary<string, string> value) =>
        _dicts[key] = new Dictionary<string, string>(value, StringComparer.Ordinal);

    public DeviceMenuState? GetMenuState(int deviceId) =>
        _menuStates.TryGetValue(deviceId, out var s) ? s : null;

    /// <summary>
    /// Keyed by the state's own DeviceId, so it replaces any earlier state for that device.
    /// </summary>
    public void SetMenuState(DeviceMenuState state) => _menuStates[state.DeviceId] = state;

    /// <summary>
    /// Removing an id that has no stored state does nothing.
    /// </summary>
    public void RemoveMenuState(int deviceId) => _menuStates.TryRemove(deviceId, out _);
}
