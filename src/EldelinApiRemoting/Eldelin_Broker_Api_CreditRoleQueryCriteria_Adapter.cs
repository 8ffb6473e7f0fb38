/*
 * Converts CreditRoleQueryCriteria objects to and from a keyed binary format for the remoting
 * layer. Serialize writes each property that differs from its default as a numeric key followed by
 * its value, then ends with a zero key. Populate reads keys until it meets that zero, maps each
 * key through the props table and assigns the matching property. The nested Ordering object is
 * read and written through the remoting context held by the adapter. Bind, Unbind and Call do
 * nothing useful for this type.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_CreditRoleQueryCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_CreditRoleQueryCriteria_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new CreditRoleQueryCriteria();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var criteria = (CreditRoleQueryCriteria)obj;
        int key;

        // A zero key ends the record. Any property not listed in the record keeps the value it
        // had, so a fresh object from Create keeps its defaults.
        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var mapping = props[key];

            switch (mapping.LocalId)
            {
                case 1:
                    criteria.Ordering = (CreditRoleQueryOrdering)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    criteria.TextFilter = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    criteria.IncludeUnreferenced = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    mapping.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var criteria = (CreditRoleQueryCriteria)obj;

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
        // False is never written. For example, a criteria with only TextFilter set to "x" produces
        // key 2, the string, and then the zero key.
        if (criteria.IncludeUnreferenced)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(criteria.IncludeUnreferenced, stream);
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
