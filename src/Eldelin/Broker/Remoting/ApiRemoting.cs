/*
 * Four adapters connect broker API types to a remoting layer, one per type, and all four follow
 * the same pattern. Create builds a proxy for a remote object id, and Populate passes property
 * data to that proxy. Serialize writes a local object's non-default properties as numbered tags
 * followed by values, ending with tag 0. Call turns a numeric method id into a call on the local
 * object: it reads the arguments from a byte buffer at a shared position, then reports the outcome
 * through a byte-array result callback.
 */
using Base;
using System;
using System.Linq;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Remoting
{
  /// <summary>
  /// Remoting adapter for ParametricEqualizerConfig, covering proxy creation, property population,
  /// serialization and dispatch of methods 381 to 383.
  /// </summary>
  public class Eldelin_Broker_Api_ParametricEqualizerConfig_Adapter : ITypeAdapter
  {
    /// <summary>
    /// Shared remoting context, used to build proxies and to read or write nested objects inside
    /// argument and property payloads.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ParametricEqualizerConfig_Adapter ( IRemotingContext cx ) {
      _cx = cx;
    }
    /// <summary>
    /// The proxy keeps the context and object id, so later proxy calls refer to that remote object.
    /// </summary>
    public object Create(long oid) {
      return new Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy(_cx,oid);
    }
    /// <summary>
    /// Casts to this type's proxy, so passing any other object throws InvalidCastException; the
    /// proxy itself decodes the props starting at pos.
    /// </summary>
    public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy h = (Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy) obj;
    h.Populate(props,initial,r,ref pos);
    }
    /// <summary>
    /// Each present property is written as its tag number and then its value, and the record ends
    /// with tag 0, so a config whose Spec is null serializes as a lone 0.
    /// </summary>
    public void Serialize ( object obj, Stream stream ) {
      Zalsabex.Broker.Api.ParametricEqualizerConfig h = (Zalsabex.Broker.Api.ParametricEqualizerConfig) obj;
      if ( h.Spec != null ) { RemotingUtils.WriteFlexInt ( 1, stream ); _cx.PutObject (h.Spec, stream,false);  }
      RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind ( object obj ) {
    }
    public void Unbind ( object obj ) {
    }
    /// <summary>
    /// Arguments are read in order from r, with pos advancing past each one, so the reading order
    /// here must match the order the caller wrote them in.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r,ref int pos, ResultCallback<byte[]> cb_result )
    {
      Zalsabex.Broker.Api.ParametricEqualizerConfig h = (Zalsabex.Broker.Api.ParametricEqualizerConfig) obj;
      switch(methodid) {
        case 381: {
          Zalsabex.Broker.Api.ParametricEqualizerSpec p_0 = (Zalsabex.Broker.Api.ParametricEqualizerSpec) _cx.GetObject(r,ref pos) ;
          bool p_1 = RemotingUtils.ReadBoolean(r,ref pos) ;
          // A void method's success becomes an empty byte payload, while a failure is rewrapped as
          // a byte-array result carrying the original failure.
          h.SetSpec (p_0, p_1,new ResultCallback(result => {
            if (result.IsSuccess) { 
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            } else {
              cb_result(new Result<byte[]>(result));
            }
          }));
          break;
        }
        case 382: {
          Zalsabex.Broker.Api.ParametricEqualizerPreset p_0 = (Zalsabex.Broker.Api.ParametricEqualizerPreset) _cx.GetObject(r,ref pos) ;
          h.LoadPreset (p_0,new ResultCallback(result => {
            if (result.IsSuccess) { 
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            } else {
              cb_result(new Result<byte[]>(result));
            }
          }));
          break;
        }
        case 383: {
          h.ResetToDefault (new ResultCallback(result => {
            if (result.IsSuccess) { 
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            } else {
              cb_result(new Result<byte[]>(result));
            }
          }));
          break;
        }
        // An unknown id throws synchronously, and cb_result is not called for it.
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
      }
    }
  }
  /// <summary>
  /// Remoting adapter for ConvolutionItem: whole-filter upload, chunked upload in three steps
  /// (begin, chunk, end), and Clear, as method ids 376 to 380.
  /// </summary>
  public class Eldelin_Broker_Api_ConvolutionItem_Adapter : ITypeAdapter
  {
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ConvolutionItem_Adapter ( IRemotingContext cx ) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new Eldelin_Broker_Api_ConvolutionItem_Proxy(_cx,oid);
    }
    public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    Eldelin_Broker_Api_ConvolutionItem_Proxy h = (Eldelin_Broker_Api_ConvolutionItem_Proxy) obj;
    h.Populate(props,initial,r,ref pos);
    }
    public void Serialize ( object obj, Stream stream ) {
      Zalsabex.Broker.Api.ConvolutionItem h = (Zalsabex.Broker.Api.ConvolutionItem) obj;
      // Tags 1 and 2 are written only for a non-null name and a true flag; for example, FilterName
      // "a" with the flag false produces tag 1, the string, then tag 0.
      if ( h.FilterName != null ) { RemotingUtils.WriteFlexInt ( 1, stream ); RemotingUtils.WriteString(h.FilterName,stream);  }
      if ( h.SupportsChunkedFilterUpload != false ) { RemotingUtils.WriteFlexInt ( 2, stream ); RemotingUtils.WriteBoolean(h.SupportsChunkedFilterUpload,stream);  }
      RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind ( object obj ) {
    }
    public void Unbind ( object obj ) {
    }
    public void Call(object obj, int methodid, byte[] r,ref int pos, ResultCallback<byte[]> cb_result )
    {
      Zalsabex.Broker.Api.ConvolutionItem h = (Zalsabex.Broker.Api.ConvolutionItem) obj;
      switch(methodid) {
        case 376: {
          string p_0 = RemotingUtils.ReadString(r,ref pos) ;
          byte[] p_1 = RemotingUtils.ReadByteArray(r,ref pos) ;
          // On success, the parse result object is serialized through the context into a new
          // MemoryStream, and those bytes form the reply payload.
          h.UploadFilter (p_0, p_1,new ResultCallback<ConvolutionFilterParseResult>(result => {
            if (result.IsSuccess) { 
              using (var ms2 = new MemoryStream()) { _cx.PutObject (result.Value, ms2,false); cb_result(new Result<byte[]>(ms2.ToArray())); }
            } else {
              cb_result(new Result<byte[]>(result));
            }
          }));
          break;
        }
        case 377: {
          string p_0 = RemotingUtils.ReadString(r,ref pos) ;
          string p_1 = RemotingUtils.ReadString(r,ref pos) ;
          // No result callback is passed here, so cb_result is never invoked for id 377.
          h.BeginUploadFilter (p_0, p_1);
          break;
        }
        case 378: {
          string p_0 = RemotingUtils.ReadString(r,ref pos) ;
          byte[] p_1 = RemotingUtils.ReadByteArray(r,ref pos) ;
          // As with 377, id 378 gives the local call no callback and sends no reply through
          // cb_result.
          h.UploadFilterChunk (p_0, p_1);
          break;
        }
        case 379: {
          string p_0 = RemotingUtils.ReadString(r,ref pos) ;
          // The end step's parse result is encoded the same way as UploadFilter's, using the
          // context and a MemoryStream.
          h.EndUploadFilter (p_0,new ResultCallback<ConvolutionFilterParseResult>(result => {
            if (result.IsSuccess) { 
              using (var ms2 = new MemoryStream()) { _cx.PutObject (result.Value, ms2,false); cb_result(new Result<byte[]>(ms2.ToArray())); }
            } else {
              cb_result(new Result<byte[]>(result));
            }
          }));
          break;
        }
        case 380: {
          // Clear takes no arguments, so nothing is read from r and pos stays where it was.
          h.Clear (new ResultCallback(result => {
            if (result.IsSuccess) { 
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            } else {
              cb_result(new Result<byte[]>(result));
            }
          }));
          break;
        }
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
      }
    }
  }
  /// <summary>
  /// Remoting adapter for SpeakerSetupItem, with one remote method, SetInvertPhase (id 375).
  /// </summary>
  public class Eldelin_Broker_Api_SpeakerSetupItem_Adapter : ITypeAdapter
  {
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SpeakerSetupItem_Adapter ( IRemotingContext cx ) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new Eldelin_Broker_Api_SpeakerSetupItem_Proxy(_cx,oid);
    }
    public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    Eldelin_Broker_Api_SpeakerSetupItem_Proxy h = (Eldelin_Broker_Api_SpeakerSetupItem_Proxy) obj;
    h.Populate(props,initial,r,ref pos);
    }
    public void Serialize ( object obj, Stream stream ) {
      Zalsabex.Broker.Api.SpeakerSetupItem h = (Zalsabex.Broker.Api.SpeakerSetupItem) obj;
      if ( h.Speakers != null ) { RemotingUtils.WriteFlexInt ( 1, stream ); _cx.PutObject (h.Speakers, stream,false);  }
      // Both boolean properties are written only when true, so an item with both false emits at
      // most tag 1 for Speakers and then tag 0.
      if ( h.SupportsInvertPhase != false ) { RemotingUtils.WriteFlexInt ( 2, stream ); RemotingUtils.WriteBoolean(h.SupportsInvertPhase,stream);  }
      if ( h.InvertPhase != false ) { RemotingUtils.WriteFlexInt ( 3, stream ); RemotingUtils.WriteBoolean(h.InvertPhase,stream);  }
      RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind ( object obj ) {
    }
    public void Unbind ( object obj ) {
    }
    /// <summary>
    /// Id 375 is the only one dispatched; every other id reaches the default branch and throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r,ref int pos, ResultCallback<byte[]> cb_result )
    {
      Zalsabex.Broker.Api.SpeakerSetupItem h = (Zalsabex.Broker.Api.SpeakerSetupItem) obj;
      switch(methodid) {
        case 375: {
          bool p_0 = RemotingUtils.ReadBoolean(r,ref pos) ;
          h.SetInvertPhase (p_0,new ResultCallback(result => {
            if (result.IsSuccess) { 
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            } else {
              cb_result(new Result<byte[]>(result));
            }
          }));
          break;
        }
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
      }
    }
  }
  /// <summary>
  /// Remoting adapter for SampleRateConversionRule, with one remote method that sets or clears the
  /// output rate (id 374).
  /// </summary>
  public class Eldelin_Broker_Api_SampleRateConversionRule_Adapter : ITypeAdapter
  {
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SampleRateConversionRule_Adapter ( IRemotingContext cx ) {
      _cx = cx;
    }
    public object Create(long oid) {
      return new Eldelin_Broker_Api_SampleRateConversionRule_Proxy(_cx,oid);
    }
    public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    Eldelin_Broker_Api_SampleRateConversionRule_Proxy h = (Eldelin_Broker_Api_SampleRateConversionRule_Proxy) obj;
    h.Populate(props,initial,r,ref pos);
    }
    public void Serialize ( object obj, Stream stream ) {
      Zalsabex.Broker.Api.SampleRateConversionRule h = (Zalsabex.Broker.Api.SampleRateConversionRule) obj;
      // A zero input rate is omitted; 48000 would be written as tag 1 followed by the integer.
      if ( h.InputSampleRate != 0 ) { RemotingUtils.WriteFlexInt ( 1, stream ); RemotingUtils.WriteInteger(h.InputSampleRate,stream);  }
      // The supported-rates collection is written through the context as a nested object, not
      // element by element here.
      if ( h.SupportedOutputSampleRates != null ) { RemotingUtils.WriteFlexInt ( 2, stream ); _cx.PutObject (h.SupportedOutputSampleRates, stream,false);  }
      // OutputSampleRate is nullable: a null value is skipped entirely, and any other value goes
      // through the optional-integer writer under tag 3.
      if ( h.OutputSampleRate != null ) { RemotingUtils.WriteFlexInt ( 3, stream ); RemotingUtils.WriteOptionalInteger(h.OutputSampleRate,stream);  }
      RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind ( object obj ) {
    }
    public void Unbind ( object obj ) {
    }
    public void Call(object obj, int methodid, byte[] r,ref int pos, ResultCallback<byte[]> cb_result )
    {
      Zalsabex.Broker.Api.SampleRateConversionRule h = (Zalsabex.Broker.Api.SampleRateConversionRule) obj;
      switch(methodid) {
        case 374: {
          // The optional read can yield null, and that null is passed straight to
          // SetOutputSampleRate.
          int? p_0 = RemotingUtils.ReadOptionalInteger(r,ref pos) ;
          h.SetOutputSampleRate (p_0,new ResultCallback(result => {
            if (result.IsSuccess) { 
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            } else {
              cb_result(new Result<byte[]>(result));
            }
          }));
          break;
        }
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
      }
    }
  }
}
