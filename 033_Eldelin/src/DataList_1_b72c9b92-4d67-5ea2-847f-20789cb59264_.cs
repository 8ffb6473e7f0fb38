/// <summary>
/// Adapter for lists of histogram items keyed by MediaSource. The layout is a count, then each item
/// written through the context.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy(_cx, oid);
    }
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException if the object is not this adapter's proxy.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy)obj;
        // The proxy consumes its bytes and advances pos, so the caller's offset stays correct.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.MediaSource>> h = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.MediaSource>>)obj;
        // The reader relies on this count to know how many items to read. A mismatch with the
        // items written would leave it reading out of step.
        Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.MediaSource> p in (System.Collections.Generic.IEnumerable<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.MediaSource>>)h)
        {
            // Each histogram item is written as an object, so the context handles its nested key.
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
