/// <summary>
/// Creates, fills and serializes proxies for the RemoteState type over one remoting context. Create
/// pairs that context with an object id in a new proxy, and Populate passes incoming bytes to that
/// proxy. Serialize writes only a zero, the same value that ends the proxy's property read loop, so
/// no property data is written.
/// </summary>
public class Eldelin_Broker_Api_RemoteState_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_RemoteState_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    public object Create(long oid) {
        return new Eldelin_Broker_Api_RemoteState_Proxy(_cx, oid);
    }
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_RemoteState_Proxy h = (Eldelin_Broker_Api_RemoteState_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream) {
        Eldelin.Broker.Api.RemoteState h = (Eldelin.Broker.Api.RemoteState)obj;
        Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        Eldelin.Broker.Api.RemoteState h = (Eldelin.Broker.Api.RemoteState)obj;
        // No method id is handled, so every call ends in this exception.
        throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
