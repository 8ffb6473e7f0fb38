/*
 * Converts TagLink objects to and from the remoting wire format. Create makes an empty instance,
 * and Populate fills it from tagged properties in a byte buffer. Serialize writes the non-default
 * properties with the same tags and a closing 0. Call answers every method with NotSupported.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;
using System.Linq;



public class Eldelin_Broker_Api_TagLink_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TagLink_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new TagLink();
    }


    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        TagLink o = (TagLink) obj;

        int propmask;
        // Each entry starts with a flex int, and 0 ends the list. Any other value indexes props,
        // and that mapping's LocalId picks the field. Unknown ids are skipped so that later
        // entries stay aligned.
        while ((propmask = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping map = props[propmask];
            switch (map.LocalId) {
case  1: o.TagId = RemotingUtils.ReadSooid(r, ref pos); break;
case  2: o.Broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos); break;
default: map.Skip(r, ref pos); break;
}
        }
    }


    public void Serialize(object obj,  Stream stream)
    {
        TagLink o = (TagLink) obj;

        if (o.TagId!=new Sooid())         { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteSooid(o.TagId, stream); }
        if (o.Broker!=null)                     { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(o.Broker,stream,false); }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }


    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
cb_result ((Result<byte[]>)Status.NotSupported);
    }
}
