/*
 * Converts VirtualQuerySection values to and from the remoting property stream. Label and
 * ShortLabel are sent when non-null and ItemCount when non-zero, each as its id then its value,
 * followed by id 0. Populate reads the pairs back until that 0, mapping wire ids through props.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;

public class Eldelin_Broker_Api_VirtualQuerySection_Adapter : ITypeAdapter {

    public Eldelin_Broker_Api_VirtualQuerySection_Adapter(IRemotingContext cx) {
        this._cx= cx;
    }
    public object Create(long oid) { return new VirtualQuerySection(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        VirtualQuerySection t= (VirtualQuerySection)obj;

        for(int id; (id= RemotingUtils.ReadFlexInt(r,ref pos))!=0; ) {
        switch(props[id].LocalId) {
            case 1: t.Label= RemotingUtils.ReadString(r,ref pos); break;
            case 2: t.ShortLabel= RemotingUtils.ReadString(r,ref pos); break;
            // An ItemCount absent from the stream leaves the field unchanged on the object that
            // Create returned.
            case 3: t.ItemCount= RemotingUtils.ReadInteger(r,ref pos); break;
            default: props[id].Skip(r,ref pos); break;
        }
        }

    }
    public void Serialize(object obj, Stream stream) {
        VirtualQuerySection t= (VirtualQuerySection)obj;

        if (t.Label != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(t.Label, stream);
        }
        if (t.ShortLabel != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(t.ShortLabel, stream);
        }
        // A section with zero items sends no ItemCount entry; for example, Label set, ShortLabel
        // null and ItemCount 0 writes only id 1, its string, and then 0.
        if (t.ItemCount != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(t.ItemCount, stream);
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
