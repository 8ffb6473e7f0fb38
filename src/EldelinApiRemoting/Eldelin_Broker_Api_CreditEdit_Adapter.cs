/*
 * Reads and writes a credit edit as tagged fields, a performer id as a long and a role as a
 * string, closed by a zero tag.
 */
using System;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_CreditEdit_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_CreditEdit_Adapter(IRemotingContext cx) { _cx = cx; }

  public Object Create(long oid) {
    return new Zalsabex.Broker.Api.CreditEdit();
  }

  public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos) {
    Zalsabex.Broker.Api.CreditEdit h = (Zalsabex.Broker.Api.CreditEdit)obj;
    int prop;
    // Incoming tags go through props to local numbers; unknown ones are skipped so later fields
    // stay aligned.
    while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      PropertyMapping p = props[prop];
      switch (p.LocalId) {
        case 1:  h.Performer = RemotingUtils.ReadLong(r, ref pos); break;
        case 2:  h.Role = RemotingUtils.ReadString(r, ref pos); break;
        default: p.Skip(r, ref pos); break;
      }
    }
  }

  public void Serialize(Object obj, System.IO.Stream stream) {
    Zalsabex.Broker.Api.CreditEdit h = (Zalsabex.Broker.Api.CreditEdit)obj;
    // A Performer of zero and a null Role are omitted, and Populate then leaves them as
    // constructed, so an empty credit is just the zero tag.
    if (h.Performer != 0) {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteLong(h.Performer, stream);
    }
    if (h.Role != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteString(h.Role, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(Object obj) {}
  public void Unbind(Object obj) {}
  public void Call(Object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    cb_result(Base.Status.NotSupported);
  }
}
