/*
 * Converts BrowserGenre objects to and from the broker's wire form. Create builds a proxy for a
 * remote object id, and Populate hands incoming bytes to that proxy. Serialize writes the local
 * object's fields as tagged entries. Bind and Unbind attach nothing, and Call accepts no method
 * id, so the type carries data but no remote events or calls.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_BrowserGenre_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_BrowserGenre_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_BrowserGenre_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_BrowserGenre_Proxy) obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    // Each field is written as a FlexInt tag followed by its value, and only when the value
    // differs from null, false or zero. A reader therefore has to treat a missing tag as that
    // default.
    var target = (BrowserGenre) obj;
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
    if (target.Image != null)
    {
      RemotingUtils.WriteFlexInt(5, stream);
    _cx.PutObject(target.Image, stream, false);
    }
    // Fields inherited from GenreLite follow BrowserGenre's own fields and take tags 6 to 12.
    // GenreLite's own adapter numbers the same properties 1 to 7.
    if (((GenreLite) target).Name != null)
    {
      RemotingUtils.WriteFlexInt(6, stream);
    RemotingUtils.WriteString(((GenreLite) target).Name, stream);
    }
    if (((GenreLite) target).IsAvailable)
    {
      RemotingUtils.WriteFlexInt(7, stream);
    RemotingUtils.WriteBoolean(((GenreLite) target).IsAvailable, stream);
    }
    if (((GenreLite) target).IsDefaultGenre)
    {
      RemotingUtils.WriteFlexInt(8, stream);
    RemotingUtils.WriteBoolean(((GenreLite) target).IsDefaultGenre, stream);
    }
    if (((GenreLite) target).Parent != null)
    {
      RemotingUtils.WriteFlexInt(9, stream);
    _cx.PutObject(((GenreLite) target).Parent, stream, false);
    }
    if (((GenreLite) target).Level != default(int))
    {
      RemotingUtils.WriteFlexInt(10, stream);
    RemotingUtils.WriteInteger(((GenreLite) target).Level, stream);
    }
    if (((GenreLite) target).SubgenreCount != default(int))
    {
      RemotingUtils.WriteFlexInt(11, stream);
    RemotingUtils.WriteInteger(((GenreLite) target).SubgenreCount, stream);
    }
    if (((GenreLite) target).Tags != null)
    {
      RemotingUtils.WriteFlexInt(12, stream);
    _cx.PutObject(((GenreLite) target).Tags, stream, false);
    }
    // Tag 0 closes the record. Value tags here start at 1, so no field carries the terminator's
    // number.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
  {
    var target = (BrowserGenre) obj;
    switch(methodid)
    {
      default:
        // Every method id reaches this branch, because the switch has no other case.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
