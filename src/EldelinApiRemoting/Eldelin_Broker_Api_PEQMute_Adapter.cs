/// <summary>
/// Gives PEQMute the same remoting treatment as the other adapters, using the
/// Eldelin.Broker.Remoting types. Channels is written as tag 1 only when it is not null, then 0.
/// Proxies are created from an id and filled by Populate, and Call rejects every method id.
/// </summary>
public class Eldelin_Broker_Api_PEQMute_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQMute_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQMute_Proxy(_cx, oid);
    }

    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_PEQMute_Proxy proxy = (Eldelin_Broker_Api_PEQMute_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Eldelin.Broker.Api.PEQMute o = (Eldelin.Broker.Api.PEQMute)obj;

        // With Channels null, the record is just the 0 tag, which a reader must take as Channels
        // being absent.
        if (null != o.Channels)
        {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Channels, stream, false);
        }
        Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Eldelin.Broker.Api.PEQMute o = (Eldelin.Broker.Api.PEQMute)obj;

        switch (methodid)
        {
            default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
