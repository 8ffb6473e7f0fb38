/*
 * Lets the remoting layer handle RaatServer objects. A proxy is created and filled for a remote
 * id, and a local server is written as up to nine tagged fields ending with tag 0. Its one remote
 * method, Refresh, runs with its outcome returned through a callback.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_RaatServer_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_RaatServer_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RaatServer_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Eldelin_Broker_Api_RaatServer_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var v = ((RaatServer)obj);
        
        if (v.IPAddress != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(v.IPAddress, stream); }
        
        if (v.MachineName != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(v.MachineName, stream); }
        
        if (v.OSVersion != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(v.OSVersion, stream); }
        
        if (v.Vendor != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(v.Vendor, stream); }
        
        if (v.Model != null) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteString(v.Model, stream); }
        
        // MachineId is left out when it equals default(Guid), the same rule the string fields
        // follow for null.
        if (v.MachineId != default(System.Guid)) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteGuid(v.MachineId, stream); }
        
        // A ConfigVersion of 0 is not written.
        if (v.ConfigVersion != default(int)) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteInteger(v.ConfigVersion, stream); }
        
        if (v.RaatVersion != null) { RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteString(v.RaatVersion, stream); }
        
        // The Devices value is written as a single object by the context, not item by item here.
        if (v.Devices != null) { RemotingUtils.WriteFlexInt(9, stream); _cx.PutObject(v.Devices, stream); }
        
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var v = (RaatServer)obj;
        switch(methodid) {
        
        // Refresh returns no value, so success is answered with EmptyBytes and a failure is passed
        // through.
        case 304: {
            v.Refresh((result) => {
                if (result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        default:
            // Any other id throws before cb_result is called.
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
