/*
 * Exchanges ReviewedAlbumLite as a pair of nested objects, an AlbumLite and a Review, under ids 1
 * and 2 with a zero id at the end. Both values are written and read through the shared remoting
 * context, so their encoding belongs to that context rather than to this adapter. Populate routes
 * incoming ids through props and skips any unknown ones.
 */
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_ReviewedAlbumLite_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ReviewedAlbumLite_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.ReviewedAlbumLite();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Zalsabex.Broker.Api.ReviewedAlbumLite)obj;
        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[propid];
            switch (p.LocalId)
            {
            case 1:
                // The cast fixes the expected type, so a non-null object of another type throws
                // InvalidCastException.
                v.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
                break;
            case 2:
                v.Review = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var v = (Zalsabex.Broker.Api.ReviewedAlbumLite) obj;
        
        
        // A null album is not written, and the reader's Album stays as Create left it.
        if (v.Album != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(v.Album, stream, false);
        }
        if (v.Review != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(v.Review, stream, false);
        }
        // The zero id ends the object for Populate.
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
