/*
 * Maps a DspChannel's Name and Channel number onto the remoting tag stream and back. The
 * PEQRemixRuleCreate adapter nests it through the remoting context for its input and output
 * channels.
 */
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {
public class Eldelin_Broker_Api_DspChannel_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DspChannel_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new DspChannel(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (DspChannel)obj;
      var id = 0;
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          case 1: t.Name = RemotingUtils.ReadString(r, ref pos); break;
          case 2: t.Channel = RemotingUtils.ReadInteger(r, ref pos); break;
          
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (DspChannel)obj;
      
      if (t.Name != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(t.Name, stream); }
      
      // Channel 0 counts as unset and is left out. A reader therefore sees 0 only through its own
      // existing value.
      if (t.Channel != 0) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteInteger(t.Channel, stream); }
      
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      // No methods can be called on a channel, so every method id gets NotSupported.
      cb_result(Status.NotSupported);
    }
  }
}
