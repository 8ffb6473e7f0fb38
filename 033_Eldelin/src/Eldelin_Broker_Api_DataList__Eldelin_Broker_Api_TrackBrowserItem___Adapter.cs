/// <summary>
/// Adapter for lists of TrackBrowserItem entries, using the same count-then-objects layout as the
/// other browser item lists.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy(_cx, oid);
    }
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException if the object is not this adapter's proxy.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy)obj;
        // The proxy advances pos by the bytes it consumes.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TrackBrowserItem> h = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.TrackBrowserItem>)obj;
        // This count must match the number of items the loop writes, because the reader trusts it.
        Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Eldelin.Broker.Api.TrackBrowserItem p in (System.Collections.Generic.IEnumerable<Eldelin.Broker.Api.TrackBrowserItem>)h)
        {
            // Each track item is written through the context's object writer.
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
        throw new Eldelin.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
