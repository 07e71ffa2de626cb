namespace RENVETRO.OptionsService;

/// <summary>
/// Writes a byte payload atomically to a destination path.
/// </summary>
public interface IAtomicFileWriter
{
    void Write(string destinationPath, byte[] utf8Bytes);
}

/// <summary>
/// Backing store for scalar settings, string dictionaries and per-device menu state.
/// </summary>
internal interface ISettingsStore
{
    /// <summary>
    /// Returns null when the key has never been set, so callers can tell an absent setting apart
    /// from an empty one.
    /// </summary>
    string? GetValue(string key);

    void SetValue(string key, string value);

    IReadOnlyDictionary<string, string>? GetDictionary(string key);

    void SetDictionary(string key, IReadOnlyDictionary<string, string> value);

    RENVETRO.Services.Interfaces.MenuService.DeviceMenuState? GetMenuState(int deviceId);

    void SetMenuState(RENVETRO.Services.Interfaces.MenuService.DeviceMenuState state);

    /// <summary>
    /// Removing an id that has no menu state is not an error.
    /// </summary>
    void RemoveMenuState(int deviceId);
}
