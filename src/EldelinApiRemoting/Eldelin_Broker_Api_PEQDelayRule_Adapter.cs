/*
 * Translates PEQDelayRule objects to and from the remoting wire. It uses the same proxy,
 * tagged-field and request-dispatch scheme as the channel adapter, and nested objects go through
 * the shared remoting context.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_PEQDelayRule_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	
	public Eldelin_Broker_Api_PEQDelayRule_Adapter ( IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create ( long oid )
	{
		return new Eldelin_Broker_Api_PEQDelayRule_Proxy ( _cx, oid );
	}
	
	public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
	{
		Eldelin_Broker_Api_PEQDelayRule_Proxy o = (Eldelin_Broker_Api_PEQDelayRule_Proxy) obj;
		o.Populate ( props, initial, r, ref pos );
	}
	
	public void Serialize ( object obj, Stream stream )
	{
		Eldelin.Broker.Api.PEQDelayRule o = (Eldelin.Broker.Api.PEQDelayRule) obj;
		if ( null != o.Channel )
		{
			RemotingUtils.WriteFlexInt ( 1, stream );
			_cx.PutObject ( o.Channel, stream, false );  
		}
		if ( o.IsHidden )
		{
			RemotingUtils.WriteFlexInt ( 2, stream );
			RemotingUtils.WriteBoolean ( o.IsHidden, stream );
		}
		// A delay of zero is left out. Because -0.0 equals 0 it is also skipped, while NaN
		// compares unequal and is written.
		if ( o.DelayMs != 0 )
		{
			RemotingUtils.WriteFlexInt ( 3, stream );
			RemotingUtils.WriteDouble ( o.DelayMs, stream );
		}
		// Tag 0 closes the record even when no field was written.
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
                Eldelin.Broker.Api.PEQDelayRule o = (Eldelin.Broker.Api.PEQDelayRule) obj;
		switch ( methodid )
		{
		case 409 : // SetDelayMs
		{
		  // The double is read from r at pos, and pos moves past it, so the argument bytes must be
		  // laid out the way the caller wrote them.
		  double p1 = RemotingUtils.ReadDouble ( r, ref pos );
		  o.SetDelayMs ( p1, result =>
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
		   // Returning here ends the synchronous part; the answer arrives through cb_result.
		   return;
		}
		default : throw new MissingMethodException ( "unknown method id: " + methodid );
		}
	}
}
