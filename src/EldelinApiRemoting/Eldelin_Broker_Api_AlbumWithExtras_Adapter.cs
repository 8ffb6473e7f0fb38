/*
 * Reads and writes AlbumWithExtras for the remoting layer as a run of tagged fields ended by a
 * zero tag. Album and Review travel as nested objects through the remoting context, while AlbumId
 * is a plain long read and written with RemotingUtils.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_AlbumWithExtras_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AlbumWithExtras_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(System.Int64 oid)
    {
        return new Zalsabex.Broker.Api.AlbumWithExtras();
    }

    public void Populate(PropertyMapping[] props, Object obj, System.Boolean initial, byte[] r, ref System.Int32 pos)
    {
        var q_ = (Zalsabex.Broker.Api.AlbumWithExtras)obj;
        int i_;

        // Only tags present in the stream are assigned, so properties the sender left out keep
        // whatever value obj already held.
        while ((i_ = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p_ = props[i_];
            switch(p_.LocalId)
            {
                case  1:
                    q_.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
                    break;
                case  2:
                    q_.Review = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos);
                    break;
                case  3:
                    q_.AlbumId = RemotingUtils.ReadLong(r, ref pos);
                    break;

                default:
                    p_.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var q_ = (Zalsabex.Broker.Api.AlbumWithExtras)obj;
        if (q_.Album != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(q_.Album, stream, false);
        }


        if (q_.Review != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(q_.Review, stream, false);
        }


        // An AlbumId of 0 is never written, and on reading its absence leaves the property
        // untouched, so 0 and "missing" look the same to the receiver.
        if ((q_.AlbumId) != (0))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteLong(q_.AlbumId, stream);
        }


        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    /// <summary>
    /// This type exposes no remote methods, so every call is answered with NotSupported.
    /// </summary>
    public void Call(Object obj, System.Int32 methodid, byte[] args, ref System.Int32 pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }

}
