/*
 * Serializes PlaceQueryCriteria for the remoting layer and fills instances back in from received
 * bytes. The record is a sequence of keys, each followed by its value, and is closed by a zero
 * key. Key 1 is a nested ordering object handled by the remoting context, key 2 is the text
 * filter, and keys 3 to 6 are four birth-place and death-place flags. Serialize leaves out null
 * references and false flags. Populate resolves keys through props and skips any local id it does
 * not handle.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_PlaceQueryCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_PlaceQueryCriteria_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new PlaceQueryCriteria();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var criteria = (PlaceQueryCriteria)obj;
        int key;

        // The loop does not check the buffer end itself. It depends on the zero key to stop, and
        // on each reader advancing pos by exactly the bytes it consumed.
        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var mapping = props[key];

            switch (mapping.LocalId)
            {
                case 1:
                    criteria.Ordering = (PlaceQueryOrdering)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    criteria.TextFilter = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    criteria.RequireIsBirthPlace = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4:
                    criteria.ExcludeIsBirthPlace = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    criteria.RequireIsDeathPlace = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    criteria.ExcludeIsDeathPlace = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    mapping.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var criteria = (PlaceQueryCriteria)obj;

        if (criteria.Ordering != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(criteria.Ordering, stream, false);
        }
        if (criteria.TextFilter != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(criteria.TextFilter, stream);
        }
        // Require and exclude flags are written independently, and nothing here stops both from
        // being true for the same kind of place.
        if (criteria.RequireIsBirthPlace)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(criteria.RequireIsBirthPlace, stream);
        }
        if (criteria.ExcludeIsBirthPlace)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(criteria.ExcludeIsBirthPlace, stream);
        }
        if (criteria.RequireIsDeathPlace)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(criteria.RequireIsDeathPlace, stream);
        }
        if (criteria.ExcludeIsDeathPlace)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(criteria.ExcludeIsDeathPlace, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind are empty, so an instance needs no setup before or after use.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result.Invoke((Result<byte[]>)Status.NotSupported);
    }
}
