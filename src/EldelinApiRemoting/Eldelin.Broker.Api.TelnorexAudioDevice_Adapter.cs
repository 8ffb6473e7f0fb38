/*
 * Connects Telnorex audio devices to the broker's remoting layer. Proxies are created and
 * refreshed from byte buffers, and device state is written as tag and value pairs that end with
 * tag 0. Incoming calls are dispatched by method id, and results come back through a callback.
 * Besides enable state, volume and product data, it carries network, signal, sample-rate
 * multiplier and buffer-size fields, several of them optional integers. Tags run from 1 to 26, and
 * method ids from 224 to 230.
 */
using System;
using System.Linq;
using Base;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

#pragma warning disable 1591

/// <summary>
/// Adapter between the remoting layer and TelnorexAudioDevice. It follows the same tag scheme as
/// the cast adapter, but its tag numbers are its own: here tag 3 is Version, not Serial.
/// </summary>
public class Eldelin_Broker_Api_TelnorexAudioDevice_Adapter : ITypeAdapter {
	/// <summary>
	/// Context shared with the proxies this adapter creates, and used to encode and decode nested
	/// objects, call arguments and results.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_TelnorexAudioDevice_Adapter(IRemotingContext cx) {
		_cx = cx;
	}

	
	
	/// <summary>
	/// Each proxy is tied to one object id and to this adapter's context.
	/// </summary>
	public object Create(long oid) {
		return new Eldelin_Broker_Api_TelnorexAudioDevice_Proxy(_cx, oid);
	}

	
	
	/// <summary>
	/// The cast fails for any object that is not a Telnorex device proxy, and pos ends after the
	/// fields the proxy consumed.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_TelnorexAudioDevice_Proxy o = (Eldelin_Broker_Api_TelnorexAudioDevice_Proxy) obj;
		o.Populate(props, initial, r, ref pos);
	}

	
	
	/// <summary>
	/// Only non-default fields are written, each as a tag and then its value. For example, a device
	/// with Version set and BufferSize 256 produces tag 3, the string, tag 19, the optional integer
	/// 256, then tag 0.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		Zalsabex.Broker.Api.TelnorexAudioDevice o = (Zalsabex.Broker.Api.TelnorexAudioDevice) obj;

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

				if (o.Version != null) {
					RemotingUtils.WriteFlexInt(3, stream);
					RemotingUtils.WriteString(o.Version, stream);
				}

				if (o.FirmwareUpdateRecommended) {
					RemotingUtils.WriteFlexInt(4, stream);
					RemotingUtils.WriteBoolean(o.FirmwareUpdateRecommended, stream);
				}

				if (o.MacAddress != null) {
					RemotingUtils.WriteFlexInt(5, stream);
					RemotingUtils.WriteString(o.MacAddress, stream);
				}

				if (o.NetworkMode != null) {
					RemotingUtils.WriteFlexInt(6, stream);
					RemotingUtils.WriteString(o.NetworkMode, stream);
				}

				// A nullable count is written only when it holds a value. A null signal strength
				// therefore leaves no tag at all, while a value of 0 is still sent.
				if (o.SignalStrengthBars.HasValue) {
					RemotingUtils.WriteFlexInt(7, stream);
					RemotingUtils.WriteOptionalInteger(o.SignalStrengthBars, stream);
				}

				if (o.SignalStrengthDbM.HasValue) {
					RemotingUtils.WriteFlexInt(8, stream);
					RemotingUtils.WriteOptionalInteger(o.SignalStrengthDbM, stream);
				}

				if (o.IsEnabled) {
					RemotingUtils.WriteFlexInt(9, stream);
					RemotingUtils.WriteBoolean(o.IsEnabled, stream);
				}

				if (o.Endpoint != null) {
					RemotingUtils.WriteFlexInt(10, stream);
 					_cx.PutObject(o.Endpoint, stream, false);
				}

				if (o.CommonConfig != null) {
					RemotingUtils.WriteFlexInt(11, stream);
 					_cx.PutObject(o.CommonConfig, stream, false);
				}

				if (o.SupportsDisableVolume) {
					RemotingUtils.WriteFlexInt(12, stream);
					RemotingUtils.WriteBoolean(o.SupportsDisableVolume, stream);
				}

				if (o.DisableVolume) {
					RemotingUtils.WriteFlexInt(13, stream);
					RemotingUtils.WriteBoolean(o.DisableVolume, stream);
				}

				if (o.SupportsMaxSampleRateMultiplier) {
					RemotingUtils.WriteFlexInt(14, stream);
					RemotingUtils.WriteBoolean(o.SupportsMaxSampleRateMultiplier, stream);
				}

				// The lists of supported values are nested objects written through the context,
				// not inline integers.
				if (o.SupportedMaxSampleRateMultipliers != null) {
					RemotingUtils.WriteFlexInt(15, stream);
 					_cx.PutObject(o.SupportedMaxSampleRateMultipliers, stream, false);
				}

				if (o.MaxSampleRateMultiplier.HasValue) {
					RemotingUtils.WriteFlexInt(16, stream);
					RemotingUtils.WriteOptionalInteger(o.MaxSampleRateMultiplier, stream);
				}

				if (o.SupportsBufferSize) {
					RemotingUtils.WriteFlexInt(17, stream);
					RemotingUtils.WriteBoolean(o.SupportsBufferSize, stream);
				}

				if (o.SupportedBufferSizes != null) {
					RemotingUtils.WriteFlexInt(18, stream);
 					_cx.PutObject(o.SupportedBufferSizes, stream, false);
				}

				if (o.BufferSize.HasValue) {
					RemotingUtils.WriteFlexInt(19, stream);
					RemotingUtils.WriteOptionalInteger(o.BufferSize, stream);
				}

				if (o.Product != null) {
					RemotingUtils.WriteFlexInt(20, stream);
 					_cx.PutObject(o.Product, stream, false);
				}

				if (o.ProductState != null) {
					RemotingUtils.WriteFlexInt(21, stream);
					RemotingUtils.WriteString(o.ProductState, stream);
				}

				if (o.BridgedProduct != null) {
					RemotingUtils.WriteFlexInt(22, stream);
 					_cx.PutObject(o.BridgedProduct, stream, false);
				}

				if (o.BridgedProductState != null) {
					RemotingUtils.WriteFlexInt(23, stream);
					RemotingUtils.WriteString(o.BridgedProductState, stream);
				}

				if (o.Name != null) {
					RemotingUtils.WriteFlexInt(24, stream);
					RemotingUtils.WriteString(o.Name, stream);
				}

				if (o.BridgedDeviceName != null) {
					RemotingUtils.WriteFlexInt(25, stream);
					RemotingUtils.WriteString(o.BridgedDeviceName, stream);
				}

				// The enum is sent as its int value, and 0 is skipped.
				if (o.EndpointType != 0) {
					RemotingUtils.WriteFlexInt(26, stream);
					RemotingUtils.WriteInteger((int) o.EndpointType, stream);
				}
				// Closing tag 0 ends the field list.
				RemotingUtils.WriteFlexInt(0, stream);
			}
		}
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }


	
	/// <summary>
	/// Arguments are read from r starting at pos, in the order the method takes them. Methods that
	/// yield a value report it encoded by the context, Disable reports empty bytes, and a failure
	/// is passed on as a failed byte result.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
		Zalsabex.Broker.Api.TelnorexAudioDevice o = (Zalsabex.Broker.Api.TelnorexAudioDevice) obj;

		switch (methodid) {
		case  224: {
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
		case  225: {
				o.Disable(result => { if (result.IsSuccess) {
					cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
				} else {
					cb_result(new Result<byte[]>(result));
				}});

			}
			break;
		case  226: {
				// This setter runs at once, and this branch sends nothing through cb_result.
				bool inValue = RemotingUtils.ReadBoolean(r, ref pos);
				o.SetDisableVolume(
					inValue);
 			}
			break;
		case  227: {
				// Serialize drops a null, but this call can pass a null through to the device to
				// clear the setting.
				int? inValue = RemotingUtils.ReadOptionalInteger(r, ref pos);
				o.SetMaxSampleRateMultiplier(
					inValue);
 			}
			break;
		case  228: {
				int? inValue = RemotingUtils.ReadOptionalInteger(r, ref pos);
				o.SetBufferSize(
					inValue);
 			}
			break;
		// Ids 229 and 230 reach the BeginSetup overloads declared on the base AudioDevice, and 230
		// first decodes its BeginSetupParameters from r.
		case  229: {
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
		case  230: {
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
			// Ids outside 224 to 230 throw, with the id in the message.
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
