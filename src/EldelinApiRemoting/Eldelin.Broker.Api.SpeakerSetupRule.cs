/// <summary>
/// Bridges speaker setup rules to the broker's remoting layer. A remote rule is tracked through a
/// proxy keyed by object id that decodes its own property bytes. A local rule is written as tagged
/// fields and receives decoded calls that change gain, distance or phase inversion. Channel is the
/// only nested object and goes through the shared remoting context; the rest are doubles or a
/// boolean written directly.
/// </summary>
public class Eldelin_Broker_Api_SpeakerSetupRule_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_SpeakerSetupRule_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
        _cx = cx;
    }

    public object Create(long oid)
	{
        return new Eldelin_Broker_Api_SpeakerSetupRule_Proxy(_cx, oid);
    }

    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj,
        bool initial,
        byte[] r,
        ref int pos)
	{
        Eldelin_Broker_Api_SpeakerSetupRule_Proxy o = (Eldelin_Broker_Api_SpeakerSetupRule_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(
        object obj,
        System.IO.Stream stream)
	{
        Zalsabex.Broker.Api.SpeakerSetupRule o = (Zalsabex.Broker.Api.SpeakerSetupRule)obj;

        // A null Channel is omitted; otherwise tag 1 precedes the object written by the context.
        if (o.Channel != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Channel, stream);
        }

        // The doubles under tags 2 to 4 are skipped when zero. A rule with GainDb -2, DistanceCm
        // 150 and zero ComputedDelayMs writes tags 2 and 3 only, followed by tag 5 if InvertPhase
        // is true and then the closing 0.
        if (o.GainDb != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.GainDb, stream);
        }

        if (o.DistanceCm != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.DistanceCm, stream);
        }

        if (o.ComputedDelayMs != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.ComputedDelayMs, stream);
        }

        if (o.InvertPhase)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.InvertPhase, stream);
        }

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
        Zalsabex.Broker.Api.SpeakerSetupRule o = (Zalsabex.Broker.Api.SpeakerSetupRule)obj;
        switch (methodid)
		{
        case 386: // SetGainDb
			var db = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
            o.SetGainDb(db, (Base.Result result) => {
                // Each setter replies with the empty byte array on success and passes a failed
                // result on wrapped as byte[].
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
        case 387: // SetDistanceCm
			// Distance arrives as a double read from r, the same encoding used for gain.
			var cm = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
            o.SetDistanceCm(cm, (Base.Result result) => {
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
        case 388: // SetInvertPhase
            var invert = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            o.SetInvertPhase(invert, (Base.Result result) => {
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
            // Ids other than 386 to 388 throw before any callback runs, so the exception
            // propagates out of Call rather than arriving as a reply.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
