/// <summary>
/// Reads and writes a WorkQueryOrdering in a tagged binary form and creates blank instances for the
/// remoting layer. Serialize writes each field that differs from its default as a field number from
/// 1 to 6 followed by its value, then a closing 0. Populate reads keys until it meets 0, maps each
/// key through the property table to a local id, and either sets the matching field or skips the
/// value. Bind and Unbind do nothing, and remote calls are refused.
/// </summary>
public class Eldelin_Broker_Api_WorkQueryOrdering_Adapter
  : Zalsabex.Broker.Remoting.ITypeAdapter
{
  readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  public Eldelin_Broker_Api_WorkQueryOrdering_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
  {
    this._cx = cx;
  }

  /// <summary>
  /// The object id is ignored, so every call returns a new instance with default fields for
  /// Populate to fill.
  /// </summary>
  public object Create(long oid)
  {
    return new Zalsabex.Broker.Api.WorkQueryOrdering();
  }

  public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var l = (Zalsabex.Broker.Api.WorkQueryOrdering)obj;
    int k;
    // A key of 0 ends the record. Any other key indexes props, so it must fall within that array.
    while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      var pm = props[k];
      switch (pm.LocalId)
      {
      case 1:
        l.Ordering = (Zalsabex.Broker.Api.WorkOrdering)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
      case 2:
        l.Direction = (Zalsabex.Broker.Api.OrderingDirection)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
      case 3:
        l.OrderByLastFirstName = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
      case 4:
        l.OrderComposersByLastFirstName = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
      case 5:
        l.NumberingSystemName = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
      case 6:
        l.AlbumDatePreference = (Zalsabex.Broker.Api.AlbumDatePreference)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
      // Unknown local ids have their value passed over by the mapping, which keeps pos aligned on
      // the next key.
      default:
        pm.Skip(r, ref pos);
        break;
      }
    }
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    var l = (Zalsabex.Broker.Api.WorkQueryOrdering)obj;
    // Fields holding 0, false or null are omitted. When read back, such a field keeps whatever
    // value the target object already holds.
    if (l.Ordering != (Zalsabex.Broker.Api.WorkOrdering)0)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
      Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)l.Ordering, stream);
    }
    if (l.Direction != (Zalsabex.Broker.Api.OrderingDirection)0)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
      Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)l.Direction, stream);
    }
    if (l.OrderByLastFirstName)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
      Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(l.OrderByLastFirstName, stream);
    }
    if (l.OrderComposersByLastFirstName)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
      Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(l.OrderComposersByLastFirstName, stream);
    }
    if (l.NumberingSystemName != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
      Zalsabex.Broker.Remoting.RemotingUtils.WriteString(l.NumberingSystemName, stream);
    }
    if (l.AlbumDatePreference != (Zalsabex.Broker.Api.AlbumDatePreference)0)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
      Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)l.AlbumDatePreference, stream);
    }
    // This closing 0 is what ends Populate's read loop.
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
  {
    // The type exposes no callable methods, so every method id gets NotSupported and no result
    // bytes.
    cb_result.Invoke(Base.Status.NotSupported);
  }
}
