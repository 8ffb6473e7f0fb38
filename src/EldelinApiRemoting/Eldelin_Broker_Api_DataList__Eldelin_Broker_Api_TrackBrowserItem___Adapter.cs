/// <summary>
/// Converts lists of TrackBrowserItem for the remoting layer. Create builds proxies from object
/// ids, Populate fills them from bytes, and Serialize writes a count followed by each item through
/// the context. Call throws for any id.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // A separate proxy is returned each time, even when the same oid is passed again.
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackBrowserItem> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackBrowserItem>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.TrackBrowserItem p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBrowserItem>)h)
        {
            // Items are written in enumeration order after the count. An empty list writes only 0.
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
        // For example, methodid 3 gives "unknown method id: 3".
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
