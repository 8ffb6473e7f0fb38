/*
 * Fourteen adapter classes move signal-path element objects between this process and the remoting
 * wire format, one class per element type, each implementing ITypeAdapter. Create wraps a remote
 * object id in a proxy that holds the shared IRemotingContext, and Populate then passes incoming
 * property bytes to that proxy. Populate also moves a read position that the caller shares with
 * the proxy. Serialize works in the other direction: it writes each non-default property of a
 * local Zalsabex.Broker.Api element as a numbered tag followed by its value, and it always ends
 * with tag 0. Bind and Unbind do nothing, and Call accepts no method id, so every call to it
 * throws.
 */
using System;
using DalriVik = global::Base;
using global::System.Linq;

using global::Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

// adapter class for (api) WiredTransmissionSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Adapter : ITypeAdapter
{
	/// <summary>
	/// Set once in the constructor and passed to every proxy that Create builds, so all proxies
	/// made by one adapter share the same context.
	/// </summary>
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	/// <summary>
	/// The new proxy holds only the context and the object id; its property values arrive later,
	/// when Populate is called with the proxy.
	/// </summary>
	public Object Create(long oid)
	{
		return new Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy(_cx,oid);
	}

	/// <summary>
	/// obj must be the proxy type that Create returns, or the cast throws InvalidCastException. The
	/// proxy reads r starting at pos. Because pos is passed by ref, the caller sees where reading
	/// stopped and can continue from there. initial is passed through unchanged.
	/// </summary>
	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy x=(Eldelin_Broker_Api_WiredTransmissionSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// A property is written only when it differs from its default: 0 for the integers and false
	/// for IsMqa. A reader must therefore treat a missing tag as that default. Example: SampleRate
	/// 44100, BitsPerSample 0 and IsMqa true produce tag 1, 44100, tag 3, true, tag 0, and
	/// BitsPerSample does not appear at all.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.WiredTransmissionSignalPathElement x=(global::Zalsabex.Broker.Api.WiredTransmissionSignalPathElement)obj;
		if(x.SampleRate!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger(x.SampleRate,stream); }
		if(x.BitsPerSample!=0) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteInteger(x.BitsPerSample,stream); }
		if(x.IsMqa) { RemotingUtils.WriteFlexInt(3,stream); RemotingUtils.WriteBoolean(x.IsMqa,stream); }
		// Tag 0 marks the end of the property list, which is why no property uses it. It is
		// written even when every property was skipped, so an all-default element serializes to
		// this single tag.
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	/// <summary>
	/// No per-object state is kept for this type, so binding and unbinding an object has no effect
	/// here.
	/// </summary>
	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// The switch has only a default branch, so every methodid, including 0, throws
	/// MissingMethodException with the id in its message. If obj is non-null and of another type,
	/// the cast throws first. r, pos and cb_result are never read, so pos does not move.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.WiredTransmissionSignalPathElement x=(global::Zalsabex.Broker.Api.WiredTransmissionSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) WirelessTransmissionSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Adapter : ITypeAdapter
{
	/// <summary>
	/// Shared by every proxy this adapter creates; the constructor is the only place it is
	/// assigned.
	/// </summary>
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// Only the id is attached here; the wireless element's properties are filled in through
		// Populate.
		return new Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		// The ref position lets several objects be read one after another from the same buffer r.
		Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy x=(Eldelin_Broker_Api_WirelessTransmissionSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// Same tag layout as the wired element: 1 for SampleRate, 2 for BitsPerSample, 3 for IsMqa and
	/// 0 to finish. The stream identifies values by these tags rather than by position, so
	/// renumbering a property changes which field a reader assigns the value to.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.WirelessTransmissionSignalPathElement x=(global::Zalsabex.Broker.Api.WirelessTransmissionSignalPathElement)obj;
		if(x.SampleRate!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger(x.SampleRate,stream); }
		if(x.BitsPerSample!=0) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteInteger(x.BitsPerSample,stream); }
		if(x.IsMqa) { RemotingUtils.WriteFlexInt(3,stream); RemotingUtils.WriteBoolean(x.IsMqa,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// Every methodid falls to the default branch, so this method never completes normally.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.WirelessTransmissionSignalPathElement x=(global::Zalsabex.Broker.Api.WirelessTransmissionSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) WisaSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_WisaSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_WisaSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// The proxy is created without property data; Populate must run before its values are
		// meaningful.
		return new Eldelin_Broker_Api_WisaSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_WisaSignalPathElement_Proxy x=(Eldelin_Broker_Api_WisaSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// String properties are skipped only when null. SubType goes under tag 1 and WisaDeviceName
	/// under tag 2. With SubType null and a device name set, the stream holds tag 2, the name, then
	/// tag 0.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.WisaSignalPathElement x=(global::Zalsabex.Broker.Api.WisaSignalPathElement)obj;
		if(x.SubType!=null) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteString(x.SubType,stream); }
		if(x.WisaDeviceName!=null) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteString(x.WisaDeviceName,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// There are no cases, so any id, valid-looking or not, throws MissingMethodException.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.WisaSignalPathElement x=(global::Zalsabex.Broker.Api.WisaSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) MonoToStereoSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_MonoToStereoSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_MonoToStereoSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// Create is the only point where an object id becomes a proxy for this element type.
		return new Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy x=(Eldelin_Broker_Api_MonoToStereoSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// This element has no serialized properties, so the output is always just tag 0. The cast
	/// still runs, so an object of the wrong type throws InvalidCastException before anything is
	/// written.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.MonoToStereoSignalPathElement x=(global::Zalsabex.Broker.Api.MonoToStereoSignalPathElement)obj;
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// Because nothing can be dispatched, cb_result is never invoked by this adapter.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.MonoToStereoSignalPathElement x=(global::Zalsabex.Broker.Api.MonoToStereoSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) DsdToPcmSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_DsdToPcmSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DsdToPcmSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// The id is passed to the proxy unchanged and is not checked here.
		return new Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy x=(Eldelin_Broker_Api_DsdToPcmSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// FromSampleRate uses tag 1 and ToSampleRate uses tag 2. A rate of 0 is not written, so after
	/// serialization a zero rate cannot be told apart from one that was never set.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.DsdToPcmSignalPathElement x=(global::Zalsabex.Broker.Api.DsdToPcmSignalPathElement)obj;
		if(x.FromSampleRate!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger(x.FromSampleRate,stream); }
		if(x.ToSampleRate!=0) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteInteger(x.ToSampleRate,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// Every id throws, including ids that other adapters in this set would also reject.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.DsdToPcmSignalPathElement x=(global::Zalsabex.Broker.Api.DsdToPcmSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) PcmToDsdSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_PcmToDsdSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_PcmToDsdSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// One proxy is created per call; this adapter keeps no record of the proxies it returns.
		return new Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy x=(Eldelin_Broker_Api_PcmToDsdSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// Integer and string properties share one tag sequence. Modulator is written under tag 3 when
	/// it is not null. Example: FromSampleRate 0, ToSampleRate 0 and a non-null Modulator give tag
	/// 3, the string, tag 0.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.PcmToDsdSignalPathElement x=(global::Zalsabex.Broker.Api.PcmToDsdSignalPathElement)obj;
		if(x.FromSampleRate!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger(x.FromSampleRate,stream); }
		if(x.ToSampleRate!=0) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteInteger(x.ToSampleRate,stream); }
		if(x.Modulator!=null) { RemotingUtils.WriteFlexInt(3,stream); RemotingUtils.WriteString(x.Modulator,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// Only the default branch exists, so MissingMethodException is the result for any id that
	/// reaches the switch.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.PcmToDsdSignalPathElement x=(global::Zalsabex.Broker.Api.PcmToDsdSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) DsdEncapsulateSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// The returned object is the proxy that Populate later expects to receive as obj.
		return new Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy x=(Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// Method is compared with the literal 0, which C# allows for any enum type, so the enum member
	/// whose value is zero is omitted. Any other value is cast to int and written under tag 1.
	/// Example: a member with underlying value 2 writes tag 1, then 2, then tag 0.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.DsdEncapsulateSignalPathElement x=(global::Zalsabex.Broker.Api.DsdEncapsulateSignalPathElement)obj;
		if(x.Method!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger((int)x.Method,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// The cast happens before the switch, so a wrong object type is reported as
	/// InvalidCastException rather than MissingMethodException.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.DsdEncapsulateSignalPathElement x=(global::Zalsabex.Broker.Api.DsdEncapsulateSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) SampleRateConversionSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// The proxy receives the same context that was given to this adapter's constructor.
		return new Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy x=(Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// This is the largest layout in the file, with up to four tagged values. Tags 1 and 2 are
	/// integer rates, tag 3 is SRCFilterType as a string when not null, and tag 4 is Algorithm as
	/// an int when its enum value is not zero. Tags are written in ascending order, then the
	/// closing 0.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.SampleRateConversionSignalPathElement x=(global::Zalsabex.Broker.Api.SampleRateConversionSignalPathElement)obj;
		if(x.FromSampleRate!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger(x.FromSampleRate,stream); }
		if(x.ToSampleRate!=0) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteInteger(x.ToSampleRate,stream); }
		if(x.SRCFilterType!=null) { RemotingUtils.WriteFlexInt(3,stream); RemotingUtils.WriteString(x.SRCFilterType,stream); }
		if(x.Algorithm!=0) { RemotingUtils.WriteFlexInt(4,stream); RemotingUtils.WriteInteger((int)x.Algorithm,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// No method of this element can be called through the adapter; every id throws
	/// MissingMethodException.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.SampleRateConversionSignalPathElement x=(global::Zalsabex.Broker.Api.SampleRateConversionSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) DsdSampleRateConversionSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// A proxy is built for any id passed in; no lookup or reuse happens at this point.
		return new Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy x=(Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// Uses the same tag layout as the DSD-to-PCM element: tag 1 for FromSampleRate and tag 2 for
	/// ToSampleRate. The bytes written contain nothing that names the element type, so the type has
	/// to be known by the code that reads them.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement x=(global::Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement)obj;
		if(x.FromSampleRate!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger(x.FromSampleRate,stream); }
		if(x.ToSampleRate!=0) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteInteger(x.ToSampleRate,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// Like the other adapters here, this throws for every methodid, and pos is not changed.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement x=(global::Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) MQBRestoreSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_MQBRestoreSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_MQBRestoreSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// The proxy is created empty; its bits-per-sample values arrive only through Populate.
		return new Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy x=(Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// FromBitsPerSample goes under tag 1 and ToBitsPerSample under tag 2, each omitted when 0.
	/// Example: FromBitsPerSample 24 and ToBitsPerSample 0 write tag 1, 24, tag 0.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.MQBRestoreSignalPathElement x=(global::Zalsabex.Broker.Api.MQBRestoreSignalPathElement)obj;
		if(x.FromBitsPerSample!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger(x.FromBitsPerSample,stream); }
		if(x.ToBitsPerSample!=0) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteInteger(x.ToBitsPerSample,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// The switch has no cases, so MissingMethodException is thrown for every id.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.MQBRestoreSignalPathElement x=(global::Zalsabex.Broker.Api.MQBRestoreSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) MQBPreserveSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_MQBPreserveSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_MQBPreserveSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// The context and id are all the proxy starts with.
		return new Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy x=(Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// This element has no properties to write, so its stream is just the closing tag 0. The cast
	/// still checks that obj has the expected type.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.MQBPreserveSignalPathElement x=(global::Zalsabex.Broker.Api.MQBPreserveSignalPathElement)obj;
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// Every id throws, so this element exposes no remote methods.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.MQBPreserveSignalPathElement x=(global::Zalsabex.Broker.Api.MQBPreserveSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) TruncateSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_TruncateSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_TruncateSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// Populate later receives the object returned here and fills it in.
		return new Eldelin_Broker_Api_TruncateSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_TruncateSignalPathElement_Proxy x=(Eldelin_Broker_Api_TruncateSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// The layout is identical to the MQB restore element: tags 1 and 2 for the from and to bit
	/// depths, then 0. Two elements of these types with equal values therefore produce the same
	/// bytes.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.TruncateSignalPathElement x=(global::Zalsabex.Broker.Api.TruncateSignalPathElement)obj;
		if(x.FromBitsPerSample!=0) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteInteger(x.FromBitsPerSample,stream); }
		if(x.ToBitsPerSample!=0) { RemotingUtils.WriteFlexInt(2,stream); RemotingUtils.WriteInteger(x.ToBitsPerSample,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// An id of any value ends in MissingMethodException; the message includes the id.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.TruncateSignalPathElement x=(global::Zalsabex.Broker.Api.TruncateSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) CrossfeedSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_CrossfeedSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_CrossfeedSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// The proxy receives the context stored by this adapter's constructor.
		return new Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy x=(Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// Description is the only property and is written under tag 1 when it is not null. Otherwise
	/// the output is just tag 0.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.CrossfeedSignalPathElement x=(global::Zalsabex.Broker.Api.CrossfeedSignalPathElement)obj;
		if(x.Description!=null) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteString(x.Description,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// Nothing is dispatched; the method throws for every id.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.CrossfeedSignalPathElement x=(global::Zalsabex.Broker.Api.CrossfeedSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
// adapter class for (api) ChannelMixingSignalPathElement
// this can be constructed from another .NET assembly to create a new instance over the wire
public class Eldelin_Broker_Api_ChannelMixingSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_ChannelMixingSignalPathElement_Adapter(IRemotingContext cx){ _cx = cx; }

	public Object Create(long oid)
	{
		// The shared context is passed to every proxy, as in the other adapters in this set.
		return new Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy(_cx,oid);
	}

	public void Populate(PropertyMapping[] props, Object obj,bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy x=(Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy)obj;
		 x.Populate(props,initial,r,ref pos);
	}

	/// <summary>
	/// Same layout as the crossfeed element: Description under tag 1 when not null, then tag 0.
	/// </summary>
	public void Serialize(Object obj, System.IO.Stream stream)
	{
		global::Zalsabex.Broker.Api.ChannelMixingSignalPathElement x=(global::Zalsabex.Broker.Api.ChannelMixingSignalPathElement)obj;
		if(x.Description!=null) { RemotingUtils.WriteFlexInt(1,stream); RemotingUtils.WriteString(x.Description,stream); }
		RemotingUtils.WriteFlexInt(0, stream); 
	}

	public void Bind(object obj) {}
	public void Unbind(object obj) {}

	/// <summary>
	/// As in every other adapter here, Call throws for all ids, so no method of this element can be
	/// called remotely.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		global::Zalsabex.Broker.Api.ChannelMixingSignalPathElement x=(global::Zalsabex.Broker.Api.ChannelMixingSignalPathElement)obj;

		switch(methodid) {
			default:
				throw new global::Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
		}
	}
}
