/*
 * Implements one ITypeAdapter per signal-path element type, each tying a remoting context to a
 * proxy class and a tagged wire format. The context kept in _cx is handed to every proxy that
 * Create builds from an object id, and Populate passes incoming bytes and the shared read position
 * on to that proxy. Serialize writes each property that differs from its default as a flex-int tag
 * and then its value, in ascending tag order, and ends the object with tag 0. No adapter
 * dispatches any remote method: Call always throws, and Bind and Unbind do nothing.
 */
using Base;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using System.IO;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for the element with a single Description property; its pattern of Create, Populate,
/// Serialize and an empty Call repeats in every adapter below, with only the proxy type, the
/// element type and the tagged fields changing.
/// </summary>
public class Eldelin_Broker_Api_ChannelMappingSignalPathElement_Adapter : ITypeAdapter {
    /// <summary>
    /// Context shared by all proxies this adapter creates; the adapters whose elements hold nested
    /// objects also use it in Serialize to write them.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ChannelMappingSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    /// <summary>
    /// Only builds a proxy bound to the context and the given object id; property values arrive
    /// later through Populate.
    /// </summary>
    public object Create(long oid){return new Eldelin_Broker_Api_ChannelMappingSignalPathElement_Proxy(_cx,oid);}
    /// <summary>
    /// The cast assumes obj came from this adapter's Create, so any other type throws
    /// InvalidCastException; pos is passed by ref so the proxy advances the caller's read position
    /// past what it consumes.
    /// </summary>
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_ChannelMappingSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    /// <summary>
    /// Example: a Description set to any non-null string gives the stream flex-int 1, the string,
    /// then flex-int 0; a null Description gives only flex-int 0.
    /// </summary>
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.ChannelMappingSignalPathElement)obj;
        // Only null is skipped, so an empty string is still written under tag 1.
        if(h.Description!=null){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteString(h.Description,stream);
        }
        // Tag 0 marks the end of the object, which is why field tags start at 1.
        RemotingUtils.WriteFlexInt(0,stream);}
    /// <summary>
    /// Nothing to attach or detach for this element type, so both hooks are no-ops.
    /// </summary>
    public void Bind(object obj){}
    public void Unbind(object obj){}
    /// <summary>
    /// The cast runs before the switch, so an object of the wrong type throws InvalidCastException
    /// rather than the unknown-method error; r, pos and cb_result are never read.
    /// </summary>
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.ChannelMappingSignalPathElement)obj;
        switch(methodid){
        // No method ids are handled, so every call ends here; the alias at the top of the file
        // makes this the remoting library's MissingMethodException, not the System one.
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element with three boolean adjustment flags, tagged 1 to 3.
/// </summary>
public class Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    /// <summary>
    /// A flag is written only when true, so the boolean that follows each tag is always true.
    /// Example: only HasGainAdjustment set writes flex-int 2, true, flex-int 0; all three false
    /// write only flex-int 0.
    /// </summary>
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.SpeakerSetupSignalPathElement)obj;
        if(h.HasDistanceAdjustment){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteBoolean(h.HasDistanceAdjustment,stream);
        }
        if(h.HasGainAdjustment){
        RemotingUtils.WriteFlexInt(2,stream);
        RemotingUtils.WriteBoolean(h.HasGainAdjustment,stream);
        }
        if(h.HasPhaseAdjustment){
        RemotingUtils.WriteFlexInt(3,stream);
        RemotingUtils.WriteBoolean(h.HasPhaseAdjustment,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.SpeakerSetupSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element whose single field is FilterCount.
/// </summary>
public class Eldelin_Broker_Api_ProceduralEQSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ProceduralEQSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_ProceduralEQSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_ProceduralEQSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.ProceduralEQSignalPathElement)obj;
        // A zero count is left out entirely, so a reader meeting only the terminator sees the same
        // thing as for a count of zero; negative counts are still written.
        if(h.FilterCount!=0){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteInteger(h.FilterCount,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.ProceduralEQSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element with one string, Mode, under tag 1.
/// </summary>
public class Eldelin_Broker_Api_UpmixingSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_UpmixingSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_UpmixingSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_UpmixingSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.UpmixingSignalPathElement)obj;
        if(h.Mode!=null){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteString(h.Mode,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.UpmixingSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element with one string, Value, under tag 1.
/// </summary>
public class Eldelin_Broker_Api_LoudnessSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_LoudnessSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_LoudnessSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_LoudnessSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.LoudnessSignalPathElement)obj;
        if(h.Value!=null){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteString(h.Value,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.LoudnessSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element whose three properties are objects rather than scalars.
/// </summary>
public class Eldelin_Broker_Api_OHDSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_OHDSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_OHDSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_OHDSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.OHDSignalPathElement)obj;
        // Nested objects go through the context's PutObject instead of a RemotingUtils writer, so
        // their encoding is decided by the context and whatever adapter it picks for their type;
        // each is written only when non-null.
        if(h.Preset!=null){
        RemotingUtils.WriteFlexInt(1,stream);
        _cx.PutObject(h.Preset,stream,false);
        }
        if(h.Vendor!=null){
        RemotingUtils.WriteFlexInt(2,stream);
        _cx.PutObject(h.Vendor,stream,false);
        }
        if(h.Product!=null){
        RemotingUtils.WriteFlexInt(3,stream);
        _cx.PutObject(h.Product,stream,false);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.OHDSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter with two fields, FilterCount and PresetName, written in tag order 1 then 2.
/// </summary>
public class Eldelin_Broker_Api_ParametricEQSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ParametricEQSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_ParametricEQSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_ParametricEQSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    /// <summary>
    /// Example: FilterCount 5 and a null PresetName give flex-int 1, integer 5, flex-int 0; tag 2
    /// appears only once PresetName is non-null.
    /// </summary>
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.ParametricEQSignalPathElement)obj;
        if(h.FilterCount!=0){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteInteger(h.FilterCount,stream);
        }
        if(h.PresetName!=null){
        RemotingUtils.WriteFlexInt(2,stream);
        RemotingUtils.WriteString(h.PresetName,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.ParametricEQSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element with two integer counts, PathCount and TapCount.
/// </summary>
public class Eldelin_Broker_Api_ConvolutionSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ConvolutionSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_ConvolutionSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_ConvolutionSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.ConvolutionSignalPathElement)obj;
        // Each count is checked on its own, so either may be present without the other; both zero
        // leaves only the terminator.
        if(h.PathCount!=0){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteInteger(h.PathCount,stream);
        }
        if(h.TapCount!=0){
        RemotingUtils.WriteFlexInt(2,stream);
        RemotingUtils.WriteInteger(h.TapCount,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.ConvolutionSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element with one integer field, SignificantBits.
/// </summary>
public class Eldelin_Broker_Api_DitherSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DitherSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_DitherSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_DitherSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.DitherSignalPathElement)obj;
        if(h.SignificantBits!=0){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteInteger(h.SignificantBits,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.DitherSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter with four optional fields: three strings and a nullable integer Rate.
/// </summary>
public class Eldelin_Broker_Api_HQPlayerSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_HQPlayerSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_HQPlayerSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_HQPlayerSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.HQPlayerSignalPathElement)obj;
        if(h.Filter!=null){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteString(h.Filter,stream);
        }
        if(h.Shaper!=null){
        RemotingUtils.WriteFlexInt(2,stream);
        RemotingUtils.WriteString(h.Shaper,stream);
        }
        // Rate is nullable, so presence is tested with HasValue rather than a zero check: a Rate
        // of 0 is still written, and only a missing value is skipped.
        if(h.Rate.HasValue){
        RemotingUtils.WriteFlexInt(3,stream);
        // WriteOptionalInteger receives the nullable itself, but the HasValue guard means it is
        // only ever called here with a value present.
        RemotingUtils.WriteOptionalInteger(h.Rate,stream);
        }
        // Mode uses tag 4 even though it is the third string, because tag 3 already belongs to
        // Rate.
        if(h.Mode!=null){
        RemotingUtils.WriteFlexInt(4,stream);
        RemotingUtils.WriteString(h.Mode,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.HQPlayerSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element with a single string, NetworkMode, under tag 1.
/// </summary>
public class Eldelin_Broker_Api_TelnorexAirSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_TelnorexAirSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_TelnorexAirSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_TelnorexAirSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.TelnorexAirSignalPathElement)obj;
        if(h.NetworkMode!=null){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteString(h.NetworkMode,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.TelnorexAirSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element with two nested objects, Device and RaatServerDevice, tagged 1 and 2.
/// </summary>
public class Eldelin_Broker_Api_RaatSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_RaatSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_RaatSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_RaatSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.RaatSignalPathElement)obj;
        // Like the three-object adapter above, both objects go through the context's PutObject
        // rather than a scalar writer, and null ones are left out.
        if(h.Device!=null){
        RemotingUtils.WriteFlexInt(1,stream);
        _cx.PutObject(h.Device,stream,false);
        }
        if(h.RaatServerDevice!=null){
        RemotingUtils.WriteFlexInt(2,stream);
        _cx.PutObject(h.RaatServerDevice,stream,false);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.RaatSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the output element: an enum-valued OutputType plus two strings.
/// </summary>
public class Eldelin_Broker_Api_OutputSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_OutputSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_OutputSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_OutputSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.OutputSignalPathElement)obj;
        // OutputType is compared with 0, so a value whose underlying number is 0 is never sent;
        // any other value is written as its int value via the cast.
        if(h.OutputType!=0){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteInteger((int)h.OutputType,stream);
        }
        // Model and SubType are independent, so a stream may carry tag 3 without tag 2.
        if(h.Model!=null){
        RemotingUtils.WriteFlexInt(2,stream);
        RemotingUtils.WriteString(h.Model,stream);
        }
        if(h.SubType!=null){
        RemotingUtils.WriteFlexInt(3,stream);
        RemotingUtils.WriteString(h.SubType,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.OutputSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter for the element with one double, GainDb.
/// </summary>
public class Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.AnalogVolumeSignalPathElement)obj;
        // The test against 0d uses floating-point equality, so a negative zero is skipped like a
        // positive one, while NaN compares unequal and is written.
        if(h.GainDb!=0d){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteDouble(h.GainDb,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.AnalogVolumeSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
/// <summary>
/// Adapter with the same single GainDb field and layout as the previous adapter, under its own
/// proxy and element types.
/// </summary>
public class Eldelin_Broker_Api_HeadroomGainSignalPathElement_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_HeadroomGainSignalPathElement_Adapter(IRemotingContext cx){_cx=cx;}
    public object Create(long oid){return new Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy(_cx,oid);}
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r,ref int pos){var h=(Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy)obj;h.Populate(props,initial,r,ref pos);}
    public void Serialize(object obj,Stream stream){var h=(Zalsabex.Broker.Api.HeadroomGainSignalPathElement)obj;
        // Same rule as above: only a GainDb that compares unequal to 0d reaches the stream, so a
        // gain of 0 dB produces just the terminator.
        if(h.GainDb!=0d){
        RemotingUtils.WriteFlexInt(1,stream);
        RemotingUtils.WriteDouble(h.GainDb,stream);
        }
        RemotingUtils.WriteFlexInt(0,stream);}
    public void Bind(object obj){}
    public void Unbind(object obj){}
    /// <summary>
    /// As in every adapter here, no method id is recognised and each call throws after the cast.
    /// </summary>
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result){
        var h=(Zalsabex.Broker.Api.HeadroomGainSignalPathElement)obj;
        switch(methodid){
        default:throw new MissingMethodException("unknown method id: "+methodid);} }
}
