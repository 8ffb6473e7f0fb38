/*
 * Remoting adapter for ImageShareParameters, which carries no fields: Populate skips every tagged
 * entry through its PropertyMapping until the zero terminator, and Serialize writes only that
 * terminator.
 */
using Base;
using Messaging;
using Zalsabex;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker.Api;
public class Eldelin_Broker_Api_ImageShareParameters_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_ImageShareParameters_Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Zalsabex.Broker.Api.ImageShareParameters(); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.ImageShareParameters h = (Zalsabex.Broker.Api.ImageShareParameters)obj;
		int idx;
		while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			PropertyMapping p = props[idx];
			switch (p.LocalId)
			{
				default:
				{
					// With no cases, each entry is skipped through its mapping, so pos still ends
					// after the zero tag.
					p.Skip(r, ref pos);
					break;
				}
			}
		}
	}
	public void Serialize(object obj, Stream stream)
	{
		Zalsabex.Broker.Api.ImageShareParameters h = (Zalsabex.Broker.Api.ImageShareParameters)obj;
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		// No remote methods, so every call reports Status.NotSupported.
		cb_result(Status.NotSupported);
	}
}
