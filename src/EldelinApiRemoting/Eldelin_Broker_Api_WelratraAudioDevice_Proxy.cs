/*
 * Mirrors one remote audio device object on the client. Populate decodes a property message from
 * the remoting context into cached fields, and the interface getters return those fields through
 * the shared-object base. Enable, Disable, SetDisableVolume and the two BeginSetup overloads are
 * queued with Post, write their arguments into a buffer, and call a numbered method on the object
 * id given at construction. Replies are decoded with the same context and passed back through the
 * client context's Post. Only Populate changes the cached state; no command writes a field
 * locally.
 */
using System;
using Eldelin.Concurrency;
using MusicDb;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using System.IO;

/// <summary>
/// Implements both the Welratra-specific members and the inherited AudioDevice members: the first
/// nine backing fields hold the former and the last seven the latter, matching LocalIds 1 to 9 and
/// 10 to 16 in Populate.
/// </summary>
public class Eldelin_Broker_Api_WelratraAudioDevice_Proxy : SharedObject<Eldelin_Broker_Api_WelratraAudioDevice_Proxy,RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.WelratraAudioDevice {
IRemotingContext _cx;
/// <summary>
/// Every CallMethod in this class passes _oid as its target, and ObjectId hands the same value to
/// the remoting layer.
/// </summary>
long _oid;
string _backing__Eldelin_Broker_Api_WelratraAudioDevice_sonosdeviceid;
string _backing__Eldelin_Broker_Api_WelratraAudioDevice_ipaddress;
string _backing__Eldelin_Broker_Api_WelratraAudioDevice_model;
string _backing__Eldelin_Broker_Api_WelratraAudioDevice_version;
bool _backing__Eldelin_Broker_Api_WelratraAudioDevice_isenabled;
Zalsabex.Broker.Api.Endpoint _backing__Eldelin_Broker_Api_WelratraAudioDevice_endpoint;
Zalsabex.Broker.Api.AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_WelratraAudioDevice_commonconfig;
bool _backing__Eldelin_Broker_Api_WelratraAudioDevice_supportsdisablevolume;
bool _backing__Eldelin_Broker_Api_WelratraAudioDevice_disablevolume;
Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_product;
string _backing__Eldelin_Broker_Api_AudioDevice_productstate;
Zalsabex.Broker.Api.Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
string _backing__Eldelin_Broker_Api_AudioDevice_name;
string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
Zalsabex.Broker.Api.EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;


/// <summary>
/// Every cached field keeps its default until Populate first runs.
/// </summary>
internal Eldelin_Broker_Api_WelratraAudioDevice_Proxy(IRemotingContext cx, long oid) {
_cx = cx;
_oid = oid;
}

protected override Eldelin_Broker_Api_WelratraAudioDevice_Proxy Copy() {
// MemberwiseClone is shallow, so the copy shares _cx, _oid and the same Endpoint, config and
// Product references, and both instances address the same remote object.
var res = (Eldelin_Broker_Api_WelratraAudioDevice_Proxy) MemberwiseClone();
return res;
}

IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
long IReferenceTypeProxy.ObjectId { get { return _oid; } }

/// <summary>
/// Returns every cached field to its type's default: null for strings and objects, false for flags,
/// and default(EndpointType) for the enum.
/// </summary>
internal void Reset() {
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_sonosdeviceid = null;
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_ipaddress = null;
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_model = null;
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_version = null;
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_isenabled = false;
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_endpoint = null;
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_commonconfig = null;
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_supportsdisablevolume = false;
this._backing__Eldelin_Broker_Api_WelratraAudioDevice_disablevolume = false;
this._backing__Eldelin_Broker_Api_AudioDevice_product = null;
this._backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
this._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
this._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
this._backing__Eldelin_Broker_Api_AudioDevice_name = null;
this._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
this._backing__Eldelin_Broker_Api_AudioDevice_endpointtype = default(Zalsabex.Broker.Api.EndpointType);
}

/// <summary>
/// Reads key/value pairs from r starting at pos and leaves pos just past the terminating zero key,
/// so a caller can keep parsing after it. Each key is an index into props, and that entry's
/// LocalId, not the key itself, picks the field.
/// </summary>
internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
// On a refresh the old state is wiped first, so a property missing from the message ends up null,
// false or default instead of keeping its earlier value. The first fill skips this and writes into
// the fields as they are.
if (!initial)
{
WriteBarrier(false);
Reset();
}
int k;
// Example: if r holds key 4, a string, then key 0, and props[4].LocalId is 14, the string becomes
// Name and the loop stops at the zero. Key 0 always ends the loop, so props[0] is never used, and
// a key at or beyond props.Length throws IndexOutOfRangeException.
while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
{
var p = props[k];
switch (p.LocalId)
{
case 1:
_backing__Eldelin_Broker_Api_WelratraAudioDevice_sonosdeviceid = RemotingUtils.ReadString(r, ref pos);
break;
case 2:
_backing__Eldelin_Broker_Api_WelratraAudioDevice_ipaddress = RemotingUtils.ReadString(r, ref pos);
break;
case 3:
_backing__Eldelin_Broker_Api_WelratraAudioDevice_model = RemotingUtils.ReadString(r, ref pos);
break;
case 4:
_backing__Eldelin_Broker_Api_WelratraAudioDevice_version = RemotingUtils.ReadString(r, ref pos);
break;
case 5:
_backing__Eldelin_Broker_Api_WelratraAudioDevice_isenabled = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 6:
// GetObject decodes the value through the context. The cast throws InvalidCastException if the
// decoded object is not an Endpoint, while null passes through.
_backing__Eldelin_Broker_Api_WelratraAudioDevice_endpoint = (Zalsabex.Broker.Api.Endpoint) _cx.GetObject(r, ref pos);
break;
case 7:
_backing__Eldelin_Broker_Api_WelratraAudioDevice_commonconfig = (Zalsabex.Broker.Api.AudioDeviceCommonConfig) _cx.GetObject(r, ref pos);
break;
case 8:
_backing__Eldelin_Broker_Api_WelratraAudioDevice_supportsdisablevolume = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 9:
_backing__Eldelin_Broker_Api_WelratraAudioDevice_disablevolume = RemotingUtils.ReadBoolean(r, ref pos);
break;
case 10:
_backing__Eldelin_Broker_Api_AudioDevice_product = (Zalsabex.Broker.Api.Product) _cx.GetObject(r, ref pos);
break;
case 11:
_backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos);
break;
case 12:
_backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Zalsabex.Broker.Api.Product) _cx.GetObject(r, ref pos);
break;
case 13:
_backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r, ref pos);
break;
case 14:
_backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r, ref pos);
break;
case 15:
_backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r, ref pos);
break;
case 16:
// The integer is cast without a range check, so a value outside the named EndpointType members is
// stored as it is.
_backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (Zalsabex.Broker.Api.EndpointType) RemotingUtils.ReadInteger(r, ref pos);
break;
default:
// Unknown LocalIds are handed to p.Skip with the same pos, and the next key is read from wherever
// Skip leaves it.
p.Skip(r, ref pos);
break;
}
}
// Changed fires only on a refresh and only after the whole message is read, so handlers see every
// field from one message together, with this proxy as the argument.
if (!initial)
FireEvent<Action<Zalsabex.Broker.Api.WelratraAudioDevice>>(Eldelin_Broker_Api_WelratraAudioDevice_ChangedEvent, (h) => h(this));
}

