/*
 * Maps a RaatServerAudioDevice between its wire form and objects for the remoting layer. Create
 * and Populate build and fill a proxy on the receiving side. Serialize writes a real device as a
 * list of numbered fields. Call runs an incoming method request: it picks the method by numeric
 * id, reads any arguments from the request buffer, calls the device, and encodes the outcome into
 * a byte array passed to the result callback. The remoting context held in _cx is shared by these
 * paths and writes and reads the nested objects they carry.
 */
using Zalsabex.Broker.Remoting;
using System;

public class Zalsabex_Broker_Api_RaatServerAudioDevice_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {

	/// <summary>
	/// Used by Serialize and by the Call reply callbacks to write nested objects, and by Call to
	/// read object arguments; it is also passed to every proxy that Create builds.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Zalsabex_Broker_Api_RaatServerAudioDevice_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}

	/// <summary>
	/// The proxy is tied to this adapter's context and the given object id; its properties are
	/// filled later through Populate.
	/// </summary>
	public object Create(long oid) {
		return new Eldelin_Broker_Api_RaatServerAudioDevice_Proxy(_cx, oid);
	}

	/// <summary>
	/// The cast throws InvalidCastException unless obj is a proxy made by Create; the proxy itself
	/// reads its properties from r and moves pos forward.
	/// </summary>
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var h = (Eldelin_Broker_Api_RaatServerAudioDevice_Proxy) obj;
		h.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Each field is written as its tag number followed by its value, and only when it differs from
	/// its default. For example, a device with just Vendor set and IsEnabled true gives tag 5 and
	/// the string, then tag 11 and true, then the closing tag 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.RaatServerAudioDevice) obj;
		// Fields that hold references are written through the context rather than inline; the
		// false argument is the same for every such field here.
		if((h.RaatServer != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(h.RaatServer, stream, false);
		}
		if((h.LocalUniqueId != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.LocalUniqueId, stream);
		}
		if((h.GlobalUniqueId != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.GlobalUniqueId, stream);
		}
		if((h.InterfaceName != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.InterfaceName, stream);
		}
		if((h.Vendor != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Vendor, stream);
		}
		if((h.Type != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Type, stream);
		}
		// Booleans are written only when true, so a false flag adds no bytes to the stream.
		if((h.IsSystemOutput != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsSystemOutput, stream);
		}
		if((h.IsUsbDevice != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsUsbDevice, stream);
		}
		if((h.IsSinkConnected != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsSinkConnected, stream);
		}
		if((h.IsHdmiPort != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsHdmiPort, stream);
		}
		if((h.IsEnabled != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsEnabled, stream);
		}
		if((h.IsConfigured != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsConfigured, stream);
		}
		if((h.Endpoint != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
			_cx.PutObject(h.Endpoint, stream, false);
		}
		// Only a nullable Guid that has a value is written, so an unset PrivateToMachineId is left
		// out.
		if(h.PrivateToMachineId.HasValue) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalGuid(h.PrivateToMachineId, stream);
		}
		if((h.Status != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Status, stream);
		}
		if((h.ErrorMessage != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.ErrorMessage, stream);
		}
		if((h.IsSecondaryDriver != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsSecondaryDriver, stream);
		}
		// A ConfigVersion of 0 is skipped like the other default values.
		if((h.ConfigVersion != 0)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.ConfigVersion, stream);
		}
		if((h.CommonConfig != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
			_cx.PutObject(h.CommonConfig, stream, false);
		}
		if((h.Product != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
			_cx.PutObject(h.Product, stream, false);
		}
		if((h.ProductState != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.ProductState, stream);
		}
		if((h.BridgedProduct != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
			_cx.PutObject(h.BridgedProduct, stream, false);
		}
		if((h.BridgedProductState != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.BridgedProductState, stream);
		}
		if((h.Name != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Name, stream);
		}
		if((h.BridgedDeviceName != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.BridgedDeviceName, stream);
		}
		// The enum is compared through uint but written as int, so only the member whose value is
		// 0 is left out.
		if((((uint) (h.EndpointType)) != 0)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(((int) (h.EndpointType)), stream);
		}
		// Tag 0 closes the field list, which is why every field number above starts at 1; it must
		// stay the last write.
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// Binding and unbinding need no work for this type.
	/// </summary>
	public void Bind(object obj) {}

	public void Unbind(object obj) {}

	/// <summary>
	/// Any arguments are read from r at pos before the device method is called. The reply goes
	/// through cb_result from inside the device's callback: on success the value is encoded, and on
	/// failure the error result is wrapped as a Result of byte[].
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var k = (Zalsabex.Broker.Api.RaatServerAudioDevice) obj;
		switch (methodid) {
		case 319:
			k.Enable(
				(Base.Result<Zalsabex.Broker.Api.Endpoint> result) => {
					if (result.IsSuccess) {
						// The returned Endpoint is encoded through the context into a buffer, and
						// the buffer's bytes become the reply.
						using(var l = new System.IO.MemoryStream()) {
							_cx.PutObject(result.Value, l, false);
							cb_result(new Base.Result<byte[]>(l.ToArray()));
						}
					}
					else {
						cb_result(new Base.Result<byte[]>(result));
					}
				}
			);
			break;
		case 320:
			k.Disable(
				(Base.Result result) => {
					if (result.IsSuccess) {
						// Methods that return no value answer success with an empty byte array.
						cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Base.Result<byte[]>(result));
					}
				}
			);
			break;
		case 321:
			k.Retry(
				(Base.Result result) => {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Base.Result<byte[]>(result));
					}
				}
			);
			break;
		case 322: {
				// The config string is read here and moves pos forward before SetConfig is called.
				var s = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				k.SetConfig(s,
					(Base.Result result) => {
						if (result.IsSuccess) {
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else {
							cb_result(new Base.Result<byte[]>(result));
						}
					}
				);
			}
			break;
		case 323:
			k.GetConfig(
				(Base.Result<string> result) => {
					if (result.IsSuccess) {
						using(var l = new System.IO.MemoryStream()) {
							Zalsabex.Broker.Remoting.RemotingUtils.WriteString(result.Value, l);
							cb_result(new Base.Result<byte[]>(l.ToArray()));
						}
					}
					else {
						cb_result(new Base.Result<byte[]>(result));
					}
				}
			);
			break;
		case 324: {
				var s = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				k.GetConfigInfo(s,
					(Base.Result<Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo> result) => {
						if (result.IsSuccess) {
							using(var l = new System.IO.MemoryStream()) {
								_cx.PutObject(result.Value, l, false);
								cb_result(new Base.Result<byte[]>(l.ToArray()));
							}
						}
						else {
							cb_result(new Base.Result<byte[]>(result));
						}
					}
				);
			}
			break;
		// Ids 325 and 326 both call BeginSetup; 325 passes no arguments, and 326 first reads a
		// BeginSetupParameters object from the request.
		case 325:
			k.BeginSetup(
				(Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup> result) => {
					if (result.IsSuccess) {
						using(var l = new System.IO.MemoryStream()) {
							_cx.PutObject(result.Value, l, false);
							cb_result(new Base.Result<byte[]>(l.ToArray()));
						}
					}
					else {
						cb_result(new Base.Result<byte[]>(result));
					}
				}
			);
			break;
		case 326: {
				// The cast throws if the object read from the request is of another type.
				var s = (Zalsabex.Broker.Api.BeginSetupParameters) _cx.GetObject(r, ref pos);
				k.BeginSetup(s,
					(Base.Result<Zalsabex.Broker.Api.AudioDeviceSetup> result) => {
						if (result.IsSuccess) {
							using(var l = new System.IO.MemoryStream()) {
								_cx.PutObject(result.Value, l, false);
								cb_result(new Base.Result<byte[]>(l.ToArray()));
							}
						}
						else {
							cb_result(new Base.Result<byte[]>(result));
						}
					}
				);
			}
			break;
		// An unknown id throws at once, and cb_result is never called.
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
