/*
 * Converts VendorCriteria values to and from the remoting property stream. The two AudioDevice
 * references go through the remoting context's GetObject and PutObject, while TextFilter is a
 * plain string. Each non-null property is written as id then value, and the record ends with id 0.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;

public class Eldelin_Broker_Api_VendorCriteria_Adapter : ITypeAdapter {

    public Eldelin_Broker_Api_VendorCriteria_Adapter(IRemotingContext cx) {
        this._cx= cx;
    }
    public object Create(long oid) { return new VendorCriteria(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        VendorCriteria t= (VendorCriteria)obj;

        for(int id; (id= RemotingUtils.ReadFlexInt(r,ref pos))!=0; ) {
        switch(props[id].LocalId) {
            // The context decodes the device reference and advances pos past it; the result is
            // cast to AudioDevice, so any other object type here throws InvalidCastException.
            case 1: t.AutodetectDevice= (AudioDevice)_cx.GetObject(r,ref pos); break;
            case 2: t.AutodetectBridgedDevice= (AudioDevice)_cx.GetObject(r,ref pos); break;
            case 3: t.TextFilter= RemotingUtils.ReadString(r,ref pos); break;
            // Skip lets the mapping consume a property this adapter does not handle, leaving pos
            // on the next id.
            default: props[id].Skip(r,ref pos); break;
        }
        }

    }
    public void Serialize(object obj, Stream stream) {
        VendorCriteria t= (VendorCriteria)obj;

        if (t.AutodetectDevice != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(t.AutodetectDevice, stream, false);
        }
        if (t.AutodetectBridgedDevice != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(t.AutodetectBridgedDevice, stream, false);
        }
        if (t.TextFilter != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(t.TextFilter, stream);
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
