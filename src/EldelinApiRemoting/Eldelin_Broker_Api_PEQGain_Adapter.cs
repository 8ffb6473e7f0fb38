/// <summary>
/// Lets PEQGain cross the remoting boundary. Serialize writes GainDb and the nested Channels object
/// as tagged fields ended by 0. Create and Populate build and fill a proxy from an id and incoming
/// bytes. Call exposes the one remote setter, SetGainDb, whose outcome is returned through
/// cb_result.
/// </summary>
public class Eldelin_Broker_Api_PEQGain_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQGain_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQGain_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_PEQGain_Proxy proxy = (Eldelin_Broker_Api_PEQGain_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.PEQGain o = (Zalsabex.Broker.Api.PEQGain)obj;

        // A gain of exactly 0 is omitted, so a PEQGain with GainDb 0 and no Channels encodes as
        // the single 0 tag, while GainDb 3.5 adds tag 1 and the double before that 0.
        if (o.GainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.GainDb, stream);
        }
        if (null != o.Channels)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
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
        Zalsabex.Broker.Api.PEQGain o = (Zalsabex.Broker.Api.PEQGain)obj;

        switch (methodid)
        {
            case 410: /* Void Zalsabex.Broker.Api.PEQGain.SetGainDb(Double) */
                // The gain is read at pos and forwarded unchanged; success comes back as
                // EmptyBytes, and a failed result is wrapped for the caller.
                double _gainDb = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                o.SetGainDb(_gainDb,
                    (Base.Result result) =>
                    {
                        if (result.IsSuccess)
                        {
                            cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                        }
                        else
                        {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                break;
            default:
                // Any other id throws instead of calling cb_result.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
