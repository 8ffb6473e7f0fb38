/*
 * Connects RaatAudioDevice objects to the remoting layer. Create builds a proxy for a remote
 * object id, and Populate passes incoming property bytes to that proxy. Serialize writes a local
 * device's state as tagged fields, and Call maps a numeric method id to the matching device
 * method, decoding arguments from the request buffer and returning any asynchronous result through
 * a callback. Every path that handles nested objects uses the one IRemotingContext given to the
 * constructor. Serialize and Call cast obj to RaatAudioDevice while Populate casts it to the proxy
 * type, so callers must pass the matching kind of object.
 */
#pragma warning disable 108

using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

using Zalsabex.Broker.Api;

public class Zalsabex_Broker_Api_RaatAudioDevice_Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared remoting context used to create proxies and to read and write nested objects; it is
    /// the adapter's only state.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_RaatAudioDevice_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // The proxy keeps the context and the object id, so later reads and calls on it can refer
        // back to the remote device.
        return new Eldelin_Broker_Api_RaatAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // A direct cast, so passing anything other than the proxy type throws InvalidCastException
        // before any bytes are read.
        var o = (Eldelin_Broker_Api_RaatAudioDevice_Proxy)obj;
        // The proxy reads from r starting at pos and moves pos forward through the ref parameter,
        // so the caller's position continues after this object's data.
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        // Writes a series of tag/value pairs and ends with tag 0. A field is skipped when it holds
        // its default: null, 0 or false. For example, a device whose only set values are Name "A"
        // and Port 0 produces tag 38, the string "A", then tag 0.
        var o = (RaatAudioDevice)obj;
        // Each tag number identifies one field, so renumbering or reusing a tag changes what the
        // stream means.
        if (o.RaatUniqueId != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(o.RaatUniqueId, stream);
        }
        if (o.IPAddress != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(o.IPAddress, stream);
        }
        // A port of 0 is treated as absent and is not written.
        if (o.Port != 0)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(o.Port, stream);
        }
        if (o.Vendor != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(o.Vendor, stream);
        }
        if (o.Model != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(o.Model, stream);
        }
        if (o.OutputName != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(o.OutputName, stream);
        }
        if (o.Serial != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(o.Serial, stream);
        }
        if (o.VendorModel != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(o.VendorModel, stream);
        }
        if (o.RaatVersion != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(o.RaatVersion, stream);
        }
        if (o.Version != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteString(o.Version, stream);
        }
        if (o.ConfigUrl != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteString(o.ConfigUrl, stream);
        }
        // Booleans are written only when true, so a false value and an absent value look the same
        // in the stream.
        if (o.IsEnabled)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(o.IsEnabled, stream);
        }
        if (o.Endpoint != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            // Nested objects are written through the context rather than inline, unlike the plain
            // string and number fields.
            _cx.PutObject(o.Endpoint, stream, false);
        }
        if (o.IsNotCertified)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(o.IsNotCertified, stream);
        }
        if (o.SupportsForceExit)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteBoolean(o.SupportsForceExit, stream);
        }
        if (o.SupportsResyncDelay)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteBoolean(o.SupportsResyncDelay, stream);
        }
        // Doubles are compared with exact zero, so any nonzero delay, however small, is written.
        if (o.ResyncDelay != 0)
        {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteDouble(o.ResyncDelay, stream);
        }
        if (o.SupportsDisableVolume)
        {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteBoolean(o.SupportsDisableVolume, stream);
        }
        if (o.DisableVolume)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteBoolean(o.DisableVolume, stream);
        }
        if (o.SupportsMaxBitsPerSample)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteBoolean(o.SupportsMaxBitsPerSample, stream);
        }
        if (o.SupportedMaxBitsPerSample != null)
        {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(o.SupportedMaxBitsPerSample, stream, false);
        }
        // Only null is checked for optional integers, so a value of 0 is still written under its
        // tag, unlike the plain integer fields.
        if (o.MaxBitsPerSample != null)
        {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteOptionalInteger(o.MaxBitsPerSample, stream);
        }
        if (o.SupportsMaxSampleRateMultiplier)
        {
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteBoolean(o.SupportsMaxSampleRateMultiplier, stream);
        }
        if (o.SupportedMaxSampleRateMultipliers != null)
        {
            RemotingUtils.WriteFlexInt(24, stream);
            _cx.PutObject(o.SupportedMaxSampleRateMultipliers, stream, false);
        }
        if (o.MaxSampleRateMultiplier != null)
        {
            RemotingUtils.WriteFlexInt(25, stream);
            RemotingUtils.WriteOptionalInteger(o.MaxSampleRateMultiplier, stream);
        }
        if (o.SupportsMaxDsdSampleRateMultiplier)
        {
            RemotingUtils.WriteFlexInt(26, stream);
            RemotingUtils.WriteBoolean(o.SupportsMaxDsdSampleRateMultiplier, stream);
        }
        if (o.SupportedMaxDsdSampleRateMultipliers != null)
        {
            RemotingUtils.WriteFlexInt(27, stream);
            _cx.PutObject(o.SupportedMaxDsdSampleRateMultipliers, stream, false);
        }
        if (o.MaxDsdSampleRateMultiplier != null)
        {
            RemotingUtils.WriteFlexInt(28, stream);
            RemotingUtils.WriteOptionalInteger(o.MaxDsdSampleRateMultiplier, stream);
        }
        if (o.SupportsSyncAdjustment)
        {
            RemotingUtils.WriteFlexInt(29, stream);
            RemotingUtils.WriteBoolean(o.SupportsSyncAdjustment, stream);
        }
        if (o.SyncAdjustment != 0)
        {
            RemotingUtils.WriteFlexInt(30, stream);
            RemotingUtils.WriteDouble(o.SyncAdjustment, stream);
        }
        if (o.SupportsClockMasterPriority)
        {
            RemotingUtils.WriteFlexInt(31, stream);
            RemotingUtils.WriteBoolean(o.SupportsClockMasterPriority, stream);
        }
        if (o.ClockMasterPriority != null)
        {
            RemotingUtils.WriteFlexInt(32, stream);
            RemotingUtils.WriteOptionalInteger(o.ClockMasterPriority, stream);
        }
        if (o.CommonConfig != null)
        {
            RemotingUtils.WriteFlexInt(33, stream);
            _cx.PutObject(o.CommonConfig, stream, false);
        }
        if (o.Product != null)
        {
            RemotingUtils.WriteFlexInt(34, stream);
            _cx.PutObject(o.Product, stream, false);
        }
        if (o.ProductState != null)
        {
            RemotingUtils.WriteFlexInt(35, stream);
            RemotingUtils.WriteString(o.ProductState, stream);
        }
        if (o.BridgedProduct != null)
        {
            RemotingUtils.WriteFlexInt(36, stream);
            _cx.PutObject(o.BridgedProduct, stream, false);
        }
        if (o.BridgedProductState != null)
        {
            RemotingUtils.WriteFlexInt(37, stream);
            RemotingUtils.WriteString(o.BridgedProductState, stream);
        }
        if (o.Name != null)
        {
            RemotingUtils.WriteFlexInt(38, stream);
            RemotingUtils.WriteString(o.Name, stream);
        }
        if (o.BridgedDeviceName != null)
        {
            RemotingUtils.WriteFlexInt(39, stream);
            RemotingUtils.WriteString(o.BridgedDeviceName, stream);
        }
        // The enum is written as its int value, and its zero-valued member is skipped like the
        // other defaults.
        if (o.EndpointType != 0)
        {
            RemotingUtils.WriteFlexInt(40, stream);
            RemotingUtils.WriteInteger((int)o.EndpointType, stream);
        }
        // Terminating tag 0 marks the end of the field list, so 0 must never be used as a field
        // tag.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Nothing to do here, since the adapter keeps no per-object state.
    /// </summary>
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
        ResultCallback<byte[]> cb_result
    )
    {
        // Arguments are read from r at pos in declaration order, and each read moves pos forward.
        // Methods that return nothing (ForceExit and the setters) never invoke cb_result in this
        // code.
        var o = (RaatAudioDevice)obj;
        switch (methodid)
        {
            case 327: // ForceExit
                {
                    o.ForceExit();
                    break;
                }
            case 328: // Enable
                {
                    // The result arrives through a callback, so the reply is built whenever the
                    // device completes, not necessarily before Call returns.
                    o.Enable(result =>
                        {
                            if (result.IsSuccess)
                            {
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    // On success the returned value is written through the context
                                    // into a fresh MemoryStream, and its bytes become the reply
                                    // payload.
                                    _cx.PutObject(result.Value, stream, false);
                                    cb_result(new Result<byte[]>(stream.ToArray()));
                                }
                            }
                            else
                            {
                                // On failure the failed result is wrapped as a Result<byte[]>, so
                                // the caller receives the failure instead of a payload.
                                cb_result(new Result<byte[]>(result));
                            }
                        }
                    );
                    break;
                }
            case 329: // Disable
                {
                    o.Disable(result =>
                        {
                            if (result.IsSuccess)
                            {
                                // Disable returns no value, so success is reported with an empty
                                // byte array rather than a serialized object.
                                cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                            }
                            else
                            {
                                cb_result(new Result<byte[]>(result));
                            }
                        }
                    );
                    break;
                }
            case 330: // SetResyncDelay
                {
                    // The delay is read as a double and passed on without any range check in this
                    // code.
                    var delay = RemotingUtils.ReadDouble(r, ref pos);
                    o.SetResyncDelay(delay);
                    break;
                }
            case 331: // SetDisableVolume
                {
                    var disabled = RemotingUtils.ReadBoolean(r, ref pos);
                    o.SetDisableVolume(disabled);
                    break;
                }
            case 332: // SetMaxBitsPerSample
                {
                    // These setters read an optional integer, so the request can carry a null
                    // value as well as a number.
                    var bits_per_sample = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    o.SetMaxBitsPerSample(bits_per_sample);
                    break;
                }
            case 333: // SetMaxSampleRateMultiplier
                {
                    var multiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    o.SetMaxSampleRateMultiplier(multiplier);
                    break;
                }
            case 334: // SetMaxDsdSampleRateMultiplier
                {
                    var multiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    o.SetMaxDsdSampleRateMultiplier(multiplier);
                    break;
                }
            case 335: // SetSyncAdjustment
                {
                    var adjustment = RemotingUtils.ReadDouble(r, ref pos);
                    o.SetSyncAdjustment(adjustment);
                    break;
                }
            case 336: // SetClockMasterPriority
                {
                    var priority = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    o.SetClockMasterPriority(priority);
                    break;
                }
            case 337: // BeginSetup
                {
                    // Method ids 337 and 338 both reach BeginSetup: this one calls the overload
                    // without parameters, and the next one first reads a parameters object.
                    o.BeginSetup(result =>
                        {
                            if (result.IsSuccess)
                            {
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    _cx.PutObject(result.Value, stream, false);
                                    cb_result(new Result<byte[]>(stream.ToArray()));
                                }
                            }
                            else
                            {
                                cb_result(new Result<byte[]>(result));
                            }
                        }
                    );
                    break;
                }
            case 338: // BeginSetup
                {
                    // The object is read through the context and cast. A value of a different type
                    // throws InvalidCastException, while a null value passes the cast and is
                    // handed to BeginSetup unchanged.
                    var parameters = (BeginSetupParameters)_cx.GetObject(r, ref pos);
                    o.BeginSetup(parameters, result =>
                        {
                            if (result.IsSuccess)
                            {
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    _cx.PutObject(result.Value, stream, false);
                                    cb_result(new Result<byte[]>(stream.ToArray()));
                                }
                            }
                            else
                            {
                                cb_result(new Result<byte[]>(result));
                            }
                        }
                    );
                    break;
                }
            default:
                // Any id without a case throws the broker's own MissingMethodException (not
                // System.MissingMethodException), and cb_result is not invoked.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
