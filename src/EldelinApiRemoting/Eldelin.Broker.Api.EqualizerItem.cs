/// <summary>
/// Moves equalizer items between local objects and the broker's remoting stream. A proxy stands in
/// for a remote item by object id and is filled from property bytes. A local item is written as
/// tagged fields and receives decoded method calls. Its Bands field is a nested object, so it is
/// handed to the shared remoting context instead of being written inline.
/// </summary>
public class Eldelin_Broker_Api_EqualizerItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_EqualizerItem_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
        _cx = cx;
    }

    public object Create(long oid)
	{
        return new Eldelin_Broker_Api_EqualizerItem_Proxy(_cx, oid);
    }

    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj,
        bool initial,
        byte[] r,
        ref int pos)
	{
        Eldelin_Broker_Api_EqualizerItem_Proxy o = (Eldelin_Broker_Api_EqualizerItem_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(
        object obj,
        System.IO.Stream stream)
	{
        Zalsabex.Broker.Api.EqualizerItem o = (Zalsabex.Broker.Api.EqualizerItem)obj;

        // A non-null Bands is written under tag 1 through the context, which serializes the nested
        // object. A null Bands is left out altogether.
        if (o.Bands != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Bands, stream);
        }

        // The preamp gain fields use tags 2 to 4 and are skipped when zero. An item with null
        // Bands and only PreampGainDb set to -3 writes tag 4, then -3.0, then the closing tag 0.
        if (o.MinPreampGainDb != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MinPreampGainDb, stream);
        }

        if (o.MaxPreampGainDb != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MaxPreampGainDb, stream);
        }

        if (o.PreampGainDb != 0)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.PreampGainDb, stream);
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
        Zalsabex.Broker.Api.EqualizerItem o = (Zalsabex.Broker.Api.EqualizerItem)obj;
        switch (methodid)
		{
        case 383: // SetPreampGainDb
			var db = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
            o.SetPreampGainDb(db, (Base.Result result) => {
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
        // ResetAll takes no arguments, so nothing is read from r and pos is left unchanged.
        case 384: // ResetAll
            o.ResetAll((Base.Result result) => {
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
        // An id other than 383 or 384 throws MissingMethodException, and no reply is sent through
        // cb_result.
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
