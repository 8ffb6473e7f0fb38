/// <summary>
/// Adapts PEQInvertPhase for remoting. Serialize writes only its Channels object, as tag 1 when it
/// is not null, followed by the 0 terminator. Create and Populate manage the proxy for a remote
/// instance. The switch in Call has no cases and rejects every id with MissingMethodException.
/// </summary>
public class Eldelin_Broker_Api_PEQInvertPhase_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQInvertPhase_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQInvertPhase_Proxy(_cx, oid);
    }

    /// <summary>
    /// pos is shared by ref, so the proxy's reads advance the caller's position in r.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_PEQInvertPhase_Proxy proxy = (Eldelin_Broker_Api_PEQInvertPhase_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.PEQInvertPhase o = (Zalsabex.Broker.Api.PEQInvertPhase)obj;

        if (null != o.Channels)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Channels, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // The cast still runs before the empty switch, so a wrong object type throws
        // InvalidCastException first.
        Zalsabex.Broker.Api.PEQInvertPhase o = (Zalsabex.Broker.Api.PEQInvertPhase)obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
