/*
 * Reads and writes TimelineAlbums for remoting. The Albums list goes out as a nested object
 * through the remoting context, IsFallback as an inline boolean, and a zero tag marks the end.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_TimelineAlbums_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TimelineAlbums_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(System.Int64 oid)
    {
        return new Zalsabex.Broker.Api.TimelineAlbums();
    }

    public void Populate(PropertyMapping[] props, Object obj, System.Boolean initial, byte[] r, ref System.Int32 pos)
    {
        var q_ = (Zalsabex.Broker.Api.TimelineAlbums)obj;
        int i_;

        // Each pass reads a tag and then exactly one value. An unmapped tag must therefore go
        // through Skip, or the next tag would be read from inside its value.
        while ((i_ = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p_ = props[i_];
            switch(p_.LocalId)
            {
                case  1:
                    q_.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                case  2:
                    q_.IsFallback = RemotingUtils.ReadBoolean(r, ref pos);
                    break;

                default:
                    p_.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var q_ = (Zalsabex.Broker.Api.TimelineAlbums)obj;
        if (q_.Albums != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(q_.Albums, stream, false);
        }


        // IsFallback is sent only when true, and a receiver that finds no tag 2 leaves the
        // property as it was.
        if (q_.IsFallback != false)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(q_.IsFallback, stream);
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
    /// No methods are exposed, so every call ends in NotSupported.
    /// </summary>
    public void Call(Object obj, System.Int32 methodid, byte[] args, ref System.Int32 pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }

}
