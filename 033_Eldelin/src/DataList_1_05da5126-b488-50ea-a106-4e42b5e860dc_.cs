/// <summary>
/// Adapter for lists of histogram items keyed by FileFormat. The wire layout is the same as the
/// other histogram lists: a count, then each item written through the context.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy(_cx, oid);
    }
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException if the object is not this adapter's proxy type.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy)obj;
        // The proxy moves pos forward past what it reads, so the caller's offset stays in step
        // with the buffer.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.FileFormat>> h = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.FileFormat>>)obj;
        // The count written here must match the number of items the loop then writes, because the
        // reader trusts it to know how many to expect.
        Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.FileFormat> p in (System.Collections.Generic.IEnumerable<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.FileFormat>>)h)
        {
            // Items are passed as objects, so the context decides how each HistogramItem is
            // encoded.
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
