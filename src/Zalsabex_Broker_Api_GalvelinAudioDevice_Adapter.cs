/*
 * Adapts a GALVELIN audio device for the broker's remoting layer. Create and Populate act on the
 * client-side Eldelin_Broker_Api_GalvelinAudioDevice_Proxy, while Serialize and Call act on the
 * server's GalvelinAudioDevice. Serialize writes fields as ascending tag/value pairs closed by tag
 * 0. Call turns a method id and argument bytes into a device call whose outcome goes back as bytes
 * through cb_result. Compared with the AirPlay adapter it adds sample-rate and bits-per-sample
 * settings, which shifts every later tag, and its method ids run from 306 to 312.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Server-side adapter for a GALVELIN audio device: it creates client proxies, writes the device's
/// fields to the wire, and dispatches remote method calls by numeric id.
/// </summary>
public class Zalsabex_Broker_Api_GalvelinAudioDevice_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context given at construction. It is passed into each proxy and used to write
    /// nested objects and results and to read object arguments.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_GalvelinAudioDevice_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // Each call builds a new proxy for the given oid rather than returning an existing one.
        return new Eldelin_Broker_Api_GalvelinAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException if obj is not the GALVELIN proxy. pos is by ref, so
        // reading continues where the proxy leaves off.
        Eldelin_Broker_Api_GalvelinAudioDevice_Proxy proxy = (Eldelin_Broker_Api_GalvelinAudioDevice_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.GalvelinAudioDevice impl = (Zalsabex.Broker.Api.GalvelinAudioDevice)obj;
        // A field is written only when it is non-null, true, has a value or is non-zero. For
        // example, a device with only Name set and IsEnabled true sends tag 6 with true, then tag
        // 21 with the name, then tag 0.
        if (impl.GalvelinDeviceId != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(impl.GalvelinDeviceId, stream);
        }
        if (impl.IPAddress != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(impl.IPAddress, stream);
        }
        if (impl.Model != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(impl.Model, stream);
        }
        if (impl.Version != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(impl.Version, stream);
        }
        if (impl.Serial != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(impl.Serial, stream);
        }
        if (impl.IsEnabled) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(impl.IsEnabled, stream);
        }
        if (impl.Endpoint != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(impl.Endpoint, stream, false);
        }
        if (impl.CommonConfig != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(impl.CommonConfig, stream, false);
        }
        if (impl.SupportsDisableVolume) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(impl.SupportsDisableVolume, stream);
        }
        if (impl.DisableVolume) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(impl.DisableVolume, stream);
        }
        // The support flag, the list of supported values and the chosen value are three
        // independent fields (tags 11, 12 and 13). Each is omitted on its own default, so a chosen
        // value can be sent without the list.
        if (impl.SupportsMaxSampleRateMultiplier) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(impl.SupportsMaxSampleRateMultiplier, stream);
        }
        if (impl.SupportedMaxSampleRateMultipliers != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(impl.SupportedMaxSampleRateMultipliers, stream, false);
        }
        // This nullable is written only when it has a value, so WriteOptionalInteger here never
        // receives null even though it can encode one.
        if (impl.MaxSampleRateMultiplier.HasValue) {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteOptionalInteger(impl.MaxSampleRateMultiplier, stream);
        }
        if (impl.SupportsMaxBitsPerSample) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(impl.SupportsMaxBitsPerSample, stream);
        }
        if (impl.SupportedMaxBitsPerSample != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(impl.SupportedMaxBitsPerSample, stream, false);
        }
        if (impl.MaxBitsPerSample.HasValue) {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteOptionalInteger(impl.MaxBitsPerSample, stream);
        }
        if (impl.Product != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(impl.Product, stream, false);
        }
        if (impl.ProductState != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteString(impl.ProductState, stream);
        }
        if (impl.BridgedProduct != null) {
            RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(impl.BridgedProduct, stream, false);
        }
        if (impl.BridgedProductState != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteString(impl.BridgedProductState, stream);
        }
        if (impl.Name != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            RemotingUtils.WriteString(impl.Name, stream);
        }
        if (impl.BridgedDeviceName != null) {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteString(impl.BridgedDeviceName, stream);
        }
        // An EndpointType member whose numeric value is 0 is treated as the default and never
        // sent.
        if (impl.EndpointType != 0) {
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteInteger((int)impl.EndpointType, stream);
        }
        // Tag 0 closes the list, which is why field tags begin at 1.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Each id reads a fixed argument layout from r and advances pos past it. Results are reported
    /// only through cb_result, possibly after this method returns.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.GalvelinAudioDevice impl = (Zalsabex.Broker.Api.GalvelinAudioDevice)obj;
        switch (methodid) {
        case 306:
            // Unlike the AirPlay adapter's Enable, this one reads no password, so nothing is
            // consumed from r.
            impl.Enable(result => {
                if (result.IsSuccess) {
                    byte[] bytes = null;
                    using (MemoryStream ms = new MemoryStream()) {
                        _cx.PutObject(result.Value, ms, false);
                        bytes = ms.ToArray();
                    }
                    cb_result.Invoke(new Base.Result<byte[]>(bytes));
                    return;
                }
                // The failed result is passed to the Result<byte[]> constructor instead of being
                // encoded into bytes.
                cb_result.Invoke(new Base.Result<byte[]>(result));
            });
            break;
        case 307:
            impl.Disable(result => {
                if (result.IsSuccess) {
                    // Disable has no success value, so RemotingUtils.EmptyBytes stands in for a
                    // payload.
                    cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    return;
                }
                cb_result.Invoke(new Base.Result<byte[]>(result));
            });
            break;
        case 308:
            bool disable = RemotingUtils.ReadBoolean(r, ref pos);
            // The decoded flag goes straight to the device, and this branch does not call
            // cb_result.
            impl.SetDisableVolume(disable);
            break;
        case 309:
            // ReadOptionalInteger may yield null, which is passed to the setter unchanged; as with
            // 308 and 310, cb_result is not called.
            int? multiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
            impl.SetMaxSampleRateMultiplier(multiplier);
            break;
        case 310:
            int? bits = RemotingUtils.ReadOptionalInteger(r, ref pos);
            impl.SetMaxBitsPerSample(bits);
            break;
        case 311:
            // This is the overload with no arguments. Id 312 calls the overload that takes
            // BeginSetupParameters.
            impl.BeginSetup(result => {
                if (result.IsSuccess) {
                    byte[] bytes = null;
                    using (MemoryStream ms = new MemoryStream()) {
                        _cx.PutObject(result.Value, ms, false);
                        bytes = ms.ToArray();
                    }
                    cb_result.Invoke(new Base.Result<byte[]>(bytes));
                    return;
                }
                cb_result.Invoke(new Base.Result<byte[]>(result));
            });
            break;
        case 312:
            // The parameters object is decoded from r at pos through the context. The cast throws
            // if it decodes to another type.
            Zalsabex.Broker.Api.BeginSetupParameters cb = (Zalsabex.Broker.Api.BeginSetupParameters)_cx.GetObject(r, ref pos);
            impl.BeginSetup(cb, result => {
                if (result.IsSuccess) {
                    byte[] bytes = null;
                    using (MemoryStream ms = new MemoryStream()) {
                        _cx.PutObject(result.Value, ms, false);
                        bytes = ms.ToArray();
                    }
                    cb_result.Invoke(new Base.Result<byte[]>(bytes));
                    return;
                }
                cb_result.Invoke(new Base.Result<byte[]>(result));
            });
            break;
        default:
            // The name is fully qualified to avoid a clash with System.MissingMethodException,
            // since both namespaces are imported. Unknown ids throw without calling cb_result.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
