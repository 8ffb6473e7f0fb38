/*
 * Five type adapters connect broker API objects to a remoting context. For a remote object id,
 * each adapter makes a proxy and hands incoming property bytes to that proxy's Populate. It
 * serializes a local object as numbered fields ended by a zero tag, and it turns numeric method
 * ids from a request buffer into calls on the local object. The IRemotingContext given at
 * construction writes nested objects (PutObject), reads object arguments (GetObject) and sends
 * events (NotifyEvent). Only the DeviceDb adapter does work in Bind and Unbind, where it adds and
 * removes its ProductChanged handler.
 */
using System;
using Base;
using Base;
using System.IO;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for Endpoint: it serializes all of the endpoint's state fields and dispatches its
/// volume, mute, standby, naming and source-selection calls.
/// </summary>
public class Eldelin_Broker_Api_Endpoint_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	/// <summary>
	/// Builds the client-side proxy for object id oid, bound to the same context; Populate later
	/// fills that proxy.
	/// </summary>
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_Endpoint_Proxy(_cx, oid);
	}

	/// <summary>
	/// Set once in the constructor and shared by Create, Serialize and every nested object write.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_Endpoint_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		object obj, bool initial, byte[] r, ref int pos)
	{
		// The cast throws InvalidCastException if obj is not this adapter's proxy type; the proxy
		// itself decodes r and moves pos past what it reads.
		var proxy = (Eldelin_Broker_Api_Endpoint_Proxy) obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Writes each field as a FlexInt tag followed by its value, in ascending tag order, and omits
	/// any field equal to its default, so a reader must treat an absent tag as the default.
	/// Example: an Endpoint whose only non-default values are IsMuted true and Name "A" is written
	/// as tag 10, true, tag 25, "A", then tag 0.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		var p = (Endpoint) obj;
		// A default Sooid is skipped, so an endpoint with no id set sends no tag 1.
		if (p.EndpointId != default(Sooid))
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteSooid(p.EndpointId, stream);
		}
		if (p.Device != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			// Nested objects go through the context rather than RemotingUtils, so it decides how
			// the Device is encoded in the stream.
			_cx.PutObject(p.Device, stream, false);
		}
		if (p.SignalPath != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			_cx.PutObject(p.SignalPath, stream, false);
		}
		// Enums travel as their int value; the default enum member is never sent.
		if (p.Type != default(EndpointType))
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteInteger((int) p.Type, stream);
		}
		// A null optional guid is omitted entirely; a non-null one uses the optional-guid writer.
		if (p.PrivateToMachineId != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteOptionalGuid(p.PrivateToMachineId, stream);
		}
		// Booleans are written only when true, so false is carried by the absence of tag 6.
		if (p.IsAvailable != false)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteBoolean(p.IsAvailable, stream);
		}
		if (p.Zone != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(p.Zone, stream, false);
		}
		if (p.LinkCandidates != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			_cx.PutObject(p.LinkCandidates, stream, false);
		}
		if (p.VolumeControlType != default(VolumeControlType))
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteInteger((int) p.VolumeControlType, stream);
		}
		if (p.IsMuted != false)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteBoolean(p.IsMuted, stream);
		}
		if (p.SupportsVolumeDouble != false)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteBoolean(p.SupportsVolumeDouble, stream);
		}
		// Because the check is != 0, both 0.0 and -0.0 are skipped, while NaN compares unequal and
		// is written.
		if (p.MinVolumeDouble != 0)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteDouble(p.MinVolumeDouble, stream);
		}
		if (p.MaxVolumeDouble != 0)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			RemotingUtils.WriteDouble(p.MaxVolumeDouble, stream);
		}
		if (p.VolumeDouble != 0)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteDouble(p.VolumeDouble, stream);
		}
		if (p.VolumeStepDouble != 0)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			RemotingUtils.WriteDouble(p.VolumeStepDouble, stream);
		}
		if (p.IconKey != null)
		{
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteString(p.IconKey, stream);
		}
		if (p.SupportsVolumeLimits != false)
		{
			RemotingUtils.WriteFlexInt(17, stream);
			RemotingUtils.WriteBoolean(p.SupportsVolumeLimits, stream);
		}
		if (p.VolumeHardLimitMin != 0)
		{
			RemotingUtils.WriteFlexInt(18, stream);
			RemotingUtils.WriteDouble(p.VolumeHardLimitMin, stream);
		}
		if (p.VolumeHardLimitMax != 0)
		{
			RemotingUtils.WriteFlexInt(19, stream);
			RemotingUtils.WriteDouble(p.VolumeHardLimitMax, stream);
		}
		if (p.VolumeSoftLimit != 0)
		{
			RemotingUtils.WriteFlexInt(20, stream);
			RemotingUtils.WriteDouble(p.VolumeSoftLimit, stream);
		}
		if (p.SupportsAutoSleep != false)
		{
			RemotingUtils.WriteFlexInt(21, stream);
			RemotingUtils.WriteBoolean(p.SupportsAutoSleep, stream);
		}
		if (p.IsAutoSleepEnabled != false)
		{
			RemotingUtils.WriteFlexInt(22, stream);
			RemotingUtils.WriteBoolean(p.IsAutoSleepEnabled, stream);
		}
		if (p.SupportsSourceControls != false)
		{
			RemotingUtils.WriteFlexInt(23, stream);
			RemotingUtils.WriteBoolean(p.SupportsSourceControls, stream);
		}
		if (p.SourceControls != null)
		{
			RemotingUtils.WriteFlexInt(24, stream);
			_cx.PutObject(p.SourceControls, stream, false);
		}
		if (p.Name != null)
		{
			RemotingUtils.WriteFlexInt(25, stream);
			RemotingUtils.WriteString(p.Name, stream);
		}
		if (p.DescriptiveName != null)
		{
			RemotingUtils.WriteFlexInt(26, stream);
			RemotingUtils.WriteString(p.DescriptiveName, stream);
		}
		if (p.ManufacturerKey != null)
		{
			RemotingUtils.WriteFlexInt(27, stream);
			RemotingUtils.WriteString(p.ManufacturerKey, stream);
		}
		if (p.ModelKey != null)
		{
			RemotingUtils.WriteFlexInt(28, stream);
			RemotingUtils.WriteString(p.ModelKey, stream);
		}
		if (p.BridgeManufacturerKey != null)
		{
			RemotingUtils.WriteFlexInt(29, stream);
			RemotingUtils.WriteString(p.BridgeManufacturerKey, stream);
		}
		if (p.BridgeModelKey != null)
		{
			RemotingUtils.WriteFlexInt(30, stream);
			RemotingUtils.WriteString(p.BridgeModelKey, stream);
		}
		if (p.TransducerManufacturerKey != null)
		{
			RemotingUtils.WriteFlexInt(31, stream);
			RemotingUtils.WriteString(p.TransducerManufacturerKey, stream);
		}
		if (p.TransducerModelKey != null)
		{
			RemotingUtils.WriteFlexInt(32, stream);
			RemotingUtils.WriteString(p.TransducerModelKey, stream);
		}
		if (p.Product != null)
		{
			RemotingUtils.WriteFlexInt(33, stream);
			_cx.PutObject(p.Product, stream, false);
		}
		if (p.BridgeProduct != null)
		{
			RemotingUtils.WriteFlexInt(34, stream);
			_cx.PutObject(p.BridgeProduct, stream, false);
		}
		if (p.TransducerProduct != null)
		{
			RemotingUtils.WriteFlexInt(35, stream);
			_cx.PutObject(p.TransducerProduct, stream, false);
		}
		// These integer volume fields have their own tags, 36 to 38, separate from the
		// double-valued fields at 12 to 15, and each is written independently when non-zero.
		if (p.MinVolume != 0)
		{
			RemotingUtils.WriteFlexInt(36, stream);
			RemotingUtils.WriteInteger(p.MinVolume, stream);
		}
		if (p.MaxVolume != 0)
		{
			RemotingUtils.WriteFlexInt(37, stream);
			RemotingUtils.WriteInteger(p.MaxVolume, stream);
		}
		if (p.Volume != 0)
		{
			RemotingUtils.WriteFlexInt(38, stream);
			RemotingUtils.WriteInteger(p.Volume, stream);
		}
		if (p.SupportsStandby != false)
		{
			RemotingUtils.WriteFlexInt(39, stream);
			RemotingUtils.WriteBoolean(p.SupportsStandby, stream);
		}
		if (p.IsStandby != false)
		{
			RemotingUtils.WriteFlexInt(40, stream);
			RemotingUtils.WriteBoolean(p.IsStandby, stream);
		}
		if (p.SupportsSourceSelection != false)
		{
			RemotingUtils.WriteFlexInt(41, stream);
			RemotingUtils.WriteBoolean(p.SupportsSourceSelection, stream);
		}
		// The zero tag ends the field list; field tags start at 1, so it cannot be mistaken for a
		// field.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	/// <summary>
	/// Endpoint has no events to forward, so binding and unbinding do nothing.
	/// </summary>
	public void Bind(object obj)
	{}
	public void Unbind(object obj)
	{}
	/// <summary>
	/// Reads arguments from r at pos in the order the sender wrote them, then calls the method on
	/// the local Endpoint. Callback methods answer through cb_result with empty bytes on success or
	/// the wrapped failure. Cases 110, 111, 113 and 115 to 119 call fire-and-forget methods and
	/// never invoke cb_result here.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, 
		ResultCallback<byte[]> cb_result)
	{
		var t = (Endpoint)obj;
		switch (methodid)
		{
			case 108:
				{
					// Case 108: one double argument; the reply carries no payload, only success or
					// failure.
					var p_volume = RemotingUtils.ReadDouble(r, ref pos);
					t.SetVolumeDouble(p_volume, result => {
						if (result.IsSuccess == true)
						{
							cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Result<byte[]>(result));
						}

					});
					break;
				}
			case 109:
				{
					var p_amount = RemotingUtils.ReadDouble(r, ref pos);
					t.IncrementVolumeDouble(p_amount, result => {
						if (result.IsSuccess == true)
						{
							cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Result<byte[]>(result));
						}

					});
					break;
				}
			case 110:
				{
					// Case 110: a single boolean decides mute or unmute; no reply is sent.
					var p_mute = RemotingUtils.ReadBoolean(r, ref pos);
					t.SetMute(p_mute);
					break;
				}
			case 111:
				{
					t.ToggleMute();
					break;
				}
			case 112:
				{
					// Three optional doubles are read in a fixed order (min, loose, startup), and
					// that order must match the sender's, since each read advances pos.
					var p_min_limit = RemotingUtils.ReadOptionalDouble(r, ref pos);
					var p_loose_limit = RemotingUtils.ReadOptionalDouble(r, ref pos);
					var p_startup_limit = RemotingUtils.ReadOptionalDouble(r, ref pos);
					t.SetVolumeLimits(p_min_limit, p_loose_limit, p_startup_limit, result => {
						if (result.IsSuccess == true)
						{
							cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Result<byte[]>(result));
						}

					});
					break;
				}
			case 113:
				{
					t.Standby();
					break;
				}
			case 114:
				{
					// Case 114 has no arguments; only its completion is reported back.
					t.ConvenienceSwitch(result => {
						if (result.IsSuccess == true)
						{
							cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Result<byte[]>(result));
						}

					});
					break;
				}
			case 115:
				{
					var p_name = RemotingUtils.ReadString(r, ref pos);
					t.SetName(p_name);
					break;
				}
			case 116:
				{
					// Case 116 is the integer counterpart of case 108 and sends no reply.
					var p_volume = RemotingUtils.ReadInteger(r, ref pos);
					t.SetVolume(p_volume);
					break;
				}
			case 117:
				{
					var p_amount = RemotingUtils.ReadInteger(r, ref pos);
					t.IncrementVolume(p_amount);
					break;
				}
			case 118:
				{
					t.ToggleStandby();
					break;
				}
			case 119:
				{
					// Case 119 calls the no-argument SelectSource overload and sends no reply;
					// case 120 calls the overload with a callback and does report completion.
					t.SelectSource();
					break;
				}
			case 120:
				{
					t.SelectSource(result => {
						if (result.IsSuccess == true)
						{
							cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Result<byte[]>(result));
						}

					});
					break;
				}
			default:
	   	                // Any id not listed, including ids handled by other adapters, throws
	   	                // MissingMethodException, and the message carries the id.
	   	                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}

}




