/// <summary>
/// Converts lists of CIFSServer for the remoting layer. Create gives each object id a proxy,
/// Populate fills that proxy from bytes, and Serialize writes the count followed by each server
/// through the context. Call rejects every method id.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy)obj;
        // The proxy advances pos by the number of bytes it reads, and the caller sees the new
        // position.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSServer> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSServer>)obj;
        // The count is written before any server. A list with no servers writes only 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.CIFSServer p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.CIFSServer>)h)
        {
            _cx.PutObject((object)p, stream, false);
        }
    }

    public void Bind(object obj)
    {

    }
    public void Unbind(object obj)
    {

    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // There is no method table, so every id throws here.
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
