/*
 * Connects GalvelinAudioDevice objects to the remoting context in the same way as the AirPlay
 * adapter, with a different set of fields and method ids. Serialize writes only the fields that
 * are set, each as a tag followed by its value, and ends with tag 0. Populate passes incoming data
 * to the proxy that Create makes for an object id. Call decodes the arguments for ids 296 to 302
 * and forwards them to the device. Asynchronous results are encoded through _cx before they reach
 * cb_result.
 */
using System;
using System.Linq;
using System.IO;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
/// <summary>
/// Adapter between the remoting layer and a GalvelinAudioDevice: writes its state as tagged fields and
/// dispatches client method ids to it.
/// </summary>
public class Eldelin_Broker_Api_GalvelinAudioDevice_Adapter : ITypeAdapter {
/// <summary>
/// Context used both to create proxies and to encode or decode nested objects and call arguments.
/// </summary>
private readonly IRemotingContext _cx;
public Eldelin_Broker_Api_GalvelinAudioDevice_Adapter(IRemotingContext cx) { _cx = cx; }
/// <summary>
/// The returned proxy holds the context together with the object id.
/// </summary>
public object Create(long oid) { return new Eldelin_Broker_Api_GalvelinAudioDevice_Proxy(_cx,oid); }
public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
// Only this adapter's proxy type is accepted; the proxy itself reads the properties starting at
// pos.
var o = (Eldelin_Broker_Api_GalvelinAudioDevice_Proxy)obj;
o.Populate(props,initial,r,ref pos);
}
public void Serialize(object obj, Stream stream) {
// Each field is skipped at its default: null, false, or a nullable with no value; a device with
// only Serial and MaxBitsPerSample set writes tag 5, the serial, tag 16, the value, then tag 0.
var o = (Eldelin.Broker.Api.GalvelinAudioDevice)obj;
if(o.GalvelinDeviceId != null) { RemotingUtils.WriteFlexInt(1,stream);
RemotingUtils.WriteString(o.GalvelinDeviceId,stream);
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
if(o.Serial != null) { RemotingUtils.WriteFlexInt(5,stream);
RemotingUtils.WriteString(o.Serial,stream);
}
// A false flag produces no tag at all, so it takes up no bytes.
if(o.IsEnabled) { RemotingUtils.WriteFlexInt(6,stream);
RemotingUtils.WriteBoolean(o.IsEnabled,stream);
}
if(o.Endpoint != null) { RemotingUtils.WriteFlexInt(7,stream);
_cx.PutObject(o.Endpoint,stream,false);
}
if(o.CommonConfig != null) { RemotingUtils.WriteFlexInt(8,stream);
_cx.PutObject(o.CommonConfig,stream,false);
}
if(o.SupportsDisableVolume) { RemotingUtils.WriteFlexInt(9,stream);
RemotingUtils.WriteBoolean(o.SupportsDisableVolume,stream);
}
if(o.DisableVolume) { RemotingUtils.WriteFlexInt(10,stream);
RemotingUtils.WriteBoolean(o.DisableVolume,stream);
}
if(o.SupportsMaxSampleRateMultiplier) { RemotingUtils.WriteFlexInt(11,stream);
RemotingUtils.WriteBoolean(o.SupportsMaxSampleRateMultiplier,stream);
}
if(o.SupportedMaxSampleRateMultipliers != null) { RemotingUtils.WriteFlexInt(12,stream);
// The collections of supported multipliers and bit depths are written as nested objects through
// the context rather than as integers.
_cx.PutObject(o.SupportedMaxSampleRateMultipliers,stream,false);
}
// HasValue is checked before writing, so WriteOptionalInteger only ever receives a value that is
// present.
if(o.MaxSampleRateMultiplier.HasValue) { RemotingUtils.WriteFlexInt(13,stream);
RemotingUtils.WriteOptionalInteger(o.MaxSampleRateMultiplier,stream);
}
if(o.SupportsMaxBitsPerSample) { RemotingUtils.WriteFlexInt(14,stream);
RemotingUtils.WriteBoolean(o.SupportsMaxBitsPerSample,stream);
}
if(o.SupportedMaxBitsPerSample != null) { RemotingUtils.WriteFlexInt(15,stream);
_cx.PutObject(o.SupportedMaxBitsPerSample,stream,false);
}
if(o.MaxBitsPerSample.HasValue) { RemotingUtils.WriteFlexInt(16,stream);
RemotingUtils.WriteOptionalInteger(o.MaxBitsPerSample,stream);
}
// Tags from 17 on carry AudioDevice base-class members; they follow the GALVELIN fields, so adding a
// GALVELIN field would shift their numbers.
if(((Eldelin.Broker.Api.AudioDevice)o).Product != null) { RemotingUtils.WriteFlexInt(17,stream);
_cx.PutObject(((Eldelin.Broker.Api.AudioDevice)o).Product,stream,false);
}
if(((Eldelin.Broker.Api.AudioDevice)o).ProductState != null) { RemotingUtils.WriteFlexInt(18,stream);
RemotingUtils.WriteString(((Eldelin.Broker.Api.AudioDevice)o).ProductState,stream);
}
if(((Eldelin.Broker.Api.AudioDevice)o).BridgedProduct != null) { RemotingUtils.WriteFlexInt(19,stream);
_cx.PutObject(((Eldelin.Broker.Api.AudioDevice)o).BridgedProduct,stream,false);
}
if(((Eldelin.Broker.Api.AudioDevice)o).BridgedProductState != null) { RemotingUtils.WriteFlexInt(20,stream);
RemotingUtils.WriteString(((Eldelin.Broker.Api.AudioDevice)o).BridgedProductState,stream);
}
if(((Eldelin.Broker.Api.AudioDevice)o).Name != null) { RemotingUtils.WriteFlexInt(21,stream);
RemotingUtils.WriteString(((Eldelin.Broker.Api.AudioDevice)o).Name,stream);
}
if(((Eldelin.Broker.Api.AudioDevice)o).BridgedDeviceName != null) { RemotingUtils.WriteFlexInt(22,stream);
RemotingUtils.WriteString(((Eldelin.Broker.Api.AudioDevice)o).BridgedDeviceName,stream);
}
// EndpointType is written as its int value and is left out when it is Unknown.
if(((Eldelin.Broker.Api.AudioDevice)o).EndpointType != Eldelin.Broker.Api.AudioDeviceEndpointType.Unknown) { RemotingUtils.WriteFlexInt(23,stream);
RemotingUtils.WriteInteger((int)((Eldelin.Broker.Api.AudioDevice)o).EndpointType,stream);
}
// Tag 0 closes the object's field list.
RemotingUtils.WriteFlexInt(0, stream);
}
public void Bind(object obj) { }
public void Unbind(object obj) { }
/// <summary>
/// Arguments are read from r in the order each case expects; any id outside 296 to 302 ends in
/// MissingMethodException.
/// </summary>
public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
var o = (Eldelin.Broker.Api.GalvelinAudioDevice)obj;
switch(methodid) {
case 296: {
// Unlike the AirPlay Enable, this one takes no argument, so nothing is read from r.
o.Enable(delegate(Base.Result<Eldelin.Broker.Api.Endpoint> result) {
	if(result.IsSuccess) {
		using(var stream = new MemoryStream()) {
		// The Endpoint is written into a new MemoryStream, and its byte array becomes the
		// successful call result.
		_cx.PutObject(result.Value,stream,false);
		cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
		}
	}
	else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
});
break;
}
case 297: {
o.Disable(delegate(Base.Result result) {
	if(result.IsSuccess) {
		// Disable has no value to return, so success is sent as RemotingUtils.EmptyBytes.
		cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
	}
	else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
});
break;
}
case 298: {
// Methods 298 to 300 each read one argument and call a setter directly, without passing a callback
// to it.
var disableVolume = RemotingUtils.ReadBoolean(r,ref pos);
o.SetDisableVolume(disableVolume);
break;
}
case 299: {
// The optional integer read here may carry no value, and it is passed on to the device as it is.
var maxSampleRateMultiplier = RemotingUtils.ReadOptionalInteger(r,ref pos);
o.SetMaxSampleRateMultiplier(maxSampleRateMultiplier);
break;
}
case 300: {
var maxBitsPerSample = RemotingUtils.ReadOptionalInteger(r,ref pos);
o.SetMaxBitsPerSample(maxBitsPerSample);
break;
}
case 301: {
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
case 302: {
// Method 302 gets its BeginSetupParameters from the context and casts them; an object of another
// type throws InvalidCastException.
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
