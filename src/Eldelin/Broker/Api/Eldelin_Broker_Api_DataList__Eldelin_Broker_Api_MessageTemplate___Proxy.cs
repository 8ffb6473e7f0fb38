/*
 * Keeps a read-only local copy of a remote list of MessageTemplate objects, identified by a
 * remoting context and an object id. Populate decodes the whole list from a byte buffer. On the
 * first load it stores the list quietly; on later loads it swaps in a new list and raises the
 * Changed event. Every read goes through the base class's Read, and every mutating IList member
 * throws NotSupportedException.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, DataList<Zalsabex.Broker.Api.MessageTemplate>, System.Collections.Generic.IList<Zalsabex.Broker.Api.MessageTemplate>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.MessageTemplate>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.MessageTemplate>, System.Collections.IEnumerable, System.IDataSource
    {
        /// <summary>
        /// Context that reports this proxy's identity and decodes each element in Populate.
        /// </summary>
        private readonly IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Starts empty, so reads before the first Populate return empty results. Populate replaces
        /// this reference with a new list and never edits the old one.
        /// </summary>
        private System.Collections.Generic.List<Zalsabex.Broker.Api.MessageTemplate> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.MessageTemplate>();

        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Proxy Copy()
        {
            var n = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MessageTemplate___Proxy)MemberwiseClone();
            _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.MessageTemplate>(_backing);
            return n;
        }

        IRemotingContext IReferenceTypeProxy.Context
        {
            get { return _cx; }
        }

        long IReferenceTypeProxy.ObjectId
        {
            get { return _oid; }
        }

        /// <summary>
        /// Reads an integer count from r at pos, then decodes that many elements with
        /// _cx.GetObject, and each call moves pos forward. With a count of 3, pos ends just after
        /// the third element. The props argument is not read here.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            var count = RemotingUtils.ReadInteger(r, ref pos);
            var list = new System.Collections.Generic.List<Zalsabex.Broker.Api.MessageTemplate>(count);
            for (var index = 0; index < count; index++)
            {
                var item = (Zalsabex.Broker.Api.MessageTemplate)_cx.GetObject(r, ref pos);
                list.Add(item);
            }
            // The first load assigns the list and raises no event. Later loads call
            // WriteBarrier(false) before the swap and then pass this proxy to each Changed
            // handler.
            if (initial) _backing = list; else { WriteBarrier(false); _backing = list; FireEvent(ChangedEvent, h => h(this)); }
        }

        /// <summary>
        /// No remote events exist for this type, so every event id ends in MissingEventException.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            throw new MissingEventException("unknown event id: " + eid);
        }

        event System.DataSourceChangedDelegate System.IDataSource.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        /// <summary>
        /// One static Event object serves every instance of this class, and it is the value handed
        /// to AddHandler, RemoveHandler and FireEvent.
        /// </summary>
        private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

        /// <summary>
        /// Always false, because Populate delivers the whole list in one step.
        /// </summary>
        public bool IsLoading
        {
            get { return false; }
        }

        /// <summary>
        /// Insert and the other mutators below all throw, in line with IsReadOnly. The contents
        /// change only through Populate.
        /// </summary>
        public void Insert(int index, Zalsabex.Broker.Api.MessageTemplate item)
        {
            throw new System.NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new System.NotSupportedException();
        }

        public void Add(Zalsabex.Broker.Api.MessageTemplate item)
        {
            throw new System.NotSupportedException();
        }

        public void Clear()
        {
            throw new System.NotSupportedException();
        }

        public bool Remove(Zalsabex.Broker.Api.MessageTemplate item)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Only fetching the list happens inside Read; the copy then runs on that list instance.
        /// </summary>
        public void CopyTo(Zalsabex.Broker.Api.MessageTemplate[] array, int arrayIndex)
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

        public int IndexOf(Zalsabex.Broker.Api.MessageTemplate item)
        {
            return Read(self => self._backing.IndexOf(item));
        }

        public MessageTemplate this[int index]
        {
            get { return Read(self => self._backing[index]); }
            set { throw new System.NotSupportedException(); }
        }

        public bool Contains(Zalsabex.Broker.Api.MessageTemplate item)
        {
            return Read(self => self._backing.Contains(item));
        }

        /// <summary>
        /// The enumerator walks the list present at the time of the call. A later Populate installs
        /// a new list, so this enumeration keeps seeing the old items.
        /// </summary>
        public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.MessageTemplate> GetEnumerator()
        {
            return Read(self => self._backing).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Read(self => self._backing).GetEnumerator();
        }

        /// <summary>
        /// Unlike subscript_get, an index out of range here throws ArgumentOutOfRangeException from
        /// List.
        /// </summary>
        object System.IDataSource.this[int index]
        {
            get { return Read(self => self._backing)[index]; }
        }

        public int property_count
        {
            get { return Count; }
        }

        /// <summary>
        /// Returns null instead of throwing for a bad index: with two items, idx 2 or -1 gives
        /// null.
        /// </summary>
        public object subscript_get(int idx)
        {
            return Read(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]);
        }
    }
}
