/*
 * Adapts one remoting type by creating proxies bound to the shared context for an object id, and
 * handing property decoding to that proxy.
 */
using System;
using Zalsabex.Broker.Remoting;


public partial class Eldelin_Broker_Api_Library_Adapter : ITypeAdapter {
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_Library_Adapter(IRemotingContext cx) {
		_cx = cx;
	}

	public object Create(long oid) {
		return new Eldelin_Broker_Api_Library_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos) {
		// The cast throws if obj is not this adapter's proxy type.
		var x = (Eldelin_Broker_Api_Library_Proxy) obj;
		x.Populate(props, initial, r, ref pos);
	}
}
