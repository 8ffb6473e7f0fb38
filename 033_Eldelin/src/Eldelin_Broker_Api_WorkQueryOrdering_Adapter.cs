public class Eldelin_Broker_Api_WorkQueryOrdering_Adapter
  : Eldelin.Broker.Remoting.ITypeAdapter
{
  readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
  public Eldelin_Broker_Api_WorkQueryOrdering_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
  {
    this._cx = cx;
  }

  public object Create(long oid)
  {
    // The object id is not used; every call yields a fresh default ordering.
    return new Eldelin.Broker.Api.WorkQueryOrdering();
  }

  public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var l = (Eldelin.Broker.Api.WorkQueryOrdering)obj;
    int k;
    // Field ids are read until a zero terminator; each id indexes props, so it must be below
    // props.Length or the lookup throws.
    while ((k = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      var pm = props[k];
      // Dispatch is on the mapped LocalId rather than the wire id, so the two numbering schemes
      // may differ.
      switch (pm.LocalId)
      {
      case 1:
        l.Ordering = (Eldelin.Broker.Api.WorkOrdering)Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
      case 2:
        l.Direction = (Eldelin.Broker.Api.OrderingDirection)Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
      case 3:
        l.OrderByLastFirstName = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
      case 4:
        l.OrderComposersByLastFirstName = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
      case 5:
        l.NumberingSystemName = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
      case 6:
        l.AlbumDatePreference = (Eldelin.Broker.Api.AlbumDatePreference)Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
      default:
        // Unknown fields are skipped with the mapping's own reader, which keeps pos aligned for
        // the fields after it.
        pm.Skip(r, ref pos);
        break;
      }
    }
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    var l = (Eldelin.Broker.Api.WorkQueryOrdering)obj;
    // Fields equal to their default (zero enum, false, null string) are not written, so a reader
    // keeps whatever value the object already had for them.
    if (l.Ordering != (Eldelin.Broker.Api.WorkOrdering)0)
    {
      Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
      Eldelin.Broker.Remoting.RemotingUtils.WriteInteger((int)l.Ordering, stream);
    }
    if (l.Direction != (Eldelin.Broker.Api.OrderingDirection)0)
    {
      Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
      Eldelin.Broker.Remoting.RemotingUtils.WriteInteger((int)l.Direction, stream);
    }
    if (l.OrderByLastFirstName)
    {
      Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
      Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(l.OrderByLastFirstName, stream);
    }
    if (l.OrderComposersByLastFirstName)
    {
      Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
      Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(l.OrderComposersByLastFirstName, stream);
    }
    // An empty string is still written; only null is left out.
    if (l.NumberingSystemName != null)
    {
      Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
      Eldelin.Broker.Remoting.RemotingUtils.WriteString(l.NumberingSystemName, stream);
    }
    if (l.AlbumDatePreference != (Eldelin.Broker.Api.AlbumDatePreference)0)
    {
      Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
      Eldelin.Broker.Remoting.RemotingUtils.WriteInteger((int)l.AlbumDatePreference, stream);
    }
    // A zero id ends the field list, so Populate stops here; without it the reader runs on into
    // whatever follows in the buffer.
    Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
  {
    cb_result.Invoke(Base.Status.NotSupported);
  }
}
