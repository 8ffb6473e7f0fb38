/*
 * Converts a TuneInCountry, made of three strings and a postal flag, to and from the remoting tag
 * stream. Each string is written only when non-null, and the flag only when true. Populate assigns
 * whichever tags arrive and skips unknown ones.
 */
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {
public class Eldelin_Broker_Api_TuneInCountry_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TuneInCountry_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new TuneInCountry(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (TuneInCountry)obj;
      var id = 0;
      // Reading stops at the first tag of 0. An id outside the props array raises
      // IndexOutOfRangeException at the lookup.
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          case 1: t.Name = RemotingUtils.ReadString(r, ref pos); break;
          case 2: t.CountryId = RemotingUtils.ReadString(r, ref pos); break;
          case 3: t.ISO = RemotingUtils.ReadString(r, ref pos); break;
          case 4: t.IsPostalCountry = RemotingUtils.ReadBoolean(r, ref pos); break;
          
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (TuneInCountry)obj;
      
      if (t.Name != null) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(t.Name, stream); }
      
      if (t.CountryId != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(t.CountryId, stream); }
      
      if (t.ISO != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(t.ISO, stream); }
      
      // A false IsPostalCountry is absent from the stream, so reading back gives whatever value
      // the target already held.
      if (t.IsPostalCountry != false) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteBoolean(t.IsPostalCountry, stream); }
      
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      // Countries expose no remote methods, so the callback is told NotSupported for any method
      // id.
      cb_result(Status.NotSupported);
    }
  }
}
