/*
 * Carries a WelratraAudioDevice across the remoting layer in both directions. Create and Populate
 * build the client-side proxy for a remote object id and then fill it from incoming property
 * bytes, Serialize writes a local instance as tag and value pairs, and Call decodes a method id
 * and its arguments from r and runs the matching method on the local instance. Replies leave
 * through cb_result as byte arrays. The remoting context _cx is the only state held, and it
 * encodes every nested object and result.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for WelratraAudioDevice: it serialises the speaker's fields and dispatches enable, disable,
/// volume and setup calls.
/// </summary>
public class Eldelin_Broker_Api_WelratraAudioDevice_Adapter : ITypeAdapter
{
    /// <summary>
    /// Used on every path: handed to each proxy by Create, used by Serialize for nested objects,
    /// and used by Call to read arguments and write results.
    /// </summary>
    private readonly IRemotingContext
        _cx;

    /// <summary>
    /// The context is stored without a null check, so a null value fails only when another method
    /// first uses it.
    /// </summary>
    public Eldelin_Broker_Api_WelratraAudioDevice_Adapter(IRemotingContext cx)
    {
        _cx
            = cx;
    }

    public object Create(long oid)
    {
        // At this point the proxy holds only the context and oid; its fields arrive later through
        // Populate.
        return new Eldelin_Broker_Api_WelratraAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException unless obj is a proxy of this type, such as one
        // made by Create.
        Eldelin_Broker_Api_WelratraAudioDevice_Proxy
            proxy = (Eldelin_Broker_Api_WelratraAudioDevice_Proxy)obj;
        // pos is passed by reference, so the bytes the proxy consumes advance the caller's cursor
        // and leave pos at whatever follows in r.
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags are numbered separately for this type, from 1 to 16, with 0 as the terminator. They do
    /// not match the RAAT device tags.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        // Serialize works on the local WelratraAudioDevice, not on the proxy, and the cast throws
        // for any other type.
        WelratraAudioDevice instance = (WelratraAudioDevice)obj;

        // A null string writes neither tag nor value, so the reader sees the field as absent
        // rather than as an explicit null.
        if (instance.WelratraDeviceId != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(instance.WelratraDeviceId, stream);
        }

        if (instance.IPAddress != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(instance.IPAddress, stream);
        }

        if (instance.Model != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(instance.Model, stream);
        }

        if (instance.Version != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(instance.Version, stream);
        }

        // Only true is written, so the value after tag 5 is always true, and false produces no
        // bytes at all.
        if (instance.IsEnabled == true)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(instance.IsEnabled, stream);
        }

        if (instance.Endpoint != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            // Nested objects are handed to the context to encode, with the same false flag that
            // every object field here uses.
            _cx.PutObject(instance.Endpoint, stream, false);
        }

        if (instance.CommonConfig != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(instance.CommonConfig, stream, false);
        }

        // Both volume flags are written only when true, so a missing tag means false.
        if (instance.SupportsDisableVolume == true)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(instance.SupportsDisableVolume, stream);
        }

        if (instance.DisableVolume == true)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(instance.DisableVolume, stream);
        }

        if (instance.Product != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(instance.Product, stream, false);
        }

        if (instance.ProductState != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteString(instance.ProductState, stream);
        }

        if (instance.BridgedProduct != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(instance.BridgedProduct, stream, false);
        }

        if (instance.BridgedProductState != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteString(instance.BridgedProductState, stream);
        }

        if (instance.Name != null)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteString(instance.Name, stream);
        }

        if (instance.BridgedDeviceName != null)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteString(instance.BridgedDeviceName, stream);
        }

        // The endpoint type is sent as an int and left out when it is zero.
        if ((int)instance.EndpointType != 0)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteInteger((int)instance.EndpointType, stream);
        }

        // Tag 0 is written even when every field was skipped, so the smallest output is this
        // single terminator.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind do no per-object work for this type and leave the instance untouched.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Each case reads its arguments from r at pos in the order shown, and a reply, when there is
    /// one, goes out through cb_result whenever the instance invokes its callback.
    /// </summary>
    public void Call
        (object obj
        ,int methodid,
         byte[] r, ref int pos,
        ResultCallback<byte[]> cb_result)
    {
        WelratraAudioDevice instance = (WelratraAudioDevice)obj;
        // An id not listed below reaches the default case and throws instead of replying.
        switch (methodid)
        {
            // Ids 303 to 307 are this type's part of the method id space, and the RAAT types use
            // 308 to 316.
            case 303:
                {
                    instance.Enable(
                            (Result<Endpoint> result) =>
                            {
                                // On success the returned Endpoint is encoded into a fresh
                                // MemoryStream and its bytes become the reply; on failure the
                                // failed result is wrapped, so the error reaches the client with
                                // no payload.
                                if (result.IsSuccess)
                                {
                                    // ToArray copies the bytes out before the using block disposes
                                    // the stream.
                                    using (MemoryStream s = new MemoryStream())
                                    {
                                        _cx.PutObject(result.Value, s, false);
                                        cb_result(new Result<byte[]>(s.ToArray()));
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
            case 304:
                {
                    instance.Disable(
                            (Result result) =>
                            {
                                if (result.IsSuccess)
                                {
                                    // Disable returns no value, so success replies with an empty
                                    // byte array rather than sending nothing.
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
            case 305:
                {
                    // The boolean argument has to be read before the call because it moves pos.
                    bool disable
                        = RemotingUtils.ReadBoolean(r, ref pos);
                    // Unlike the other cases, this one never calls cb_result, so the client gets
                    // no reply from this path.
                    instance.SetDisableVolume(disable);
                    break;
                }
            case 306:
                {
                    // Id 306 reads nothing from r and calls the overload without parameters; its
                    // reply is built the same way as Enable's.
                    instance.BeginSetup(
                            (Result<AudioDeviceSetup> result) =>
                            {
                                if (result.IsSuccess)
                                {
                                    using (MemoryStream s = new MemoryStream())
                                    {
                                        _cx.PutObject(result.Value, s, false);
                                        cb_result(new Result<byte[]>(s.ToArray()));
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
            // This overload reads a BeginSetupParameters object from r, and any other payload type
            // throws on the cast.
            case 307:
                {
                    // GetObject decodes the parameters object and moves pos past it.
                    BeginSetupParameters setups
                        = (BeginSetupParameters)_cx.GetObject(r, ref pos);
                    instance.BeginSetup
                        (setups,
                            (Result<AudioDeviceSetup> result) =>
                            {
                                if (result.IsSuccess)
                                {
                                    using (MemoryStream s = new MemoryStream())
                                    {
                                        _cx.PutObject(result.Value, s, false);
                                        cb_result(new Result<byte[]>(s.ToArray()));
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
                // The type is fully qualified because System also defines a MissingMethodException
                // and both namespaces are imported.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
