/*
 * Serializes one ParametricEqualizerBand: a type string, optional Q, gain, frequency and order
 * values, and an enabled flag. Nullable fields use the Optional read and write helpers and are
 * left out when null. IsEnabled is left out when false. Populate matches Serialize tag for tag, so
 * adding a field means giving it the same number in both methods.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {
public class Eldelin_Broker_Api_ParametricEqualizerBand_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ParametricEqualizerBand_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new ParametricEqualizerBand(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (ParametricEqualizerBand)obj;
      var id = 0;
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          case 1: t.Type = RemotingUtils.ReadString(r, ref pos); break;
          // Q, GainDb and Frequency use the optional double reader, which pairs with
          // WriteOptionalDouble on the writing side.
          case 2: t.Q = RemotingUtils.ReadOptionalDouble(r, ref pos); break;
          case 3: t.GainDb = RemotingUtils.ReadOptionalDouble(r, ref pos); break;
          case 4: t.Frequency = RemotingUtils.ReadOptionalDouble(r, ref pos); break;
          case 5: t.Order = RemotingUtils.ReadOptionalInteger(r, ref pos); break;
          case 6: t.IsEnabled = RemotingUtils.ReadBoolean(r, ref pos); break;
          
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (ParametricEqualizerBand)obj;
      
      if (t.Type != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(t.Type, stream); }
      
      if (t.Q != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteOptionalDouble(t.Q, stream); }
      
      if (t.GainDb != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteOptionalDouble(t.GainDb, stream); }
      
      if (t.Frequency != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteOptionalDouble(t.Frequency, stream); }
      
      if (t.Order != null) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteOptionalInteger(t.Order, stream); }
      
      // A disabled band writes nothing for this field. Reading it back leaves IsEnabled as it
      // already was on the target object.
      if (t.IsEnabled != false) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteBoolean(t.IsEnabled, stream); }
      
      // Tag 0 closes the band, so the loop in Populate stops here.
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      cb_result(Status.NotSupported);
    }
  }
}
