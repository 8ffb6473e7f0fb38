/*
 * Read-only list proxies mirror remote lists of labels and browser genres held in a remoting
 * context. Each proxy keeps the context and object id it was built with, and Populate decodes a
 * count followed by that many objects from a byte buffer into a fresh list that replaces the held
 * one. After the first fill, each replacement is preceded by WriteBarrier(false) and followed by
 * the data-source Changed event. Reads go through the base class's Read accessor, and every
 * mutating list member throws NotSupportedException. The two classes differ only in element type.
 */
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LabelLite___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LabelLite___Proxy, RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.LabelLite>, System.Collections.Generic.IList<global::Zalsabex.Broker.Api.LabelLite>, System.Collections.Generic.ICollection<global::Zalsabex.Broker.Api.LabelLite>, System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.LabelLite>, System.Collections.IEnumerable, IDataSource 
    {
        private readonly IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Starts empty, so reads before the first Populate see zero elements. It is only ever
        /// replaced as a whole, never modified in place, so a list taken from it stays unchanged.
        /// </summary>
        private List<global::Zalsabex.Broker.Api.LabelLite> _backing = new List<global::Zalsabex.Broker.Api.LabelLite>();

        /// <summary>
        /// No data is read here; the list stays empty until Populate runs.
        /// </summary>
        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LabelLite___Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LabelLite___Proxy Copy()
        {
            var c = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LabelLite___Proxy)MemberwiseClone();
            _backing = new List<global::Zalsabex.Broker.Api.LabelLite>(_backing);
            return c;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        /// <summary>
        /// Reads a count with RemotingUtils.ReadInteger, then that many objects through
        /// _cx.GetObject, each call advancing pos past what it consumed. For a count of 2 the
        /// buffer holds the count and then two encoded objects, and pos ends after the second one.
        /// A count of 0 yields an empty list, and a negative count makes the List constructor throw
        /// before anything is replaced. The props argument is not used here.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            var l = RemotingUtils.ReadInteger(r, ref pos);
            // Builds into a new list, so the held list keeps its old contents until the single
            // assignment below swaps the new one in.
            var backing = new List<global::Zalsabex.Broker.Api.LabelLite>(l);
            for (int i = 0; i < l; i++)
            {
                var item = (global::Zalsabex.Broker.Api.LabelLite) _cx.GetObject(r, ref pos);
                backing.Add(item);
            }

            // On the initial fill no barrier is called and no event is raised, so handlers are not
            // told about the first contents.
            if (initial)
                _backing = backing;
            else
            {
                // WriteBarrier(false) is called before the swap and the event only after it, so
                // handlers that read the list see the new contents.
                WriteBarrier(false);
                _backing = backing;
                FireEvent(ChangedEvent, h => h((System.IDataSource) this));
            }
        }

        /// <summary>
        /// No events are defined for this proxy, so any event id ends in MissingEventException
        /// carrying that id.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(Int32 eid, byte[] r, ref int pos)
        {
            throw new MissingEventException("unknown event id: " + eid);
        }

#pragma warning disable 67
        /// <summary>
        /// Handlers are passed to the base class under the static ChangedEvent key, and Populate
        /// invokes them on every non-initial update.
        /// </summary>
        event global::System.DataSourceChangedDelegate System.IDataSource.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
