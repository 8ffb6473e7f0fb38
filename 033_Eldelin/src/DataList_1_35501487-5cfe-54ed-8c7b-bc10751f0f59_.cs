/// <summary>
/// Adapter for lists of histogram items keyed by PerformerType. The layout is a count, then each
/// item written through the remoting context.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy(_cx, oid);
    }
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException if the object did not come from this adapter's
        // Create.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy)obj;
        // The proxy consumes its bytes from r and advances pos by the amount read.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.PerformerType>> h = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.PerformerType>>)obj;
        // The reader uses this count to know how many items follow. If it disagreed with the items
        // actually written, everything after them would be read out of step.
        Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.PerformerType> p in (System.Collections.Generic.IEnumerable<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.PerformerType>>)h)
        {
            // Items are written as objects, so their encoding is left to the context.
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
