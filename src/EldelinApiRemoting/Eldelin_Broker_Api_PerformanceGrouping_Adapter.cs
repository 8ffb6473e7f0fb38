/*
 * Converts a performance grouping, which holds two integer counts, to and from tagged binary form,
 * writing each nonzero count under its local number and ending with a zero tag.
 */
using System;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_PerformanceGrouping_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_PerformanceGrouping_Adapter(IRemotingContext cx) { _cx = cx; }

  public Object Create(long oid) {
    return new Zalsabex.Broker.Api.PerformanceGrouping();
  }

  public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos) {
    Zalsabex.Broker.Api.PerformanceGrouping h = (Zalsabex.Broker.Api.PerformanceGrouping)obj;
    int prop;
    // Reads until the zero tag; each tag is mapped through props, and unknown local numbers skip
    // their value.
    while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      PropertyMapping p = props[prop];
      switch (p.LocalId) {
        case 1:  h.TrackCount = RemotingUtils.ReadInteger(r, ref pos); break;
        case 2:  h.PerformanceCount = RemotingUtils.ReadInteger(r, ref pos); break;
        default: p.Skip(r, ref pos); break;
      }
    }
  }

  public void Serialize(Object obj, System.IO.Stream stream) {
    Zalsabex.Broker.Api.PerformanceGrouping h = (Zalsabex.Broker.Api.PerformanceGrouping)obj;
    // Counts of zero are not written. Example: TrackCount 12 and PerformanceCount 0 give tag 1,
    // the integer 12, then tag 0, and reading that back leaves PerformanceCount as constructed.
    if (h.TrackCount != 0) {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteInteger(h.TrackCount, stream);
    }
    if (h.PerformanceCount != 0) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteInteger(h.PerformanceCount, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(Object obj) {}
  public void Unbind(Object obj) {}
  public void Call(Object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    cb_result(Base.Status.NotSupported);
  }
}
