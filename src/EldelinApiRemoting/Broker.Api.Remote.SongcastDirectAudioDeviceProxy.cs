/*
 * Presents a remote audio device as a local proxy object that keeps a cached copy of the remote
 * object's properties and turns interface calls into remote invocations. Populate decodes a byte
 * record of key/value pairs into the cached fields. On a later update it first runs WriteBarrier
 * and Reset, and after decoding it fires the Changed event once. The property getters read only
 * this cache through Read and never contact the remote side. Each command is queued with Post,
 * writes its arguments into a MemoryStream and calls CallMethod with this object's id and a fixed
 * method number; any reply is decoded with GetObject and handed to the caller's callback through
 * clientcx.Post.
 */
using System;
using System.IO;
using Base;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Implements both SongcastDirectAudioDevice and AudioDevice explicitly, so callers reach its
/// members only through those interface types; the remote object is identified by the _cx and _oid
/// pair.
/// </summary>
public class Eldelin_Broker_Api_SongcastDirectAudioDevice_Proxy : SharedObject<Eldelin_Broker_Api_SongcastDirectAudioDevice_Proxy,RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.SongcastDirectAudioDevice, global::Zalsabex.Broker.Api.AudioDevice {

    /// <summary>
    /// Remoting context used for every CallMethod, for GetObject when decoding object-valued
    /// properties and replies, and for PutObject when encoding arguments.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Remote object id sent with every CallMethod; it is exposed with _cx through
    /// IReferenceTypeProxy so the context can route records and events back to this proxy.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// These backing fields hold the last decoded value of each remote property; only Populate and
    /// Reset write them, and the getters read them.
    /// </summary>
    string _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_ipaddress;
    string _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_vendor;
    string _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_model;
    string _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_roomname;
    string _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_serial;
    string _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_configurl;
    string _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_version;
    bool _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_isenabled;
    global::Zalsabex.Broker.Api.Endpoint _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_endpoint;
    global::Zalsabex.Broker.Api.AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_commonconfig;
    bool _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_supportsdisablevolume;
    bool _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_disablevolume;
    bool _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_supportsresyncdelay;
    double _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_resyncdelay;
    global::Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_product;
    string _backing__Eldelin_Broker_Api_AudioDevice_productstate;
    global::Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
    string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
    string _backing__Eldelin_Broker_Api_AudioDevice_name;
    string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
    global::Zalsabex.Broker.Api.EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;

    /// <summary>
    /// Because the field is static, it is one Event object shared by every proxy of this type;
    /// AddHandler, RemoveHandler and FireEvent receive it as an argument.
    /// </summary>
    private static Event<Action<global::Zalsabex.Broker.Api.SongcastDirectAudioDevice>> Eldelin_Broker_Api_SongcastDirectAudioDevice_ChangedEvent = new Event<Action<global::Zalsabex.Broker.Api.SongcastDirectAudioDevice>>();

    /// <summary>
    /// Stores only the identity; every cached field stays at its default (null, false or 0) until
    /// Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_SongcastDirectAudioDevice_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy shares _cx, _oid and the same Endpoint,
    /// AudioDeviceCommonConfig and Product references as the original.
    /// </summary>
    protected override Eldelin_Broker_Api_SongcastDirectAudioDevice_Proxy Copy() {
        var proxy = (Eldelin_Broker_Api_SongcastDirectAudioDevice_Proxy) MemberwiseClone();
        return proxy;
    }

    IRemotingContext IReferenceTypeProxy.Context {
        get { return _cx ; }
    }

    long IReferenceTypeProxy.ObjectId {
        get { return _oid ; }
    }

