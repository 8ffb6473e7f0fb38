/*
 * Lets the remoting layer handle RaatServerAudioDevice objects. Create and Populate build and fill
 * a proxy for a remote object id, and Serialize writes a local device as tagged fields. Call runs
 * a numbered method on a local device and returns its outcome as bytes. Nested objects in a device
 * or in a method result are encoded by the shared IRemotingContext rather than here. Method
 * results reach the caller only through the cb_result callback, which may run after Call returns.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_RaatServerAudioDevice_Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared context, set once in the constructor, used to write nested objects with PutObject and
    /// to read object arguments with GetObject.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_RaatServerAudioDevice_Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// The proxy starts with only the context and the id; its property values come in through
    /// Populate.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RaatServerAudioDevice_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws if obj is not the proxy type that Create makes; pos is passed by ref so
        // the proxy can move it past the bytes it reads.
        var v = (Eldelin_Broker_Api_RaatServerAudioDevice_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // Each field is written as a flex-int tag followed by its value, in ascending tag order,
        // and only when it is non-null, true or non-zero. A false flag or a zero ConfigVersion
        // therefore leaves no trace on the wire. For a device with only IsEnabled true and Name
        // set, the stream is 9, true, 22, the name, then 0.
        var v = ((RaatServerAudioDevice)obj);
        
        // References to other broker objects go through the context, which chooses their encoding.
        if (v.RaatServer != null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(v.RaatServer, stream); }
        
        if (v.LocalUniqueId != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(v.LocalUniqueId, stream); }
        
        if (v.GlobalUniqueId != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(v.GlobalUniqueId, stream); }
        
        if (v.InterfaceName != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(v.InterfaceName, stream); }
        
        if (v.Vendor != null) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteString(v.Vendor, stream); }
        
        if (v.Type != null) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteString(v.Type, stream); }
        
        if (v.IsSystemOutput) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteBoolean(v.IsSystemOutput, stream); }
        
        if (v.IsUsbDevice) { RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteBoolean(v.IsUsbDevice, stream); }
        
        if (v.IsEnabled) { RemotingUtils.WriteFlexInt(9, stream); RemotingUtils.WriteBoolean(v.IsEnabled, stream); }
        
        if (v.IsConfigured) { RemotingUtils.WriteFlexInt(10, stream); RemotingUtils.WriteBoolean(v.IsConfigured, stream); }
        
        if (v.Endpoint != null) { RemotingUtils.WriteFlexInt(11, stream); _cx.PutObject(v.Endpoint, stream); }
        
        if (v.PrivateToMachineId != null) { RemotingUtils.WriteFlexInt(12, stream); RemotingUtils.WriteOptionalGuid(v.PrivateToMachineId, stream); }
        
        if (v.Status != null) { RemotingUtils.WriteFlexInt(13, stream); RemotingUtils.WriteString(v.Status, stream); }
        
        if (v.ErrorMessage != null) { RemotingUtils.WriteFlexInt(14, stream); RemotingUtils.WriteString(v.ErrorMessage, stream); }
        
        if (v.IsSecondaryDriver) { RemotingUtils.WriteFlexInt(15, stream); RemotingUtils.WriteBoolean(v.IsSecondaryDriver, stream); }
        
        if (v.ConfigVersion != default(int)) { RemotingUtils.WriteFlexInt(16, stream); RemotingUtils.WriteInteger(v.ConfigVersion, stream); }
        
        if (v.CommonConfig != null) { RemotingUtils.WriteFlexInt(17, stream); _cx.PutObject(v.CommonConfig, stream); }
        
        if (v.Product != null) { RemotingUtils.WriteFlexInt(18, stream); _cx.PutObject(v.Product, stream); }
        
        if (v.ProductState != null) { RemotingUtils.WriteFlexInt(19, stream); RemotingUtils.WriteString(v.ProductState, stream); }
        
        if (v.BridgedProduct != null) { RemotingUtils.WriteFlexInt(20, stream); _cx.PutObject(v.BridgedProduct, stream); }
        
        if (v.BridgedProductState != null) { RemotingUtils.WriteFlexInt(21, stream); RemotingUtils.WriteString(v.BridgedProductState, stream); }
        
        if (v.Name != null) { RemotingUtils.WriteFlexInt(22, stream); RemotingUtils.WriteString(v.Name, stream); }
        
        if (v.BridgedDeviceName != null) { RemotingUtils.WriteFlexInt(23, stream); RemotingUtils.WriteString(v.BridgedDeviceName, stream); }
        
        // EndpointType is sent as its int value, so the enum member equal to 0 is never written.
        if ((int)v.EndpointType != default(int)) { RemotingUtils.WriteFlexInt(24, stream); RemotingUtils.WriteInteger((int)v.EndpointType, stream); }
        
        // Tag 0 ends the field list, which is why field tags start at 1.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// Dispatches on methodid, and any arguments are read from r at pos in the order each case
    /// reads them. A returned object is encoded with PutObject, a void success sends EmptyBytes,
    /// and a failure is wrapped so that its error passes on with no bytes.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var v = (RaatServerAudioDevice)obj;
        switch(methodid) {
        case 305: {
            v.Enable((result) => {
                if (result.IsSuccess) {
                    using (var b = new MemoryStream()) {
                        _cx.PutObject(result.Value, b);
                        cb_result(new Result<byte[]>(b.ToArray()));
                    }
                }
                else {
                    // Wrapping the failed result carries its failure over to the byte-array result
                    // type.
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        case 306: {
            v.Disable((result) => {
                if (result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        case 307: {
            v.Retry((result) => {
                if (result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        case 308: {
            // The config string is the only argument, and ReadString moves pos past it.
            string config = RemotingUtils.ReadString(r, ref pos);
            v.SetConfig(config, (result) => {
                if (result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        case 309: {
            v.GetConfig((result) => {
                if (result.IsSuccess) {
                    using (var b = new MemoryStream()) {
                        // GetConfig yields a string, so it is written with WriteString rather than
                        // through the context.
                        RemotingUtils.WriteString(result.Value, b);
                        cb_result(new Result<byte[]>(b.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        case 310: {
            string config = RemotingUtils.ReadString(r, ref pos);
            v.GetConfigInfo(config, (result) => {
                if (result.IsSuccess) {
                    using (var b = new MemoryStream()) {
                        _cx.PutObject(result.Value, b);
                        cb_result(new Result<byte[]>(b.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        case 311: {
            // BeginSetup is called through the AudioDevice type; ids 311 and 312 select its
            // no-argument and its parameterized overloads.
            var f = v as AudioDevice;
            f.BeginSetup((result) => {
                if (result.IsSuccess) {
                    using (var b = new MemoryStream()) {
                        _cx.PutObject(result.Value, b);
                        cb_result(new Result<byte[]>(b.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        case 312: {
            // The setup argument is decoded by the context, and the cast throws on any other type.
            var setup = (BeginSetupParameters)_cx.GetObject(r, ref pos);
            var f = v as AudioDevice;
            f.BeginSetup(setup, (result) => {
                if (result.IsSuccess) {
                    using (var b = new MemoryStream()) {
                        _cx.PutObject(result.Value, b);
                        cb_result(new Result<byte[]>(b.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        default:
            // An unknown id throws before any callback, so cb_result is not invoked.
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
