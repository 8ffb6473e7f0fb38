/*
 * Converts LabelQueryCriteria to and from the keyed remoting format. Each set property becomes a
 * key plus its value, and a zero key closes the record. The Ordering property is a nested object
 * read and written through the remoting context, while TextFilter is a plain string. Populate
 * resolves each incoming key through props and skips local ids it does not recognise.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_LabelQueryCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_LabelQueryCriteria_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new LabelQueryCriteria();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var criteria = (LabelQueryCriteria)obj;
        int key;

        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var mapping = props[key];

            switch (mapping.LocalId)
            {
                case 1:
                    criteria.Ordering = (LabelQueryOrdering)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    criteria.TextFilter = RemotingUtils.ReadString(r, ref pos);
                    break;
                default:
                    mapping.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var criteria = (LabelQueryCriteria)obj;

        // Null properties are left out entirely, so a criteria with both properties null
        // serializes to just the zero key.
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
