/*
 * Maps a PerformanceQueryOrdering onto the broker's keyed binary format, where each value follows
 * an integer key and a zero key ends the object. Create supplies an empty instance, Populate fills
 * it key by key, and Serialize writes only the fields holding non-default values. The type has no
 * remote methods, so binding is a no-op and Call reports NotSupported.
 */
using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_PerformanceQueryOrdering_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_PerformanceQueryOrdering_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new PerformanceQueryOrdering();
  }

  /// <summary>
  /// Each key is looked up in props and dispatched on its LocalId. Keys whose LocalId falls outside
  /// 1 to 5 have their values passed over by p.Skip, so the cursor lands on the next key.
  /// </summary>
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    PerformanceQueryOrdering h = (PerformanceQueryOrdering)obj;
    int k;
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      PropertyMapping p = props[k];
      switch (p.LocalId) {
        case 1: h.Ordering = (PerformanceOrdering)RemotingUtils.ReadInteger(r, ref pos); break;
        case 2: h.Direction = (OrderingDirection)RemotingUtils.ReadInteger(r, ref pos); break;
        case 3: h.OrderByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 4: h.OrderComposersByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 5: h.AlbumDatePreference = (AlbumDatePreference)RemotingUtils.ReadInteger(r, ref pos); break;
        default: p.Skip(r, ref pos); break;
      }
    }
  }

  /// <summary>
  /// Writes keys as LocalIds 1 to 5 in fixed order, skipping zero enums and false booleans. For
  /// example, a non-zero Direction with everything else at its default produces key 2, its integer,
  /// and then the zero key.
  /// </summary>
  public void Serialize(object obj, Stream stream)
  {
    PerformanceQueryOrdering h = (PerformanceQueryOrdering)obj;
    if (h.Ordering != 0) {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteInteger((int)h.Ordering, stream);
    }

    if (h.Direction != 0) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteInteger((int)h.Direction, stream);
    }

    if (h.OrderByLastFirstName) {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteBoolean(h.OrderByLastFirstName, stream);
    }

    if (h.OrderComposersByLastFirstName) {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteBoolean(h.OrderComposersByLastFirstName, stream);
    }

    if (h.AlbumDatePreference != 0) {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteInteger((int)h.AlbumDatePreference, stream);
    }

    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
  {
    cb_result(Status.NotSupported);
  }
}
