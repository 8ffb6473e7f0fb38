/*
 * Adapters that let the remoting layer handle one preset or signal-path type each, all built the
 * same way. Create wraps an object id in a proxy, and Populate hands incoming property bytes to
 * that proxy. Serialize writes each set field as a flex-int tag followed by its value, skips null,
 * false and zero fields, and ends the record with tag 0. Call reads arguments from the request
 * buffer in order, advancing pos, and runs the matching method. Its callback turns success into an
 * empty byte result and passes failures on as a byte result. Each adapter shares one
 * IRemotingContext, which encodes nested objects and decodes object arguments.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;
using Eldelin;

/// <summary>
/// Serves the parametric equalizer preset collection, whose Call handles method ids 337 to 339
/// (delete, rename, save).
/// </summary>
public class Eldelin_Broker_Api_ParametricEqualizerPresets_Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared remoting context, used to build proxies, write nested objects and read object
    /// arguments from request bytes.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ParametricEqualizerPresets_Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Builds a client-side proxy for the given object id. Property values come later through
    /// Populate.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_ParametricEqualizerPresets_Proxy(_cx, oid); }
    /// <summary>
    /// Passes the buffer and the shared read position to the proxy. On return, pos points past
    /// whatever the proxy consumed.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_ParametricEqualizerPresets_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Writes the field as tag 1 only when Presets is non-null. With Presets null the output is
    /// just the terminating tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.ParametricEqualizerPresets)obj;
        if (obj2.Presets != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            // The nested collection is written through the context rather than inline, so its own
            // encoding is handled there.
            _cx.PutObject(obj2.Presets, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// The object is cast before the switch, so an object of the wrong type fails with a cast
    /// exception before any method id is checked.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.ParametricEqualizerPresets)obj;
        switch(methodid) { 
        case 337:
            // Reads one object reference from r at pos, which moves pos past it, and casts it to a
            // preset.
            var param0 = (Zalsabex.Broker.Api.ParametricEqualizerPreset)_cx.GetObject(r, ref pos);
            // The method returns no value, so success is reported as an empty byte array and a
            // failure result is wrapped as-is for the caller.
            obj2.Delete(param0, result=> { if(result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]>(result)); });
            break;
        case 338:
            // Rename arguments must arrive in this order, the preset reference first and then the
            // new name string, because each read advances pos.
            var param3 = (Zalsabex.Broker.Api.ParametricEqualizerPreset)_cx.GetObject(r, ref pos);
            var param4 = RemotingUtils.ReadString(r, ref pos);
            obj2.Rename(param3, param4, result=> { if(result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]>(result)); });
            break;
        case 339:
            // Save takes an equalizer config object followed by a name string, read in that order.
            var param6 = (Zalsabex.Broker.Api.ParametricEqualizerConfig)_cx.GetObject(r, ref pos);
            var param7 = RemotingUtils.ReadString(r, ref pos);
            obj2.Save(param6, param7, result=> { if(result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]>(result)); });
            break;
        // Any id outside 337 to 339 raises the remoting layer's missing-method exception with the
        // id in the message.
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for a single DSP preset, whose only serialized field is its name.
/// </summary>
public class Eldelin_Broker_Api_DspPreset_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DspPreset_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DspPreset_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_DspPreset_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.DspPreset)obj;
        // A null name is left out entirely, so the record is then just tag 0.
        if (obj2.Name != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(obj2.Name, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// This type exposes no remote methods, so every method id falls through to the exception.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.DspPreset)obj;
        switch(methodid) { 
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Same layout as the equalizer presets adapter, but for DSP presets, with method ids 334 to 336.
/// </summary>
public class Eldelin_Broker_Api_DspPresets_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DspPresets_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DspPresets_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_DspPresets_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.DspPresets)obj;
        if (obj2.Presets != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(obj2.Presets, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.DspPresets)obj;
        switch(methodid) { 
        case 334:
            // Reads one object reference and casts it to a DSP preset for deletion.
            var param0 = (Zalsabex.Broker.Api.DspPreset)_cx.GetObject(r, ref pos);
            obj2.Delete(param0, result=> { if(result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]>(result)); });
            break;
        case 335:
            // The preset reference is read before the new name, matching the order in which the
            // request arguments were written.
            var param3 = (Zalsabex.Broker.Api.DspPreset)_cx.GetObject(r, ref pos);
            var param4 = RemotingUtils.ReadString(r, ref pos);
            obj2.Rename(param3, param4, result=> { if(result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]>(result)); });
            break;
        case 336:
            // Save reads a DSP config object and then the name string under which it is stored.
            var param6 = (Zalsabex.Broker.Api.DspConfig)_cx.GetObject(r, ref pos);
            var param7 = RemotingUtils.ReadString(r, ref pos);
            obj2.Save(param6, param7, result=> { if(result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); else cb_result(new Result<byte[]>(result)); });
            break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for a signal path, which carries up to four tagged fields: quality, elements, processing
/// speed and clipping flag.
/// </summary>
public class Eldelin_Broker_Api_SignalPath_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SignalPath_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_SignalPath_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_SignalPath_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.SignalPath)obj;
        // Quality is left out when it equals the enum's default value. Otherwise it is cast to int
        // and written as a plain integer.
        if (obj2.Quality != default(Zalsabex.Broker.Api.SignalPathQuality)) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)obj2.Quality, stream);
        }
        // The element list is nested through the context, so each element is encoded by its own
        // adapter's rules.
        if (obj2.Elements != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(obj2.Elements, stream, false);
        }
        // The nullable speed is written only when it has a value, using the optional-double
        // writer.
        if (obj2.ProcessingSpeed != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalDouble(obj2.ProcessingSpeed, stream);
        }
        // Only true is written. A false flag is left out, just like a missing one.
        if (obj2.IsClipping != false) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(obj2.IsClipping, stream);
        }
        // Example: default Quality, non-null Elements, null speed and IsClipping true produce tag
        // 2 and the elements, then tag 4 and true, then 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.SignalPath)obj;
        switch(methodid) { 
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for the source element of a signal path, with nine optional fields tagged 1 to 9.
/// </summary>
public class Eldelin_Broker_Api_SourceSignalPathElement_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SourceSignalPathElement_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_SourceSignalPathElement_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_SourceSignalPathElement_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.SourceSignalPathElement)obj;
        // Each nullable field is written only when set, so tags can skip numbers. For example,
        // only SampleRate and Channels set gives 2, rate, 4, channels, 0.
        if (obj2.Format != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(obj2.Format, stream);
        }
        if (obj2.SampleRate != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalInteger(obj2.SampleRate, stream);
        }
        if (obj2.BitsPerSample != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalInteger(obj2.BitsPerSample, stream);
        }
        if (obj2.Channels != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalInteger(obj2.Channels, stream);
        }
        // The DTS flag follows the boolean rule: only true is emitted.
        if (obj2.IsDts != false) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(obj2.IsDts, stream);
        }
        if (obj2.BitRate != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalInteger(obj2.BitRate, stream);
        }
        if (obj2.MQASampleRate != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteOptionalInteger(obj2.MQASampleRate, stream);
        }
        if (obj2.ContentSource != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            // ContentSource is converted to a nullable int so it can go through the same
            // optional-integer writer as the numeric fields.
            RemotingUtils.WriteOptionalInteger((int?)obj2.ContentSource, stream);
        }
        if (obj2.AudioInputMedia != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            // The input media object is nested through the context and not written inline.
            _cx.PutObject(obj2.AudioInputMedia, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.SourceSignalPathElement)obj;
        switch(methodid) { 
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for the volume normalization element, with a single gain field.
/// </summary>
public class Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_VolumeNormalizationSignalPathElement_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.VolumeNormalizationSignalPathElement)obj;
        // Gain is left out when it compares equal to 0. That includes negative zero, but NaN
        // compares unequal and is written.
        if (obj2.GainDb != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteDouble(obj2.GainDb, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.VolumeNormalizationSignalPathElement)obj;
        switch(methodid) { 
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for the bit-depth upgrade element, with source and target bit depths as separate fields.
/// </summary>
public class Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_UpgradeBitDepthSignalPathElement_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement)obj;
        // Each depth is checked on its own. For example, From 16 and To 24 writes 1, 16, 2, 24, 0,
        // while From 0 writes only tag 2 and its value.
        if (obj2.FromBitsPerSample != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(obj2.FromBitsPerSample, stream);
        }
        if (obj2.ToBitsPerSample != 0) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(obj2.ToBitsPerSample, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement)obj;
        switch(methodid) { 
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for the cross-fade element, whose only field is its length in milliseconds.
/// </summary>
public class Eldelin_Broker_Api_CrossFadeSignalPathElement_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_CrossFadeSignalPathElement_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_CrossFadeSignalPathElement_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_CrossFadeSignalPathElement_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.CrossFadeSignalPathElement)obj;
        // A zero length is never written, so a zero cross-fade serializes as the lone terminating
        // tag 0.
        if (obj2.Milliseconds != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(obj2.Milliseconds, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.CrossFadeSignalPathElement)obj;
        switch(methodid) { 
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for the amplifier element, with two string fields.
/// </summary>
public class Eldelin_Broker_Api_AmplifierSignalPathElement_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AmplifierSignalPathElement_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_AmplifierSignalPathElement_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_AmplifierSignalPathElement_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.AmplifierSignalPathElement)obj;
        // Only a null string is skipped. Any non-null value, whatever its content, gets its tag
        // and is written.
        if (obj2.Method != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(obj2.Method, stream);
        }
        if (obj2.StringValue != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(obj2.StringValue, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.AmplifierSignalPathElement)obj;
        switch(methodid) { 
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for the DSP element, the widest record here, with ten optional fields tagged 1 to 10.
/// </summary>
public class Eldelin_Broker_Api_DspSignalPathElement_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DspSignalPathElement_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DspSignalPathElement_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var obj2 = (Eldelin_Broker_Api_DspSignalPathElement_Proxy)obj;
        obj2.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var obj2 = (Zalsabex.Broker.Api.DspSignalPathElement)obj;
        // The first six fields are strings, each written only when non-null.
        if (obj2.SubType != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(obj2.SubType, stream);
        }
        if (obj2.PresetKey != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(obj2.PresetKey, stream);
        }
        if (obj2.PresetName != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(obj2.PresetName, stream);
        }
        if (obj2.ModeName != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(obj2.ModeName, stream);
        }
        if (obj2.Model != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(obj2.Model, stream);
        }
        if (obj2.StringValue != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(obj2.StringValue, stream);
        }
        // Value and TruePeak are nullable doubles and use the optional-double writer.
        if (obj2.Value != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteOptionalDouble(obj2.Value, stream);
        }
        if (obj2.TruePeak != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteOptionalDouble(obj2.TruePeak, stream);
        }
        // The two sample rates are nullable ints, tagged 9 and 10.
        if (obj2.FromSampleRate != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteOptionalInteger(obj2.FromSampleRate, stream);
        }
        if (obj2.ToSampleRate != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteOptionalInteger(obj2.ToSampleRate, stream);
        }
        // Example: only PresetName and ToSampleRate set gives 3, name, 10, rate, 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var obj2 = (Zalsabex.Broker.Api.DspSignalPathElement)obj;
        // No remote methods exist for this element type, so every id throws.
        switch(methodid) { 
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
