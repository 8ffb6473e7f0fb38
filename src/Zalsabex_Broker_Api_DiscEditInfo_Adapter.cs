/*
 * Reads and writes a DiscEditInfo as tagged properties ended by a 0 tag. Integers, optional
 * numbers, booleans and strings are written inline through RemotingUtils. The optional-ref
 * wrappers and Image go through the shared remoting context. Populate maps each wire id through
 * props, assigns only the tags present and skips any LocalId it does not know, and Serialize
 * leaves out values that are still at their defaults.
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


public class Zalsabex_Broker_Api_DiscEditInfo_Adapter:ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_DiscEditInfo_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new DiscEditInfo();
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte [] r, ref int pos)
  {
    DiscEditInfo h=(DiscEditInfo)obj;
    
    int id;
    while((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      // The wire id indexes props directly. Ids start at 1 because 0 is the terminator, and an id
      // past the array throws IndexOutOfRangeException.
      PropertyMapping p=props[id];
      
      switch (p.LocalId)
      {
        case 1 : h.MediaNumber = RemotingUtils.ReadInteger(r, ref pos); break;
        case 2 : h.TrackCount = RemotingUtils.ReadInteger(r, ref pos); break;
        // Title, ReleaseDate and Artwork come back from the context cast to EditOptionalRefInfo
        // wrappers, and Image comes back as a bare Image. A different type returned by GetObject
        // would throw InvalidCastException.
        case 3 : h.Title = (EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos); break;
        case 4 : h.ReleaseDate = (EditOptionalRefInfo<NullDate>)_cx.GetObject(r, ref pos); break;
        case 5 : h.MemberAlbumId = RemotingUtils.ReadOptionalLong(r, ref pos); break;
        // LinkSource travels as an optional integer and is cast back to the nullable enum. A
        // written member therefore returns with the same numeric value.
        case 6 : h.LinkSource = (DiscLinkSource?)RemotingUtils.ReadOptionalInteger(r, ref pos); break;
        case 7 : h.HasLinkEdit = RemotingUtils.ReadBoolean(r, ref pos); break;
        case 8 : h.Artwork = (EditOptionalRefInfo<Image>)_cx.GetObject(r, ref pos); break;
        case 9 : h.LengthSeconds = RemotingUtils.ReadInteger(r, ref pos); break;
        case 10 : h.Image = (Image)_cx.GetObject(r, ref pos); break;
        case 11 : h.MemberAlbumTitle = RemotingUtils.ReadString(r, ref pos); break;
        case 12 : h.MemberAlbumArtist = RemotingUtils.ReadString(r, ref pos); break;
        case 13 : h.MemberAlbumYear = RemotingUtils.ReadOptionalInteger(r, ref pos); break;
        default : p.Skip(r, ref pos); break;
      }
    }
  }
  
  public void Serialize(object obj, System.IO.Stream stream)
  {
    DiscEditInfo h=(DiscEditInfo)obj;
    
    if (h.MediaNumber != 0)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteInteger(h.MediaNumber, stream);
    }

    if (h.TrackCount != 0)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteInteger(h.TrackCount, stream);
    }

    if (h.Title != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      _cx.PutObject(h.Title, stream, false);
    }

    if (h.ReleaseDate != null)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(h.ReleaseDate, stream, false);
    }

    // Nullable values are written only when HasValue is true. WriteOptionalLong and
    // WriteOptionalInteger therefore always receive a value here, and a null stays null on a fresh
    // reader object.
    if (h.MemberAlbumId.HasValue)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteOptionalLong(h.MemberAlbumId, stream);
    }

    if (h.LinkSource.HasValue)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteOptionalInteger((int?)h.LinkSource, stream);
    }

    // HasLinkEdit is sent only when it is true. A false value is implied by the tag being absent.
    if (h.HasLinkEdit)
    {
      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteBoolean(h.HasLinkEdit, stream);
    }

    if (h.Artwork != null)
    {
      RemotingUtils.WriteFlexInt(8, stream);
      _cx.PutObject(h.Artwork, stream, false);
    }

    // Counts and lengths of 0, such as MediaNumber, TrackCount and LengthSeconds, are omitted. A
    // reader's fresh object then shows 0 for them as well.
    if (h.LengthSeconds != 0)
    {
      RemotingUtils.WriteFlexInt(9, stream);
      RemotingUtils.WriteInteger(h.LengthSeconds, stream);
    }

    if (h.Image != null)
    {
      RemotingUtils.WriteFlexInt(10, stream);
      _cx.PutObject(h.Image, stream, false);
    }

    if (h.MemberAlbumTitle != null)
    {
      RemotingUtils.WriteFlexInt(11, stream);
      RemotingUtils.WriteString(h.MemberAlbumTitle, stream);
    }

    if (h.MemberAlbumArtist != null)
    {
      RemotingUtils.WriteFlexInt(12, stream);
      RemotingUtils.WriteString(h.MemberAlbumArtist, stream);
    }

    if (h.MemberAlbumYear.HasValue)
    {
      RemotingUtils.WriteFlexInt(13, stream);
      RemotingUtils.WriteOptionalInteger(h.MemberAlbumYear, stream);
    }

    // This terminator stops the reader's loop.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }
  
  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte [] args, ref int pos, ResultCallback<byte []> cb_result)
  {
    cb_result(Status.NotSupported);
  }
}
