/*
 * Turns WelratraAudioDevice objects into a tagged property stream and routes incoming method calls
 * to them, using the remoting context held in _cx. Create and Populate hand the work to the
 * matching proxy type. Serialize writes each property that is not null or false as a tag number
 * followed by its value. Call decodes any arguments from r starting at pos and answers through
 * cb_result. Nested objects and call results always go through _cx.PutObject, so the context
 * decides how they are encoded.
 */
using Zalsabex.Broker.Remoting;
using System;

/// <summary>
/// Remoting adapter for WelratraAudioDevice; tags 1 to 16 are independent of the other adapters'
/// numbering, and skipped defaults must be read back as defaults.
/// </summary>
public class Zalsabex_Broker_Api_WelratraAudioDevice_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {

	/// <summary>
	/// Shared by Create, Serialize and Call: it builds proxies, writes nested objects and results,
	/// and for id 317 reads the argument object.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Zalsabex_Broker_Api_WelratraAudioDevice_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}

	/// <summary>
	/// Each call makes a new proxy for the given object id and this adapter's context; nothing is
	/// cached, so two calls with the same oid give two distinct proxies.
	/// </summary>
	public object Create(long oid) {
		return new Eldelin_Broker_Api_WelratraAudioDevice_Proxy(_cx, oid);
	}

	/// <summary>
	/// The cast throws InvalidCastException unless obj is the proxy type made by Create; pos is
	/// passed by reference, so the proxy's reads advance the caller's position.
	/// </summary>
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var h = (Eldelin_Broker_Api_WelratraAudioDevice_Proxy) obj;
		h.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Tags go out in the fixed order 1 to 16, skipping null and false values. Example: a device
	/// with only Model set and IsEnabled true writes tag 3 with the string, then tag 5 with true,
	/// then tag 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.WelratraAudioDevice) obj;
		if((h.WelratraDeviceId != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.WelratraDeviceId, stream);
		}
		if((h.IPAddress != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.IPAddress, stream);
		}
		if((h.Model != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Model, stream);
		}
		if((h.Version != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Version, stream);
		}
		if((h.IsEnabled != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsEnabled, stream);
		}
		if((h.Endpoint != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
			// Endpoint, CommonConfig, Product and BridgedProduct go through the context rather
			// than RemotingUtils, so their wire form depends on the adapter the context picks for
			// each value.
			_cx.PutObject(h.Endpoint, stream, false);
		}
		if((h.CommonConfig != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(h.CommonConfig, stream, false);
		}
		if((h.SupportsDisableVolume != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsDisableVolume, stream);
		}
		if((h.DisableVolume != false)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.DisableVolume, stream);
		}
		if((h.Product != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
			_cx.PutObject(h.Product, stream, false);
		}
		if((h.ProductState != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.ProductState, stream);
		}
		if((h.BridgedProduct != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
			_cx.PutObject(h.BridgedProduct, stream, false);
		}
		if((h.BridgedProductState != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.BridgedProductState, stream);
		}
		if((h.Name != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Name, stream);
		}
		if((h.BridgedDeviceName != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.BridgedDeviceName, stream);
		}
		// EndpointType is compared as uint and written as int; zero is left out.
		if((((uint) (h.EndpointType)) != 0)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(((int) (h.EndpointType)), stream);
		}
		// Tag 0 marks the end of the properties.
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}

	public void Unbind(object obj) {}

	/// <summary>
	/// Method ids 313 to 317 must match the proxy side.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		// The cast throws InvalidCastException for any object that is not a WelratraAudioDevice,
		// before any method id is looked at.
		var k = (Zalsabex.Broker.Api.WelratraAudioDevice) obj;
		switch (methodid) {
		// On success the Endpoint result is written into a fresh MemoryStream, and its bytes
		// become the reply. On failure the failed result is wrapped in a Result<byte[]> instead.
		case 313:
			k.Enable(
				(Base.Result<Zalsabex.Broker.Api.Endpoint> result) => {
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
		// Disable yields no value, so success is answered with EmptyBytes.
		case 314:
			k.Disable(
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
		// SetDisableVolume takes no callback, so cb_result is never invoked for this id; callers
		// must not wait for a reply.
		case 315: {
				// The single boolean argument is read from r at pos, and pos moves past it.
				var s = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				k.SetDisableVolume(s);
			}
			break;
		case 316:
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
		// Overload of BeginSetup that first decodes a BeginSetupParameters object from the
		// request.
		case 317: {
				// GetObject advances pos past the encoded object; the cast throws
				// InvalidCastException if the decoded object is of another type.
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
		// Any id outside 313 to 317 throws MissingMethodException, and cb_result is not called.
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
