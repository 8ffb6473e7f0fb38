/*
 * Connects a balance element type to broker remoting. Create and Populate work on the proxy type
 * through the shared remoting context. Serialize writes the local element's two optional fields as
 * tag-and-value pairs. Bind and Unbind are no-ops, and Call throws for every method id.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_BalanceSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_BalanceSignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_BalanceSignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_BalanceSignalPathElement_Proxy)obj;
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (BalanceSignalPathElement)obj;

		if (ob.Value != null)
		{
			// The nullable Value goes out under tag 1 through the optional-double writer.
			// StringValue uses tag 2. Either field, both or neither may appear.
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteOptionalDouble(ob.Value, stream);
		}

		if (ob.StringValue != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(ob.StringValue, stream);
		}

		// For example, with only StringValue set, the stream holds tag 2, the string, and then
		// this closing 0.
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
		var ob = (BalanceSignalPathElement)obj;
		switch (methodid)
		{
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
