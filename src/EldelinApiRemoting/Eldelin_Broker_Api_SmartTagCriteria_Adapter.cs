/*
 * Carries SmartTagCriteria over the remoting channel as a series of tagged, nested criteria
 * objects closed by a zero tag. Each of the five criteria is an object of its own, so the remoting
 * context reads and writes it. This adapter only decides which tag belongs to which property.
 * Serialize leaves out null criteria, and Populate touches only the criteria it finds.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_SmartTagCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SmartTagCriteria_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(System.Int64 oid)
    {
        return new Zalsabex.Broker.Api.SmartTagCriteria();
    }

    public void Populate(PropertyMapping[] props, Object obj, System.Boolean initial, byte[] r, ref System.Int32 pos)
    {
        var q_ = (Zalsabex.Broker.Api.SmartTagCriteria)obj;
        int i_;

        while ((i_ = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p_ = props[i_];
            switch(p_.LocalId)
            {
                case  1:
                    q_.AlbumCriteria = (Zalsabex.Broker.Api.AlbumQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                case  2:
                    q_.TrackCriteria = (Zalsabex.Broker.Api.TrackQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                case  3:
                    // PerformerCriteria and ComposerCriteria share a type but have separate tags,
                    // 3 and 5. The tag alone therefore decides which property a
                    // PerformerQueryCriteria lands in.
                    q_.PerformerCriteria = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                case  4:
                    q_.WorkCriteria = (Zalsabex.Broker.Api.WorkQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                case  5:
                    q_.ComposerCriteria = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
                    break;

                // Unknown LocalIds go to Skip, which keeps the remaining criteria readable.
                default:
                    p_.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes the criteria in tag order 1 to 5. An object with every criterion null produces just
    /// the zero tag.
    /// </summary>
    public void Serialize(Object obj, Stream stream)
    {
        var q_ = (Zalsabex.Broker.Api.SmartTagCriteria)obj;
        if (q_.AlbumCriteria != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(q_.AlbumCriteria, stream, false);
        }


        if (q_.TrackCriteria != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(q_.TrackCriteria, stream, false);
        }


        if (q_.PerformerCriteria != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(q_.PerformerCriteria, stream, false);
        }


        if (q_.WorkCriteria != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(q_.WorkCriteria, stream, false);
        }


        if (q_.ComposerCriteria != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(q_.ComposerCriteria, stream, false);
        }


        // This terminator is what stops the reader's loop.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    /// <summary>
    /// Always answers NotSupported, because no methods are callable on this type.
    /// </summary>
    public void Call(Object obj, System.Int32 methodid, byte[] args, ref System.Int32 pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }

}
