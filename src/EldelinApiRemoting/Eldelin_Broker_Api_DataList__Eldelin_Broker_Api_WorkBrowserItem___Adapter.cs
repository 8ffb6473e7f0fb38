/// <summary>
/// Converts lists of WorkBrowserItem for the remoting layer. Create builds proxies from object ids,
/// Populate fills them from bytes, and Serialize writes a count followed by each item through the
/// context. Every Call throws.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        // Kept so that Create can give new proxies this context and Serialize can write items
        // through it.
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkBrowserItem> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkBrowserItem>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.WorkBrowserItem p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.WorkBrowserItem>)h)
        {
            // One PutObject call per item follows the count. Five items mean five calls.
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
        // No method id is accepted, so every call throws.
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
