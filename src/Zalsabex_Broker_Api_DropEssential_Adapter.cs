using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

using NativeType = Zalsabex.Broker.Api.DropEssential;

/// <summary>
/// Maps DropEssential. Field ids 1 to 12 are the wire contract, and both methods must keep the same
/// id for each field.
/// </summary>
public class Zalsabex_Broker_Api_DropEssential_Adapter : ITypeAdapter
{
  readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_DropEssential_Adapter( IRemotingContext cx )
  {
    _cx = cx;
  }

  public object Create( long oid )
  {
    return new NativeType();
  }

  public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
  {
    var o = (NativeType)obj;
    int k;

    while (( k = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0)
    {
      var p = props[k];
      switch (p.LocalId)
      {
case 1:
  o.ImageUrl = RemotingUtils.ReadString( r, ref pos );
  break;
case 2:
  o.ZalsabexTrackId = RemotingUtils.ReadString( r, ref pos );
  break;
case 3:
  o.DropId = RemotingUtils.ReadString( r, ref pos );
  break;
case 4:
  o.DropTrackId = RemotingUtils.ReadString( r, ref pos );
  break;
case 5:
  o.Collection = RemotingUtils.ReadString( r, ref pos );
  break;
case 6:
  o.CollectionStated = RemotingUtils.ReadBoolean( r, ref pos );
  break;
case 7:
  o.ClipM4aUrl = RemotingUtils.ReadString( r, ref pos );
  break;
case 8:
  o.ClipLengthMs = RemotingUtils.ReadOptionalInteger( r, ref pos );
  break;
case 9:
  o.TrackTitle = RemotingUtils.ReadString( r, ref pos );
  break;
case 10:
  o.AlbumTitle = RemotingUtils.ReadString( r, ref pos );
  break;
case 11:
  o.ReleaseYear = RemotingUtils.ReadOptionalInteger( r, ref pos );
  break;
case 12:
  // Sharer is read as a nested object through the context rather than as an inline string.
  o.Sharer = (Zalsabex.Broker.Api.DropSharer)_cx.GetObject( r, ref pos );
  break;
default:
  p.Skip( r, ref pos );
  break;
}
    }
  }

  public void Serialize( object obj, Stream stream )
  {
    var o = (NativeType)obj;
if (o.ImageUrl != null)
{
  RemotingUtils.WriteFlexInt( (int)1, stream  );
  RemotingUtils.WriteString( o.ImageUrl, stream );
} 
if (o.ZalsabexTrackId != null)
{
  RemotingUtils.WriteFlexInt( (int)2, stream  );
  RemotingUtils.WriteString( o.ZalsabexTrackId, stream );
} 
if (o.DropId != null)
{
  RemotingUtils.WriteFlexInt( (int)3, stream  );
  RemotingUtils.WriteString( o.DropId, stream );
} 
if (o.DropTrackId != null)
{
  RemotingUtils.WriteFlexInt( (int)4, stream  );
  RemotingUtils.WriteString( o.DropTrackId, stream );
} 
if (o.Collection != null)
{
  RemotingUtils.WriteFlexInt( (int)5, stream  );
  RemotingUtils.WriteString( o.Collection, stream );
} 
// A false CollectionStated is never written, so the reader cannot tell "false" from "absent". Both
// come back as the default.
if (o.CollectionStated)
{
  RemotingUtils.WriteFlexInt( (int)6, stream  );
  RemotingUtils.WriteBoolean( o.CollectionStated, stream );
} 
if (o.ClipM4aUrl != null)
{
  RemotingUtils.WriteFlexInt( (int)7, stream  );
  RemotingUtils.WriteString( o.ClipM4aUrl, stream );
} 
// Nullable ints are written only when they have a value. A null ClipLengthMs or ReleaseYear is
// omitted, not encoded.
if (o.ClipLengthMs != null)
{
  RemotingUtils.WriteFlexInt( (int)8, stream  );
  RemotingUtils.WriteOptionalInteger( o.ClipLengthMs, stream );
} 
if (o.TrackTitle != null)
{
  RemotingUtils.WriteFlexInt( (int)9, stream  );
  RemotingUtils.WriteString( o.TrackTitle, stream );
} 
if (o.AlbumTitle != null)
{
  RemotingUtils.WriteFlexInt( (int)10, stream  );
  RemotingUtils.WriteString( o.AlbumTitle, stream );
} 
if (o.ReleaseYear != null)
{
  RemotingUtils.WriteFlexInt( (int)11, stream  );
  RemotingUtils.WriteOptionalInteger( o.ReleaseYear, stream );
} 
if (o.Sharer != null)
{
  RemotingUtils.WriteFlexInt( (int)12, stream  );
// The trailing false is passed the same way for every nested object in these adapters.
_cx.PutObject( o.Sharer, stream, false);
} 
        RemotingUtils.WriteFlexInt( (int)0, stream  );
  }

  public void Bind( object obj )
  {
  }

  public void Unbind( object obj )
  {
  }

  public void Call( object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result )
  {
        cb_result(Status.NotSupported);
  }
}
