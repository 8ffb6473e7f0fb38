/*
 * Adapts one status type for remoting: Create makes a proxy from the shared context and an object
 * id, Populate passes incoming property bytes to that proxy, and Serialize writes a live object as
 * tagged fields ended by tag 0. The type exposes no remote methods, so Call rejects every id.
 */
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_AdditionalImageRetrievalStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_AdditionalImageRetrievalStatus_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new Eldelin_Broker_Api_AdditionalImageRetrievalStatus_Proxy(_cx, oid);
		
	}
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var hobj = (Eldelin_Broker_Api_AdditionalImageRetrievalStatus_Proxy)obj;
		hobj.Populate(props, initial, r, ref pos);
		
	}
	public void Serialize(object obj, System.IO.Stream stream) {
		var hobj = (Zalsabex.Broker.Api.AdditionalImageRetrievalStatus)obj;
		// Each field goes out as a FlexInt tag followed by its value, and only when the value
		// differs from its default. For example, with only TotalItems = 10 set, the output is tag
		// 2, the integer 10, then tag 0.
		if (hobj.IsStalledOnNetwork) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(hobj.IsStalledOnNetwork, stream);
		}
		
		if (hobj.TotalItems != 0) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteInteger(hobj.TotalItems, stream);
		}
		
		if (hobj.CompletedItems != 0) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteInteger(hobj.CompletedItems, stream);
		}
		
		if (hobj.IsInitializing) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(hobj.IsInitializing, stream);
		}
		
		if (hobj.IsWorking) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean(hobj.IsWorking, stream);
		}
		
		RemotingUtils.WriteFlexInt(0, stream);
		
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var hobj = (Zalsabex.Broker.Api.AdditionalImageRetrievalStatus)obj;
		switch (methodid) {
			default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}}
}
