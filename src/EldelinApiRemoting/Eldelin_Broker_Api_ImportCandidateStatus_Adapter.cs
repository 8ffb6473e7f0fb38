/*
 * Carries ImportCandidateStatus as a tagged stream holding a path string and a nested TrackLite,
 * and ends the stream with a zero id. The nested track goes through the shared remoting context
 * rather than RemotingUtils, so that context's object encoding decides how the track is written
 * and rebuilt. Populate fills the blank object from Create and leaves any field that was not sent
 * untouched.
 */
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_ImportCandidateStatus_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ImportCandidateStatus_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.ImportCandidateStatus();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Zalsabex.Broker.Api.ImportCandidateStatus)obj;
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
                // GetObject decodes the nested value, and this cast throws InvalidCastException if
                // the result is non-null and not a TrackLite.
                v.DuplicateOf = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var v = (Zalsabex.Broker.Api.ImportCandidateStatus) obj;
        
        
        if (v.LocalFilePath != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(v.LocalFilePath, stream);
        }
        // A null DuplicateOf is not written, so the reader's field stays as Create left it.
        if (v.DuplicateOf != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(v.DuplicateOf, stream, false);
        }
        // The zero id is the terminator that Populate's loop stops on.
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
