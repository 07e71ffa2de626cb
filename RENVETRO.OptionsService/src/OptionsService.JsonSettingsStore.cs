using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RENVETRO.Services.Interfaces.MenuService;
using Renvetro.Storage;
using Renvetro.Storage.Backup;

namespace RENVETRO.OptionsService;

/// <summary>
/// The durable settings tier: <c>settings.json</c> is read into one document and rewritten on every change through the
/// <see cref="IAtomicFileWriter"/>. Before the first settings write of a session one SESSION backup snapshot is taken —
/// never per write.
///
/// <para><b>No silent loss on corruption:</b> the defaults fallback is a last resort. FIRST restore <c>settings.json</c>
/// from the latest GOOD backup via the shared <see cref="IBackupService"/> restore path, with the corrupt file preserved
/// aside (rename <c>settings.json</c> → <c>settings.json.corrupt-&lt;timestamp&gt;</c>) before the restore overwrites it. If
/// no good backup exists — or the restore fails — preserve the file aside and THEN fall back to in-memory defaults.</para>
///
/// <para><b>Downgrade guard:</b> <c>schemaVersion &gt; SettingsSchema.CurrentVersion</c> is refused loudly via
/// <see cref="SettingsSchemaDowngradeException"/>, and this rule holds across the backup-recovery path too (no downgrade via
/// backup either).</para>
/// </summary>
internal sealed class JsonSettingsStore : ISettingsStore
{
    /// <summary>
    /// Name of the backup set that groups every settings snapshot; snapshots and restores must use
    /// the same key to find each other.
    /// </summary>
    private const string BackupSetKey = "settings";

    /// <summary>
    /// Indented output keeps the file readable by hand; it has no effect on parsing.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new() { WriteIndented = true };

    private readonly string _settingsFilePath;
    private readonly IAtomicFileWriter _atomicWriter;
    private readonly Func<IBackupService> _backupServiceAccessor;
    private readonly ILogger _logger;
    private SettingsDocument? _document;
    /// <summary>
    /// Set once per process so only the first write of a session triggers a snapshot.
    /// </summary>
    private bool _sessionBackupTaken;
    /// <summary>
    /// Every public member loads and mutates the shared document under this lock, so reads never
    /// see a half-applied change and writes reach disk in order.
    /// </summary>
    private readonly object _gate = new();

