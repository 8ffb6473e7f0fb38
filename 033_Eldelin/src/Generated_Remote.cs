using System;
using System.Collections.Generic;
using Eldelin.Broker;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remote;
using Eldelin.Concurrency;
using Eldelin.Source.Deezer;
using Zalsabex.Broker;
using Eldelin.Broker.Api.Controls;
using Eldelin.Broker.Source.Tunein;
using Eldelin.Broker.Download;
using Eldelin.Broker.Source.Tidal;
using Eldelin.Source;
using Eldelin.Metaqueue;
using Eldelin.Msg.Metadata;
using MusicDb;
using Eldelin.Messaging;
using Eldelin.Broker.Objects;
using Eldelin.Broker.Source;
using Base;
using Eldelin.Broker.Ai;
using Eldelin.Broker.Ai.Srs;
using Eldelin.Broker.Core.Mini;
using Eldelin.Broker.Core.Mini.Settings;
using Eldelin.Broker.Source.Smb;
using Eldelin.Broker.Source.Nfs;
using Eldelin.Broker.Source.Ftp;
using Eldelin.Broker.Ai.Similar;
using Eldelin.Broker.Ai.Similar.NAlgo;
using Eldelin.Broker.Core.Stats;
using Eldelin.Broker.Source.Qobuz;
using Eldelin.Broker.Source.HighResAudio;
using Eldelin.Broker.Ai.Srs.Sources;
using Eldelin.Api;
using Eldelin.Api.Msg;
using Eldelin.Api.Radio;
using Eldelin.Broker.Api.Source;
using Eldelin.Broker.Output.Opend;
using Eldelin.Broker.Output;
using Eldelin.Broker.Messages.Http;
using Eldelin.Broker.Audio;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api.Settings;
using Zalsabex.Broker.Api.Diagnostics;
using Zalsabex.Broker.Api.Power;
using Zalsabex.Broker.Api.HEOS;
using Zalsabex.Broker.Api.Android;
using Zalsabex.Broker.HCServer;
using Zalsabex.Broker.HEOS;
using Zalsabex.Broker.Net;
using Zalsabex.Broker.Diagnostics;
using Zalsabex.Broker.HighResAudio;
using Zalsabex.Broker.NetFilter;
using Zalsabex.Broker.NetFilter.WinDivert;
using Zalsabex.Broker.Listeners;
using Zalsabex.Broker.Nas;
using Broker.Api.GlobalDaemon;
using Eldelin.Broker.Objects.Serialization;
using Eldelin.Broker.Ai.Artwork;
using Zalsabex.Jsonsonos;
using Zalsabex.Jsonsonos.Common;
using Zalsabex.Jsonsonos.Artwork;
using Zalsabex.Jsonsonos.Browse;
using Zalsabex.Broker.Api.Nas;
using Zalsabex.Jsonsonos.Avtransport;
using Eldelin.Broker.Source.Local;
using Eldelin.Broker.Source.Radio;
using Eldelin.Broker.Source.Qobuz.Api;
using Eldelin.Download;
using System.Collections;
using Eldelin.Broker.Core.Mini.Switch;
using Eldelin.Broker.Core.Mini.Logging;

