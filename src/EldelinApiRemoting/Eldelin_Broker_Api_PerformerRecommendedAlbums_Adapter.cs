/*
 * Serializes and restores PerformerRecommendedAlbums for remoting as numbered fields ending with a
 * zero tag. The three album lists are nested DataList objects that are written and read through
 * the remoting context. IsComposer is a boolean encoded inline.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_PerformerRecommendedAlbums_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerRecommendedAlbums_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(System.Int64 oid)
    {
        return new Zalsabex.Broker.Api.PerformerRecommendedAlbums();
    }

    /// <summary>
    /// Walks the stream tag by tag and casts each nested result to its list type. A non-null object
    /// of another type arriving under tags 1 to 3 makes the cast throw InvalidCastException.
    /// </summary>
    public void Populate(PropertyMapping[] props, Object obj, System.Boolean initial, byte[] r, ref System.Int32 pos)
    {
        var q_ = (Zalsabex.Broker.Api.PerformerRecommendedAlbums)obj;
        int i_;

        while ((i_ = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p_ = props[i_];
            switch(p_.LocalId)
            {
                case  1:
                    q_.RecommendedAlbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                case  2:
                    q_.LatestAlbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                case  3:
                    q_.AppearsOnAlbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                case  4:
                    q_.IsComposer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;

                // Any LocalId outside 1 to 4 is skipped, so later fields are still read from the
                // right position.
                default:
                    p_.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var q_ = (Zalsabex.Broker.Api.PerformerRecommendedAlbums)obj;
        // A null list is simply left out, and the receiver then keeps its existing value for that
        // property.
        if (q_.RecommendedAlbums != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(q_.RecommendedAlbums, stream, false);
        }


        if (q_.LatestAlbums != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(q_.LatestAlbums, stream, false);
        }


        if (q_.AppearsOnAlbums != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(q_.AppearsOnAlbums, stream, false);
        }


        // Only a true IsComposer is sent; false is the value implied by its absence.
        if (q_.IsComposer != false)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(q_.IsComposer, stream);
        }


        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    public void Call(Object obj, System.Int32 methodid, byte[] args, ref System.Int32 pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }

}
