/*
 * Connects a RaatServer to the remoting layer. Create and Populate produce and fill proxies for a
 * remote object id. Serialize writes the non-default properties as tagged fields ending with tag
 * 0. Call runs the one method id this type supports and reports the outcome through cb_result.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_RaatServer_Adapter : ITypeAdapter
{
    private readonly IRemotingContext
        _cx;

    public Eldelin_Broker_Api_RaatServer_Adapter(IRemotingContext cx)
    {
        _cx
            = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RaatServer_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_RaatServer_Proxy
            proxy = (Eldelin_Broker_Api_RaatServer_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes fields with tags 1 to 9 and leaves out null strings, an empty MachineId and a zero
    /// ConfigVersion; for example, a server with only MachineName set writes tag 2, the name, then
    /// tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        RaatServer instance = (RaatServer)obj;

        if (instance.IPAddress != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(instance.IPAddress, stream);
        }

        if (instance.MachineName != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(instance.MachineName, stream);
        }

        if (instance.OSVersion != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(instance.OSVersion, stream);
        }

        if (instance.Vendor != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(instance.Vendor, stream);
        }

        if (instance.Model != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(instance.Model, stream);
        }

        // Guid.Empty counts as unset here, so that id produces no tag.
        if (instance.MachineId != Guid.Empty)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteGuid(instance.MachineId, stream);
        }

        if (instance.ConfigVersion != 0)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(instance.ConfigVersion, stream);
        }

        if (instance.RaatVersion != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(instance.RaatVersion, stream);
        }

        // Devices is written as a single nested value through PutObject, so the context encodes
        // its contents.
        if (instance.Devices != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(instance.Devices, stream, false);
        }

        // Tag 0 marks the end of this object's fields.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Only method id 308 is handled. Refresh returns no value, so its callback passes EmptyBytes
    /// to cb_result on success and the failed result otherwise.
    /// </summary>
    public void Call
        (object obj
        ,int methodid,
         byte[] r, ref int pos,
        ResultCallback<byte[]> cb_result)
    {
        RaatServer instance = (RaatServer)obj;
        switch (methodid)
        {
            case 308:
                {
                    instance.Refresh(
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
            default:
                // Any other id throws before cb_result is called.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
