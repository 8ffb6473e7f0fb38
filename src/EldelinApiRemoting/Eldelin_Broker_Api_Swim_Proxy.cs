/*
 * Mirrors one remote object on the client: it keeps local copies of its properties, forwards
 * method calls over an `IRemotingContext`, and raises a change event when fresh property values
 * arrive. `Populate` decodes a key/value byte stream into the backing fields, and the interface
 * getters read those fields back through `Read`. Each interface method queues its work with
 * `Post`: it encodes the arguments into a `MemoryStream` and passes them to `_cx.CallMethod` with
 * this proxy's object id and its own constant. Results from the far side are handed to the
 * caller's callback through `clientcx.Post`, never invoked directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;


public class Eldelin_Broker_Api_Swim_Proxy : SharedObject<Eldelin_Broker_Api_Swim_Proxy,RemotingThread>
                      , IReferenceTypeProxy
                      , Zalsabex.Broker.Api.Swim
{
  /// <summary>
  /// `_cx` does all the encoding, decoding and calls for this proxy; `_oid` is sent with every
  /// `CallMethod` and is exposed through `IReferenceTypeProxy`.
  /// </summary>
  private readonly IRemotingContext _cx;
  private readonly long _oid;

  /// <summary>
  /// Only `Populate` (and `Reset`, which clears them) writes these cached property values; each
  /// interface getter returns one of them through `Read`.
  /// </summary>
  private string _backing__Eldelin_Broker_Api_Swim_swimtype;
  private string _backing__Eldelin_Broker_Api_Swim_swimstatus;
  private bool _backing__Eldelin_Broker_Api_Swim_isenabled;
  private bool _backing__Eldelin_Broker_Api_Swim_isrecomputing;
  private Zalsabex.Broker.Api.Zone _backing__Eldelin_Broker_Api_Swim_zone;
  private Zalsabex.Broker.Api.SwimDescription _backing__Eldelin_Broker_Api_Swim_description;
  private bool _backing__Eldelin_Broker_Api_Swim_supportsfeedback;
  private bool _backing__Eldelin_Broker_Api_Swim_supportsgetlog;
  private bool _backing__Eldelin_Broker_Api_Swim_supportsexplicitfilter;
  private bool _backing__Eldelin_Broker_Api_Swim_explicitfilter;
  private bool _backing__Eldelin_Broker_Api_Swim_supportslibraryonly;
  private bool _backing__Eldelin_Broker_Api_Swim_libraryonly;
  private string _backing__Eldelin_Broker_Api_Swim_debugid;

  internal Eldelin_Broker_Api_Swim_Proxy (IRemotingContext cx,
                                          long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  /// <summary>
  /// `MemberwiseClone` makes a shallow copy, so the clone shares `_cx`, the object id and the same
  /// `Zone` and `SwimDescription` instances as the original.
  /// </summary>
  protected override Eldelin_Broker_Api_Swim_Proxy Copy ()
  {
    var r =
      (Eldelin_Broker_Api_Swim_Proxy) MemberwiseClone ();
    return r;
  }

  IRemotingContext IReferenceTypeProxy.Context
  {
    get { return _cx; }
  }

  long IReferenceTypeProxy.ObjectId
  {
    get { return _oid; }
  }

  /// <summary>
  /// Returns every cached property to its default: null for strings and objects, false for bools.
  /// </summary>
  internal void Reset ()
  {
    _backing__Eldelin_Broker_Api_Swim_swimtype = null;
    _backing__Eldelin_Broker_Api_Swim_swimstatus = null;
    _backing__Eldelin_Broker_Api_Swim_isenabled = default(bool);
    _backing__Eldelin_Broker_Api_Swim_isrecomputing = default(bool);
    _backing__Eldelin_Broker_Api_Swim_zone = null;
    _backing__Eldelin_Broker_Api_Swim_description = null;
    _backing__Eldelin_Broker_Api_Swim_supportsfeedback = default(bool);
    _backing__Eldelin_Broker_Api_Swim_supportsgetlog = default(bool);
    _backing__Eldelin_Broker_Api_Swim_supportsexplicitfilter = default(bool);
    _backing__Eldelin_Broker_Api_Swim_explicitfilter = default(bool);
    _backing__Eldelin_Broker_Api_Swim_supportslibraryonly = default(bool);
    _backing__Eldelin_Broker_Api_Swim_libraryonly = default(bool);
    _backing__Eldelin_Broker_Api_Swim_debugid = null;
  }

  /// <summary>
  /// `props` maps each key read from the stream to a property descriptor. The descriptor's
  /// `LocalId`, not the raw key, picks the field. `pos` is advanced past everything consumed, so
  /// the caller can keep reading after the terminating zero.
  /// </summary>
  internal void Populate (PropertyMapping[] props,
                          bool initial,
                          byte[] r,
                          ref int pos)
  {
    // On an update, rather than the first fill, all fields are cleared first. Any property missing
    // from this stream therefore ends up at its default instead of keeping an older value.
    if (!initial)
    {
      WriteBarrier ();
      Reset ();
    }

#pragma warning disable 170
    int key;
    // Keys are read until a zero key ends the list. For example, a stream holding key 5, a
    // boolean, and then 0 looks up `props[5]`. If that entry's `LocalId` is 3, the boolean goes
    // into `isenabled` and the loop stops at the zero.
    while ( (key = RemotingUtils.ReadFlexInt (r, ref pos)) != 0)
    {
      // A key outside the bounds of `props` throws here, because arrays are bounds-checked.
      var prop = props[key];
      switch (prop.LocalId)
      {
        case 1:                // swimtype
          _backing__Eldelin_Broker_Api_Swim_swimtype =
            RemotingUtils.ReadString (r, ref pos);
          break;

        case 2:                // swimstatus
          _backing__Eldelin_Broker_Api_Swim_swimstatus =
            RemotingUtils.ReadString (r, ref pos);
          break;

        case 3:                // isenabled
          _backing__Eldelin_Broker_Api_Swim_isenabled =
            RemotingUtils.ReadBoolean (r, ref pos);
          break;

        case 4:                // isrecomputing
          _backing__Eldelin_Broker_Api_Swim_isrecomputing =
            RemotingUtils.ReadBoolean (r, ref pos);
          break;

        case 5:                // zone
          _backing__Eldelin_Broker_Api_Swim_zone =
            (Zalsabex.Broker.Api.Zone) _cx.GetObject (r, ref pos);
          break;

        case 6:                // description
          _backing__Eldelin_Broker_Api_Swim_description =
            (Zalsabex.Broker.Api.SwimDescription) _cx.GetObject (r, ref pos);
          break;

        case 7:                // supportsfeedback
          _backing__Eldelin_Broker_Api_Swim_supportsfeedback =
            RemotingUtils.ReadBoolean (r, ref pos);
          break;

        case 8:                // supportsgetlog
          _backing__Eldelin_Broker_Api_Swim_supportsgetlog =
            RemotingUtils.ReadBoolean (r, ref pos);
          break;

        case 9:                // supportsexplicitfilter
          _backing__Eldelin_Broker_Api_Swim_supportsexplicitfilter =
            RemotingUtils.ReadBoolean (r, ref pos);
          break;

        case 10:                // explicitfilter
          _backing__Eldelin_Broker_Api_Swim_explicitfilter =
            RemotingUtils.ReadBoolean (r, ref pos);
          break;

        case 11:                // supportslibraryonly
          _backing__Eldelin_Broker_Api_Swim_supportslibraryonly =
            RemotingUtils.ReadBoolean (r, ref pos);
          break;

        case 12:                // libraryonly
          _backing__Eldelin_Broker_Api_Swim_libraryonly =
            RemotingUtils.ReadBoolean (r, ref pos);
          break;

        case 13:                // debugid
          _backing__Eldelin_Broker_Api_Swim_debugid =
            RemotingUtils.ReadString (r, ref pos);
          break;

        // Properties with an unrecognised `LocalId` are still skipped by their descriptor, which
        // keeps `pos` aligned for the keys that follow.
        default:
          prop.Skip (r, ref pos);
          break;
      }
    }

    // `Changed` fires only after an update, not after the initial fill, and only once the whole
    // stream has been applied.
    if (!initial)
    {
      FireEvent<Action<Zalsabex.Broker.Api.Swim>> (Eldelin_Broker_Api_Swim_ChangedEvent , self => self(this));
    }
  }

  /// <summary>
  /// No event ids are handled here, so any incoming notification raises `MissingEventException`
  /// with the id in its message.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent (int eid,
                                        byte[] r,
                                        ref int pos)
  {
    var key = eid;

    switch (key)
    {
      default:
        throw new MissingEventException ("unknown event id: " + eid);
    }
  }

  #region Zalsabex.Broker.Api.Swim Overrides
  /// <summary>
  /// This static field is the single event key that every proxy instance passes to `AddHandler`,
  /// `RemoveHandler` and `FireEvent` for `Changed`.
  /// </summary>
  private static Event<Action<Zalsabex.Broker.Api.Swim>> Eldelin_Broker_Api_Swim_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Swim>>();
  event Action<Zalsabex.Broker.Api.Swim> Zalsabex.Broker.Api.Swim.Changed
  {
    add    { AddHandler<Action<Zalsabex.Broker.Api.Swim>>(Eldelin_Broker_Api_Swim_ChangedEvent, value); }
    remove { RemoveHandler<Action<Zalsabex.Broker.Api.Swim>>(Eldelin_Broker_Api_Swim_ChangedEvent, value); }
  }
  void Zalsabex.Broker.Api.Swim.Clear ()
  {
    // The payload is empty, and no reply callback is given, so the caller gets no result back.
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      _cx.CallMethod (_oid, 0xa6, stream.ToArray ());
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.ThumbsUp (Zalsabex.Broker.Api.TransportItem item)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      // The item is encoded by the context itself, so it must be an object `_cx.PutObject` can
      // write.
      _cx.PutObject (item, stream);

      _cx.CallMethod (_oid, 0xa7, stream.ToArray ());
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.AddToQueue (IList<Zalsabex.Broker.Api.TransportItem> items, ResultCallback cb_result)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      // The marker from `BeginLengthPrefix` is closed by `EndLengthPrefix` after the count and
      // every item are written. Together they frame the list.
      var m0 = RemotingUtils.BeginLengthPrefix (stream);

      RemotingUtils.WriteInteger (items.Count, stream);

      foreach (var el1 in items)
      {
        _cx.PutObject (el1, stream);
      }      

      RemotingUtils.EndLengthPrefix (stream, m0);

      // A null `cb_result` simply drops the result; otherwise the result is posted to `clientcx`
      // whether the call succeeded or failed.
      _cx.CallMethod (_oid, 0xa8, stream.ToArray (), (Base.Result<byte[]> result) =>
      {
        if (cb_result != null) clientcx.Post(() => cb_result (result));
      });
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.PickAnother (IList<Zalsabex.Broker.Api.TransportItem> items, ResultCallback cb_result)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      var m0 = RemotingUtils.BeginLengthPrefix (stream);

      RemotingUtils.WriteInteger (items.Count, stream);

      foreach (var el1 in items)
      {
        _cx.PutObject (el1, stream);
      }      

      RemotingUtils.EndLengthPrefix (stream, m0);

      _cx.CallMethod (_oid, 0xa9, stream.ToArray (), (Base.Result<byte[]> result) =>
      {
        if (cb_result != null) clientcx.Post(() => cb_result (result));
      });
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.SetThumbsUp (Zalsabex.Broker.Api.TransportItem item, bool value)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      // The item must be written before the boolean, matching the order in which the receiving
      // side reads them.
      _cx.PutObject (item, stream);
      
      RemotingUtils.WriteBoolean (value, stream);

      _cx.CallMethod (_oid, 0xaa, stream.ToArray ());
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.ThumbsDown (Zalsabex.Broker.Api.TransportItem item)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      _cx.PutObject (item, stream);

      _cx.CallMethod (_oid, 0xab, stream.ToArray ());
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.Feedback (Zalsabex.Broker.Api.TransportItem item, string feedback)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      _cx.PutObject (item, stream);
      // The feedback string follows the item in the payload; both go in a single call.
      RemotingUtils.WriteString (feedback, stream);

      _cx.CallMethod (_oid, 0xac, stream.ToArray ());
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.RemoveItems (IEnumerable<Zalsabex.Broker.Api.TransportItem> items)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      var m0 = RemotingUtils.BeginLengthPrefix (stream);

      // `items` is enumerated twice, once by `Count()` and again by the loop. The sequence must
      // yield the same elements both times, or the written count will not match the objects that
      // follow.
      RemotingUtils.WriteInteger (items.Count (), stream);

      foreach (var el1 in items)
      {
        _cx.PutObject (el1, stream);
      }      

      RemotingUtils.EndLengthPrefix (stream, m0);

      _cx.CallMethod (_oid, 0xad, stream.ToArray ());
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.GetLog (ResultCallback<string> cb_log)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      // On success the reply bytes hold one string, read from position 0. On failure the error
      // result is rewrapped as `Result<string>` so the same callback type receives it.
      _cx.CallMethod (_oid, 0xae, stream.ToArray (), (Base.Result<byte[]> result) =>
      {
        if (result.IsSuccess)
        {
          var pos = 0;
          var r = result.Value;
          
          var ret = RemotingUtils.ReadString (r, ref pos);

          if (cb_log != null) clientcx.Post(() => cb_log (ret));
        }
        else
        {
          if (cb_log != null) clientcx.Post(() => cb_log (new Base.Result<string>(result)));
        }
      });
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.SetExplicitFilter (bool explicit_filter, ResultCallback cb_result)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      RemotingUtils.WriteBoolean (explicit_filter, stream);

      // Only the request is sent here. The cached `ExplicitFilter` value changes only when a later
      // `Populate` delivers it.
      _cx.CallMethod (_oid, 0xaf, stream.ToArray (), (Base.Result<byte[]> result) =>
      {
        if (cb_result != null) clientcx.Post(() => cb_result (result));
      });
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.SetLibraryOnly (bool library_only, ResultCallback cb_result)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      RemotingUtils.WriteBoolean (library_only, stream);

      _cx.CallMethod (_oid, 0xb0, stream.ToArray (), (Base.Result<byte[]> result) =>
      {
        if (cb_result != null) clientcx.Post(() => cb_result (result));
      });
      }
    });
  }

  void Zalsabex.Broker.Api.Swim.UpcomingItemsQuery (ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>> cb_result)
  {
    Post(clientcx =>
    {
      using (var stream = new MemoryStream ())
      {
      _cx.CallMethod (_oid, 0xb1, stream.ToArray (), (Base.Result<byte[]> result) =>
      {
        if (result.IsSuccess)
        {
          var pos = 0;
          var r = result.Value;
          
          // The reply is decoded by `_cx.GetObject` and cast to the query type; a reply of another
          // type throws `InvalidCastException` inside this callback.
          var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>)_cx.GetObject (r, ref pos);

          if (cb_result != null) clientcx.Post(() => cb_result (new Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>>(ret)));
        }
        else
        {
          if (cb_result != null) clientcx.Post(() => cb_result (new Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>>(result)));
        }
      });
      }
    });
  }

  string Zalsabex.Broker.Api.Swim.SwimType
  {
    // Every property getter goes through `Read` rather than touching the field directly, so reads
    // use the same shared-object access path that `Populate` updates through.
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_swimtype); }
  }
  
  string Zalsabex.Broker.Api.Swim.SwimStatus
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_swimstatus); }
  }
  
  bool Zalsabex.Broker.Api.Swim.IsEnabled
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_isenabled); }
  }
  
  bool Zalsabex.Broker.Api.Swim.IsRecomputing
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_isrecomputing); }
  }
  
  Zalsabex.Broker.Api.Zone Zalsabex.Broker.Api.Swim.Zone
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_zone); }
  }
  
  Zalsabex.Broker.Api.SwimDescription Zalsabex.Broker.Api.Swim.Description
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_description); }
  }
  
  bool Zalsabex.Broker.Api.Swim.SupportsFeedback
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_supportsfeedback); }
  }
  
  bool Zalsabex.Broker.Api.Swim.SupportsGetLog
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_supportsgetlog); }
  }
  
  bool Zalsabex.Broker.Api.Swim.SupportsExplicitFilter
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_supportsexplicitfilter); }
  }
  
  bool Zalsabex.Broker.Api.Swim.ExplicitFilter
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_explicitfilter); }
  }
  
  bool Zalsabex.Broker.Api.Swim.SupportsLibraryOnly
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_supportslibraryonly); }
  }
  
  bool Zalsabex.Broker.Api.Swim.LibraryOnly
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_libraryonly); }
  }
  
  string Zalsabex.Broker.Api.Swim.DebugId
  {
    get { return Read (self => self._backing__Eldelin_Broker_Api_Swim_debugid); }
  }
  #endregion

}
