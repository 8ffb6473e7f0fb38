/*
 * Holds the broker's shared data structures and text search scoring. SharedList wraps a List so
 * that reads go through Read and every write calls WriteBarrier first and raises Changed
 * afterwards. ShortList and ShortList4 are read-only list structs that keep up to eight or four
 * items in fields and move larger inputs into an array. ExtensionsBase copies version records
 * between three version types. A TextQuery is built once from the raw query, split into lowercase
 * words and scored against search keys, with an optional popularity factor applied to the raw
 * score; TextSearchResult packages a node, its context and that score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin.Broker;
namespace Zalsabex.Broker
{
    #region BackgroundService Definitions
    // These are just tags to disambiguate requests across the light threads.
    // We don't expect any members to be invoked.
    public class MediaThread { }
    
    public class TransportThread { }
    
    public class ZalsabexApiThread { }

    public class MobileThread { }
   
    public class MiscThread { }
    
    public class RemotingThread { }
    #endregion
}
namespace Zalsabex.Broker
{
    /// <summary>
    /// Base for request processors kept as shared objects; the constraint makes T the deriving
    /// class itself, so SharedObject is typed with the concrete processor, and Init is an empty
    /// hook that a subclass may override.
    /// </summary>
    public abstract class SharedRequestProcessor<T, THREAD> : SharedObject<T, THREAD>
        where T : SharedRequestProcessor<T, THREAD>
    {
        public virtual void Init() { }
    }
}
namespace Zalsabex.Broker
{
    /// <summary>
    /// List whose contents sit in a private List; mutators call WriteBarrier, change _backing, then
    /// raise Changed, and readers go through Read with a lambda over the instance passed to it.
    /// </summary>
    public class SharedList<T, THREAD> : SharedObject<SharedList<T, THREAD>, THREAD>, DataList<T>
    {
        /// <summary>
        /// Replaced, not shared, by Copy, so a copy and its source never point at the same List
        /// object.
        /// </summary>
        private List<T> _backing;
        /// <summary>
        /// Only touched through IsLoading, which raises Changed like any list mutation.
        /// </summary>
        private bool _isloading;

        public SharedList()
        {
            _backing = new List<T>();
        }

        public SharedList(IEnumerable<T> items)
        {
            _backing = new List<T>(items);
        }
        
        public SharedList(int n)
        {
            _backing = new List<T>(n);
        }
    
        /// <summary>
        /// The memberwise clone would share _backing with this instance, so a new List holding the
        /// same items replaces it; the items themselves are not cloned.
        /// </summary>
        protected override SharedList<T, THREAD> Copy()
        {
            var newsharedlist = (SharedList<T, THREAD>)MemberwiseClone();
            newsharedlist._backing = new List<T>(_backing);
            return newsharedlist;
        }
    
        // This is used primarily from the client side while it's loading.
        // If it is false, then the client can consider the backing valid.
        public bool IsLoading
        {
            // Raises Changed on every set, even when the value is unchanged.
            set { WriteBarrier(); _isloading = value; OnChanged(); }
            get { return _isloading; }
        }

        /// <summary>
        /// Returns how many items matched and raises Changed even when that count is zero.
        /// </summary>
        public int RemoveAll(Predicate<T> p)
        {
            // Each mutator keeps this order: WriteBarrier before _backing is touched and OnChanged
            // only after the change, so handlers see the new contents.
            WriteBarrier();
            int ret = _backing.RemoveAll(p);
            OnChanged();
            return ret;
        }

        public void Insert(int index, T item)
        {
            WriteBarrier();
            _backing.Insert(index, item);
            OnChanged();
        }

        public void RemoveAt(int index)
        {
            WriteBarrier();
            _backing.RemoveAt(index);
            OnChanged();
        }

        public void Add(T item)
        {
            WriteBarrier();
            _backing.Add(item);
            OnChanged();
        }

        public void Clear()
        {
            WriteBarrier();
            _backing.Clear();
            OnChanged();
        }

        public bool Remove(T item)
        {
            WriteBarrier();

            // Changed fires only when an item was actually removed; a miss returns false with no
            // event.
            if(_backing.Remove(item))
            {
                OnChanged();
                return true;
            }

            return false;
        }

        public void Sort()
        {
            WriteBarrier();
            _backing.Sort();
            OnChanged();
        }

        public void Sort(Comparison<T> cb)
        {
            WriteBarrier();
            _backing.Sort(cb);
            OnChanged();
        }

        /// <summary>
        /// Items are added one by one with a single Changed at the end; if the enumerable throws
        /// partway, the items added so far stay and no event fires.
        /// </summary>
        public void AddAll(IEnumerable<T> enumerable)
        {
            WriteBarrier();
            
            foreach(var item in enumerable)
                _backing.Add(item);

            OnChanged();
        }

        // replaces all of the contents rather than adding to the list.
        public void Replace(IEnumerable<T> enumerable)
        {
            // Clears and refills under one WriteBarrier and raises one Changed, rather than one
            // per Clear and Add call.
            WriteBarrier();
            _backing.Clear();
            foreach(var item in enumerable)
                _backing.Add(item);

            OnChanged();
        }

        public int IndexOf(T item)
        {
            // Runs inside Read, like the other read members, instead of touching _backing
            // directly.
            return Read(self => self._backing.IndexOf(item));
        }

        public T this[int index]
        {
            get
            {
                return Read(self => self._backing[index]);
            }
            set
            {
                // An index outside 0 to Count-1 makes the List setter throw before OnChanged runs,
                // so no event fires.
                WriteBarrier();
                _backing[index] = value;
                OnChanged();
            }
        }

        public bool Contains(T item)
        {
            return Read(self => self._backing.Contains(item)); 
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Read(self => self._backing).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return Read(self => self._backing.Count); }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The list is copied with ToList inside Read, so the caller enumerates a snapshot and
            // later mutations do not affect a foreach already in progress.
            return Read(self => self._backing.ToList()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Read(self => self._backing.ToList()).GetEnumerator();
        }

        /// <summary>
        /// Passes this list as the argument to each Changed handler.
        /// </summary>
        private void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        public event DataSourceChangedDelegate Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Static, so one Event object serves as the key for all SharedList instances of this
        /// generic type; handlers are added and removed per instance through AddHandler and
        /// RemoveHandler.
        /// </summary>
        static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

        #region IDataSource members

        /// <summary>
        /// Returns the item boxed as object, through the Read-based indexer.
        /// </summary>
        object IDataSource.this[int index] { get { return this[index]; }}

        /// <summary>
        /// Same value as Count, exposed for the data source interface.
        /// </summary>
        public int property_count { get { return Count; }}

        /// <summary>
        /// Out-of-range indexes return null instead of throwing; with Count 3, idx 3 or -1 gives
        /// null and idx 2 gives the last item.
        /// </summary>
        public object subscript_get(int idx)
        {
            if (idx < 0 || idx >= Count)
                return null;
            return this[idx];
        }

        #endregion
    }
}
namespace Zalsabex.Broker
{
    public static class ExtensionsBase
    {
        /// <summary>
        /// A null version maps to null; otherwise MachineValue, Branch and DisplayValue are copied
        /// into a new API version and nothing else is carried over.
        /// </summary>
        public static Zalsabex.Broker.Api.Version ToApi(this Eldelin.Msg.DistributedBroker.Version version)
        {
            if (version == null)
                return null;

            return new Zalsabex.Broker.Api.Version
            {
                MachineValue = version.MachineValue,
                Branch = version.Branch,
                DisplayValue = version.DisplayValue,
            };
        }

        /// <summary>
        /// Same three-field copy as ToApi, going from Eldelin.Version to the message version type,
        /// with null mapping to null.
        /// </summary>
        public static Eldelin.Msg.DistributedBroker.Version ToMSG(this Eldelin.Version version)
        {
            if (version == null)
                return null;

            return new Eldelin.Msg.DistributedBroker.Version
            {
                MachineValue = version.MachineValue,
                Branch = version.Branch,
                DisplayValue = version.DisplayValue,
            };
        }

        public static Zalsabex.Broker.Api.Version ToApi(this Eldelin.Version version)
        {
            if (version == null)
                return null;

            return new Zalsabex.Broker.Api.Version
            {
                MachineValue = version.MachineValue,
                Branch = version.Branch,
                DisplayValue = version.DisplayValue,
            };
        }
    }
}
namespace Zalsabex.Broker
{
    internal static class SourceIdsStats
    {
        internal static void Notify(int len)
        {
        }
    }

    // A ShortList is an immutable array-like structure that is efficient
    // for storing lists of length 8 or less without allocating
    // separate buffers. It is GC-friendly, so it's safe to use in a multithreaded
    // environment. It's not immutable in a way that would trigger a compiler
    // error for mutating methods though.
    public struct ShortList<T> : IList<T>
    {
        /// <summary>
        /// Inline slots used when the list has eight or fewer items; slots at or beyond _len keep
        /// default.
        /// </summary>
        private T  _item0;
        private T  _item1;
        private T  _item2;
        private T  _item3;
        private T  _item4;
        private T  _item5;
        private T  _item6;
        private T  _item7;

        /// <summary>
        /// Non-null only when more than eight items were given; a null _arr means the items live in
        /// the _item fields.
        /// </summary>
        private T[] _arr;
        /// <summary>
        /// Item count in both storage modes; Count, enumeration and IndexOf all stop here.
        /// </summary>
        private int _len;

        /// <summary>
        /// Five items go into _item0 to _item4 with _arr left null; ten items leave every slot at
        /// default and keep the array.
        /// </summary>
        public ShortList(T[] arr)
        {
            _item0 = _item1 = _item2 = _item3 = _item4 = _item5 = _item6 = _item7 = default;
            _len = arr.Length;
            _arr = null;

            SourceIdsStats.Notify(_len);

            if (_len > 8)
            {
                // The caller's array reference is stored as is, so later writes by the caller to
                // that array show through this list.
                _arr = arr;
            }
            else
            {
                // Fill in the members.
                for (var i = 0; i < _len; i++)
                {
                    // The switch maps the loop index to its field; the default case cannot be
                    // reached because _len is at most eight here.
                    switch (i)
                    {
                        case 0: { _item0 = arr[0]; break; }
                        case 1: { _item1 = arr[1]; break; }
                        case 2: { _item2 = arr[2]; break; }
                        case 3: { _item3 = arr[3]; break; }
                        case 4: { _item4 = arr[4]; break; }
                        case 5: { _item5 = arr[5]; break; }
                        case 6: { _item6 = arr[6]; break; }
                        case 7: { _item7 = arr[7]; break; }
                        default: throw new InvalidOperationException();
                    }
                }
            }
        }

        /// <summary>
        /// Turns the sequence into a new array first, so a list longer than eight owns an array
        /// nobody else holds.
        /// </summary>
        public ShortList(IEnumerable<T> arr)
            : this(arr.ToArray())
        {
        }

        /// <summary>
        /// Unlike the array constructor, a list longer than eight is copied with ToArray, so
        /// changes to the source list do not show through.
        /// </summary>
        public ShortList(IList<T> arr)
        {
            _item0 = _item1 = _item2 = _item3 = _item4 = _item5 = _item6 = _item7 = default;
            _len = arr.Count;
            _arr = null;

            SourceIdsStats.Notify(_len);

            if (_len > 8)
            {
                _arr = arr.ToArray();
            }
            else
            {
                // Fill in the members.
                for (var i = 0; i < _len; i++)
                {
                    switch (i)
                    {
                        case 0: { _item0 = arr[0]; break; }
                        case 1: { _item1 = arr[1]; break; }
                        case 2: { _item2 = arr[2]; break; }
                        case 3: { _item3 = arr[3]; break; }
                        case 4: { _item4 = arr[4]; break; }
                        case 5: { _item5 = arr[5]; break; }
                        case 6: { _item6 = arr[6]; break; }
                        case 7: { _item7 = arr[7]; break; }
                        default: throw new InvalidOperationException();
                    }
                }
            }
        }

        /// <summary>
        /// Every mutating IList member throws InvalidOperationException; the struct never changes
        /// after construction.
        /// </summary>
        public void Add(T item) { throw new InvalidOperationException(); }
        public void Clear() { throw new InvalidOperationException(); }
        public readonly bool Contains(T item) { return IndexOf(item) != -1; }
        /// <summary>
        /// Array mode copies the whole array; inline mode first gathers the items through the
        /// enumerator into a temporary List, then copies that.
        /// </summary>
        public readonly void CopyTo(T[] array, int index)
        { 
            if (_arr != null)
                _arr.CopyTo(array, index);
            else
            {
                var list = new List<T>();
                foreach (var item in this)
                    list.Add(item);
                list.CopyTo(array, index);
            }
        }
        public bool Remove(T item) { throw new InvalidOperationException(); }
        public readonly int Count
        {
            get { return _len; }
        }
        public readonly bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// In inline mode the chain stops at the first slot at or beyond _len; with _len 3 the
        /// callback gets _item0, _item1 and _item2.
        /// </summary>
        public readonly void ForEach(Action<T> cb_item)
        {
            if (_arr != null)
            {
                // We have an oversized list in the "array."
                foreach (var item in _arr)
                    cb_item(item);
            }
            else
            {
                // Fill in the members.
                if (_len <= 0) return; else cb_item(_item0);
                if (_len <= 1) return; else cb_item(_item1);
                if (_len <= 2) return; else cb_item(_item2);
                if (_len <= 3) return; else cb_item(_item3);
                if (_len <= 4) return; else cb_item(_item4);
                if (_len <= 5) return; else cb_item(_item5);
                if (_len <= 6) return; else cb_item(_item6);
                if (_len <= 7) return; else cb_item(_item7);
            }
        }

        /// <summary>
        /// Returning the struct Enumerator as an interface boxes it; the public GetEnumerator below
        /// lets foreach over a ShortList variable avoid that.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public readonly Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Checks the stored count only and runs no enumeration.
        /// </summary>
        public readonly bool Any()
        {
            return _len > 0;
        }

        public readonly bool Any(Func<T, bool> predicate)
        {
            foreach (var item in this)
                if (predicate(item))
                    return true;
            return false;
        }

        public readonly bool All(Func<T, bool> predicate)
        {
            foreach (var item in this)
                if (!predicate(item))
                    return false;
            return true;
        }

        public readonly T FirstOrDefault()
        {
            // Returns default for an empty list instead of throwing.
            return this.Count > 0 ? this[0] : default;
        }

        public readonly T FirstOrDefault(Func<T, bool> predicate)
        {
            foreach (var item in this)
                if (predicate(item))
                    return item;
            return default;
        }

        /// <summary>
        /// Array mode copies the array into a new List; inline mode fills a List sized to _len from
        /// the enumerator.
        /// </summary>
        public readonly List<T> ToList()
        {
            if (_arr != null)
                return new List<T>(_arr);

            var l = new List<T>(_len);
            foreach (var item in this)
                l.Add(item);

            return l;
        }

        public readonly T[] ToArray()
        {
            if (_arr != null)
            {
                var rv = new T[_len];
                // Copies into a new array, so the caller can change the result without affecting
                // the list.
                Array.Copy(_arr, rv, _len);
                return rv;
            }

            var ret = new T[_len];
            var i = 0;
            foreach (var item in this)
                ret[i++] = item;
            
            return ret;
        }

        /// <summary>
        /// An empty list skips the loop and returns -1; in array mode the first pass hands the
        /// whole search to Array.IndexOf, while inline mode compares slot by slot with the default
        /// equality comparer.
        /// </summary>
        public readonly int IndexOf(T item)
        {
            for (var i = 0; i < _len; i++)
            {
                if (_arr != null)
                    return Array.IndexOf(_arr, item);
                else
                {
                    switch (i)
                    {
                        case 0: { if (EqualityComparer<T>.Default.Equals(_item0, item)) return i; break; }
                        case 1: { if (EqualityComparer<T>.Default.Equals(_item1, item)) return i; break; }
                        case 2: { if (EqualityComparer<T>.Default.Equals(_item2, item)) return i; break; }
                        case 3: { if (EqualityComparer<T>.Default.Equals(_item3, item)) return i; break; }
                        case 4: { if (EqualityComparer<T>.Default.Equals(_item4, item)) return i; break; }
                        case 5: { if (EqualityComparer<T>.Default.Equals(_item5, item)) return i; break; }
                        case 6: { if (EqualityComparer<T>.Default.Equals(_item6, item)) return i; break; }
                        case 7: { if (EqualityComparer<T>.Default.Equals(_item7, item)) return i; break; }
                        default: throw new InvalidOperationException();
                    }
                }
            }
            return -1;
        }

        public void Insert(int index, T item) { throw new InvalidOperationException(); }
        public void RemoveAt(int index) { throw new InvalidOperationException(); }
        /// <summary>
        /// Array mode uses the array's own bounds check; inline mode picks the field by index and
        /// throws IndexOutOfRangeException for negative indexes or those of eight and above.
        /// </summary>
        public T this[int index]
        {
            readonly get
            {
                if (_arr != null)
                    return _arr[index];

                switch (index)
                {
                    case 0: return _item0;
                    case 1: return _item1;
                    case 2: return _item2;
                    case 3: return _item3;
                    case 4: return _item4;
                    case 5: return _item5;
                    case 6: return _item6;
                    case 7: return _item7;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Struct enumerator that reads array mode straight from the array and inline mode through
        /// the list indexer, from the first item up to _len.
        /// </summary>
        public struct Enumerator : IEnumerator<T>
        {
            /// <summary>
            /// Assigning the struct copies it, so the enumerator reads the values held when
            /// GetEnumerator was called.
            /// </summary>
            private ShortList<T> _list;
            private readonly T[] _arr;
            private readonly int _len;
            private int _index;
            private T _current;

            internal Enumerator(in ShortList<T> list)
            {
                _list = list;
                _arr = list._arr;
                _len = list._len;
                _index = 0;
                _current = default;
            }

            public readonly T Current => _current;

            readonly object IEnumerator.Current => _current;

            /// <summary>
            /// Returns false once _index reaches _len; otherwise it loads the item at _index into
            /// _current, then advances.
            /// </summary>
            public bool MoveNext()
            {
                if (_index >= _len)
                    return false;

                _current = _arr != null ? _arr[_index] : _list[_index];
                _index++;
                return true;
            }

            /// <summary>
            /// Sets the position back to the start so the next MoveNext yields the first item
            /// again.
            /// </summary>
            public void Reset()
            {
                _index = 0;
                _current = default;
            }

            public void Dispose()
            {
            }
        }
    }

    // A ShortList4 is an immutable array-like structure that is efficient
    // for storing lists of length 4 or less without allocating
    // separate buffers. It is GC-friendly, so it's safe to use in a multithreaded
    // environment. It's not immutable in a way that would trigger a compiler
    // error for mutating methods though.
    public struct ShortList4<T> : IList<T>
    {
        /// <summary>
        /// Inline slots for lists of four or fewer items; ShortList4 works like ShortList with four
        /// slots instead of eight.
        /// </summary>
        private T  _item0;
        private T  _item1;
        private T  _item2;
        private T  _item3;

        /// <summary>
        /// Non-null only when more than four items were given; a null _arr means the items are in
        /// _item0 to _item3.
        /// </summary>
        private T[] _arr;
        private int _len;

        /// <summary>
        /// Three items fill _item0 to _item2; six items keep the caller's array reference itself,
        /// not a copy.
        /// </summary>
        public ShortList4(T[] arr)
        {
            _item0 = _item1 = _item2 = _item3 = default;
            _len = arr.Length;
            _arr = null;

            SourceIdsStats.Notify(_len);

            if (_len > 4)
            {
                _arr = arr;
            }
            else
            {
                // Fill in the members.
                for (var i = 0; i < _len; i++)
                {
                    switch (i)
                    {
                        case 0: { _item0 = arr[0]; break; }
                        case 1: { _item1 = arr[1]; break; }
                        case 2: { _item2 = arr[2]; break; }
                        case 3: { _item3 = arr[3]; break; }
                        default: throw new InvalidOperationException();
                    }
                }
            }
        }

        public ShortList4(IEnumerable<T> arr)
            : this(arr.ToArray())
        {
        }

        /// <summary>
        /// A source list longer than four is copied with ToArray, so later changes to it do not
        /// show here.
        /// </summary>
        public ShortList4(IList<T> arr)
        {
            _item0 = _item1 = _item2 = _item3 = default;
            _len = arr.Count;
            _arr = null;

            SourceIdsStats.Notify(_len);

            if (_len > 4)
            {
                _arr = arr.ToArray();
            }
            else
            {
                // Fill in the members.
                for (var i = 0; i < _len; i++)
                {
                    switch (i)
                    {
                        case 0: { _item0 = arr[0]; break; }
                        case 1: { _item1 = arr[1]; break; }
                        case 2: { _item2 = arr[2]; break; }
                        case 3: { _item3 = arr[3]; break; }
                        default: throw new InvalidOperationException();
                    }
                }
            }
        }

        /// <summary>
        /// Every mutating IList member throws InvalidOperationException, as in ShortList.
        /// </summary>
        public void Add(T item) { throw new InvalidOperationException(); }
        public void Clear() { throw new InvalidOperationException(); }
        public readonly bool Contains(T item) { return IndexOf(item) != -1; }
        public readonly void CopyTo(T[] array, int index)
        { 
            if (_arr != null)
                _arr.CopyTo(array, index);
            else
            {
                var list = new List<T>();
                foreach (var item in this)
                    list.Add(item);
                list.CopyTo(array, index);
            }
        }
        public bool Remove(T item) { throw new InvalidOperationException(); }
        public readonly int Count
        {
            get { return _len; }
        }
        public readonly bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// With _len 2 in inline mode the callback gets _item0 and _item1 and then returns.
        /// </summary>
        public readonly void ForEach(Action<T> cb_item)
        {
            if (_arr != null)
            {
                // We have an oversized list in the "array."
                foreach (var item in _arr)
                    cb_item(item);
            }
            else
            {
                // Fill in the members.
                if (_len <= 0) return; else cb_item(_item0);
                if (_len <= 1) return; else cb_item(_item1);
                if (_len <= 2) return; else cb_item(_item2);
                if (_len <= 3) return; else cb_item(_item3);
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public readonly Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        public readonly bool Any()
        {
            return _len > 0;
        }

        public readonly bool Any(Func<T, bool> predicate)
        {
            foreach (var item in this)
                if (predicate(item))
                    return true;
            return false;
        }

        public readonly bool All(Func<T, bool> predicate)
        {
            foreach (var item in this)
                if (!predicate(item))
                    return false;
            return true;
        }

        public readonly T FirstOrDefault()
        {
            return this.Count > 0 ? this[0] : default;
        }

        public readonly T FirstOrDefault(Func<T, bool> predicate)
        {
            foreach (var item in this)
                if (predicate(item))
                    return item;
            return default;
        }

        public readonly List<T> ToList()
        {
            if (_arr != null)
                return new List<T>(_arr);

            var l = new List<T>(_len);
            foreach (var item in this)
                l.Add(item);

            return l;
        }

        public readonly T[] ToArray()
        {
            if (_arr != null)
            {
                var rv = new T[_len];
                Array.Copy(_arr, rv, _len);
                return rv;
            }

            var ret = new T[_len];
            var i = 0;
            foreach (var item in this)
                ret[i++] = item;
            
            return ret;
        }

        /// <summary>
        /// Array mode returns Array.IndexOf on the first pass; inline mode compares up to _len
        /// slots, so the default case cannot be reached.
        /// </summary>
        public readonly int IndexOf(T item)
        {
            for (var i = 0; i < _len; i++)
            {
                if (_arr != null)
                    return Array.IndexOf(_arr, item);
                else
                {
                    switch (i)
                    {
                        case 0: { if (EqualityComparer<T>.Default.Equals(_item0, item)) return i; break; }
                        case 1: { if (EqualityComparer<T>.Default.Equals(_item1, item)) return i; break; }
                        case 2: { if (EqualityComparer<T>.Default.Equals(_item2, item)) return i; break; }
                        case 3: { if (EqualityComparer<T>.Default.Equals(_item3, item)) return i; break; }
                        default: throw new InvalidOperationException();
                    }
                }
            }
            return -1;
        }

        public void Insert(int index, T item) { throw new InvalidOperationException(); }
        public void RemoveAt(int index) { throw new InvalidOperationException(); }
        /// <summary>
        /// In inline mode indexes from 0 to 3 return their field, and any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public T this[int index]
        {
            readonly get
            {
                if (_arr != null)
                    return _arr[index];

                switch (index)
                {
                    case 0: return _item0;
                    case 1: return _item1;
                    case 2: return _item2;
                    case 3: return _item3;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Same design as ShortList.Enumerator: it holds a copy of the struct and reads items by
        /// index up to _len.
        /// </summary>
        public struct Enumerator : IEnumerator<T>
        {
            private ShortList4<T> _list;
            private readonly T[] _arr;
            private readonly int _len;
            private int _index;
            private T _current;

            internal Enumerator(in ShortList4<T> list)
            {
                _list = list;
                _arr = list._arr;
                _len = list._len;
                _index = 0;
                _current = default;
            }

            public readonly T Current => _current;

            readonly object IEnumerator.Current => _current;

            /// <summary>
            /// Reads from the array in array mode and through the list indexer otherwise, advancing
            /// one item per call.
            /// </summary>
            public bool MoveNext()
            {
                if (_index >= _len)
                    return false;

                _current = _arr != null ? _arr[_index] : _list[_index];
                _index++;
                return true;
            }

            public void Reset()
            {
                _index = 0;
                _current = default;
            }

            public void Dispose()
            {
            }
        }
    }

    // This is the text search algorithm.  It does a very simple word-matching and
    // scoring algorithm.  The preconditions before calling
    // TextQuery.Score:
    // - We are trying to match a text query ("query")
    //              against the search keys of a node ("searchkeys").
    // - The query has been split into words, as human would intuitivly do it.
    // - Each node has a list of "searchkeys" that are lower-cased.
    // - Any further optimizations (fast lookup of words, etc) are going to be
    //   done by pre-processing the searchkeys. This algorithm just performs
    //   reasonably.
    public class TextQuery
    {
        /// <summary>
        /// Raw query string, kept as given.
        /// </summary>
        public readonly string   Query;
        /// <summary>
        /// Normalized form from KeyNameHelper.DefaultSortKey, trimmed; the single-key ScoreInternal
        /// returns 1000 when a key equals it exactly.
        /// </summary>
        public readonly string   KeyQuery;

        /// <summary>
        /// Lowercased, non-empty words of KeyQuery, in query order.
        /// </summary>
        public readonly string[] Words;
        /// <summary>
        /// Parallel to Words: entry i is true when every character of word i is a digit, as
        /// char.IsDigit sees it.
        /// </summary>
        public readonly bool[]   IsNumber;

        private static readonly char[] _word_separators = new char[] { ' ' };

        /// <summary>
        /// Public and writable after construction; when true, a match that starts inside a word is
        /// ignored.
        /// </summary>
        public bool RequirePrefixMatch;
    
        public TextQuery(string query, bool prefix = false)
        {
            Query    = query;
            KeyQuery = KeyNameHelper.DefaultSortKey(query).Trim();

            // Splitting on spaces only; entries that are empty or all whitespace, such as a lone
            // tab, are dropped after trimming and lowercasing.
            Words = KeyQuery.Split(_word_separators, StringSplitOptions.RemoveEmptyEntries)
                            .Select(x => x.Trim().ToLowerInvariant())
                            .Where(x => !string.IsNullOrWhiteSpace(x))
                            .ToArray();

            IsNumber = Words.Select(x => x.All(y => char.IsDigit(y))).ToArray();
            RequirePrefixMatch = prefix;
        }

        /// <summary>
        /// True when the query has no words, for example a query of only spaces.
        /// </summary>
        public bool IsEmpty
        {
            get { return Words.Length == 0; }
        }

        // Score matches every word of the query against the search keys.  It
        // performs exact matches (where a whitespace appears before and after the
        // search token) and substring matches, then applies the popularity correction.
        public double Score(IEnumerable<string> searchkeys, IEnumerable<string> secondary_searchkeys = null, double? popularity = null)
        {
            // Correct for popularity, a percentage derived from the node child count
            // and the overal childcount of the category.
            var ret = ScoreInternal(searchkeys, secondary_searchkeys);
            // With popularity 0.5 the factor is 0.7 + 0.15 = 0.85, so a raw score of 11 becomes
            // 9.35; popularity 0 keeps 70% and 1 keeps all of it.
            if (popularity != null)
                ret *= 0.7 + popularity.Value * 0.3;
            return ret;
        }

        // ScoreInternal matches every word of the query against the search keys.  It
        // performs exact matches (where a whitespace appears before and after the
        // search token) and substring matches.
        public double ScoreInternal(IEnumerable<string> searchkeys, IEnumerable<string> secondary_searchkeys = null)
        {
            // Starts at 1.0, so a query with no words scores 1.0 and any nonzero result is at
            // least 1.0 plus the points below.
            var score = 1.0;

            var word_index = 0;
            foreach(var word in Words)
            {
                var found_this_word = false;
                var is_number = IsNumber[word_index++];

                // Each primary key containing the word adds points, so a word found whole in three
                // keys adds 30.
                foreach(var skey in searchkeys)
                {
                    if(skey == null) continue;

                    // Only the first ordinal occurrence in each key is checked; a later whole-word
                    // occurrence in the same key is not looked for.
                    var idx = skey.IndexOf(word, StringComparison.Ordinal);
                    if(idx == -1) continue;

                    var match_begins_after_whitespace =
                        idx == 0 || char.IsWhiteSpace(skey[idx-1]);

                    var match_ends_before_whitespace =
                        idx+word.Length == skey.Length || char.IsWhiteSpace(skey[idx+word.Length]);

                    // With RequirePrefixMatch set, a match starting mid-word in this key gives no
                    // points and does not mark the word found.
                    if (!match_begins_after_whitespace && RequirePrefixMatch)
                        continue;

                    // Query "london" against key "london feeling": the match starts at index 0 and
                    // is followed by a space, so it adds 10, giving 11 in total.
                    if (match_begins_after_whitespace && match_ends_before_whitespace)
                    {
                        score += 10.0;
                        found_this_word = true;
                    }
                    // don't award points for words that are contained in longer numbers
                    // prevents matching "29" against "2987 well well"
                    else if (!is_number)
                    {
                        score += 1.0;
                        found_this_word = true;
                    }
                }

                // Secondary keys are searched only for words missing from all primary keys.
                if (found_this_word) continue;

                // A plain substring hit here keeps the word from zeroing the score but adds no
                // points, with no whitespace, prefix or number checks.
                if (secondary_searchkeys != null)
                {
                    foreach (var skey in secondary_searchkeys)
                    {
                        if (skey == null) continue;

                        var idx = skey.Contains(word, StringComparison.Ordinal);
                        if (idx)
                            found_this_word = true;
                    }
                }
                // Any word found in neither key set makes the whole query score 0, so every word
                // is required.
                if(!found_this_word)
                    return 0.0;
            }

            return score;
        }

        // popularity is a fraction between 0 and 1 that will perturb the score according to the following rules.

        // A search term defined London will not rank according to popularity and will look like this:
        // London (125 albums)
        // London (123 albums)
        // London (122 albums)
        // London Soundsystem · Raggastyle (24 albums)
        // London Feeling (17 albums)
        // what we want it to do is to be influenced by popularity since there are many categories where the name doesn't carry much weight like
        // genres, and other categories like artists, albums, playlists that carries customized names.

        public double Score(string searchkey, bool require_all_words = true, double? popularity = null)
        {
            // Correct for popularity, a percentage derived from the node child count
            // and the overal childcount of the category.
            var ret = ScoreInternal(searchkey, require_all_words);
            // Same popularity factor as the multi-key Score: 0.7 plus 0.3 times popularity.
            if (popularity != null)
               ret *= 0.7 + popularity.Value * 0.3;
            return ret;
        }

        public double ScoreInternal(string searchkey, bool require_all_words = true)
        {
            // Starts at 0, unlike the multi-key overload, and a key equal to KeyQuery returns 1000
            // at once, before any word is examined.
            var score = 0.0;

            // The whole key matches the query exactly.
            if (searchkey == KeyQuery)
                return 1000.0;

            var word_index = 0;
            foreach(var word in Words)
            {
                var is_number = IsNumber[word_index++];
      
                // When not all words are required, words shorter than three characters are skipped
                // entirely; with "a london" only "london" is scored.
                if(!require_all_words && word.Length < 3) continue;

                var idx = searchkey.IndexOf(word, StringComparison.Ordinal);
                // A missing word zeroes the score when all words are required; otherwise it just
                // adds nothing.
                if (idx == -1)
                {
                    if (require_all_words)
                        return 0.0;
                    continue;
                }
                
                var match_begins_after_whitespace =
                    idx == 0 || char.IsWhiteSpace(searchkey[idx-1]);

                var match_ends_before_whitespace =
                    idx+word.Length == searchkey.Length || char.IsWhiteSpace(searchkey[idx+word.Length]);

                // A word found only mid-word under RequirePrefixMatch adds nothing here, yet does
                // not zero the score even when require_all_words is true.
                if (!match_begins_after_whitespace && RequirePrefixMatch)
                    continue;

                // Query "29" against "2987 well well": the match starts at 0 but is followed by
                // '8', and the word is numeric, so it adds nothing.
                if(match_begins_after_whitespace && match_ends_before_whitespace)
                    score += 10.0;

                // don't award points for words that are contained in longer numbers
                else if (!is_number)
                    score += 1.0;
            }

            // A sum of 10 per whole-word match and 1 per partial non-numeric match, or 1000 for an
            // exact key.
            return score;
        }
    }

    // returned by the various ranked searches. Instances of this are immutable.
    // you shouldn't store these anywhere or pass these across broker boundaries.
    public struct TextSearchResult<T, CONTEXT> : ITextSearchResult
        where T : class, ITextSearchNode<CONTEXT>
    {
        /// <summary>
        /// Node that was scored; together with Score and the context it is fixed by the internal
        /// constructor.
        /// </summary>
        public readonly T      Node;
        public readonly double Score;

        /// <summary>
        /// Context the node was scored in, exposed through the Context property.
        /// </summary>
        readonly CONTEXT _cx;

        /// <summary>
        /// Internal, so only code in this assembly can create results; readonly fields keep them
        /// unchanged afterwards.
        /// </summary>
        internal TextSearchResult(T node, CONTEXT cx, double score)
        {
            Node    = node;
            _cx     = cx;
            Score   = score;
        }

        public CONTEXT Context { get { return _cx; } }

        /// <summary>
        /// Explicit interface members expose the node as object and the score unchanged for callers
        /// that only see ITextSearchResult.
        /// </summary>
        object ITextSearchResult.Node { get { return Node; } }

        double ITextSearchResult.Score { get { return Score; } }
    }
}
