/// <summary>
/// Converts lists of HistogramItem&lt;MediaSource&gt; for the remoting layer. A proxy is built for
/// each object id and filled from incoming bytes. Serialize writes a local list as its count
/// followed by each item sent through the context. Call throws for any method id, and Bind and
/// Unbind do nothing.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Given to each proxy and used in Serialize to write the items.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy)obj;
        // The ref position lets several Populate calls read one after another from the same
        // buffer.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>)obj;
        // Writing the count first lets the reader size the list. An empty list writes only 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource> p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>)h)
        {
            // Elements are written one per iteration in the list's enumeration order. A two-item
            // list makes two PutObject calls after count 2.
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
        // Always throws, for example "unknown method id: 5" when methodid is 5.
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
