/*
 * Keeps a read-only client copy of a remote list of OneBox_GenreForYou objects, identified by a
 * remoting context and an object id. Populate decodes a count and then that many objects from a
 * byte buffer, and swaps the new list in. After the first load, each swap raises Changed. Every
 * read goes through the base class's Read, and every mutator throws NotSupportedException.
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
using T = Zalsabex.Broker.Api.OneBox_GenreForYou;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_GenreForYou___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_GenreForYou___Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_GenreForYou>, IList<Zalsabex.Broker.Api.OneBox_GenreForYou>, ICollection<Zalsabex.Broker.Api.OneBox_GenreForYou>, IEnumerable<Zalsabex.Broker.Api.OneBox_GenreForYou>, IEnumerable, IDataSource {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
        private List<Zalsabex.Broker.Api.OneBox_GenreForYou> _backing = new List<Zalsabex.Broker.Api.OneBox_GenreForYou>();
        internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_GenreForYou___Proxy(IRemotingContext cx, long oid) {_cx = cx; _oid = oid;}
        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_GenreForYou___Proxy Copy() {
            var s = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_GenreForYou___Proxy)MemberwiseClone();
            _backing = new List<Zalsabex.Broker.Api.OneBox_GenreForYou>(_backing);
            return s;
        }
        IRemotingContext IReferenceTypeProxy.Context {get {return _cx;}}
        long IReferenceTypeProxy.ObjectId {get {return _oid;}}
        /// <summary>
        /// Reads an integer count, then calls GetObject that many times, and each call moves pos
        /// past one element; for a count of 2, the list gets two elements and pos ends just after
        /// the second. A fresh list is built and assigned instead of editing the old one, so lists
        /// already returned from Read stay unchanged.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
            int count = RemotingUtils.ReadInteger(r, ref pos);
            var list = new List<Zalsabex.Broker.Api.OneBox_GenreForYou>(count);
            for(int i = 0; i < count; i++) {
                Zalsabex.Broker.Api.OneBox_GenreForYou e = (Zalsabex.Broker.Api.OneBox_GenreForYou)_cx.GetObject(r, ref pos);
                list.Add(e);
            }
            // The initial load assigns directly, with no WriteBarrier and no event. Later loads
            // call WriteBarrier(false) first, then fire Changed once with this proxy after the
            // swap.
            if(initial) _backing = list; else {
                WriteBarrier(false);
                _backing = list;
                FireEvent(ChangedEvent, h => h(this));
            }
        }
        /// <summary>
        /// No remote events are handled here, so every event id raises MissingEventException naming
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
        /// Callers cannot change the contents: all mutators, including the indexer setter, throw
        /// NotSupportedException, and only Populate replaces the list.
        /// </summary>
        public void Insert(int index, Zalsabex.Broker.Api.OneBox_GenreForYou item) {throw new NotSupportedException();}
        public void RemoveAt(int index) {throw new NotSupportedException();}
        public void Add(Zalsabex.Broker.Api.OneBox_GenreForYou item) {throw new NotSupportedException();}
        public void Clear() {throw new NotSupportedException();}
        public bool Remove(Zalsabex.Broker.Api.OneBox_GenreForYou item) {throw new NotSupportedException();}
        public void CopyTo(Zalsabex.Broker.Api.OneBox_GenreForYou[] array, int arrayIndex) {Read(_ => _._backing).CopyTo(array, arrayIndex);}
        public int Count {get {return Read(_ => _._backing.Count);}}
        public bool IsReadOnly{get{return true;}}
        public int IndexOf(Zalsabex.Broker.Api.OneBox_GenreForYou item) {return Read(_ => _._backing.IndexOf(item));}
        public Zalsabex.Broker.Api.OneBox_GenreForYou this[int index] {get {return Read(_ => _._backing[index]);} set {throw new NotSupportedException();}}
        public bool Contains(Zalsabex.Broker.Api.OneBox_GenreForYou item) {return Read(_ => _._backing.Contains(item));}
        /// <summary>
        /// Read hands back the list reference itself, so enumeration runs after Read returns, over
        /// whichever list was current then; a later Populate installs a different list and leaves
        /// this one as it was.
        /// </summary>
        public IEnumerator<Zalsabex.Broker.Api.OneBox_GenreForYou> GetEnumerator() {return Read(_ => _._backing).GetEnumerator();}
        IEnumerator IEnumerable.GetEnumerator() {return Read(_ => _._backing).GetEnumerator();}
        object IDataSource.this[int index] { get { return Read(_ => _._backing)[index]; } }
        public int property_count {get {return Count;}}
        /// <summary>
        /// Unlike the two indexers, an out-of-range index returns null here instead of throwing:
        /// with three elements, both -1 and 3 give null.
        /// </summary>
        public object subscript_get(int idx) { return Read(self => {if(idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx];});}
    /// <summary>
    /// A single static key shared by every instance of this class, passed to AddHandler,
    /// RemoveHandler and FireEvent for the Changed event.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
}
