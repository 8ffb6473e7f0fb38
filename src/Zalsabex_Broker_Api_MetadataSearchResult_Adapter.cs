using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

using NativeType = Zalsabex.Broker.Api.MetadataSearchResult;

/// <summary>
/// Maps MetadataSearchResult, which has a single length-prefixed list of albums.
/// </summary>
public class Zalsabex_Broker_Api_MetadataSearchResult_Adapter : ITypeAdapter
{
  readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_MetadataSearchResult_Adapter( IRemotingContext cx )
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
{
  // Skips the length prefix before reading the element count.
  var nx_1 = RemotingUtils.ReadInteger( r, ref pos );
  var n = RemotingUtils.ReadInteger( r, ref pos );
  // The capacity is bounded by the remaining bytes. For example, with n = 1,000,000 and 40 bytes
  // left, the list reserves 40 slots.
  o.Albums = new List<Zalsabex.Broker.Api.AlbumLite>( Math.Max( 0, Math.Min( n, r.Length - pos ) ) );
  for(int i1d = 0; i1d < n; ++i1d)
  {
    var y1d = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject( r, ref pos );
o.Albums.Add( y1d );  }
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
if (o.Albums != null)
{
  RemotingUtils.WriteFlexInt( (int)1, stream  );
int nosc_1 = RemotingUtils.BeginLengthPrefix( stream );
{
  RemotingUtils.WriteInteger( (int)o.Albums.Count, stream );
  foreach (var e in o.Albums)
      _cx.PutObject( e, stream, false);
RemotingUtils.EndLengthPrefix( stream, nosc_1 );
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
