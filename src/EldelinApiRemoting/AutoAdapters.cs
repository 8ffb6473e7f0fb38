/*
 * Lets a remoting layer carry two audio device types across a connection. Each adapter class turns
 * a local device into a tagged byte stream, builds proxies for remote object ids, and dispatches
 * numbered method calls onto a local device. Serialize and Call act on the real device object,
 * while Create and Populate act on proxies, which get their values from the bytes Populate hands
 * them. Each adapter keeps the IRemotingContext given at construction, which encodes nested
 * objects and call results and decodes object arguments. Serialize output is a run of tag-value
 * pairs that ends with tag 0.
 */
using System.Collections.Generic;

using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

using Zalsabex.Broker.Api;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for the device type with the larger property set: tags 1 to 42 in Serialize and method
/// ids 209 to 223 in Call make up its wire contract.
/// </summary>
public class Eldelin_Broker_Api_SqueezeboxAudioDevice_Adapter
: ITypeAdapter
{
    /// <summary>
    /// Set once in the constructor and used by Create, Serialize and Call to write nested objects
    /// and results and to read object arguments.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SqueezeboxAudioDevice_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Returns a new proxy for the given id on every call, and nothing is cached here. Any reuse of
    /// one proxy for the same id happens in the caller.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_SqueezeboxAudioDevice_Proxy(_cx, oid);
    }

    /// <summary>
    /// obj must be a proxy of this adapter's type, as made by Create, or the cast throws
    /// InvalidCastException. pos is passed by reference, so the caller's read position ends after
    /// whatever the proxy reads from r.
    /// </summary>
    public void Populate(PropertyMapping[] props,
        object obj,
        bool initial,
        byte[] r,
        ref int pos)
    {
        Eldelin_Broker_Api_SqueezeboxAudioDevice_Proxy proxy =
            (Eldelin_Broker_Api_SqueezeboxAudioDevice_Proxy)obj;

        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes each property as a flex-int tag followed by its value, in ascending tag order. Any
    /// property at its default (null, 0 or false) is skipped, so a reader has to treat an absent
    /// tag as that default. Example: a device with only IsEnabled true and Name "Den" set yields
    /// tag 6, boolean true, tag 40, string "Den", tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        // The cast throws if obj is not this device type. A derived type is accepted, but only
        // these properties are written.
        var o = (Zalsabex.Broker.Api.SqueezeboxAudioDevice)obj;

        if (o.Model != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.Model, stream);
        }

        if (o.Uuid != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.Uuid, stream);
        }

        if (o.MacAddress != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(o.MacAddress, stream);
        }

        // Numeric and enum fields are skipped when they equal 0, so a real value of 0 and an unset
        // value look the same on the wire.
        if (o.MaxSampleRate != 0)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(o.MaxSampleRate, stream);
        }

        if (o.IPAddress != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(o.IPAddress, stream);
        }

        // Booleans are written only when true, so the value after tag 6 is always true.
        if (o.IsEnabled)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(o.IsEnabled, stream);
        }

        // Nested objects are handed to the context rather than written inline, so their bytes are
        // whatever PutObject produces.
        if (o.Endpoint != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(o.Endpoint, stream, false);
        }

        if (o.SupportsDsdStrategy)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(o.SupportsDsdStrategy, stream);
        }

        // A list is written as its tag, a reserved length prefix, the element count, then each
        // element. An empty list is still written with count 0, because only null is skipped.
        if (o.SupportedDsdStrategies != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            // BeginLengthPrefix returns the position of the reserved prefix, and EndLengthPrefix
            // fills it in at that position. The two calls must bracket exactly the count and the
            // elements, so nothing else may be written between them.
            var _len_at = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.SupportedDsdStrategies.Count, stream);
            foreach (var x in o.SupportedDsdStrategies)
            {
                // Enum elements go out as their int values, so renumbering enum members changes
                // the wire format.
                RemotingUtils.WriteInteger((int)x, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, _len_at);
        }

        if (o.DsdStrategy != 0)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger((int)o.DsdStrategy, stream);
        }

        if (o.SupportsMaxSampleRateMultiplier)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(o.SupportsMaxSampleRateMultiplier, stream);
        }

        // This field is skipped only when null. A present value, including 0, is written through
        // WriteOptionalInteger.
        if (o.MaxSampleRateMultiplier != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteOptionalInteger(o.MaxSampleRateMultiplier, stream);
        }

        if (o.SupportsDisableVolume)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteBoolean(o.SupportsDisableVolume, stream);
        }

        if (o.DisableVolume)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(o.DisableVolume, stream);
        }

        if (o.SupportsResyncDelay)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteBoolean(o.SupportsResyncDelay, stream);
        }

        // The comparison is done on a double: 0.0 and -0.0 are both skipped, while NaN is written.
        if (o.ResyncDelay != 0)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteDouble(o.ResyncDelay, stream);
        }

        if (o.SupportsNowPlayingDisplay)
        {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteBoolean(o.SupportsNowPlayingDisplay, stream);
        }

        // String lists use the same layout as tag 9, with each element written by WriteString.
        if (o.SupportedNowPlayingDisplayValues != null)
        {
            RemotingUtils.WriteFlexInt(18, stream);
            var _len_at = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.SupportedNowPlayingDisplayValues.Count, stream);
            foreach (var x in o.SupportedNowPlayingDisplayValues)
            {
                RemotingUtils.WriteString(x, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, _len_at);
        }

        if (o.NowPlayingDisplay != null)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteString(o.NowPlayingDisplay, stream);
        }

        if (o.SupportsNowPlayingDisplay2)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteBoolean(o.SupportsNowPlayingDisplay2, stream);
        }

        if (o.SupportedNowPlayingDisplay2Values != null)
        {
            RemotingUtils.WriteFlexInt(21, stream);
            var _len_at = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.SupportedNowPlayingDisplay2Values.Count, stream);
            foreach (var x in o.SupportedNowPlayingDisplay2Values)
            {
                RemotingUtils.WriteString(x, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, _len_at);
        }

        if (o.NowPlayingDisplay2 != null)
        {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteString(o.NowPlayingDisplay2, stream);
        }

        if (o.SupportsInactiveDisplay)
        {
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteBoolean(o.SupportsInactiveDisplay, stream);
        }

        if (o.SupportedInactiveDisplayValues != null)
        {
            RemotingUtils.WriteFlexInt(24, stream);
            var _len_at = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.SupportedInactiveDisplayValues.Count, stream);
            foreach (var x in o.SupportedInactiveDisplayValues)
            {
                RemotingUtils.WriteString(x, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, _len_at);
        }

        if (o.InactiveDisplay != null)
        {
            RemotingUtils.WriteFlexInt(25, stream);
            RemotingUtils.WriteString(o.InactiveDisplay, stream);
        }

        if (o.SupportsTimeZone)
        {
            RemotingUtils.WriteFlexInt(26, stream);
            RemotingUtils.WriteBoolean(o.SupportsTimeZone, stream);
        }

        if (o.SupportedTimeZoneValues != null)
        {
            RemotingUtils.WriteFlexInt(27, stream);
            var _len_at = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(o.SupportedTimeZoneValues.Count, stream);
            foreach (var x in o.SupportedTimeZoneValues)
            {
                RemotingUtils.WriteString(x, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, _len_at);
        }

        if (o.TimeZone != null)
        {
            RemotingUtils.WriteFlexInt(28, stream);
            RemotingUtils.WriteString(o.TimeZone, stream);
        }

        if (o.SupportsUse24HourClock)
        {
            RemotingUtils.WriteFlexInt(29, stream);
            RemotingUtils.WriteBoolean(o.SupportsUse24HourClock, stream);
        }

        if (o.Use24HourClock)
        {
            RemotingUtils.WriteFlexInt(30, stream);
            RemotingUtils.WriteBoolean(o.Use24HourClock, stream);
        }

        if (o.SupportsUseFlacCompression)
        {
            RemotingUtils.WriteFlexInt(31, stream);
            RemotingUtils.WriteBoolean(o.SupportsUseFlacCompression, stream);
        }

        if (o.UseFlacCompression)
        {
            RemotingUtils.WriteFlexInt(32, stream);
            RemotingUtils.WriteBoolean(o.UseFlacCompression, stream);
        }

        if (o.SupportsBrightness)
        {
            RemotingUtils.WriteFlexInt(33, stream);
            RemotingUtils.WriteBoolean(o.SupportsBrightness, stream);
        }

        if (o.Brightness != 0)
        {
            RemotingUtils.WriteFlexInt(34, stream);
            RemotingUtils.WriteInteger(o.Brightness, stream);
        }

        if (o.CommonConfig != null)
        {
            RemotingUtils.WriteFlexInt(35, stream);
            _cx.PutObject(o.CommonConfig, stream, false);
        }

        if (o.Product != null)
        {
            RemotingUtils.WriteFlexInt(36, stream);
            _cx.PutObject(o.Product, stream, false);
        }

        if (o.ProductState != null)
        {
            RemotingUtils.WriteFlexInt(37, stream);
            RemotingUtils.WriteString(o.ProductState, stream);
        }

        if (o.BridgedProduct != null)
        {
            RemotingUtils.WriteFlexInt(38, stream);
            _cx.PutObject(o.BridgedProduct, stream, false);
        }

        if (o.BridgedProductState != null)
        {
            RemotingUtils.WriteFlexInt(39, stream);
            RemotingUtils.WriteString(o.BridgedProductState, stream);
        }

        if (o.Name != null)
        {
            RemotingUtils.WriteFlexInt(40, stream);
            RemotingUtils.WriteString(o.Name, stream);
        }

        if (o.BridgedDeviceName != null)
        {
            RemotingUtils.WriteFlexInt(41, stream);
            RemotingUtils.WriteString(o.BridgedDeviceName, stream);
        }

        // EndpointType is cast to int like DsdStrategy and is skipped when its underlying value is
        // 0.
        if (o.EndpointType != 0)
        {
            RemotingUtils.WriteFlexInt(42, stream);
            RemotingUtils.WriteInteger((int)o.EndpointType, stream);
        }

        // Marks the end of this object's properties. A terminator is needed because anywhere from
        // 0 to 42 tagged fields may come before it.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Reads the arguments for methodid from r starting at pos, advancing pos, then invokes the
    /// matching member on the local device. Asynchronous operations reply through cb_result with
    /// either encoded result bytes or the failed result wrapped as a byte[] result. Any id outside
    /// 209 to 223 throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var o = (Zalsabex.Broker.Api.SqueezeboxAudioDevice)obj;

        switch (methodid)
        {
        case 209:
            {
                // The int read from r is cast straight to the enum. C# lets values with no named
                // member through this cast.
                var x = (Zalsabex.Broker.Api.DsdStrategy)RemotingUtils.ReadInteger(r, ref pos);
                o.SetDsdStrategy(x);
            }
            break;
        case 210:
            {
                // Uses ReadOptionalInteger to mirror the WriteOptionalInteger encoding used for
                // tag 12.
                var x = RemotingUtils.ReadOptionalInteger(r, ref pos);
                o.SetMaxSampleRateMultiplier(x);
            }
            break;
        case 211:
            {
                var x = RemotingUtils.ReadBoolean(r, ref pos);
                o.SetDisableVolume(x);
            }
            break;
        case 212:
            {
                var x = RemotingUtils.ReadDouble(r, ref pos);
                o.SetResyncDelay(x);
            }
            break;
        case 213:
            {
                var x = RemotingUtils.ReadString(r, ref pos);
                o.SetNowPlayingDisplay(x);
            }
            break;
        case 214:
            {
                var x = RemotingUtils.ReadString(r, ref pos);
                o.SetNowPlayingDisplay2(x);
            }
            break;
        case 215:
            {
                var x = RemotingUtils.ReadString(r, ref pos);
                o.SetInactiveDisplay(x);
            }
            break;
        case 216:
            {
                var x = RemotingUtils.ReadString(r, ref pos);
                o.SetTimeZone(x);
            }
            break;
        case 217:
            {
                var x = RemotingUtils.ReadBoolean(r, ref pos);
                o.SetUse24HourClock(x);
            }
            break;
        case 218:
            {
                var x = RemotingUtils.ReadBoolean(r, ref pos);
                o.SetUseFlacCompression(x);
            }
            break;
        case 219:
            {
                var x = RemotingUtils.ReadInteger(r, ref pos);
                o.SetBrightness(x);
            }
            break;
        case 220:
            {
                // The lambda runs when Enable completes. On success, its value is encoded by the
                // context into a fresh MemoryStream, and those bytes become the call result.
                o.Enable(
                    (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (var ms2 = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, ms2, false);
                                // ToArray copies the buffer before the using block disposes the
                                // stream.
                                cb_result(new Base.Result<byte[]>(ms2.ToArray()));
                            }
                        }
                        else
                        {
                            // On failure, the original result is wrapped in a byte[] result
                            // instead of a value being encoded.
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
            }
            break;
        case 221:
            {
                o.Disable(
                    (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            // A successful Disable carries no value, so it is answered with
                            // RemotingUtils.EmptyBytes.
                            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                        }
                        else
                        {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
            }
            break;
        // Ids 222 and 223 both call BeginSetup: 222 passes no argument, while 223 first decodes a
        // BeginSetupParameters object from r. The cast to AudioDevice binds the call to the
        // BeginSetup declared on that base type.
        case 222:
            {
                ((Zalsabex.Broker.Api.AudioDevice)o).BeginSetup(
                    (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (var ms2 = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, ms2, false);
                                cb_result(new Base.Result<byte[]>(ms2.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
            }
            break;
        case 223:
            {
                // GetObject advances pos past the encoded object. The cast throws if the decoded
                // object is of another type.
                var x = (Zalsabex.Broker.Api.BeginSetupParameters)_cx.GetObject(r, ref pos);
                ((Zalsabex.Broker.Api.AudioDevice)o).BeginSetup(
                    x,
                    (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (var ms2 = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, ms2, false);
                                cb_result(new Base.Result<byte[]>(ms2.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
            }
            break;

        default:
            // An id with no case here is rejected, including ids handled only by the other
            // adapter, such as 206.
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Uses the same scheme for the device type with fewer properties: tags 1 to 10 and method ids 206
/// to 208.
/// </summary>
public class Eldelin_Broker_Api_HQPlayerAudioDevice_Adapter
: ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_HQPlayerAudioDevice_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Like the first adapter's Create, this builds a new proxy per call with no caching.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props,
        object obj,
        bool initial,
        byte[] r,
        ref int pos)
    {
        // The cast throws InvalidCastException unless obj is this adapter's proxy type, and pos
        // advances by whatever the proxy reads.
        Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy proxy =
            (Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy)obj;

        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Uses the same tag-value layout as the first adapter but its own tag numbers, so Name is tag
    /// 8 here rather than 40. Bytes from one adapter can't be read with the other's numbering.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var o = (Zalsabex.Broker.Api.HQPlayerAudioDevice)obj;

        if (o.Hostname != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.Hostname, stream);
        }

        if (o.Endpoint != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.Endpoint, stream, false);
        }

        if (o.CommonConfig != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.CommonConfig, stream, false);
        }

        if (o.Product != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(o.Product, stream, false);
        }

        if (o.ProductState != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(o.ProductState, stream);
        }

        if (o.BridgedProduct != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(o.BridgedProduct, stream, false);
        }

        if (o.BridgedProductState != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(o.BridgedProductState, stream);
        }

        if (o.Name != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(o.Name, stream);
        }

        if (o.BridgedDeviceName != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(o.BridgedDeviceName, stream);
        }

        // As in the first adapter, an EndpointType whose underlying value is 0 is left out.
        if (o.EndpointType != 0)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger((int)o.EndpointType, stream);
        }

        // With no property set, the output is just this tag 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Handles three ids: 206 calls Remove and answers with empty bytes on success, while 207 and
    /// 208 match the first adapter's no-argument and parameterised BeginSetup pair.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var o = (Zalsabex.Broker.Api.HQPlayerAudioDevice)obj;

        switch (methodid)
        {
        case 206:
            {
                o.Remove(
                    (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                        }
                        else
                        {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
            }
            break;
        case 207:
            {
                ((Zalsabex.Broker.Api.AudioDevice)o).BeginSetup(
                    (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (var ms2 = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, ms2, false);
                                cb_result(new Base.Result<byte[]>(ms2.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
            }
            break;
        case 208:
            {
                // The argument is decoded before BeginSetup runs, so an exception from GetObject
                // or the cast leaves Call without cb_result being invoked.
                var x = (Zalsabex.Broker.Api.BeginSetupParameters)_cx.GetObject(r, ref pos);
                ((Zalsabex.Broker.Api.AudioDevice)o).BeginSetup(
                    x,
                    (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (var ms2 = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, ms2, false);
                                cb_result(new Base.Result<byte[]>(ms2.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
            }
            break;

        default:
            // Any other id throws, as in the first adapter's default case.
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
