/*
 * Mirrors a remote genre object on the client side. Populate decodes a byte buffer of tagged field
 * values into private backing fields, and the explicit interface getters hand those cached values
 * out through Read. A first Populate (initial true) fills the fields without raising anything; a
 * later Populate clears every field first, refills it and then raises the Changed event. Server
 * notifications arrive through NotifyEvent, which turns event id 141 into the Deleted event.
 * Destroy posts a remote call that carries the object id.
 */
using System;
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
/// <summary>
/// _cx and _oid identify the remote counterpart; every other instance field is a cache that only
/// Populate and Reset write.
/// </summary>
public class Eldelin_Broker_Api_Genre_Proxy : SharedObject<Eldelin_Broker_Api_Genre_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Genre, Zalsabex.Broker.Api.GenreLite
{
  readonly IRemotingContext _cx;
  readonly long _oid;

  /*----------------------------------------------------------------------------*/
  
  /*----------------------------------------------------------------------------*/
  
  Nullable<int> _backing__Eldelin_Broker_Api_Genre_albumcount;
  Nullable<int> _backing__Eldelin_Broker_Api_Genre_mainperformercount;
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> _backing__Eldelin_Broker_Api_Genre_sampleperformers;
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> _backing__Eldelin_Broker_Api_Genre_samplealbums;
  string _backing__Eldelin_Broker_Api_Genre_description;
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre> _backing__Eldelin_Broker_Api_Genre_subgenres;
  Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Genre_image;
  string _backing__Eldelin_Broker_Api_GenreLite_name;
  bool _backing__Eldelin_Broker_Api_GenreLite_isavailable;
  bool _backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre;
  Zalsabex.Broker.Api.GenreLite _backing__Eldelin_Broker_Api_GenreLite_parent;
  int _backing__Eldelin_Broker_Api_GenreLite_level;
  int _backing__Eldelin_Broker_Api_GenreLite_subgenrecount;
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> _backing__Eldelin_Broker_Api_GenreLite_tags;

  /*----------------------------------------------------------------------------*/
  
  internal Eldelin_Broker_Api_Genre_Proxy(IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }
  
  /// <summary>
  /// MemberwiseClone is shallow: the copy shares _cx, _oid and the same list, image and parent
  /// references instead of duplicating them.
  /// </summary>
  protected override Eldelin_Broker_Api_Genre_Proxy Copy() {
    var copy = (Eldelin_Broker_Api_Genre_Proxy)MemberwiseClone();
    
    
    return copy;
  }

  /*----------------------------------------------------------------------------*/
  
  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  /*----------------------------------------------------------------------------*/
  
  internal void Reset() {
    
    
    
    // Clearing matters because Populate assigns only the fields present in the buffer. Without it,
    // a field left out of an update would keep its old value.
    _backing__Eldelin_Broker_Api_Genre_albumcount = default(Nullable<int>);
    _backing__Eldelin_Broker_Api_Genre_mainperformercount = default(Nullable<int>);
    _backing__Eldelin_Broker_Api_Genre_sampleperformers = null;
    _backing__Eldelin_Broker_Api_Genre_samplealbums = null;
    _backing__Eldelin_Broker_Api_Genre_description = null;
    _backing__Eldelin_Broker_Api_Genre_subgenres = null;
    _backing__Eldelin_Broker_Api_Genre_image = null;
    
    _backing__Eldelin_Broker_Api_GenreLite_name = null;
    _backing__Eldelin_Broker_Api_GenreLite_isavailable = default(bool);
    _backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre = default(bool);
    _backing__Eldelin_Broker_Api_GenreLite_parent = null;
    _backing__Eldelin_Broker_Api_GenreLite_level = default(int);
    _backing__Eldelin_Broker_Api_GenreLite_subgenrecount = default(int);
    _backing__Eldelin_Broker_Api_GenreLite_tags = null;
  }
  
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    // An update runs WriteBarrier(false) and then Reset before any field is decoded. The initial
    // fill runs neither call.
    if (!initial) {
      WriteBarrier(false);
      Reset();
    }
	
    int fid;
    // Reads field ids until it meets a 0 id. Each id indexes props, and the mapped LocalId, not
    // the wire id, picks the backing field. Example: ids 5, 2, 0, where props[5].LocalId is 8 and
    // props[2].LocalId is 99, set the name, skip the second value through f.Skip, then stop. An id
    // past the end of props throws IndexOutOfRangeException.
    while ((fid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var f = props[fid];
      
      switch(f.LocalId) {
        
        case 1:
        _backing__Eldelin_Broker_Api_Genre_albumcount = RemotingUtils.ReadOptionalInteger(r, ref pos);
        break;
        
        case 2:
        _backing__Eldelin_Broker_Api_Genre_mainperformercount = RemotingUtils.ReadOptionalInteger(r, ref pos);
        break;
        
        case 3:
        // Object-valued fields come from _cx.GetObject and are cast to the declared type; an
        // object of another type throws InvalidCastException.
        _backing__Eldelin_Broker_Api_Genre_sampleperformers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
        break;
        
        case 4:
        _backing__Eldelin_Broker_Api_Genre_samplealbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
        break;
        
        case 5:
        _backing__Eldelin_Broker_Api_Genre_description = RemotingUtils.ReadString(r, ref pos);
        break;
        
        case 6:
        _backing__Eldelin_Broker_Api_Genre_subgenres = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre>)_cx.GetObject(r, ref pos);
        break;
        
        case 7:
        _backing__Eldelin_Broker_Api_Genre_image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
        break;
        
        case 8:
        _backing__Eldelin_Broker_Api_GenreLite_name = RemotingUtils.ReadString(r, ref pos);
        break;
        
        case 9:
        _backing__Eldelin_Broker_Api_GenreLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
        break;
        
        case 10:
        _backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre = RemotingUtils.ReadBoolean(r, ref pos);
        break;
        
        case 11:
        _backing__Eldelin_Broker_Api_GenreLite_parent = (Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
        break;
        
        case 12:
        _backing__Eldelin_Broker_Api_GenreLite_level = RemotingUtils.ReadInteger(r, ref pos);
        break;
        
        case 13:
        _backing__Eldelin_Broker_Api_GenreLite_subgenrecount = RemotingUtils.ReadInteger(r, ref pos);
        break;
        
        case 14:
        _backing__Eldelin_Broker_Api_GenreLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>)_cx.GetObject(r, ref pos);
        break;
        
        // Skip still moves pos past the value of a field this proxy does not store, so the next id
        // is read at the right offset.
        default:
        f.Skip(r, ref pos);
        break;
      }
    }
    

