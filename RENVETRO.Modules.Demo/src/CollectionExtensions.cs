using System.Collections.ObjectModel;

namespace RENVETRO.Modules.Demo;

/// <summary>
/// The collection helpers the module's view-models call.
/// </summary>
public static class CollectionExtensions
{
    /// <summary>
    /// Adds the items in their order, one change notification each.
    /// </summary>
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
            collection.Add(item);
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
            action(item);
    }
}
