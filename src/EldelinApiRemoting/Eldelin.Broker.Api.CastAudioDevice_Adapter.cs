/*
 * Connects cast audio devices to the broker's remoting layer. Create and Populate build and
 * refresh a client-side proxy for an object id. Serialize writes a device's state as numbered
 * tags, each followed by its value. Call decodes a method id and its arguments from a byte buffer,
 * runs the matching device method and returns the encoded result through a callback, with the
 * shared context encoding any nested objects.
 */
using System;
using System.Linq;
using Base;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

#pragma warning disable 1591

public class Eldelin_Broker_Api_CastAudioDevice_Adapter : ITypeAdapter {
	/// <summary>
	/// Remoting context that is handed to every proxy this adapter creates and that encodes and
	/// decodes nested objects and results.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_CastAudioDevice_Adapter(IRemotingContext cx) {
		_cx = cx;
	}

	
	
	/// <summary>
	/// The proxy gets the same context, so it can issue its own remote calls for this object id.
	/// </summary>
	public object Create(long oid) {
		return new Eldelin_Broker_Api_CastAudioDevice_Proxy(_cx, oid);
	}

	
	
	/// <summary>
	/// The cast throws InvalidCastException for any object that is not a cast-device proxy, and pos
	/// ends after the bytes the proxy read.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_CastAudioDevice_Proxy o = (Eldelin_Broker_Api_CastAudioDevice_Proxy) obj;
		o.Populate(props, initial, r, ref pos);
	}

	
	
	/// <summary>
	/// A field left at its default (null, false or 0) is skipped entirely. For example, a device
	/// with only IPAddress set and IsEnabled true produces tag 1, the string, tag 6, true, then the
	/// closing tag 0.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		Zalsabex.Broker.Api.CastAudioDevice o = (Zalsabex.Broker.Api.CastAudioDevice) obj;

		 {
			 {
				if (o.IPAddress != null) {
					RemotingUtils.WriteFlexInt(1, stream);
					RemotingUtils.WriteString(o.IPAddress, stream);
				}

				if (o.Model != null) {
					RemotingUtils.WriteFlexInt(2, stream);
					RemotingUtils.WriteString(o.Model, stream);
				}

				if (o.Serial != null) {
					RemotingUtils.WriteFlexInt(3, stream);
					RemotingUtils.WriteString(o.Serial, stream);
				}

				if (o.ConfigUrl != null) {
					RemotingUtils.WriteFlexInt(4, stream);
					RemotingUtils.WriteString(o.ConfigUrl, stream);
				}

				if (o.Version != null) {
					RemotingUtils.WriteFlexInt(5, stream);
					RemotingUtils.WriteString(o.Version, stream);
				}

				if (o.IsEnabled) {
					RemotingUtils.WriteFlexInt(6, stream);
					RemotingUtils.WriteBoolean(o.IsEnabled, stream);
				}

				if (o.Endpoint != null) {
					RemotingUtils.WriteFlexInt(7, stream);
 					_cx.PutObject(o.Endpoint, stream, false);
				}

				if (o.CommonConfig != null) {
					RemotingUtils.WriteFlexInt(8, stream);
 					_cx.PutObject(o.CommonConfig, stream, false);
				}

				if (o.SupportsDisableVolume) {
					RemotingUtils.WriteFlexInt(9, stream);
					RemotingUtils.WriteBoolean(o.SupportsDisableVolume, stream);
				}

				if (o.DisableVolume) {
					RemotingUtils.WriteFlexInt(10, stream);
					RemotingUtils.WriteBoolean(o.DisableVolume, stream);
				}

				if (o.SupportsResyncDelay) {
					RemotingUtils.WriteFlexInt(11, stream);
					RemotingUtils.WriteBoolean(o.SupportsResyncDelay, stream);
				}

				if (o.ResyncDelay != 0) {
					RemotingUtils.WriteFlexInt(12, stream);
					RemotingUtils.WriteDouble(o.ResyncDelay, stream);
				}

				if (o.Product != null) {
					RemotingUtils.WriteFlexInt(13, stream);
 					_cx.PutObject(o.Product, stream, false);
				}

				if (o.ProductState != null) {
					RemotingUtils.WriteFlexInt(14, stream);
					RemotingUtils.WriteString(o.ProductState, stream);
				}

				if (o.BridgedProduct != null) {
					RemotingUtils.WriteFlexInt(15, stream);
 					_cx.PutObject(o.BridgedProduct, stream, false);
				}

				if (o.BridgedProductState != null) {
					RemotingUtils.WriteFlexInt(16, stream);
					RemotingUtils.WriteString(o.BridgedProductState, stream);
				}

				if (o.Name != null) {
					RemotingUtils.WriteFlexInt(17, stream);
					RemotingUtils.WriteString(o.Name, stream);
				}

				if (o.BridgedDeviceName != null) {
					RemotingUtils.WriteFlexInt(18, stream);
					RemotingUtils.WriteString(o.BridgedDeviceName, stream);
				}

				if (o.EndpointType != 0) {
					RemotingUtils.WriteFlexInt(19, stream);
					// The enum is sent as its underlying int, and the value 0 is never written.
					RemotingUtils.WriteInteger((int) o.EndpointType, stream);
				}
				// Tag 0 ends the field list.
				RemotingUtils.WriteFlexInt(0, stream);
			}
		}
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }


	
	/// <summary>
	/// Arguments are read from r starting at pos, which moves past them. A successful result is
	/// encoded by the context into a new byte array, and a failure is passed on as a failed byte
	/// result.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
		Zalsabex.Broker.Api.CastAudioDevice o = (Zalsabex.Broker.Api.CastAudioDevice) obj;

		switch (methodid) {
		case  231: {
				o.Enable(result => { if (result.IsSuccess) {
 					using (MemoryStream stream = new MemoryStream()) {
 						_cx.PutObject(result.Value, stream, false);
						cb_result(new Result<byte[]>(stream.ToArray()));
					}
				} else {
					cb_result(new Result<byte[]>(result));
				}});

			}
			break;
		case  232: {
				o.Disable(result => { if (result.IsSuccess) {
					// Disable yields no value, so success is reported with empty bytes.
					cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
				} else {
					cb_result(new Result<byte[]>(result));
				}});

			}
			break;
		case  233: {
				// This setter returns nothing, and this branch sends no reply through cb_result.
				bool inValue = RemotingUtils.ReadBoolean(r, ref pos);
				o.SetDisableVolume(
					inValue);
 			}
			break;
		case  234: {
				double inValue = RemotingUtils.ReadDouble(r, ref pos);
				o.SetResyncDelay(
					inValue);
 			}
			break;
		// Ids 235 and 236 call the BeginSetup overloads on the base AudioDevice, and 236 first
		// decodes a BeginSetupParameters object from r.
		case  235: {
				((Zalsabex.Broker.Api.AudioDevice) o).BeginSetup(result => { if (result.IsSuccess) {
 					using (MemoryStream stream = new MemoryStream()) {
 						_cx.PutObject(result.Value, stream, false);
						cb_result(new Result<byte[]>(stream.ToArray()));
					}
				} else {
					cb_result(new Result<byte[]>(result));
				}});

			}
			break;
		case  236: {
				Zalsabex.Broker.Api.BeginSetupParameters inValue = (Zalsabex.Broker.Api.BeginSetupParameters) _cx.GetObject(r, ref pos);
				((Zalsabex.Broker.Api.AudioDevice) o).BeginSetup(
					inValue, result => { if (result.IsSuccess) {
 					using (MemoryStream stream = new MemoryStream()) {
 						_cx.PutObject(result.Value, stream, false);
						cb_result(new Result<byte[]>(stream.ToArray()));
					}
				} else {
					cb_result(new Result<byte[]>(result));
				}});

			}
			break;
		default:
			// Any id outside 231 to 236 throws, with the id in the message.
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
