/*
 * Remoting adapter for the service library sync status. Create and Populate work through its
 * proxy, Serialize writes the last sync time and two flags as tagged fields closed by tag 0, and
 * Call has no methods.
 */
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_ServiceLibrarySyncStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_ServiceLibrarySyncStatus_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new Eldelin_Broker_Api_ServiceLibrarySyncStatus_Proxy(_cx, oid);
		
	}
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var hobj = (Eldelin_Broker_Api_ServiceLibrarySyncStatus_Proxy)obj;
		hobj.Populate(props, initial, r, ref pos);
		
	}
	public void Serialize(object obj, System.IO.Stream stream) {
		var hobj = (Zalsabex.Broker.Api.ServiceLibrarySyncStatus)obj;
		// LastSyncTime is optional: when it is null the tag is skipped, otherwise tag 1 is
		// followed by WriteOptionalDateTime's encoding of the value.
		if (hobj.LastSyncTime != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteOptionalDateTime(hobj.LastSyncTime, stream);
		}
		
		// Tags 2 and 3 follow, each written only when its flag is true.
		if (hobj.IsInitializing) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(hobj.IsInitializing, stream);
		}
		
		if (hobj.IsWorking) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(hobj.IsWorking, stream);
		}
		
		RemotingUtils.WriteFlexInt(0, stream);
		
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var hobj = (Zalsabex.Broker.Api.ServiceLibrarySyncStatus)obj;
		switch (methodid) {
			default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}}
}
