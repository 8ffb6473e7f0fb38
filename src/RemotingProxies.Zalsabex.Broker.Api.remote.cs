/*
 * Maps four broker API types onto a tagged binary wire format and dispatches numbered remote calls
 * to them. Each adapter builds a proxy from an object id, hands property updates to that proxy,
 * and serializes a local object as tag/value pairs that end with tag 0. Fields holding their
 * default value (null, false, zero, the empty Guid, a nullable with no value) are left out, so a
 * reader must treat a missing tag as that default. Call reads any arguments from the byte buffer
 * at the shared position, invokes the target, and reports the outcome through the callback as
 * bytes.
 */
#pragma warning disable 

/// <summary>
/// Adapter whose serialized form is four optional string fields tagged 1 to 4, and which exposes no
/// callable methods.
/// </summary>
public class Zalsabex_Broker_Api_ExternalSourceControl_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Kept only so Create can pass it to every proxy it builds.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_ExternalSourceControl_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a new proxy for the given object id on each call; nothing here caches or reuses an
    /// earlier proxy for the same id.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ExternalSourceControl_Proxy(_cx, oid);
    }

    /// <summary>
    /// Casts obj to this adapter's proxy type, so any other type throws InvalidCastException, then
    /// forwards the buffer and position by ref so the proxy advances pos past what it consumes.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_ExternalSourceControl_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Example: UniqueId "a" with the other three properties null writes tag 1, the string "a",
    /// then tag 0. With all four null, only tag 0 is written. A null obj passes the cast and then
    /// throws NullReferenceException when UniqueId is read.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var target = (Zalsabex.Broker.Api.ExternalSourceControl)obj;
        if (null != target.UniqueId) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.UniqueId, stream);
        }
        if (null != target.DisplayName) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.DisplayName, stream);
        }
        if (null != target.ExtensionDisplayName) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.ExtensionDisplayName, stream);
        }
        if (null != target.ExtensionPublisher) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.ExtensionPublisher, stream);
        }
        // Tag 0 ends the record; a reader stops here, so no field may use tag 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind are deliberate no-ops for this type, so binding holds no per-object state.
    /// </summary>
    public void Bind(object obj) { }

    public void Unbind(object obj) { }

    /// <summary>
    /// The switch has only a default branch, so every methodid throws MissingMethodException before
    /// cb_result is called.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var target = (Zalsabex.Broker.Api.ExternalSourceControl)obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Same structure as the source control adapter above: the same four string properties under tags 1
/// to 4, and no callable methods.
/// </summary>
public class Zalsabex_Broker_Api_ExternalVolumeControl_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_ExternalVolumeControl_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ExternalVolumeControl_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_ExternalVolumeControl_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags and order match the source control adapter, so both records have the same byte layout
    /// for equal property values.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var target = (Zalsabex.Broker.Api.ExternalVolumeControl)obj;
        if (null != target.UniqueId) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.UniqueId, stream);
        }
        if (null != target.DisplayName) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.DisplayName, stream);
        }
        if (null != target.ExtensionDisplayName) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.ExtensionDisplayName, stream);
        }
        if (null != target.ExtensionPublisher) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.ExtensionPublisher, stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }

    public void Unbind(object obj) { }

    /// <summary>
    /// Any methodid reaches the default branch and throws, so no result is ever sent back.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var target = (Zalsabex.Broker.Api.ExternalVolumeControl)obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Adapter for the common device config: one boolean field on the wire, plus three asynchronous
