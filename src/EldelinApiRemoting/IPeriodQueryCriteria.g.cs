#pragma warning disable 0168

using Base;
using Base;
using Zalsabex.Broker.Api;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_PeriodQueryCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PeriodQueryCriteria_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.PeriodQueryCriteria();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var oo = (Zalsabex.Broker.Api.PeriodQueryCriteria)obj;
        int kk;
        while ((kk = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var zz = props[kk];
            switch (zz.LocalId)
            {
                case 1: { oo.Ordering = (Zalsabex.Broker.Api.PeriodQueryOrdering)_cx.GetObject(r, ref pos); break; }
                case 2: { oo.TextFilter = RemotingUtils.ReadString(r, ref pos); break; }
                default: zz.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var oo = (Zalsabex.Broker.Api.PeriodQueryCriteria)obj;
        if (oo.Ordering != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(oo.Ordering, stream, false);
        }
        if (oo.TextFilter != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(oo.TextFilter, stream);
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
