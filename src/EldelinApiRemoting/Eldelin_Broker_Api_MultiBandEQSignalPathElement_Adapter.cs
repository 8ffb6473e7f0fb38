/*
 * Connects a multi-band EQ element type to broker remoting. Create and Populate use the proxy tied
 * to the shared context. Serialize writes the optional Value and PresetName fields as tagged pairs
 * and ends with tag 0. Bind and Unbind are empty, and Call throws for every method id.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_MultiBandEQSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_MultiBandEQSignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_MultiBandEQSignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_MultiBandEQSignalPathElement_Proxy)obj;
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (MultiBandEQSignalPathElement)obj;

		if (ob.Value != null)
		{
			// The nullable Value goes out under tag 1 through the optional-double writer and is
			// skipped when it is null.
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteOptionalDouble(ob.Value, stream);
		}

		if (ob.PresetName != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			// Tag 2 carries PresetName and is written only when it is non-null.
			RemotingUtils.WriteString(ob.PresetName, stream);
		}

		// The 0 tag closes the field list whether or not any field was written.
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
		var ob = (MultiBandEQSignalPathElement)obj;
		switch (methodid)
		{
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
