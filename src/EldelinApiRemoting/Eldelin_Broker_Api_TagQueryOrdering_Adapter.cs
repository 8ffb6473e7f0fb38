/*
 * Translates TagQueryOrdering for the remoting layer, carrying its TagOrdering and
 * OrderingDirection enums as integers under keys 1 and 2, with a zero key at the end. Serialize
 * leaves out any enum equal to zero. Populate updates only the fields whose keys arrive and uses
 * the mapping to skip unknown local ids. Create returns a fresh default object whatever id it is
 * given.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_TagQueryOrdering_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TagQueryOrdering_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new TagQueryOrdering();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var ordering = (TagQueryOrdering)obj;
        int key;

        // A zero key stops the loop, so the end of the record is found from its content rather
        // than from a length.
        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var mapping = props[key];

            switch (mapping.LocalId)
            {
                case 1:
                    ordering.Ordering = (TagOrdering)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2:
                    ordering.Direction = (OrderingDirection)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    mapping.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var ordering = (TagQueryOrdering)obj;

        if (ordering.Ordering != 0)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)ordering.Ordering, stream);
        }
        if (ordering.Direction != 0)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int)ordering.Direction, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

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
