/*
 * Exposes remote list objects as local read-only lists: one class holds SourceControl elements and
 * the other holds int elements. Each proxy keeps the remoting context and object id it was built
 * with. It holds its elements in a private list that Populate fills from a byte buffer, moving a
 * shared read position forward as it goes. The first Populate stores the list without notifying
 * anyone; each later call runs WriteBarrier(false), swaps in the new list and raises Changed.
 * Reads go through the base class's Read with a lambda over the backing list, and every mutating
 * member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remote;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Eldelin.Msg.Metadata;
using MusicDb;
using Base;
using Zalsabex.Broker.Audio;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using System.Collections;

/// <summary>
/// Proxy whose elements are objects resolved through the remoting context; the generic list
/// interfaces and IDataSource all read the same backing list.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SourceControl>, System.Collections.Generic.IList<Zalsabex.Broker.Api.SourceControl>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.SourceControl>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.SourceControl>, System.Collections.IEnumerable, System.IDataSource
{
  /// <summary>
  /// Static, so one Event instance holds the Changed handlers of every proxy of this class;
  /// FireEvent hands each handler the instance that changed.
  /// </summary>
  private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  /// <summary>
  /// Populate replaces this list with a freshly built one rather than editing it in place, so a
  /// list reference or enumerator taken earlier keeps the old contents.
  /// </summary>
  private System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl>();
  
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }
  
  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy Copy()
  {
    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy result = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy)this.MemberwiseClone();
    
    _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl>(_backing);
    
    return result;
  }
  
  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get
    {
      return _cx;
    }
  }
  
  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get
    {
      return _oid;
    }
  }
  
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    // The buffer holds an integer count followed by that many encoded objects; pos is passed by
    // ref so the caller resumes right after the last element. A negative count makes the List
    // constructor throw ArgumentOutOfRangeException.
    int c = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
    
    System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl> value = new System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl>(c);
    
    for (int i = 0; i < c; i++)
    {
      // GetObject reads one object at pos and advances it; the cast throws InvalidCastException if
      // the resolved object is not a SourceControl.
      Zalsabex.Broker.Api.SourceControl temp = (Zalsabex.Broker.Api.SourceControl) _cx.GetObject(r, ref pos);
      
      value.Add(temp);
    }
    
    // The initial fill notifies no one. A later fill replaces the list and raises Changed once,
    // even when it has zero elements or the same elements as before.
    if (initial)
    {
      _backing = value;
    }
    else
    {
      // The swap happens only after WriteBarrier(false) returns, and handlers run only after the
      // new list is assigned, so they see the new contents.
      WriteBarrier(false);
      
      _backing = value;
      
      FireEvent(ChangedEvent, (h) => h.Invoke(this));
    }
  }
  
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    // No event ids are mapped here, so any notification for this object throws
    // MissingEventException carrying the id.
    switch (eid)
    {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }
  
  event System.DataSourceChangedDelegate System.IDataSource.Changed
  {
    add
    {
      AddHandler(ChangedEvent, value);
    }
    remove
    {
      RemoveHandler(ChangedEvent, value);
    }
  }
  
  public bool IsLoading
  {
    get
    {
      return false;
    }
  }
  
  /// <summary>
  /// Every mutator, including the indexer setter, throws NotSupportedException; contents change
  /// only through Populate, which matches IsReadOnly returning true.
  /// </summary>
  public void Insert(int index, Zalsabex.Broker.Api.SourceControl item)
  {
    throw new System.NotSupportedException();
  }
  
  public void RemoveAt(int index)
  {
    throw new System.NotSupportedException();
  }
  
  public void Add(Zalsabex.Broker.Api.SourceControl item)
  {
    throw new System.NotSupportedException();
  }
  
  public void Clear()
  {
    throw new System.NotSupportedException();
  }
  
  public bool Remove(Zalsabex.Broker.Api.SourceControl item)
  {
    throw new System.NotSupportedException();
  }
  
  public void CopyTo(Zalsabex.Broker.Api.SourceControl[] array, int arrayIndex)
  {
    // Read hands back the current backing list and CopyTo runs on it afterwards, so the copy comes
    // from that list object even if Populate swaps in another.
    Read<System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl>>((self)=>(self._backing)).CopyTo(array, arrayIndex);
  }
  
  public int Count
  {
    get
    {
      return Read<int>((self)=>(self._backing.Count));
    }
  }
  
  public bool IsReadOnly
  {
    get
    {
      return true;
    }
  }
  
  public int IndexOf(Zalsabex.Broker.Api.SourceControl item)
  {
    return Read<int>((self)=>(self._backing.IndexOf(item)));
  }
  
  public Zalsabex.Broker.Api.SourceControl this[int index]
  {
    get
    {
      return Read<Zalsabex.Broker.Api.SourceControl>((self)=>(self._backing[index]));
    }
    
    set
    {
      throw new System.NotSupportedException();
    }
  }
  
  public bool Contains(Zalsabex.Broker.Api.SourceControl item)
  {
    return Read<bool>((self)=>(self._backing.Contains(item)));
  }
  
  public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.SourceControl> GetEnumerator()
  {
    // The enumerator walks the list instance that was current at the call; later updates do not
    // disturb it.
    return Read<System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl>>((self)=>(self._backing)).GetEnumerator();
  }
  
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return Read<System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl>>((self)=>(self._backing)).GetEnumerator();
  }
  
  System.Object System.IDataSource.this[int index]
  {
    get
    {
      // Untyped indexer for IDataSource; an index outside 0..Count-1 throws
      // ArgumentOutOfRangeException from the list, unlike subscript_get.
      return Read<System.Collections.Generic.List<Zalsabex.Broker.Api.SourceControl>>((self)=>(self._backing))[index];
    }
  }
  
  public int property_count
  {
    get
    {
      return this.Count;
    }
  }
  
  public object subscript_get(int idx)
  {
    // The bounds check runs inside Read. With 3 elements, idx -1 or 3 yields null instead of
    // throwing, and idx 2 yields the last element.
    return Read<object>((self) => { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; } );
  }
}

/// <summary>
/// Same proxy shape for int elements, which Populate decodes straight from the buffer with
/// ReadInteger instead of resolving them through the context.
/// </summary>
public class Eldelin_Broker_Api_DataList__int___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__int___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<int>, System.Collections.Generic.IList<int>, System.Collections.Generic.ICollection<int>, System.Collections.Generic.IEnumerable<int>, System.Collections.IEnumerable, System.IDataSource
{
  /// <summary>
  /// This static Event is separate from the SourceControl proxy's, so its handlers are fired only
  /// by instances of this class.
  /// </summary>
  private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  private System.Collections.Generic.List<int> _backing = new System.Collections.Generic.List<int>();
  
  internal Eldelin_Broker_Api_DataList__int___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }
  
  protected override Eldelin_Broker_Api_DataList__int___Proxy Copy()
  {
    Eldelin_Broker_Api_DataList__int___Proxy result = (Eldelin_Broker_Api_DataList__int___Proxy)this.MemberwiseClone();
    
    _backing = new System.Collections.Generic.List<int>(_backing);
    
    return result;
  }
  
  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get
    {
      return _cx;
    }
  }
  
  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get
    {
      return _oid;
    }
  }
  
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    int c = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
    
    System.Collections.Generic.List<int> value = new System.Collections.Generic.List<int>(c);
    
    for (int i = 0; i < c; i++)
    {
      // Each element is a plain integer. For example, a count of 2 followed by 7 and 9 yields the
      // list [7, 9], with pos left just past the 9.
      int temp = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
      
      value.Add(temp);
    }
    
    // As with the object list, the first fill stays silent and later fills swap the list and raise
    // Changed.
    if (initial)
    {
      _backing = value;
    }
    else
    {
      WriteBarrier(false);
      
      _backing = value;
      
      FireEvent(ChangedEvent, (h) => h.Invoke(this));
    }
  }
  
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    switch (eid)
    {
      default:
        // Any event id, with no exception, throws MissingEventException.
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }
  
  event System.DataSourceChangedDelegate System.IDataSource.Changed
  {
    add
    {
      AddHandler(ChangedEvent, value);
    }
    remove
    {
      RemoveHandler(ChangedEvent, value);
    }
  }
  
  public bool IsLoading
  {
    get
    {
      return false;
    }
  }
  
  public void Insert(int index, int item)
  {
    throw new System.NotSupportedException();
  }
  
  public void RemoveAt(int index)
  {
    throw new System.NotSupportedException();
  }
  
  public void Add(int item)
  {
    throw new System.NotSupportedException();
  }
  
  public void Clear()
  {
    throw new System.NotSupportedException();
  }
  
  public bool Remove(int item)
  {
    throw new System.NotSupportedException();
  }
  
  public void CopyTo(int[] array, int arrayIndex)
  {
    Read<System.Collections.Generic.List<int>>((self)=>(self._backing)).CopyTo(array, arrayIndex);
  }
  
  public int Count
  {
    get
    {
      return Read<int>((self)=>(self._backing.Count));
    }
  }
  
  public bool IsReadOnly
  {
    get
    {
      return true;
    }
  }
  
  public int IndexOf(int item)
  {
    return Read<int>((self)=>(self._backing.IndexOf(item)));
  }
  
  /// <summary>
  /// The getter throws ArgumentOutOfRangeException for an index outside 0..Count-1; the setter
  /// always throws NotSupportedException.
  /// </summary>
  public int this[int index]
  {
    get
    {
      return Read<int>((self)=>(self._backing[index]));
    }
    
    set
    {
      throw new System.NotSupportedException();
    }
  }
  
  public bool Contains(int item)
  {
    return Read<bool>((self)=>(self._backing.Contains(item)));
  }
  
  public System.Collections.Generic.IEnumerator<int> GetEnumerator()
  {
    return Read<System.Collections.Generic.List<int>>((self)=>(self._backing)).GetEnumerator();
  }
  
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return Read<System.Collections.Generic.List<int>>((self)=>(self._backing)).GetEnumerator();
  }
  
  System.Object System.IDataSource.this[int index]
  {
    get
    {
      // Elements are boxed when returned as object through IDataSource.
      return Read<System.Collections.Generic.List<int>>((self)=>(self._backing))[index];
    }
  }
  
  public int property_count
  {
    get
    {
      return this.Count;
    }
  }
  
  public object subscript_get(int idx)
  {
    // Returns a boxed int, or null when idx is out of range, so a caller can tell a missing
    // element (null) from a stored 0.
    return Read<object>((self) => { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; } );
  }
}
