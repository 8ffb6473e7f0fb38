/// <summary>
/// Converts lists of HistogramItem&lt;FileFormat&gt; for the remoting layer. Create wraps an object
/// id in a proxy, Populate passes incoming bytes to that proxy, and Serialize writes a local list
/// as its count followed by each item. Call rejects every method id, so no remote methods are
/// dispatched for this type.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Stored once and shared by every proxy that Create builds, and by Serialize when it writes
    /// each list item.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy)obj;
        // pos is passed by ref, so whatever the proxy reads moves the caller's position in r
        // forward.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>)obj;
        // The count comes before the items so the reader knows how many follow. An empty list
        // writes only 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat> p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>)h)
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
        // Always throws. For example, methodid 4 gives the message "unknown method id: 4".
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
