/// <summary>
/// Links PEQ filters to the broker's remoting layer. Remote filters appear locally as proxies keyed
/// by object id and are refreshed from property bytes. Local filters are written out as a tag
/// stream, and the only remote method accepted toggles the enabled state. Apart from IsEnabled,
/// every serialized field is an object handed to the shared remoting context.
/// </summary>
public class Eldelin_Broker_Api_PEQFilter_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQFilter_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
        _cx = cx;
    }

    public object Create(long oid)
	{
        return new Eldelin_Broker_Api_PEQFilter_Proxy(_cx, oid);
    }

    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj,
        bool initial,
        byte[] r,
        ref int pos)
	{
        Eldelin_Broker_Api_PEQFilter_Proxy o = (Eldelin_Broker_Api_PEQFilter_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(
        object obj,
        System.IO.Stream stream)
	{
        Zalsabex.Broker.Api.PEQFilter o = (Zalsabex.Broker.Api.PEQFilter)obj;

        // IsEnabled is written only when true, as tag 1 plus a boolean, so a disabled filter
        // contributes no bytes for it.
        if (o.IsEnabled)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.IsEnabled, stream);
        }

        // Tags 2 to 8 each carry a nested object written by the context, and a null one is
        // omitted. A filter with IsEnabled false and only Gain set writes tag 6, then the Gain
        // object, then tag 0.
        if (o.ParametricEqualizer != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.ParametricEqualizer, stream);
        }

        if (o.Delay != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.Delay, stream);
        }

        if (o.SOS != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(o.SOS, stream);
        }

        if (o.Remix != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(o.Remix, stream);
        }

        if (o.Gain != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(o.Gain, stream);
        }

        if (o.InvertPhase != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(o.InvertPhase, stream);
        }

        if (o.Mute != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(o.Mute, stream);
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
        Zalsabex.Broker.Api.PEQFilter o = (Zalsabex.Broker.Api.PEQFilter)obj;
        switch (methodid)
		{
        case 393: // SetEnabled
            var isEnabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            // SetEnabled reports through its callback. Success becomes the shared empty byte
            // array, and a failure is wrapped and passed on.
            o.SetEnabled(isEnabled, (Base.Result result) => {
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
            // Any id other than 393 throws MissingMethodException before a reply is produced.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
