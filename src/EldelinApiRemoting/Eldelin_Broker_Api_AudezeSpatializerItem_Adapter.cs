/*
 * Connects AudezeSpatializerItem to the remoting layer so the item can be sent, mirrored and
 * driven remotely. Serialize writes the item's capability flags and its nested preset and HRTF
 * objects. It also writes six tunable doubles, each with a default, max and min, as tag-value
 * pairs closed by tag 0. Create and Populate turn an object id and incoming bytes into a filled
 * proxy. Call reads a method id, decodes the argument at pos, invokes the matching setter and
 * answers through cb_result. All paths share the single remoting context given to the constructor.
 */
using Eldelin.Broker.Api;
/// <summary>
/// Holds no state besides the context, so one instance can serve any number of items and proxies.
/// </summary>
public class Eldelin_Broker_Api_AudezeSpatializerItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Passed to each proxy from Create and used for nested objects in Serialize and Call.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Stored without a null check; every later use of the adapter goes through this context.
    /// </summary>
    public Eldelin_Broker_Api_AudezeSpatializerItem_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a proxy for a remote object known only by its id; filling its properties is left to
    /// Populate.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudezeSpatializerItem_Proxy(_cx, oid);
    }

    /// <summary>
    /// The proxy reads from r starting at pos and, through the ref parameter, leaves pos after what
    /// it consumed, so later readers of the same buffer continue from there.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AudezeSpatializerItem_Proxy proxy = (Eldelin_Broker_Api_AudezeSpatializerItem_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags run from 1 to 36 in a fixed order, and each is written only when its value is not the
    /// default: a boolean must be true, a double non-zero and a reference non-null. The final 0
    /// marks the end, so an item with every value at its default encodes as a lone 0 tag.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.AudezeSpatializerItem o = (Zalsabex.Broker.Api.AudezeSpatializerItem)obj;

        // Tags 1 to 3 cover the preset: the SupportsPreset flag, then SupportedPresets and Preset,
        // both of which are written as nested objects through PutObject.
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
        // Tags 4 to 6 repeat the same flag, set and selection pattern for the HRTF.
        if (o.SupportsHRTF)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsHRTF, stream);
        }
        if (null != o.SupportedHRTFs)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(o.SupportedHRTFs, stream, false);
        }
        if (null != o.HRTF)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(o.HRTF, stream, false);
        }
        // From tag 7 on, each tunable value takes five tags: the Supports flag, then the default,
        // max, min and current value. Bass gain uses 7 to 11, resonance frequency 12 to 16,
        // resonance gain 17 to 21, intertemporal distance 22 to 26, crossfeed gain 27 to 31 and
        // depth 32 to 36.
        if (o.SupportsBassGainDb)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsBassGainDb, stream);
        }
        // A zero default such as 0 dB is skipped like any other zero, so the receiver cannot tell
        // an explicit 0 from an absent field and must assume 0 for a missing tag.
        if (o.DefaultBassGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.DefaultBassGainDb, stream);
        }
        if (o.MaxBassGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MaxBassGainDb, stream);
        }
        // A MinBassGainDb of -12 is non-zero and is written as tag 10 followed by the double;
        // negative values pass the != 0 test just as positive ones do.
        if (o.MinBassGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MinBassGainDb, stream);
        }
        if (o.BassGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.BassGainDb, stream);
        }
        if (o.SupportsResonanceFrequency)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsResonanceFrequency, stream);
        }
        if (o.DefaultResonanceFrequency != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.DefaultResonanceFrequency, stream);
        }
        if (o.MaxResonanceFrequency != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MaxResonanceFrequency, stream);
        }
        if (o.MinResonanceFrequency != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MinResonanceFrequency, stream);
        }
        // The current value, tag 16, is sent alongside its default and bounds, so one record
        // carries the whole range.
        if (o.ResonanceFrequency != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.ResonanceFrequency, stream);
        }
        if (o.SupportsResonanceGainDb)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsResonanceGainDb, stream);
        }
        if (o.DefaultResonanceGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.DefaultResonanceGainDb, stream);
        }
        if (o.MaxResonanceGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MaxResonanceGainDb, stream);
        }
        if (o.MinResonanceGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MinResonanceGainDb, stream);
        }
        if (o.ResonanceGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.ResonanceGainDb, stream);
        }
        // Intertemporal distance follows the same rule: DefaultIntertemporalDistance 0 with
        // IntertemporalDistance 0.2 gives tag 26 and 0.2 but no tag 23.
        if (o.SupportsIntertemporalDistance)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsIntertemporalDistance, stream);
        }
        if (o.DefaultIntertemporalDistance != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.DefaultIntertemporalDistance, stream);
        }
        if (o.MaxIntertemporalDistance != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MaxIntertemporalDistance, stream);
        }
        if (o.MinIntertemporalDistance != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MinIntertemporalDistance, stream);
        }
        if (o.IntertemporalDistance != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.IntertemporalDistance, stream);
        }
        if (o.SupportsCrossfeedGainDb)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(27, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsCrossfeedGainDb, stream);
        }
        if (o.DefaultCrossfeedGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(28, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.DefaultCrossfeedGainDb, stream);
        }
        if (o.MaxCrossfeedGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(29, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MaxCrossfeedGainDb, stream);
        }
        if (o.MinCrossfeedGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(30, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MinCrossfeedGainDb, stream);
        }
        if (o.CrossfeedGainDb != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(31, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.CrossfeedGainDb, stream);
        }
        if (o.SupportsDepth)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(32, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.SupportsDepth, stream);
        }
        if (o.DefaultDepth != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(33, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.DefaultDepth, stream);
        }
        if (o.MaxDepth != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(34, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MaxDepth, stream);
        }
        if (o.MinDepth != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(35, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.MinDepth, stream);
        }
        if (o.Depth != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(36, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(o.Depth, stream);
        }
        // The 0 tag is written unconditionally, so readers always find an end marker, even for an
        // item with nothing else to send.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// No per-object setup or teardown is done when an item is bound or unbound.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // obj is cast before the id is checked, so an object of another type throws
        // InvalidCastException even for an unknown id.
        Zalsabex.Broker.Api.AudezeSpatializerItem o = (Zalsabex.Broker.Api.AudezeSpatializerItem)obj;

        // Each case consumes exactly one argument from r, advancing pos, then calls the setter
        // with a callback; Call itself returns nothing, and the outcome reaches the caller only
        // through cb_result.
        switch (methodid)
        {
            case 414: /* Void Zalsabex.Broker.Api.AudezeSpatializerItem.SetPreset(Zalsabex.Broker.Api.AudezePreset) */
                // GetObject resolves the preset argument through the context and advances pos past
                // it; the result is cast to AudezePreset, so any other type throws.
                Zalsabex.Broker.Api.AudezePreset _preset = (Zalsabex.Broker.Api.AudezePreset)_cx.GetObject(r, ref pos);
                o.SetPreset(_preset,
                    (Base.Result result) =>
                    {
                        // Setters return no value, so success is reported as EmptyBytes; a failed
                        // Result is wrapped into a byte[] Result so its error reaches the caller.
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
            case 415: /* Void Zalsabex.Broker.Api.AudezeSpatializerItem.SetHRTF(Zalsabex.Broker.Api.AudezePreset) */
                // The HRTF argument is decoded with GetObject and cast to AudezePreset, the same
                // way as the preset in case 414.
                Zalsabex.Broker.Api.AudezePreset hRTF = (Zalsabex.Broker.Api.AudezePreset)_cx.GetObject(r, ref pos);
                o.SetHRTF(hRTF,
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
            case 416: /* Void Zalsabex.Broker.Api.AudezeSpatializerItem.SetBassGainDb(Double) */
                // The value is passed on as read, without being compared with MinBassGainDb or
                // MaxBassGainDb here.
                double _bassGainDb = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                o.SetBassGainDb(_bassGainDb,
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
            // Cases 417 to 421 follow the pattern of 416: one double read from r, one setter call,
            // and the same success and failure mapping.
            case 417: /* Void Zalsabex.Broker.Api.AudezeSpatializerItem.SetResonanceFrequency(Double) */
                double _resonanceFrequency = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                o.SetResonanceFrequency(_resonanceFrequency,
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
            case 418: /* Void Zalsabex.Broker.Api.AudezeSpatializerItem.SetResonanceGainDb(Double) */
                // A value of -6.0 arrives as a double and is handed to SetResonanceGainDb
                // unchanged.
                double _resonanceGainDb = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                o.SetResonanceGainDb(_resonanceGainDb,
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
            case 419: /* Void Zalsabex.Broker.Api.AudezeSpatializerItem.SetIntertemporalDistance(Double) */
                double _intertemporalDistance = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                o.SetIntertemporalDistance(_intertemporalDistance,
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
            case 420: /* Void Zalsabex.Broker.Api.AudezeSpatializerItem.SetCrossfeedGainDb(Double) */
                double _crossfeedGainDb = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                o.SetCrossfeedGainDb(_crossfeedGainDb,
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
            case 421: /* Void Zalsabex.Broker.Api.AudezeSpatializerItem.SetDepth(Double) */
                double _depth = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                o.SetDepth(_depth,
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
                // An unrecognised id throws MissingMethodException synchronously, before any
                // argument is read, so cb_result is never called for it.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
