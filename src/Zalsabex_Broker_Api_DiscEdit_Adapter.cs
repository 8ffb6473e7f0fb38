/*
 * Reads and writes a DiscEdit as tagged properties ended by a 0 tag. The title, date and image
 * wrappers go through the shared remoting context. MediaNumber, LinkEdit and MemberAlbumId are
 * written inline. This adapter is also what handles each item of AlbumEdit's Discs list.
 */
using System.IO;
using System.Linq;
using Base;

using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Zalsabex;
using Image = Zalsabex.Broker.Api.Image;


public class Zalsabex_Broker_Api_DiscEdit_Adapter:ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_DiscEdit_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new DiscEdit();
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte [] r, ref int pos)
  {
    DiscEdit h=(DiscEdit)obj;
    
    int id;
    while((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      PropertyMapping p=props[id];
      
      switch (p.LocalId)
      {
        case 1 : h.MediaNumber = RemotingUtils.ReadInteger(r, ref pos); break;
        case 2 : h.Title = (EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
        case 3 : h.ReleaseDate = (EditOptionalRef<NullDate>)_cx.GetObject(r, ref pos); break;
        case 4 : h.Image = (EditOptionalRef<Image>)_cx.GetObject(r, ref pos); break;
        // LinkEdit is carried as an optional integer and cast back to the nullable enum. This
        // matches the (int?) cast that Serialize applies.
        case 5 : h.LinkEdit = (DiscLinkEdit?)RemotingUtils.ReadOptionalInteger(r, ref pos); break;
        case 6 : h.MemberAlbumId = RemotingUtils.ReadOptionalLong(r, ref pos); break;
        default : p.Skip(r, ref pos); break;
      }
    }
  }
  
  public void Serialize(object obj, System.IO.Stream stream)
  {
    DiscEdit h=(DiscEdit)obj;
    
    // A MediaNumber of 0 is left out, so a reader's fresh object also shows 0.
    if (h.MediaNumber != 0)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteInteger(h.MediaNumber, stream);
    }

    if (h.Title != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(h.Title, stream, false);
    }

    if (h.ReleaseDate != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      _cx.PutObject(h.ReleaseDate, stream, false);
    }

    if (h.Image != null)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(h.Image, stream, false);
    }

    // Nullable fields are written only when they have a value, so an absent tag means null on the
    // reading side.
    if (h.LinkEdit.HasValue)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteOptionalInteger((int?)h.LinkEdit, stream);
    }

    if (h.MemberAlbumId.HasValue)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteOptionalLong(h.MemberAlbumId, stream);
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
  /// No remote methods are offered, so every call reports Status.NotSupported.
  /// </summary>
  public void Call(object obj, int methodid, byte [] args, ref int pos, ResultCallback<byte []> cb_result)
  {
    cb_result(Status.NotSupported);
  }
}
