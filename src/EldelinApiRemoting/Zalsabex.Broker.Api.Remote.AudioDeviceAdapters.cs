/*
 * Adapts three broker API types for remote calls through a shared IRemotingContext. For each type,
 * Create wraps an object id in a proxy, and Populate hands incoming bytes to that proxy. Serialize
 * writes a real instance's fields to a stream, and Call turns a numeric method id plus encoded
 * arguments into a call on the real object. Serialize emits each non-default field as a flex-int
 * tag followed by its value, then a 0 tag to end the instance. Call reports results through a
 * byte-array result callback and serializes returned objects through the context.
 * MissingMethodException is aliased to the remoting library's type, not System's.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

/** Provides the adapter for marshalling aspects of instances of *AudioDeviceVolumeControl* in a form suitable for remote
 * calls. Note that there is one adapter but (potentially) multiple proxies. */
public class Eldelin_Broker_Api_AudioDeviceVolumeControl_Adapter : ITypeAdapter
{
    /// <summary>
    /// Every proxy this adapter creates gets this same context, which is also used to read and
    /// write nested objects.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AudioDeviceVolumeControl_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Each call returns a new proxy, so one adapter instance can back many proxies, one per object
    /// id.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudioDeviceVolumeControl_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException unless obj is this adapter's proxy type, as
        // produced by Create. pos is passed by reference so the proxy's reads share the caller's
        // position in r.
        Eldelin_Broker_Api_AudioDeviceVolumeControl_Proxy h = (Eldelin_Broker_Api_AudioDeviceVolumeControl_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        // Unlike Populate, this casts to the API type rather than the proxy, so any
        // AudioDeviceVolumeControl instance can be written.
        AudioDeviceVolumeControl h = (AudioDeviceVolumeControl)obj;
        // Tags 1 to 6 identify the fields, and a null field is left out entirely. An instance with
        // only DisplayName set writes tag 4, the string, then the 0 marker.
        if (h.Type != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(h.Type, stream); }
        if (h.DeviceType != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(h.DeviceType, stream); }
        if (h.DeviceUniqueId != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(h.DeviceUniqueId, stream); }
        if (h.DisplayName != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(h.DisplayName, stream); }
        if (h.ExtensionDisplayName != null) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteString(h.ExtensionDisplayName, stream); }
        if (h.ExtensionPublisher != null) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteString(h.ExtensionPublisher, stream); }
        // Tag 0 is reserved for this marker, which is why field tags start at 1.
        RemotingUtils.WriteFlexInt(0, stream); // End of instance marker.
    }

    /// <summary>
    /// No per-object setup or teardown is done for this type, here or in the other two adapters.
    /// </summary>
    public void Bind(object obj){}

    public void Unbind(object obj){}

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // This type has no callable methods. The cast still throws first for an object of the
        // wrong type, and every method id then throws.
        AudioDeviceVolumeControl h = (AudioDeviceVolumeControl)obj;
        throw new MissingMethodException("unknown method id: " + methodid);
    }
}

/** Provides the adapter for marshalling aspects of instances of *AudioDevice* in a form suitable for remote calls. Note
 * that there is one adapter but (potentially) multiple proxies. */
