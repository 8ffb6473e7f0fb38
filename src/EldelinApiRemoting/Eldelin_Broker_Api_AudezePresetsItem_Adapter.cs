/// <summary>
/// Bridges AudezePresetsItem between local objects and the remoting context. Serialize encodes an
/// item as tag-value pairs ended by tag 0. Create and Populate build and fill proxies for objects
/// known only by their id. Call decodes a method id and its argument from a byte buffer, runs the
/// matching setter and reports the outcome through a callback. All of these paths share the one
/// context passed to the constructor.
/// </summary>
public class Eldelin_Broker_Api_AudezePresetsItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Used to read and write nested objects, and handed as the same instance to every proxy that
    /// Create builds.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_AudezePresetsItem_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudezePresetsItem_Proxy(_cx, oid);
    }

    /// <summary>
    /// pos is passed by ref, so the bytes the proxy consumes advance the caller's cursor; obj must
    /// be a proxy of this type or the cast throws.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AudezePresetsItem_Proxy proxy = (Eldelin_Broker_Api_AudezePresetsItem_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Only non-default values are written: booleans when true, doubles when not zero and
    /// references when not null, each preceded by its tag, 1 to 7, in fixed order. An item with
    /// only SupportsMix true and Mix 0.5 yields tag 4, true, tag 5, 0.5, then 0, so a reader must
    /// treat any missing tag as its default.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.AudezePresetsItem o = (Zalsabex.Broker.Api.AudezePresetsItem)obj;

        if (o.SupportsPreset)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsPreset, stream);
        }
        if (null != o.SupportedPresets)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.SupportedPresets, stream, false);
        }
        if (null != o.Preset)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.Preset, stream, false);
        }
        if (o.SupportsMix)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsMix, stream);
        }
        if (o.Mix != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.Mix, stream);
        }
        if (o.SupportsFilterType)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsFilterType, stream);
        }
        if (null != o.FilterType)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(o.FilterType, stream);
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
        Zalsabex.Broker.Api.AudezePresetsItem o = (Zalsabex.Broker.Api.AudezePresetsItem)obj;

        // Each case reads one argument from r at pos and calls a setter with a callback; the reply
        // reaches the caller only through cb_result, never as a return value.
        switch (methodid)
        {
            case 411: /* Void Zalsabex.Broker.Api.AudezePresetsItem.SetPreset(Zalsabex.Broker.Api.AudezePreset) */
                // GetObject reads the argument and moves pos past it, as ReadDouble and ReadString
                // do in the later cases.
                Zalsabex.Broker.Api.AudezePreset _preset = (Zalsabex.Broker.Api.AudezePreset)_cx.GetObject(r, ref pos);
                o.SetPreset(_preset,
                    (Base.Result result) =>
                    {
                        // Setters return nothing, so success is reported as EmptyBytes; a failure
                        // is wrapped into a byte[] result so its error travels back to the caller.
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
            case 412: /* Void Zalsabex.Broker.Api.AudezePresetsItem.SetMix(Double) */
                double _mix = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                o.SetMix(_mix,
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
            case 413: /* Void Zalsabex.Broker.Api.AudezePresetsItem.SetFilterType(String) */
                string _filterType = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                o.SetFilterType(_filterType,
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
                // An unknown id throws synchronously instead of reaching cb_result, so callers see
                // an exception rather than a failed result.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
