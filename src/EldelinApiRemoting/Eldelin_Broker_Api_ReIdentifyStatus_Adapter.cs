/*
 * Pairs the re-identify status with its proxy. Create makes the proxy from the remoting context
 * and an object id, Populate lets that proxy read its properties from r at pos, and Serialize
 * writes counts and flags as tagged fields ended by tag 0.
 */
using Zalsabex.Broker.Remoting;
public class Eldelin_Broker_Api_ReIdentifyStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_ReIdentifyStatus_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new Eldelin_Broker_Api_ReIdentifyStatus_Proxy(_cx, oid);
		
	}
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var hobj = (Eldelin_Broker_Api_ReIdentifyStatus_Proxy)obj;
		hobj.Populate(props, initial, r, ref pos);
		
	}
	public void Serialize(object obj, System.IO.Stream stream) {
		var hobj = (Zalsabex.Broker.Api.ReIdentifyStatus)obj;
		if (hobj.TotalItems != 0) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteInteger(hobj.TotalItems, stream);
		}
		
		if (hobj.CompletedItems != 0) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteInteger(hobj.CompletedItems, stream);
		}
		
		// Booleans are written only when true, so a false flag and an absent one look the same in
		// the output.
		if (hobj.IsInitializing) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(hobj.IsInitializing, stream);
		}
		
		if (hobj.IsWorking) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(hobj.IsWorking, stream);
		}
		
		RemotingUtils.WriteFlexInt(0, stream);
		
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// No method ids are defined for this type: every call lands in the default case and throws
	/// MissingMethodException naming the id.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var hobj = (Zalsabex.Broker.Api.ReIdentifyStatus)obj;
		switch (methodid) {
			default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}}
}
