using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

using NativeType = Zalsabex.Broker.Api.MatchingEdition;

/// <summary>
/// Maps MatchingEdition. Lists and ReleaseDate are wrapped in a length prefix so that readers
/// without the field can skip them whole.
/// </summary>
public class Zalsabex_Broker_Api_MatchingEdition_Adapter : ITypeAdapter
{
  readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_MatchingEdition_Adapter( IRemotingContext cx )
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
  o.AlbumEditionId = RemotingUtils.ReadOptionalLong( r, ref pos );
  break;
case 2:
  o.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject( r, ref pos );
  break;
case 3:
{
  // This first integer is the length prefix written by BeginLengthPrefix. It is read only to move
  // past it, and the element count follows.
  var nx_1 = RemotingUtils.ReadInteger( r, ref pos );
  var n = RemotingUtils.ReadInteger( r, ref pos );
  // The capacity is clamped to the bytes left and to zero, so a bogus or negative count cannot
  // force a huge allocation. Every element takes at least one byte, so the remaining bytes bound
  // the true count.
  o.Tracks = new List<Zalsabex.Broker.Api.TrackLite>( Math.Max( 0, Math.Min( n, r.Length - pos ) ) );
  // A negative n runs no iterations and leaves an empty list.
  for(int i1d = 0; i1d < n; ++i1d)
  {
    var y1d = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject( r, ref pos );
o.Tracks.Add( y1d );  }
  break;
}
case 4:
{
  var nx_2 = RemotingUtils.ReadInteger( r, ref pos );
  var n = RemotingUtils.ReadInteger( r, ref pos );
  o.Performers = new List<Zalsabex.Broker.Api.PerformerLite>( Math.Max( 0, Math.Min( n, r.Length - pos ) ) );
  for(int i2d = 0; i2d < n; ++i2d)
  {
    var y2d = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos );
o.Performers.Add( y2d );  }
  break;
}
case 5:
  o.Confidence = RemotingUtils.ReadInteger( r, ref pos );
  break;
case 6:
{
  // ReleaseDate has a length prefix like the lists. It is skipped here, and the NullDate custom
  // value reads the body.
  var nx_5 = RemotingUtils.ReadInteger( r, ref pos );
  o.ReleaseDate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read( r, ref pos );
  break;
}
case 7:
  // The nullable enum goes as an optional int, so null stays distinct from the 0 member.
  o.ReleaseMediaFormat = (Zalsabex.Broker.Api.ReleaseMediaFormat?)RemotingUtils.ReadOptionalInteger( r, ref pos );
  break;
case 8:
  o.ReleaseTitle = RemotingUtils.ReadString( r, ref pos );
  break;
case 9:
{
  var nx_8 = RemotingUtils.ReadInteger( r, ref pos );
  var n = RemotingUtils.ReadInteger( r, ref pos );
  o.ReleaseLabels = new List<String>( Math.Max( 0, Math.Min( n, r.Length - pos ) ) );
  for(int i9d = 0; i9d < n; ++i9d)
  {
    var y9d = RemotingUtils.ReadString( r, ref pos );
o.ReleaseLabels.Add( y9d );  }
  break;
}
default:
  p.Skip( r, ref pos );
  break;
}
    }
  }

  public void Serialize( object obj, Stream stream )
  {
    var o = (NativeType)obj;
if (o.AlbumEditionId != null)
{
  RemotingUtils.WriteFlexInt( (int)1, stream  );
  RemotingUtils.WriteOptionalLong( o.AlbumEditionId, stream );
} 
if (o.Album != null)
{
  RemotingUtils.WriteFlexInt( (int)2, stream  );
_cx.PutObject( o.Album, stream, false);
} 
// A null list is omitted, while an empty list is written with a count of 0. The reader keeps that
// difference, giving null versus an empty list.
if (o.Tracks != null)
{
  RemotingUtils.WriteFlexInt( (int)3, stream  );
// BeginLengthPrefix returns a marker that EndLengthPrefix uses to back-fill the byte length, so
// the two calls must pair around exactly this field's body.
int nosc_1 = RemotingUtils.BeginLengthPrefix( stream );
{
  RemotingUtils.WriteInteger( (int)o.Tracks.Count, stream );
  foreach (var e in o.Tracks)
      _cx.PutObject( e, stream, false);
RemotingUtils.EndLengthPrefix( stream, nosc_1 );
}
} 
if (o.Performers != null)
{
  RemotingUtils.WriteFlexInt( (int)4, stream  );
int nosc_2 = RemotingUtils.BeginLengthPrefix( stream );
{
  RemotingUtils.WriteInteger( (int)o.Performers.Count, stream );
  foreach (var e in o.Performers)
      _cx.PutObject( e, stream, false);
RemotingUtils.EndLengthPrefix( stream, nosc_2 );
}
} 
// A Confidence of 0 is not sent and reads back as 0.
if (o.Confidence != default(int))
{
  RemotingUtils.WriteFlexInt( (int)5, stream  );
  RemotingUtils.WriteInteger( o.Confidence, stream );
} 
if (o.ReleaseDate != null)
{
  RemotingUtils.WriteFlexInt( (int)6, stream  );
int nosc_5 = RemotingUtils.BeginLengthPrefix( stream );
      ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( o.ReleaseDate, stream );
RemotingUtils.EndLengthPrefix( stream, nosc_5 );
} 
if (o.ReleaseMediaFormat != null)
{
  RemotingUtils.WriteFlexInt( (int)7, stream  );
  RemotingUtils.WriteOptionalInteger( (int?)o.ReleaseMediaFormat, stream );
} 
if (o.ReleaseTitle != null)
{
  RemotingUtils.WriteFlexInt( (int)8, stream  );
  RemotingUtils.WriteString( o.ReleaseTitle, stream );
} 
if (o.ReleaseLabels != null)
{
  RemotingUtils.WriteFlexInt( (int)9, stream  );
int nosc_8 = RemotingUtils.BeginLengthPrefix( stream );
{
  RemotingUtils.WriteInteger( (int)o.ReleaseLabels.Count, stream );
  foreach (var e in o.ReleaseLabels)
      RemotingUtils.WriteString( e, stream );
RemotingUtils.EndLengthPrefix( stream, nosc_8 );
}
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
