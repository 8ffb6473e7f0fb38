/*
 * Converts ChannelQueryOrdering objects, which hold an ordering enum and a direction enum, to and
 * from the remoting format of id/value pairs ended by a zero id. Each enum is sent as its integer
 * value, and Call always answers NotSupported.
 */
using System.IO;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using CResultCallbackbyte = Base.ResultCallback<byte[]>;
// EmitClientAdapterClass()
public class Eldelin_Broker_Api_ChannelQueryOrdering_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ChannelQueryOrdering_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid) { return new Zalsabex.Broker.Api.ChannelQueryOrdering(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.ChannelQueryOrdering h = (Zalsabex.Broker.Api.ChannelQueryOrdering)obj;

        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[propid];
            // DeserializeProperties()
            switch (p.LocalId)
            {
                // The integer is cast straight back to the enum, matching the (int) casts in
                // Serialize.
                case 1: h.Ordering = (Zalsabex.Broker.Api.ChannelOrdering)RemotingUtils.ReadInteger(r, ref pos); break;
                case 2: h.Direction = (Zalsabex.Broker.Api.OrderingDirection)RemotingUtils.ReadInteger(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ChannelQueryOrdering h = (Zalsabex.Broker.Api.ChannelQueryOrdering)obj;
        // SerializeProperties()
        if(h.Ordering != default(Zalsabex.Broker.Api.ChannelOrdering))
        {
            // An enum equal to its default, the value 0, is not written. It reaches the reader
            // only as an absent id, leaving the field at the value it already had.
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)h.Ordering, stream); 
        }
        if(h.Direction != default(Zalsabex.Broker.Api.OrderingDirection))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int)h.Direction, stream); 
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj, int methodid, byte[] args, ref int pos, CResultCallbackbyte cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}
