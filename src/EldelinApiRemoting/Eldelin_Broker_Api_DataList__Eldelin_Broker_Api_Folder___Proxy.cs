/*
 * Mirrors a remote, read-only list of Folder objects that is identified by a remoting context and
 * an object id. Populate decodes a count and then that many object references from a byte buffer.
 * It resolves each reference through the context and replaces the whole backing list, and every
 * load after the first also raises Changed. Reads go through the SharedObject Read helper, every
 * mutator throws NotSupportedException, and every incoming event id is rejected.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Folder___Proxy
    : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Folder___Proxy, RemotingThread>,
      IReferenceTypeProxy, DataList<Folder>
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// The context resolves element references in Populate, and the context and id are exposed
    /// together through IReferenceTypeProxy.
    /// </summary>
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Folder___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Folder___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Folder___Proxy copy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Folder___Proxy)MemberwiseClone();
        _backing = new List<Folder>(_backing);
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    List<Folder> _backing = new List<Folder>();
    /// <summary>
    /// Decoding starts at pos and advances it past the list, so the caller can keep reading after
    /// it. A count of 0 gives an empty list. A fresh list is built and swapped in rather than
    /// filled in place, so a list reference obtained earlier keeps its old contents.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int count = RemotingUtils.ReadInteger(r, ref pos);
        List<Folder> backing = new List<Folder>(count);
        for( int i = 0; i < count; i++ ) {
            Folder obj = (Folder)_cx.GetObject(r, ref pos);
            backing.Add(obj);
        }
        // The initial load skips WriteBarrier and the event. Every later update calls WriteBarrier
        // before the swap and then passes this proxy to the Changed handlers.
        if( initial ) {
            _backing = backing;
            return;
        }

        WriteBarrier(false);
        _backing = backing;

        FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch( eid ) {
        // This type declares no event ids, so any id, for example 5, throws with the message
        // "unknown event id: 5".
        default: throw new MissingEventException("unknown event id: " + eid);
        }
    }



    /// <summary>
    /// This static key is shared by all instances, while handlers are added and removed per
    /// instance through AddHandler and RemoveHandler.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate IDataSource.Changed {
        add    { AddHandler   <DataSourceChangedDelegate>(ChangedEvent, value); }
        remove { RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); }
    }






    public bool IsLoading { get { return false; } }

    /// <summary>
    /// All mutators throw, matching IsReadOnly returning true, so contents change only when
    /// Populate receives new data.
    /// </summary>
    public void Insert(int index, Folder item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(Folder item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(Folder item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(Folder[] array, int arrayIndex)
    {
        // Read returns the list reference itself, and the copy then runs on that list outside the
        // Read call.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get { return Read(self => self._backing.Count); }
    }

    public bool IsReadOnly { get { return true; } }

    public int IndexOf(Folder item)
    {
        // IndexOf and Contains compare with the default equality for Folder and return -1 or false
        // when nothing matches.
        return Read(self => self._backing.IndexOf(item));
    }

    public Folder this[int index]
    {
        // An index outside 0..Count-1 makes List throw, unlike subscript_get, which returns null.
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(Folder item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Folder> GetEnumerator()
    {
        // The enumerator walks the list that was current when Read ran, and a later Populate swaps
        // in a new list without touching that one.
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object IDataSource.this[int index]
    {
        get { return Read(self => self._backing)[index]; }
    }








    public int property_count { get { return Count; } }
    public object subscript_get(int idx)
    {
        return Read<object>(self =>
        {
            // The bounds check and the fetch share one Read call. With 3 items, idx 3 or -1
            // returns null.
            if( idx < 0 || idx >= self._backing.Count ) return null;
            return self._backing[idx];
        });
    }
}