    public JsonSettingsStore(
        string settingsFilePath,
        IAtomicFileWriter atomicWriter,
        Func<IBackupService> backupServiceAccessor,
        ILogger logger)
    {
        _settingsFilePath = settingsFilePath ?? throw new ArgumentNullException(nameof(settingsFilePath));
        _atomicWriter = atomicWriter ?? throw new ArgumentNullException(nameof(atomicWriter));
        _backupServiceAccessor = backupServiceAccessor ?? throw new ArgumentNullException(nameof(backupServiceAccessor));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string? GetValue(string key)
    {
        lock (_gate)
        {
            var doc = Load();
            // Per-device menu keys are served from the menuStates section as serialised JSON, so
            // callers using plain option keys see the same data as GetMenuState; a value that was not
            // menu-state JSON is read back from the plain settings, where SetValue put it.
            if (TryGetMenuDeviceId(key, out var deviceId) &&
                doc.MenuStates.TryGetValue(deviceId.ToString(CultureInfo.InvariantCulture), out var state))
            {
                return JsonSerializer.Serialize(state);
            }
            return doc.Settings.TryGetValue(key, out var v) ? v : null;
        }
    }

    public void SetValue(string key, string value)
    {
        lock (_gate)
        {
            var doc = Load();
            if (TryGetMenuDeviceId(key, out var deviceId))
            {
                var id = deviceId.ToString(CultureInfo.InvariantCulture);
                // Each write replaces what the key held before, in either section.
                doc.Settings.Remove(key);
                // An empty or null value deletes the device's menu state rather than storing an
                // empty string.
                if (string.IsNullOrEmpty(value))
                {
                    // Empty value is the legacy {key}-clear sentinel.
                    doc.MenuStates.Remove(id);
                }
                else
                {
                    DeviceMenuState? state = null;
                    // A value that is not valid menu-state JSON is not rejected; it falls back to
                    // being stored as a plain setting under the same key.
                    try { state = JsonSerializer.Deserialize<DeviceMenuState>(value); }
                    catch (JsonException) { }
                    if (state is not null) doc.MenuStates[id] = state;
                    else { doc.MenuStates.Remove(id); doc.Settings[key] = value; }
                }
            }
            else
            {
                // Null is stored as an empty string so the settings map never holds null values.
                doc.Settings[key] = value ?? string.Empty;
            }
            Persist(doc);
        }
    }

    public IReadOnlyDictionary<string, string>? GetDictionary(string key)
    {
        lock (_gate)
        {
            var doc = Load();
            // Returns a copy so callers cannot mutate the cached document without going through
            // SetDictionary.
            return doc.Dictionaries.TryGetValue(key, out var v)
                ? new Dictionary<string, string>(v, StringComparer.Ordinal)
                : null;
        }
    }

    public void SetDictionary(string key, IReadOnlyDictionary<string, string> value)
    {
        ArgumentNullException.ThrowIfNull(value);
        lock (_gate)
        {
            var doc = Load();
            doc.Dictionaries[key] = new Dictionary<string, string>(value, StringComparer.Ordinal);
            Persist(doc);
        }
    }

    public DeviceMenuState? GetMenuState(int deviceId)
    {
        lock (_gate)
        {
            var doc = Load();
            return doc.MenuStates.TryGetValue(deviceId.ToString(CultureInfo.InvariantCulture), out var s) ? s : null;
        }
    }

    public void SetMenuState(DeviceMenuState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        lock (_gate)
        {
            var doc = Load();
            doc.MenuStates[state.DeviceId.ToString(CultureInfo.InvariantCulture)] = state;
            Persist(doc);
        }
    }

    public void RemoveMenuState(int deviceId)
    {
        lock (_gate)
        {
            var doc = Load();
            // Writes only when something was actually removed, so clearing an absent id costs no
            // disk write and no session backup.
            if (doc.MenuStates.Remove(deviceId.ToString(CultureInfo.InvariantCulture)))
                Persist(doc);
        }
    }

    /// <summary>Lazy-load the document, preferring the live file; on corruption, restore from the latest GOOD backup; on
    /// unrecoverable failure, preserve the damage aside and fall back to defaults.</summary>
    private SettingsDocument Load()
    {
        // The document is loaded once and then cached; later external edits to the file are not
        // seen until restart.
        if (_document is not null) return _document;

        // A missing file is a normal first run, not corruption, so defaults are used with no
        // recovery and no aside file.
        if (!File.Exists(_settingsFilePath))
        {
            _document = new SettingsDocument();
            return _document;
        }

        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(_settingsFilePath, System.Text.Encoding.UTF8));
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
                throw new JsonException("settings.json root is not a JSON object.");

            // schemaVersion must be a JSON number that fits in an Int32; a string "1" or 1.5 is
            // treated as corruption.
            if (!root.TryGetProperty("schemaVersion", out var verNode) || verNode.ValueKind != JsonValueKind.Number ||
                !verNode.TryGetInt32(out var fileVersion))
                throw new JsonException("settings.json has missing or non-integer schemaVersion.");

            // Zero and negative versions are treated as corruption and go to backup recovery.
            if (fileVersion < 1)
                throw new JsonException($"settings.json has unreadable schemaVersion ({fileVersion}).");

            // A future document (fileVersion > CurrentVersion) written by a newer RENVETRO build must NOT be deserialised
            // — fields the older type doesn't know would be silently STRIPPED on the next write-back.
            // Refuse to start loudly with a typed exception carrying the path + both versions for operator diagnostics.
            if (fileVersion > SettingsSchema.CurrentVersion)
            {
                _logger.LogError(
                    "settings.json at '{Path}' has schemaVersion {FileVersion} > CurrentVersion {CurrentVersion}. " +
                    "Refusing to load — downgrade would silently strip newer fields. RENVETRO will not start.",
                    _settingsFilePath, fileVersion, SettingsSchema.CurrentVersion);
                // Thrown outside the corruption catch filter, so a newer file is never recovered
                // over or renamed aside.
                throw new SettingsSchemaDowngradeException(_settingsFilePath, fileVersion, SettingsSchema.CurrentVersion);
            }

            // Versions from 1 to CurrentVersion go through the upgrade dispatch; only version 1
            // has a step today.
            _document = SettingsSchema.UpgradeToCurrent(root, fileVersion, SerializerOptions);
            return _document;
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            // Only parse and file-access failures count as corruption; any other exception
            // propagates to the caller.
            _document = RecoverFromCorruption(ex);
            return _document;
        }
    }

    /// <summary>
    /// No-silent-loss recovery for a corrupt <c>settings.json</c>: FIRST try to restore from the latest GOOD backup, with the
    /// corrupt file preserved aside (rename → .corrupt-&lt;timestamp&gt;) before the restore, so the damage is investigable; if
    /// that yields no valid document, preserve the file aside, THEN fall back to in-memory defaults.
    /// </summary>
    private SettingsDocument RecoverFromCorruption(Exception cause)
    {
        _logger.LogError(cause, "settings.json at '{Path}' is corrupt/unreadable. Attempting backup recovery.", _settingsFilePath);

        try
        {
            // The backup service is resolved lazily through the accessor, and a null result skips
            // straight to preserving the file aside.
            var backupService = _backupServiceAccessor();
            if (backupService is not null)
            {
                var target = CreateBackupTarget();
                var latestGood = backupService.GetLatestGood(target);
                if (latestGood is not null)
                {
                    // Restore overwrites the live settings path, so the corrupt file is set aside first
                    // and the recovered content is re-read from disk below.
                    PreserveCorruptFileAside();
                    var restored = backupService.Restore(latestGood, _settingsFilePath);
                    if (restored.Succeeded)
                    {
                        // The document on disk now is the backup's content.
                        var json = File.ReadAllText(_settingsFilePath, System.Text.Encoding.UTF8);
                        var recovered = JsonSerializer.Deserialize<SettingsDocument>(json, SerializerOptions);
                        // The downgrade rule also applies to restored content, so an older build
                        // cannot adopt a newer backup.
                        if (recovered is not null && recovered.SchemaVersion > SettingsSchema.CurrentVersion)
                        {
                            _logger.LogError(
                                "settings.json recovery from backup '{Folder}' yielded a document with schemaVersion {FileVersion} > CurrentVersion {CurrentVersion}. " +
                                "Refusing to load — downgrade-via-backup would silently strip newer fields. RENVETRO will not start.",
                                latestGood.SnapshotFolderPath, recovered.SchemaVersion, SettingsSchema.CurrentVersion);
                            throw new SettingsSchemaDowngradeException(_settingsFilePath, recovered.SchemaVersion, SettingsSchema.CurrentVersion);
                        }
                        // A restored document from version 1 to CurrentVersion is accepted, an older one
                        // after the same upgrade dispatch as the live file; anything lower falls through to defaults.
                        if (recovered is not null && recovered.SchemaVersion >= 1)
                        {
                            if (recovered.SchemaVersion < SettingsSchema.CurrentVersion)
                            {
                                using var restoredDoc = JsonDocument.Parse(json);
                                recovered = SettingsSchema.UpgradeToCurrent(restoredDoc.RootElement, recovered.SchemaVersion, SerializerOptions);
                            }
                            _logger.LogWarning("settings.json recovered from the latest GOOD backup '{Folder}'.", latestGood.SnapshotFolderPath);
                            return recovered;
                        }
                    }

                    // Reached both when the restore failed and when it produced an unusable
                    // document.
                    _logger.LogError(restored.Error, "Restore of settings.json did not yield a valid document: {Message}", restored.Message);
                }
                else
                {
                    _logger.LogWarning("No GOOD backup available for settings recovery; falling back to defaults.");
                }
            }
        }
        catch (Exception restoreEx) when (restoreEx is not SettingsSchemaDowngradeException)
        {
            _logger.LogError(restoreEx, "Settings recovery threw; falling back to defaults.");
        }

        // Runs once restore has failed or was not tried; a file a failed restore wrote is set aside too.
        PreserveCorruptFileAside();

        _logger.LogWarning("settings.json could not be recovered; continuing with default settings. A fresh store will be written on the next SetOption.");
        return new SettingsDocument();
    }

    /// <summary>
    /// Renames <c>settings.json</c> → <c>settings.json.corrupt-&lt;yyyyMMdd-HHmmssfff&gt;</c> so the damaged file is
    /// preserved for investigation. Best-effort: a logged failure does NOT abort the recovery flow.
    /// </summary>
    private void PreserveCorruptFileAside()
    {
        try
        {
            if (!File.Exists(_settingsFilePath)) return;
            // Millisecond UTC stamp, e.g. settings.json.corrupt-20240101-120000123, so repeated
            // failures rarely collide on a name.
            var stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmssfff", CultureInfo.InvariantCulture);
            var aside = _settingsFilePath + ".corrupt-" + stamp;
            // If this rename fails, the corrupt file stays in place and is overwritten by the next
            // write.
            File.Move(_settingsFilePath, aside);
            _logger.LogWarning("Corrupt settings.json preserved aside as '{Aside}'.", aside);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogError(ex, "Failed to preserve the corrupt settings.json aside at '{Path}'.", _settingsFilePath);
        }
    }

    private void Persist(SettingsDocument doc)
    {
        // The snapshot runs before the version is stamped and before the write, so it captures the
        // file as it was on disk.
        TakeSessionBackupIfNeeded();
        // Every write stamps the current version, upgrading an older file in place.
        doc.SchemaVersion = SettingsSchema.CurrentVersion;

        var bytes = JsonSerializer.SerializeToUtf8Bytes(doc, SerializerOptions);
        _atomicWriter.Write(_settingsFilePath, bytes);
    }

    /// <summary>One SESSION snapshot of settings.json before the first settings write of this process, recoverable via
    /// the shared restore path if the write then fails. Best-effort: a backup failure never blocks the settings write.</summary>
    private void TakeSessionBackupIfNeeded()
    {
        if (_sessionBackupTaken) return;
        // Before the file exists there is nothing to snapshot, and the flag stays unset so the
        // first write after creation still takes one.
        if (!File.Exists(_settingsFilePath)) return;
        // Set before the attempt, so a failing snapshot is not retried on every later write.
        _sessionBackupTaken = true;
        try
        {
            var backupService = _backupServiceAccessor();
            if (backupService is null) return;
            var target = CreateBackupTarget();
            // The backup API reports outcomes in the result object; a non-success is logged and the write proceeds.
            var result = backupService.Snapshot(target, BackupTrigger.Session);
            if (!result.Succeeded)
                _logger.LogError(result.Error, "Settings snapshot did not succeed: {Message}. The settings write proceeds.", result.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Settings snapshot threw; the settings write proceeds.");
        }
    }

    /// <summary>
    /// The path is supplied through a delegate, so the backup service reads it at the time it is
    /// used.
    /// </summary>
    private BackupTarget CreateBackupTarget() =>
        BackupTarget.OpaqueFile(BackupSetKey, () => _settingsFilePath, StorageArea.Settings);

    private static bool TryGetMenuDeviceId(string key, out int deviceId)
    {
        deviceId = 0;
        // Keys are matched exactly and case sensitively; "menustate_5" is treated as an ordinary
        // setting.
        if (string.IsNullOrEmpty(key) || !key.StartsWith("MenuState_", StringComparison.Ordinal))
            return false;
        // The global expanded flag shares the prefix but is a scalar setting, not a device.
        if (string.Equals(key, "MenuState_GlobalExpanded", StringComparison.Ordinal))
            return false;
        // The suffix must parse as an integer, e.g. "MenuState_12" gives 12 while "MenuState_abc"
        // stays a plain setting.
        return int.TryParse(key["MenuState_".Length..], NumberStyles.Integer, CultureInfo.InvariantCulture, out deviceId);
    }
}
