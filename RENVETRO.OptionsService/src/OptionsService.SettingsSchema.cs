using System.Text.Json;
using System.Text.Json.Serialization;
using RENVETRO.Services.Interfaces.MenuService;

namespace RENVETRO.OptionsService;

/// <summary>
/// The on-disk schema of <c>settings.json</c> (schemaVersion 1): a schema version plus the scalar settings, the string
/// dictionaries and the per-device menu states.
///
/// <para>The upgrade dispatch lives in <see cref="SettingsSchema.UpgradeToCurrent"/>: <c>CurrentVersion == 1</c> today, so
/// the dispatch only deserialises the current shape.</para>
/// </summary>
internal sealed class SettingsDocument
{
    /// <summary>
    /// Defaults to CurrentVersion so a freshly built document is already current; a file that omits
    /// the field is rejected before deserialisation.
    /// </summary>
    [JsonPropertyName("schemaVersion")]
    public int SchemaVersion { get; set; } = SettingsSchema.CurrentVersion;

    /// <summary>
    /// Ordinal comparers here apply only to newly built documents; deserialised dictionaries use
    /// the serializer's default comparer.
    /// </summary>
    [JsonPropertyName("settings")]
    public Dictionary<string, string> Settings { get; set; } = new(StringComparer.Ordinal);

    [JsonPropertyName("dictionaries")]
    public Dictionary<string, Dictionary<string, string>> Dictionaries { get; set; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Keyed by the device id written as an invariant-culture decimal string, e.g. device 7 is "7".
    /// </summary>
    [JsonPropertyName("menuStates")]
    public Dictionary<string, DeviceMenuState> MenuStates { get; set; } = new(StringComparer.Ordinal);
}

/// <summary>
/// Schema identity + the migration dispatch. <see cref="KnownShapes"/> holds the SHA-256 fingerprint of the current
/// (v1) shape.
/// </summary>
internal static class SettingsSchema
{
    /// <summary>
    /// Raising this needs a matching step in UpgradeToCurrent, and makes files at the new version
    /// unreadable by builds still at this value.
    /// </summary>
    public const int CurrentVersion = 1;

    /// <summary>Known per-version shape fingerprints (SHA-256).</summary>
    internal static readonly IReadOnlyDictionary<int, string> KnownShapes = new Dictionary<int, string>
    {
        [SettingsSchema.CurrentVersion] = "sha256:e90214ed139389d80b46638c1ef4c58e21be28fe82a2327f4708ccad99b126cc",
    };

    /// <summary>
    /// The version dispatch seam: each known prior version transforms its shape into the next, ending at
    /// <see cref="CurrentVersion"/>. A schemaVersion with no matching step throws an <see cref="InvalidOperationException"/>.
    /// </summary>
    internal static SettingsDocument UpgradeToCurrent(JsonElement root, int fromVersion, JsonSerializerOptions options)
    {
        // A new version should add a step here that transforms the prior shape before the final
        // deserialise.
        if (fromVersion == 1)
        {
            // No upgrade needed — the current deserialise path.
            return JsonSerializer.Deserialize<SettingsDocument>(root.GetRawText(), options) ?? new SettingsDocument();
        }

        // Not caught by the corruption filter in Load, so a version in range with no step fails
        // loudly instead of resetting.
        throw new InvalidOperationException($"No upgrade path from schemaVersion {fromVersion} to {CurrentVersion}.");
    }
}

/// <summary>
/// Thrown when <c>settings.json</c>'s <c>schemaVersion</c> is greater than <see cref="SettingsSchema.CurrentVersion"/> —
/// "downgrade is refused loudly": never deserialise a future document into today's type (the unknown fields would be
/// silently STRIPPED on the next write-back). Carries the path + both versions for the operator's diagnostics.
/// </summary>
public sealed class SettingsSchemaDowngradeException : Exception
{
    public string Path { get; }
    public int FileVersion { get; }
    public int CurrentVersion { get; }

    /// <summary>
    /// The message tells the operator that removing the file resets settings to defaults.
    /// </summary>
    public SettingsSchemaDowngradeException(string path, int fileVersion, int currentVersion, Exception? inner = null)
        : base(
            $"settings.json at '{path}' was written by a newer version of RENVETRO " +
            $"(schemaVersion {fileVersion}) than this build supports ({currentVersion}). " +
            "Downgrade is not supported; install the newer RENVETRO build or remove the file to reset to defaults.",
            inner)
    {
        Path = path;
        FileVersion = fileVersion;
        CurrentVersion = currentVersion;
    }
}
