/*
 * Connects Genre objects to the broker. The adapter builds and fills proxies and writes a Genre's
 * fields as tagged entries. It also forwards the Deleted event to remote listeners and lets remote
 * callers invoke Destroy. Deleted is relayed only between Bind and Unbind, so the two calls need
 * to be paired for each object. Genre's own seven fields take tags 1 to 7, and the inherited
 * GenreLite fields take tags 8 to 14.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_Genre_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Genre_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_Genre_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_Genre_Proxy) obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    var target = (Genre) obj;
    if (target.AlbumCount != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);
    RemotingUtils.WriteOptionalInteger(target.AlbumCount, stream);
    }
    if (target.MainPerformerCount != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
    RemotingUtils.WriteOptionalInteger(target.MainPerformerCount, stream);
    }
    if (target.SamplePerformers != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);
    _cx.PutObject(target.SamplePerformers, stream, false);
    }
    if (target.SampleAlbums != null)
    {
      RemotingUtils.WriteFlexInt(4, stream);
    _cx.PutObject(target.SampleAlbums, stream, false);
    }
    if (target.Description != null)
    {
      RemotingUtils.WriteFlexInt(5, stream);
    RemotingUtils.WriteString(target.Description, stream);
    }
    if (target.Subgenres != null)
    {
      RemotingUtils.WriteFlexInt(6, stream);
    _cx.PutObject(target.Subgenres, stream, false);
    }
    if (target.Image != null)
    {
      RemotingUtils.WriteFlexInt(7, stream);
    _cx.PutObject(target.Image, stream, false);
    }
    // The cast reads the inherited GenreLite properties. Their tags continue the count after
    // Genre's own seven fields.
    if (((GenreLite) target).Name != null)
    {
      RemotingUtils.WriteFlexInt(8, stream);
    RemotingUtils.WriteString(((GenreLite) target).Name, stream);
    }
    if (((GenreLite) target).IsAvailable)
    {
      RemotingUtils.WriteFlexInt(9, stream);
    RemotingUtils.WriteBoolean(((GenreLite) target).IsAvailable, stream);
    }
    if (((GenreLite) target).IsDefaultGenre)
    {
      RemotingUtils.WriteFlexInt(10, stream);
    RemotingUtils.WriteBoolean(((GenreLite) target).IsDefaultGenre, stream);
    }
    if (((GenreLite) target).Parent != null)
    {
      RemotingUtils.WriteFlexInt(11, stream);
    _cx.PutObject(((GenreLite) target).Parent, stream, false);
    }
    if (((GenreLite) target).Level != default(int))
    {
      RemotingUtils.WriteFlexInt(12, stream);
    RemotingUtils.WriteInteger(((GenreLite) target).Level, stream);
    }
    if (((GenreLite) target).SubgenreCount != default(int))
    {
      RemotingUtils.WriteFlexInt(13, stream);
    RemotingUtils.WriteInteger(((GenreLite) target).SubgenreCount, stream);
    }
    if (((GenreLite) target).Tags != null)
    {
      RemotingUtils.WriteFlexInt(14, stream);
    _cx.PutObject(((GenreLite) target).Tags, stream, false);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
    var target = (Genre) obj;
    // One adapter method handles the event for every bound Genre, so the genre's identity comes
    // from the event argument, not from adapter state.
    target.Deleted += ev_Deleted;
  }

  public void Unbind(object obj)
  {
    var target = (Genre) obj;
    // Removing the same method group undoes the subscription made in Bind. Without this, the
    // adapter would go on forwarding Deleted for that genre.
    target.Deleted -= ev_Deleted;
  }

  public void ev_Deleted(Genre obj)
  {
    // Event 141 carries an empty payload, so only the genre that raised it is passed to the
    // context.
    _cx.NotifyEvent(obj, 141, RemotingUtils.EmptyBytes);
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
  {
    var target = (Genre) obj;
    switch(methodid)
    {
      // Destroy runs synchronously, and the method returns without calling cb_result.
      case 791 /* Destroy */: 
        target.Destroy();
        return;
      default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
