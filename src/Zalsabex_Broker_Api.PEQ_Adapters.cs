/*
 * Adapts seven PEQ broker API types to the remoting layer through ITypeAdapter, each adapter
 * wrapping one shared IRemotingContext. Create and Populate build and refresh the matching Eldelin
 * proxy from an object id and an incoming byte buffer. Serialize writes a local object's
 * properties as tagged fields, closed by a zero tag. Call decodes a method id and its arguments
 * from the buffer in a fixed order and invokes the local object. It then reports the asynchronous
 * outcome through cb_result, with an empty payload on success or the wrapped failure otherwise.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using Zalsabex_Broker_Api = Zalsabex.Broker.Api;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for PEQDelayRule: it serializes Channel, IsHidden and DelayMs, and dispatches one remote
/// setter for the delay.
/// </summary>
public class Zalsabex_Broker_Api_PEQDelayRule_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context used to build proxies and to write or read nested objects; it is supplied
    /// once at construction and shared by every method of this adapter.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_PEQDelayRule_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a proxy bound to the context and the given object id; its property values arrive
    /// later through Populate.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQDelayRule_Proxy(_cx, oid);
    }

    /// <summary>
    /// Hands decoding to the proxy, which advances pos past the bytes it reads; obj must be the
    /// proxy returned by Create, or the cast throws InvalidCastException.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial,
        byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQDelayRule_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes each property as a flex-int tag followed by its value, and leaves out properties that
    /// hold their default. A rule with only DelayMs = 250 therefore becomes tag 3, the double 250,
    /// then tag 0, so the reader has to treat a missing tag as the default value.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex_Broker_Api.PEQDelayRule)obj;
        // A null Channel is left out entirely rather than written as a null reference, so tag 1
        // appears only when a channel is set.
        if (h.Channel != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Channel, stream, false);
        }
        if (h.IsHidden) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(h.IsHidden, stream);
        }
        // The comparison skips both 0 and -0.0, because -0.0 == 0 is true; NaN compares unequal to
        // 0 and is written.
        if (h.DelayMs != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteDouble(h.DelayMs, stream);
        }
        // The zero tag ends the field list, so 0 can never be used as a property tag.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind do nothing for this type; the remoting layer may still call them, so they
    /// stay as empty members of the interface.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Dispatches an incoming call by method id, reading arguments from r at pos in the exact order
    /// the caller wrote them; any change in read order shifts every later read.
    /// </summary>
    public void Call(object obj, int methodid,
        byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var k = (Zalsabex_Broker_Api.PEQDelayRule)obj;
        switch (methodid) {
        case 423:
            {
                double delayMs = RemotingUtils.ReadDouble(r, ref pos);
                // The setter reports asynchronously; success becomes an empty byte payload,
                // because a setter returns nothing, and failure is rewrapped so its error data
                // reaches the remote caller.
                k.SetDelayMs(delayMs, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        default:
            // Ids this adapter does not know raise the remoting MissingMethodException, chosen by
            // the alias at the top of the file rather than System.MissingMethodException.
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter for PEQDelay, a container whose only serialized property is Rules.
/// </summary>
public class Zalsabex_Broker_Api_PEQDelay_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_PEQDelay_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQDelay_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,
        byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQDelay_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex_Broker_Api.PEQDelay)obj;
        // Rules is written as one nested object through the context under tag 1; a null Rules is
        // omitted, so the reader sees it as default.
        if (h.Rules != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Rules, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid,
        byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex_Broker_Api.PEQDelay)obj;
        // The switch holds only a default branch, so every remote call on a PEQDelay throws
        // MissingMethodException.
        switch (methodid) {
        default:
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter for PEQParametricEqualizer; Spec and the three configuration methods are reached through
/// the object's ParametricEqualizerConfig view.
/// </summary>
public class Zalsabex_Broker_Api_PEQParametricEqualizer_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_PEQParametricEqualizer_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQParametricEqualizer_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,
        byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQParametricEqualizer_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex_Broker_Api.PEQParametricEqualizer)obj;
        if (h.Channels != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Channels, stream, false);
        }
        // The cast to ParametricEqualizerConfig selects which Spec member is read; without it the
        // lookup would bind to whatever PEQParametricEqualizer itself exposes under that name.
        if (((Zalsabex_Broker_Api.ParametricEqualizerConfig)h).Spec != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(((Zalsabex_Broker_Api.ParametricEqualizerConfig)h).Spec, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid,
        byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var k = (Zalsabex_Broker_Api.PEQParametricEqualizer)obj;
        switch (methodid) {
        case 420:
            {
                // The spec object comes first and the persist flag second; the context reads the
                // nested object and moves pos past it before the boolean is read.
                var spec = (Zalsabex_Broker_Api.ParametricEqualizerSpec)_cx.GetObject(r, ref pos);
                bool persist = RemotingUtils.ReadBoolean(r, ref pos);
                ((Zalsabex_Broker_Api.ParametricEqualizerConfig)k).SetSpec(spec, persist, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 421:
            {
                // The preset is read as a nested object; the cast throws if the context returns a
                // different type, and a null result is passed through unchanged.
                var preset = (Zalsabex_Broker_Api.ParametricEqualizerPreset)_cx.GetObject(r, ref pos);
                ((Zalsabex_Broker_Api.ParametricEqualizerConfig)k).LoadPreset(preset, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 422:
            ((Zalsabex_Broker_Api.ParametricEqualizerConfig)k).ResetToDefault(delegate(Base.Result result) {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
        default:
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter for PEQRemixRule: it serializes two channels, a gain and a phase flag, and exposes a
/// setter for each under ids 416 to 419.
/// </summary>
public class Zalsabex_Broker_Api_PEQRemixRule_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_PEQRemixRule_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQRemixRule_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,
        byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQRemixRule_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex_Broker_Api.PEQRemixRule)obj;
        if (h.InputChannel != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.InputChannel, stream, false);
        }
        if (h.OutputChannel != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.OutputChannel, stream, false);
        }
        // A gain of 0 dB is omitted, and the receiver restores it as the default; any nonzero
        // gain, such as -6.0, is written as tag 3 followed by the double.
        if (h.GainDb != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteDouble(h.GainDb, stream);
        }
        // InvertPhase is written only when true; false is the default and needs no bytes.
        if (h.InvertPhase) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(h.InvertPhase, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid,
        byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var k = (Zalsabex_Broker_Api.PEQRemixRule)obj;
        switch (methodid) {
        case 416:
            {
                // The channel arrives as a nested object; a null reference passes straight to
                // SetInputChannel without a check here.
                var inputChannel = (Zalsabex_Broker_Api.DspChannel)_cx.GetObject(r, ref pos);
                k.SetInputChannel(inputChannel, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 417:
            {
                var outputChannel = (Zalsabex_Broker_Api.DspChannel)_cx.GetObject(r, ref pos);
                k.SetOutputChannel(outputChannel, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 418:
            {
                double gainDb = RemotingUtils.ReadDouble(r, ref pos);
                k.SetGainDb(gainDb, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 419:
            {
                bool invert = RemotingUtils.ReadBoolean(r, ref pos);
                k.SetInvertPhase(invert, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        default:
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter for PEQRemix, which serializes its Rules and Channels and supports removing rules and
/// creating one rule.
/// </summary>
public class Zalsabex_Broker_Api_PEQRemix_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_PEQRemix_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQRemix_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,
        byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQRemix_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex_Broker_Api.PEQRemix)obj;
        if (h.Rules != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Rules, stream, false);
        }
        // Channels uses tag 2 whether or not tag 1 for Rules was written, so tags identify fields
        // and are not positions.
        if (h.Channels != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Channels, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid,
        byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var k = (Zalsabex_Broker_Api.PEQRemix)obj;
        switch (methodid) {
        case 414:
            {
                // An integer that precedes the list is read and discarded; the read must stay,
                // because it moves pos to the count that follows.
                RemotingUtils.ReadInteger(r, ref pos);
                IList<Zalsabex_Broker_Api.PEQRemixRule> rules;
                {
                    // The count sets the number of objects to read and the initial capacity; with
                    // n = 0 the loop is skipped and an empty list is passed on.
                    int n = RemotingUtils.ReadInteger(r, ref pos);
                    rules = new List<Zalsabex_Broker_Api.PEQRemixRule>(n);
                    for (int i = 0; i != n; i++) {
                        var o = (Zalsabex_Broker_Api.PEQRemixRule)_cx.GetObject(r, ref pos);
                        // Null entries are dropped, so three encoded entries with one null produce
                        // a list of two, yet all three are still read to keep pos aligned.
                        if (o != null) rules.Add(o);
                    }
                }
                k.RemoveRules(rules, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 415:
            {
                // A single creation descriptor is read as a nested object and handed to
                // CreateRule, which reports only success or failure, with no new rule returned in
                // the payload.
                var create = (Zalsabex_Broker_Api.PEQRemixRuleCreate)_cx.GetObject(r, ref pos);
                k.CreateRule(create, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        default:
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter for PEQSOS, which carries five double coefficients plus Channels and offers a setter for
/// each coefficient.
/// </summary>
public class Zalsabex_Broker_Api_PEQSOS_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_PEQSOS_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQSOS_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,
        byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQSOS_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex_Broker_Api.PEQSOS)obj;
        // Coefficients use tags 1 to 5 in the order A1, A2, B0, B1, B2, and each is written only
        // when nonzero; a section with only B0 = 1 encodes as tag 3, the double 1, then tag 0.
        if (h.A1 != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteDouble(h.A1, stream);
        }
        if (h.A2 != 0) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteDouble(h.A2, stream);
        }
        if (h.B0 != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteDouble(h.B0, stream);
        }
        if (h.B1 != 0) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteDouble(h.B1, stream);
        }
        if (h.B2 != 0) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteDouble(h.B2, stream);
        }
        // Channels takes tag 6, after the coefficients, and is written through the context as a
        // nested object only when it is not null.
        if (h.Channels != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.Channels, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid,
        byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var k = (Zalsabex_Broker_Api.PEQSOS)obj;
        switch (methodid) {
        // Ids 409 to 413 map one-to-one onto SetA1, SetA2, SetB0, SetB1 and SetB2, each reading a
        // single double.
        case 409:
            {
                double a1 = RemotingUtils.ReadDouble(r, ref pos);
                k.SetA1(a1, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 410:
            {
                double a2 = RemotingUtils.ReadDouble(r, ref pos);
                k.SetA2(a2, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 411:
            {
                double b0 = RemotingUtils.ReadDouble(r, ref pos);
                k.SetB0(b0, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 412:
            {
                double b1 = RemotingUtils.ReadDouble(r, ref pos);
                k.SetB1(b1, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        case 413:
            {
                double b2 = RemotingUtils.ReadDouble(r, ref pos);
                k.SetB2(b2, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        default:
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter for PEQChannel, which serializes a channel reference and two flags and exposes one
/// remote setter for the enabled state.
/// </summary>
public class Zalsabex_Broker_Api_PEQChannel_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_PEQChannel_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PEQChannel_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,
        byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQChannel_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex_Broker_Api.PEQChannel)obj;
        if (h.Channel != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Channel, stream, false);
        }
        // IsEnabled is written only when true, so a disabled channel carries no tag 2, and the
        // receiver must read a missing tag as false.
        if (h.IsEnabled) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(h.IsEnabled, stream);
        }
        if (h.IsHidden) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.IsHidden, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid,
        byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var k = (Zalsabex_Broker_Api.PEQChannel)obj;
        switch (methodid) {
        case 408:
            {
                // The enabled flag is the only argument, read as one boolean before SetEnabled is
                // called.
                bool enabled = RemotingUtils.ReadBoolean(r, ref pos);
                k.SetEnabled(enabled, delegate(Base.Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
            }
            break;
        default:
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
