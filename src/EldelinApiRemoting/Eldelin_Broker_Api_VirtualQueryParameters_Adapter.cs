/*
 * Converts VirtualQueryParameters values to and from the remoting property stream. The type holds
 * an integer PageSize and an arbitrary object CopySelectionState, each written as id plus value
 * only when set and read back until id 0.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;

public class Eldelin_Broker_Api_VirtualQueryParameters_Adapter : ITypeAdapter {

    public Eldelin_Broker_Api_VirtualQueryParameters_Adapter(IRemotingContext cx) {
        this._cx= cx;
    }
    public object Create(long oid) { return new VirtualQueryParameters(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        VirtualQueryParameters t= (VirtualQueryParameters)obj;

        for(int id; (id= RemotingUtils.ReadFlexInt(r,ref pos))!=0; ) {
        switch(props[id].LocalId) {
            case 1: t.PageSize= RemotingUtils.ReadInteger(r,ref pos); break;
            // CopySelectionState is untyped, so whatever object the context decodes is stored as
            // it is, with no cast.
            case 2: t.CopySelectionState= _cx.GetObject(r,ref pos); break;
            default: props[id].Skip(r,ref pos); break;
        }
        }

    }
    public void Serialize(object obj, Stream stream) {
        VirtualQueryParameters t= (VirtualQueryParameters)obj;

        // A PageSize of 0 is not sent, so 0 and unset arrive the same way; a PageSize of 50 writes
        // id 1 and then 50.
        if (t.PageSize != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(t.PageSize, stream);
        }
        if (t.CopySelectionState != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(t.CopySelectionState, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);

    }

    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }

    private readonly IRemotingContext _cx;
}