/// <summary>
/// Adapter for Product, which has serializable state but no remotely callable methods.
/// </summary>
public class Eldelin_Broker_Api_Product_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_Product_Proxy(_cx, oid);
	}

	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_Product_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_Product_Proxy) obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	public void Serialize(object obj, Stream stream)
	{
		var p = (Product) obj;
		// The vendor is written as a nested object through the context, so its own adapter encodes
		// its fields.
		if (p.Vendor != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(p.Vendor, stream, false);
		}
		if (p.FriendlyName != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(p.FriendlyName, stream);
		}
		if (p.ModelName != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(p.ModelName, stream);
		}
		// The two flag fields are sent only when true.
		if (p.IsZalsabexReady != false)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(p.IsZalsabexReady, stream);
		}
		if (p.IsZalsabexTested != false)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean(p.IsZalsabexTested, stream);
		}
		if (p.ManualUrl != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(p.ManualUrl, stream);
		}
		if (p.LineArtImage != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(p.LineArtImage, stream, false);
		}
		if (p.LineArtImageFileName != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteString(p.LineArtImageFileName, stream);
		}
		// Terminates the Product field list.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj)
	{}
	public void Unbind(object obj)
	{}
	public void Call(object obj, int methodid, byte[] r, ref int pos, 
		ResultCallback<byte[]> cb_result)
	{
		var t = (Product)obj;
		// No method ids are defined, so every call ends in MissingMethodException.
		switch (methodid)
		{
			default:
	   	                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}

}




