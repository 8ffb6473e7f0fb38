/// <summary>
/// Converts lists of Drive for the remoting layer. Create wraps an object id in a proxy, Populate
/// passes bytes to it, and Serialize writes a count followed by each drive through the context.
/// Call throws for any id.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Proxy)obj;
        // pos is passed by ref, so the caller continues reading r after the proxy's bytes.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        // A null obj casts without error but throws NullReferenceException when Count is read,
        // before any bytes are written.
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Drive> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Drive>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.Drive p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.Drive>)h)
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
        // No method ids are handled here, so every call throws.
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
