using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

using NativeType = Zalsabex.Broker.Api.SkippedFile;

/// <summary>
/// Maps SkippedFile, in which the location is a nested object and the size and both timestamps are
/// optional.
/// </summary>
public class Zalsabex_Broker_Api_SkippedFile_Adapter : ITypeAdapter
{
  readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_SkippedFile_Adapter( IRemotingContext cx )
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
  o.ContentLocation = (Zalsabex.Broker.Api.ContentLocation)_cx.GetObject( r, ref pos );
  break;
case 2:
  o.Reason = RemotingUtils.ReadString( r, ref pos );
  break;
case 3:
  // FileSize is a nullable long, so files over the int range still round-trip.
  o.FileSize = RemotingUtils.ReadOptionalLong( r, ref pos );
  break;
case 4:
  o.CreationTime = RemotingUtils.ReadOptionalDateTime( r, ref pos );
  break;
case 5:
  o.ModificationTime = RemotingUtils.ReadOptionalDateTime( r, ref pos );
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
if (o.ContentLocation != null)
{
  RemotingUtils.WriteFlexInt( (int)1, stream  );
_cx.PutObject( o.ContentLocation, stream, false);
} 
if (o.Reason != null)
{
  RemotingUtils.WriteFlexInt( (int)2, stream  );
  RemotingUtils.WriteString( o.Reason, stream );
} 
// Null optionals are omitted, which makes an unknown size or time absent on the wire rather than
// zero.
if (o.FileSize != null)
{
  RemotingUtils.WriteFlexInt( (int)3, stream  );
  RemotingUtils.WriteOptionalLong( o.FileSize, stream );
} 
if (o.CreationTime != null)
{
  RemotingUtils.WriteFlexInt( (int)4, stream  );
  RemotingUtils.WriteOptionalDateTime( o.CreationTime, stream );
} 
if (o.ModificationTime != null)
{
  RemotingUtils.WriteFlexInt( (int)5, stream  );
  RemotingUtils.WriteOptionalDateTime( o.ModificationTime, stream );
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
