/*
 * Carries ParametricEqualizerConfig across the remoting layer. Create and Populate build and fill
 * a proxy, Serialize writes the host object's Spec as tagged data, and Call decodes calls 377 to
 * 379 and runs them on the host. Each call completes through cb_result with an empty byte array on
 * success, or with the failed result otherwise.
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

public class Eldelin_Broker_Api_ParametricEqualizerConfig_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ParametricEqualizerConfig_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        // The cast requires a proxy produced by Create.
        var host = (Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy) obj;
        host.Populate( props, initial, r, ref pos );
    }

    public void Serialize( object obj, Stream stream )
    {
        var host = (global::Zalsabex.Broker.Api.ParametricEqualizerConfig) obj;
        // Spec is written only when non-null, as tag 1 followed by the object written through the
        // context. Tag 0 always ends the record, so a null Spec yields just the terminator.
        if( ((object)(host.Spec)) != null )
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( ((object)(host.Spec)), stream, false );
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
        var host = (global::Zalsabex.Broker.Api.ParametricEqualizerConfig) obj;

        switch ( methodid )
        {
          case 377:
          {
              // The spec comes back from the context as an object and is cast, so a value of
              // another type throws before SetSpec runs. The boolean is read after it, matching
              // the sender's order.
              var arg1 = (global::Zalsabex.Broker.Api.ParametricEqualizerSpec) _cx.GetObject( r, ref pos );
              var arg2 = RemotingUtils.ReadBoolean( r, ref pos );
              host.SetSpec( arg1, arg2, result =>
              {
                  if ( result.IsSuccess ) cb_result.Invoke( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                  else cb_result.Invoke( new Result<byte[]>( result ) );
              } );
              break;
          }
          case 378:
          {
              var arg1 = (global::Zalsabex.Broker.Api.ParametricEqualizerPreset) _cx.GetObject( r, ref pos );
              host.LoadPreset( arg1, result =>
              {
                  if ( result.IsSuccess ) cb_result.Invoke( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                  else cb_result.Invoke( new Result<byte[]>( result ) );
              } );
              break;
          }
          case 379:
          {
              // ResetToDefault takes no arguments, so nothing is read from r.
              host.ResetToDefault( result =>
              {
                  if ( result.IsSuccess ) cb_result.Invoke( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                  else cb_result.Invoke( new Result<byte[]>( result ) );
              } );
              break;
          }
          // Unknown ids throw MissingMethodException.
          default:

            throw new MissingMethodException( "unknown method id: " + methodid );
        }

    }
}
