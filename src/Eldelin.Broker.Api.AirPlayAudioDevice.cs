/*
 * Bridges AirPlayAudioDevice objects and the remoting context held in _cx. Create wraps a remote
 * object id in a proxy, and Populate hands the incoming property bytes to that proxy. Serialize
 * writes a local device as a series of tag and value pairs that ends with tag 0. Call reads the
 * arguments for a numeric method id from r at pos and invokes the device. For asynchronous
 * operations it turns the result into bytes through _cx before passing it to cb_result. Bind and
 * Unbind do nothing.
 */
using System;
using System.Linq;
using System.IO;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
public class Eldelin_Broker_Api_AirPlayAudioDevice_Adapter : ITypeAdapter {
/// <summary>
/// Remoting context shared by every member; it builds proxies, writes nested objects and reads
/// object arguments.
/// </summary>
private readonly IRemotingContext _cx;
public Eldelin_Broker_Api_AirPlayAudioDevice_Adapter(IRemotingContext cx) { _cx = cx; }
/// <summary>
/// The proxy receives the same context together with the object id.
/// </summary>
public object Create(long oid) { return new Eldelin_Broker_Api_AirPlayAudioDevice_Proxy(_cx,oid); }
public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
// The cast throws InvalidCastException unless obj is this adapter's proxy; reading the properties
// is left to the proxy, which gets pos by reference.
var o = (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy)obj;
o.Populate(props,initial,r,ref pos);
}
public void Serialize(object obj, Stream stream) {
// Flags are written only when true and EndpointType only when not Unknown, so default values add
// no bytes; a device with only Name set and IsEnabled true gives tag 8, true, tag 17, the name,
// then tag 0.
var o = (Eldelin.Broker.Api.AirPlayAudioDevice)obj;
// A field is written only when set, as its tag then its value; tags here differ from the GALVELIN
// adapter's, since the AirPlay fields come first.
if(o.AirPlayDeviceId != null) { RemotingUtils.WriteFlexInt(1,stream);
RemotingUtils.WriteString(o.AirPlayDeviceId,stream);
}
if(o.IPAddress != null) { RemotingUtils.WriteFlexInt(2,stream);
RemotingUtils.WriteString(o.IPAddress,stream);
}
if(o.Model != null) { RemotingUtils.WriteFlexInt(3,stream);
RemotingUtils.WriteString(o.Model,stream);
}
if(o.Version != null) { RemotingUtils.WriteFlexInt(4,stream);
RemotingUtils.WriteString(o.Version,stream);
}
if(o.AirPlayVersion != null) { RemotingUtils.WriteFlexInt(5,stream);
RemotingUtils.WriteString(o.AirPlayVersion,stream);
}
if(o.RequiresPassword) { RemotingUtils.WriteFlexInt(6,stream);
RemotingUtils.WriteBoolean(o.RequiresPassword,stream);
}
if(o.RequiresVerification) { RemotingUtils.WriteFlexInt(7,stream);
RemotingUtils.WriteBoolean(o.RequiresVerification,stream);
}
if(o.IsEnabled) { RemotingUtils.WriteFlexInt(8,stream);
RemotingUtils.WriteBoolean(o.IsEnabled,stream);
}
if(o.Endpoint != null) { RemotingUtils.WriteFlexInt(9,stream);
// Nested objects are written through the context rather than RemotingUtils, with false as the
// third argument for every such field here.
_cx.PutObject(o.Endpoint,stream,false);
}
if(o.CommonConfig != null) { RemotingUtils.WriteFlexInt(10,stream);
_cx.PutObject(o.CommonConfig,stream,false);
}
if(o.SupportsDisableVolume) { RemotingUtils.WriteFlexInt(11,stream);
RemotingUtils.WriteBoolean(o.SupportsDisableVolume,stream);
}
if(o.DisableVolume) { RemotingUtils.WriteFlexInt(12,stream);
RemotingUtils.WriteBoolean(o.DisableVolume,stream);
}
// Tags 13 to 19 carry members read through the AudioDevice base type.
if(((Eldelin.Broker.Api.AudioDevice)o).Product != null) { RemotingUtils.WriteFlexInt(13,stream);
_cx.PutObject(((Eldelin.Broker.Api.AudioDevice)o).Product,stream,false);
}
if(((Eldelin.Broker.Api.AudioDevice)o).ProductState != null) { RemotingUtils.WriteFlexInt(14,stream);
RemotingUtils.WriteString(((Eldelin.Broker.Api.AudioDevice)o).ProductState,stream);
}
if(((Eldelin.Broker.Api.AudioDevice)o).BridgedProduct != null) { RemotingUtils.WriteFlexInt(15,stream);
_cx.PutObject(((Eldelin.Broker.Api.AudioDevice)o).BridgedProduct,stream,false);
}
if(((Eldelin.Broker.Api.AudioDevice)o).BridgedProductState != null) { RemotingUtils.WriteFlexInt(16,stream);
RemotingUtils.WriteString(((Eldelin.Broker.Api.AudioDevice)o).BridgedProductState,stream);
}
if(((Eldelin.Broker.Api.AudioDevice)o).Name != null) { RemotingUtils.WriteFlexInt(17,stream);
RemotingUtils.WriteString(((Eldelin.Broker.Api.AudioDevice)o).Name,stream);
}
if(((Eldelin.Broker.Api.AudioDevice)o).BridgedDeviceName != null) { RemotingUtils.WriteFlexInt(18,stream);
RemotingUtils.WriteString(((Eldelin.Broker.Api.AudioDevice)o).BridgedDeviceName,stream);
}
if(((Eldelin.Broker.Api.AudioDevice)o).EndpointType != Eldelin.Broker.Api.AudioDeviceEndpointType.Unknown) { RemotingUtils.WriteFlexInt(19,stream);
RemotingUtils.WriteInteger((int)((Eldelin.Broker.Api.AudioDevice)o).EndpointType,stream);
}
// Tag 0 ends the list of fields, so no field may use it.
RemotingUtils.WriteFlexInt(0, stream);
}
public void Bind(object obj) { }
public void Unbind(object obj) { }
/// <summary>
/// Each case reads its own arguments from r in order; an id outside 290 to 295 throws
/// MissingMethodException.
/// </summary>
public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
var o = (Eldelin.Broker.Api.AirPlayAudioDevice)obj;
switch(methodid) {
case 290: {
// The password string is the only argument of method 290.
var password = RemotingUtils.ReadString(r,ref pos);
o.Enable(password,delegate(Base.Result<Eldelin.Broker.Api.Endpoint> result) {
	if(result.IsSuccess) {
		using(var stream = new MemoryStream()) {
		// A successful Endpoint is written into a new MemoryStream whose bytes become the call
		// result; a failure is wrapped again as Result<byte[]> from the original result.
		_cx.PutObject(result.Value,stream,false);
		cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
		}
	}
	else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
});
break;
}
case 291: {
o.Disable(delegate(Base.Result result) {
	if(result.IsSuccess) {
		// Disable returns no value, so success is reported with RemotingUtils.EmptyBytes.
		cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
	}
	else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
});
break;
}
case 292: {
// Methods 292 and 293 call the device directly and pass it no callback.
var disableVolume = RemotingUtils.ReadBoolean(r,ref pos);
o.SetDisableVolume(disableVolume);
break;
}
case 293: {
o.StartPin();
break;
}
case 294: {
((Eldelin.Broker.Api.AudioDevice)o).BeginSetup(delegate(Base.Result<Eldelin.Broker.Api.AudioDeviceSetup> result) {
	if(result.IsSuccess) {
		using(var stream = new MemoryStream()) {
		_cx.PutObject(result.Value,stream,false);
		cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
		}
	}
	else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
});
break;
}
case 295: {
// The context reads the argument object and the code casts it; an object of any other type throws
// InvalidCastException.
var parameters = (Eldelin.Broker.Api.BeginSetupParameters)_cx.GetObject(r,ref pos);
((Eldelin.Broker.Api.AudioDevice)o).BeginSetup(parameters,delegate(Base.Result<Eldelin.Broker.Api.AudioDeviceSetup> result) {
	if(result.IsSuccess) {
		using(var stream = new MemoryStream()) {
		_cx.PutObject(result.Value,stream,false);
		cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
		}
	}
	else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
});
break;
}
default: throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
}
}
}
