/*
 * Reads and writes a SharingCredit, one performer reference plus a role string, in the tagged
 * remoting format that the image parameter adapters use for the entries of their credit lists.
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
public class Eldelin_Broker_Api_SharingCredit_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_SharingCredit_Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Zalsabex.Broker.Api.SharingCredit(); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.SharingCredit h = (Zalsabex.Broker.Api.SharingCredit)obj;
		int idx;
		while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			PropertyMapping p = props[idx];
			switch (p.LocalId)
			{
				case 1:
				{
					// The performer is decoded by the shared context's GetObject and cast to
					// PerformerBase.
					h.Performer = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
					break;
				}
				case 2:
				{
					h.Role = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				default:
				{
					p.Skip(r, ref pos);
					break;
				}
			}
		}
	}
	public void Serialize(object obj, Stream stream)
	{
		Zalsabex.Broker.Api.SharingCredit h = (Zalsabex.Broker.Api.SharingCredit)obj;
		// Tag 1 carries the performer and tag 2 the role. Each is omitted when null, so a credit
		// with neither is written as the zero tag alone.
		if (h.Performer != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(h.Performer, stream, false);
		}
		if (h.Role != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(h.Role, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		// Always answers Status.NotSupported.
		cb_result(Status.NotSupported);
	}
}
