/*
 * Keeps a local copy of a remote object's state, identified by a remoting context and a numeric
 * object id, in 36 cached values: eight support flags, two preset lists, two selected presets, and
 * a default, maximum, minimum and current number for each of six adjustable settings. Populate
 * decodes a tag-terminated byte stream into those fields. On a repeat pass it first calls
 * WriteBarrier and Reset, so any field missing from the stream reads back as its default, and then
 * raises Changed. The getters return the cached fields through the base class's Read. The eight
 * Set methods leave the cache alone: they serialize the argument and post a remote call with a
 * fixed method number, so a new value appears locally only when a later Populate carries it.
 */
using Zalsabex.Broker.Api;
namespace Eldelin.Broker.Api {
  using System;
  using System.IO;
  using System.Linq;
  using Zalsabex.Broker.Remoting;
  using Eldelin.Concurrency;

  /// <summary>
  /// Implements the AudezeSpatializerItem members explicitly, so callers reach them only through
  /// that interface or IReferenceTypeProxy. It inherits Read, Post, WriteBarrier, FireEvent and the
  /// handler methods from SharedObject.
  /// </summary>
  public class Eldelin_Broker_Api_AudezeSpatializerItem_Proxy : SharedObject<Eldelin_Broker_Api_AudezeSpatializerItem_Proxy, Zalsabex.Broker.RemotingThread>,
      IReferenceTypeProxy, AudezeSpatializerItem {
    /// <summary>
    /// The one context this proxy uses to decode object references in Populate (GetObject), encode
    /// preset arguments (PutObject) and send every remote call (CallMethod).
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Names the remote object in every CallMethod and is returned as IReferenceTypeProxy.ObjectId;
    /// it is set once in the constructor and never changed.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Backing fields in the same order as LocalId cases 1 to 36 in Populate. Only Populate and
    /// Reset write them, and the getters only read them.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportspreset;
    DataList<AudezePreset> _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportedpresets;
    AudezePreset _backing__Eldelin_Broker_Api_AudezeSpatializerItem_preset;
    bool _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportshrtf;
    DataList<AudezePreset> _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportedhrtfs;
    AudezePreset _backing__Eldelin_Broker_Api_AudezeSpatializerItem_hrtf;
    bool _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsbassgaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultbassgaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxbassgaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minbassgaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_bassgaindb;
    bool _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsresonancefrequency;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultresonancefrequency;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxresonancefrequency;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minresonancefrequency;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_resonancefrequency;
    bool _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsresonancegaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultresonancegaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxresonancegaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minresonancegaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_resonancegaindb;
    bool _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsintertemporaldistance;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultintertemporaldistance;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxintertemporaldistance;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minintertemporaldistance;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_intertemporaldistance;
    bool _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportscrossfeedgaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultcrossfeedgaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxcrossfeedgaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_mincrossfeedgaindb;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_crossfeedgaindb;
    bool _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsdepth;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultdepth;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxdepth;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_mindepth;
    double _backing__Eldelin_Broker_Api_AudezeSpatializerItem_depth;

    /// <summary>
    /// Stores only the identity. Every cached value keeps its type default until Populate runs,
    /// normally first with initial set to true.
    /// </summary>
    internal Eldelin_Broker_Api_AudezeSpatializerItem_Proxy(IRemotingContext cx, long oid) {
      _cx=cx;
      _oid=oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy. The clone gets its own bools and doubles but shares
    /// _cx, _oid and whatever DataList and AudezePreset references the original holds.
    /// </summary>
    protected override Eldelin_Broker_Api_AudezeSpatializerItem_Proxy Copy() {
      var h=(Eldelin_Broker_Api_AudezeSpatializerItem_Proxy)MemberwiseClone();
      return h;
    }

    /// <summary>
    /// Explicit implementation, so the context is visible only through an IReferenceTypeProxy
    /// reference and not on the class itself.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context {
      get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId {
      get { return _oid; }
    }

    /// <summary>
    /// Returns all 36 fields to default(T), meaning false for the flags and 0.0 for the numbers.
    /// Populate calls this before a non-initial update, so a property left out of that update does
    /// not keep its old value.
    /// </summary>
    internal void Reset() {
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportspreset = default(bool);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportedpresets = default(DataList<AudezePreset>);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_preset = default(AudezePreset);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportshrtf = default(bool);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportedhrtfs = default(DataList<AudezePreset>);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_hrtf = default(AudezePreset);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsbassgaindb = default(bool);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultbassgaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxbassgaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minbassgaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_bassgaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsresonancefrequency = default(bool);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultresonancefrequency = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxresonancefrequency = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minresonancefrequency = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_resonancefrequency = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsresonancegaindb = default(bool);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultresonancegaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxresonancegaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minresonancegaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_resonancegaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsintertemporaldistance = default(bool);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultintertemporaldistance = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxintertemporaldistance = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minintertemporaldistance = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_intertemporaldistance = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportscrossfeedgaindb = default(bool);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultcrossfeedgaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxcrossfeedgaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_mincrossfeedgaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_crossfeedgaindb = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsdepth = default(bool);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultdepth = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxdepth = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_mindepth = default(double);
      _backing__Eldelin_Broker_Api_AudezeSpatializerItem_depth = default(double);
    }

    /// <summary>
    /// Decodes a stream of (tag, value) pairs from r, starting at pos and advancing it. props turns
    /// a wire tag into a PropertyMapping whose LocalId picks the field. With initial false, the
    /// cache is cleared first and Changed fires afterwards. With initial true, the fields are
    /// filled in place and no event is raised.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
      // On an update pass WriteBarrier(false) is called before Reset wipes anything, so it
      // precedes every field change in this pass. Because of Reset, an update that carries only
      // Depth leaves BassGainDb and the other settings reading 0.0.
      if(!initial) {
        WriteBarrier(false);
        Reset();
      }
      int k;
      // ReadFlexInt reads the next tag and a tag of 0 ends the list. props[0] is therefore never
      // looked up, and pos ends just past the terminating 0.
      while((k=RemotingUtils.ReadFlexInt(r, ref pos))!=0) {
        // The tag is only an index. The mapping's LocalId, not the tag itself, selects the field:
        // if props[5].LocalId is 11, then tag 5 sets the current bass gain.
        var p=props[k];
        switch(p.LocalId) {
        // Support flags (LocalIds 1, 4, 7, 12, 17, 22, 27, 32) are each read with ReadBoolean.
        case 1: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportspreset=RemotingUtils.ReadBoolean(r, ref pos);
          break;
        }
        // Object-valued entries are decoded through the context and then cast. If the decoded
        // object is not a DataList<AudezePreset>, the cast throws InvalidCastException and the
        // rest of the stream is left unread.
        case 2: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportedpresets=(DataList<AudezePreset>)_cx.GetObject(r, ref pos);
          break;
        }
        case 3: {
          // Same path for the selected preset. What GetObject returns for an object it already
          // knows is decided by the context, not here.
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_preset=(AudezePreset)_cx.GetObject(r, ref pos);
          break;
        }
        case 4: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportshrtf=RemotingUtils.ReadBoolean(r, ref pos);
          break;
        }
        case 5: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportedhrtfs=(DataList<AudezePreset>)_cx.GetObject(r, ref pos);
          break;
        }
        case 6: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_hrtf=(AudezePreset)_cx.GetObject(r, ref pos);
          break;
        }
        case 7: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsbassgaindb=RemotingUtils.ReadBoolean(r, ref pos);
          break;
        }
        // Each numeric setting occupies four consecutive LocalIds in the order default, max, min,
        // current: here 8 to 11 for bass gain. The other settings follow the same pattern at 13 to
        // 16, 18 to 21, 23 to 26, 28 to 31 and 33 to 36.
        case 8: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultbassgaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 9: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxbassgaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 10: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minbassgaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        // The current value is stored as received. Nothing here checks it against the min and max
        // read in the same pass.
        case 11: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_bassgaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 12: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsresonancefrequency=RemotingUtils.ReadBoolean(r, ref pos);
          break;
        }
        case 13: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultresonancefrequency=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 14: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxresonancefrequency=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 15: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minresonancefrequency=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 16: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_resonancefrequency=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 17: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsresonancegaindb=RemotingUtils.ReadBoolean(r, ref pos);
          break;
        }
        case 18: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultresonancegaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 19: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxresonancegaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 20: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minresonancegaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 21: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_resonancegaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 22: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsintertemporaldistance=RemotingUtils.ReadBoolean(r, ref pos);
          break;
        }
        // Intertemporal distance takes LocalIds 23 to 26, read the same way as the other doubles.
        case 23: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultintertemporaldistance=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 24: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxintertemporaldistance=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 25: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_minintertemporaldistance=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 26: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_intertemporaldistance=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 27: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportscrossfeedgaindb=RemotingUtils.ReadBoolean(r, ref pos);
          break;
        }
        case 28: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultcrossfeedgaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 29: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxcrossfeedgaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 30: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_mincrossfeedgaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        // The crossfeed group ends here at LocalId 31; depth follows at 32 to 36.
        case 31: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_crossfeedgaindb=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 32: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsdepth=RemotingUtils.ReadBoolean(r, ref pos);
          break;
        }
        case 33: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultdepth=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 34: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxdepth=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        case 35: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_mindepth=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        // LocalId 36 is the last one this class stores.
        case 36: {
          _backing__Eldelin_Broker_Api_AudezeSpatializerItem_depth=RemotingUtils.ReadDouble(r, ref pos);
          break;
        }
        // A LocalId this class does not know is passed to the mapping's Skip, which moves pos past
        // that value so the next ReadFlexInt lands on a tag and not in the middle of data.
        default: {
          p.Skip(r, ref pos);
          break;
        }
        }
      }
      // Changed fires only after the whole stream is decoded, so handlers see every field of this
      // update at once. The initial fill raises no event.
      if(!initial) {
        FireEvent(Eldelin_Broker_Api_AudezeSpatializerItem_ChangedEvent, h=>h(this));
      }
    }

    /// <summary>
    /// No event id is matched by the switch, so every call ends in MissingEventException whose
    /// message includes eid. The buffer is not read and pos is not moved.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
      int k;
      switch(k=eid) {
      }
      throw new MissingEventException("unknown event id: "+eid);
    }

    /// <summary>
    /// Static, so one Event object is the key that AddHandler, RemoveHandler and FireEvent receive
    /// for every instance of this proxy type.
    /// </summary>
    static Event<Action<AudezeSpatializerItem>> Eldelin_Broker_Api_AudezeSpatializerItem_ChangedEvent = new Event<Action<AudezeSpatializerItem>>();

    /// <summary>
    /// Subscriptions go through the base class's handler methods with the shared static key, and
    /// FireEvent in Populate passes this proxy as the argument.
    /// </summary>
    event Action<AudezeSpatializerItem> AudezeSpatializerItem.Changed {
      add { AddHandler(Eldelin_Broker_Api_AudezeSpatializerItem_ChangedEvent, value); }
      remove { RemoveHandler(Eldelin_Broker_Api_AudezeSpatializerItem_ChangedEvent, value); }
    }

    /// <summary>
    /// The body runs inside Post. There the preset is encoded with PutObject and sent as method
    /// 414. The cached Preset is not changed; it changes only when a later Populate delivers it.
    /// </summary>
    void AudezeSpatializerItem.SetPreset(AudezePreset val, Base.ResultCallback cb_result) {
      Post(clientcx => {
        using(var s=new MemoryStream()) {
          _cx.PutObject(val, s, false);
          // ToArray copies the bytes, so disposing the stream does not affect the payload. The
          // null check runs when the reply arrives: with a null callback the call is still sent
          // and the result is dropped; otherwise the wrapped Base.Result is posted to clientcx.
          _cx.CallMethod(_oid, 414, s.ToArray(), result => { if(cb_result!=null)clientcx.Post(delegate { cb_result(new Base.Result(result)); }); });
        }
      });
    }

    /// <summary>
    /// Same shape as SetPreset, with the payload sent as method 415. The cached HRTF waits for a
    /// later Populate.
    /// </summary>
    void AudezeSpatializerItem.SetHRTF(AudezePreset val, Base.ResultCallback cb_result) {
      Post(clientcx => {
        using(var s=new MemoryStream()) {
          _cx.PutObject(val, s, false);
          _cx.CallMethod(_oid, 415, s.ToArray(), result => { if(cb_result!=null)clientcx.Post(delegate { cb_result(new Base.Result(result)); }); });
        }
      });
    }

    /// <summary>
    /// The payload is the double alone, written by WriteDouble, sent as method 416. The value goes
    /// out as given: this proxy does not compare it with MinBassGainDb or MaxBassGainDb.
    /// </summary>
    void AudezeSpatializerItem.SetBassGainDb(double value, Base.ResultCallback cb_result) {
      Post(clientcx => {
        using(var s=new MemoryStream()) {
          RemotingUtils.WriteDouble(value, s);
          _cx.CallMethod(_oid, 416, s.ToArray(), result => { if(cb_result!=null)clientcx.Post(delegate { cb_result(new Base.Result(result)); }); });
        }
      });
    }

    /// <summary>
    /// Method 417 with a single double payload. Any range handling happens on the receiving side,
    /// not here.
    /// </summary>
    void AudezeSpatializerItem.SetResonanceFrequency(double value, Base.ResultCallback cb_result) {
      Post(clientcx => {
        using(var s=new MemoryStream()) {
          RemotingUtils.WriteDouble(value, s);
          _cx.CallMethod(_oid, 417, s.ToArray(), result => { if(cb_result!=null)clientcx.Post(delegate { cb_result(new Base.Result(result)); }); });
        }
      });
    }

    /// <summary>
    /// Method 418, with the same encoding and callback path as the other numeric setters.
    /// </summary>
    void AudezeSpatializerItem.SetResonanceGainDb(double value, Base.ResultCallback cb_result) {
      Post(clientcx => {
        using(var s=new MemoryStream()) {
          RemotingUtils.WriteDouble(value, s);
          _cx.CallMethod(_oid, 418, s.ToArray(), result => { if(cb_result!=null)clientcx.Post(delegate { cb_result(new Base.Result(result)); }); });
        }
      });
    }

    /// <summary>
    /// Method 419. The cached IntertemporalDistance changes only through a later Populate.
    /// </summary>
    void AudezeSpatializerItem.SetIntertemporalDistance(double value, Base.ResultCallback cb_result) {
      Post(clientcx => {
        using(var s=new MemoryStream()) {
          RemotingUtils.WriteDouble(value, s);
          _cx.CallMethod(_oid, 419, s.ToArray(), result => { if(cb_result!=null)clientcx.Post(delegate { cb_result(new Base.Result(result)); }); });
        }
      });
    }

    /// <summary>
    /// Method 420, with the same double payload and optional result callback.
    /// </summary>
    void AudezeSpatializerItem.SetCrossfeedGainDb(double value, Base.ResultCallback cb_result) {
      Post(clientcx => {
        using(var s=new MemoryStream()) {
          RemotingUtils.WriteDouble(value, s);
          _cx.CallMethod(_oid, 420, s.ToArray(), result => { if(cb_result!=null)clientcx.Post(delegate { cb_result(new Base.Result(result)); }); });
        }
      });
    }

    /// <summary>
    /// Method 421, the last of the consecutive ids 414 to 421 used by this proxy.
    /// </summary>
    void AudezeSpatializerItem.SetDepth(double value, Base.ResultCallback cb_result) {
      Post(clientcx => {
        using(var s=new MemoryStream()) {
          RemotingUtils.WriteDouble(value, s);
          _cx.CallMethod(_oid, 421, s.ToArray(), result => { if(cb_result!=null)clientcx.Post(delegate { cb_result(new Base.Result(result)); }); });
        }
      });
    }

    /// <summary>
    /// Every getter passes Read a lambda that returns one cached field of self. Nothing is fetched
    /// remotely, so before the first Populate this reads false.
    /// </summary>
    bool AudezeSpatializerItem.SupportsPreset {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportspreset);
      }
    }

    /// <summary>
    /// Returns the same DataList instance that Populate last stored, which after a Reset is its
    /// type default.
    /// </summary>
    DataList<AudezePreset> AudezeSpatializerItem.SupportedPresets {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportedpresets);
      }
    }

    /// <summary>
    /// Holds whatever GetObject decoded for LocalId 3. SetPreset does not update it.
    /// </summary>
    AudezePreset AudezeSpatializerItem.Preset {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_preset);
      }
    }

    bool AudezeSpatializerItem.SupportsHRTF {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportshrtf);
      }
    }

    /// <summary>
    /// The HRTF list is filled from LocalId 5 in the same way as the preset list.
    /// </summary>
    DataList<AudezePreset> AudezeSpatializerItem.SupportedHRTFs {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportedhrtfs);
      }
    }

    AudezePreset AudezeSpatializerItem.HRTF {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_hrtf);
      }
    }

    bool AudezeSpatializerItem.SupportsBassGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsbassgaindb);
      }
    }

    /// <summary>
    /// The default, max, min and current bass gain all come from LocalIds 8 to 11. After an update
    /// that omits them, all four read 0.0.
    /// </summary>
    double AudezeSpatializerItem.DefaultBassGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultbassgaindb);
      }
    }

    double AudezeSpatializerItem.MaxBassGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxbassgaindb);
      }
    }

    double AudezeSpatializerItem.MinBassGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_minbassgaindb);
      }
    }

    /// <summary>
    /// Reflects a SetBassGainDb call only once a later Populate includes LocalId 11.
    /// </summary>
    double AudezeSpatializerItem.BassGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_bassgaindb);
      }
    }

    /// <summary>
    /// Resonance frequency values come from LocalIds 12 to 16, under the same reset rules as bass
    /// gain.
    /// </summary>
    bool AudezeSpatializerItem.SupportsResonanceFrequency {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsresonancefrequency);
      }
    }

    double AudezeSpatializerItem.DefaultResonanceFrequency {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultresonancefrequency);
      }
    }

    double AudezeSpatializerItem.MaxResonanceFrequency {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxresonancefrequency);
      }
    }

    double AudezeSpatializerItem.MinResonanceFrequency {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_minresonancefrequency);
      }
    }

    double AudezeSpatializerItem.ResonanceFrequency {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_resonancefrequency);
      }
    }

    /// <summary>
    /// Resonance gain comes from LocalIds 17 to 21.
    /// </summary>
    bool AudezeSpatializerItem.SupportsResonanceGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsresonancegaindb);
      }
    }

    double AudezeSpatializerItem.DefaultResonanceGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultresonancegaindb);
      }
    }

    double AudezeSpatializerItem.MaxResonanceGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxresonancegaindb);
      }
    }

    double AudezeSpatializerItem.MinResonanceGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_minresonancegaindb);
      }
    }

    double AudezeSpatializerItem.ResonanceGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_resonancegaindb);
      }
    }

    /// <summary>
    /// Intertemporal distance comes from LocalIds 22 to 26.
    /// </summary>
    bool AudezeSpatializerItem.SupportsIntertemporalDistance {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsintertemporaldistance);
      }
    }

    double AudezeSpatializerItem.DefaultIntertemporalDistance {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultintertemporaldistance);
      }
    }

    double AudezeSpatializerItem.MaxIntertemporalDistance {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxintertemporaldistance);
      }
    }

    double AudezeSpatializerItem.MinIntertemporalDistance {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_minintertemporaldistance);
      }
    }

    double AudezeSpatializerItem.IntertemporalDistance {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_intertemporaldistance);
      }
    }

    /// <summary>
    /// Crossfeed gain comes from LocalIds 27 to 31.
    /// </summary>
    bool AudezeSpatializerItem.SupportsCrossfeedGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportscrossfeedgaindb);
      }
    }

    double AudezeSpatializerItem.DefaultCrossfeedGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultcrossfeedgaindb);
      }
    }

    double AudezeSpatializerItem.MaxCrossfeedGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxcrossfeedgaindb);
      }
    }

    double AudezeSpatializerItem.MinCrossfeedGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_mincrossfeedgaindb);
      }
    }

    double AudezeSpatializerItem.CrossfeedGainDb {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_crossfeedgaindb);
      }
    }

    /// <summary>
    /// Depth comes from LocalIds 32 to 36.
    /// </summary>
    bool AudezeSpatializerItem.SupportsDepth {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_supportsdepth);
      }
    }

    double AudezeSpatializerItem.DefaultDepth {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_defaultdepth);
      }
    }

    double AudezeSpatializerItem.MaxDepth {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_maxdepth);
      }
    }

    double AudezeSpatializerItem.MinDepth {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_mindepth);
      }
    }

    /// <summary>
    /// Like every getter here, this returns the last decoded value, or 0.0 if the latest update
    /// left out LocalId 36.
    /// </summary>
    double AudezeSpatializerItem.Depth {
      get {
        return Read(self=>self._backing__Eldelin_Broker_Api_AudezeSpatializerItem_depth);
      }
    }
  }
}
