using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

using NativeType = Zalsabex.Broker.Api.AuxFileDocumentProperties;

/// <summary>
/// Maps AuxFileDocumentProperties, whose only field is the Format enum, sent as its integer value.
/// </summary>
public class Zalsabex_Broker_Api_AuxFileDocumentProperties_Adapter : ITypeAdapter
{
  readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_AuxFileDocumentProperties_Adapter( IRemotingContext cx )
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
  // The integer is cast to the enum without a range check, so a value this side does not define is
  // stored as is.
  o.Format = (Zalsabex.Broker.Api.DocumentFormat)RemotingUtils.ReadInteger( r, ref pos );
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
// Format is omitted when it equals the enum default (the 0 value). The reader then keeps the
// default, which gives the same result.
if (o.Format != default(Zalsabex.Broker.Api.DocumentFormat))
{
  RemotingUtils.WriteFlexInt( (int)1, stream  );
  RemotingUtils.WriteInteger( (int)o.Format, stream );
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
