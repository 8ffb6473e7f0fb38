  /*
   * Two read-only list proxies mirror a remote DataList, one holding LocalizedDescriptionText
   * items and one holding AutocompleteResult items, each tied to a remoting context and an object
   * id. The list contents arrive only through Populate, which decodes a count and then that many
   * objects from a byte buffer and swaps in a new backing list. Reads go through the SharedObject
   * base's Read call. A non-initial Populate calls WriteBarrier before the swap and then raises
   * the IDataSource Changed event. Every mutating list member throws NotSupportedException, and no
   * remote event id is accepted.
   */
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Eldelin.Concurrency;
  using Eldelin.Msg.Metadata;
  using Eldelin.Broker;
  using Zalsabex.Broker.Api;
  using Zalsabex.Broker.Remoting;
  using MusicDb;
  using MusicDb;
  using Base;

  /// <summary>
  /// Proxy for a remote DataList of LocalizedDescriptionText; it holds no data of its own until
  /// Populate has run.
  /// </summary>
  public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LocalizedDescriptionText___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LocalizedDescriptionText___Proxy,Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LocalizedDescriptionText>, IList<Zalsabex.Broker.Api.LocalizedDescriptionText>, ICollection<Zalsabex.Broker.Api.LocalizedDescriptionText>, IEnumerable<Zalsabex.Broker.Api.LocalizedDescriptionText>, IEnumerable, IDataSource 
  {
    /// <summary>
    /// Context used to decode the list items, exposed through IReferenceTypeProxy together with the
    /// object id.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LocalizedDescriptionText___Proxy(IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    /// <summary>
    /// Starts empty, so Count is 0 and subscript_get returns null for any index before the first
    /// Populate.
    /// </summary>
    List<Zalsabex.Broker.Api.LocalizedDescriptionText> _backing = new List<Zalsabex.Broker.Api.LocalizedDescriptionText>();

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LocalizedDescriptionText___Proxy Copy() {  Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LocalizedDescriptionText___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_LocalizedDescriptionText___Proxy)MemberwiseClone();  _backing = new List<Zalsabex.Broker.Api.LocalizedDescriptionText>(_backing);  return h;  }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// The props argument is not read here. Example: if the buffer's integer is 3, GetObject is
    /// called three times, each call moving pos on, so pos ends just past the third item; a count
    /// of 0 yields an empty list. The new list is built in full before it is assigned, so an
    /// exception from GetObject leaves the old contents in place.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
      int _eldelin_count = RemotingUtils.ReadInteger(r,ref pos);
      List<Zalsabex.Broker.Api.LocalizedDescriptionText> _eldelin_result = new List<Zalsabex.Broker.Api.LocalizedDescriptionText>(_eldelin_count); for (int _i = 0; _i<_eldelin_count; _i++) { Zalsabex.Broker.Api.LocalizedDescriptionText item = (Zalsabex.Broker.Api.LocalizedDescriptionText)_cx.GetObject(r,ref pos); _eldelin_result.Add(item); } 
      // The initial fill skips the write barrier and raises no Changed event. A later fill does
      // both, even when the new list is empty.
      if (initial) { _backing = _eldelin_result; }
      else 
      {
        // The list reference is replaced rather than edited, so an enumerator already handed out
        // by GetEnumerator keeps walking the old items.
        WriteBarrier(false); _backing = _eldelin_result;
        FireEvent<DataSourceChangedDelegate>(ChangedEvent,h=>h(this)); 
      }
    }

    /// <summary>
    /// This list type has no remote events, so any id, including 0, ends in MissingEventException.
    /// </summary>
    void  IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      throw new MissingEventException("unknown event id: " + eid);
    }

    /// <summary>
    /// The field is static, so every instance of this class passes the same Event object to
    /// AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate IDataSource.Changed { add { base.AddHandler<DataSourceChangedDelegate>(ChangedEvent, value); } remove { base.RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); } }

    /// <summary>
    /// Always false; this proxy has no loading phase.
    /// </summary>
    public bool IsLoading { get { return false; } }

    /// <summary>
    /// The proxy only mirrors the remote list, so these five mutators and the indexer setter throw
    /// NotSupportedException, matching IsReadOnly being true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.LocalizedDescriptionText item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.LocalizedDescriptionText item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(Zalsabex.Broker.Api.LocalizedDescriptionText item) { throw new NotSupportedException(); }

    public void CopyTo(Zalsabex.Broker.Api.LocalizedDescriptionText[] array, int arrayIndex) { base.Read<List<Zalsabex.Broker.Api.LocalizedDescriptionText>>(self => self._backing).CopyTo(array,arrayIndex); }
    public int Count { get { return base.Read<int>(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }

    public int IndexOf(Zalsabex.Broker.Api.LocalizedDescriptionText item) { return base.Read<int>(self => self._backing.IndexOf(item)); }
    /// <summary>
    /// An out-of-range index throws from List, unlike subscript_get, which returns null.
    /// </summary>
    public Zalsabex.Broker.Api.LocalizedDescriptionText this[int index] { get { return base.Read<Zalsabex.Broker.Api.LocalizedDescriptionText>(self => self._backing[index]); } set { throw new NotSupportedException(); }}
    public bool Contains(Zalsabex.Broker.Api.LocalizedDescriptionText item) { return base.Read<bool>(self => self._backing.Contains(item)); }
    public IEnumerator<Zalsabex.Broker.Api.LocalizedDescriptionText> GetEnumerator() { return base.Read<List<Zalsabex.Broker.Api.LocalizedDescriptionText>>(self => self._backing).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return base.Read<List<Zalsabex.Broker.Api.LocalizedDescriptionText>>(self => self._backing).GetEnumerator(); }
    /// <summary>
    /// Only fetching the list reference runs inside Read. The indexing runs afterwards on that
    /// reference, and a bad index throws.
    /// </summary>
    object IDataSource.this[int index] { get { return base.Read<List<Zalsabex.Broker.Api.LocalizedDescriptionText>>(self => self._backing)[index]; } }
    public int property_count { get { return Count; } }
    /// <summary>
    /// Bounds are checked inside the Read call against the same list that is indexed. For a 2-item
    /// list, idx 2 or -1 gives null instead of an exception.
    /// </summary>
    public object subscript_get(int idx) 
    {
        return Read<object>(self =>
            {
              if (idx < 0 || idx >= self._backing.Count) return null;
              else return self._backing[idx];
            }
          );
    }
  }

  /// <summary>
  /// Same proxy shape as the one above, for a remote DataList of AutocompleteResult items.
  /// </summary>
  public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutocompleteResult___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutocompleteResult___Proxy,Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutocompleteResult>, IList<Zalsabex.Broker.Api.AutocompleteResult>, ICollection<Zalsabex.Broker.Api.AutocompleteResult>, IEnumerable<Zalsabex.Broker.Api.AutocompleteResult>, IEnumerable, IDataSource 
  {
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutocompleteResult___Proxy(IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    List<Zalsabex.Broker.Api.AutocompleteResult> _backing = new List<Zalsabex.Broker.Api.AutocompleteResult>();

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutocompleteResult___Proxy Copy() {  Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutocompleteResult___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutocompleteResult___Proxy)MemberwiseClone();  _backing = new List<Zalsabex.Broker.Api.AutocompleteResult>(_backing);  return h;  }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Reads the count, then decodes that many AutocompleteResult objects through the context. A
    /// negative count makes the List constructor throw ArgumentOutOfRangeException before any item
    /// is read.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
      int _eldelin_count = RemotingUtils.ReadInteger(r,ref pos);
      List<Zalsabex.Broker.Api.AutocompleteResult> _eldelin_result = new List<Zalsabex.Broker.Api.AutocompleteResult>(_eldelin_count); for (int _i = 0; _i<_eldelin_count; _i++) { Zalsabex.Broker.Api.AutocompleteResult item = (Zalsabex.Broker.Api.AutocompleteResult)_cx.GetObject(r,ref pos); _eldelin_result.Add(item); } 
      if (initial) { _backing = _eldelin_result; }
      else 
      {
        // The barrier comes first, then the reference swap, then Changed is fired with this proxy
        // as its argument.
        WriteBarrier(false); _backing = _eldelin_result;
        FireEvent<DataSourceChangedDelegate>(ChangedEvent,h=>h(this)); 
      }
    }

    /// <summary>
    /// Every event id is rejected with MissingEventException.
    /// </summary>
    void  IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      throw new MissingEventException("unknown event id: " + eid);
    }

    private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate IDataSource.Changed { add { base.AddHandler<DataSourceChangedDelegate>(ChangedEvent, value); } remove { base.RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); } }

    public bool IsLoading { get { return false; } }

    /// <summary>
    /// Read-only mirror: these mutators throw NotSupportedException.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.AutocompleteResult item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.AutocompleteResult item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(Zalsabex.Broker.Api.AutocompleteResult item) { throw new NotSupportedException(); }

    public void CopyTo(Zalsabex.Broker.Api.AutocompleteResult[] array, int arrayIndex) { base.Read<List<Zalsabex.Broker.Api.AutocompleteResult>>(self => self._backing).CopyTo(array,arrayIndex); }
    public int Count { get { return base.Read<int>(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }

    public int IndexOf(Zalsabex.Broker.Api.AutocompleteResult item) { return base.Read<int>(self => self._backing.IndexOf(item)); }
    public Zalsabex.Broker.Api.AutocompleteResult this[int index] { get { return base.Read<Zalsabex.Broker.Api.AutocompleteResult>(self => self._backing[index]); } set { throw new NotSupportedException(); }}
    public bool Contains(Zalsabex.Broker.Api.AutocompleteResult item) { return base.Read<bool>(self => self._backing.Contains(item)); }
    public IEnumerator<Zalsabex.Broker.Api.AutocompleteResult> GetEnumerator() { return base.Read<List<Zalsabex.Broker.Api.AutocompleteResult>>(self => self._backing).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return base.Read<List<Zalsabex.Broker.Api.AutocompleteResult>>(self => self._backing).GetEnumerator(); }
    object IDataSource.this[int index] { get { return base.Read<List<Zalsabex.Broker.Api.AutocompleteResult>>(self => self._backing)[index]; } }
    public int property_count { get { return Count; } }
    /// <summary>
    /// Returns null rather than throwing when idx is outside 0..Count-1.
    /// </summary>
    public object subscript_get(int idx) 
    {
        return Read<object>(self =>
            {
              if (idx < 0 || idx >= self._backing.Count) return null;
              else return self._backing[idx];
            }
          );
    }
  }
