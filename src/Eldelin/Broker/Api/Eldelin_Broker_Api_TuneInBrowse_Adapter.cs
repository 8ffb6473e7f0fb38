/*
 * Carries a TuneInBrowse page, a title plus a DataList of TuneInOutline entries, across the
 * remoting layer. The item list is not written element by element here. It is passed whole to the
 * remoting context's PutObject and GetObject.
 */
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {
public class Eldelin_Broker_Api_TuneInBrowse_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TuneInBrowse_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new TuneInBrowse(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (TuneInBrowse)obj;
      var id = 0;
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          case 1: t.Title = RemotingUtils.ReadString(r, ref pos); break;
          // The cast requires the decoded object to be a DataList<TuneInOutline>. A null result
          // simply leaves Items null.
          case 2: t.Items = (DataList<TuneInOutline>)_cx.GetObject(r, ref pos); break;
          
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (TuneInBrowse)obj;
      
      if (t.Title != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(t.Title, stream); }
      
      if (t.Items != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(t.Items, stream, false); }
      
      // The closing zero tag is written even when both fields are null, which produces an object
      // with no fields.
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      cb_result(Status.NotSupported);
    }
  }
}
