using System;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
/// <summary>
/// The device interfaces ValbedorAudioDevice and AudioDevice are implemented explicitly, so callers
/// reach these members only through an interface reference, never through the class type itself.
/// </summary>
public class Eldelin_Broker_Api_ValbedorAudioDevice_Proxy: SharedObject<Eldelin_Broker_Api_ValbedorAudioDevice_Proxy, RemotingThread>, IReferenceTypeProxy, ValbedorAudioDevice, AudioDevice
{
    /// <summary>
    /// Remoting context used to decode object references, serialize arguments and send calls; it is
    /// set once in the constructor.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote object. Every CallMethod in this class passes it as the call's
    /// target.
    /// </summary>
    private readonly long _oid;
    internal Eldelin_Broker_Api_ValbedorAudioDevice_Proxy (IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares _cx, _oid and the same Endpoint,
    /// Product and config references rather than copies of them.
    /// </summary>
    protected override Eldelin_Broker_Api_ValbedorAudioDevice_Proxy Copy ()
    {
        var proxy = (Eldelin_Broker_Api_ValbedorAudioDevice_Proxy)MemberwiseClone ();
        return proxy;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Each backing field caches one interface property. Only Reset and Populate write them, and
    /// the explicit getters further down read them through Read.
    /// </summary>
    private System.Guid _backing__Eldelin_Broker_Api_ValbedorAudioDevice_valbedorendpointid;
    private bool _backing__Eldelin_Broker_Api_ValbedorAudioDevice_ispaired;
    private System.Nullable<System.Guid> _backing__Eldelin_Broker_Api_ValbedorAudioDevice_pairedbrokerid;
    private string _backing__Eldelin_Broker_Api_ValbedorAudioDevice_pairedbrokername;
    private string _backing__Eldelin_Broker_Api_ValbedorAudioDevice_ipaddress;
    private string _backing__Eldelin_Broker_Api_ValbedorAudioDevice_model;
    private string _backing__Eldelin_Broker_Api_ValbedorAudioDevice_serial;
    private string _backing__Eldelin_Broker_Api_ValbedorAudioDevice_updateversion;
    private string _backing__Eldelin_Broker_Api_ValbedorAudioDevice_displayversion;
    private Endpoint _backing__Eldelin_Broker_Api_ValbedorAudioDevice_endpoint;
    private bool _backing__Eldelin_Broker_Api_ValbedorAudioDevice_supportsresyncdelay;
    private double _backing__Eldelin_Broker_Api_ValbedorAudioDevice_resyncdelay;
    private AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_ValbedorAudioDevice_commonconfig;
    private bool _backing__Eldelin_Broker_Api_ValbedorAudioDevice_supportsdisablevolume;
    private bool _backing__Eldelin_Broker_Api_ValbedorAudioDevice_disablevolume;
    private Product _backing__Eldelin_Broker_Api_AudioDevice_product;
    private string _backing__Eldelin_Broker_Api_AudioDevice_productstate;
    private Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
    private string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
    private string _backing__Eldelin_Broker_Api_AudioDevice_name;
    private string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
    private EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;
    /// <summary>
    /// Returns every cached property to its type's default value: null for strings and object
    /// references, false for flags, 0 for the delay, and the zero value for the enum.
    /// </summary>
    internal void Reset ()
    {
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_valbedorendpointid = default(System.Guid);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_ispaired = default(bool);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_pairedbrokerid = default(System.Nullable<System.Guid>);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_pairedbrokername = default(string);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_ipaddress = default(string);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_model = default(string);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_serial = default(string);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_updateversion = default(string);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_displayversion = default(string);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_endpoint = default(Endpoint);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_supportsresyncdelay = default(bool);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_resyncdelay = default(double);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_commonconfig = default(AudioDeviceCommonConfig);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_supportsdisablevolume = default(bool);
        _backing__Eldelin_Broker_Api_ValbedorAudioDevice_disablevolume = default(bool);
        _backing__Eldelin_Broker_Api_AudioDevice_product = default(Product);
        _backing__Eldelin_Broker_Api_AudioDevice_productstate = default(string);
        _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = default(Product);
        _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = default(string);
        _backing__Eldelin_Broker_Api_AudioDevice_name = default(string);
        _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = default(string);
        _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = default(EndpointType);
    }
    /// <summary>
    /// Decodes a property update from r, starting at pos and leaving pos just past the terminating
    /// zero. props maps each wire index to a PropertyMapping whose LocalId chooses the field to
    /// fill.
    /// </summary>
    internal void Populate (PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Because Reset runs before any value is read, an update replaces the whole snapshot. Any
        // property missing from the buffer ends up at its default instead of keeping its old
        // value. An initial fill skips both WriteBarrier and Reset.
        if (!initial) { WriteBarrier (false); Reset (); }
        int p;
        // The buffer is a list of wire indices, each followed by its value, ended by an index of
        // 0. For example, if props[3].LocalId is 20, the pair for index 3 is read as a string into
        // the name field. The next index is then read, and a 0 ends the loop.
        while ((p = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var rm = props [p];
            // The switch is on LocalId, not on p, so the sender's index numbering can differ from
            // the field numbering used here.
            switch (rm.LocalId)
            {
            case 1: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_valbedorendpointid = RemotingUtils.ReadGuid(r, ref pos); break;
            case 2: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_ispaired = RemotingUtils.ReadBoolean(r, ref pos); break;
            case 3: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_pairedbrokerid = RemotingUtils.ReadOptionalGuid(r, ref pos); break;
            case 4: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_pairedbrokername = RemotingUtils.ReadString(r, ref pos); break;
            case 5: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_ipaddress = RemotingUtils.ReadString(r, ref pos); break;
            case 6: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_model = RemotingUtils.ReadString(r, ref pos); break;
            case 7: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_serial = RemotingUtils.ReadString(r, ref pos); break;
            case 8: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_updateversion = RemotingUtils.ReadString(r, ref pos); break;
            case 9: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_displayversion = RemotingUtils.ReadString(r, ref pos); break;
            // Object-valued properties are decoded by the context and then cast. A decoded object
            // of another type makes the cast throw InvalidCastException partway through the
            // update.
            case 10: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_endpoint = (Endpoint)_cx.GetObject(r, ref pos); break;
            case 11: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_supportsresyncdelay = RemotingUtils.ReadBoolean(r, ref pos); break;
            case 12: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_resyncdelay = RemotingUtils.ReadDouble(r, ref pos); break;
            case 13: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_commonconfig = (AudioDeviceCommonConfig)_cx.GetObject(r, ref pos); break;
            case 14: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_supportsdisablevolume = RemotingUtils.ReadBoolean(r, ref pos); break;
            case 15: _backing__Eldelin_Broker_Api_ValbedorAudioDevice_disablevolume = RemotingUtils.ReadBoolean(r, ref pos); break;
            case 16: _backing__Eldelin_Broker_Api_AudioDevice_product = (Product)_cx.GetObject(r, ref pos); break;
            case 17: _backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos); break;
            case 18: _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Product)_cx.GetObject(r, ref pos); break;
            case 19: _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r, ref pos); break;
            case 20: _backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r, ref pos); break;
            case 21: _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r, ref pos); break;
            // The enum arrives as an integer and is cast without a range check, so an undefined
            // number is stored unchanged.
            case 22: _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (EndpointType)RemotingUtils.ReadInteger(r, ref pos); break;
            // When LocalId matches no field, the mapping skips that value's bytes, so the pairs
            // after it still line up.
            default: rm.Skip (r, ref pos); break;
            }
        }
        // Changed fires only for non-initial updates, and only after every field in the buffer has
        // been stored. Handlers therefore see a complete new snapshot.
        if (!initial) { FireEvent (Eldelin_Broker_Api_ValbedorAudioDevice_ChangedEvent, h => h((ValbedorAudioDevice)this)); }
    }
    /// <summary>
    /// This proxy declares no remote events, so any event id throws MissingEventException, with the
    /// id in its message.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
        default: throw new MissingEventException ("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// Handlers are registered and removed through the base class under the static event key below.
    /// Populate raises them through FireEvent.
    /// </summary>
    event Action<ValbedorAudioDevice> ValbedorAudioDevice.Changed
    {
        add { AddHandler (Eldelin_Broker_Api_ValbedorAudioDevice_ChangedEvent, value); }
        remove { RemoveHandler (Eldelin_Broker_Api_ValbedorAudioDevice_ChangedEvent, value); }
    }
    /// <summary>
    /// A single static key shared by every instance of this class. It is passed to AddHandler,
    /// RemoveHandler and FireEvent.
    /// </summary>
    private static Event<Action<ValbedorAudioDevice>> Eldelin_Broker_Api_ValbedorAudioDevice_ChangedEvent = new Event<Action<ValbedorAudioDevice>> ();
    /// <summary>
    /// Sends remote method 325 with no arguments. On success, the reply bytes are decoded from
    /// position 0 into an Endpoint. On failure, the failed result is wrapped instead. The callback
    /// runs through clientcx.Post, not inside the CallMethod reply handler.
    /// </summary>
    void ValbedorAudioDevice.Pair (Base.ResultCallback<Endpoint> cb_result)
    {
        Post (clientcx =>
        {
            // Nothing is written to the stream, so the call carries a zero-length argument array.
            using (var w = new MemoryStream ()) {
                _cx.CallMethod (_oid, 325, w.ToArray (), result =>
                {
                    if (result.IsSuccess) {
                        int pos = 0;
                        var v = result.Value;
                        var ret = (Endpoint)_cx.GetObject (v, ref pos);
                        // With a null cb_result, the call is still sent but its outcome is
                        // dropped.
                        if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result<Endpoint> (ret)));
                    } else {
                        if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result<Endpoint> (result)));
                    }
                } );
            }
        } );
    }
    /// <summary>
    /// Sends remote method 326 with no arguments. The reply carries no value to decode, so success
    /// and failure both become a Base.Result built from the raw result.
    /// </summary>
    void ValbedorAudioDevice.Unpair (Base.ResultCallback cb_result)
    {
        Post (clientcx =>
        {
            using (var w = new MemoryStream ()) {
                _cx.CallMethod (_oid, 326, w.ToArray (), result =>
                {
                    // If no callback is given, the outcome is ignored.
                    if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result (result)));
                } );
            }
        } );
    }
    /// <summary>
    /// Sends method 327 with the delay encoded as a double, with no range check here. No reply
    /// callback is passed, and the cached ResyncDelay is not changed. The new value shows only
    /// after a later Populate brings it.
    /// </summary>
    void ValbedorAudioDevice.SetResyncDelay (double delay)
    {
        Post (clientcx =>
        {
            using (var w = new MemoryStream ()) {
                RemotingUtils.WriteDouble (delay, w);
                _cx.CallMethod (_oid, 327, w.ToArray ());
            }
        } );
    }
    /// <summary>
    /// Sends method 328 with a single boolean. As with the delay setter, no reply is awaited, and
    /// the cached DisableVolume changes only through a later Populate.
    /// </summary>
    void ValbedorAudioDevice.SetDisableVolume (bool enabled)
    {
        Post (clientcx =>
        {
            using (var w = new MemoryStream ()) {
                RemotingUtils.WriteBoolean (enabled, w);
                _cx.CallMethod (_oid, 328, w.ToArray ());
            }
        } );
    }
    /// <summary>
    /// Sends method 329 with no arguments. A successful reply is decoded into an AudioDeviceSetup
    /// and posted to the callback; a failed one is wrapped and posted the same way.
    /// </summary>
    void AudioDevice.BeginSetup (Base.ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result)
    {
        Post (clientcx =>
        {
            using (var w = new MemoryStream ()) {
                _cx.CallMethod (_oid, 329, w.ToArray (), result =>
                {
                    if (result.IsSuccess) {
                        int pos = 0;
                        var v = result.Value;
                        var ret = (Zalsabex.Broker.Api.AudioDeviceSetup)_cx.GetObject (v, ref pos);
                        if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup> (ret)));
                    } else {
                        if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup> (result)));
                    }
                } );
            }
        } );
    }
    /// <summary>
    /// Sends method 330. The parameters object is written into the argument stream with PutObject
    /// before the call, and the reply is handled like the overload above.
    /// </summary>
    void AudioDevice.BeginSetup (Zalsabex.Broker.Api.BeginSetupParameters ps, Base.ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result)
    {
        Post (clientcx =>
        {
            using (var w = new MemoryStream ()) {
                // ps must be serialized before w.ToArray() is taken, or the call would go out with
                // empty arguments.
                _cx.PutObject (ps, w, false);
                _cx.CallMethod (_oid, 330, w.ToArray (), result =>
                {
                    if (result.IsSuccess) {
                        int pos = 0;
                        var v = result.Value;
                        var ret = (Zalsabex.Broker.Api.AudioDeviceSetup)_cx.GetObject (v, ref pos);
                        if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup> (ret)));
                    } else {
                        if (cb_result != null) clientcx.Post (() => cb_result (new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup> (result)));
                    }
                } );
            }
        } );
    }
    /// <summary>
    /// Each getter returns the value stored by the latest Reset or Populate. None of them contacts
    /// the remote side.
    /// </summary>
    System.Guid ValbedorAudioDevice.ValbedorEndpointId { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_valbedorendpointid); } }
    bool ValbedorAudioDevice.IsPaired { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_ispaired); } }
    System.Nullable<System.Guid> ValbedorAudioDevice.PairedBrokerId { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_pairedbrokerid); } }
    string ValbedorAudioDevice.PairedBrokerName { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_pairedbrokername); } }
    string ValbedorAudioDevice.IPAddress { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_ipaddress); } }
    string ValbedorAudioDevice.Model { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_model); } }
    string ValbedorAudioDevice.Serial { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_serial); } }
    string ValbedorAudioDevice.UpdateVersion { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_updateversion); } }
    string ValbedorAudioDevice.DisplayVersion { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_displayversion); } }
    Endpoint ValbedorAudioDevice.Endpoint { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_endpoint); } }
    bool ValbedorAudioDevice.SupportsResyncDelay { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_supportsresyncdelay); } }
    double ValbedorAudioDevice.ResyncDelay { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_resyncdelay); } }
    AudioDeviceCommonConfig ValbedorAudioDevice.CommonConfig { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_commonconfig); } }
    bool ValbedorAudioDevice.SupportsDisableVolume { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_supportsdisablevolume); } }
    bool ValbedorAudioDevice.DisableVolume { get { return Read (self => self._backing__Eldelin_Broker_Api_ValbedorAudioDevice_disablevolume); } }
    /// <summary>
    /// These getters belong to the AudioDevice interface. They are filled by LocalIds 16 to 22 in
    /// Populate.
    /// </summary>
    Product AudioDevice.Product { get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_product); } }
    string AudioDevice.ProductState { get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_productstate); } }
    Product AudioDevice.BridgedProduct { get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); } }
    string AudioDevice.BridgedProductState { get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); } }
    string AudioDevice.Name { get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_name); } }
    string AudioDevice.BridgedDeviceName { get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); } }
    EndpointType AudioDevice.EndpointType { get { return Read (self => self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); } }
}
