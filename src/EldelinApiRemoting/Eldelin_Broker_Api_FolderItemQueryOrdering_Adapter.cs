/*
 * Converts a FolderItemQueryOrdering to and from the keyed binary form the broker remoting layer
 * uses, acting as its ITypeAdapter. Create returns a fresh instance, Populate fills it from a
 * buffer, and Serialize writes it back as a run of key/value pairs closed by a zero key. The
 * instance has no remote behaviour: the binding hooks do nothing and every method call is answered
 * with NotSupported.
 */
using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_FolderItemQueryOrdering_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_FolderItemQueryOrdering_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new FolderItemQueryOrdering();
  }

  /// <summary>
  /// Reads keys until it meets a zero key. Each key indexes props, and that mapping's LocalId picks
  /// the field, so a key whose mapping has LocalId 3 sets OrderByLastFirstName. A LocalId not
  /// handled here goes to p.Skip, so the cursor still moves past its value. Fields with no key in
  /// the buffer keep whatever value the object already had.
  /// </summary>
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    FolderItemQueryOrdering h = (FolderItemQueryOrdering)obj;
    int k;
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      PropertyMapping p = props[k];
      switch (p.LocalId) {
        case 1: h.Ordering = (FolderItemOrdering)RemotingUtils.ReadInteger(r, ref pos); break;
        case 2: h.Direction = (OrderingDirection)RemotingUtils.ReadInteger(r, ref pos); break;
        case 3: h.OrderByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 4: h.OrderComposersByLastFirstName = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 5: h.OrderVariousArtistsByAlbumTitle = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 6: h.AlbumDatePreference = (AlbumDatePreference)RemotingUtils.ReadInteger(r, ref pos); break;
        case 7: h.VariousArtistsSortKey = RemotingUtils.ReadString(r, ref pos); break;
        default: p.Skip(r, ref pos); break;
      }
    }
  }

  /// <summary>
  /// Writes only non-default values: enums other than 0, true booleans and a non-null sort key,
  /// each preceded by its LocalId as the key. An all-default object comes out as the single zero
  /// key.
  /// </summary>
  public void Serialize(object obj, Stream stream)
  {
    FolderItemQueryOrdering h = (FolderItemQueryOrdering)obj;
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

    if (h.OrderVariousArtistsByAlbumTitle) {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteBoolean(h.OrderVariousArtistsByAlbumTitle, stream);
    }

    if (h.AlbumDatePreference != 0) {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteInteger((int)h.AlbumDatePreference, stream);
    }

    if (h.VariousArtistsSortKey != null) {
      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteString(h.VariousArtistsSortKey, stream);
    }

    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  /// <summary>
  /// Every method id gets NotSupported through the callback, and nothing in args is read.
  /// </summary>
  public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
  {
    cb_result(Status.NotSupported);
  }
}