/// <summary>
/// Read-only client view of a server-held list of SourceControl items. Contents change only when
/// the server sends a new list through Populate, and every public mutator throws
/// NotSupportedException.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy, Eldelin.Broker.RemotingThread>, Eldelin.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.SourceControl>, System.Collections.Generic.IList<Eldelin.Broker.Api.SourceControl>, System.Collections.Generic.ICollection<Eldelin.Broker.Api.SourceControl>, System.Collections.Generic.IEnumerable<Eldelin.Broker.Api.SourceControl>, System.Collections.IEnumerable, System.IDataSource
{
  private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
  private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  private System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl> _backing = new System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl>();
  
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy(Eldelin.Broker.Remoting.IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }
  
  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy Copy()
  {
    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy result = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy)this.MemberwiseClone();
    
    _backing = new System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl>(_backing);
    
    return result;
  }
  
  Eldelin.Broker.Remoting.IRemotingContext Eldelin.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get
    {
      return _cx;
    }
  }
  
  long Eldelin.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get
    {
      return _oid;
    }
  }
  
  /// <summary>
  /// Reads a count followed by exactly that many objects, advancing pos past all of them. For
  /// example, a count of 3 means three GetObject reads. A negative count makes the List constructor
  /// throw before anything is replaced.
  /// </summary>
  internal void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    int c = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
    
    // The new list is filled completely before it is assigned, so readers never see a partly
    // decoded list.
    System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl> value = new System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl>(c);
    
    for (int i = 0; i < c; i++)
    {
      Eldelin.Broker.Api.SourceControl temp = (Eldelin.Broker.Api.SourceControl) _cx.GetObject(r, ref pos);
      
      value.Add(temp);
    }
    
    // On the first fill there are no listeners to tell yet, so the list is set without the barrier
    // and without raising Changed.
    if (initial)
    {
      _backing = value;
    }
    else
    {
      // The barrier must come before the swap, and the event must come after it, so that handlers
      // read the new contents.
      WriteBarrier(false);
      
      _backing = value;
      
      // Raised only on updates after the first fill, with this proxy as the source.
      FireEvent(ChangedEvent, (h) => h.Invoke(this));
    }
  }
  
  /// <summary>
  /// This list declares no server events, so any event id is rejected as unknown.
  /// </summary>
  void Eldelin.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    switch (eid)
    {
      default:
        throw new Eldelin.Broker.Remoting.MissingEventException("unknown event id: " + eid);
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
  
  /// <summary>
  /// Always false, because the list is filled from the message before the proxy is handed out.
  /// </summary>
  public bool IsLoading
  {
    get
    {
      return false;
    }
  }
  
  public void Insert(int index, Eldelin.Broker.Api.SourceControl item)
  {
    throw new System.NotSupportedException();
  }
  
  public void RemoveAt(int index)
  {
    throw new System.NotSupportedException();
  }
  
  public void Add(Eldelin.Broker.Api.SourceControl item)
  {
    throw new System.NotSupportedException();
  }
  
  public void Clear()
  {
    throw new System.NotSupportedException();
  }
  
  public bool Remove(Eldelin.Broker.Api.SourceControl item)
  {
    throw new System.NotSupportedException();
  }
  
  /// <summary>
  /// Copies from the list that is current at the time of the call. Array bounds are checked by
  /// List.CopyTo.
  /// </summary>
  public void CopyTo(Eldelin.Broker.Api.SourceControl[] array, int arrayIndex)
  {
    Read<System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl>>((self)=>(self._backing)).CopyTo(array, arrayIndex);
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
  
  public int IndexOf(Eldelin.Broker.Api.SourceControl item)
  {
    return Read<int>((self)=>(self._backing.IndexOf(item)));
  }
  
  public Eldelin.Broker.Api.SourceControl this[int index]
  {
    get
    {
      return Read<Eldelin.Broker.Api.SourceControl>((self)=>(self._backing[index]));
    }
    
    set
    {
      throw new System.NotSupportedException();
    }
  }
  
  public bool Contains(Eldelin.Broker.Api.SourceControl item)
  {
    return Read<bool>((self)=>(self._backing.Contains(item)));
  }
  
  /// <summary>
  /// Populate replaces _backing and never changes the old list in place. An enumeration therefore
  /// walks the list it started with, even if a new one arrives during it.
  /// </summary>
  public System.Collections.Generic.IEnumerator<Eldelin.Broker.Api.SourceControl> GetEnumerator()
  {
    return Read<System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl>>((self)=>(self._backing)).GetEnumerator();
  }
  
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return Read<System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl>>((self)=>(self._backing)).GetEnumerator();
  }
  
  /// <summary>
  /// Unlike subscript_get, an out-of-range index throws here.
  /// </summary>
  System.Object System.IDataSource.this[int index]
  {
    get
    {
      return Read<System.Collections.Generic.List<Eldelin.Broker.Api.SourceControl>>((self)=>(self._backing))[index];
    }
  }
  
  public int property_count
  {
    get
    {
      return this.Count;
    }
  }
  
  /// <summary>
  /// Returns null instead of throwing when the index is outside 0..Count-1. For example, idx -1 or
  /// idx == Count gives null.
  /// </summary>
  public object subscript_get(int idx)
  {
    return Read<object>((self) => { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; } );
  }
}

