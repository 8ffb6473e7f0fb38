/*
 * Client-side proxy for one remote browser item that describes a track. Populate decodes a
 * property stream into five cached fields: sources, track, loaded flag, load state and sort key.
 * Explicit interface getters return those fields through the base class's Read. An update after
 * the first fill clears all five to null or default, decodes the stream, then raises the
 * BrowserItem Changed event with this instance. It sends no remote calls, and NotifyEvent rejects
 * every event id.
 */
using System;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_TrackBrowserItem_Proxy : SharedObject<Eldelin_Broker_Api_TrackBrowserItem_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.TrackBrowserItem
{
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  internal Eldelin_Broker_Api_TrackBrowserItem_Proxy(IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_TrackBrowserItem_Proxy Copy()
  {
    // MemberwiseClone is shallow, so the copy shares _cx and the same sources list, track and sort
    // key references.
    Eldelin_Broker_Api_TrackBrowserItem_Proxy copy = (Eldelin_Broker_Api_TrackBrowserItem_Proxy) MemberwiseClone();
    return copy;
  }

  /// <summary>
  /// Static and typed on BrowserItem, so every proxy of this type adds handlers to the same Event,
  /// and those handlers receive the item as a BrowserItem.
  /// </summary>
  private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.BrowserItem>> Eldelin_Broker_Api_BrowserItem_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.BrowserItem>>();

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get { return _cx; }
  }

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get { return _oid; }
  }

  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> _backing__Eldelin_Broker_Api_TrackBrowserItem_sources;

  private Zalsabex.Broker.Api.TrackLite _backing__Eldelin_Broker_Api_TrackBrowserItem_track;

  private bool _backing__Eldelin_Broker_Api_BrowserItem_isloaded;

  private Zalsabex.Broker.Api.BrowserItemLoadState _backing__Eldelin_Broker_Api_BrowserItem_loadstate;

  private string _backing__Eldelin_Broker_Api_BrowserItem_sortkey;

  /// <summary>
  /// References go to null and value fields to their defaults, false and the zero enum value, so an
  /// update that omits IsLoaded reports false.
  /// </summary>
  internal void Reset()
  {
    _backing__Eldelin_Broker_Api_TrackBrowserItem_sources = null;
    _backing__Eldelin_Broker_Api_TrackBrowserItem_track = null;
    _backing__Eldelin_Broker_Api_BrowserItem_isloaded = default(bool);
    _backing__Eldelin_Broker_Api_BrowserItem_loadstate = default(Zalsabex.Broker.Api.BrowserItemLoadState);
    _backing__Eldelin_Broker_Api_BrowserItem_sortkey = null;
  }

  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    // On an update, WriteBarrier(false) is called and every field is cleared before decoding; the
    // first fill skips both and fires no Changed.
    if (!initial) {
      WriteBarrier(false);
      Reset();
    }
    int ix;
    // Entries are an index into props and then a value, ended by 0; with props[1].LocalId == 3 and
    // props[4].LocalId == 4, the stream 1, <bool>, 4, <int>, 0 sets IsLoaded and LoadState and
    // leaves the other three fields at their reset values.
    while ((ix = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) { // 0 terminates list
      var pm = props[ix];
      switch(pm.LocalId) {
        case 1:
          _backing__Eldelin_Broker_Api_TrackBrowserItem_sources = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource>)_cx.GetObject(r, ref pos);
          break;
        case 2:
          _backing__Eldelin_Broker_Api_TrackBrowserItem_track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
          break;
        case 3:
          _backing__Eldelin_Broker_Api_BrowserItem_isloaded = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 4:
          // The cast keeps whatever integer was read, including values with no named
          // BrowserItemLoadState member.
          _backing__Eldelin_Broker_Api_BrowserItem_loadstate = (Zalsabex.Broker.Api.BrowserItemLoadState)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
          break;
        case 5:
          _backing__Eldelin_Broker_Api_BrowserItem_sortkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        
        // Skip moves pos past the unknown value, so the next index lines up.
        default:
          // may be optional or boxed - skip it
          pm.Skip(r, ref pos);
          break;
      }
    }
    // Raised only once the whole stream is decoded, so handlers read the updated fields.
    if (!initial)
      FireEvent<Action<Zalsabex.Broker.Api.BrowserItem>>(Eldelin_Broker_Api_BrowserItem_ChangedEvent, h => h(this));
  }

  /// <summary>
  /// No event ids are handled, so any notification throws MissingEventException.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// Adding or removing a handler goes through the static Event, not a per-instance list.
  /// </summary>
  event System.Action<Zalsabex.Broker.Api.BrowserItem> Zalsabex.Broker.Api.BrowserItem.Changed
  {
    add {
      AddHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent, value);
    }
    remove {
      RemoveHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent, value);
    }
  }

  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MediaSource> Zalsabex.Broker.Api.TrackBrowserItem.Sources
  {
    get { return Read(self => self._backing__Eldelin_Broker_Api_TrackBrowserItem_sources); }
  }

  Zalsabex.Broker.Api.TrackLite Zalsabex.Broker.Api.TrackBrowserItem.Track
  {
    get { return Read(self => self._backing__Eldelin_Broker_Api_TrackBrowserItem_track); }
  }

  bool Zalsabex.Broker.Api.BrowserItem.IsLoaded
  {
    // Reads the cached flag; it is false until a Populate sets it, and false again after an update
    // that omits it.
    get { return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_isloaded); }
  }

  Zalsabex.Broker.Api.BrowserItemLoadState Zalsabex.Broker.Api.BrowserItem.LoadState
  {
    get { return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_loadstate); }
  }

  string Zalsabex.Broker.Api.BrowserItem.SortKey
  {
    // Null until a Populate supplies a sort key, and null again after an update without one.
    get { return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_sortkey); }
  }
}
