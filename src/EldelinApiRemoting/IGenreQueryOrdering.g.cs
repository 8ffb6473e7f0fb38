#pragma warning disable 0168

using Base;
using Base;
using Zalsabex.Broker.Api;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_GenreQueryOrdering_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_GenreQueryOrdering_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.GenreQueryOrdering();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var oo = (Zalsabex.Broker.Api.GenreQueryOrdering)obj;
        int kk;
        while ((kk = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var zz = props[kk];
            switch (zz.LocalId)
            {
                case 1: { oo.Ordering = (Zalsabex.Broker.Api.GenreOrdering)RemotingUtils.ReadInteger(r, ref pos); break; }
                case 2: { oo.Direction = (Zalsabex.Broker.Api.OrderingDirection)RemotingUtils.ReadInteger(r, ref pos); break; }
                default: zz.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var oo = (Zalsabex.Broker.Api.GenreQueryOrdering)obj;
        if (oo.Ordering != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int) oo.Ordering, stream);
        }
        if (oo.Direction != 0) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int) oo.Direction, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
