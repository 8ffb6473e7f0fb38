/*
 * Writes and reads a ParametricEqualizerSpec: optional y-axis bounds in dB, an overall gain, and a
 * list of ParametricEqualizerBand objects. The band list is framed by a length prefix and a count.
 * Each band is encoded through the remoting context. Populate reads the framing in the same order
 * Serialize writes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {

public class Eldelin_Broker_Api_ParametricEqualizerSpec_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ParametricEqualizerSpec_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new ParametricEqualizerSpec(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (ParametricEqualizerSpec)obj;
      var id = 0;
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          case 1: t.YAxisMinDb = RemotingUtils.ReadOptionalDouble(r, ref pos); break;
          case 2: t.YAxisMaxDb = RemotingUtils.ReadOptionalDouble(r, ref pos); break;
          case 3: t.GainDb = RemotingUtils.ReadDouble(r, ref pos); break;
          case 4: 
            // Reads past the length prefix. The band count follows it.
            RemotingUtils.ReadInteger(r, ref pos);
            { var n = RemotingUtils.ReadInteger(r, ref pos);
            // A hostile or corrupt count cannot force a huge allocation: n = 500 with 12 bytes
            // left reserves 12 slots. A negative n throws ArgumentOutOfRangeException.
            t.Bands = new List<ParametricEqualizerBand>(Math.Min(n, r.Length - pos));
            // Bands are read in the order they were written, so list order survives the round
            // trip. An empty list reads back as an empty list, not null.
            for (var i = 0; i < n; ++i) {
              var e = (ParametricEqualizerBand)_cx.GetObject(r, ref pos);
              t.Bands.Add(e); } }
            break;
          
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (ParametricEqualizerSpec)obj;
      
      if (t.YAxisMinDb != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteOptionalDouble(t.YAxisMinDb, stream); }
      
      if (t.YAxisMaxDb != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteOptionalDouble(t.YAxisMaxDb, stream); }
      
      if (t.GainDb != 0.0) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteDouble(t.GainDb, stream); }
      
      // A null Bands is omitted entirely. An empty list is different: it still writes tag 4 and a
      // count of 0.
      if (t.Bands != null) { RemotingUtils.WriteFlexInt(4, stream);
        var __pos = RemotingUtils.BeginLengthPrefix(stream);
        RemotingUtils.WriteInteger(t.Bands.Count, stream);
        foreach (var e in t.Bands) { _cx.PutObject(e, stream, false); }; RemotingUtils.EndLengthPrefix(stream, __pos); };
      
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      cb_result(Status.NotSupported);
    }
  }
}
