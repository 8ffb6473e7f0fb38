/*
 * Converts a BumpMachine to and from the tagged remoting format. Serialize writes each non-null
 * string under its local id and ends with tag 0. Populate reads tag/value pairs until that 0,
 * mapping each wire id through props before switching. Call always answers NotSupported.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_BumpMachine_Adapter : ITypeAdapter {
	readonly IRemotingContext _cx;
	public Zalsabex_Broker_Api_BumpMachine_Adapter(IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new BumpMachine(); }

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var value = (BumpMachine)obj;
		int id;
		// A tag of 0 ends the object. For example, MachineName set and MachineId null is written
		// as tag 1, the string, then 0.
		while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var pm = props[id];
			switch (pm.LocalId) {
			case 1:
				value.MachineName = RemotingUtils.ReadString(r, ref pos);
				break;
			case 2:
				value.MachineId = RemotingUtils.ReadString(r, ref pos);
				break;
			default:
				pm.Skip(r, ref pos);
				break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream) {
		var value = (BumpMachine)obj;
		if (value.MachineName != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(value.MachineName, stream);
		}
		if (value.MachineId != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(value.MachineId, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported);
	}
}
