/*
 * Maps a family of equalizer-related broker types onto a remote object protocol, with one adapter
 * class per type. Each adapter builds a proxy for a remote object id, hands incoming property data
 * to that proxy, and writes a local object to a stream. Each object is written as tagged fields
 * closed by a zero tag. Its Call method takes a numeric method id and reads that method's
 * arguments from a byte buffer at a shared position. It then calls the matching setter or action
 * and turns the asynchronous outcome into a byte-array result: empty bytes on success, the wrapped
 * failure otherwise.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using System.Collections.Generic;
using DalriVik = Base;
using Eldelin.Broker.Api;

/// <summary>
/// Remote adapter for delay rules, which carry three fields (channel, hidden flag, delay in
/// milliseconds) and one remotely callable setter.
/// </summary>
public class Eldelin_Broker_Api_PEQDelayRule_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// Remoting context held for the adapter's lifetime; it creates proxies and encodes nested
    /// objects during Serialize.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQDelayRule_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// Wraps the remote object id in a new proxy bound to this adapter's context; no lookup or
    /// caching happens here.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_PEQDelayRule_Proxy(_cx, oid);
    }

    /// <summary>
    /// Delegates to the proxy's own Populate, which moves pos forward through r; obj must be the
    /// proxy type or the cast throws InvalidCastException.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_PEQDelayRule_Proxy proxy = (Eldelin_Broker_Api_PEQDelayRule_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes each field as a flexible-int tag followed by its value, skipping fields that hold
    /// their default (null, false or 0). For example, Channel null, IsHidden true and DelayMs 0
    /// produce tag 2, the boolean, then the closing tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var v = (Zalsabex.Broker.Api.PEQDelayRule)obj;
        // Nested objects are encoded through the context rather than written inline, so they
        // follow its object encoding.
        if (v.Channel != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(v.Channel, stream, false);
        }
        // A false flag is omitted, so a reader has to treat a missing tag 2 as false.
        if (v.IsHidden != false) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.IsHidden, stream);
        }
        // Zero is never written; a delay of 0 ms reaches the reader only as the absence of tag 3.
        if (v.DelayMs != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(v.DelayMs, stream);
        }
        // Tag 0 ends the field list, so no field may use tag 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Binding and unbinding need no work for this type; both are empty.
    /// </summary>
    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    /// <summary>
    /// Reads the arguments for the given method id from r starting at pos, calls the target, and
    /// reports through cb_result when the target's callback fires, not when this method returns.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var v = (Zalsabex.Broker.Api.PEQDelayRule)obj;
        int cnt__switch;
        int _cnt__switch_value = methodid;
        cnt__switch = _cnt__switch_value;
        // Method id 413 is this type's only remote method; it takes one double.
        if (cnt__switch == 413) {
            var __method_value = (double)(RemotingUtils.ReadDouble(r, ref pos));
            // The callback may fire later; cb_result is invoked once from inside it.
            v.SetDelayMs(__method_value, delegate (Base.Result result) {
                // On success the reply carries no payload, only the shared empty byte array.
                if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    // On failure the original result is wrapped so its error reaches the caller
                    // unchanged.
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            // Returning here keeps a handled call from reaching the unknown-id throw below.
            return;
        }
        // Any id not matched above ends up here, and the caller sees the exception rather than a
        // callback.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

/// <summary>
/// Remote adapter for the delay container, which holds a rules collection and exposes no remote
/// methods.
/// </summary>
public class Eldelin_Broker_Api_PEQDelay_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQDelay_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// Same pattern as the other adapters: a new proxy per object id, sharing this adapter's
    /// context.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_PEQDelay_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_PEQDelay_Proxy proxy = (Eldelin_Broker_Api_PEQDelay_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Only the rules collection is written (tag 1, when not null), followed by the closing tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var v = (Zalsabex.Broker.Api.PEQDelay)obj;
        if (v.Rules != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(v.Rules, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    /// <summary>
    /// No method id is handled here, so every call throws; arguments in r are never read and pos
    /// stays unchanged.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var v = (Zalsabex.Broker.Api.PEQDelay)obj;
        int cnt__switch;
        int _cnt__switch_value = methodid;
        cnt__switch = _cnt__switch_value;
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

/// <summary>
/// Remote adapter for the parametric equalizer, which serializes its channels and spec and
/// dispatches three configuration methods.
/// </summary>
public class Eldelin_Broker_Api_PEQParametricEqualizer_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQParametricEqualizer_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_PEQParametricEqualizer_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_PEQParametricEqualizer_Proxy proxy = (Eldelin_Broker_Api_PEQParametricEqualizer_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Channels go under tag 1 and the spec under tag 2; either is skipped when null.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var v = (Zalsabex.Broker.Api.PEQParametricEqualizer)obj;
        if (v.Channels != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(v.Channels, stream, false);
        }
        // Spec is read through the configuration type, so the value written is whatever that type
        // exposes as Spec.
        if (((Zalsabex.Broker.Api.ParametricEqualizerConfig)v).Spec != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(((Zalsabex.Broker.Api.ParametricEqualizerConfig)v).Spec, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    /// <summary>
    /// Handles ids 410 to 412; arguments are read from r in the exact order the sender wrote them.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var v = (Zalsabex.Broker.Api.PEQParametricEqualizer)obj;
        int cnt__switch;
        int _cnt__switch_value = methodid;
        cnt__switch = _cnt__switch_value;
        switch (cnt__switch) {
        // Id 410 expects a spec object followed by a boolean; swapping the two reads would
        // misparse the buffer.
        case 410:
            var __method_value = (Zalsabex.Broker.Api.ParametricEqualizerSpec)(_cx.GetObject(r, ref pos));
            // The boolean is passed to SetSpec as its notify argument.
            var callNotify = (bool)(RemotingUtils.ReadBoolean(r, ref pos));
            ((Zalsabex.Broker.Api.ParametricEqualizerConfig)v).SetSpec(__method_value, callNotify, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        // Id 411 reads one preset object and loads it through the configuration type.
        case 411:
            var __method_value_0 = (Zalsabex.Broker.Api.ParametricEqualizerPreset)(_cx.GetObject(r, ref pos));
            ((Zalsabex.Broker.Api.ParametricEqualizerConfig)v).LoadPreset(__method_value_0, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        // Id 412 takes no arguments, so pos is left untouched before the reset runs.
        case 412:
            ((Zalsabex.Broker.Api.ParametricEqualizerConfig)v).ResetToDefault(delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;
        }
        // Ids outside 410 to 412 throw instead of invoking the callback.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

/// <summary>
/// Remote adapter for remix rules, which route an input channel to an output channel with a gain
/// and an optional phase inversion.
/// </summary>
public class Eldelin_Broker_Api_PEQRemixRule_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQRemixRule_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_PEQRemixRule_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_PEQRemixRule_Proxy proxy = (Eldelin_Broker_Api_PEQRemixRule_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags 1 to 4 map to input channel, output channel, gain and phase inversion; null channels, a
    /// gain of exactly 0 and a false inversion are omitted.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var v = (Zalsabex.Broker.Api.PEQRemixRule)obj;
        if (v.InputChannel != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(v.InputChannel, stream, false);
        }
        if (v.OutputChannel != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(v.OutputChannel, stream, false);
        }
        // A gain of 0 dB is not written, so readers must default a missing tag 3 to 0.
        if (v.GainDb != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(v.GainDb, stream);
        }
        if (v.InvertPhase != false) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.InvertPhase, stream);
        }
        // The closing zero tag is written even when every field was skipped, giving a minimal
        // one-tag encoding.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    /// <summary>
    /// Ids 406 to 409 each read one argument and call the setter for the matching field.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var v = (Zalsabex.Broker.Api.PEQRemixRule)obj;
        int cnt__switch;
        int _cnt__switch_value = methodid;
        cnt__switch = _cnt__switch_value;
        switch (cnt__switch) {
        // Ids 406 and 407 decode a channel object through the context, which moves pos past
        // however many bytes that object occupies.
        case 406:
            var __method_value = (Zalsabex.Broker.Api.DspChannel)(_cx.GetObject(r, ref pos));
            v.SetInputChannel(__method_value, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        case 407:
            var __method_value_0 = (Zalsabex.Broker.Api.DspChannel)(_cx.GetObject(r, ref pos));
            v.SetOutputChannel(__method_value_0, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        // Id 408 reads a double gain value; id 409 below reads a boolean.
        case 408:
            var __method_value_1 = (double)(RemotingUtils.ReadDouble(r, ref pos));
            v.SetGainDb(__method_value_1, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        case 409:
            var __method_value_2 = (bool)(RemotingUtils.ReadBoolean(r, ref pos));
            v.SetInvertPhase(__method_value_2, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;
        }
        // Ids outside 406 to 409 throw.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

/// <summary>
/// Remote adapter for the remix container, which serializes its rules and channels and supports
/// removing and creating rules.
/// </summary>
public class Eldelin_Broker_Api_PEQRemix_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQRemix_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_PEQRemix_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_PEQRemix_Proxy proxy = (Eldelin_Broker_Api_PEQRemix_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Rules go under tag 1 and channels under tag 2, each only when not null, and tag 0 closes the
    /// list.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var v = (Zalsabex.Broker.Api.PEQRemix)obj;
        if (v.Rules != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(v.Rules, stream, false);
        }
        if (v.Channels != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(v.Channels, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    /// <summary>
    /// Id 404 decodes a list of rules to remove; id 405 decodes one creation request.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var v = (Zalsabex.Broker.Api.PEQRemix)obj;
        int cnt__switch;
        int _cnt__switch_value = methodid;
        cnt__switch = _cnt__switch_value;
        switch (cnt__switch) {
        case 404:
            // The first integer is read only to move pos past it; its value is discarded before
            // the element count is read.
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            List<Zalsabex.Broker.Api.PEQRemixRule> method_value;
            // The second integer is the number of rule objects that follow.
            var __array_size = (int)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // Rejects negative counts and counts larger than the bytes left in r. With 10 bytes
            // remaining after pos, a count of 11 throws InvalidDataException before any
            // allocation.
            if (__array_size < 0 || __array_size > r.Length - pos) {
                throw new System.IO.InvalidDataException("invalid array size: " + __array_size);
            }
            {
                var __seq = (int) __array_size;
                // The list is created with the checked count as its capacity, so a count that
                // passed the check sets the allocation.
                method_value = new System.Collections.Generic.List<Zalsabex.Broker.Api.PEQRemixRule>(__seq);
                for (var __i__seq = 0; __i__seq < __seq; __i__seq++) {
                    // Each element is decoded in sequence from the shared pos, so the elements
                    // must appear back to back in r.
                    var __el__seq = (Zalsabex.Broker.Api.PEQRemixRule)(_cx.GetObject(r, ref pos));
                    method_value.Add(__el__seq);
                }
            }
            // The whole decoded list is passed in a single call; an empty list is passed as it is.
            v.RemoveRules(method_value, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        // Id 405 reads one rule-creation object and forwards it to CreateRule.
        case 405:
            var __method_value = (Zalsabex.Broker.Api.PEQRemixRuleCreate)(_cx.GetObject(r, ref pos));
            v.CreateRule(__method_value, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;
        }
        // Ids other than 404 and 405 throw.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

/// <summary>
/// Remote adapter for second-order-section coefficients: five doubles plus a channels reference,
/// each coefficient settable by its own method id.
/// </summary>
public class Eldelin_Broker_Api_PEQSOS_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQSOS_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_PEQSOS_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_PEQSOS_Proxy proxy = (Eldelin_Broker_Api_PEQSOS_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Coefficients A1, A2, B0, B1, B2 use tags 1 to 5 and channels tag 6; any coefficient equal to
    /// 0 is left out.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var v = (Zalsabex.Broker.Api.PEQSOS)obj;
        // A coefficient of exactly 0 is never written, so the receiver must treat a missing tag as
        // 0 and not as unset.
        if (v.A1 != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(v.A1, stream);
        }
        if (v.A2 != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(v.A2, stream);
        }
        if (v.B0 != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(v.B0, stream);
        }
        if (v.B1 != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(v.B1, stream);
        }
        if (v.B2 != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(v.B2, stream);
        }
        if (v.Channels != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(v.Channels, stream, false);
        }
        // Tag 0 closes the record after the channels field.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    /// <summary>
    /// Ids 399 to 403 each read one double and set A1, A2, B0, B1 and B2 in that order; channels
    /// have no setter here.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var v = (Zalsabex.Broker.Api.PEQSOS)obj;
        int cnt__switch;
        int _cnt__switch_value = methodid;
        cnt__switch = _cnt__switch_value;
        switch (cnt__switch) {
        // For example, id 401 with a double 0.5 in r calls SetB0(0.5) and, on success, replies
        // with empty bytes.
        case 399:
            var __method_value = (double)(RemotingUtils.ReadDouble(r, ref pos));
            v.SetA1(__method_value, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        case 400:
            var __method_value_0 = (double)(RemotingUtils.ReadDouble(r, ref pos));
            v.SetA2(__method_value_0, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        case 401:
            var __method_value_1 = (double)(RemotingUtils.ReadDouble(r, ref pos));
            v.SetB0(__method_value_1, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        case 402:
            var __method_value_2 = (double)(RemotingUtils.ReadDouble(r, ref pos));
            v.SetB1(__method_value_2, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;

        case 403:
            var __method_value_3 = (double)(RemotingUtils.ReadDouble(r, ref pos));
            v.SetB2(__method_value_3, delegate (Base.Result result) {
            if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;
        }
        // Ids outside 399 to 403 throw.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}

/// <summary>
/// Remote adapter for an equalizer channel entry with a channel reference, an enabled flag and a
/// hidden flag; only the enabled flag can be set remotely.
/// </summary>
public class Eldelin_Broker_Api_PEQChannel_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQChannel_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_PEQChannel_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_PEQChannel_Proxy proxy = (Eldelin_Broker_Api_PEQChannel_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags 1 to 3 map to channel, enabled and hidden; false flags and a null channel are skipped.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var v = (Zalsabex.Broker.Api.PEQChannel)obj;
        if (v.Channel != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(v.Channel, stream, false);
        }
        // An enabled value of false is never written, so a record without tag 2 means disabled.
        if (v.IsEnabled != false) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.IsEnabled, stream);
        }
        if (v.IsHidden != false) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.IsHidden, stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    /// <summary>
    /// Only id 398 is handled; it reads one boolean and passes it to SetEnabled.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var v = (Zalsabex.Broker.Api.PEQChannel)obj;
        int cnt__switch;
        int _cnt__switch_value = methodid;
        cnt__switch = _cnt__switch_value;
        if (cnt__switch == 398) {
            var __method_value = (bool)(RemotingUtils.ReadBoolean(r, ref pos));
            v.SetEnabled(__method_value, delegate (Base.Result result) {
                if ((result.IsSuccess)) {
                    cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            return;
        }
        // Any other id, including ones that other adapters here accept, throws for this type.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
