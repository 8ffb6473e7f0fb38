/*
 * Reads and writes ITunesStorageConfig's single Path field in the tagged remoting format, with a 0
 * tag closing the object in both directions.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_ITunesStorageConfig_Adapter : ITypeAdapter {
	readonly IRemotingContext _cx;
	public Zalsabex_Broker_Api_ITunesStorageConfig_Adapter(IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new ITunesStorageConfig(); }

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var value = (ITunesStorageConfig)obj;
		int id;
		while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			// The wire id indexes props, and the mapping's LocalId picks the field, so an id that
			// no case here handles falls to Skip, which advances pos past its value.
			var pm = props[id];
			switch (pm.LocalId) {
			case 1:
				value.Path = RemotingUtils.ReadString(r, ref pos);
				break;
			default:
				pm.Skip(r, ref pos);
				break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream) {
		var value = (ITunesStorageConfig)obj;
		// A null Path is left out; Populate then never sets Path, so it keeps whatever the object
		// already holds.
		if (value.Path != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(value.Path, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported);
	}
}
