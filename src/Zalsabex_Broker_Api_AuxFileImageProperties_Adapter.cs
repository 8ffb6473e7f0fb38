using System;
using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

using NativeType = Zalsabex.Broker.Api.AuxFileImageProperties;

/// <summary>
/// Maps AuxFileImageProperties. The enum and ints are written only when they are non-default.
/// </summary>
public class Zalsabex_Broker_Api_AuxFileImageProperties_Adapter : ITypeAdapter
{
  readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_AuxFileImageProperties_Adapter( IRemotingContext cx )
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
  o.Format = (ImageFormat)RemotingUtils.ReadInteger( r, ref pos );
  break;
case 2:
  o.Width = RemotingUtils.ReadInteger( r, ref pos );
  break;
case 3:
  o.Height = RemotingUtils.ReadInteger( r, ref pos );
  break;
case 4:
  o.Bpp = RemotingUtils.ReadInteger( r, ref pos );
  break;
case 5:
  o.Type = RemotingUtils.ReadString( r, ref pos );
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
if (o.Format != default(ImageFormat))
{
  RemotingUtils.WriteFlexInt( (int)1, stream  );
  RemotingUtils.WriteInteger( (int)o.Format, stream );
} 
// A zero Width, Height or Bpp is not sent, and it reads back as zero because the field is left
// untouched.
if (o.Width != default(int))
{
  RemotingUtils.WriteFlexInt( (int)2, stream  );
  RemotingUtils.WriteInteger( o.Width, stream );
} 
if (o.Height != default(int))
{
  RemotingUtils.WriteFlexInt( (int)3, stream  );
  RemotingUtils.WriteInteger( o.Height, stream );
} 
if (o.Bpp != default(int))
{
  RemotingUtils.WriteFlexInt( (int)4, stream  );
  RemotingUtils.WriteInteger( o.Bpp, stream );
} 
if (o.Type != null)
{
  RemotingUtils.WriteFlexInt( (int)5, stream  );
  RemotingUtils.WriteString( o.Type, stream );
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
