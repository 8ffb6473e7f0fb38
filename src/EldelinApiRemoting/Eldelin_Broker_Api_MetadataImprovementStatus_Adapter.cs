/*
 * Remoting adapter for the metadata improvement status, following the same shape as the other
 * status adapters. Proxy creation and population go through its proxy class, Serialize writes six
 * optional fields as numbered tags terminated by tag 0, and Call accepts no method ids.
 */
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_MetadataImprovementStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_MetadataImprovementStatus_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new Eldelin_Broker_Api_MetadataImprovementStatus_Proxy(_cx, oid);
		
	}
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var hobj = (Eldelin_Broker_Api_MetadataImprovementStatus_Proxy)obj;
		hobj.Populate(props, initial, r, ref pos);
		
	}
	public void Serialize(object obj, System.IO.Stream stream) {
		var hobj = (Zalsabex.Broker.Api.MetadataImprovementStatus)obj;
		// State is an enum compared against its zero value and sent as its int value under tag 1.
		// A zero State never appears in the output.
		if (hobj.State != 0) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteInteger((int)hobj.State, stream);
		}
		
		if (hobj.IsStalledOnNetwork) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(hobj.IsStalledOnNetwork, stream);
		}
		
		if (hobj.TotalItems != 0) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteInteger(hobj.TotalItems, stream);
		}
		
		if (hobj.CompletedItems != 0) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteInteger(hobj.CompletedItems, stream);
		}
		
		if (hobj.IsInitializing) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean(hobj.IsInitializing, stream);
		}
		
		if (hobj.IsWorking) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteBoolean(hobj.IsWorking, stream);
		}
		
		// Tag 0 is what ends the field list, so no field may use 0 as its own tag.
		RemotingUtils.WriteFlexInt(0, stream);
		
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var hobj = (Zalsabex.Broker.Api.MetadataImprovementStatus)obj;
		switch (methodid) {
			default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}}
}
