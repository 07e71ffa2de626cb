using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Renvetro.Utils;

/// <summary>
/// Defines a observable unique collection
/// Each item in the collection must be unique
/// </summary>
/// <typeparam name="T">Item type</typeparam>
[Serializable]
public class ObservableUniqueCollection<T>: ObservableCollection<T>
{
    /// <summary>
    /// Adds the first instance of the item to the collection, ignoring subsequent adds, through
    /// Add and Insert alike.
    /// </summary>
    protected override void InsertItem(int index, T item)
    {
        // The linear Contains check makes Add O(n). A duplicate is dropped without raising any
        // event.
        if(!Contains(item))
        {
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Adds the elements of the specified collection to the end of the ObservableUniqueCollection.
    /// </summary>
    /// <param name="items">The items to be added</param>
    public void AddRange(IEnumerable<T> items)
    {
        if(items == null)
        {
            throw new ArgumentNullException(nameof(items));
        }
        else
        {
            // This matches the guards in Collection<T>, so handlers cannot change the list while a
            // batch is applied.
            CheckReentrancy();
            if(Items.IsReadOnly)
            {
                throw new NotSupportedException("NotSupported_ReadOnlyCollection");
            }

            var newItems = new List<T>();
            try
            {
                using(BlockReentrancy())
                {
                    foreach(var item in items)
                    {
                        // Items added before a failure stay in the list; the events below are
                        // raised for them too.
                        if(item == null)
                        {
                            throw new NullReferenceException();
                        }
                        else if(Contains(item))
                        {
                            throw new IndexOutOfRangeException("Collection already contains one or more provided items");
                        }

                        // Adding through Items avoids one event per item. A single Reset covers
                        // the whole batch, as list views accept no multi-item Add.
                        Items.Add(item);
                        newItems.Add(item);
                    }
                }
            }
            finally
            {
                // An empty input raises no event.
                if(newItems.Count > 0)
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }
    }
}
