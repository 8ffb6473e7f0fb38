#pragma warning disable 0168

using Base;
using Base;
using Zalsabex.Broker.Api;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_GenreQueryCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_GenreQueryCriteria_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.GenreQueryCriteria();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var oo = (Zalsabex.Broker.Api.GenreQueryCriteria)obj;
        int kk;
        while ((kk = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var zz = props[kk];
            switch (zz.LocalId)
            {
                case 1: { oo.UiLanguage = RemotingUtils.ReadString(r, ref pos); break; }
                case 2: { oo.Ordering = (Zalsabex.Broker.Api.GenreQueryOrdering)_cx.GetObject(r, ref pos); break; }
                case 3: { oo.RequireInUse = RemotingUtils.ReadOptionalBoolean(r, ref pos); break; }
                case 4: { oo.RequireDirectlyInUse = RemotingUtils.ReadOptionalBoolean(r, ref pos); break; }
                case 5: { oo.LimitToParent = RemotingUtils.ReadString(r, ref pos); break; }
                case 6: { oo.MaximumLevel = RemotingUtils.ReadOptionalInteger(r, ref pos); break; }
                default: zz.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var oo = (Zalsabex.Broker.Api.GenreQueryCriteria)obj;
        if (oo.UiLanguage != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(oo.UiLanguage, stream);
        }
        if (oo.Ordering != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(oo.Ordering, stream, false);
        }
        if (oo.RequireInUse != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(oo.RequireInUse, stream);
        }
        if (oo.RequireDirectlyInUse != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalBoolean(oo.RequireDirectlyInUse, stream);
        }
        if (oo.LimitToParent != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(oo.LimitToParent, stream);
        }
        if (oo.MaximumLevel != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalInteger(oo.MaximumLevel, stream);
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
