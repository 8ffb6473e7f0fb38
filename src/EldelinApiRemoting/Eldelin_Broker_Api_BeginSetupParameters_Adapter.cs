/*
 * Reads and writes BeginSetupParameters for the remoting layer as tag/value pairs ending in a zero
 * tag; AvoidDisruption is its only field.
 */
using Base;
using Zalsabex.Broker.Api;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_BeginSetupParameters_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_BeginSetupParameters_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid)
    {
        return new BeginSetupParameters();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        BeginSetupParameters h = (BeginSetupParameters)obj;
        int flex;
        // A tag with no matching LocalId has its value skipped by the mapping, so reading stays in
        // step.
        while ((flex = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[flex];
            switch(p.LocalId) {
                case 1:
                    h.AvoidDisruption = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        BeginSetupParameters h = (BeginSetupParameters)obj;
        // The flag is sent only when true. When it is false nothing is written, and the reader
        // leaves the new instance's value in place.
        if(h.AvoidDisruption) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.AvoidDisruption, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Remote calls on this type are answered with Status.NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
