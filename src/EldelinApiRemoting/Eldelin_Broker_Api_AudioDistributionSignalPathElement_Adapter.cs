/*
 * Connects one signal-path element type to the broker's remoting layer. Create builds a proxy for
 * an object id using the shared remoting context, and Populate passes incoming property bytes to
 * that proxy. Serialize writes a local element as tagged fields followed by a closing tag. Bind
 * and Unbind do nothing, and Call has no method ids, so every remote call is rejected.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_AudioDistributionSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_AudioDistributionSignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_AudioDistributionSignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_AudioDistributionSignalPathElement_Proxy)obj;
		// pos is passed by ref, so the caller sees however far the proxy moves it through r.
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (AudioDistributionSignalPathElement)obj;

		if (ob.Method != null)
		{
			// Tag 1 marks the Method string. When Method is null, neither the tag nor a value is
			// written.
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(ob.Method, stream);
		}

		// Tag 0 ends the field list. It is written even when no field was, so the shortest output
		// is this single tag.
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
		var ob = (AudioDistributionSignalPathElement)obj;
		switch (methodid)
		{
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
