/*
 * Connects an EQ element type to broker remoting. Create and Populate work through the proxy and
 * the shared context. Serialize writes the optional Subtype and GainDb fields as tag-and-value
 * pairs and closes with tag 0. Bind and Unbind are empty, and Call throws for every id.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_EQSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_EQSignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_EQSignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_EQSignalPathElement_Proxy)obj;
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (EQSignalPathElement)obj;

		if (ob.Subtype != null)
		{
			// Tag 1 carries the Subtype string and is skipped when Subtype is null.
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(ob.Subtype, stream);
		}

		if (ob.GainDb != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			// The nullable GainDb goes under tag 2 through the optional-double writer. When it is
			// null, the tag is not written.
			RemotingUtils.WriteOptionalDouble(ob.GainDb, stream);
		}

		// The closing tag follows whichever fields were written, from none to both.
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
		var ob = (EQSignalPathElement)obj;
		switch (methodid)
		{
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
