/*
 * Converts ChannelQueryCriteria objects to and from the remoting format of id/value pairs ended by
 * a zero id. Ordering is a nested ChannelQueryOrdering, written and read through the
 * IRemotingContext, so its own fields are handled elsewhere. The other fields are a text filter
 * and two booleans. Populate maps incoming ids through props to local ids, and Call always answers
 * NotSupported.
 */
using Base;
using System.IO;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex;
// EmitClientAdapterClass()
public class Eldelin_Broker_Api_ChannelQueryCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ChannelQueryCriteria_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid) { return new Zalsabex.Broker.Api.ChannelQueryCriteria(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.ChannelQueryCriteria h = (Zalsabex.Broker.Api.ChannelQueryCriteria)obj;

        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // props translates the sender's id into this adapter's LocalId. Ids without a case go
            // to the mapping's Skip along with pos, so the loop can go on reading.
            PropertyMapping p = props[propid];
            // DeserializeProperties()
            switch (p.LocalId)
            {
                case 1: h.Ordering = (Zalsabex.Broker.Api.ChannelQueryOrdering)_cx.GetObject(r, ref pos); break;
                case 2: h.TextFilter = RemotingUtils.ReadString(r, ref pos); break;
                case 3: h.RequireIsPlayed = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 4: h.RequireInLibrary = RemotingUtils.ReadBoolean(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ChannelQueryCriteria h = (Zalsabex.Broker.Api.ChannelQueryCriteria)obj;
        // SerializeProperties()
        if(h.Ordering != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Ordering, stream, false); 
        }
        if(h.TextFilter != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.TextFilter, stream); 
        }
        // The booleans are written only when true. A false flag is simply absent, and Populate
        // then leaves the field as Create made it.
        if(h.RequireIsPlayed)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.RequireIsPlayed, stream); 
        }
        if(h.RequireInLibrary)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(h.RequireInLibrary, stream); 
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
