/*
 * Connects a speaker placement element type to broker remoting. Create and Populate build and fill
 * proxies through the shared context. Serialize writes the optional Mode string and a closing tag.
 * Bind and Unbind are no-ops, and Call rejects every method id.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Proxy)obj;
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (SpeakerPlacementSignalPathElement)obj;

		if (ob.Mode != null)
		{
			// Tag 1 carries Mode. When Mode is null, neither the tag nor the string is written.
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(ob.Mode, stream);
		}

		// The closing 0 tag is always written, so an element without a Mode serializes to this tag
		// alone.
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
		var ob = (SpeakerPlacementSignalPathElement)obj;
		switch (methodid)
		{
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
