/*
 * Remotes the messaging object. Serialize sends its Messages through the remoting context. Call
 * decodes the arguments for two method ids, invokes the matching asynchronous method and reports
 * completion through cb_result, passing a failed result on unchanged.
 */
using Zalsabex.Broker.Remoting;
public class Eldelin_Broker_Api_Messaging_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_Messaging_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new Eldelin_Broker_Api_Messaging_Proxy(_cx, oid);
		
	}
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var hobj = (Eldelin_Broker_Api_Messaging_Proxy)obj;
		hobj.Populate(props, initial, r, ref pos);
		
	}
	public void Serialize(object obj, System.IO.Stream stream) {
		var hobj = (Zalsabex.Broker.Api.Messaging)obj;
		// Messages is a nested object, so the context writes it rather than a primitive writer,
		// and it is omitted entirely when null.
		if (hobj.Messages != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(hobj.Messages, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
		
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var hobj = (Zalsabex.Broker.Api.Messaging)obj;
		switch (methodid) {
			case 37:
				{
					// The seven strings are read back to back from r, each read advancing pos.
					// They are passed to RegisterDevice in that same order, so a caller must send
					// them in this order.
					var ix = RemotingUtils.ReadString(r, ref pos);
					var ix1 = RemotingUtils.ReadString(r, ref pos);
					var ix2 = RemotingUtils.ReadString(r, ref pos);
					var ix3 = RemotingUtils.ReadString(r, ref pos);
					var ix4 = RemotingUtils.ReadString(r, ref pos);
					var ix5 = RemotingUtils.ReadString(r, ref pos);
					var ix6 = RemotingUtils.ReadString(r, ref pos);
					hobj.RegisterDevice(ix, ix1, ix2, ix3, ix4, ix5, ix6, result => {
		if (result.IsSuccess) {
			cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
			}
		else {
			cb_result(new Base.Result<byte[]>(result));
			}
		});
		}
		
		break;
		case 38:
		{
			// Only success or failure reaches the caller: the success reply is the empty byte
			// array, not a serialized value.
			hobj.GetMessages(result => {
	if (result.IsSuccess) {
			cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
			}
		else {
			cb_result(new Base.Result<byte[]>(result));
			}
		});
		}
		
		break;
		default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}}
}
