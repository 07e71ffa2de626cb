using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Renvetro.Utils;

/// <summary>
/// Defines a hashset that is thread safe
/// </summary>
/// <typeparam name="T">The type of value</typeparam>
public class ConcurrentHashSet<T> : ICollection<T>, IReadOnlyCollection<T> where T : IEquatable<T>
{
    /// <summary>
    /// Only the dictionary keys hold the set. The byte value is a placeholder that is always the
    /// default of zero.
    /// </summary>
    private readonly ConcurrentDictionary<T, byte> _dictionary;
    private readonly byte _dummy;

    /// <summary>
    /// Creates a concurrent has set
    /// </summary>
    public ConcurrentHashSet()
    {
        _dictionary = new ConcurrentDictionary<T, byte>();
    }

    /// <summary>
    /// Attempts to add an item to the hashset
    /// </summary>
    /// <param name="item">The element to be added</param>
    /// <returns>True if the value is added, otherwise False</returns>
    public bool Add(T item)
    {
        // TryAdd is atomic, so when the same item is added concurrently, only one caller gets
        // true.
        return _dictionary.TryAdd(item, _dummy);
    }
    /// <summary>
    /// Attempts to remove an item from the hashset
    /// </summary>
    /// <param name="item">The element to remove</param>
    /// <returns>True if the value is removed, otherwise False</returns>
    
    public bool Remove(T item)
    {
        return _dictionary.TryRemove(item, out _);
    }
    /// <summary>
    /// Determines whether the hashset contains an item 
    /// </summary>
    /// <param name="item">Item to verify</param>
    /// <returns>True is the value is contains otherwise False</returns>
    public bool Contains(T item)
    {
        return _dictionary.ContainsKey(item);
    }
    /// <summary>
    /// Remove all items from the hashset
    /// </summary>
    public void Clear()
    {
        _dictionary.Clear();
    }

    /// <summary>
    /// Modify the hashset to contain all elements that are
    /// present in itself, in the specified collection, or in both.
    /// </summary>
    /// <param name="other">The collection whose elements are added</param>
    public void UnionWith(IEnumerable<T> other)
    {
        // A null collection is ignored and does not throw.
        if (other != null)
        {
            foreach (var item in other)
            {
                Add(item);
            }
        }
    }

    /// <summary>
    /// Retrieves  the number of  items in the set
    /// </summary>
    public int Count => _dictionary.Count;

    /// <summary>
    /// This enumerates a snapshot of the keys, so adds and removes made during the loop are not
    /// seen.
    /// </summary>
    public IEnumerator<T> GetEnumerator() => _dictionary.Keys.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// The ICollection form drops the result, so duplicates are silently ignored.
    /// </summary>
    void ICollection<T>.Add(T item) => Add(item);

    public bool IsReadOnly => false;

    public void CopyTo(T[] array, int arrayIndex)
    {
        _dictionary.Keys.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Returns the first element of the set that satisfies a specified condition or a default value if no such element exists.
    /// </summary>
    /// <param name="predicate">A function to test each element for a condition. When null, the first element is returned.</param>
    /// <returns>
    /// The first element in the set that passes the test specified by <paramref name="predicate"/>.
    /// If no such element is found, returns the default value for type T.
    /// </returns>
    /// <remarks>
    /// This method is thread-safe as it locks the entire operation.
    /// </remarks>
    public T FirstOrDefault(Func<T, bool> predicate = null)
    {
        // The lock only orders callers of this method. Add and Remove never take it, so it does
        // not stop other writes.
        lock (_dictionary)
        {
            // The set has no order, so "first" can be any matching element.
            return predicate == null ? _dictionary.Keys.FirstOrDefault() : _dictionary.Keys.FirstOrDefault(predicate);
        }
    }
}
