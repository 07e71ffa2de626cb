/*
 * Reads and writes appSettings entries and connection strings in the entry assembly's .config file
 * in the application base folder. Every access reopens that file through ConfigFile, so a read
 * sees values saved by earlier writes. Typed setters turn values into invariant-culture strings
 * and pass them to the string SetOption, which adds or updates the key, saves the file and
 * refreshes the section. Typed getters parse the stored string back. Dictionaries are stored as
 * comma-joined "key:value" pairs.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;
using RENVETRO.Services.Interfaces.OptionsService;

namespace RENVETRO.OptionsService;

public class OptionsProvider : IOptionsProvider
{
    /// <summary>
    /// Loads configuration file from application base folder.
    /// </summary>
    protected virtual Configuration ConfigFile
    {
        get
        {
            var assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                throw new InvalidOperationException("No entry assembly found.");
            }
            // For an entry module named App.dll this opens App.dll.config beside it, at machine
            // level rather than per user.
            return ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppContext.BaseDirectory, assembly.ManifestModule.Name + ".config") },
                ConfigurationUserLevel.None);
        }
    }

    public void SetOption<T>(string key, T objectValue) where T : struct
    {
        var value = Convert.ToString(objectValue, CultureInfo.InvariantCulture) ?? throw new ArgumentNullException(key);
        SetOption(key, value);
    }

    public void SetOption<T>(string key, T? objectValue) where T : struct
    {
        // A null value is stored as an empty string, which GetOption<T> reads back as null; others in invariant
        // culture, as GetOption parses them.
        var value = Convert.ToString(objectValue, CultureInfo.InvariantCulture) ?? string.Empty;
        SetOption(key, value);
    }

    /// <summary>
    /// Sets the option.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void SetOption(string key, string value)
    {
        var configFile = ConfigFile;
        var settings = configFile.AppSettings.Settings;
        // The indexer yields null for a missing key, so the key is added only when absent and is
        // otherwise overwritten, leaving one entry per key.
        if (settings[key] == null)
        {
            settings.Add(key, value);
        }
        else
        {
            settings[key].Value = value;
        }
        // RefreshSection makes ConfigurationManager reread appSettings from disk instead of
        // serving its cached copy.
        configFile.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
    }

    public void SetDictOption(string key, Dictionary<string, string> value)
    {
        var builder = new StringBuilder();
        if (value is not null)
        {
            foreach (var keyValue in value)
            {
                builder.Append(keyValue.Key);
                builder.Append(':');
                builder.Append(keyValue.Value);
                builder.Append(',');
            }
        }
        // For {a:1, b:2} this stores "a:1,b:2"; a null or empty dictionary stores an empty string.
        SetOption(key, builder.ToString().TrimEnd(','));
    }

    /// <summary>
    /// Returns given option type if exists, default if not.
    /// </summary>
    public T? GetOption<T>(
        [DynamicallyAccessedMembersAttribute(DynamicallyAccessedMemberTypes.Interfaces)] string key) where T: struct
    {
        var returnValue = default(T?);

        var stringValue = GetOption(key);
        var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

        // A missing key and a stored empty or whitespace value both come back as null.
        if (string.IsNullOrWhiteSpace(stringValue))
        {
            returnValue = default(T?);
        }
        else if (targetType.IsEnum)
        {
            returnValue = (T)Enum.Parse(targetType, stringValue, true);
        }
        else if (new[]
        {
            typeof(IComparable),
            typeof(IConvertible),
            typeof(IComparable<T>),
            typeof(IEquatable<T>)
        }.All(i => targetType.GetInterfaces().Contains(i)))
        {
            returnValue = (T)Convert.ChangeType(stringValue, targetType, CultureInfo.InvariantCulture);
        }

        return returnValue;
    }

    /// <summary>
    /// Returns option value as <see cref="string"/>.
    /// If key is not found, empty string is returned.
    /// </summary>
    public string GetOption(string key)
    {
        return ConfigFile.AppSettings.Settings[key]?.Value ?? string.Empty;
    }

    /// <summary>
    /// Returns option value as <see cref="Dictionary{TKey, TValue}"/>.
    /// </summary>
    public Dictionary<string, string> GetDictOption(string key)
    {
        // "a:1,b:2" gives {a:"1", b:"2"}, taking the first and last segments around ':'. An empty
        // value gives a single entry with an empty key, and a repeated key makes ToDictionary
        // throw.
        return GetOption(key).Split(',').ToDictionary(k => k.Split(':').First(), v => v.Split(':').Last());
    }

    public string GetConnectionString(string name)
    {
        // If the name is not in connectionStrings, the indexer yields null and reading
        // ConnectionString throws.
        return ConfigFile.ConnectionStrings.ConnectionStrings[name].ConnectionString;
    }

    public string GetConnectionProviderName(string name)
    {
        return ConfigFile.ConnectionStrings.ConnectionStrings[name].ProviderName;
    }
}
