/*
 * Connects a downmix-to-mono element type to broker remoting. The proxy is created and populated
 * through the shared context. The element has no fields to serialize, Bind and Unbind are no-ops,
 * and Call rejects any method id.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Proxy)obj;
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (DownmixToMonoSignalPathElement)obj;
		// The element has no serialized fields, so its whole encoding is the closing 0 tag.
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
		var ob = (DownmixToMonoSignalPathElement)obj;
		switch (methodid)
		{
		default:
			// There are no case labels, so every method id reaches this throw.
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
