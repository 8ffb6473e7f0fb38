using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// A read-only DataList over a copy of the items it was made from; it never loads and never
    /// changes, and like EmptyDataList its mutators are silent no-ops.
    /// </summary>
    public class ImmutableDataList<T> : DataList<T>
    {
        readonly T[] _items;

        public ImmutableDataList(IEnumerable<T> items)
        {
            _items = items is T[] a ? (T[])a.Clone() : new List<T>(items).ToArray();
        }

        public bool IsLoading => false;

        public void Insert(int index, T item) { }
        public void RemoveAt(int index) { }
        public void Add(T item) { }
        public void Clear() { }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            return false;
        }

        public int IndexOf(T item)
        {
            return Array.IndexOf(_items, item);
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set { throw new InvalidOperationException(); }
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public int Count { get { return _items.Length; } }

        public bool IsReadOnly { get { return true; } }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Subscriptions are discarded because the list never changes.
        /// </summary>
        public event DataSourceChangedDelegate Changed { add { } remove { } }
        object IDataSource.this[int index] { get { return _items[index]; } }

        public int property_count => _items.Length;
        public object subscript_get(int idx)
        {
            return _items[idx];
        }
    }
}
