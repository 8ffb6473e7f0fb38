/*
 * Connects a digital volume element type to broker remoting. Create and Populate build and fill
 * proxies through the shared context. Serialize writes up to four tagged fields and then a closing
 * tag. Bind and Unbind do nothing, and Call throws for any method id.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy)obj;
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (DigitalVolumeSignalPathElement)obj;

		// GainDb is compared with 0 rather than null, so a gain of exactly 0 is left out just like
		// a missing field. For example, 0.0 writes nothing, while -3.5 writes tag 1 followed by
		// the plain double.
		if (ob.GainDb != 0)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteDouble(ob.GainDb, stream);
		}

		if (ob.SubType != null)
		{
			// Tags 2, 3 and 4 carry SubType, Value and DisplayMode as strings. Each is written
			// only when it is non-null.
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(ob.SubType, stream);
		}

		if (ob.Value != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(ob.Value, stream);
		}

		if (ob.DisplayMode != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(ob.DisplayMode, stream);
		}

		// The 0 tag ends the list. If every string is null and the gain is 0, this is the only
		// thing written.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj)
	{
	}
	public void Unbind(object obj)
	{
	}
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		var ob = (DigitalVolumeSignalPathElement)obj;
		switch (methodid)
		{
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
