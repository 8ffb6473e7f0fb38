/*
 * Bridges four broker API types to the remoting layer through one ITypeAdapter per type. Create
 * wraps an object id in that type's Eldelin proxy, and Populate hands incoming property bytes to
 * that proxy. Serialize writes a local object as tagged fields and closes with tag 0. Call turns a
 * numeric method id plus an argument buffer into a call on the local object, then turns the
 * method's completion into a byte-array result for cb_result. Every adapter shares one
 * IRemotingContext, which reads and writes any nested objects.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Linq;
using System.IO;
using Zalsabex.Broker.Api;
using Base;

//Type Adapters

public class Zalsabex_Broker_Api_ParametricEqualizerConfig_Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared context used to build proxies and to read or write nested objects inside arguments,
    /// fields and results.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Zalsabex_Broker_Api_ParametricEqualizerConfig_Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// The object id is passed to the proxy unchanged, and no lookup happens here, so each call to
    /// Create builds a new proxy instance.
    /// </summary>
    public object Create(Int64 oid){ return new Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, Byte[] r, ref int pos)
    {
        // The cast means obj must be the proxy that Create returned; any other object throws
        // InvalidCastException before any bytes are read.
        Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy h = (Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy)obj;
        // The proxy reads from r and moves pos itself, so the caller's position ends up after
        // whatever the proxy used.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ParametricEqualizerConfig h = (Zalsabex.Broker.Api.ParametricEqualizerConfig)obj;
        // A field is written only when it is set, as a tag number followed by its value, so a null
        // Spec produces no bytes at all.
        if( h.Spec!=null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(h.Spec, stream, false); }
        // Tag 0 closes the field list, so an object with no set fields serializes to the
        // terminator alone.
        RemotingUtils.WriteFlexInt(0, stream); //END
    }
    /// <summary>
    /// Both binding hooks do nothing for this type.
    /// </summary>
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// Arguments are read from r in parameter order, and each read moves pos forward, so the reads
    /// must stay in the order the caller wrote them.
    /// </summary>
    public void Call(object obj, int methodid, Byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.ParametricEqualizerConfig fn = (Zalsabex.Broker.Api.ParametricEqualizerConfig)obj;
        switch (methodid)
        {
            case 391: {//Zalsabex.Broker.Api.ParametricEqualizerConfig.SetSpec
                // The spec is read first so that pos sits on the boolean that follows it.
                Zalsabex.Broker.Api.ParametricEqualizerSpec arg0 = (Zalsabex.Broker.Api.ParametricEqualizerSpec)_cx.GetObject(r, ref pos);
                bool arg1 = RemotingUtils.ReadBoolean(r, ref pos);
                // A method that only reports success or failure answers with
                // RemotingUtils.EmptyBytes on success; on failure the failed result is passed
                // through as a Result<byte[]>.
                ResultCallback cb0_248a88 = (result) => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } };//(Result result)

                fn.SetSpec(arg0, arg1, cb0_248a88);break;
            }//method Zalsabex.Broker.Api.ParametricEqualizerConfig.SetSpec

            case 392: {//Zalsabex.Broker.Api.ParametricEqualizerConfig.LoadPreset
                Zalsabex.Broker.Api.ParametricEqualizerPreset arg0 = (Zalsabex.Broker.Api.ParametricEqualizerPreset)_cx.GetObject(r, ref pos);
                ResultCallback cb0_248b18 = (result) => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } };//(Result result)

                fn.LoadPreset(arg0, cb0_248b18);break;
            }//method Zalsabex.Broker.Api.ParametricEqualizerConfig.LoadPreset

            case 393: {//Zalsabex.Broker.Api.ParametricEqualizerConfig.ResetToDefault
                ResultCallback cb0_248ba5 = (result) => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } };//(Result result)

                fn.ResetToDefault(cb0_248ba5);break;
            }//method Zalsabex.Broker.Api.ParametricEqualizerConfig.ResetToDefault

            // An id with no case here throws rather than completing, so cb_result is never called
            // for it.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

public class Zalsabex_Broker_Api_ConvolutionItem_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Zalsabex_Broker_Api_ConvolutionItem_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(Int64 oid){ return new Eldelin_Broker_Api_ConvolutionItem_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, Byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ConvolutionItem_Proxy h = (Eldelin_Broker_Api_ConvolutionItem_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ConvolutionItem h = (Zalsabex.Broker.Api.ConvolutionItem)obj;
        // FilterName is tag 1 and is skipped when null, which a reader cannot tell apart from an
        // object that has no name.
        if( h.FilterName!=null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(h.FilterName, stream); }
        // A boolean is written only when true, so the stored value is always true and a false
        // value is shown by the tag being absent.
        if( h.SupportsChunkedFilterUpload) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteBoolean(h.SupportsChunkedFilterUpload, stream); }
        RemotingUtils.WriteFlexInt(0, stream); //END
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, Byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.ConvolutionItem fn = (Zalsabex.Broker.Api.ConvolutionItem)obj;
        switch (methodid)
        {
            case 386: {//Zalsabex.Broker.Api.ConvolutionItem.UploadFilter
                string arg0 = RemotingUtils.ReadString(r, ref pos);
                Byte[] arg1 = RemotingUtils.ReadByteArray(r, ref pos);
                // On success the parse result goes through _cx.PutObject into a fresh
                // MemoryStream, and the buffer's bytes become the reply; the stream is disposed
                // once the bytes are copied out.
                ResultCallback<Zalsabex.Broker.Api.ConvolutionFilterParseResult> cb0_2450ed = (result) => { if (result.IsSuccess) { using (MemoryStream sb0_245115 = new MemoryStream()) { _cx.PutObject(result.Value, sb0_245115, false); cb_result(new Result<byte[]>(sb0_245115.ToArray())); } } else { cb_result(new Result<byte[]>(result)); }};//(Result{ConvolutionFilterParseResult} result)

                fn.UploadFilter(arg0, arg1, cb0_2450ed);break;
            }//method Zalsabex.Broker.Api.ConvolutionItem.UploadFilter

            case 387: {//Zalsabex.Broker.Api.ConvolutionItem.BeginUploadFilter
                string arg0 = RemotingUtils.ReadString(r, ref pos);
                string arg1 = RemotingUtils.ReadString(r, ref pos);

                // No callback is passed to this method, so for this id Call itself never invokes
                // cb_result.
                fn.BeginUploadFilter(arg0, arg1);break;
            }//method Zalsabex.Broker.Api.ConvolutionItem.BeginUploadFilter

            case 388: {//Zalsabex.Broker.Api.ConvolutionItem.UploadFilterChunk
                string arg0 = RemotingUtils.ReadString(r, ref pos);
                Byte[] arg1 = RemotingUtils.ReadByteArray(r, ref pos);

                // Like the begin step, this id hands the chunk over without a callback and never
                // reaches cb_result from here.
                fn.UploadFilterChunk(arg0, arg1);break;
            }//method Zalsabex.Broker.Api.ConvolutionItem.UploadFilterChunk

            case 389: {//Zalsabex.Broker.Api.ConvolutionItem.EndUploadFilter
                string arg0 = RemotingUtils.ReadString(r, ref pos);
                ResultCallback<Zalsabex.Broker.Api.ConvolutionFilterParseResult> cb0_2452ce = (result) => { if (result.IsSuccess) { using (MemoryStream sb0_245331 = new MemoryStream()) { _cx.PutObject(result.Value, sb0_245331, false); cb_result(new Result<byte[]>(sb0_245331.ToArray())); } } else { cb_result(new Result<byte[]>(result)); }};//(Result{ConvolutionFilterParseResult} result)

                // Only the final step returns a parse result, encoded the same way as the one-shot
                // upload.
                fn.EndUploadFilter(arg0, cb0_2452ce);break;
            }//method Zalsabex.Broker.Api.ConvolutionItem.EndUploadFilter

            case 390: {//Zalsabex.Broker.Api.ConvolutionItem.Clear
                ResultCallback cb0_24541b = (result) => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } };//(Result result)

                fn.Clear(cb0_24541b);break;
            }//method Zalsabex.Broker.Api.ConvolutionItem.Clear

            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

public class Zalsabex_Broker_Api_SpeakerSetupItem_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Zalsabex_Broker_Api_SpeakerSetupItem_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(Int64 oid){ return new Eldelin_Broker_Api_SpeakerSetupItem_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, Byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_SpeakerSetupItem_Proxy h = (Eldelin_Broker_Api_SpeakerSetupItem_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.SpeakerSetupItem h = (Zalsabex.Broker.Api.SpeakerSetupItem)obj;
        // Tags 1 to 3 follow the field order; for example, SupportsInvertPhase false with
        // InvertPhase true writes tag 3, the value true and then tag 0, with nothing written for
        // tags 1 and 2.
        if( h.Speakers!=null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(h.Speakers, stream, false); }
        if( h.SupportsInvertPhase) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteBoolean(h.SupportsInvertPhase, stream); }
        if( h.InvertPhase) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteBoolean(h.InvertPhase, stream); }
        RemotingUtils.WriteFlexInt(0, stream); //END
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, Byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.SpeakerSetupItem fn = (Zalsabex.Broker.Api.SpeakerSetupItem)obj;
        switch (methodid)
        {
            case 385: {//Zalsabex.Broker.Api.SpeakerSetupItem.SetInvertPhase
                bool arg0 = RemotingUtils.ReadBoolean(r, ref pos);
                ResultCallback cb0_2456e4 = (result) => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } };//(Result result)

                fn.SetInvertPhase(arg0, cb0_2456e4);break;
            }//method Zalsabex.Broker.Api.SpeakerSetupItem.SetInvertPhase

            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

public class Zalsabex_Broker_Api_SampleRateConversionRule_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Zalsabex_Broker_Api_SampleRateConversionRule_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(Int64 oid){ return new Eldelin_Broker_Api_SampleRateConversionRule_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, Byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_SampleRateConversionRule_Proxy h = (Eldelin_Broker_Api_SampleRateConversionRule_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.SampleRateConversionRule h = (Zalsabex.Broker.Api.SampleRateConversionRule)obj;
        // A rate of 0 counts as unset. For example, an input rate of 48000 with the other two
        // fields empty writes tag 1, the integer 48000 and then tag 0.
        if( h.InputSampleRate!=0) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteInteger(h.InputSampleRate, stream); }
        if( h.SupportedOutputSampleRates!=null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(h.SupportedOutputSampleRates, stream, false); }
        // OutputSampleRate is written only when HasValue is true, yet it still goes through the
        // optional-integer writer.
        if( h.OutputSampleRate.HasValue) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteOptionalInteger(h.OutputSampleRate, stream); }
        RemotingUtils.WriteFlexInt(0, stream); //END
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, Byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.SampleRateConversionRule fn = (Zalsabex.Broker.Api.SampleRateConversionRule)obj;
        switch (methodid)
        {
            case 384: {//Zalsabex.Broker.Api.SampleRateConversionRule.SetOutputSampleRate
                // The argument may come back with no value, and it is passed to
                // SetOutputSampleRate as it is, with no value still allowed.
                int? arg0 = RemotingUtils.ReadOptionalInteger(r, ref pos);
                ResultCallback cb0_24581e = (result) => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } };//(Result result)

                fn.SetOutputSampleRate(arg0, cb0_24581e);break;
            }//method Zalsabex.Broker.Api.SampleRateConversionRule.SetOutputSampleRate

            // Every adapter ends the same way, and an id that belongs to another type's adapter
            // throws here as well.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