public class Eldelin_Broker_Api_AudioDevice_Adapter : ITypeAdapter
{
    /// <summary>
    /// Same role as in the volume-control adapter: one context shared by all proxies built here.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AudioDevice_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudioDevice_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast requires obj to be the AudioDevice proxy type, not just any AudioDevice.
        Eldelin_Broker_Api_AudioDevice_Proxy h = (Eldelin_Broker_Api_AudioDevice_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        AudioDevice h = (AudioDevice)obj;
        // Product and BridgedProduct are objects, so they are written through the context rather
        // than as strings.
        if (h.Product != null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(h.Product, stream); }
        if (h.ProductState != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(h.ProductState, stream); }
        if (h.BridgedProduct != null) { RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(h.BridgedProduct, stream); }
        if (h.BridgedProductState != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(h.BridgedProductState, stream); }
        if (h.Name != null) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteString(h.Name, stream); }
        if (h.BridgedDeviceName != null) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteString(h.BridgedDeviceName, stream); }
        // EndpointType is sent as an int and omitted when its numeric value is 0. A value of 3
        // writes tag 7, then integer 3.
        if (h.EndpointType != 0) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteInteger((int)h.EndpointType, stream); }
        RemotingUtils.WriteFlexInt(0, stream); // End of instance marker.
    }

    public void Bind(object obj){}

    public void Unbind(object obj){}

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        AudioDevice h = (AudioDevice)obj;
        // Method ids are fixed per adapter. The same two BeginSetup overloads are 243 and 244 here
        // but 241 and 242 on the Songcast adapter.
        switch (methodid)
        {
            case 243: // BeginSetup0
                {
                    // This is the overload without parameters. The reply reaches cb_result
                    // whenever BeginSetup invokes this delegate.
                    h.BeginSetup(delegate(Result<AudioDeviceSetup> result)
                    {
                        if (result.IsSuccess)
                        {
                            // On success the AudioDeviceSetup is serialized into a fresh buffer,
                            // and ToArray copies its bytes out before the stream is disposed.
                            using (var ms = new MemoryStream())
                            {
                                _cx.PutObject(result.Value, ms);
                                cb_result(new Result<byte[]>(ms.ToArray()));
                            }
                        }
                        else
                        {
                            // A failure is forwarded by wrapping the original result, so no
                            // payload is written.
                            cb_result(new Result<byte[]>(result));
                        }
                    });
                }
                break;

            case 244: // BeginSetup
                {
                    // The single argument is decoded from r at pos. The cast throws if the decoded
                    // object is not a BeginSetupParameters.
                    BeginSetupParameters a0 = (BeginSetupParameters)_cx.GetObject(r, ref pos);
                    h.BeginSetup(
                        a0,
                        delegate(Result<AudioDeviceSetup> result)
                        {
                            if (result.IsSuccess)
                            {
                                using (var ms = new MemoryStream())
                                {
                                    _cx.PutObject(result.Value, ms);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else
                            {
                                cb_result(new Result<byte[]>(result));
                            }
                        });
                }
                break;

            default:
                // Any id not listed above, including ids handled by the other adapters, is
                // rejected here.
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/** Provides the adapter for marshalling aspects of instances of *SongcastDirectAudioDevice* in a form suitable for
 * remote calls. Note that there is one adapter but (potentially) multiple proxies. */
public class Eldelin_Broker_Api_SongcastDirectAudioDevice_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SongcastDirectAudioDevice_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_SongcastDirectAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast requires the Songcast proxy type; the other two proxy types fail here.
        Eldelin_Broker_Api_SongcastDirectAudioDevice_Proxy h = (Eldelin_Broker_Api_SongcastDirectAudioDevice_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        SongcastDirectAudioDevice h = (SongcastDirectAudioDevice)obj;
        // Own fields use tags 1 to 14, and the inherited AudioDevice fields follow as 15 to 21.
        // Tags therefore only have meaning per type and are not shared with the AudioDevice
        // adapter.
        if (h.IPAddress != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(h.IPAddress, stream); }
        if (h.Vendor != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(h.Vendor, stream); }
        if (h.Model != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(h.Model, stream); }
        if (h.RoomName != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(h.RoomName, stream); }
        if (h.Serial != null) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteString(h.Serial, stream); }
        if (h.ConfigUrl != null) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteString(h.ConfigUrl, stream); }
        if (h.Version != null) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteString(h.Version, stream); }
        // Booleans are written only when true and doubles only when nonzero. IsEnabled false or
        // ResyncDelay 0.0 adds nothing to the stream.
        if (h.IsEnabled != false) { RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteBoolean(h.IsEnabled, stream); }
        if (h.Endpoint != null) { RemotingUtils.WriteFlexInt(9, stream); _cx.PutObject(h.Endpoint, stream); }
        if (h.CommonConfig != null) { RemotingUtils.WriteFlexInt(10, stream); _cx.PutObject(h.CommonConfig, stream); }
        if (h.SupportsDisableVolume != false) { RemotingUtils.WriteFlexInt(11, stream); RemotingUtils.WriteBoolean(h.SupportsDisableVolume, stream); }
        if (h.DisableVolume != false) { RemotingUtils.WriteFlexInt(12, stream); RemotingUtils.WriteBoolean(h.DisableVolume, stream); }
        if (h.SupportsResyncDelay != false) { RemotingUtils.WriteFlexInt(13, stream); RemotingUtils.WriteBoolean(h.SupportsResyncDelay, stream); }
        // ResyncDelay is written with WriteDouble, matching the ReadDouble used for SetResyncDelay
        // in Call.
        if (h.ResyncDelay != 0) { RemotingUtils.WriteFlexInt(14, stream); RemotingUtils.WriteDouble(h.ResyncDelay, stream); }
        // The cast reads the members as declared on AudioDevice. Name, for instance, goes out as
        // tag 19 here but as tag 5 from the AudioDevice adapter.
        if (((AudioDevice)h).Product != null) { RemotingUtils.WriteFlexInt(15, stream); _cx.PutObject(((AudioDevice)h).Product, stream); }
        if (((AudioDevice)h).ProductState != null) { RemotingUtils.WriteFlexInt(16, stream); RemotingUtils.WriteString(((AudioDevice)h).ProductState, stream); }
        if (((AudioDevice)h).BridgedProduct != null) { RemotingUtils.WriteFlexInt(17, stream); _cx.PutObject(((AudioDevice)h).BridgedProduct, stream); }
        if (((AudioDevice)h).BridgedProductState != null) { RemotingUtils.WriteFlexInt(18, stream); RemotingUtils.WriteString(((AudioDevice)h).BridgedProductState, stream); }
        if (((AudioDevice)h).Name != null) { RemotingUtils.WriteFlexInt(19, stream); RemotingUtils.WriteString(((AudioDevice)h).Name, stream); }
        if (((AudioDevice)h).BridgedDeviceName != null) { RemotingUtils.WriteFlexInt(20, stream); RemotingUtils.WriteString(((AudioDevice)h).BridgedDeviceName, stream); }
        if (((AudioDevice)h).EndpointType != 0) { RemotingUtils.WriteFlexInt(21, stream); RemotingUtils.WriteInteger((int)((AudioDevice)h).EndpointType, stream); }
        RemotingUtils.WriteFlexInt(0, stream); // End of instance marker.
    }

    public void Bind(object obj){}

    public void Unbind(object obj){}

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        SongcastDirectAudioDevice h = (SongcastDirectAudioDevice)obj;
        // Ids 237 to 240 are this type's own methods, and 241 and 242 reach the inherited
        // BeginSetup overloads.
        switch (methodid)
        {
            case 237: // Enable
                {
                    // The Endpoint result is serialized through the context, like the other object
                    // results.
                    h.Enable(delegate(Result<Endpoint> result)
                    {
                        if (result.IsSuccess)
                        {
                            using (var ms = new MemoryStream())
                            {
                                _cx.PutObject(result.Value, ms);
                                cb_result(new Result<byte[]>(ms.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    });
                }
                break;

            case 238: // Disable
                {
                    h.Disable(delegate(Result result)
                    {
                        if (result.IsSuccess)
                        {
                            // Disable yields no value, so success is reported with
                            // RemotingUtils.EmptyBytes rather than a serialized object.
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    });
                }
                break;

            case 239: // SetDisableVolume
                {
                    // The boolean argument is decoded from r at pos and the setter is called
                    // directly, with no result delegate.
                    bool a0 = RemotingUtils.ReadBoolean(r, ref pos);
                    h.SetDisableVolume(a0);
                }
                break;

            case 240: // SetResyncDelay
                {
                    // Same pattern as SetDisableVolume, with a double argument.
                    double a0 = RemotingUtils.ReadDouble(r, ref pos);
                    h.SetResyncDelay(a0);
                }
                break;

            // The inherited BeginSetup is reached by casting to AudioDevice and is dispatched as
            // in the AudioDevice adapter, but under ids 241 and 242.
            case 241: // BeginSetup0
                {
                    ((Zalsabex.Broker.Api.AudioDevice)h).BeginSetup(delegate(Result<AudioDeviceSetup> result)
                    {
                        if (result.IsSuccess)
                        {
                            using (var ms = new MemoryStream())
                            {
                                _cx.PutObject(result.Value, ms);
                                cb_result(new Result<byte[]>(ms.ToArray()));
                            }
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    });
                }
                break;

            case 242: // BeginSetup
                {
                    // The argument decoding matches the AudioDevice adapter's id 244. Only the id
                    // differs.
                    BeginSetupParameters a0 = (BeginSetupParameters)_cx.GetObject(r, ref pos);
                    ((Zalsabex.Broker.Api.AudioDevice)h).BeginSetup(
                        a0,
                        delegate(Result<AudioDeviceSetup> result)
                        {
                            if (result.IsSuccess)
                            {
                                using (var ms = new MemoryStream())
                                {
                                    _cx.PutObject(result.Value, ms);
                                    cb_result(new Result<byte[]>(ms.ToArray()));
                                }
                            }
                            else
                            {
                                cb_result(new Result<byte[]>(result));
                            }
                        });
                }
                break;

            default:
                // Ids 243 and 244 are rejected here even though they name the same BeginSetup
                // calls on the AudioDevice adapter.
                throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
