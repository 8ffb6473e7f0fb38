/*
 * Converts a performer relationship, made of a nested performer object and an enum relationship
 * type, to and from tagged binary form ending in a zero tag. The performer goes through the
 * remoting context, while the type travels as its integer value.
 */
using System;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_PerformerRelationship_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_PerformerRelationship_Adapter(IRemotingContext cx) { _cx = cx; }

  public Object Create(long oid) {
    return new Zalsabex.Broker.Api.PerformerRelationship();
  }

  public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos) {
    Zalsabex.Broker.Api.PerformerRelationship h = (Zalsabex.Broker.Api.PerformerRelationship)obj;
    int prop;
    while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      PropertyMapping p = props[prop];
      switch (p.LocalId) {
        case 1:  h.Performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos); break;
        // The integer is cast straight to the enum, so a number with no named member is kept as
        // is.
        case 2:  h.RelationshipType = (Zalsabex.Broker.Api.PerformerRelationshipType)RemotingUtils.ReadInteger(r, ref pos); break;
        default: p.Skip(r, ref pos); break;
      }
    }
  }

  public void Serialize(Object obj, System.IO.Stream stream) {
    Zalsabex.Broker.Api.PerformerRelationship h = (Zalsabex.Broker.Api.PerformerRelationship)obj;
    if (h.Performer != null) {
      RemotingUtils.WriteFlexInt(1, stream);
      _cx.PutObject(h.Performer, stream, false);
    }
    // A relationship type whose numeric value is zero is omitted, so the reader keeps the
    // constructed value for it.
    if (h.RelationshipType != 0) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteInteger((int)h.RelationshipType, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(Object obj) {}
  public void Unbind(Object obj) {}
  public void Call(Object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    cb_result(Base.Status.NotSupported);
  }
}
