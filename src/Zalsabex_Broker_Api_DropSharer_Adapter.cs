using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

using NativeType = Zalsabex.Broker.Api.DropSharer;

/// <summary>
/// Maps DropSharer to and from a tagged field stream: each present field is written as its id
/// followed by its value, and id 0 ends the record.
/// </summary>
public class Zalsabex_Broker_Api_DropSharer_Adapter : ITypeAdapter
{
  readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_DropSharer_Adapter( IRemotingContext cx )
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

    // Id 0 is the terminator, so no field may ever use id 0. Ids the type does not map fall
    // through to Skip and are stepped over.
    while (( k = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0)
    {
      var p = props[k];
      switch (p.LocalId)
      {
case 1:
  o.Username = RemotingUtils.ReadString( r, ref pos );
  break;
case 2:
  o.AvatarUrl = RemotingUtils.ReadString( r, ref pos );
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
// A null field is left out, and on read it keeps whatever Create gave it.
if (o.Username != null)
{
  RemotingUtils.WriteFlexInt( (int)1, stream  );
  RemotingUtils.WriteString( o.Username, stream );
} 
if (o.AvatarUrl != null)
{
  RemotingUtils.WriteFlexInt( (int)2, stream  );
  RemotingUtils.WriteString( o.AvatarUrl, stream );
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