#pragma warning restore 67


        //
        // IIsLoading methods
        //

        public Boolean IsLoading
        {
            // Always false: the contents are either the empty starting list or a fully decoded
            // one.
            get { return false; }
        }

        //
        // Ilist methods
        //

        public void Insert(Int32 index, global::Zalsabex.Broker.Api.LabelLite item)
        {
            // Every mutating member throws NotSupportedException, in line with IsReadOnly
            // returning true; contents change only through Populate.
            throw new NotSupportedException();
        }

        public void RemoveAt(Int32 index)
        {
            throw new NotSupportedException();
        }

        public void Add(global::Zalsabex.Broker.Api.LabelLite item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Remove(global::Zalsabex.Broker.Api.LabelLite item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(global::Zalsabex.Broker.Api.LabelLite[] array, Int32 arrayIndex)
        {
            // The list is taken inside Read and copied after Read returns, which works because a
            // taken list is never modified afterwards.
            Read(self => self._backing).CopyTo(array, arrayIndex);
        }

        public Int32 Count
        {
            get { return Read(self => self._backing.Count); }
        }

        public Boolean IsReadOnly
        {
            get { return true; }
        }

        public Int32 IndexOf(global::Zalsabex.Broker.Api.LabelLite item)
        {
            return Read(self => self._backing.IndexOf(item));
        }

        public global::Zalsabex.Broker.Api.LabelLite this[Int32 index]
        {
            // Out-of-range indexes throw ArgumentOutOfRangeException from List; subscript_get
            // below returns null instead.
            get { return Read(self => self._backing[index]); }
            set { throw new NotSupportedException(); }
        }

        public bool Contains(global::Zalsabex.Broker.Api.LabelLite item)
        {
            return Read(self => self._backing.Contains(item));
        }

        public IEnumerator<global::Zalsabex.Broker.Api.LabelLite> GetEnumerator()
        {
            // Enumerates the list held at the time of the call. A later Populate swaps in a new
            // list rather than changing this one, so the enumeration keeps running over the old
            // contents.
            return (IEnumerator<global::Zalsabex.Broker.Api.LabelLite>) Read(self => self._backing).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable) Read(self => self._backing)).GetEnumerator();
        }

        object System.IDataSource.this[Int32 index]
        {
            // Non-generic indexer for IDataSource, with the same range behaviour as the typed
            // indexer.
            get { return Read(self => self._backing)[index]; }
        }


        //
        // IDataSource methods
        //

        public Int32 property_count
        {
            // Reports the element count.
            get { return Count; }
        }

        /// <summary>
        /// Bounds-checked access: with 3 elements, idx 3 or -1 returns null and idx 2 returns the
        /// last element.
        /// </summary>
        public object subscript_get(int idx)
        {
            return Read(self => 
            {
                if (idx < 0 || idx >= self._backing.Count)
                    return null;
                return self._backing[idx];
            });
        }

        /// <summary>
        /// Static, so every instance of this class passes the same key object to AddHandler,
        /// RemoveHandler and FireEvent.
        /// </summary>
        private static Event<global::System.DataSourceChangedDelegate> ChangedEvent = new Event<global::System.DataSourceChangedDelegate>();

    }

    /// <summary>
    /// Same structure and behaviour as the LabelLite proxy above, with BrowserGenre elements.
    /// </summary>
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BrowserGenre___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BrowserGenre___Proxy, RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.BrowserGenre>, System.Collections.Generic.IList<global::Zalsabex.Broker.Api.BrowserGenre>, System.Collections.Generic.ICollection<global::Zalsabex.Broker.Api.BrowserGenre>, System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.BrowserGenre>, System.Collections.IEnumerable, IDataSource 
    {
        private readonly IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Like the list above, only ever replaced as a whole, never modified in place.
        /// </summary>
        private List<global::Zalsabex.Broker.Api.BrowserGenre> _backing = new List<global::Zalsabex.Broker.Api.BrowserGenre>();

        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BrowserGenre___Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BrowserGenre___Proxy Copy()
        {
            var c = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BrowserGenre___Proxy)MemberwiseClone();
            _backing = new List<global::Zalsabex.Broker.Api.BrowserGenre>(_backing);
            return c;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        /// <summary>
        /// Decodes a count and then that many BrowserGenre objects into a new list. On the initial
        /// fill it swaps the list in directly; otherwise it calls WriteBarrier(false), swaps the
        /// list in and raises Changed.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            var l = RemotingUtils.ReadInteger(r, ref pos);
            var backing = new List<global::Zalsabex.Broker.Api.BrowserGenre>(l);
            for (int i = 0; i < l; i++)
            {
                var item = (global::Zalsabex.Broker.Api.BrowserGenre) _cx.GetObject(r, ref pos);
                backing.Add(item);
            }

            if (initial)
                _backing = backing;
            else
            {
                WriteBarrier(false);
                _backing = backing;
                FireEvent(ChangedEvent, h => h((System.IDataSource) this));
            }
        }

        void IReferenceTypeProxy.NotifyEvent(Int32 eid, byte[] r, ref int pos)
        {
            throw new MissingEventException("unknown event id: " + eid);
        }

#pragma warning disable 67
        event global::System.DataSourceChangedDelegate System.IDataSource.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
#pragma warning restore 67


        //
        // IIsLoading methods
        //

        public Boolean IsLoading
        {
            get { return false; }
        }

        //
        // Ilist methods
        //

        public void Insert(Int32 index, global::Zalsabex.Broker.Api.BrowserGenre item)
        {
            // Mutating members throw NotSupportedException, in line with IsReadOnly returning
            // true.
            throw new NotSupportedException();
        }

        public void RemoveAt(Int32 index)
        {
            throw new NotSupportedException();
        }

        public void Add(global::Zalsabex.Broker.Api.BrowserGenre item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Remove(global::Zalsabex.Broker.Api.BrowserGenre item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(global::Zalsabex.Broker.Api.BrowserGenre[] array, Int32 arrayIndex)
        {
            Read(self => self._backing).CopyTo(array, arrayIndex);
        }

        public Int32 Count
        {
            get { return Read(self => self._backing.Count); }
        }

        public Boolean IsReadOnly
        {
            get { return true; }
        }

        public Int32 IndexOf(global::Zalsabex.Broker.Api.BrowserGenre item)
        {
            return Read(self => self._backing.IndexOf(item));
        }

        public global::Zalsabex.Broker.Api.BrowserGenre this[Int32 index]
        {
            get { return Read(self => self._backing[index]); }
            set { throw new NotSupportedException(); }
        }

        public bool Contains(global::Zalsabex.Broker.Api.BrowserGenre item)
        {
            return Read(self => self._backing.Contains(item));
        }

        public IEnumerator<global::Zalsabex.Broker.Api.BrowserGenre> GetEnumerator()
        {
            // Enumerates the list held at the time of the call; a later Populate does not disturb
            // it.
            return (IEnumerator<global::Zalsabex.Broker.Api.BrowserGenre>) Read(self => self._backing).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable) Read(self => self._backing)).GetEnumerator();
        }

        object System.IDataSource.this[Int32 index]
        {
            get { return Read(self => self._backing)[index]; }
        }


        //
        // IDataSource methods
        //

        public Int32 property_count
        {
            get { return Count; }
        }

        /// <summary>
        /// Returns null for indexes outside 0 to Count - 1 instead of throwing.
        /// </summary>
        public object subscript_get(int idx)
        {
            return Read(self => 
            {
                if (idx < 0 || idx >= self._backing.Count)
                    return null;
                return self._backing[idx];
            });
        }

        private static Event<global::System.DataSourceChangedDelegate> ChangedEvent = new Event<global::System.DataSourceChangedDelegate>();

    }

}