    // Changed fires only after the whole buffer has been read, so handlers see the complete new
    // state. It fires only on updates, never on the initial fill.
    if (!initial) {
      FireEvent<Action<Zalsabex.Broker.Api.GenreLite>>(Eldelin_Broker_Api_GenreLite_ChangedEvent, h => h(this));
    }
  }
  
  /// <summary>
  /// r and pos are not read here. Only id 141 is handled; any other id throws MissingEventException
  /// with the id in its message.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    switch(eid) {
    	
    case 141:
      FireEvent<Action<Zalsabex.Broker.Api.Genre>>(Eldelin_Broker_Api_Genre_DeletedEvent, h => h(this));
    break;
    
    default:
      throw new MissingEventException("unknown event id: " + eid);
    }
  }
  
  /*----------------------------------------------------------------------------*/
  
  static Event<Action<Zalsabex.Broker.Api.Genre>> Eldelin_Broker_Api_Genre_DeletedEvent = new Event<Action<Zalsabex.Broker.Api.Genre>>();
  /// <summary>
  /// Handlers are registered against the static Eldelin_Broker_Api_Genre_DeletedEvent object, which
  /// all instances share. NotifyEvent fires through that same object.
  /// </summary>
  event Action<Zalsabex.Broker.Api.Genre> Zalsabex.Broker.Api.Genre.Deleted {
    add { AddHandler(Eldelin_Broker_Api_Genre_DeletedEvent, value); }
    remove { RemoveHandler(Eldelin_Broker_Api_Genre_DeletedEvent, value); }
  }
  static Event<Action<Zalsabex.Broker.Api.GenreLite>> Eldelin_Broker_Api_GenreLite_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.GenreLite>>();
  /// <summary>
  /// Populate fires through this static object after each update, passing the proxy itself as the
  /// GenreLite argument.
  /// </summary>
  event Action<Zalsabex.Broker.Api.GenreLite> Zalsabex.Broker.Api.GenreLite.Changed {
    add { AddHandler(Eldelin_Broker_Api_GenreLite_ChangedEvent, value); }
    remove { RemoveHandler(Eldelin_Broker_Api_GenreLite_ChangedEvent, value); }
  }
  
  /// <summary>
  /// The call goes through Post rather than straight to _cx. Nothing is written to the
  /// MemoryStream, so CallMethod receives the object id, the number 791 and a zero-length byte
  /// array.
  /// </summary>
  void Zalsabex.Broker.Api.Genre.Destroy() {
  
    Post((clientcx) => {
      
      using (var ms = new MemoryStream()) {
        
        
        _cx.CallMethod(_oid, 791, ms.ToArray());
      }
    });
  }
  
  /// <summary>
  /// Each getter returns its cached field through Read, so the value reflects the last Populate.
  /// After an update that left a field out, that field reads as null, 0 or false.
  /// </summary>
  Nullable<int> Zalsabex.Broker.Api.Genre.AlbumCount {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_Genre_albumcount);
    }
  }
  
  Nullable<int> Zalsabex.Broker.Api.Genre.MainPerformerCount {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_Genre_mainperformercount);
    }
  }
  
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite> Zalsabex.Broker.Api.Genre.SamplePerformers {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_Genre_sampleperformers);
    }
  }
  
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite> Zalsabex.Broker.Api.Genre.SampleAlbums {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_Genre_samplealbums);
    }
  }
  
  string Zalsabex.Broker.Api.Genre.Description {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_Genre_description);
    }
  }
  
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre> Zalsabex.Broker.Api.Genre.Subgenres {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_Genre_subgenres);
    }
  }
  
  Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.Genre.Image {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_Genre_image);
    }
  }
  
  string Zalsabex.Broker.Api.GenreLite.Name {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_name);
    }
  }
  
  bool Zalsabex.Broker.Api.GenreLite.IsAvailable {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_isavailable);
    }
  }
  
  bool Zalsabex.Broker.Api.GenreLite.IsDefaultGenre {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre);
    }
  }
  
  /// <summary>
  /// Parent comes from GetObject, so it can be null when the last buffer did not include it.
  /// </summary>
  Zalsabex.Broker.Api.GenreLite Zalsabex.Broker.Api.GenreLite.Parent {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_parent);
    }
  }
  
  int Zalsabex.Broker.Api.GenreLite.Level {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_level);
    }
  }
  
  int Zalsabex.Broker.Api.GenreLite.SubgenreCount {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_subgenrecount);
    }
  }
  
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite> Zalsabex.Broker.Api.GenreLite.Tags {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_tags);
    }
  }
  
}
