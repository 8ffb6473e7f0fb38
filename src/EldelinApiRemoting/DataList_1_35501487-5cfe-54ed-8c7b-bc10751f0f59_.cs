/// <summary>
/// Converts lists of HistogramItem&lt;PerformerType&gt; for the remoting layer. Create turns an
/// object id into a proxy, Populate lets that proxy consume incoming bytes, and Serialize writes a
/// local list as a count followed by its items. Because Call throws for any id, this type has no
/// remote methods.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// The same context is given to each proxy and used to write every element in Serialize.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // If obj is not this proxy type, the cast throws InvalidCastException before anything is
        // read.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>)obj;
        // A null obj survives the cast but fails here with NullReferenceException, before any
        // bytes are written.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Count, stream);
        foreach(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType> p in (System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>)h)
        {
            // Items go through the context one at a time, in the order the list enumerates them. A
            // list of 3 writes count 3 and then makes three PutObject calls.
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
        throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid.ToString ());
    }
}