/// <summary>
/// Adapter for Vendor, which has four optional fields and no callable methods.
/// </summary>
public class Eldelin_Broker_Api_Vendor_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_Vendor_Proxy(_cx, oid);
	}

	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_Vendor_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_Vendor_Proxy) obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	public void Serialize(object obj, Stream stream)
	{
		var p = (Vendor) obj;
		if (p.Name != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(p.Name, stream);
		}
		if (p.FriendlyName != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(p.FriendlyName, stream);
		}
		if (p.WebsiteUrl != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(p.WebsiteUrl, stream);
		}
		// The image is a nested object and is written through the context.
		if (p.Image != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			_cx.PutObject(p.Image, stream, false);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj)
	{}
	public void Unbind(object obj)
	{}
	public void Call(object obj, int methodid, byte[] r, ref int pos, 
		ResultCallback<byte[]> cb_result)
	{
		var t = (Vendor)obj;
		// Every method id throws, as for Product.
		switch (methodid)
		{
			default:
	   	                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}

}




/// <summary>
/// Adapter for DeviceDb, which sends no state fields, offers two query calls and forwards
/// ProductChanged events.
/// </summary>
public class Eldelin_Broker_Api_DeviceDb_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_DeviceDb_Proxy(_cx, oid);
	}

	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_DeviceDb_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_DeviceDb_Proxy) obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	public void Serialize(object obj, Stream stream)
	{
		var p = (DeviceDb) obj;
		// Only the terminator is written, so the serialized DeviceDb is an empty field list.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	/// <summary>
	/// Subscribes the event forwarder; Unbind must be passed the same object to remove it. Binding
	/// twice without unbinding adds the handler twice, so each change is sent twice.
	/// </summary>
	public void Bind(object obj)
	{
		var t = (DeviceDb)obj;
		t.ProductChanged += ev_ProductChanged;
	}
	public void Unbind(object obj)
	{
		var t = (DeviceDb)obj;
		t.ProductChanged -= ev_ProductChanged;
	}
	public void Call(object obj, int methodid, byte[] r, ref int pos, 
		ResultCallback<byte[]> cb_result)
	{
		var t = (DeviceDb)obj;
		switch (methodid)
		{
			case 106:
				{
					// The criteria argument is read through the context and cast; an object of
					// another type throws InvalidCastException.
					var p_criteria = (VendorCriteria) _cx.GetObject(r, ref pos);
					t.GetVendors(p_criteria, result => {
						if (result.IsSuccess == true)
						{
							// On success the result value is serialized into a new MemoryStream,
							// and those bytes become the reply payload.
							using (var stream = new MemoryStream())
							{
								_cx.PutObject(result.Value, stream, false);
								// ToArray copies the written bytes, so the reply stays valid after
								// the stream is disposed.
								cb_result(new Result<byte[]>(stream.ToArray()));
							}
						}
						else
						{
							cb_result(new Result<byte[]>(result));
						}

					});
					break;
				}
			case 107:
				{
					// Case 107 follows the same pattern as case 106, with product criteria and a
					// product result.
					var p_criteria = (ProductCriteria) _cx.GetObject(r, ref pos);
					t.GetProducts(p_criteria, result => {
						if (result.IsSuccess == true)
						{
							using (var stream = new MemoryStream())
							{
								_cx.PutObject(result.Value, stream, false);
								cb_result(new Result<byte[]>(stream.ToArray()));
							}
						}
						else
						{
							cb_result(new Result<byte[]>(result));
						}

					});
					break;
				}
			default:
	   	                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}

	/// <summary>
	/// Serializes the changed product and sends it as event 36 on the DeviceDb object that raised
	/// the event.
	/// </summary>
	public void ev_ProductChanged(DeviceDb arg1, Product arg2)
	{
		using (var stream = new MemoryStream())
		{
			_cx.PutObject(arg2, stream, false);
			_cx.NotifyEvent(arg1, 36, stream.ToArray());
		}
	}
}




/// <summary>
/// Adapter for RadianceMeasurement, which exposes its state fields and a Cancel call.
/// </summary>
public class Eldelin_Broker_Api_RadianceMeasurement_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_RadianceMeasurement_Proxy(_cx, oid);
	}

	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_RadianceMeasurement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_RadianceMeasurement_Proxy) obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	public void Serialize(object obj, Stream stream)
	{
		var p = (RadianceMeasurement) obj;
		if (p.Endpoint != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			// The endpoint is written as a nested object, so its encoding comes from the Endpoint
			// adapter.
			_cx.PutObject(p.Endpoint, stream, false);
		}
		if (p.IsPlaying != false)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(p.IsPlaying, stream);
		}
		if (p.DescriptionKey != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(p.DescriptionKey, stream);
		}
		// Volume is a nullable double, so only null is skipped; a volume of 0 is still sent,
		// unlike the Endpoint doubles, which skip 0.
		if (p.Volume != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteOptionalDouble(p.Volume, stream);
		}
		// Terminates the RadianceMeasurement field list.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj)
	{}
	public void Unbind(object obj)
	{}
	public void Call(object obj, int methodid, byte[] r, ref int pos, 
		ResultCallback<byte[]> cb_result)
	{
		var t = (RadianceMeasurement)obj;
		switch (methodid)
		{
			// Case 105 takes no arguments and sends no reply.
			case 105:
				{
					t.Cancel();
					break;
				}
			default:
	   	                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}

}
