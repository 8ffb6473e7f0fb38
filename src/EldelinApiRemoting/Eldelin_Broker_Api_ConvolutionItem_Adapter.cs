/*
 * Bridges the remoting layer and ConvolutionItem objects. Proxies are created and filled from
 * received property data, and host-side objects are written out as tagged fields. Incoming method
 * calls are decoded by numeric id and dispatched to the host object. Call reads arguments from r
 * in wire order, advancing pos, then hands the host's asynchronous outcome to cb_result as bytes.
 * The shared IRemotingContext is used both to build proxies and to serialize returned objects.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Broker = Eldelin.Broker;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

public class Eldelin_Broker_Api_ConvolutionItem_Adapter : ITypeAdapter
{
    /// <summary>
    /// Set once in the constructor; passed to every proxy built here and used to write object
    /// results into byte arrays.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ConvolutionItem_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_ConvolutionItem_Proxy( _cx, oid );
    }

    /// <summary>
    /// obj must be a proxy made by Create, since any other type fails the cast. The proxy reads its
    /// properties from r and moves pos past them.
    /// </summary>
    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        var host = (Eldelin_Broker_Api_ConvolutionItem_Proxy) obj;
        host.Populate( props, initial, r, ref pos );
    }

    /// <summary>
    /// Writes each non-default property as a tag followed by its value, then ends with tag 0.
    /// Example: FilterName "a" with chunked upload false gives tag 1, the string, then 0. Tag 2
    /// appears only when the flag is true, so a reader must treat absent tags as default values.
    /// </summary>
    public void Serialize( object obj, Stream stream )
    {
        var host = (global::Zalsabex.Broker.Api.ConvolutionItem) obj;
        if( ((object)(host.FilterName)) != null )
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteString( host.FilterName, stream );
        }
        if( host.SupportsChunkedFilterUpload )
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteBoolean( host.SupportsChunkedFilterUpload, stream );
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
        var host = (global::Zalsabex.Broker.Api.ConvolutionItem) obj;

        // Arguments are read in the order the caller wrote them. Reading out of order would
        // misplace pos for every later field.
        switch ( methodid )
        {
          case 372:
          {
              var arg1 = RemotingUtils.ReadString( r, ref pos );
              var arg2 = RemotingUtils.ReadByteArray( r, ref pos );
              // On success the returned object is serialized into a byte array through the context
              // and sent as the reply. On failure the failed result is passed on instead.
              host.UploadFilter( arg1, arg2, result =>
              {
                  if ( result.IsSuccess )
                  {
                      // to return objects in a byte[], we need to pre-serialize...
                                          
                      using( var ms = new MemoryStream() )
                      {
                          _cx.PutObject( result.Value, ms, false );
                          cb_result.Invoke( new Result<byte[]>( ms.ToArray() ) );
                      }
                  }
                  else cb_result.Invoke( new Result<byte[]>( result ) );
              } );
              break;
          }
          case 373:
          {
              var arg1 = RemotingUtils.ReadString( r, ref pos );
              var arg2 = RemotingUtils.ReadString( r, ref pos );
              // Cases 373 and 374 return without invoking cb_result.
              host.BeginUploadFilter( arg1, arg2 );
              break;
          }
          case 374:
          {
              var arg1 = RemotingUtils.ReadString( r, ref pos );
              var arg2 = RemotingUtils.ReadByteArray( r, ref pos );
              host.UploadFilterChunk( arg1, arg2 );
              break;
          }
          case 375:
          {
              var arg1 = RemotingUtils.ReadString( r, ref pos );
              host.EndUploadFilter( arg1, result =>
              {
                  if ( result.IsSuccess )
                  {
                      // to return objects in a byte[], we need to pre-serialize...
                                          
                      using( var ms = new MemoryStream() )
                      {
                          _cx.PutObject( result.Value, ms, false );
                          cb_result.Invoke( new Result<byte[]>( ms.ToArray() ) );
                      }
                  }
                  else cb_result.Invoke( new Result<byte[]>( result ) );
              } );
              break;
          }
          case 376:
          {
              host.Clear( result =>
              {
                  if ( result.IsSuccess ) cb_result.Invoke( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
                  else cb_result.Invoke( new Result<byte[]>( result ) );
              } );
              break;
          }
          // Ids outside 372 to 376 throw here before anything is read from r.
          default:

            throw new MissingMethodException( "unknown method id: " + methodid );
        }
    }
}