/// methods whose results return through the callback.
/// </summary>
public class Zalsabex_Broker_Api_AudioDeviceCommonConfig_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_AudioDeviceCommonConfig_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Example: SupportsDspConfig true writes tag 1, the boolean, then tag 0; false writes only tag
    /// 0, so a reader must default the flag to false.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var target = (Zalsabex.Broker.Api.AudioDeviceCommonConfig)obj;
        if (target.SupportsDspConfig) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(target.SupportsDspConfig, stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }

    public void Unbind(object obj) { }

    /// <summary>
    /// Three method ids map to three target methods. Results arrive in callbacks, so cb_result may
    /// run after Call has returned.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var target = (Zalsabex.Broker.Api.AudioDeviceCommonConfig)obj;

        switch (methodid)
        {
            case 345:
                {
                    // On success the value is written into a fresh MemoryStream through PutObject,
                    // and that stream's bytes become the reply. The using block disposes the
                    // stream only after ToArray has copied its contents.
                    target.GetConfigInfo(result => {
                        if (result.IsSuccess) {
                            using (var stm = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, stm, false);
                                cb_result(new Base.Result<byte[]>(stm.ToArray()));
                            }
                        }
                        else {
                            // On failure no value is serialized; the failed result goes to the
                            // Base.Result<byte[]> constructor instead.
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                    break;
                }
            case 346:
                {
                    // The single argument is read from r starting at pos, and pos moves past it;
                    // the cast throws if the object read is not an AudioDeviceCommonConfigEdit.
                    var a1 = (Zalsabex.Broker.Api.AudioDeviceCommonConfigEdit)
                        _cx.GetObject(r, ref pos);
                    target.EditConfig(
                        a1,
                        result => {
                        if (result.IsSuccess) {
                            // EditConfig yields no value, so success is reported with EmptyBytes
                            // rather than a serialized object.
                            cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                        }
                        else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                    break;
                }
            case 347:
                {
                    // Uses the same serialize-on-success and forward-on-failure pattern as case
                    // 345.
                    target.GetDspConfig(result => {
                        if (result.IsSuccess) {
                            using (var stm = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, stm, false);
                                cb_result(new Base.Result<byte[]>(stm.ToArray()));
                            }
                        }
                        else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                    break;
                }
            default:
                // An id outside 345 to 347 throws synchronously, and cb_result is not called.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Adapter for ValbedorAudioDevice. It writes 22 device fields and routes pairing, setup, resync
/// delay and volume-disable calls to the device.
/// </summary>
public class Zalsabex_Broker_Api_ValbedorAudioDevice_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Used by Create for new proxies, and by Serialize and Call to write nested objects and
    /// results and to read object arguments.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_ValbedorAudioDevice_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ValbedorAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_ValbedorAudioDevice_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        // Writes up to 22 tagged fields in tag order and skips each one that holds its default.
        // Fields 10, 13, 16 and 18 are nested objects written through PutObject, so their bytes
        // follow this record's tag for that field.
        var target = (Zalsabex.Broker.Api.ValbedorAudioDevice)obj;
        if (target.ValbedorEndpointId != default(System.Guid)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid(target.ValbedorEndpointId, stream);
        }
        if (target.IsPaired) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(target.IsPaired, stream);
        }
        // Tag 3 appears only when PairedBrokerId has a value, so WriteOptionalGuid here never
        // receives an empty nullable.
        if (target.PairedBrokerId.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalGuid(target.PairedBrokerId, stream);
        }
        if (null != target.PairedBrokerName) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.PairedBrokerName, stream);
        }
        if (null != target.IPAddress) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.IPAddress, stream);
        }
        if (null != target.Model) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.Model, stream);
        }
        if (null != target.Serial) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.Serial, stream);
        }
        if (null != target.UpdateVersion) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.UpdateVersion, stream);
        }
        if (null != target.DisplayVersion) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.DisplayVersion, stream);
        }
        if (null != target.Endpoint) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(target.Endpoint, stream, false);
        }
        if (target.SupportsResyncDelay) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(target.SupportsResyncDelay, stream);
        }
        // Negative zero compares equal to 0.0 and is skipped, while NaN compares unequal and is
        // written. A reader that finds no tag 12 should use 0.0.
        if (target.ResyncDelay != 0.0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(target.ResyncDelay, stream);
        }
        if (null != target.CommonConfig) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(target.CommonConfig, stream, false);
        }
        if (target.SupportsDisableVolume) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(target.SupportsDisableVolume, stream);
        }
        if (target.DisableVolume) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(target.DisableVolume, stream);
        }
        if (null != target.Product) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(target.Product, stream, false);
        }
        if (null != target.ProductState) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.ProductState, stream);
        }
        if (null != target.BridgedProduct) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(target.BridgedProduct, stream, false);
        }
        if (null != target.BridgedProductState) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.BridgedProductState, stream);
        }
        if (null != target.Name) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.Name, stream);
        }
        if (null != target.BridgedDeviceName) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(target.BridgedDeviceName, stream);
        }
        // The enum is compared and written as its int value. Example: a member whose value is 2
        // writes tag 22 and then 2, while the zero member is omitted.
        if (0 != (int)(target.EndpointType)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)target.EndpointType, stream);
        }
        // The terminator follows the last field whether or not any fields were written.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }

    public void Unbind(object obj) { }

    /// <summary>
    /// Six method ids: 339, 340, 343 and 344 reply through cb_result from callbacks, while 341 and
    /// 342 read one argument and call a setter.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var target = (Zalsabex.Broker.Api.ValbedorAudioDevice)obj;

        switch (methodid)
        {
            case 339:
                {
                    // Pair returns a value, which is serialized into the reply bytes; Unpair below
                    // returns none and replies with EmptyBytes.
                    target.Pair(result => {
                        if (result.IsSuccess) {
                            using (var stm = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, stm, false);
                                cb_result(new Base.Result<byte[]>(stm.ToArray()));
                            }
                        }
                        else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                    break;
                }
            case 340:
                {
                    target.Unpair(result => {
                        if (result.IsSuccess) {
                            cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                        }
                        else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                    break;
                }
            case 341:
                {
                    // Reads one double from r and advances pos. The setter is called directly, and
                    // this branch never invokes cb_result.
                    var a1 = (double)
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
                    target.SetResyncDelay(a1);
                    break;
                }
            case 342:
                {
                    // Reads one boolean the same way. As with 341, no result is sent back through
                    // cb_result.
                    var a1 = (bool)
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    target.SetDisableVolume(a1);
                    break;
                }
            case 343:
                {
                    // Id 343 calls the BeginSetup overload that takes no arguments and consumes
                    // nothing from r. Id 344 below calls the overload that takes parameters.
                    target.BeginSetup(result => {
                        if (result.IsSuccess) {
                            using (var stm = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, stm, false);
                                cb_result(new Base.Result<byte[]>(stm.ToArray()));
                            }
                        }
                        else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                    break;
                }
            case 344:
                {
                    // The parameters object is read from r at pos before the call. The cast throws
                    // if the decoded object is not BeginSetupParameters, and BeginSetup is then
                    // never invoked.
                    var a1 = (Zalsabex.Broker.Api.BeginSetupParameters)
                        _cx.GetObject(r, ref pos);
                    target.BeginSetup(
                        a1,
                        result => {
                        if (result.IsSuccess) {
                            using (var stm = new System.IO.MemoryStream())
                            {
                                _cx.PutObject(result.Value, stm, false);
                                cb_result(new Base.Result<byte[]>(stm.ToArray()));
                            }
                        }
                        else {
                            cb_result(new Base.Result<byte[]>(result));
                        }
                    });
                    break;
                }
            default:
                // Any id other than 339 to 344 throws MissingMethodException, and nothing is read
                // from r.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
#pragma warning restore 
