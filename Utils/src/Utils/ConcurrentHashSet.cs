/*
 * Implements a set on top of a ConcurrentDictionary, using its keys as the members and a
 * placeholder byte as every value. Adding, removing and lookup map directly onto TryAdd, TryRemove
 * and ContainsKey, so a duplicate is refused rather than stored twice. Enumeration, copying and
 * the first-match search all read the dictionary's key collection.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    public class ConcurrentHashSet<T> : ICollection<T>, IReadOnlyCollection<T> where T : IEquatable<T>
    {
        private readonly ConcurrentDictionary<T, byte> _dictionary;
        /// <summary>
        /// Never assigned, so every stored value is the default 0; only the keys carry meaning.
        /// </summary>
        private readonly byte _dummy;

        public ConcurrentHashSet()
        {
            _dictionary = new ConcurrentDictionary<T, byte>();
        }

        public bool Add(T item)
        {
            // Returns false and leaves the set unchanged when the item is already present.
            return _dictionary.TryAdd(item, _dummy);
        }
        public bool Remove(T item)
        {
            return _dictionary.TryRemove(item, out _);
        }

        public bool Contains(T item)
        {
            return _dictionary.ContainsKey(item);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        public void UnionWith(IEnumerable<T>? other)
        {
            // A null sequence is ignored, and duplicates inside it are skipped one by one.
            if (other is not null)
            {
                foreach (var item in other)
                {
                    Add(item);
                }
            }
        }
        public int Count => _dictionary.Count;

        public IEnumerator<T> GetEnumerator()
        {
            // ConcurrentDictionary.Keys returns a snapshot, so later changes do not show up in an
            // enumeration already under way.
            return _dictionary.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        public bool IsReadOnly => false;

        public void CopyTo(T[] array, int arrayIndex)
        {
            _dictionary.Keys.CopyTo(array, arrayIndex);
        }

        public T? FirstOrDefault(Func<T, bool>? predicate = null)
        {
            // Key order is unspecified, so "first" means whichever matching key the snapshot
            // yields first.
            return predicate is not null ? _dictionary.Keys.FirstOrDefault(predicate) : _dictionary.Keys.FirstOrDefault();
        }
    }
}
