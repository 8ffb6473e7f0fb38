/*
 * Converts TagItemQueryOrdering to and from tagged remoting fields, ending with a zero tag. The
 * three enum properties travel as their integer values, the two name-order flags as booleans and
 * the sort key as a string. Each property is written only when it differs from 0, false or null.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_TagItemQueryOrdering_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TagItemQueryOrdering_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(System.Int64 oid)
    {
        return new Zalsabex.Broker.Api.TagItemQueryOrdering();
    }

    public void Populate(PropertyMapping[] props, Object obj, System.Boolean initial, byte[] r, ref System.Int32 pos)
    {
        var q_ = (Zalsabex.Broker.Api.TagItemQueryOrdering)obj;
        int i_;

        while ((i_ = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p_ = props[i_];
            switch(p_.LocalId)
            {
                case  1:
                    // The integer is cast straight to the enum with no range check, so a value the
                    // enum does not define is stored as is rather than rejected.
                    q_.Ordering = (Zalsabex.Broker.Api.TagItemOrdering)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case  2:
                    q_.Direction = (Zalsabex.Broker.Api.OrderingDirection)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case  3:
                    q_.OrderByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case  4:
                    q_.OrderComposersByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case  5:
                    q_.AlbumDatePreference = (Zalsabex.Broker.Api.AlbumDatePreference)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case  6:
                    q_.VariousArtistsSortKey = RemotingUtils.ReadString(r, ref pos);
                    break;

                // Any other LocalId is skipped, so the following tags still line up.
                default:
                    p_.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var q_ = (Zalsabex.Broker.Api.TagItemQueryOrdering)obj;
        // Enum values whose integer is 0 are omitted, so 0 is conveyed only by absence. A receiver
        // that populates an existing object keeps its old value instead.
        if ((q_.Ordering) != (0))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)q_.Ordering, stream);
        }


        if ((q_.Direction) != (0))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int)q_.Direction, stream);
        }


        // Each flag is written only when true. For example, OrderByLastFirstName set to true
        // produces tag 3 followed by the boolean, while false produces nothing.
        if (q_.OrderByLastFirstName != false)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(q_.OrderByLastFirstName, stream);
        }


        if (q_.OrderComposersByLastFirstName != false)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(q_.OrderComposersByLastFirstName, stream);
        }


        if ((q_.AlbumDatePreference) != (0))
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger((int)q_.AlbumDatePreference, stream);
        }


        // A null sort key is skipped, but an empty string is not null and is written, so the two
        // stay distinguishable.
        if (q_.VariousArtistsSortKey != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(q_.VariousArtistsSortKey, stream);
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