/// <summary>
/// Read-only client view of a server-held list of ints. It follows the same rules as the
/// SourceControl list, except that each element is a plain integer read from the message.
/// </summary>
public class Eldelin_Broker_Api_DataList__int___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__int___Proxy, Eldelin.Broker.RemotingThread>, Eldelin.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.DataList<int>, System.Collections.Generic.IList<int>, System.Collections.Generic.ICollection<int>, System.Collections.Generic.IEnumerable<int>, System.Collections.IEnumerable, System.IDataSource
{
  private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
  private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  private System.Collections.Generic.List<int> _backing = new System.Collections.Generic.List<int>();
  
  internal Eldelin_Broker_Api_DataList__int___Proxy(Eldelin.Broker.Remoting.IRemotingContext cx, long oid)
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
  
  Eldelin.Broker.Remoting.IRemotingContext Eldelin.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get
    {
      return _cx;
    }
  }
  
  long Eldelin.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get
    {
      return _oid;
    }
  }
  
  /// <summary>
  /// Reads a count and then that many integers, advancing pos past all of them. For example, a
  /// count of 2 means two further ReadInteger calls. A negative count makes the List constructor
  /// throw before _backing is touched.
  /// </summary>
  internal void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    int c = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
    
    // The new list is built fully before the swap, so readers see either the old list or the new
    // one, never a mix.
    System.Collections.Generic.List<int> value = new System.Collections.Generic.List<int>(c);
    
    for (int i = 0; i < c; i++)
    {
      int temp = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
      
      value.Add(temp);
    }
    
    // The first fill happens before anyone can subscribe, so it skips the barrier and the Changed
    // event.
    if (initial)
    {
      _backing = value;
    }
    else
    {
      // The barrier comes before the assignment and the event after it, so handlers observe the
      // new list.
      WriteBarrier(false);
      
      _backing = value;
      
      FireEvent(ChangedEvent, (h) => h.Invoke(this));
    }
  }
  
  /// <summary>
  /// No server events exist for this list, so every id ends in MissingEventException.
  /// </summary>
  void Eldelin.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    switch (eid)
    {
      default:
        throw new Eldelin.Broker.Remoting.MissingEventException("unknown event id: " + eid);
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
  
  /// <summary>
  /// Always false, because the contents arrive with the message that creates the proxy.
  /// </summary>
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
  
  /// <summary>
  /// Copies from the list current at the time of the call. Bounds errors come from List.CopyTo.
  /// </summary>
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
  
  /// <summary>
  /// The list is replaced on update and never changed in place, so the enumerator keeps walking the
  /// list it was created on.
  /// </summary>
  public System.Collections.Generic.IEnumerator<int> GetEnumerator()
  {
    return Read<System.Collections.Generic.List<int>>((self)=>(self._backing)).GetEnumerator();
  }
  
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return Read<System.Collections.Generic.List<int>>((self)=>(self._backing)).GetEnumerator();
  }
  
  /// <summary>
  /// Throws for an out-of-range index, while subscript_get returns null instead.
  /// </summary>
  System.Object System.IDataSource.this[int index]
  {
    get
    {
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
  
  /// <summary>
  /// Any idx below 0 or at or above Count gives null, and a valid idx gives the boxed int.
  /// </summary>
  public object subscript_get(int idx)
  {
    return Read<object>((self) => { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; } );
  }
}
