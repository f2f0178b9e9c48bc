// Stand-in for the GMap.NET map library, which no package registry here serves: only the members this program calls.
using System.Collections.ObjectModel;

namespace GMap.NET.ObjectModel
{
    /// <summary>
    /// An observable list whose changes lock the list itself, so the map can paint a snapshot while
    /// other threads add or remove items (callers may also lock the list around several changes).
    /// </summary>
    public class ObservableCollectionThreadSafe<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item) { lock (this) base.InsertItem(index, item); }
        protected override void RemoveItem(int index) { lock (this) base.RemoveItem(index); }
        protected override void SetItem(int index, T item) { lock (this) base.SetItem(index, item); }
        protected override void MoveItem(int oldIndex, int newIndex) { lock (this) base.MoveItem(oldIndex, newIndex); }
        protected override void ClearItems() { lock (this) base.ClearItems(); }

        internal T[] Snapshot()
        {
            lock (this)
            {
                var items = new T[Count];
                CopyTo(items, 0);
                return items;
            }
        }
    }
}
