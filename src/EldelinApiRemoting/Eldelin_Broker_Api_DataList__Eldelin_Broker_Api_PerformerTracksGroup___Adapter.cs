/// <summary>
/// Converts lists of PerformerTracksGroup for the remoting layer. Object ids become proxies filled
/// by Populate, and Serialize writes the count followed by each group through the context. Every
/// Call throws.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerTracksGroup___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerTracksGroup___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // Each call returns a new proxy holding this adapter's context and the given oid.
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerTracksGroup___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerTracksGroup___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerTracksGroup___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerTracksGroup> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerTracksGroup>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.PerformerTracksGroup p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerTracksGroup>)h)
        {
            // With two groups, count 2 is written first, followed by two PutObject calls in
            // enumeration order.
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
        // This type has no remote methods, so every id ends here.
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