/// <summary>
/// Every event id lands here and throws MissingEventException naming the id; no event id is handled
/// by this proxy.
/// </summary>
void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
throw new MissingEventException("unknown event id: " + eid);
}

/// <summary>
/// The static Event object is the key passed to AddHandler, RemoveHandler and FireEvent for
/// Changed, and all instances of this proxy share it.
/// </summary>
static Event<Action<Zalsabex.Broker.Api.WelratraAudioDevice>> Eldelin_Broker_Api_WelratraAudioDevice_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.WelratraAudioDevice>>();
event Action<Zalsabex.Broker.Api.WelratraAudioDevice> Zalsabex.Broker.Api.WelratraAudioDevice.Changed {
add { AddHandler<Action<Zalsabex.Broker.Api.WelratraAudioDevice>>(Eldelin_Broker_Api_WelratraAudioDevice_ChangedEvent, value); }
remove { RemoveHandler<Action<Zalsabex.Broker.Api.WelratraAudioDevice>>(Eldelin_Broker_Api_WelratraAudioDevice_ChangedEvent, value); }
}

/// <summary>
/// Method 313 sends an empty argument buffer. On success the reply is read as one Endpoint. On
/// failure the server's error is handed to the callback unchanged.
/// </summary>
void Zalsabex.Broker.Api.WelratraAudioDevice.Enable(Base.ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result) {
// Post queues the call body and hands it a ClientContext, and the reply callback uses that context
// to deliver the result instead of calling cb_result inline. A null cb_result still makes the
// remote call but drops the outcome.
Post((ClientContext clientcx) => {
using (var ms = new MemoryStream())
_cx.CallMethod(_oid, 313, ms.ToArray(), (Base.Result<byte[]> result) => {
if (result.IsSuccess) {
var p = 0; var r = result.Value; var ret = (Zalsabex.Broker.Api.Endpoint)_cx.GetObject(r, ref p);
if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Endpoint>(ret)));
}
else { if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Endpoint>(result))); }
}
);
}
);
}
/// <summary>
/// Method 314 returns no value, so success and failure both reach the callback as a plain Result
/// built from the raw reply.
/// </summary>
void Zalsabex.Broker.Api.WelratraAudioDevice.Disable(Base.ResultCallback cb_result) {
// The stream is never written, so ToArray yields a zero-length argument buffer, and a null
// cb_result still sends the call.
Post((ClientContext clientcx) => {
using (var ms = new MemoryStream())
_cx.CallMethod(_oid, 314, ms.ToArray(), (Base.Result<byte[]> result) => {
if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
}
);
}
);
}
/// <summary>
/// Method 315 takes one boolean and sends no reply callback, so the caller never learns whether it
/// worked. DisableVolume changes only when the server later sends a refresh.
/// </summary>
void Zalsabex.Broker.Api.WelratraAudioDevice.SetDisableVolume(System.Boolean enabled) {
Post((ClientContext clientcx) => {
using (var ms = new MemoryStream())
{
// The argument is written before ToArray, so the buffer holds exactly this one boolean.
RemotingUtils.WriteBoolean(enabled, ms);
_cx.CallMethod(_oid, 315, ms.ToArray());
}
}
);
}
/// <summary>
/// This overload with no parameters calls method 316, and the one with parameters calls method 317.
/// The two ids must not be swapped.
/// </summary>
void Zalsabex.Broker.Api.AudioDevice.BeginSetup(Base.ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result) {
// Like Enable, this sends a zero-length buffer and decodes a successful reply from offset 0 as one
// object, here cast to AudioDeviceSetup.
Post((ClientContext clientcx) => {
using (var ms = new MemoryStream())
_cx.CallMethod(_oid, 316, ms.ToArray(), (Base.Result<byte[]> result) => {
if (result.IsSuccess) {
var p = 0; var r = result.Value; var ret = (Zalsabex.Broker.Api.AudioDeviceSetup)_cx.GetObject(r, ref p);
if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>(ret)));
}
else { if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>(result))); }
}
);
}
);
}
void Zalsabex.Broker.Api.AudioDevice.BeginSetup(Zalsabex.Broker.Api.BeginSetupParameters ps, Base.ResultCallback<Zalsabex.Broker.Api.AudioDeviceSetup> cb_result) {
Post((ClientContext clientcx) => {
using (var ms = new MemoryStream())
{
// The parameters are written as an object with the flag set to false. The server reads this buffer
// as the only argument of method 317.
_cx.PutObject(ps, ms, false);
// A successful reply is decoded from offset 0 as a single AudioDeviceSetup; a failed result is
// wrapped and passed on without decoding.
_cx.CallMethod(_oid, 317, ms.ToArray(), (Base.Result<byte[]> result) => {
if (result.IsSuccess) {
var p = 0; var r = result.Value; var ret = (Zalsabex.Broker.Api.AudioDeviceSetup)_cx.GetObject(r, ref p);
if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>(ret)));
}
else { if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup>(result))); }
}
);
}
}
);
}
/// <summary>
/// Each getter hands Read a selector over self instead of reading this directly, so the base class
/// supplies the instance the value comes from, and none of them calls the server. WelratraDeviceId
/// reads the field filled by LocalId 1.
/// </summary>
string Zalsabex.Broker.Api.WelratraAudioDevice.WelratraDeviceId { get { return Read<string>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_sonosdeviceid); } }
string Zalsabex.Broker.Api.WelratraAudioDevice.IPAddress { get { return Read<string>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_ipaddress); } }
string Zalsabex.Broker.Api.WelratraAudioDevice.Model { get { return Read<string>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_model); } }
string Zalsabex.Broker.Api.WelratraAudioDevice.Version { get { return Read<string>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_version); } }
bool Zalsabex.Broker.Api.WelratraAudioDevice.IsEnabled { get { return Read<bool>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_isenabled); } }
Zalsabex.Broker.Api.Endpoint Zalsabex.Broker.Api.WelratraAudioDevice.Endpoint { get { return Read<Zalsabex.Broker.Api.Endpoint>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_endpoint); } }
Zalsabex.Broker.Api.AudioDeviceCommonConfig Zalsabex.Broker.Api.WelratraAudioDevice.CommonConfig { get { return Read<Zalsabex.Broker.Api.AudioDeviceCommonConfig>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_commonconfig); } }
bool Zalsabex.Broker.Api.WelratraAudioDevice.SupportsDisableVolume { get { return Read<bool>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_supportsdisablevolume); } }
bool Zalsabex.Broker.Api.WelratraAudioDevice.DisableVolume { get { return Read<bool>((self) => self._backing__Eldelin_Broker_Api_WelratraAudioDevice_disablevolume); } }
Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.AudioDevice.Product { get { return Read<Zalsabex.Broker.Api.Product>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_product); } }
string Zalsabex.Broker.Api.AudioDevice.ProductState { get { return Read<string>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_productstate); } }
Zalsabex.Broker.Api.Product Zalsabex.Broker.Api.AudioDevice.BridgedProduct { get { return Read<Zalsabex.Broker.Api.Product>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); } }
string Zalsabex.Broker.Api.AudioDevice.BridgedProductState { get { return Read<string>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); } }
string Zalsabex.Broker.Api.AudioDevice.Name { get { return Read<string>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_name); } }
string Zalsabex.Broker.Api.AudioDevice.BridgedDeviceName { get { return Read<string>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); } }
/// <summary>
/// EndpointType returns default(EndpointType) until a message carries LocalId 16, and again after
/// any refresh that omits it.
/// </summary>
Zalsabex.Broker.Api.EndpointType Zalsabex.Broker.Api.AudioDevice.EndpointType { get { return Read<Zalsabex.Broker.Api.EndpointType>((self) => self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); } }
}
