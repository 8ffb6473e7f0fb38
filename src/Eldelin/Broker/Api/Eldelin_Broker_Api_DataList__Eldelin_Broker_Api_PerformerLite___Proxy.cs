/*
 * Mirrors a remote list of PerformerLite objects as a read-only collection and data source.
 * Populate decodes a count and that many objects through the remoting context, then swaps the
 * whole list in. Later refreshes pass a write barrier and raise Changed. Reads go through Read on
 * the base class. Every mutator throws NotSupportedException.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerLite___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerLite___Proxy, RemotingThread>
      , IReferenceTypeProxy
      , Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Only ever replaced, never edited in place; it starts empty, so reads before the first
    /// Populate see zero items.
    /// </summary>
    List<Zalsabex.Broker.Api.PerformerLite> _backing = new List<Zalsabex.Broker.Api.PerformerLite>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerLite___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerLite___Proxy Copy()
    {
        var copyInstance = ( Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerLite___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.PerformerLite>(_backing);
        return copyInstance;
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
    /// Decodes from r at pos and leaves pos just past the last item. For an encoded count of 2,
    /// GetObject runs twice. A count of 0 yields an empty list. A negative count makes the List
    /// constructor throw ArgumentOutOfRangeException before anything is replaced.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var items_count = RemotingUtils.ReadInteger(r, ref pos);
        var nitems = new List<Zalsabex.Broker.Api.PerformerLite>(items_count);
        for (int i=0; i<items_count; i++)
        {
            Zalsabex.Broker.Api.PerformerLite item;
                item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
            nitems.Add(item);
        }
        
        // The first fill skips both the barrier and the event. Later fills call
        // WriteBarrier(false) first and fire Changed only after the new list is installed, so
        // handlers see the new contents.
        if (initial) {
            _backing = nitems;
        }
        else {
            WriteBarrier(false);
            _backing = nitems;

            FireEvent(ChangedEvent, h=>h(this));
        }
    }

    /// <summary>
    /// No event id is handled; every eid reaches the default branch and throws.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid) {
            default: throw new MissingEventException("unknown event id: " + eid);
        }
    }

    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

    public bool IsLoading { get { return false; } }

    #region List<PerformerLite>
    
    /// <summary>
    /// This is a mirror of remote data, so all mutators, including the indexer setter, throw;
    /// IsReadOnly reports true to match.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.PerformerLite item)
    {
        throw new System.NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.PerformerLite item)
    {
        throw new System.NotSupportedException();
    }

    public void Clear()
    {
        throw new System.NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.PerformerLite item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.PerformerLite[] array, int arrayIndex)
    {
        // Read only hands back the list reference, and copying happens afterwards. This stays
        // consistent because Populate installs a new list instead of changing this one.
        Read(self=>self._backing).CopyTo(array, arrayIndex);
    }

    public int Count { get { return Read(self=>self._backing.Count); } }


    public bool IsReadOnly
    {
        get { return true; }
    }

    public int IndexOf(Zalsabex.Broker.Api.PerformerLite item)
    {
        return Read(self=>self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.PerformerLite this[int index]
    {
        get { return Read(self=>self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(Zalsabex.Broker.Api.PerformerLite item)
    {
        return Read(self=>self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.PerformerLite> GetEnumerator()
    {
        return Read(self=>self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self=>self._backing).GetEnumerator();
    }

    #endregion

    #region IDataSource
        object IDataSource.this[int index] { get { return Read(self=>self._backing)[index]; } }
        public int property_count { get { return Count; } }
        public object subscript_get(int idx) {
            // Unlike the indexer, which throws for a bad index, this returns null outside
            // 0..Count-1. With 3 items, both subscript_get(3) and subscript_get(-1) return null.
            return Read(self => { if (idx<0 || idx>= (self._backing.Count)) return null; else return self._backing[idx]; });
        }
    #endregion
}

}
