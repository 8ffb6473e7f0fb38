/*
 * Encodes and decodes a HistoryQueryOrdering, a pair of enums for ordering and direction, in the
 * broker's keyed binary form closed by a zero key. Create makes an empty instance for Populate to
 * fill, the binding hooks do nothing, and calls return NotSupported.
 */
using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_HistoryQueryOrdering_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_HistoryQueryOrdering_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new HistoryQueryOrdering();
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    HistoryQueryOrdering h = (HistoryQueryOrdering)obj;
    int k;
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      PropertyMapping p = props[k];
      switch (p.LocalId) {
        case 1: h.Ordering = (HistoryOrdering)RemotingUtils.ReadInteger(r, ref pos); break;
        case 2: h.Direction = (OrderingDirection)RemotingUtils.ReadInteger(r, ref pos); break;
        default: p.Skip(r, ref pos); break;
      }
    }
  }

  /// <summary>
  /// Writes an enum only when it is non-zero. An ordering with 0 in both fields is sent as just the
  /// closing zero key, and Populate then leaves both fields unchanged.
  /// </summary>
  public void Serialize(object obj, Stream stream)
  {
    HistoryQueryOrdering h = (HistoryQueryOrdering)obj;
    if (h.Ordering != 0) {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteInteger((int)h.Ordering, stream);
    }

    if (h.Direction != 0) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteInteger((int)h.Direction, stream);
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
