/*
 * Client-side proxy for one remote performer-works browser object, identified by its context and
 * object id. Populate decodes a property stream into two cached fields, the filter info and the
 * item list, and the explicit interface getters return those cached values through the base
 * class's Read. An update after the first fill clears both fields before decoding and then raises
 * Changed with this instance. Load and Discard leave the cache alone: inside Post they encode
 * their arguments into a byte payload and send it through the context's CallMethod.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_PerformerWorksBrowser_Proxy : SharedObject<Eldelin_Broker_Api_PerformerWorksBrowser_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.PerformerWorksBrowser
{
  private readonly IRemotingContext _cx;
  /// <summary>
  /// Identifies the remote object; it is sent with every CallMethod and exposed through
  /// IReferenceTypeProxy.ObjectId.
  /// </summary>
  private readonly long _oid;
  internal Eldelin_Broker_Api_PerformerWorksBrowser_Proxy(IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_PerformerWorksBrowser_Proxy Copy()
  {
    // MemberwiseClone is shallow, so the copy shares _cx and the same cached filter info and item
    // list references.
    Eldelin_Broker_Api_PerformerWorksBrowser_Proxy copy = (Eldelin_Broker_Api_PerformerWorksBrowser_Proxy) MemberwiseClone();
    return copy;
  }

  /// <summary>
  /// Static, so this one Event holds the Changed handlers for every proxy of this type; each
  /// handler is invoked with the specific proxy as its argument.
  /// </summary>
  private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PerformerWorksBrowser>> Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerWorksBrowser__Eldelin_Broker_Api_WorkBrowserItem___ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PerformerWorksBrowser>>();

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get { return _cx; }
  }

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get { return _oid; }
  }

  private Zalsabex.Broker.Api.WorkBrowserFilterInfo _backing__Eldelin_Broker_Api_PerformerWorksBrowser_filterinfo;

  private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkBrowserItem> _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerWorksBrowser__Eldelin_Broker_Api_WorkBrowserItem___items;

  /// <summary>
  /// Nulls both cached properties, so any property left out of a following update stays null
  /// instead of keeping its old value.
  /// </summary>
  internal void Reset()
  {
    _backing__Eldelin_Broker_Api_PerformerWorksBrowser_filterinfo = null;
    _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerWorksBrowser__Eldelin_Broker_Api_WorkBrowserItem___items = null;
  }

  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    // On an update, WriteBarrier(false) is called and every field is cleared before decoding; the
    // first fill does neither and raises no Changed.
    if (!initial) {
      WriteBarrier(false);
      Reset();
    }
    int ix;
    // Each entry is a flex-int index into props followed by its value, and the mapping's LocalId,
    // not the index, picks the field; for example the stream 3, <object>, 0 with props[3].LocalId
    // == 2 stores the object as the item list and then stops at the 0.
    while ((ix = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) { // 0 terminates list
      var pm = props[ix];
      switch(pm.LocalId) {
        case 1:
          _backing__Eldelin_Broker_Api_PerformerWorksBrowser_filterinfo = (Zalsabex.Broker.Api.WorkBrowserFilterInfo)_cx.GetObject(r, ref pos);
          break;
        case 2:
          _backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerWorksBrowser__Eldelin_Broker_Api_WorkBrowserItem___items = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkBrowserItem>)_cx.GetObject(r, ref pos);
          break;
        
        // Skip moves pos past the value, so the next index is read from the right offset.
        default:
          // may be optional or boxed - skip it
          pm.Skip(r, ref pos);
          break;
      }
    }
    // Fires only after the whole stream is decoded, so handlers see the new values.
    if (!initial)
      FireEvent<Action<Zalsabex.Broker.Api.PerformerWorksBrowser>>(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerWorksBrowser__Eldelin_Broker_Api_WorkBrowserItem___ChangedEvent, h => h(this));
  }

  /// <summary>
  /// No event ids are handled, so every notification throws MissingEventException.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  event System.Action<Zalsabex.Broker.Api.PerformerWorksBrowser> Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerWorksBrowser, Zalsabex.Broker.Api.WorkBrowserItem>.Changed
  {
    add {
      AddHandler(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerWorksBrowser__Eldelin_Broker_Api_WorkBrowserItem___ChangedEvent, value);
    }
    remove {
      RemoveHandler(Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerWorksBrowser__Eldelin_Broker_Api_WorkBrowserItem___ChangedEvent, value);
    }
  }

  void Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerWorksBrowser, Zalsabex.Broker.Api.WorkBrowserItem>.Load(int offset, int count, Base.ResultCallback cb_result)
  {
    // The payload is built inside Post, and the result is posted back through clientcx; when
    // cb_result is null, nothing is posted back.
    Post(clientcx => {
      using (var m = new MemoryStream()) {
        // Payload order is offset then count, both written with WriteInteger, for call id 1133.
        RemotingUtils.WriteInteger(offset, m);
        RemotingUtils.WriteInteger(count, m);
        _cx.CallMethod(_oid, 1133, m.ToArray(), result => {
          if (cb_result != null)
            clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  void Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerWorksBrowser, Zalsabex.Broker.Api.WorkBrowserItem>.Discard()
  {
    Post(clientcx => {
      using (var m = new MemoryStream()) {
        // Sends an empty payload with no result callback, so the caller learns nothing about the
        // outcome.
        _cx.CallMethod(_oid, 1134, m.ToArray());
      }
    });
  }

  Zalsabex.Broker.Api.WorkBrowserFilterInfo Zalsabex.Broker.Api.PerformerWorksBrowser.FilterInfo
  {
    // Returns the value cached by the last Populate, which is null before any fill sets it or
    // after an update that omits it.
    get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerWorksBrowser_filterinfo); }
  }

  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkBrowserItem> Zalsabex.Broker.Api.Browser<Zalsabex.Broker.Api.PerformerWorksBrowser, Zalsabex.Broker.Api.WorkBrowserItem>.Items
  {
    get { return Read(self => self._backing__Eldelin_Broker_Api_Browser__Eldelin_Broker_Api_PerformerWorksBrowser__Eldelin_Broker_Api_WorkBrowserItem___items); }
  }
}
