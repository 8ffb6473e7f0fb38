/*
 * Maps an AirPlay audio device between the broker's remoting layer and the wire. Create and
 * Populate act on the client-side Eldelin_Broker_Api_AirPlayAudioDevice_Proxy. Serialize and Call
 * act on the server's AirPlayAudioDevice. Serialize writes its fields, and Call decodes arguments
 * from r starting at pos, starts the matching device method, and reports the outcome as bytes
 * through cb_result. All primitive encoding goes through RemotingUtils, and nested objects and
 * results go through the shared context _cx.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Server-side adapter for an AirPlay audio device. It follows the same wire rules as the GALVELIN
/// adapter, but uses its own tag numbers and method ids 300 to 305.
/// </summary>
public class Zalsabex_Broker_Api_AirPlayAudioDevice_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context given at construction. Create hands it to each new proxy, and Serialize and
    /// Call use it to write nested objects and results and to read object arguments.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_AirPlayAudioDevice_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// A new proxy is built on every call; no existing proxy for the same oid is looked up or
    /// reused.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AirPlayAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException when obj is not the AirPlay proxy. pos is passed by
        // ref, so the caller resumes wherever the proxy's own reading stops.
        Eldelin_Broker_Api_AirPlayAudioDevice_Proxy proxy = (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Fields are sent as tag/value pairs ending with tag 0, and any field at its default is
    /// omitted. The tags here differ from the GALVELIN adapter's; for example, IsEnabled is tag 8 here
    /// but tag 6 there.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.AirPlayAudioDevice impl = (Zalsabex.Broker.Api.AirPlayAudioDevice)obj;
        // A device whose strings are all null, whose flags are all false and whose EndpointType is
        // 0 produces only the closing tag 0. Tags go out in ascending order, 1 through 19.
        if (impl.AirPlayDeviceId != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(impl.AirPlayDeviceId, stream);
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
        if (impl.AirPlayVersion != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(impl.AirPlayVersion, stream);
        }
        // A boolean is written only when true, so the value after tag 6 is always true. The reader
        // learns of a false flag only from the tag being absent.
        if (impl.RequiresPassword) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(impl.RequiresPassword, stream);
        }
        if (impl.RequiresVerification) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(impl.RequiresVerification, stream);
        }
        if (impl.IsEnabled) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(impl.IsEnabled, stream);
        }
        if (impl.Endpoint != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(impl.Endpoint, stream, false);
        }
        if (impl.CommonConfig != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(impl.CommonConfig, stream, false);
        }
        if (impl.SupportsDisableVolume) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(impl.SupportsDisableVolume, stream);
        }
        if (impl.DisableVolume) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(impl.DisableVolume, stream);
        }
        if (impl.Product != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(impl.Product, stream, false);
        }
        if (impl.ProductState != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteString(impl.ProductState, stream);
        }
        if (impl.BridgedProduct != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(impl.BridgedProduct, stream, false);
        }
        if (impl.BridgedProductState != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteString(impl.BridgedProductState, stream);
        }
        if (impl.Name != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteString(impl.Name, stream);
        }
        if (impl.BridgedDeviceName != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteString(impl.BridgedDeviceName, stream);
        }
        // EndpointType is cast and compared with 0, so an enum member whose value is 0 counts as
        // the default and is left out.
        if (impl.EndpointType != 0) {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteInteger((int)impl.EndpointType, stream);
        }
        // The closing tag 0 ends the field list, which is why field tags start at 1.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Arguments are read from r in a fixed order per id, and pos advances past each one. The
    /// outcome reaches the caller only through cb_result, and the device method may call it later.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.AirPlayAudioDevice impl = (Zalsabex.Broker.Api.AirPlayAudioDevice)obj;
        // Any id outside 300 to 305 falls to the default branch and throws, and cb_result is not
        // called.
        switch (methodid) {
        case 300:
            string password = RemotingUtils.ReadString(r, ref pos);
            // On success, result.Value is written with _cx.PutObject into a temporary MemoryStream
            // and those bytes are sent. On failure, the failed result is handed to the
            // Result<byte[]> constructor, so no value bytes are produced.
            impl.Enable(password, result => {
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
        case 301:
            impl.Disable(result => {
                if (result.IsSuccess) {
                    // Success carries no value, so RemotingUtils.EmptyBytes is sent in place of an
                    // encoded object.
                    cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    return;
                }
                cb_result.Invoke(new Base.Result<byte[]>(result));
            });
            break;
        case 302:
            bool disable = RemotingUtils.ReadBoolean(r, ref pos);
            // SetDisableVolume is called directly with the decoded flag, and this branch does not
            // invoke cb_result.
            impl.SetDisableVolume(disable);
            break;
        case 303:
            impl.StartPin(result => {
                if (result.IsSuccess) {
                    byte[] bytes = null;
                    using (MemoryStream ms = new MemoryStream()) {
                        // StartPin yields a bool, which is written with WriteBoolean rather than
                        // PutObject.
                        RemotingUtils.WriteBoolean(result.Value, ms);
                        bytes = ms.ToArray();
                    }
                    cb_result.Invoke(new Base.Result<byte[]>(bytes));
                    return;
                }
                cb_result.Invoke(new Base.Result<byte[]>(result));
            });
            break;
        case 304:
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
        case 305:
            // Unlike 304, this overload first reads a BeginSetupParameters object from r at pos.
            // The cast throws if the decoded object is of another type.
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
            // The name is fully qualified because System, which is also imported, has its own
            // MissingMethodException, and the short name would be ambiguous.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
