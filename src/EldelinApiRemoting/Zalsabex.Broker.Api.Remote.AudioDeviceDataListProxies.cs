/*
 * Two read-only list proxies, one per audio device type, mirror a remote list whose contents
 * arrive as serialized updates. Populate decodes a count followed by that many object references
 * through the remoting context, then swaps the whole backing list in one assignment. After the
 * first fill, each swap also raises the Changed event. Reads go through Read on the shared-object
 * base, and every mutating list member throws NotSupportedException. Both classes have the same
 * shape and differ only in element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

[System.Reflection.Obfuscation(Exclude=true)]

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<SongcastDirectAudioDevice>
{
  /// <summary>
  /// Resolves the object references inside each update into element instances.
  /// </summary>
  private readonly IRemotingContext _cx;
  /// <summary>
  /// Identifier of the remote list this proxy stands for, exposed through IReferenceTypeProxy.
  /// </summary>
  private readonly long _oid;

  /// <summary>
  /// Populate replaces this list as a whole and never edits it in place, so an enumerator or CopyTo
  /// result taken earlier keeps the older contents.
  /// </summary>
  private List<SongcastDirectAudioDevice> _backing = new List<SongcastDirectAudioDevice>();

  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Proxy(IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Proxy Copy()
  {
    var that = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Proxy)MemberwiseClone();
    this._backing = new List<SongcastDirectAudioDevice>(this._backing);
    return that;
  }

  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  /// <summary>
  /// Reads a count and then that many objects from r, advancing pos past all of them. For a count
  /// of 2, GetObject is called twice and pos ends just after the second object.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    var sn = RemotingUtils.ReadInteger(r, ref pos);
    var rv = new List<SongcastDirectAudioDevice>(sn);
    for (int i = 0; i < sn; i++)
    {
        var t = (SongcastDirectAudioDevice)_cx.GetObject(r, ref pos);
        rv.Add(t);
    }
    // The first fill swaps the list in silently. Later fills call WriteBarrier before the swap and
    // fire Changed with this proxy after it.
    if (initial)
    {
      _backing = rv;
    }
    else
    {
      WriteBarrier(false);
      _backing = rv;
      FireEvent(ChangedEvent, h => h(this));
    }
  }

  /// <summary>
  /// The list has no remote events of its own, so any event id is rejected.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    throw new MissingEventException("unknown event id: " + eid);
  }


  event DataSourceChangedDelegate IDataSource.Changed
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
  /// Because this is static, it is the one key under which every instance of this class stores its
  /// Changed handlers through AddHandler and RemoveHandler.
  /// </summary>
  private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

  public bool IsLoading {get { return false;}}
  /// <summary>
  /// Contents change only through Populate, so each mutator here throws.
  /// </summary>
  public void Insert(int index, SongcastDirectAudioDevice item) 
  {
    throw new NotSupportedException();
  }
  public void RemoveAt(int index) 
  {
    throw new NotSupportedException();
  }
  public void Add(SongcastDirectAudioDevice item) 
  {
    throw new NotSupportedException();
  }
  public void Clear() 
  {
    throw new NotSupportedException();
  }
  public bool Remove(SongcastDirectAudioDevice item) 
  {
    throw new NotSupportedException();
  }
  public void CopyTo(SongcastDirectAudioDevice[] array, int arrayIndex) 
  {
    Read(self => self._backing).CopyTo(array, arrayIndex);
  }
  public int Count 
  {
    get { return Read(self => self._backing.Count); }
  }
  public bool IsReadOnly {get { return true; }}
  public int IndexOf(SongcastDirectAudioDevice item)
  {
    return Read(self => self._backing.IndexOf(item));
  }
  public SongcastDirectAudioDevice this[int index]
  {
    get { return Read(self => self._backing[index]); }
    set { throw new NotSupportedException(); }
  }
  public bool Contains(SongcastDirectAudioDevice item)
  {
    return Read(self => self._backing.Contains(item));
  }
  public IEnumerator<SongcastDirectAudioDevice> GetEnumerator()
  {
    return Read(self => self._backing).GetEnumerator();
  }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return Read(self => self._backing).GetEnumerator();
  }

  /// <summary>
  /// The list is fetched inside Read but indexed after it, so an out-of-range index throws from
  /// List instead of returning null.
  /// </summary>
  object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

  public int property_count { get { return Count; } }
  /// <summary>
  /// Unlike the indexers, an out-of-range index returns null. With 3 elements, idx 3 or -1 yields
  /// null instead of throwing.
  /// </summary>
  public object subscript_get(int idx)
  {
    return Read<object>(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]);
  }
}

[System.Reflection.Obfuscation(Exclude=true)]

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<TelnorexAudioDevice>
{
  private readonly IRemotingContext _cx;
  private readonly long _oid;

  /// <summary>
  /// As in the first class, Populate swaps this list whole and never edits it in place.
  /// </summary>
  private List<TelnorexAudioDevice> _backing = new List<TelnorexAudioDevice>();

  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Proxy(IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Proxy Copy()
  {
    var that = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Proxy)MemberwiseClone();
    this._backing = new List<TelnorexAudioDevice>(this._backing);
    return that;
  }

  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  /// <summary>
  /// Decodes the same way as the first class: a count, then that many objects resolved through _cx,
  /// each cast to TelnorexAudioDevice. The cast throws InvalidCastException if a decoded object is
  /// of another type.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    var sn = RemotingUtils.ReadInteger(r, ref pos);
    var rv = new List<TelnorexAudioDevice>(sn);
    for (int i = 0; i < sn; i++)
    {
        var t = (TelnorexAudioDevice)_cx.GetObject(r, ref pos);
        rv.Add(t);
    }
    // Only non-initial updates pass the write barrier and raise Changed.
    if (initial)
    {
      _backing = rv;
    }
    else
    {
      WriteBarrier(false);
      _backing = rv;
      FireEvent(ChangedEvent, h => h(this));
    }
  }

  /// <summary>
  /// Every event id throws MissingEventException, with the id in the message.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    throw new MissingEventException("unknown event id: " + eid);
  }


  event DataSourceChangedDelegate IDataSource.Changed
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
  /// One static key, shared by all instances of this class, for their Changed handlers.
  /// </summary>
  private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

  public bool IsLoading {get { return false;}}
  public void Insert(int index, TelnorexAudioDevice item) 
  {
    throw new NotSupportedException();
  }
  public void RemoveAt(int index) 
  {
    throw new NotSupportedException();
  }
  public void Add(TelnorexAudioDevice item) 
  {
    throw new NotSupportedException();
  }
  public void Clear() 
  {
    throw new NotSupportedException();
  }
  public bool Remove(TelnorexAudioDevice item) 
  {
    throw new NotSupportedException();
  }
  public void CopyTo(TelnorexAudioDevice[] array, int arrayIndex) 
  {
    Read(self => self._backing).CopyTo(array, arrayIndex);
  }
  public int Count 
  {
    get { return Read(self => self._backing.Count); }
  }
  /// <summary>
  /// Reports read-only, matching the mutators above that throw NotSupportedException.
  /// </summary>
  public bool IsReadOnly {get { return true; }}
  public int IndexOf(TelnorexAudioDevice item)
  {
    return Read(self => self._backing.IndexOf(item));
  }
  public TelnorexAudioDevice this[int index]
  {
    get { return Read(self => self._backing[index]); }
    set { throw new NotSupportedException(); }
  }
  public bool Contains(TelnorexAudioDevice item)
  {
    return Read(self => self._backing.Contains(item));
  }
  public IEnumerator<TelnorexAudioDevice> GetEnumerator()
  {
    return Read(self => self._backing).GetEnumerator();
  }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return Read(self => self._backing).GetEnumerator();
  }

  /// <summary>
  /// Indexing happens outside Read, so a bad index throws from List instead of returning null.
  /// </summary>
  object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

  public int property_count { get { return Count; } }
  /// <summary>
  /// Returns null for idx outside 0 to Count-1, for example idx 5 with 2 elements.
  /// </summary>
  public object subscript_get(int idx)
  {
    return Read<object>(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]);
  }
}
