/*
 * Maps SampleRateConversionRule between host objects and remoting proxies. Serialize writes up to
 * three tagged properties. Call handles only method 370, which sets the output rate from an
 * optional integer read off the wire. Success replies with empty bytes, and failure forwards the
 * failed result.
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

public class Eldelin_Broker_Api_SampleRateConversionRule_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SampleRateConversionRule_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_SampleRateConversionRule_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        var host = (Eldelin_Broker_Api_SampleRateConversionRule_Proxy) obj;
        host.Populate( props, initial, r, ref pos );
    }

    public void Serialize( object obj, Stream stream )
    {
        // Each property is skipped when it holds its default. Example: InputSampleRate 48000,
        // SupportedOutputSampleRates null and OutputSampleRate unset write tag 1 and 48000, then
        // 0. An input rate of 0 is never written, so a reader cannot tell it from an absent one.
        var host = (global::Zalsabex.Broker.Api.SampleRateConversionRule) obj;
        if( host.InputSampleRate != 0 )
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteInteger( host.InputSampleRate, stream );
        }
        if( ((object)(host.SupportedOutputSampleRates)) != null )
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            _cx.PutObject( ((object)(host.SupportedOutputSampleRates)), stream, false );
        }
        // Tag 3 appears only when a value exists, yet it is still written in optional form, so the
        // reader must decode it as an optional integer.
        if( host.OutputSampleRate.HasValue == true )
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteOptionalInteger( host.OutputSampleRate, stream );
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
        var host = (global::Zalsabex.Broker.Api.SampleRateConversionRule) obj;

        switch ( methodid )
        {
          case 370:
          {
              // The argument may hold no value; it is passed to SetOutputSampleRate exactly as
              // read.
              var arg1 = RemotingUtils.ReadOptionalInteger( r, ref pos );
              host.SetOutputSampleRate( arg1, result =>
              {
                  if ( result.IsSuccess ) cb_result.Invoke( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                  else cb_result.Invoke( new Result<byte[]>( result ) );
              } );
              break;
          }
          // Any id other than 370 throws.
          default:

            throw new MissingMethodException( "unknown method id: " + methodid );
        }
    }
}
