/*
 * Connects a RaatServerAudioDevice to the remoting layer. Create and Populate build and fill
 * client-side proxies for a remote object id. Serialize writes the instance's properties as a
 * stream of tagged fields. Call decodes an incoming invocation by method id and runs it on the
 * instance. Serialize writes each property as a flex-int tag followed by its value, skips any
 * property left at null, false or zero, and ends with tag 0. Call reads its arguments from the
 * request bytes at pos, invokes the instance method with a callback, and passes cb_result either
 * the encoded return value or the failed result. Nested objects on both paths go through the
 * shared remoting context.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Keeps no state for any one object, so a single adapter can handle any number of instances; each
/// method casts its object argument and throws InvalidCastException if it gets the wrong type.
/// </summary>
public class Eldelin_Broker_Api_RaatServerAudioDevice_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context used to write and read nested objects; the same context is handed to every
    /// proxy that Create builds.
    /// </summary>
    private readonly IRemotingContext
        _cx;

    public Eldelin_Broker_Api_RaatServerAudioDevice_Adapter(IRemotingContext cx)
    {
        _cx
            = cx;
    }

    /// <summary>
    /// Builds a proxy for the remote object id oid using the shared context; Populate fills in its
    /// properties.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RaatServerAudioDevice_Proxy(_cx, oid);
    }

    /// <summary>
    /// Delegates to the proxy's own Populate; pos is passed by reference so the proxy's reads can
    /// advance the caller's position in r.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_RaatServerAudioDevice_Proxy
            proxy = (Eldelin_Broker_Api_RaatServerAudioDevice_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes fields in tag order 1 to 24 and leaves out any field at its default, so a missing tag
    /// stands for that default; for example, an instance with only Name set writes tag 22, the
    /// string, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        RaatServerAudioDevice instance = (RaatServerAudioDevice)obj;

        // Object-valued properties go through the context's PutObject rather than a plain writer,
        // so nested remoted objects use the context's own encoding.
        if (instance.RaatServer != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(instance.RaatServer, stream, false);
        }

        if (instance.LocalUniqueId != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(instance.LocalUniqueId, stream);
        }

        if (instance.GlobalUniqueId != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(instance.GlobalUniqueId, stream);
        }

        if (instance.InterfaceName != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(instance.InterfaceName, stream);
        }

        if (instance.Vendor != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(instance.Vendor, stream);
        }

        if (instance.Type != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(instance.Type, stream);
        }

        // Boolean fields are written only when true, so a false value produces no tag and any
        // value that follows tag 7 is true.
        if (instance.IsSystemOutput == true)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(instance.IsSystemOutput, stream);
        }

        if (instance.IsUsbDevice == true)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(instance.IsUsbDevice, stream);
        }

        if (instance.IsEnabled == true)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(instance.IsEnabled, stream);
        }

        if (instance.IsConfigured == true)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(instance.IsConfigured, stream);
        }

        if (instance.Endpoint != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(instance.Endpoint, stream, false);
        }

        // This property uses the optional-GUID writer and is skipped when null.
        if (instance.PrivateToMachineId != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteOptionalGuid(instance.PrivateToMachineId, stream);
        }

        if (instance.Status != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteString(instance.Status, stream);
        }

        if (instance.ErrorMessage != null)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteString(instance.ErrorMessage, stream);
        }

        if (instance.IsSecondaryDriver == true)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteBoolean(instance.IsSecondaryDriver, stream);
        }

        // A zero config version is omitted, so version 0 and an absent tag 16 read the same.
        if (instance.ConfigVersion != 0)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteInteger(instance.ConfigVersion, stream);
        }

        if (instance.CommonConfig != null)
        {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(instance.CommonConfig, stream, false);
        }

        if (instance.Product != null)
        {
            RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(instance.Product, stream, false);
        }

        if (instance.ProductState != null)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteString(instance.ProductState, stream);
        }

        if (instance.BridgedProduct != null)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(instance.BridgedProduct, stream, false);
        }

        if (instance.BridgedProductState != null)
        {
            RemotingUtils.WriteFlexInt(21, stream);
            RemotingUtils.WriteString(instance.BridgedProductState, stream);
        }

        if (instance.Name != null)
        {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteString(instance.Name, stream);
        }

        if (instance.BridgedDeviceName != null)
        {
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteString(instance.BridgedDeviceName, stream);
        }

        // EndpointType is written as its underlying int, and the member with value 0 produces no
        // tag.
        if ((int)instance.EndpointType != 0)
        {
            RemotingUtils.WriteFlexInt(24, stream);
            RemotingUtils.WriteInteger((int)instance.EndpointType, stream);
        }

        // Tag 0 ends the field list; without it a reader could not tell where this object's fields
        // stop.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Runs method methodid on the instance, reading its arguments from r starting at pos; the
    /// outcome reaches cb_result from inside the instance method's callback, so the reply can
    /// arrive after Call has returned.
    /// </summary>
    public void Call
        (object obj
        ,int methodid,
         byte[] r, ref int pos,
        ResultCallback<byte[]> cb_result)
    {
        RaatServerAudioDevice instance = (RaatServerAudioDevice)obj;
        // This type handles method ids 309 to 316; any other id falls to the default branch.
        switch (methodid)
        {
            // Enable's Endpoint result is serialized with PutObject into a fresh MemoryStream, and
            // its bytes become the reply.
            case 309:
                {
                    instance.Enable(
                            (Result<Endpoint> result) =>
                            {
                                if (result.IsSuccess)
                                {
                                    using (MemoryStream s = new MemoryStream())
                                    {
                                        _cx.PutObject(result.Value, s, false);
                                        // ToArray copies the buffered bytes out before the using
                                        // block disposes the stream.
                                        cb_result(new Result<byte[]>(s.ToArray()));
                                    }
                                }
                                else
                                {
                                    // On failure no payload is encoded; the byte-array result is
                                    // built from the failed result instead.
                                    cb_result(new Result<byte[]>(result));
                                }
                            }
                        );
                    break;
                }
            case 310:
                {
                    instance.Disable(
                            (Result result) =>
                            {
                                if (result.IsSuccess)
                                {
                                    // Disable returns no value, so success is reported with
                                    // EmptyBytes instead of an encoded payload.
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
            case 311:
                {
                    instance.Retry(
                            (Result result) =>
                            {
                                if (result.IsSuccess)
                                {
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
            case 312:
                {
                    // The XML string is the only request parameter and is read before SetConfig
                    // runs; passing pos by reference lets the read advance it.
                    string xml
                        = RemotingUtils.ReadString(r, ref pos);
                    instance.SetConfig
                        (xml,
                            (Result result) =>
                            {
                                if (result.IsSuccess)
                                {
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
            case 313:
                {
                    // GetConfig takes no arguments; its string value is encoded with WriteString,
                    // not PutObject.
                    instance.GetConfig(
                            (Result<string> result) =>
                            {
                                if (result.IsSuccess)
                                {
                                    using (MemoryStream s = new MemoryStream())
                                    {
                                        RemotingUtils.WriteString(result.Value, s);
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
            case 314:
                {
                    // Reads an XML string the same way SetConfig does, but the
                    // RaatServerAudioDeviceConfigInfo result is encoded with PutObject.
                    string xml
                        = RemotingUtils.ReadString(r, ref pos);
                    instance.GetConfigInfo
                        (xml,
                            (Result<RaatServerAudioDeviceConfigInfo> result) =>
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
            // Ids 315 and 316 both call BeginSetup: 315 uses the overload with no arguments, and
            // 316 first reads a BeginSetupParameters object from the request.
            case 315:
                {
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
            case 316:
                {
                    // GetObject decodes the next object from r at pos; the cast throws
                    // InvalidCastException if a non-null object of another type was encoded.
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
                // Unknown ids throw synchronously, so cb_result is never called for them.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
