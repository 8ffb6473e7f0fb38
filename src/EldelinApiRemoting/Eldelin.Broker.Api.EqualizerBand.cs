/// <summary>
/// Translates equalizer bands to and from the broker's wire format. Incoming property updates go
/// through a proxy identified by an object id. Outgoing band values are written as a tag-value
/// stream. Incoming method calls are decoded from a byte buffer and routed to a local band. Every
/// proxy this adapter creates shares the remoting context passed in at construction.
/// </summary>
public class Eldelin_Broker_Api_EqualizerBand_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_EqualizerBand_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
        _cx = cx;
    }

    public object Create(long oid)
	{
        return new Eldelin_Broker_Api_EqualizerBand_Proxy(_cx, oid);
    }

    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj,
        bool initial,
        byte[] r,
        ref int pos)
	{
        Eldelin_Broker_Api_EqualizerBand_Proxy o = (Eldelin_Broker_Api_EqualizerBand_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(
        object obj,
        System.IO.Stream stream)
	{
        Zalsabex.Broker.Api.EqualizerBand o = (Zalsabex.Broker.Api.EqualizerBand)obj;

        // Each field is written as its tag followed by a double, and a value equal to zero
        // (including -0.0) is skipped. For Frequency 1000 with all other fields zero, the output
        // is tag 1, then 1000.0, then tag 0.
        if (o.Frequency != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.Frequency, stream);
        }

        if (o.MinGainDb != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MinGainDb, stream);
        }

        if (o.MaxGainDb != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MaxGainDb, stream);
        }

        if (o.GainDb != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.GainDb, stream);
        }

        // Tag 0 closes the field list and is written even when every field was skipped.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
	{
    }

    public void Unbind(object obj)
	{
    }

    public void Call(
        object obj,
        int methodid,
        byte[] r,
        ref int pos,
        Base.ResultCallback<byte[]> cb_result)
	{
        Zalsabex.Broker.Api.EqualizerBand o = (Zalsabex.Broker.Api.EqualizerBand)obj;
        switch (methodid)
		{
        case 385: // SetGainDb
			var db = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
            // SetGainDb returns no value, so success replies with the shared empty byte array, and
            // a failure is passed on wrapped as a byte[] result.
            o.SetGainDb(db, (Base.Result result) => {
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
        // Any other id throws MissingMethodException, and cb_result is never called for it.
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
