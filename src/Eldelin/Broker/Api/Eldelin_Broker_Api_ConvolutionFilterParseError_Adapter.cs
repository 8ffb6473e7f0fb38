/*
 * Reads and writes a ConvolutionFilterParseError as a tagged field stream for the remoting layer.
 * Serialize writes each non-null field as a flex-int tag followed by its value, and closes with
 * tag 0. Populate reads tags until that 0 and sends each one through the props mapping to a field.
 * The type has no remote methods and does no bind work.
 */
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {
public class Eldelin_Broker_Api_ConvolutionFilterParseError_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ConvolutionFilterParseError_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new ConvolutionFilterParseError(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (ConvolutionFilterParseError)obj;
      var id = 0;
      // A zero tag ends the object. Fields whose tags never appear keep the values already on the
      // object.
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          case 1: t.FileName = RemotingUtils.ReadString(r, ref pos); break;
          case 2: t.LineNumber = RemotingUtils.ReadOptionalInteger(r, ref pos); break;
          case 3: t.ErrorKey = RemotingUtils.ReadString(r, ref pos); break;
          case 4: t.Value = RemotingUtils.ReadString(r, ref pos); break;
          
          // Tags this adapter does not know go to the mapping's Skip, so pos still lands on the
          // next tag.
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (ConvolutionFilterParseError)obj;
      
      if (t.FileName != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(t.FileName, stream); }
      
      if (t.LineNumber != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteOptionalInteger(t.LineNumber, stream); }
      
      if (t.ErrorKey != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(t.ErrorKey, stream); }
      
      if (t.Value != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(t.Value, stream); }
      
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      cb_result(Status.NotSupported);
    }
  }
}
