/// <summary>
/// Connects parametric equalizer items to the broker's remoting layer. A remote item is represented
/// by a proxy built from its object id and filled from property bytes. A local item serializes just
/// its Spec. Incoming calls replace the spec, load a preset or reset the item, with spec and preset
/// arguments decoded as objects through the shared remoting context.
/// </summary>
public class Eldelin_Broker_Api_ParametricEqualizerItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_ParametricEqualizerItem_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
        _cx = cx;
    }

    public object Create(long oid)
	{
        return new Eldelin_Broker_Api_ParametricEqualizerItem_Proxy(_cx, oid);
    }

    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj,
        bool initial,
        byte[] r,
        ref int pos)
	{
        Eldelin_Broker_Api_ParametricEqualizerItem_Proxy o = (Eldelin_Broker_Api_ParametricEqualizerItem_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(
        object obj,
        System.IO.Stream stream)
	{
        Zalsabex.Broker.Api.ParametricEqualizerItem o = (Zalsabex.Broker.Api.ParametricEqualizerItem)obj;

        // A null Spec writes nothing but the closing tag 0. Otherwise tag 1 is followed by the
        // Spec object written by the context.
        if (o.Spec != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Spec, stream);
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
        Zalsabex.Broker.Api.ParametricEqualizerItem o = (Zalsabex.Broker.Api.ParametricEqualizerItem)obj;
        switch (methodid)
		{
        case 380: // SetSpec
			// Arguments must be read in wire order, the spec object first and then the boolean,
			// because each read advances pos. A wrong object type throws InvalidCastException on
			// the cast.
			var spec = (Zalsabex.Broker.Api.ParametricEqualizerSpec)_cx.GetObject(r, ref pos);
			var raiseMaxFromCurrent = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            o.SetSpec(spec, raiseMaxFromCurrent, (Base.Result result) => {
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
        case 381: // LoadPreset
			// The preset is the only argument and is decoded by the context before LoadPreset
			// runs.
			var preset = (Zalsabex.Broker.Api.ParametricEqualizerPreset)_cx.GetObject(r, ref pos);
            o.LoadPreset(preset, (Base.Result result) => {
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
        case 382: // ResetToDefault
            // ResetToDefault reads no arguments. Like the other cases, it replies with the empty
            // byte array on success or with the wrapped failure.
            o.ResetToDefault((Base.Result result) => {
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
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
