/*
 * Two read-only list proxies, one of RelatedUrl items and one of PlaylistFolder items, mirror a
 * remote list identified by a context and an object id. Populate decodes a count followed by that
 * many objects from a byte buffer and builds a new list before swapping it into the backing field.
 * On a non-initial load it calls WriteBarrier first and then fires the shared Changed event. All
 * read members go through Read with a lambda over the instance, while every mutating IList member
 * throws NotSupportedException. Both classes have the same layout and differ only in item type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;


public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<global::Zalsabex.Broker.Api.RelatedUrl>, IList<global::Zalsabex.Broker.Api.RelatedUrl>, ICollection<global::Zalsabex.Broker.Api.RelatedUrl>, IEnumerable<global::Zalsabex.Broker.Api.RelatedUrl>, System.Collections.IEnumerable, IDataSource
{
    /// <summary>
    /// This one static Event instance is the key passed to AddHandler, RemoveHandler and FireEvent
    /// for the Changed event of every instance of this class.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

    readonly IRemotingContext _cx;
 readonly long _oid;
 /// <summary>
 /// Starts empty, so Count is 0 and enumeration yields nothing until Populate runs; the list stored
 /// here is replaced as a whole and never edited in place.
 /// </summary>
 List<global::Zalsabex.Broker.Api.RelatedUrl> _backing = new List<global::Zalsabex.Broker.Api.RelatedUrl>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Proxy)MemberwiseClone();
        _backing = new List<global::Zalsabex.Broker.Api.RelatedUrl>(_backing);
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Wire layout is an integer count, then that many objects, each decoded by the context's
    /// GetObject, with pos advanced past everything consumed. For a count of 2, GetObject runs
    /// twice and the new list holds both items in wire order. A negative count makes the List
    /// constructor throw ArgumentOutOfRangeException before any item is read. Because the new list
    /// is complete before it is assigned, a throw during decoding leaves the old contents in place.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var c0 = RemotingUtils.ReadInteger(r, ref pos);
        var p0 = new List<global::Zalsabex.Broker.Api.RelatedUrl>(c0);
        for(int _j = 0; _j < c0; _j++)
        {
            var _i = (global::Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
            p0.Add(_i);
        }
        // The initial load stores the list without the barrier or the Changed event; later loads,
        // including one with a count of 0, replace the contents and notify handlers.
        if (initial)
        {
            _backing = p0;
            return;
        }
        // WriteBarrier runs before the swap and the event after it, so handlers see the new
        // contents.
        WriteBarrier(false);
        _backing = p0;
        FireEvent(ChangedEvent, h => h(this));
    }

      /// <summary>
      /// No event ids are handled, so any notification for this object throws MissingEventException
      /// carrying the id.
      /// </summary>
      void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      throw new MissingEventException("unknown event id: " + eid);
    }
 #region DataList<RelatedUrl>
 #region Local Events
  event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
 #endregion

  /// <summary>
  /// Always false, because the contents arrive whole through Populate rather than piece by piece.
  /// </summary>
  public bool IsLoading { get { return false; } }

 #region IList<RelatedUrl>
  public void Insert(int index, global::Zalsabex.Broker.Api.RelatedUrl item) { throw new NotSupportedException(); }
  public void RemoveAt(int index) { throw new NotSupportedException(); }
 #endregion
 #region ICollection<RelatedUrl>
  public void Add(global::Zalsabex.Broker.Api.RelatedUrl item) { throw new NotSupportedException(); }
  public void Clear() { throw new NotSupportedException(); }
  public bool Remove(global::Zalsabex.Broker.Api.RelatedUrl item) { throw new NotSupportedException(); }
  /// <summary>
  /// Follows List.CopyTo rules: a null array, or an arrayIndex that leaves too little room for
  /// Count items, throws.
  /// </summary>
  public void CopyTo(global::Zalsabex.Broker.Api.RelatedUrl[] array, int arrayIndex) { Read(q => q._backing).CopyTo(array, arrayIndex); }
  public int Count { get { return Read(q => q._backing.Count); } }
  /// <summary>
  /// True matches the mutators above, all of which throw NotSupportedException.
  /// </summary>
  public bool IsReadOnly { get { return true; } }
 #endregion
 #region IList<RelatedUrl>
  public int IndexOf(global::Zalsabex.Broker.Api.RelatedUrl item) { return Read(q => q._backing.IndexOf(item)); }
  /// <summary>
  /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from List, unlike
  /// subscript_get below.
  /// </summary>
  public global::Zalsabex.Broker.Api.RelatedUrl this[int index] { get { return Read(q => q._backing[index]); } set { throw new NotSupportedException(); } }
 #endregion
 #region ICollection<RelatedUrl>
  public bool Contains(global::Zalsabex.Broker.Api.RelatedUrl item) { return Read(q => q._backing.Contains(item)); }
 #endregion
 #region IEnumerable<RelatedUrl>

  /// <summary>
  /// The enumerator walks the list fetched at call time; a later Populate assigns a new list, so an
  /// enumeration already under way keeps running over the old one instead of failing.
  /// </summary>
  public IEnumerator<global::Zalsabex.Broker.Api.RelatedUrl> GetEnumerator() { return Read(q => q._backing).GetEnumerator(); }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(q => q._backing).GetEnumerator(); }

 #endregion
 #region DataSource

  object IDataSource.this[int index] { get { return Read(q => q._backing)[index]; } }

 #endregion
 #region DataSource

 public int property_count { get { return Count; } }
 /// <summary>
 /// Range-checked read: with 3 items, idx 1 returns the second item, while idx -1 or 3 returns null
 /// instead of throwing.
 /// </summary>
 public object subscript_get(int idx) { return Read<object>(self => { if (idx < 0 || idx >= self._backing.Count) return null; else return self._backing[idx]; }); }

 #endregion
 #endregion
}

/// <summary>
/// Same structure as the RelatedUrl proxy above, holding PlaylistFolder items decoded through the
/// remoting context.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PlaylistFolder___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PlaylistFolder___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<global::Zalsabex.Broker.Api.PlaylistFolder>, IList<global::Zalsabex.Broker.Api.PlaylistFolder>, ICollection<global::Zalsabex.Broker.Api.PlaylistFolder>, IEnumerable<global::Zalsabex.Broker.Api.PlaylistFolder>, System.Collections.IEnumerable, IDataSource
{
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

    readonly IRemotingContext _cx;
 readonly long _oid;
 List<global::Zalsabex.Broker.Api.PlaylistFolder> _backing = new List<global::Zalsabex.Broker.Api.PlaylistFolder>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PlaylistFolder___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PlaylistFolder___Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PlaylistFolder___Proxy)MemberwiseClone();
        _backing = new List<global::Zalsabex.Broker.Api.PlaylistFolder>(_backing);
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// If GetObject throws, or an object fails the cast to PlaylistFolder, _backing keeps its
    /// previous list, since the assignment happens only after the loop finishes.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var c0 = RemotingUtils.ReadInteger(r, ref pos);
        var p0 = new List<global::Zalsabex.Broker.Api.PlaylistFolder>(c0);
        for(int _j = 0; _j < c0; _j++)
        {
            var _i = (global::Zalsabex.Broker.Api.PlaylistFolder)_cx.GetObject(r, ref pos);
            p0.Add(_i);
        }
        // Skips WriteBarrier and the event on the first load; any later load fires Changed even
        // when the new list is empty.
        if (initial)
        {
            _backing = p0;
            return;
        }
        WriteBarrier(false);
        _backing = p0;
        FireEvent(ChangedEvent, h => h(this));
    }

      /// <summary>
      /// Any event id throws, because this proxy defines no remote events.
      /// </summary>
      void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      throw new MissingEventException("unknown event id: " + eid);
    }
 #region DataList<PlaylistFolder>
 #region Local Events
  event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
 #endregion

  public bool IsLoading { get { return false; } }

 #region IList<PlaylistFolder>
  public void Insert(int index, global::Zalsabex.Broker.Api.PlaylistFolder item) { throw new NotSupportedException(); }
  public void RemoveAt(int index) { throw new NotSupportedException(); }
 #endregion
 #region ICollection<PlaylistFolder>
  public void Add(global::Zalsabex.Broker.Api.PlaylistFolder item) { throw new NotSupportedException(); }
  public void Clear() { throw new NotSupportedException(); }
  public bool Remove(global::Zalsabex.Broker.Api.PlaylistFolder item) { throw new NotSupportedException(); }
  public void CopyTo(global::Zalsabex.Broker.Api.PlaylistFolder[] array, int arrayIndex) { Read(q => q._backing).CopyTo(array, arrayIndex); }
  public int Count { get { return Read(q => q._backing.Count); } }
  public bool IsReadOnly { get { return true; } }
 #endregion
 #region IList<PlaylistFolder>
  public int IndexOf(global::Zalsabex.Broker.Api.PlaylistFolder item) { return Read(q => q._backing.IndexOf(item)); }
  /// <summary>
  /// The setter throws like the other mutators; the getter throws from List on a bad index.
  /// </summary>
  public global::Zalsabex.Broker.Api.PlaylistFolder this[int index] { get { return Read(q => q._backing[index]); } set { throw new NotSupportedException(); } }
 #endregion
 #region ICollection<PlaylistFolder>
  public bool Contains(global::Zalsabex.Broker.Api.PlaylistFolder item) { return Read(q => q._backing.Contains(item)); }
 #endregion
 #region IEnumerable<PlaylistFolder>

  /// <summary>
  /// Enumerates a snapshot reference, so a concurrent Populate does not disturb an enumeration
  /// already in progress.
  /// </summary>
  public IEnumerator<global::Zalsabex.Broker.Api.PlaylistFolder> GetEnumerator() { return Read(q => q._backing).GetEnumerator(); }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(q => q._backing).GetEnumerator(); }

 #endregion
 #region DataSource

  /// <summary>
  /// Unlike subscript_get, this indexer does not range-check, so a bad index throws from List.
  /// </summary>
  object IDataSource.this[int index] { get { return Read(q => q._backing)[index]; } }

 #endregion
 #region DataSource

 public int property_count { get { return Count; } }
 /// <summary>
 /// Returns null for any index outside 0 to Count-1; with an empty list, every index gives null.
 /// </summary>
 public object subscript_get(int idx) { return Read<object>(self => { if (idx < 0 || idx >= self._backing.Count) return null; else return self._backing[idx]; }); }

 #endregion
 #endregion
}
