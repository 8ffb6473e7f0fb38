/*
 * Adapts SpeakerSetupItem for remoting. Proxies are created and populated from property data, and
 * host objects are written as tagged fields. Call dispatches method 371 to SetInvertPhase,
 * replying with empty bytes on success or with the failed result otherwise.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Broker = Eldelin.Broker;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

public class Eldelin_Broker_Api_SpeakerSetupItem_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SpeakerSetupItem_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_SpeakerSetupItem_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        // Requires a proxy from Create; any other object fails the cast.
        var host = (Eldelin_Broker_Api_SpeakerSetupItem_Proxy) obj;
        host.Populate( props, initial, r, ref pos );
    }

    public void Serialize( object obj, Stream stream )
    {
        var host = (global::Zalsabex.Broker.Api.SpeakerSetupItem) obj;
        // Speakers is written through the context when non-null, while the two flags are written
        // only when true. Example: Speakers null, SupportsInvertPhase true and InvertPhase false
        // write tag 2 and true, then 0. A reader therefore takes a missing flag as false.
        if( ((object)(host.Speakers)) != null )
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( ((object)(host.Speakers)), stream, false );
        }
        if( host.SupportsInvertPhase )
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteBoolean( host.SupportsInvertPhase, stream );
        }
        if( host.InvertPhase )
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteBoolean( host.InvertPhase, stream );
        }
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj )
    {
    }

    public void Unbind( object obj )
    {
    }

    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result )
    {
        var host = (global::Zalsabex.Broker.Api.SpeakerSetupItem) obj;

        switch ( methodid )
        {
          case 371:
          {
              // The new phase setting is the only argument, and pos advances past it before the
              // host call.
              var arg1 = RemotingUtils.ReadBoolean( r, ref pos );
              host.SetInvertPhase( arg1, result =>
              {
                  if ( result.IsSuccess ) cb_result.Invoke( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                  else cb_result.Invoke( new Result<byte[]>( result ) );
              } );
              break;
          }
          // Other ids throw MissingMethodException.
          default:

            throw new MissingMethodException( "unknown method id: " + methodid );
        }
    }
}
