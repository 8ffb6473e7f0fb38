/*
 * Converts EditSmartTagParameters to and from the broker's byte format. Its one property,
 * Criteria, is a nested object written and read through the IRemotingContext. Serialize writes id
 * 1 and the object only when Criteria is non-null, then a closing 0, and Populate reads ids until
 * that 0 and skips any whose LocalId it does not handle. Call answers every method with
 * Status.NotSupported.
 */
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using Base;
using System.IO;
using System.Linq;

public class Eldelin_Broker_Api_EditSmartTagParameters_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    /* ctor */ public Eldelin_Broker_Api_EditSmartTagParameters_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) {
        return new EditSmartTagParameters();
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        EditSmartTagParameters o = (EditSmartTagParameters)obj;
        while (RemotingUtils.ReadFlexInt(r, ref pos) is var id and not 0) {
            var prop = props[id];
            switch (prop.LocalId) {
                default: { prop.Skip(r, ref pos); break; }
                case 1: {
                    // The cast throws when GetObject yields a non-null object that is not a
                    // SmartTagCriteria, and a repeated id replaces the earlier value.
                    o.Criteria = (Zalsabex.Broker.Api.SmartTagCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
            }
        }
    }
    public void Serialize(object obj, System.IO.Stream stream) {
        EditSmartTagParameters o = (EditSmartTagParameters)obj;
        if (o.Criteria != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Criteria, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}

/* EOF */
