/*
 * Bridges the re-tag extract status into the remoting layer. Create builds the proxy side and
 * Populate fills it, Serialize writes the live side as up to four tagged fields plus a terminating
 * tag 0, and Call dispatches nothing.
 */
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_ReTagExtractStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_ReTagExtractStatus_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new Eldelin_Broker_Api_ReTagExtractStatus_Proxy(_cx, oid);
		
	}
	/// <summary>
	/// obj must be this type's proxy, as returned by Create; the cast fails for anything else.
	/// </summary>
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var hobj = (Eldelin_Broker_Api_ReTagExtractStatus_Proxy)obj;
		hobj.Populate(props, initial, r, ref pos);
		
	}
	public void Serialize(object obj, System.IO.Stream stream) {
		var hobj = (Zalsabex.Broker.Api.ReTagExtractStatus)obj;
		// A zero count is skipped. A status with both counts zero and both flags false writes only
		// tag 0.
		if (hobj.TotalItems != 0) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteInteger(hobj.TotalItems, stream);
		}
		
		if (hobj.CompletedItems != 0) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteInteger(hobj.CompletedItems, stream);
		}
		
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
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var hobj = (Zalsabex.Broker.Api.ReTagExtractStatus)obj;
		switch (methodid) {
			default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}}
}
