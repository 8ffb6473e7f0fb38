/*
 * Converts TrackQueryOrdering objects to and from a tagged binary form for remoting. Serialize
 * writes each property that is not zero or false as a flex-int tag and its value, then a zero tag;
 * Populate reads tags until that zero, resolves each through the props array and reads the
 * matching value. Create ignores oid and returns a new instance. Bind and Unbind do nothing, and
 * Call answers every method id with NotSupported.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using Zalsabex.Broker.Api;
using Base;

public class Eldelin_Broker_Api_TrackQueryOrdering_Adapter : ITypeAdapter
{
    IRemotingContext _cx;

    public Eldelin_Broker_Api_TrackQueryOrdering_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(long oid)
    {
        return new TrackQueryOrdering();
    }

    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        TrackQueryOrdering _o = (TrackQueryOrdering)obj;

        int k;
        // The loop stops only at tag 0, the terminator Serialize writes. Each other tag is used as
        // an index into props, so props must cover every tag that arrives.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping _prop = props[k];
            // The switch uses the mapping's LocalId, not the raw wire tag, so the tag-to-id
            // translation lives in props.
            switch (_prop.LocalId)
            {
                case 1:
                    _o.Ordering = (TrackOrdering)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2:
                    _o.Direction = (OrderingDirection)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3:
                    _o.OrderByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4:
                    _o.OrderComposersByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    _o.AlbumDatePreference = (AlbumDatePreference)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 6:
                    _o.RandomSeed = (int)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    // Unknown ids are passed over with the mapping's own Skip, which keeps pos
                    // aligned for the next tag.
                    _prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        TrackQueryOrdering _o = (TrackQueryOrdering)obj;
        // Zero and false values are left out. For example, with only Direction set to 1, the
        // stream holds tag 2, value 1, then tag 0.
        if (_o.Ordering != 0)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)_o.Ordering, stream);
        }
        if (_o.Direction != 0)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int)_o.Direction, stream);
        }
        if (_o.OrderByLastFirstName)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(_o.OrderByLastFirstName, stream);
        }
        if (_o.OrderComposersByLastFirstName)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(_o.OrderComposersByLastFirstName, stream);
        }
        if (_o.AlbumDatePreference != 0)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger((int)_o.AlbumDatePreference, stream);
        }
        if (_o.RandomSeed != 0)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(_o.RandomSeed, stream);
        }
        // Ends the property list and stops Populate's loop.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    public void Call(Object obj, Int32 methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
