/*
 * Converts AlbumMoreFromArtist objects to and from a tagged binary form for the remoting layer.
 * Serialize writes each non-null property as a tag number followed by its nested object, then a
 * zero tag. Populate reads tags until it reaches that zero and fills the matching properties,
 * handing every nested object to the shared remoting context.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_AlbumMoreFromArtist_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AlbumMoreFromArtist_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(System.Int64 oid)
    {
        return new Zalsabex.Broker.Api.AlbumMoreFromArtist();
    }

    public void Populate(PropertyMapping[] props, Object obj, System.Boolean initial, byte[] r, ref System.Int32 pos)
    {
        var q_ = (Zalsabex.Broker.Api.AlbumMoreFromArtist)obj;
        int i_;

        while ((i_ = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The tag read from the stream is an index into props, and the switch goes by that
            // mapping's LocalId rather than by the raw tag. A tag past the end of props throws
            // IndexOutOfRangeException.
            PropertyMapping p_ = props[i_];
            switch(p_.LocalId)
            {
                case  1:
                    q_.Timeline = (Zalsabex.Broker.Api.TimelineAlbums)_cx.GetObject(r, ref pos);
                    break;
                case  2:
                    q_.InLibrary = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;

                // Unrecognised properties are skipped so that the read position stays aligned for
                // the next tag.
                default:
                    p_.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var q_ = (Zalsabex.Broker.Api.AlbumMoreFromArtist)obj;
        if (q_.Timeline != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(q_.Timeline, stream, false);
        }


        if (q_.InLibrary != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(q_.InLibrary, stream, false);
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
