/*
 * Mirrors a remote list of WorkCounts objects as a read-only client list, tied to a remoting
 * context and an object id. Populate reads a count and that many objects from a byte buffer and
 * replaces the held list, raising Changed on every load after the first. Every read goes through
 * the base class's Read, and all mutating members throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using T = Zalsabex.Broker.Api.WorkCounts;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkCounts___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkCounts___Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkCounts>, IList<Zalsabex.Broker.Api.WorkCounts>, ICollection<Zalsabex.Broker.Api.WorkCounts>, IEnumerable<Zalsabex.Broker.Api.WorkCounts>, IEnumerable, IDataSource {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
        private List<Zalsabex.Broker.Api.WorkCounts> _backing = new List<Zalsabex.Broker.Api.WorkCounts>();
        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkCounts___Proxy(IRemotingContext cx, long oid) {_cx = cx; _oid = oid;}
        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkCounts___Proxy Copy() {
            var s = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkCounts___Proxy)MemberwiseClone();
            _backing = new List<Zalsabex.Broker.Api.WorkCounts>(_backing);
            return s;
        }
        IRemotingContext IReferenceTypeProxy.Context {get {return _cx;}}
        long IReferenceTypeProxy.ObjectId {get {return _oid;}}
        /// <summary>
        /// Decodes an integer count, then calls GetObject once per element, each call advancing
        /// pos; a count of 0 yields an empty list and leaves pos just after the count. A new list
        /// is always assigned rather than the old one being modified, so earlier results of Read
        /// keep their contents.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
            int count = RemotingUtils.ReadInteger(r, ref pos);
            var list = new List<Zalsabex.Broker.Api.WorkCounts>(count);
            for(int i = 0; i < count; i++) {
                Zalsabex.Broker.Api.WorkCounts e = (Zalsabex.Broker.Api.WorkCounts)_cx.GetObject(r, ref pos);
                list.Add(e);
            }
            // On the initial load the list is set with no barrier and no notification. On later
            // loads WriteBarrier(false) runs before the swap, and Changed fires afterwards with
            // this proxy.
            if(initial) _backing = list; else {
                WriteBarrier(false);
                _backing = list;
                FireEvent(ChangedEvent, h => h(this));
            }
        }
        /// <summary>
        /// This type has no remote events, so any event id leads to MissingEventException carrying
        /// that id.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
            throw new MissingEventException("unknown event id: "+eid);
        }
        event DataSourceChangedDelegate IDataSource.Changed {
            add {AddHandler(ChangedEvent, value);}
            remove {RemoveHandler(ChangedEvent, value);}
        }
        public bool IsLoading {get {return false;}}
        /// <summary>
        /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw
        /// NotSupportedException; the contents change only through Populate.
        /// </summary>
        public void Insert(int index, Zalsabex.Broker.Api.WorkCounts item) {throw new NotSupportedException();}
        public void RemoveAt(int index) {throw new NotSupportedException();}
        public void Add(Zalsabex.Broker.Api.WorkCounts item) {throw new NotSupportedException();}
        public void Clear() {throw new NotSupportedException();}
        public bool Remove(Zalsabex.Broker.Api.WorkCounts item) {throw new NotSupportedException();}
        public void CopyTo(Zalsabex.Broker.Api.WorkCounts[] array, int arrayIndex) {Read(_ => _._backing).CopyTo(array, arrayIndex);}
        public int Count {get {return Read(_ => _._backing.Count);}}
        public bool IsReadOnly{get{return true;}}
        public int IndexOf(Zalsabex.Broker.Api.WorkCounts item) {return Read(_ => _._backing.IndexOf(item));}
        public Zalsabex.Broker.Api.WorkCounts this[int index] {get {return Read(_ => _._backing[index]);} set {throw new NotSupportedException();}}
        public bool Contains(Zalsabex.Broker.Api.WorkCounts item) {return Read(_ => _._backing.Contains(item));}
        /// <summary>
        /// The list reference comes out of Read and is enumerated afterwards, so the enumerator
        /// sees the list current at the call; a replacement by Populate does not disturb it.
        /// </summary>
        public IEnumerator<Zalsabex.Broker.Api.WorkCounts> GetEnumerator() {return Read(_ => _._backing).GetEnumerator();}
        IEnumerator IEnumerable.GetEnumerator() {return Read(_ => _._backing).GetEnumerator();}
        object IDataSource.this[int index] { get { return Read(_ => _._backing)[index]; } }
        public int property_count {get {return Count;}}
        /// <summary>
        /// Out-of-range indices give null instead of an exception: with two elements, idx 2 or -1
        /// returns null, while the indexers would throw.
        /// </summary>
        public object subscript_get(int idx) { return Read(self => {if(idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx];});}
    /// <summary>
    /// One static key for all instances of this class, through which Changed handlers are added,
    /// removed and fired.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
}
