/*
 * Encodes a PEQRemixRuleCreate, whose input and output channels are nested DspChannel objects
 * handled by the remoting context, and whose gain and phase flag are plain values. Populate and
 * Serialize use the same tag numbers, 1 to 4, for these fields.
 */
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {
public class Eldelin_Broker_Api_PEQRemixRuleCreate_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQRemixRuleCreate_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new PEQRemixRuleCreate(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (PEQRemixRuleCreate)obj;
      var id = 0;
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          // The context decodes the nested object. A non-null result of another type makes this
          // cast throw InvalidCastException.
          case 1: t.InputChannel = (DspChannel)_cx.GetObject(r, ref pos); break;
          case 2: t.OutputChannel = (DspChannel)_cx.GetObject(r, ref pos); break;
          case 3: t.GainDb = RemotingUtils.ReadDouble(r, ref pos); break;
          case 4: t.InvertPhase = RemotingUtils.ReadBoolean(r, ref pos); break;
          
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (PEQRemixRuleCreate)obj;
      
      if (t.InputChannel != null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(t.InputChannel, stream, false); }
      
      if (t.OutputChannel != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(t.OutputChannel, stream, false); }
      
      // Exactly 0.0 is skipped, and because -0.0 == 0.0, negative zero is skipped too. NaN
      // compares unequal to 0.0, so it is written.
      if (t.GainDb != 0.0) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteDouble(t.GainDb, stream); }
      
      if (t.InvertPhase != false) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteBoolean(t.InvertPhase, stream); }
      
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      cb_result(Status.NotSupported);
    }
  }
}
