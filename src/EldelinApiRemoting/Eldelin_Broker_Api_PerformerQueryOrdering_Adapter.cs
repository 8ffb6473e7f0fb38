/*
 * Reads and writes PerformerQueryOrdering for the remoting layer as a run of keyed fields ending
 * in a zero key. Three properties are enums sent as integers and two are booleans. Serialize
 * writes each one only when it differs from its default of zero or false. Populate looks up each
 * incoming key in props, assigns by local id and passes unknown ids to the mapping's Skip so the
 * read position stays aligned. None of these fields use the stored remoting context.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_PerformerQueryOrdering_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerQueryOrdering_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new PerformerQueryOrdering();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var ordering = (PerformerQueryOrdering)obj;
        int key;

        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // props is indexed directly by the wire key, so a key outside its bounds makes the
            // array access throw.
            var mapping = props[key];

            switch (mapping.LocalId)
            {
                case 1:
                    ordering.Ordering = (PerformerOrdering)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2:
                    ordering.Direction = (OrderingDirection)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3:
                    ordering.OrderByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 4:
                    ordering.OrderComposersByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    ordering.AlbumDatePreference = (AlbumDatePreference)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    mapping.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var ordering = (PerformerQueryOrdering)obj;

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
        // With OrderByLastFirstName true and everything else at its default, the output is key 3,
        // the boolean, and then the zero key.
        if (ordering.OrderByLastFirstName)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(ordering.OrderByLastFirstName, stream);
        }
        if (ordering.OrderComposersByLastFirstName)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(ordering.OrderComposersByLastFirstName, stream);
        }
        if (ordering.AlbumDatePreference != 0)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger((int)ordering.AlbumDatePreference, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Any method id is answered at once with NotSupported through the callback.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result.Invoke((Result<byte[]>)Status.NotSupported);
    }
}
