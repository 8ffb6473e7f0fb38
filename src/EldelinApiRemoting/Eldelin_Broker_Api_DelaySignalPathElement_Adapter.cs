/*
 * Connects a delay element type to broker remoting. Create and Populate deal with the proxy bound
 * to the shared context. Serialize writes the single optional DelayMs field followed by a closing
 * tag. Bind and Unbind are empty, and Call rejects every method id.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_DelaySignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DelaySignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_DelaySignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_DelaySignalPathElement_Proxy)obj;
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (DelaySignalPathElement)obj;

		if (ob.DelayMs != null)
		{
			// DelayMs is nullable and is written with the optional-double writer under tag 1. When
			// it is null, the whole pair is skipped.
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteOptionalDouble(ob.DelayMs, stream);
		}

		// The closing 0 tag is always written. An element with no delay therefore serializes to
		// this tag alone.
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
		var ob = (DelaySignalPathElement)obj;
		switch (methodid)
		{
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