    /// <summary>
    /// Returns every cached field to its type default, so a property missing from the next update
    /// record reads as null, false or 0 rather than keeping a stale value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_ipaddress = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_vendor = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_model = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_roomname = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_serial = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_configurl = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_version = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_isenabled = (bool) false;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_endpoint = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_commonconfig = null;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_supportsdisablevolume = (bool) false;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_disablevolume = (bool) false;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_supportsresyncdelay = (bool) false;
        _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_resyncdelay = (double) 0;
        _backing__Eldelin_Broker_Api_AudioDevice_product = null;
        _backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
        _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
        _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
        _backing__Eldelin_Broker_Api_AudioDevice_name = null;
        _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
        _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (global::Zalsabex.Broker.Api.EndpointType) 0;
    }

    /// <summary>
    /// Reads one record from r starting at pos and advances pos through the ref parameter, so the
    /// caller can carry on past the record; props maps each wire key to a PropertyMapping whose
    /// LocalId picks the field to fill.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // An update replaces the whole cache: WriteBarrier(false) runs first, then Reset clears
        // every field; on the initial call the constructor has already left the defaults in place.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }

        int k;
        // Each entry is a flex-int key followed by its value, and key 0 ends the record; k indexes
        // props directly, so a key outside the array throws IndexOutOfRangeException. For example,
        // if props[3].LocalId is 19, the sequence key 3, a string, key 0 sets only the name field.
        while((k = RemotingUtils.ReadFlexInt(r,ref pos)) != 0) {
            var p = props[k];
            switch(p.LocalId) {
            case 1:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_ipaddress = RemotingUtils.ReadString(r,ref pos);
                break;
            case 2:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_vendor = RemotingUtils.ReadString(r,ref pos);
                break;
            case 3:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_model = RemotingUtils.ReadString(r,ref pos);
                break;
            case 4:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_roomname = RemotingUtils.ReadString(r,ref pos);
                break;
            case 5:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_serial = RemotingUtils.ReadString(r,ref pos);
                break;
            case 6:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_configurl = RemotingUtils.ReadString(r,ref pos);
                break;
            case 7:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_version = RemotingUtils.ReadString(r,ref pos);
                break;
            case 8:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_isenabled = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 9:
                    // Object-valued properties are decoded by the context and then cast; a decoded
                    // object of another type throws InvalidCastException here.
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_endpoint = (global::Zalsabex.Broker.Api.Endpoint) _cx.GetObject(r,ref pos);
                break;
            case 10:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_commonconfig = (global::Zalsabex.Broker.Api.AudioDeviceCommonConfig) _cx.GetObject(r,ref pos);
                break;
            case 11:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_supportsdisablevolume = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 12:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_disablevolume = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 13:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_supportsresyncdelay = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            case 14:
                    _backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_resyncdelay = RemotingUtils.ReadDouble(r,ref pos);
                break;
            case 15:
                    _backing__Eldelin_Broker_Api_AudioDevice_product = (global::Zalsabex.Broker.Api.Product) _cx.GetObject(r,ref pos);
                break;
            case 16:
                    _backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r,ref pos);
                break;
            case 17:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (global::Zalsabex.Broker.Api.Product) _cx.GetObject(r,ref pos);
                break;
            case 18:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r,ref pos);
                break;
            case 19:
                    _backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r,ref pos);
                break;
            case 20:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r,ref pos);
                break;
            case 21:
                    // The integer is cast to EndpointType without a range check, so a value with
                    // no named member is stored as it is.
                    _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (global::Zalsabex.Broker.Api.EndpointType) RemotingUtils.ReadInteger(r,ref pos);
                break;
            // An unknown LocalId still consumes its value through Skip; without that, pos would
            // land inside the value and the next key would be read from the wrong bytes.
            default: p.Skip(r,ref pos); break;
            }
        }
        // The event fires only for updates, not for the initial fill, and only once after all
        // fields are decoded, so handlers see a complete record; each handler receives this proxy.
        if (!initial) {
            FireEvent(Eldelin_Broker_Api_SongcastDirectAudioDevice_ChangedEvent, h => h((global::Zalsabex.Broker.Api.SongcastDirectAudioDevice) this ));
        }
    }

    /// <summary>
    /// This type handles no event ids, so every id sent here throws MissingEventException, with the
    /// id included in the message.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch(eid) {
        default: throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Subscriptions go into the static Changed event, which Populate fires after each non-initial
    /// update.
    /// </summary>
    event Action<global::Zalsabex.Broker.Api.SongcastDirectAudioDevice> global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.Changed {
        add { AddHandler(Eldelin_Broker_Api_SongcastDirectAudioDevice_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_SongcastDirectAudioDevice_ChangedEvent, value); }
    }

    /// <summary>
    /// Sends an empty payload as method 237; on success an Endpoint is decoded from the start of
    /// the reply, and on failure the failed result is wrapped unchanged. With a null cb_result the
    /// call is still made, but its outcome is dropped.
    /// </summary>
    void global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.Enable(ResultCallback<global::Zalsabex.Broker.Api.Endpoint> cb_result) {
        Post(clientcx => {
            using(var ms = new MemoryStream()){
                _cx.CallMethod(_oid,237,ms.ToArray(),result => {
                    if(result.IsSuccess){
                        var pos = 0;
                        var r = result.Value;
                        var ret = (global::Zalsabex.Broker.Api.Endpoint) _cx.GetObject(r,ref pos);
                        if(cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.Endpoint>(ret)));
                    } else {
                        if(cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.Endpoint>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 238 with an empty payload; only success or failure reaches the callback, because the
    /// reply body is not decoded.
    /// </summary>
    void global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.Disable(ResultCallback cb_result) {
        Post(clientcx => {
            using(var ms = new MemoryStream()){
                _cx.CallMethod(_oid,238,ms.ToArray(),result => {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Method 239 with a single boolean argument; this CallMethod overload takes no callback, so
    /// the caller gets no result or error, and the cached DisableVolume changes only when a later
    /// Populate brings the new value.
    /// </summary>
    void global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.SetDisableVolume(bool enabled) {
        Post(clientcx => {
            using(var ms = new MemoryStream()){
                RemotingUtils.WriteBoolean(enabled,ms);
                _cx.CallMethod(_oid,239,ms.ToArray());
            }
        });
    }

    /// <summary>
    /// Method 240 with a single double argument, sent without a range check and without a reply
    /// callback; ResyncDelay reflects the change only after a later Populate.
    /// </summary>
    void global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.SetResyncDelay(double delay) {
        Post(clientcx => {
            using(var ms = new MemoryStream()){
                RemotingUtils.WriteDouble(delay,ms);
                _cx.CallMethod(_oid,240,ms.ToArray());
            }
        });
    }

    /// <summary>
    /// The overload without parameters uses method 241 and an empty payload; the overload that
    /// takes BeginSetupParameters uses 242, so the two are told apart by method number.
    /// </summary>
    void global::Zalsabex.Broker.Api.AudioDevice.BeginSetup(ResultCallback<global::Zalsabex.Broker.Api.AudioDeviceSetup> cb_result) {
        Post(clientcx => {
            using(var ms = new MemoryStream()){
                _cx.CallMethod(_oid,241,ms.ToArray(),result => {
                    if(result.IsSuccess){
                        var pos = 0;
                        var r = result.Value;
                        var ret = (global::Zalsabex.Broker.Api.AudioDeviceSetup) _cx.GetObject(r,ref pos);
                        if(cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.AudioDeviceSetup>(ret)));
                    } else {
                        if(cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.AudioDeviceSetup>(result)));
                    }
                });
            }
        });
    }

    void global::Zalsabex.Broker.Api.AudioDevice.BeginSetup(global::Zalsabex.Broker.Api.BeginSetupParameters ps,ResultCallback<global::Zalsabex.Broker.Api.AudioDeviceSetup> cb_result) {
        Post(clientcx => {
            using(var ms = new MemoryStream()){
                // The parameters object is written into the payload before the call; it is the
                // only argument, so the payload holds just ps as PutObject encodes it with false.
                _cx.PutObject(ps,ms,false);
                _cx.CallMethod(_oid,242,ms.ToArray(),result => {
                    if(result.IsSuccess){
                        var pos = 0;
                        var r = result.Value;
                        var ret = (global::Zalsabex.Broker.Api.AudioDeviceSetup) _cx.GetObject(r,ref pos);
                        if(cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.AudioDeviceSetup>(ret)));
                    } else {
                        if(cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.AudioDeviceSetup>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Each getter returns the value cached by the last Populate, passed through Read; a change on
    /// the remote side shows here only after the next update record, which is when Changed fires.
    /// </summary>
    string global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.IPAddress {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_ipaddress); }
    }

    string global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.Vendor {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_vendor); }
    }

    string global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.Model {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_model); }
    }

    string global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.RoomName {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_roomname); }
    }

    string global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.Serial {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_serial); }
    }

    string global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.ConfigUrl {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_configurl); }
    }

    string global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.Version {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_version); }
    }

    bool global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.IsEnabled {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_isenabled); }
    }

    global::Zalsabex.Broker.Api.Endpoint global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.Endpoint {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_endpoint); }
    }

    global::Zalsabex.Broker.Api.AudioDeviceCommonConfig global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.CommonConfig {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_commonconfig); }
    }

    bool global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.SupportsDisableVolume {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_supportsdisablevolume); }
    }

    bool global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.DisableVolume {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_disablevolume); }
    }

    bool global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.SupportsResyncDelay {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_supportsresyncdelay); }
    }

    double global::Zalsabex.Broker.Api.SongcastDirectAudioDevice.ResyncDelay {
        get { return Read(self => self._backing__Eldelin_Broker_Api_SongcastDirectAudioDevice_resyncdelay); }
    }

    global::Zalsabex.Broker.Api.Product global::Zalsabex.Broker.Api.AudioDevice.Product {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AudioDevice_product); }
    }

    string global::Zalsabex.Broker.Api.AudioDevice.ProductState {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AudioDevice_productstate); }
    }

    global::Zalsabex.Broker.Api.Product global::Zalsabex.Broker.Api.AudioDevice.BridgedProduct {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); }
    }

    string global::Zalsabex.Broker.Api.AudioDevice.BridgedProductState {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); }
    }

    string global::Zalsabex.Broker.Api.AudioDevice.Name {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AudioDevice_name); }
    }

    string global::Zalsabex.Broker.Api.AudioDevice.BridgedDeviceName {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); }
    }

    /// <summary>
    /// Holds whatever integer the last update sent, cast to EndpointType, or 0 after Reset and
    /// before the first Populate.
    /// </summary>
    global::Zalsabex.Broker.Api.EndpointType global::Zalsabex.Broker.Api.AudioDevice.EndpointType {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); }
    }
}
