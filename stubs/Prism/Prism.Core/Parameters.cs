// Stands in for Prism.Common.ParametersBase of the Prism.Core package, which cannot be had here: the parameter set
// behind NavigationParameters and DialogParameters, with only the members the code calls.
using System.Collections;
using System.Globalization;

namespace Prism.Common;

/// <summary>
/// Keys compare ordinally. GetValue gives the default of T for a missing key; a value of another type is converted.
/// </summary>
public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly List<KeyValuePair<string, object?>> _entries = [];

    public object? this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

    public void Add(string key, object? value) => _entries.Add(new(key, value));

    public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default!;

    public bool TryGetValue<T>(string key, out T value)
    {
        foreach (var entry in _entries.Where(e => e.Key == key))
        {
            value = Convert<T>(entry.Value);
            return true;
        }
        value = default!;
        return false;
    }

    private static T Convert<T>(object? value)
    {
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        return value switch
        {
            null => default!,
            T typed => typed,
            _ when type.IsEnum => (T)Enum.Parse(type, value.ToString()!),
            _ => (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture)
        };
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
