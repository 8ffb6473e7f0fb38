/*
 * Keeps a local copy of a remote object's sample-rate-conversion settings and sends setter calls
 * back through a remoting context. Populate decodes key/value pairs from a byte buffer into 26
 * private backing fields. On any pass after the first, it clears every field with Reset before
 * decoding and raises the Changed event after decoding. The interface getters read those fields
 * through the base class's Read helper. Each Set method serializes one argument, hands it to
 * CallMethod together with this proxy's object id, and relays the reply to the caller's callback.
 * Setters never write the local fields; only Populate and Reset do.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Implements the settings interface explicitly, so its members are reachable only through a
/// SampleRateConversionItem or IReferenceTypeProxy reference. The base class is parameterized on
/// this proxy type and a remoting thread type, and it supplies Read, Post, WriteBarrier, FireEvent
/// and the handler helpers used below.
/// </summary>
public class Eldelin_Broker_Api_SampleRateConversionItem_Proxy : SharedObject<Eldelin_Broker_Api_SampleRateConversionItem_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.SampleRateConversionItem {
  /// <summary>
  /// Both values are readonly, so a proxy stays bound to one context and object id for its whole
  /// life. Until Populate runs, every backing field holds its language default: false, null or 0.
  /// </summary>
  internal Eldelin_Broker_Api_SampleRateConversionItem_Proxy(IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }
  /// <summary>
  /// MemberwiseClone makes a shallow copy. The copy keeps the same _cx and _oid and copies the
  /// bool, int, double and string fields. It also holds the very same DataList references, so list
  /// instances are shared between the original and the copy.
  /// </summary>
  protected override Eldelin_Broker_Api_SampleRateConversionItem_Proxy Copy() {
    var copy = (Eldelin_Broker_Api_SampleRateConversionItem_Proxy)MemberwiseClone();
    return copy;
  }
  /// <summary>
  /// Exposes the context and object id to code that sees this proxy only as an IReferenceTypeProxy.
  /// </summary>
  IRemotingContext IReferenceTypeProxy.Context {
    get { return _cx; }
  }
  long IReferenceTypeProxy.ObjectId {
    get { return _oid; }
  }
  /// <summary>
  /// Sets each of the 26 backing fields to the default of its type and leaves _cx and _oid alone.
  /// Populate calls it before applying an update, so a property missing from that update reads
  /// afterwards as false, null or 0, not as its previous value.
  /// </summary>
  internal void Reset() {
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssrcfiltertype = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportedsrcfiltertype = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_srcfiltertype = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdmodulator = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdmodulator = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdmodulator = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsparalleldsdmodulator = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_paralleldsdmodulator = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsallowdsdprocessing = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_allowdsdprocessing = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssamplerateconversionmode = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportedsamplerateconversionmodes = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_samplerateconversionmode = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssamplerateconversionrules = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_samplerateconversionrules = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdoutputrate = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdoutputrates = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdoutputrate = 0;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdoutputgainadjustmentdb = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdoutputgainadjustmentdb = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdoutputgainadjustmentdb = 0;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdtopcmfilter = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdtopcmfilter = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdtopcmfiltervalues = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdtopcmgain = false;
    _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdtopcmgain = 0;
  }
  /// <summary>
  /// The props array maps each wire key to a PropertyMapping whose LocalId picks the field to fill.
  /// The pos argument is advanced by ref past the terminating zero key, so the caller can keep
  /// reading the same buffer afterwards. When initial is true, no barrier, Reset or event happens;
  /// values are simply written over the fields as they stand.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    // The base-class WriteBarrier is called before any field changes, then Reset clears
    // everything, so a later update replaces the whole state rather than merging into it.
    if (!initial) {
      WriteBarrier(false);
      Reset();
    }
    int key;
    // Each key is a flex-encoded int, and a key of 0 ends the list, so props[0] is never looked
    // up. A key at or past props.Length throws IndexOutOfRangeException from the array index.
    while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var pm = props[key];
      // The switch uses pm.LocalId, not the raw key, so wire numbering may differ from local
      // numbering. For example, if props[5].LocalId is 13, key 5 reads a string into the
      // sample-rate-conversion mode field. Local ids 1 to 26 follow the field declaration order.
      switch (pm.LocalId) {
      case 1:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssrcfiltertype = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 2:
        // List-valued properties come from _cx.GetObject and are cast to the expected DataList
        // type. An object of another type makes the cast throw InvalidCastException, while a null
        // result is stored as null.
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportedsrcfiltertype = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
        break;
      case 3:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_srcfiltertype = RemotingUtils.ReadString(r, ref pos);
        break;
      case 4:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdmodulator = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 5:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdmodulator = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
        break;
      case 6:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdmodulator = RemotingUtils.ReadString(r, ref pos);
        break;
      case 7:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsparalleldsdmodulator = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 8:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_paralleldsdmodulator = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 9:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsallowdsdprocessing = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 10:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_allowdsdprocessing = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 11:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssamplerateconversionmode = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 12:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportedsamplerateconversionmodes = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
        break;
      case 13:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_samplerateconversionmode = RemotingUtils.ReadString(r, ref pos);
        break;
      case 14:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssamplerateconversionrules = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 15:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_samplerateconversionrules = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SampleRateConversionRule>)_cx.GetObject(r, ref pos);
        break;
      case 16:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdoutputrate = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 17:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdoutputrates = (Zalsabex.Broker.Api.DataList<int>)_cx.GetObject(r, ref pos);
        break;
      case 18:
        // Integer and double values are read straight from the buffer with the matching
        // RemotingUtils reader, and each read advances pos by whatever that reader consumed.
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdoutputrate = RemotingUtils.ReadInteger(r, ref pos);
        break;
      case 19:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdoutputgainadjustmentdb = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 20:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdoutputgainadjustmentdb = (Zalsabex.Broker.Api.DataList<double>)_cx.GetObject(r, ref pos);
        break;
      case 21:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdoutputgainadjustmentdb = RemotingUtils.ReadDouble(r, ref pos);
        break;
      case 22:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdtopcmfilter = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 23:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdtopcmfilter = RemotingUtils.ReadString(r, ref pos);
        break;
      case 24:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdtopcmfiltervalues = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
        break;
      case 25:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdtopcmgain = RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 26:
        _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdtopcmgain = RemotingUtils.ReadDouble(r, ref pos);
        break;
      // An unrecognised local id is not an error. pm.Skip moves pos past that value so the next
      // flex int read is again a key, which keeps the loop aligned.
      default:
        pm.Skip(r, ref pos);
        break;
      }
    }

    // The event fires only after the whole update is decoded, so handlers see every field at its
    // new value. Each handler receives this proxy cast to the interface type.
    if (!initial) {
      FireEvent(Eldelin_Broker_Api_SampleRateConversionItem_ChangedEvent, h => h((Zalsabex.Broker.Api.SampleRateConversionItem)this));
    }
  }
  /// <summary>
  /// The switch has only a default branch, so every event id, whatever its value, throws
  /// MissingEventException with the id in the message.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    switch (eid) {
    default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }
  /// <summary>
  /// Static, so one Event instance serves as the key for every proxy of this class. AddHandler,
  /// RemoveHandler and FireEvent all receive this same object.
  /// </summary>
  static Event<Action<Zalsabex.Broker.Api.SampleRateConversionItem>> Eldelin_Broker_Api_SampleRateConversionItem_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.SampleRateConversionItem>>();
  /// <summary>
  /// Subscriptions go through the base-class handler helpers rather than a plain delegate field.
  /// Populate raises the event only on non-initial passes.
  /// </summary>
  event Action<Zalsabex.Broker.Api.SampleRateConversionItem> Zalsabex.Broker.Api.SampleRateConversionItem.Changed {
    add { AddHandler(Eldelin_Broker_Api_SampleRateConversionItem_ChangedEvent, value); }
    remove { RemoveHandler(Eldelin_Broker_Api_SampleRateConversionItem_ChangedEvent, value); }
  }
  /// <summary>
  /// Each setter follows the same pattern. Post runs a lambda that receives a client context. The
  /// argument is serialized into a MemoryStream, and ToArray copies the bytes, so disposing the
  /// stream after CallMethod does not touch the array passed on. CallMethod gets _oid, a fixed
  /// number that differs per setter, and the bytes. The reply is wrapped in Base.Result and posted
  /// to the client context only when cb_result is not null; with a null callback the reply is
  /// dropped.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetSRCFilterType(string value, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteString(value, ms);
        _cx.CallMethod(_oid, 361, ms.ToArray(), result => {
          // The callback is posted to clientcx rather than invoked directly inside CallMethod's
          // reply handler.
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// Same as SetSRCFilterType, with a different number passed to CallMethod. The local DSDModulator
  /// getter keeps its old value until a later Populate writes a new one.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetDSDModulator(string value, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteString(value, ms);
        _cx.CallMethod(_oid, 362, ms.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// The flag is written with WriteBoolean, so the payload holds a single encoded bool.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetParallelDSDModulator(bool enable, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteBoolean(enable, ms);
        _cx.CallMethod(_oid, 363, ms.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// Same boolean encoding as SetParallelDSDModulator, sent with its own CallMethod number.
  /// AllowDSDProcessing reflects the change only after a later Populate.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetAllowDSDProcessing(bool enable, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteBoolean(enable, ms);
        _cx.CallMethod(_oid, 364, ms.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// The mode string is sent as given, with no check against SupportedSampleRateConversionModes on
  /// this side.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetSampleRateConversionMode(string mode, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteString(mode, ms);
        _cx.CallMethod(_oid, 365, ms.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// The rate is encoded with WriteInteger, and nothing here checks it against
  /// SupportedDsdOutputRates before sending.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetDsdOutputRate(int rate, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteInteger(rate, ms);
        _cx.CallMethod(_oid, 366, ms.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// Sends the double through WriteDouble. No range or list check is made against
  /// SupportedDsdOutputGainAdjustmentDb here.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetDsdOutputGainAdjustmentDb(double db, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteDouble(db, ms);
        _cx.CallMethod(_oid, 367, ms.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// The filter name is written as a string. SupportedDsdToPcmFilterValues is not consulted before
  /// the call.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetDsdToPcmFilter(string filt, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteString(filt, ms);
        _cx.CallMethod(_oid, 368, ms.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// The last of the setters. It encodes the gain with WriteDouble and follows the same Post,
  /// CallMethod and callback sequence as the others.
  /// </summary>
  void Zalsabex.Broker.Api.SampleRateConversionItem.SetDsdToPcmGain(double gain, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var ms = new MemoryStream()) {
        RemotingUtils.WriteDouble(gain, ms);
        _cx.CallMethod(_oid, 369, ms.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }
  /// <summary>
  /// Each getter passes Read a lambda that selects one backing field from the instance p that Read
  /// hands in, not from this directly.
  /// </summary>
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsSRCFilterType {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssrcfiltertype); }
  }
  /// <summary>
  /// Returns the same DataList reference that Populate stored, so every caller shares one list
  /// object. The result is null before any value arrives or after a Reset that was not followed by
  /// this key.
  /// </summary>
  Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.SampleRateConversionItem.SupportedSRCFilterType {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportedsrcfiltertype); }
  }
  string Zalsabex.Broker.Api.SampleRateConversionItem.SRCFilterType {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_srcfiltertype); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsDSDModulator {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdmodulator); }
  }
  Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.SampleRateConversionItem.SupportedDSDModulator {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdmodulator); }
  }
  string Zalsabex.Broker.Api.SampleRateConversionItem.DSDModulator {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdmodulator); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsParallelDSDModulator {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsparalleldsdmodulator); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.ParallelDSDModulator {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_paralleldsdmodulator); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsAllowDSDProcessing {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsallowdsdprocessing); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.AllowDSDProcessing {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_allowdsdprocessing); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsSampleRateConversionMode {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssamplerateconversionmode); }
  }
  Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.SampleRateConversionItem.SupportedSampleRateConversionModes {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportedsamplerateconversionmodes); }
  }
  string Zalsabex.Broker.Api.SampleRateConversionItem.SampleRateConversionMode {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_samplerateconversionmode); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsSampleRateConversionRules {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssamplerateconversionrules); }
  }
  /// <summary>
  /// The rule list is read from GetObject like the other lists and is replaced as a whole on each
  /// update, never merged.
  /// </summary>
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SampleRateConversionRule> Zalsabex.Broker.Api.SampleRateConversionItem.SampleRateConversionRules {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_samplerateconversionrules); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsDsdOutputRate {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdoutputrate); }
  }
  Zalsabex.Broker.Api.DataList<int> Zalsabex.Broker.Api.SampleRateConversionItem.SupportedDsdOutputRates {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdoutputrates); }
  }
  /// <summary>
  /// Reads 0 both when the remote sent 0 and when the property was absent from the last non-initial
  /// update, because Reset sets it to 0.
  /// </summary>
  int Zalsabex.Broker.Api.SampleRateConversionItem.DsdOutputRate {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdoutputrate); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsDsdOutputGainAdjustmentDb {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdoutputgainadjustmentdb); }
  }
  Zalsabex.Broker.Api.DataList<double> Zalsabex.Broker.Api.SampleRateConversionItem.SupportedDsdOutputGainAdjustmentDb {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdoutputgainadjustmentdb); }
  }
  /// <summary>
  /// Like the other doubles, this reads 0 after a Reset when the update did not carry this key.
  /// </summary>
  double Zalsabex.Broker.Api.SampleRateConversionItem.DsdOutputGainAdjustmentDb {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdoutputgainadjustmentdb); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsDsdToPcmFilter {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdtopcmfilter); }
  }
  string Zalsabex.Broker.Api.SampleRateConversionItem.DsdToPcmFilter {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdtopcmfilter); }
  }
  Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.SampleRateConversionItem.SupportedDsdToPcmFilterValues {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdtopcmfiltervalues); }
  }
  bool Zalsabex.Broker.Api.SampleRateConversionItem.SupportsDsdToPcmGain {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdtopcmgain); }
  }
  double Zalsabex.Broker.Api.SampleRateConversionItem.DsdToPcmGain {
    get { return Read(p => p._backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdtopcmgain); }
  }
  /// <summary>
  /// Used by Populate to decode list objects and by every setter to issue CallMethod.
  /// </summary>
  readonly IRemotingContext _cx;
  /// <summary>
  /// Sent as the first argument of each CallMethod, so all setter calls address the same object id
  /// given to the constructor.
  /// </summary>
  readonly long _oid;
  /// <summary>
  /// Backing fields hold the last decoded values. Only Populate and Reset assign them, and each is
  /// declared in the same order as its LocalId, from 1 to 26.
  /// </summary>
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssrcfiltertype;
  Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportedsrcfiltertype;
  string _backing__Eldelin_Broker_Api_SampleRateConversionItem_srcfiltertype;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdmodulator;
  Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdmodulator;
  string _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdmodulator;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsparalleldsdmodulator;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_paralleldsdmodulator;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsallowdsdprocessing;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_allowdsdprocessing;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssamplerateconversionmode;
  Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportedsamplerateconversionmodes;
  string _backing__Eldelin_Broker_Api_SampleRateConversionItem_samplerateconversionmode;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportssamplerateconversionrules;
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SampleRateConversionRule> _backing__Eldelin_Broker_Api_SampleRateConversionItem_samplerateconversionrules;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdoutputrate;
  Zalsabex.Broker.Api.DataList<int> _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdoutputrates;
  /// <summary>
  /// An int with default 0 that holds the last decoded value for local id 18.
  /// </summary>
  int _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdoutputrate;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdoutputgainadjustmentdb;
  Zalsabex.Broker.Api.DataList<double> _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdoutputgainadjustmentdb;
  double _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdoutputgainadjustmentdb;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdtopcmfilter;
  string _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdtopcmfilter;
  Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_SampleRateConversionItem_supporteddsdtopcmfiltervalues;
  bool _backing__Eldelin_Broker_Api_SampleRateConversionItem_supportsdsdtopcmgain;
  /// <summary>
  /// The last field, matching local id 26. Reset returns it to 0.
  /// </summary>
  double _backing__Eldelin_Broker_Api_SampleRateConversionItem_dsdtopcmgain;
}
