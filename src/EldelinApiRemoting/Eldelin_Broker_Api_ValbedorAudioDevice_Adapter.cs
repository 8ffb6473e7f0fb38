/*
 * Gives ValbedorAudioDevice the same remoting shape as the other device adapters. Serialize emits
 * tagged non-default properties and then a closing 0, and Call maps method ids onto device
 * methods, encoding asynchronous outcomes for cb_result. Proxies from Create and all nested
 * objects go through the single shared context.
 */
using System;
using Base;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
/// <summary>
/// Remoting adapter for ValbedorAudioDevice: builds client proxies, writes the device's state as
/// tagged fields and dispatches remote method ids 325 to 330 onto the device.
/// </summary>
public class Eldelin_Broker_Api_ValbedorAudioDevice_Adapter : ITypeAdapter
{
	/// <summary>
	/// Context shared by proxy creation, nested-object encoding in Serialize and Call, and
	/// parameter decoding in Call.
	/// </summary>
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_ValbedorAudioDevice_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_ValbedorAudioDevice_Proxy(_cx, oid);
	}
	/// <summary>
	/// obj must be a proxy of this adapter's type, or the cast throws InvalidCastException. The
	/// proxy reads the bytes and advances pos.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_ValbedorAudioDevice_Proxy inst = (Eldelin_Broker_Api_ValbedorAudioDevice_Proxy) obj;
		inst .Populate(props, initial, r, ref pos);
	}
	/// <summary>
	/// Tag numbers are local to each type. Here the AudioDevice members take tags 16 to 22, while
	/// the RaatAudioDevice adapter gives them 34 to 40. Both stream layouts end with tag 0.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		ValbedorAudioDevice inst = (ValbedorAudioDevice) obj;
		// Guid.Empty counts as unset and is not written.
		if (inst .ValbedorEndpointId != default(Guid))
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteGuid(inst .ValbedorEndpointId, stream);
		}
		// IsPaired is sent only when true, so a missing tag 2 means the device is unpaired.
		if (inst .IsPaired == true)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(inst .IsPaired, stream);
		}
		// A nullable Guid is written only when it has a value.
		if (inst .PairedBrokerId != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteOptionalGuid(inst .PairedBrokerId, stream);
		}
		if (inst .PairedBrokerName != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(inst .PairedBrokerName, stream);
		}
		if (inst .IPAddress != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(inst .IPAddress, stream);
		}
		if (inst .Model != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(inst .Model, stream);
		}
		if (inst .Serial != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteString(inst .Serial, stream);
		}
		if (inst .UpdateVersion != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteString(inst .UpdateVersion, stream);
		}
		if (inst .DisplayVersion != null)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteString(inst .DisplayVersion, stream);
		}
		if (inst .Endpoint != null)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			_cx.PutObject(inst .Endpoint, stream, false);
		}
		if (inst .SupportsResyncDelay == true)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteBoolean(inst .SupportsResyncDelay, stream);
		}
		// A ResyncDelay of exactly 0.0 is omitted.
		if (inst .ResyncDelay != default(double))
		{
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteDouble(inst .ResyncDelay, stream);
		}
		if (inst .CommonConfig != null)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			_cx.PutObject(inst .CommonConfig, stream, false);
		}
		if (inst .SupportsDisableVolume == true)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteBoolean(inst .SupportsDisableVolume, stream);
		}
		if (inst .DisableVolume == true)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			RemotingUtils.WriteBoolean(inst .DisableVolume, stream);
		}
		// These reads go through the AudioDevice cast, so they bind to the base-class member
		// declarations.
		if (((AudioDevice) inst) .Product != null)
		{
			RemotingUtils.WriteFlexInt(16, stream);
			_cx.PutObject(((AudioDevice) inst) .Product, stream, false);
		}
		if (((AudioDevice) inst) .ProductState != null)
		{
			RemotingUtils.WriteFlexInt(17, stream);
			RemotingUtils.WriteString(((AudioDevice) inst) .ProductState, stream);
		}
		if (((AudioDevice) inst) .BridgedProduct != null)
		{
			RemotingUtils.WriteFlexInt(18, stream);
			_cx.PutObject(((AudioDevice) inst) .BridgedProduct, stream, false);
		}
		if (((AudioDevice) inst) .BridgedProductState != null)
		{
			RemotingUtils.WriteFlexInt(19, stream);
			RemotingUtils.WriteString(((AudioDevice) inst) .BridgedProductState, stream);
		}
		if (((AudioDevice) inst) .Name != null)
		{
			RemotingUtils.WriteFlexInt(20, stream);
			RemotingUtils.WriteString(((AudioDevice) inst) .Name, stream);
		}
		if (((AudioDevice) inst) .BridgedDeviceName != null)
		{
			RemotingUtils.WriteFlexInt(21, stream);
			RemotingUtils.WriteString(((AudioDevice) inst) .BridgedDeviceName, stream);
		}
		if (((int) (((AudioDevice) inst) .EndpointType)) != default(int))
		{
			RemotingUtils.WriteFlexInt(22, stream);
			RemotingUtils.WriteInteger((int) (((AudioDevice) inst) .EndpointType), stream);
		}
		// The terminator is always written, so a device with every property at its default still
		// produces a single tag 0.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj)
	{
	}
	public void Unbind(object obj)
	{
	}
	/// <summary>
	/// Each argument is read from r at pos, and pos moves past it. Unknown ids throw instead of
	/// replying through cb_result.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		ValbedorAudioDevice inst = (ValbedorAudioDevice) obj;
		switch(methodid)
		{
			case 325:
			{
				// On success, Pair's Endpoint is encoded through the context. On failure, the
				// failed result is forwarded as the byte result.
				inst .Pair(delegate(Result<Endpoint>result) 
				{
					if (result .IsSuccess == true)
					{
						using (MemoryStream outstream = new MemoryStream())
						{
							_cx.PutObject(result .Value, outstream, false);
							cb_result(new Result<byte[]>(outstream .ToArray()));
						}
					}
					else
					{
						cb_result(new Result<byte[]>(result));
					}
				}
				);
				break;
			}
			case 326:
			{
				inst .Unpair(delegate(Result result) 
				{
					if (result .IsSuccess == true)
					{
						// Unpair has no value to return, so success carries the shared empty byte
						// array.
						cb_result(new Result<byte[]>(RemotingUtils .EmptyBytes));
					}
					else
					{
						cb_result(new Result<byte[]>(result));
					}
				}
				);
				break;
			}
			case 327:
			{
				double delay;
				// The setters take their argument from r and never call cb_result.
				delay = RemotingUtils .ReadDouble(r, ref pos);
				inst .SetResyncDelay(delay);
				break;
			}
			case 328:
			{
				bool disable;
				disable = RemotingUtils .ReadBoolean(r, ref pos);
				inst .SetDisableVolume(disable);
				break;
			}
			case 329:
			{
				((AudioDevice) inst) .BeginSetup(delegate(Result<AudioDeviceSetup>result) 
				{
					if (result .IsSuccess == true)
					{
						using (MemoryStream outstream = new MemoryStream())
						{
							_cx.PutObject(result .Value, outstream, false);
							cb_result(new Result<byte[]>(outstream .ToArray()));
						}
					}
					else
					{
						cb_result(new Result<byte[]>(result));
					}
				}
				);
				break;
			}
			case 330:
			{
				BeginSetupParameters param_cp0;
				// This overload decodes its parameter object from r before calling BeginSetup.
				// Case 329 reads no arguments.
				param_cp0 = ((BeginSetupParameters) _cx.GetObject(r, ref pos));
				((AudioDevice) inst) .BeginSetup(param_cp0, delegate(Result<AudioDeviceSetup>result) 
				{
					if (result .IsSuccess == true)
					{
						using (MemoryStream outstream = new MemoryStream())
						{
							_cx.PutObject(result .Value, outstream, false);
							cb_result(new Result<byte[]>(outstream .ToArray()));
						}
					}
					else
					{
						cb_result(new Result<byte[]>(result));
					}
				}
				);
				break;
			}
			default:
			{
				// The fully qualified name avoids a clash with System.MissingMethodException.
				throw new Zalsabex.Broker.Remoting.MissingMethodException(string.Concat("unknown method id: ", methodid .ToString()));
			}
		}
	}
}
