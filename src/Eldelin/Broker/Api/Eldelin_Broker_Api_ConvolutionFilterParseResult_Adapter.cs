/*
 * Converts a ConvolutionFilterParseResult to and from the remoting tag stream, including its list
 * of ConvolutionFilterParseError objects. Each error is written and read through the shared
 * remoting context rather than by this adapter. Serialize writes a tag, a length prefix, the count
 * and then each error, and Populate reads them back in the same order. Remote calls are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {

public class Eldelin_Broker_Api_ConvolutionFilterParseResult_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ConvolutionFilterParseResult_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new ConvolutionFilterParseResult(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (ConvolutionFilterParseResult)obj;
      var id = 0;
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          case 1: t.IsSuccess = RemotingUtils.ReadBoolean(r, ref pos); break;
          case 2: 
            // Consumes the length prefix that Serialize wraps around the list. Only the count
            // after it is used.
            RemotingUtils.ReadInteger(r, ref pos);
            { var n = RemotingUtils.ReadInteger(r, ref pos);
            // Capacity is capped by the bytes left: a count of 1,000,000 with 40 bytes remaining
            // reserves 40 slots. A negative count makes the List constructor throw
            // ArgumentOutOfRangeException.
            t.Errors = new List<ConvolutionFilterParseError>(Math.Min(n, r.Length - pos));
            for (var i = 0; i < n; ++i) {
              var e = (ConvolutionFilterParseError)_cx.GetObject(r, ref pos);
              t.Errors.Add(e); } }
            break;
          
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (ConvolutionFilterParseResult)obj;
      
      // A false IsSuccess is not written, so the reader keeps its own value for it.
      if (t.IsSuccess != false) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteBoolean(t.IsSuccess, stream); }
      
      if (t.Errors != null) { RemotingUtils.WriteFlexInt(2, stream);
        var __pos = RemotingUtils.BeginLengthPrefix(stream);
        RemotingUtils.WriteInteger(t.Errors.Count, stream);
        foreach (var e in t.Errors) { _cx.PutObject(e, stream, false); }; RemotingUtils.EndLengthPrefix(stream, __pos); };
      
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      cb_result(Status.NotSupported);
    }
  }
}
