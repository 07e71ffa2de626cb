/*
 * Builds an observable collection whose inserts skip any item already present under default
 * equality.
 */
using System;
using System.Collections.ObjectModel;

namespace Utils
{
    [Serializable]
    public class ObservableUniqueCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            if (!base.Contains(item))
                base.InsertItem(index, item);
        }
    }
}
