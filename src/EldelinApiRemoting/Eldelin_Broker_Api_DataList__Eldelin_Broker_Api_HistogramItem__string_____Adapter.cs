/// <summary>
/// Converts lists of HistogramItem&lt;string&gt; for the remoting layer. Create turns object ids
/// into proxies that Populate fills from bytes, and Serialize writes a count followed by each item
/// through the context. Call rejects every method id.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy)obj;
        // The ref position lets the caller keep reading the same buffer after the proxy is done.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.HistogramItem<string> p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<string>>)h)
        {
            // One PutObject call per item, in enumeration order, after the count.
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
        // Every methodid reaches this throw, for example "unknown method id: 1".
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
