/*
 * Moves ImportCandidate values across the remoting layer as a stream of id and value pairs for a
 * path string and a byte signature, closed by a zero id. Serialize leaves out null fields.
 * Populate maps each incoming id through props to a local field and skips values it does not
 * recognize, so both sides agree on where each value ends.
 */
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_ImportCandidate_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ImportCandidate_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.ImportCandidate();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Zalsabex.Broker.Api.ImportCandidate)obj;
        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[propid];
            switch (p.LocalId)
            {
            case 1:
                v.LocalFilePath = RemotingUtils.ReadString(r, ref pos);
                break;
            case 2:
                // The signature is read as a whole byte array in one call.
                v.FileSignature = RemotingUtils.ReadByteArray(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var v = (Zalsabex.Broker.Api.ImportCandidate) obj;
        
        
        if (v.LocalFilePath != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(v.LocalFilePath, stream);
        }
        // Only null is left out. An empty array is still written under id 2, so the reader gets an
        // empty array rather than null.
        if (v.FileSignature != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteByteArray(v.FileSignature, stream);
        }
        // The zero id tells Populate to stop reading.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    #region Unused methods
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
    #endregion

}
