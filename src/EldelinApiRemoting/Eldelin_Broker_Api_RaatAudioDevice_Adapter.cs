/*
 * Connects RaatAudioDevice to the broker's remoting layer. On the receiving side, Create builds a
 * proxy for an object id, and Populate passes incoming property bytes to that proxy. Serialize
 * writes the device's state as tag-then-value pairs ending in tag 0, and it skips any property
 * still at its default. Call decodes a method id and its arguments from a byte buffer and invokes
 * the matching device method. For asynchronous methods, Call turns the outcome into bytes for
 * cb_result. Create, Serialize and Call all use the single context field, both to build proxies
 * and to encode or decode nested objects.
 */
using System;
using Base;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
public class Eldelin_Broker_Api_RaatAudioDevice_Adapter : ITypeAdapter
{
	/// <summary>
	/// Shared remoting context. Every proxy made by Create receives it, and all nested objects are
	/// written through PutObject or read through GetObject on it.
	/// </summary>
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_RaatAudioDevice_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_RaatAudioDevice_Proxy(_cx, oid);
	}
	/// <summary>
	/// obj must be the proxy type made by Create, or the cast throws InvalidCastException. The
	/// proxy reads from r starting at pos and advances pos itself.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_RaatAudioDevice_Proxy inst = (Eldelin_Broker_Api_RaatAudioDevice_Proxy) obj;
		inst .Populate(props, initial, r, ref pos);
	}
	/// <summary>
	/// Each present property is written as its tag number followed by its value. For example, a
	/// device whose only non-default members are Port 8080 and IsEnabled true writes tag 3, the
	/// integer 8080, tag 12, true, and then the closing tag 0. Tags 1 to 33 are this type's own
	/// members, and tags 34 to 40 are AudioDevice members.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		RaatAudioDevice inst = (RaatAudioDevice) obj;
		// A null string is left out entirely, so a reader must treat a missing tag as null. A
		// non-null empty string is still written.
		if (inst .RaatUniqueId != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(inst .RaatUniqueId, stream);
		}
		if (inst .IPAddress != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(inst .IPAddress, stream);
		}
		// A Port of 0 is indistinguishable from an unset port, so it is never sent.
		if (inst .Port != default(int))
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteInteger(inst .Port, stream);
		}
		if (inst .Vendor != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(inst .Vendor, stream);
		}
		if (inst .Model != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(inst .Model, stream);
		}
		if (inst .OutputName != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(inst .OutputName, stream);
		}
		if (inst .Serial != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteString(inst .Serial, stream);
		}
		if (inst .VendorModel != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteString(inst .VendorModel, stream);
		}
		if (inst .RaatVersion != null)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteString(inst .RaatVersion, stream);
		}
		if (inst .Version != null)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteString(inst .Version, stream);
		}
		if (inst .ConfigUrl != null)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteString(inst .ConfigUrl, stream);
		}
		// A false boolean is omitted, and only true goes on the wire. The decoder must therefore
		// default missing flags to false.
		if (inst .IsEnabled == true)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteBoolean(inst .IsEnabled, stream);
		}
		if (inst .Endpoint != null)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			// Nested objects are encoded by the context rather than inline, so their format
			// depends on their own adapters.
			_cx.PutObject(inst .Endpoint, stream, false);
		}
		if (inst .IsNotCertified == true)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteBoolean(inst .IsNotCertified, stream);
		}
		if (inst .SupportsForceExit == true)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			RemotingUtils.WriteBoolean(inst .SupportsForceExit, stream);
		}
		if (inst .SupportsResyncDelay == true)
		{
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteBoolean(inst .SupportsResyncDelay, stream);
		}
		if (inst .ResyncDelay != default(double))
		{
			RemotingUtils.WriteFlexInt(17, stream);
			RemotingUtils.WriteDouble(inst .ResyncDelay, stream);
		}
		if (inst .SupportsDisableVolume == true)
		{
			RemotingUtils.WriteFlexInt(18, stream);
			RemotingUtils.WriteBoolean(inst .SupportsDisableVolume, stream);
		}
		if (inst .DisableVolume == true)
		{
			RemotingUtils.WriteFlexInt(19, stream);
			RemotingUtils.WriteBoolean(inst .DisableVolume, stream);
		}
		if (inst .SupportsMaxBitsPerSample == true)
		{
			RemotingUtils.WriteFlexInt(20, stream);
			RemotingUtils.WriteBoolean(inst .SupportsMaxBitsPerSample, stream);
		}
		if (inst .SupportedMaxBitsPerSample != null)
		{
			RemotingUtils.WriteFlexInt(21, stream);
			_cx.PutObject(inst .SupportedMaxBitsPerSample, stream, false);
		}
		// Nullable integers are skipped only when null. A value of 0 is still written, unlike
		// Port, which is skipped at 0.
		if (inst .MaxBitsPerSample != null)
		{
			RemotingUtils.WriteFlexInt(22, stream);
			RemotingUtils.WriteOptionalInteger(inst .MaxBitsPerSample, stream);
		}
		if (inst .SupportsMaxSampleRateMultiplier == true)
		{
			RemotingUtils.WriteFlexInt(23, stream);
			RemotingUtils.WriteBoolean(inst .SupportsMaxSampleRateMultiplier, stream);
		}
		if (inst .SupportedMaxSampleRateMultipliers != null)
		{
			RemotingUtils.WriteFlexInt(24, stream);
			_cx.PutObject(inst .SupportedMaxSampleRateMultipliers, stream, false);
		}
		if (inst .MaxSampleRateMultiplier != null)
		{
			RemotingUtils.WriteFlexInt(25, stream);
			RemotingUtils.WriteOptionalInteger(inst .MaxSampleRateMultiplier, stream);
		}
		if (inst .SupportsMaxDsdSampleRateMultiplier == true)
		{
			RemotingUtils.WriteFlexInt(26, stream);
			RemotingUtils.WriteBoolean(inst .SupportsMaxDsdSampleRateMultiplier, stream);
		}
		if (inst .SupportedMaxDsdSampleRateMultipliers != null)
		{
			RemotingUtils.WriteFlexInt(27, stream);
			_cx.PutObject(inst .SupportedMaxDsdSampleRateMultipliers, stream, false);
		}
		if (inst .MaxDsdSampleRateMultiplier != null)
		{
			RemotingUtils.WriteFlexInt(28, stream);
			RemotingUtils.WriteOptionalInteger(inst .MaxDsdSampleRateMultiplier, stream);
		}
		if (inst .SupportsSyncAdjustment == true)
		{
			RemotingUtils.WriteFlexInt(29, stream);
			RemotingUtils.WriteBoolean(inst .SupportsSyncAdjustment, stream);
		}
		// A SyncAdjustment of exactly 0.0 is dropped like the other doubles, so a reader cannot
		// tell an explicit zero from an unset value.
		if (inst .SyncAdjustment != default(double))
		{
			RemotingUtils.WriteFlexInt(30, stream);
			RemotingUtils.WriteDouble(inst .SyncAdjustment, stream);
		}
		if (inst .SupportsClockMasterPriority == true)
		{
			RemotingUtils.WriteFlexInt(31, stream);
			RemotingUtils.WriteBoolean(inst .SupportsClockMasterPriority, stream);
		}
		if (inst .ClockMasterPriority != null)
		{
			RemotingUtils.WriteFlexInt(32, stream);
			RemotingUtils.WriteOptionalInteger(inst .ClockMasterPriority, stream);
		}
		if (inst .CommonConfig != null)
		{
			RemotingUtils.WriteFlexInt(33, stream);
			_cx.PutObject(inst .CommonConfig, stream, false);
		}
		// Casting to AudioDevice makes these reads bind to the members as declared on the base
		// class, even if RaatAudioDevice declares its own members with the same names.
		if (((AudioDevice) inst) .Product != null)
		{
			RemotingUtils.WriteFlexInt(34, stream);
			_cx.PutObject(((AudioDevice) inst) .Product, stream, false);
		}
		if (((AudioDevice) inst) .ProductState != null)
		{
			RemotingUtils.WriteFlexInt(35, stream);
			RemotingUtils.WriteString(((AudioDevice) inst) .ProductState, stream);
		}
		if (((AudioDevice) inst) .BridgedProduct != null)
		{
			RemotingUtils.WriteFlexInt(36, stream);
			_cx.PutObject(((AudioDevice) inst) .BridgedProduct, stream, false);
		}
		if (((AudioDevice) inst) .BridgedProductState != null)
		{
			RemotingUtils.WriteFlexInt(37, stream);
			RemotingUtils.WriteString(((AudioDevice) inst) .BridgedProductState, stream);
		}
		if (((AudioDevice) inst) .Name != null)
		{
			RemotingUtils.WriteFlexInt(38, stream);
			RemotingUtils.WriteString(((AudioDevice) inst) .Name, stream);
		}
		if (((AudioDevice) inst) .BridgedDeviceName != null)
		{
			RemotingUtils.WriteFlexInt(39, stream);
			RemotingUtils.WriteString(((AudioDevice) inst) .BridgedDeviceName, stream);
		}
		// The enum is sent as its integer value, and the member whose value is 0 is never written.
		if (((int) (((AudioDevice) inst) .EndpointType)) != default(int))
		{
			RemotingUtils.WriteFlexInt(40, stream);
			RemotingUtils.WriteInteger((int) (((AudioDevice) inst) .EndpointType), stream);
		}
		// Tag 0 marks the end of the property list, and it is written even when no property was
		// present.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj)
	{
	}
	public void Unbind(object obj)
	{
	}
	/// <summary>
	/// r and pos are the argument buffer and the read cursor. Each read advances pos so that the
	/// next argument continues where the last one stopped.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		RaatAudioDevice inst = (RaatAudioDevice) obj;
		switch(methodid)
		{
			// ForceExit and the setters below never call cb_result. Only the cases built around a
			// callback report a result.
			case 313:
			{
				inst .ForceExit();
				break;
			}
			case 314:
			{
				// On success, the returned Endpoint is encoded through the context into a fresh
				// buffer. On failure, the failed result is wrapped without encoding any value.
				inst .Enable(delegate(Result<Endpoint>result) 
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
			case 315:
			{
				inst .Disable(delegate(Result result) 
				{
					if (result .IsSuccess == true)
					{
						// Disable has no return value, so success is reported with the shared
						// empty byte array.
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
			case 316:
			{
				double delay;
				// The argument comes from the same buffer as the method id, starting at the
				// current pos.
				delay = RemotingUtils .ReadDouble(r, ref pos);
				inst .SetResyncDelay(delay);
				break;
			}
			case 317:
			{
				bool disable;
				disable = RemotingUtils .ReadBoolean(r, ref pos);
				inst .SetDisableVolume(disable);
				break;
			}
			case 318:
			{
				int? value;
				// The argument may be null, and the nullable value reaches the setter unchanged.
				value = RemotingUtils .ReadOptionalInteger(r, ref pos);
				inst .SetMaxBitsPerSample(value);
				break;
			}
			case 319:
			{
				int? mult;
				mult = RemotingUtils .ReadOptionalInteger(r, ref pos);
				inst .SetMaxSampleRateMultiplier(mult);
				break;
			}
			case 320:
			{
				int? mult;
				mult = RemotingUtils .ReadOptionalInteger(r, ref pos);
				inst .SetMaxDsdSampleRateMultiplier(mult);
				break;
			}
			case 321:
			{
				double adj;
				adj = RemotingUtils .ReadDouble(r, ref pos);
				inst .SetSyncAdjustment(adj);
				break;
			}
			case 322:
			{
				int? priority;
				priority = RemotingUtils .ReadOptionalInteger(r, ref pos);
				inst .SetClockMasterPriority(priority);
				break;
			}
			case 323:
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
			case 324:
			{
				BeginSetupParameters param_cq0;
				// This overload first decodes its parameter object from r through the context. The
				// no-argument case 323 reads nothing from r.
				param_cq0 = ((BeginSetupParameters) _cx.GetObject(r, ref pos));
				((AudioDevice) inst) .BeginSetup(param_cq0, delegate(Result<AudioDeviceSetup>result) 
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
				// The name is fully qualified because using System would otherwise make
				// MissingMethodException ambiguous with System.MissingMethodException.
				throw new Zalsabex.Broker.Remoting.MissingMethodException(string.Concat("unknown method id: ", methodid .ToString()));
			}
		}
	}
}
