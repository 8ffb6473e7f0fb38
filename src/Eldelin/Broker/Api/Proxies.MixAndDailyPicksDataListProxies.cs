/*
 * Two read-only client proxies mirror remote lists, one of Mix items and one of DailyPicksBox
 * items, each tied to a remoting context and an object id. Populate decodes a count-prefixed run
 * of objects from a byte buffer and swaps the whole list in at once. After the first fill it also
 * calls WriteBarrier and raises Changed. Reads go through Read on the SharedObject base, and every
 * IList mutator throws NotSupportedException, so contents change only when Populate delivers a new
 * list.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using System;
using System.Collections.Generic;
using System.Collections;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Api
{
#pragma warning disable 0219

/// <summary>
/// Proxy for a remote list of Mix objects, exposed both as a generic IList and as an IDataSource.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Mix___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Mix___Proxy,RemotingThread>, IReferenceTypeProxy,DataList<Zalsabex.Broker.Api.Mix>,IList<Zalsabex.Broker.Api.Mix>,ICollection<Zalsabex.Broker.Api.Mix>,IEnumerable<Zalsabex.Broker.Api.Mix>,System.Collections.IEnumerable,System.IDataSource
{
    /// <summary>
    /// The context and id are handed back through IReferenceTypeProxy.Context and ObjectId.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Starts empty, so Count is 0 and enumeration yields nothing until Populate runs.
    /// </summary>
    private List<Zalsabex.Broker.Api.Mix> _backing = new List<Zalsabex.Broker.Api.Mix>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Mix___Proxy(IRemotingContext cx,long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Mix___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Mix___Proxy result = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Mix___Proxy)MemberwiseClone();
        
        _backing = new List<Zalsabex.Broker.Api.Mix>(_backing);
    
        return result;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// The buffer holds an integer count followed by that many encoded objects. pos is advanced
    /// past all of them, so the caller can keep reading after the list.
    /// </summary>
    internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos)
    {
        // A negative count makes the List constructor below throw ArgumentOutOfRangeException. A
        // count of 0 yields an empty list.
        int len0 = RemotingUtils.ReadInteger(r,ref pos);
        var tlist = new List<Zalsabex.Broker.Api.Mix>(len0);
        for (int idx=0;idx<len0;++idx)
        {
            // Each GetObject call consumes one object and moves pos. For a count of 3, it is
            // called three times and the items keep their buffer order.
            Zalsabex.Broker.Api.Mix tmp = (Zalsabex.Broker.Api.Mix)_cx.GetObject(r,ref pos);
            tlist.Add(tmp);
        }
        // On the first fill nothing can be listening yet, so the list is assigned with no barrier
        // and no event.
        if (initial)
        {
            _backing = tlist;
        }
        else
        {
            // On a refresh, WriteBarrier is called before the field is replaced, and Changed fires
            // only after the new list is in place. Handlers therefore see the new contents.
            WriteBarrier(false);
            _backing = tlist;
            FireEvent<DataSourceChangedDelegate>(ChangedEvent,h=>h(this));
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos)
    {
        // The list declares no remote events, so any event id ends in MissingEventException.
        throw new MissingEventException("unknown event id: "+eid);
    }
    event DataSourceChangedDelegate System.IDataSource.Changed{add{AddHandler(ChangedEvent,value);}remove{RemoveHandler(ChangedEvent,value);}}
    /// <summary>
    /// The field is static, so every instance passes this same Event object to AddHandler,
    /// RemoveHandler and FireEvent.
    /// </summary>
    private static  Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    public bool IsLoading { get { return false; } }

    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, matching IsReadOnly
    /// being true.
    /// </summary>
    public void Insert(int index,Zalsabex.Broker.Api.Mix item)
    {
        throw new NotSupportedException();
    }
    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }
    public void Add(Zalsabex.Broker.Api.Mix item)
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.Mix item)
    {
        throw new NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.Mix[] array,int arrayIndex)
    {
        // The copy follows the rules of List.CopyTo, so a destination that is too short throws.
        Read(self=>self._backing).CopyTo(array,arrayIndex);
    }
    public int Count { get { return Read(self=>self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }

    public int IndexOf(Zalsabex.Broker.Api.Mix item)
    {
        return Read(self=>self._backing.IndexOf(item));
    }
    public Zalsabex.Broker.Api.Mix this[int index]
    {
        get
        {
            // Unlike subscript_get, an out-of-range index here throws ArgumentOutOfRangeException.
            return Read(self=>self._backing[index]);
        }
        set
        {
            throw new NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.Mix item)
    {
        return Read(self=>self._backing.Contains(item));
    }
    /// <summary>
    /// The enumerator walks whichever list Read yields. Populate assigns a new list rather than
    /// editing the old one, so a refresh does not alter a list already being enumerated.
    /// </summary>
    public IEnumerator<Zalsabex.Broker.Api.Mix> GetEnumerator()
    {
        return Read(self=>self._backing).GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self=>self._backing).GetEnumerator();
    }
    /// <summary>
    /// Uses the same indexing as the typed indexer and throws on a bad index.
    /// </summary>
    object System.IDataSource. this[int index]{get{return Read(self=>self._backing)[index];}}
    public int property_count { get { return Count; } }
    public object subscript_get(int idx)
    {
        // Bounds are checked inside Read, so an index out of range gives null instead of an
        // exception. With 2 items, idx 2 or -1 returns null and idx 1 returns the second item.
        return Read(self=>(idx<0||idx>=self._backing.Count)?null:self._backing[idx]);
    }
}
/// <summary>
/// Proxy for a remote list of DailyPicksBox objects. It has the same layout and behaviour as the
/// Mix list proxy above.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DailyPicksBox___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DailyPicksBox___Proxy,RemotingThread>, IReferenceTypeProxy,DataList<Zalsabex.Broker.Api.DailyPicksBox>,IList<Zalsabex.Broker.Api.DailyPicksBox>,ICollection<Zalsabex.Broker.Api.DailyPicksBox>,IEnumerable<Zalsabex.Broker.Api.DailyPicksBox>,System.Collections.IEnumerable,System.IDataSource
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    private List<Zalsabex.Broker.Api.DailyPicksBox> _backing = new List<Zalsabex.Broker.Api.DailyPicksBox>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DailyPicksBox___Proxy(IRemotingContext cx,long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DailyPicksBox___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DailyPicksBox___Proxy result = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DailyPicksBox___Proxy)MemberwiseClone();
        
        _backing = new List<Zalsabex.Broker.Api.DailyPicksBox>(_backing);
    
        return result;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Reads a count and then that many objects, advancing pos. Only a non-initial fill calls
    /// WriteBarrier and raises Changed after the swap.
    /// </summary>
    internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos)
    {
        int len0 = RemotingUtils.ReadInteger(r,ref pos);
        var tlist = new List<Zalsabex.Broker.Api.DailyPicksBox>(len0);
        for (int idx=0;idx<len0;++idx)
        {
            Zalsabex.Broker.Api.DailyPicksBox tmp = (Zalsabex.Broker.Api.DailyPicksBox)_cx.GetObject(r,ref pos);
            tlist.Add(tmp);
        }
        if (initial)
        {
            _backing = tlist;
        }
        else
        {
            WriteBarrier(false);
            _backing = tlist;
            FireEvent<DataSourceChangedDelegate>(ChangedEvent,h=>h(this));
        }
    }
    void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos)
    {
        throw new MissingEventException("unknown event id: "+eid);
    }
    event DataSourceChangedDelegate System.IDataSource.Changed{add{AddHandler(ChangedEvent,value);}remove{RemoveHandler(ChangedEvent,value);}}
    /// <summary>
    /// Static, so one Event object serves as the handler target for all instances of this type.
    /// </summary>
    private static  Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    public bool IsLoading { get { return false; } }

    public void Insert(int index,Zalsabex.Broker.Api.DailyPicksBox item)
    {
        throw new NotSupportedException();
    }
    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }
    public void Add(Zalsabex.Broker.Api.DailyPicksBox item)
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.DailyPicksBox item)
    {
        throw new NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.DailyPicksBox[] array,int arrayIndex)
    {
        Read(self=>self._backing).CopyTo(array,arrayIndex);
    }
    public int Count { get { return Read(self=>self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }

    public int IndexOf(Zalsabex.Broker.Api.DailyPicksBox item)
    {
        return Read(self=>self._backing.IndexOf(item));
    }
    public Zalsabex.Broker.Api.DailyPicksBox this[int index]
    {
        get
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to Count-1.
            return Read(self=>self._backing[index]);
        }
        set
        {
            throw new NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.DailyPicksBox item)
    {
        return Read(self=>self._backing.Contains(item));
    }
    public IEnumerator<Zalsabex.Broker.Api.DailyPicksBox> GetEnumerator()
    {
        return Read(self=>self._backing).GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self=>self._backing).GetEnumerator();
    }
    object System.IDataSource. this[int index]{get{return Read(self=>self._backing)[index];}}
    public int property_count { get { return Count; } }
    public object subscript_get(int idx)
    {
        // Returns null for an index out of range. For example, with an empty list any idx gives
        // null.
        return Read(self=>(idx<0||idx>=self._backing.Count)?null:self._backing[idx]);
    }
}

#pragma warning restore 0219
}
