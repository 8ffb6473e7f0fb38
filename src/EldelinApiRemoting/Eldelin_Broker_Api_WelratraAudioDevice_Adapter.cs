/*
 * Lets the remoting layer handle WelratraAudioDevice objects. Create and Populate give a proxy for
 * a remote id, and Serialize writes a local device's fields as tag-value pairs ended by tag 0.
 * Call runs one of five numbered methods on a local device. Nested objects such as Endpoint,
 * CommonConfig and the products pass through the shared context in both directions. Most results
 * come back through the cb_result callback, with the volume setter as the exception.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;
/// <summary>
/// Adapts WelratraAudioDevice for remoting; its tags start at 1 and are separate from those of the
/// other device adapter.
/// </summary>
public class Eldelin_Broker_Api_WelratraAudioDevice_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_WelratraAudioDevice_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_WelratraAudioDevice_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (Eldelin_Broker_Api_WelratraAudioDevice_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // Only non-null, true or non-zero fields are written, in ascending tag order. For example,
        // a device with IsEnabled true, DisableVolume false and nothing else set sends 5, true,
        // then 0, and DisableVolume does not appear at all.
        var v = ((WelratraAudioDevice)obj);
        
        if (v.WelratraDeviceId != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(v.WelratraDeviceId, stream); }
        
        if (v.IPAddress != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(v.IPAddress, stream); }
        
        if (v.Model != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(v.Model, stream); }
        
        if (v.Version != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(v.Version, stream); }
        
        if (v.IsEnabled) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteBoolean(v.IsEnabled, stream); }
        
        if (v.Endpoint != null) { RemotingUtils.WriteFlexInt(6, stream); _cx.PutObject(v.Endpoint, stream); }
        
        if (v.CommonConfig != null) { RemotingUtils.WriteFlexInt(7, stream); _cx.PutObject(v.CommonConfig, stream); }
        
        // SupportsDisableVolume and DisableVolume have separate tags, so either one can be sent
        // without the other.
        if (v.SupportsDisableVolume) { RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteBoolean(v.SupportsDisableVolume, stream); }
        
        if (v.DisableVolume) { RemotingUtils.WriteFlexInt(9, stream); RemotingUtils.WriteBoolean(v.DisableVolume, stream); }
        
        if (v.Product != null) { RemotingUtils.WriteFlexInt(10, stream); _cx.PutObject(v.Product, stream); }
        
        if (v.ProductState != null) { RemotingUtils.WriteFlexInt(11, stream); RemotingUtils.WriteString(v.ProductState, stream); }
        
        if (v.BridgedProduct != null) { RemotingUtils.WriteFlexInt(12, stream); _cx.PutObject(v.BridgedProduct, stream); }
        
        if (v.BridgedProductState != null) { RemotingUtils.WriteFlexInt(13, stream); RemotingUtils.WriteString(v.BridgedProductState, stream); }
        
        if (v.Name != null) { RemotingUtils.WriteFlexInt(14, stream); RemotingUtils.WriteString(v.Name, stream); }
        
        if (v.BridgedDeviceName != null) { RemotingUtils.WriteFlexInt(15, stream); RemotingUtils.WriteString(v.BridgedDeviceName, stream); }
        
        // EndpointType goes out as an int and is skipped when it equals 0.
        if ((int)v.EndpointType != default(int)) { RemotingUtils.WriteFlexInt(16, stream); RemotingUtils.WriteInteger((int)v.EndpointType, stream); }
        
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// Dispatches ids 299 to 303 the same way as the other device adapter. Arguments are read from
    /// r at pos, and object results are encoded through the context before cb_result gets the
    /// bytes.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var v = (WelratraAudioDevice)obj;
        switch(methodid) {
        case 299: {
            v.Enable((result) => {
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
        
        // Disable returns no value, so success sends EmptyBytes.
        case 300: {
            v.Disable((result) => {
                if (result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
        } break;
        
        case 301: {
            // The flag is the only argument and is read as a boolean from the request.
            bool volume = RemotingUtils.ReadBoolean(r, ref pos);
            // SetDisableVolume takes no callback, so this case returns without invoking cb_result.
            v.SetDisableVolume(volume);
        } break;
        
        case 302: {
            // BeginSetup is reached through AudioDevice; id 302 calls the overload with no
            // parameters and id 303 the one taking BeginSetupParameters.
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
        
        case 303: {
            // The parameters object is decoded from r by the context, which moves pos past it, and
            // the cast throws on any other type.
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
            // Unknown ids throw here instead of replying through cb_result.
            throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
}
