/*
 * Keeps a local, read-only copy of a remote list of Playlist objects and exposes it as a list and
 * a data source. Populate reads an item count and the items from a byte buffer via the remoting
 * context, then replaces the whole backing list. Updates after the first one go through a write
 * barrier and then raise Changed. Reads go through Read on the base class. All editing members
 * throw NotSupportedException.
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
    public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Playlist___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Playlist___Proxy, RemotingThread>
      , IReferenceTypeProxy
      , Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Reassigned as a whole by Populate and never modified in place; empty until the first
    /// Populate.
    /// </summary>
    List<Zalsabex.Broker.Api.Playlist> _backing = new List<Zalsabex.Broker.Api.Playlist>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Playlist___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Playlist___Proxy Copy()
    {
        var copyInstance = ( Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Playlist___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.Playlist>(_backing);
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
    /// Advances pos past the count and every decoded item, so decoding can continue after it. An
    /// encoded count of 3 gives three GetObject calls and three items. A count of 0 gives an empty
    /// list. A negative count throws from the List constructor, leaving the old list in place.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var items_count = RemotingUtils.ReadInteger(r, ref pos);
        var nitems = new List<Zalsabex.Broker.Api.Playlist>(items_count);
        for (int i=0; i<items_count; i++)
        {
            Zalsabex.Broker.Api.Playlist item;
                item = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
            nitems.Add(item);
        }
        
        // An initial fill needs no barrier or notification. Later fills call WriteBarrier(false)
        // before the swap and fire Changed after it, so listeners read the new items.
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
    /// No event ids are defined for this proxy, so any eid throws MissingEventException.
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

    #region List<Playlist>
    
    /// <summary>
    /// Editing is not allowed on this mirror. These methods and the indexer setter all throw,
    /// consistent with IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.Playlist item)
    {
        throw new System.NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.Playlist item)
    {
        throw new System.NotSupportedException();
    }

    public void Clear()
    {
        throw new System.NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.Playlist item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.Playlist[] array, int arrayIndex)
    {
        Read(self=>self._backing).CopyTo(array, arrayIndex);
    }

    public int Count { get { return Read(self=>self._backing.Count); } }


    public bool IsReadOnly
    {
        get { return true; }
    }

    public int IndexOf(Zalsabex.Broker.Api.Playlist item)
    {
        return Read(self=>self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.Playlist this[int index]
    {
        get { return Read(self=>self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(Zalsabex.Broker.Api.Playlist item)
    {
        return Read(self=>self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.Playlist> GetEnumerator()
    {
        // The enumerator walks whichever list was current at this call. A later Populate swaps in
        // a different list rather than changing this one, so an enumeration already in progress is
        // not disturbed.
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
            // Returns null for an out-of-range index instead of throwing as this[index] does. With
            // 2 items, subscript_get(2) returns null, while subscript_get(1) returns the second
            // item.
            return Read(self => { if (idx<0 || idx>= (self._backing.Count)) return null; else return self._backing[idx]; });
        }
    #endregion
}
}
