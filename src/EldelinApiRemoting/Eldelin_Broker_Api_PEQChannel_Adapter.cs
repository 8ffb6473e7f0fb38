/*
 * Translates PEQChannel objects to and from the remoting wire. Create makes a proxy for a remote
 * object id, and Populate feeds received property bytes to that proxy. Serialize writes a local
 * instance, and Call decodes a request and runs it on the local object.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_PEQChannel_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	
	public Eldelin_Broker_Api_PEQChannel_Adapter ( IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create ( long oid )
	{
		return new Eldelin_Broker_Api_PEQChannel_Proxy ( _cx, oid );
	}
	
	public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
	{
		Eldelin_Broker_Api_PEQChannel_Proxy o = (Eldelin_Broker_Api_PEQChannel_Proxy) obj;
		o.Populate ( props, initial, r, ref pos );
	}
	
	public void Serialize ( object obj, Stream stream )
	{
		Eldelin.Broker.Api.PEQChannel o = (Eldelin.Broker.Api.PEQChannel) obj;
		// A field is written only when it differs from its default, as a tag followed by its
		// value. For example, IsEnabled true with Channel null and IsHidden false gives tag 2,
		// true, then the 0 terminator.
		if ( null != o.Channel )
		{
			RemotingUtils.WriteFlexInt ( 1, stream );
			_cx.PutObject ( o.Channel, stream, false );  
		}
		if ( o.IsEnabled )
		{
			RemotingUtils.WriteFlexInt ( 2, stream );
			RemotingUtils.WriteBoolean ( o.IsEnabled, stream );
		}
		if ( o.IsHidden )
		{
			RemotingUtils.WriteFlexInt ( 3, stream );
			RemotingUtils.WriteBoolean ( o.IsHidden, stream );
		}
		RemotingUtils.WriteFlexInt ( 0, stream );
	}
	
	public void Bind ( object obj )
	{
	}
	
	public void Unbind ( object obj )
	{       
	}
	
	public void Call ( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result )
	{
                Eldelin.Broker.Api.PEQChannel o = (Eldelin.Broker.Api.PEQChannel) obj;
		switch ( methodid )
		{
		case 394 : // SetEnabled
		{
		  bool p1 = RemotingUtils.ReadBoolean ( r, ref pos );
		  // The reply comes later through cb_result: empty bytes on success, otherwise the failure
		  // wrapped as a byte result.
		  o.SetEnabled ( p1, result =>
		          {
		           if ( result.IsSuccess )
		           {
		           cb_result(new Result<byte[]> ( RemotingUtils.EmptyBytes ));
		      }
		           else
		           {
		           cb_result(new Result<byte[]>(result));
		           }
		           }
		     );
		   return;
		}
		// Unknown ids throw rather than calling back.
		default : throw new MissingMethodException ( "unknown method id: " + methodid );
		}
	}
}
