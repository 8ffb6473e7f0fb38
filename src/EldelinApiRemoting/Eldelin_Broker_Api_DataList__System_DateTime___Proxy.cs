/*
 * Mirrors a remote, read-only list of DateTime values that is identified by a remoting context and
 * an object id. Populate decodes a count and then that many DateTime values straight from the
 * buffer, and it replaces the backing list as a whole. Every update after the first also raises
 * Changed. Reads use the SharedObject Read helper, every mutator throws NotSupportedException, and
 * every incoming event id is rejected.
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

public class Eldelin_Broker_Api_DataList__System_DateTime___Proxy
    : SharedObject<Eldelin_Broker_Api_DataList__System_DateTime___Proxy, RemotingThread>,
      IReferenceTypeProxy, DataList<DateTime>
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    internal Eldelin_Broker_Api_DataList__System_DateTime___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__System_DateTime___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__System_DateTime___Proxy copy =
            (Eldelin_Broker_Api_DataList__System_DateTime___Proxy)MemberwiseClone();
        _backing = new List<DateTime>(_backing);
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    List<DateTime> _backing = new List<DateTime>();
    /// <summary>
    /// Pos is advanced past the count and every value, so decoding can continue after the list.
    /// Elements are read inline with ReadDateTime rather than resolved through the context.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int count = RemotingUtils.ReadInteger(r, ref pos);
        List<DateTime> backing = new List<DateTime>(count);
        for( int i = 0; i < count; i++ ) {
            DateTime obj = RemotingUtils.ReadDateTime(r, ref pos);
            backing.Add(obj);
        }
        // The initial load swaps the list silently. Every later update runs WriteBarrier first,
        // then swaps, then passes this proxy to the Changed handlers.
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
        // No event ids exist for this type, so every call throws and names the id it received.
        default: throw new MissingEventException("unknown event id: " + eid);
        }
    }



    /// <summary>
    /// All instances share this static key, and handlers are attached per instance.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate IDataSource.Changed {
        add    { AddHandler   <DataSourceChangedDelegate>(ChangedEvent, value); }
        remove { RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); }
    }






    public bool IsLoading { get { return false; } }

    /// <summary>
    /// Each mutator throws NotSupportedException, so the list only changes through Populate.
    /// </summary>
    public void Insert(int index, DateTime item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(DateTime item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(DateTime item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(DateTime[] array, int arrayIndex)
    {
        // The copy runs on the list reference that Read returned, and Populate replaces that
        // reference instead of editing the list.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get { return Read(self => self._backing.Count); }
    }

    public bool IsReadOnly { get { return true; } }

    public int IndexOf(DateTime item)
    {
        // DateTime equality compares ticks only, so two values with equal ticks but different Kind
        // count as a match.
        return Read(self => self._backing.IndexOf(item));
    }

    public DateTime this[int index]
    {
        // A bad index throws from List, whereas subscript_get returns null for it.
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(DateTime item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<DateTime> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object IDataSource.this[int index]
    {
        // The element is boxed to object, and a bad index throws here as well.
        get { return Read(self => self._backing)[index]; }
    }








    public int property_count { get { return Count; } }
    public object subscript_get(int idx)
    {
        return Read<object>(self =>
        {
            // With 2 items, idx 2 returns null, while idx 1 returns the boxed second value.
            if( idx < 0 || idx >= self._backing.Count ) return null;
            return (object)self._backing[idx];
        });
    }
}
