/*
 * Mirrors a remote list of Message objects as a read-only local collection, tied to the object id
 * it was created with. Populate fills it from serialized bytes and fires Changed on every load
 * except the initial one. The element type is the only difference between this class and the
 * MessageTemplate proxy. Queries wrap access to the current list in the base class's Read, and
 * adding, inserting, removing or setting elements throws NotSupportedException.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, DataList<Zalsabex.Broker.Api.Message>, System.Collections.Generic.IList<Zalsabex.Broker.Api.Message>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.Message>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.Message>, System.Collections.IEnumerable, System.IDataSource
    {
        /// <summary>
        /// Decodes elements for Populate and is returned as this proxy's Context.
        /// </summary>
        private readonly IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// An empty list until the first Populate. Later loads swap in a fresh instance and leave
        /// the previous one as it was.
        /// </summary>
        private System.Collections.Generic.List<Zalsabex.Broker.Api.Message> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.Message>();

        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Proxy Copy()
        {
            var n = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Message___Proxy)MemberwiseClone();
            _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.Message>(_backing);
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
        /// Consumes one integer count and then count encoded objects from r, and pos ends past the
        /// last one. A count of 0 yields an empty list. The props parameter goes unused.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            var count = RemotingUtils.ReadInteger(r, ref pos);
            var list = new System.Collections.Generic.List<Zalsabex.Broker.Api.Message>(count);
            for (var index = 0; index < count; index++)
            {
                var item = (Zalsabex.Broker.Api.Message)_cx.GetObject(r, ref pos);
                list.Add(item);
            }
            // Only non-initial loads call WriteBarrier(false), replace the list and notify Changed
            // handlers, in that order.
            if (initial) _backing = list; else { WriteBarrier(false); _backing = list; FireEvent(ChangedEvent, h => h(this)); }
        }

        /// <summary>
        /// This type defines no remote events, so any id throws MissingEventException.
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
        /// A single static Event value, shared across instances, is passed to the handler and
        /// firing calls of the base class.
        /// </summary>
        private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

        /// <summary>
        /// Nothing loads gradually; each Populate supplies the whole list.
        /// </summary>
        public bool IsLoading
        {
            get { return false; }
        }

        /// <summary>
        /// Every mutating member throws because the list is read-only; contents are replaced only
        /// by Populate.
        /// </summary>
        public void Insert(int index, Zalsabex.Broker.Api.Message item)
        {
            throw new System.NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new System.NotSupportedException();
        }

        public void Add(Zalsabex.Broker.Api.Message item)
        {
            throw new System.NotSupportedException();
        }

        public void Clear()
        {
            throw new System.NotSupportedException();
        }

        public bool Remove(Zalsabex.Broker.Api.Message item)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Read only yields the list; copying into the array happens afterwards on that instance.
        /// </summary>
        public void CopyTo(Zalsabex.Broker.Api.Message[] array, int arrayIndex)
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

        public int IndexOf(Zalsabex.Broker.Api.Message item)
        {
            return Read(self => self._backing.IndexOf(item));
        }

        public Message this[int index]
        {
            get { return Read(self => self._backing[index]); }
            set { throw new System.NotSupportedException(); }
        }

        public bool Contains(Zalsabex.Broker.Api.Message item)
        {
            return Read(self => self._backing.Contains(item));
        }

        /// <summary>
        /// Enumerates whichever list is current at the call. A concurrent Populate swaps the
        /// reference rather than editing this list, so enumeration continues over the old items.
        /// </summary>
        public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.Message> GetEnumerator()
        {
            return Read(self => self._backing).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Read(self => self._backing).GetEnumerator();
        }

        /// <summary>
        /// Indexes after Read returns the list, so a bad index throws ArgumentOutOfRangeException
        /// rather than returning null.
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
        /// Checks bounds inside Read: for a list of three, idx 3 returns null and idx 1 returns the
        /// second item.
        /// </summary>
        public object subscript_get(int idx)
        {
            return Read(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]);
        }
    }
}
