/*
 * Remoting adapter for the audio analysis status. Create and Populate go through the matching
 * proxy, Serialize emits non-default fields as numbered tags closed by tag 0, and Call has no
 * methods to dispatch.
 */
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_AudioAnalysisStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_AudioAnalysisStatus_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new Eldelin_Broker_Api_AudioAnalysisStatus_Proxy(_cx, oid);
		
	}
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var hobj = (Eldelin_Broker_Api_AudioAnalysisStatus_Proxy)obj;
		hobj.Populate(props, initial, r, ref pos);
		
	}
	public void Serialize(object obj, System.IO.Stream stream) {
		var hobj = (Zalsabex.Broker.Api.AudioAnalysisStatus)obj;
		// Tags here run from 1 to 4 and start with TotalItems, so this numbering differs from
		// status adapters that carry extra leading fields.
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
		
		// Tag 0 marks the end of the field list. It is written even when every field was skipped,
		// so an all-default status serializes as that single terminator.
		RemotingUtils.WriteFlexInt(0, stream);
		
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var hobj = (Zalsabex.Broker.Api.AudioAnalysisStatus)obj;
		switch (methodid) {
			default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}}
}
