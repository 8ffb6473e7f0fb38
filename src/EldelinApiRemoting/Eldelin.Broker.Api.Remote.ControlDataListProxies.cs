/*
 * Two read-only list proxies mirror remote lists of ExternalVolumeControl and
 * ExternalSourceControl objects, each tied to a remoting context and an object id. The list
 * contents arrive only through Populate, which decodes a count followed by that many objects from
 * a byte buffer and swaps in a fresh list. Reads of the list go through the Read helper of the
 * SharedObject base, while every mutating member throws NotSupportedException. Updates after the
 * first one raise the IDataSource Changed event so listeners can refresh; the first load raises
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

  /// <summary>
  /// Read-only proxy for a remote list of ExternalVolumeControl; Populate replaces its contents
  /// wholesale rather than editing them in place.
  /// </summary>
  public class
  Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Proxy :
    SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Proxy, RemotingThread>,

    IReferenceTypeProxy,
    DataList<ExternalVolumeControl>
  {
    private readonly IRemotingContext   _cx;
    private readonly long               _oid;
    
    /// <summary>
    /// Populate swaps in a new list rather than adding to this one, so a list already handed out by
    /// Read is not changed by a later update.
    /// </summary>
    private List<ExternalVolumeControl>    _backing = new List<ExternalVolumeControl>();
    
    internal
    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Proxy(IRemotingContext cx, long oid)
    {
      _cx                               = cx;
      _oid                              = oid;
    }
    
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Proxy Copy()
    {
      var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalVolumeControl___Proxy)MemberwiseClone();
      _backing = new List<ExternalVolumeControl>(_backing);
      return copy;
    }
    
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx;  } }
    long             IReferenceTypeProxy.ObjectId { get { return _oid; } }
    
    internal void
    Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
// The wire format is an integer count followed by that many encoded objects, each decoded by the
// context, which advances pos.
int cnt = RemotingUtils.ReadInteger(r, ref pos);      
      // Capacity is clamped to the bytes left, so a large count cannot force a huge allocation.
      // For example, cnt 1000 with 40 bytes remaining starts the list at capacity 40, and a
      // negative count gives capacity 0 and skips the loop.
      List<ExternalVolumeControl> newval = new List<ExternalVolumeControl>(Math.Max(0, Math.Min(cnt, r.Length - pos)));
      for (int i = 0; i < cnt; i++)
      {
        ExternalVolumeControl e = (ExternalVolumeControl)_cx.GetObject(r, ref pos);
        newval.Add(e);
      }
      // The first load stores the list directly without firing Changed. Later loads call
      // WriteBarrier before the swap and then notify the handlers.
      if (initial)
      {
      _backing      = newval;
      }
      else 
      {
        WriteBarrier();
        _backing    = newval;
        FireEvent(ChangedEvent, h => h(this));
      }
    }

    /// <summary>
    /// This list type defines no events of its own, so any event id reported for it raises
    /// MissingEventException.
    /// </summary>
    void
    IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      throw new MissingEventException("unknown event id: " + eid);
    }
    
    /// <summary>
    /// Handlers are registered under the static ChangedEvent key, which Populate fires on every
    /// non-initial update.
    /// </summary>
    event DataSourceChangedDelegate IDataSource.Changed
    {
      add    { AddHandler(ChangedEvent, value);    }
      remove { RemoveHandler(ChangedEvent, value); }
    }
    
    public bool IsLoading
    {
      get { return false; }
    }
    
    /// <summary>
    /// Mutating members throw NotSupportedException, which matches IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, ExternalVolumeControl item)
    {
      throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
      throw new NotSupportedException();
    }

    public void Add(ExternalVolumeControl item)
    {
      throw new NotSupportedException();
    }

    public void Clear()
    {
      throw new NotSupportedException();
    }

    public bool Remove(ExternalVolumeControl item)
    {
      throw new NotSupportedException();
    }

    public void CopyTo(ExternalVolumeControl[] array, int arrayIndex)
    {
      // Read only fetches the list reference; the copy into the array runs after Read returns.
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

    public int IndexOf(ExternalVolumeControl item)
    {
      return Read(self => self._backing.IndexOf(item));
    }

    public ExternalVolumeControl this[int index]
    {
      get { return Read(self => self._backing[index]); }
      set { throw new NotSupportedException(); }
    }

    public bool Contains(ExternalVolumeControl item)
    {
      return Read(self => self._backing.Contains(item));        
    }

    public System.Collections.Generic.IEnumerator<ExternalVolumeControl> GetEnumerator()
    {
      // Enumerates whichever list is current at call time. A later Populate replaces the field
      // instead of modifying that list, so the enumeration is not affected.
      return Read(self => self._backing).GetEnumerator();
    }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return Read(self => self._backing).GetEnumerator();
    }
    
    /// <summary>
    /// Unlike subscript_get, this indexer lets the List indexer throw when the index is out of
    /// range.
    /// </summary>
    System.Object IDataSource.this[int index] 
    { 
      get { return Read(self => self._backing)[index]; }
    }
    public int
    property_count
    {
      get { return Count; } 
    }
    
    /// <summary>
    /// Returns null instead of throwing when idx is out of range; for example, idx 3 on a two-item
    /// list gives null.
    /// </summary>
    public object 
    subscript_get(int idx)
    {
      return Read(self => 
        {
          if (idx < 0 || idx >= self._backing.Count)
            return null;
          return self._backing[idx];
        }
      );
    }
    
    /// <summary>
    /// A single static key shared by all instances of this proxy type and passed to AddHandler,
    /// RemoveHandler and FireEvent.
    /// </summary>
    private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
  }
  
  /// <summary>
  /// Same design as the volume-control proxy above, holding ExternalSourceControl items instead.
  /// </summary>
  public class
  Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Proxy :
    SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Proxy, RemotingThread>,

    IReferenceTypeProxy,
    DataList<ExternalSourceControl>
  {
    private readonly IRemotingContext   _cx;
    private readonly long               _oid;
    
    private List<ExternalSourceControl>    _backing = new List<ExternalSourceControl>();
    
    internal
    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Proxy(IRemotingContext cx, long oid)
    {
      _cx                               = cx;
      _oid                              = oid;
    }
    
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Proxy Copy()
    {
      var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ExternalSourceControl___Proxy)MemberwiseClone();
      _backing = new List<ExternalSourceControl>(_backing);
      return copy;
    }
    
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx;  } }
    long             IReferenceTypeProxy.ObjectId { get { return _oid; } }
    
    internal void
    Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
int cnt = RemotingUtils.ReadInteger(r, ref pos);      
      // As in the other proxy, capacity is bounded by the remaining buffer length and floored at
      // zero.
      List<ExternalSourceControl> newval = new List<ExternalSourceControl>(Math.Max(0, Math.Min(cnt, r.Length - pos)));
      for (int i = 0; i < cnt; i++)
      {
        ExternalSourceControl e = (ExternalSourceControl)_cx.GetObject(r, ref pos);
        newval.Add(e);
      }
      // Only non-initial loads go through WriteBarrier and raise Changed; the first load assigns
      // silently.
      if (initial)
      {
      _backing      = newval;
      }
      else 
      {
        WriteBarrier();
        _backing    = newval;
        FireEvent(ChangedEvent, h => h(this));
      }
    }

    void
    IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      // No events are defined for this list, so any id raises MissingEventException.
      throw new MissingEventException("unknown event id: " + eid);
    }
    
    event DataSourceChangedDelegate IDataSource.Changed
    {
      add    { AddHandler(ChangedEvent, value);    }
      remove { RemoveHandler(ChangedEvent, value); }
    }
    
    public bool IsLoading
    {
      get { return false; }
    }
    
    /// <summary>
    /// Every mutating member throws NotSupportedException; contents change only through Populate.
    /// </summary>
    public void Insert(int index, ExternalSourceControl item)
    {
      throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
      throw new NotSupportedException();
    }

    public void Add(ExternalSourceControl item)
    {
      throw new NotSupportedException();
    }

    public void Clear()
    {
      throw new NotSupportedException();
    }

    public bool Remove(ExternalSourceControl item)
    {
      throw new NotSupportedException();
    }

    public void CopyTo(ExternalSourceControl[] array, int arrayIndex)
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

    public int IndexOf(ExternalSourceControl item)
    {
      return Read(self => self._backing.IndexOf(item));
    }

    public ExternalSourceControl this[int index]
    {
      get { return Read(self => self._backing[index]); }
      set { throw new NotSupportedException(); }
    }

    public bool Contains(ExternalSourceControl item)
    {
      return Read(self => self._backing.Contains(item));        
    }

    public System.Collections.Generic.IEnumerator<ExternalSourceControl> GetEnumerator()
    {
      return Read(self => self._backing).GetEnumerator();
    }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return Read(self => self._backing).GetEnumerator();
    }
    
    System.Object IDataSource.this[int index] 
    { 
      get { return Read(self => self._backing)[index]; }
    }
    public int
    property_count
    {
      get { return Count; } 
    }
    
    public object 
    subscript_get(int idx)
    {
      return Read(self => 
        {
          // Range check so that an index outside 0 to Count-1 yields null rather than an
          // exception.
          if (idx < 0 || idx >= self._backing.Count)
            return null;
          return self._backing[idx];
        }
      );
    }
    
    /// <summary>
    /// A static event key shared by all ExternalSourceControl list proxies, used for registering
    /// and firing Changed.
    /// </summary>
    private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
  }
