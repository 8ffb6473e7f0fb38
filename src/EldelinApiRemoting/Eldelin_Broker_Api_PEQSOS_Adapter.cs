/*
 * Translates PEQSOS objects to and from the remoting wire. The object carries five double
 * coefficients, A1, A2, B0, B1 and B2, plus a Channels object. Serialize writes these under tags 1
 * to 6 in that order, and Call exposes a setter for each coefficient under ids 395 to 399. Every
 * setter reads one double and, on success, replies with empty bytes through the callback.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_PEQSOS_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	
	public Eldelin_Broker_Api_PEQSOS_Adapter ( IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create ( long oid )
	{
		return new Eldelin_Broker_Api_PEQSOS_Proxy ( _cx, oid );
	}
	
	public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
	{
		Eldelin_Broker_Api_PEQSOS_Proxy o = (Eldelin_Broker_Api_PEQSOS_Proxy) obj;
		o.Populate ( props, initial, r, ref pos );
	}
	
	public void Serialize ( object obj, Stream stream )
	{
		Eldelin.Broker.Api.PEQSOS o = (Eldelin.Broker.Api.PEQSOS) obj;
		// Each coefficient is written only when nonzero. For example, A1 0.5 and B0 1 with the
		// rest 0 write tag 1, 0.5, tag 3, 1, then the 0 terminator. A NaN coefficient compares
		// unequal to 0 and is written, while -0.0 counts as zero and is skipped.
		if ( o.A1 != 0 )
		{
			RemotingUtils.WriteFlexInt ( 1, stream );
			RemotingUtils.WriteDouble ( o.A1, stream );
		}
		if ( o.A2 != 0 )
		{
			RemotingUtils.WriteFlexInt ( 2, stream );
			RemotingUtils.WriteDouble ( o.A2, stream );
		}
		if ( o.B0 != 0 )
		{
			RemotingUtils.WriteFlexInt ( 3, stream );
			RemotingUtils.WriteDouble ( o.B0, stream );
		}
		if ( o.B1 != 0 )
		{
			RemotingUtils.WriteFlexInt ( 4, stream );
			RemotingUtils.WriteDouble ( o.B1, stream );
		}
		if ( o.B2 != 0 )
		{
			RemotingUtils.WriteFlexInt ( 5, stream );
			RemotingUtils.WriteDouble ( o.B2, stream );
		}
		// Channels goes through the remoting context instead of WriteDouble, and it is omitted
		// when null.
		if ( null != o.Channels )
		{
			RemotingUtils.WriteFlexInt ( 6, stream );
			_cx.PutObject ( o.Channels, stream, false );  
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
                Eldelin.Broker.Api.PEQSOS o = (Eldelin.Broker.Api.PEQSOS) obj;
		switch ( methodid )
		{
		case 395 : // SetA1
		{
		  // The double is read at pos and pos advances past it. SetA1 receives the value exactly
		  // as read, with no check here.
		  double p1 = RemotingUtils.ReadDouble ( r, ref pos );
		  o.SetA1 ( p1, result =>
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
		   // The switch returns right after starting the call, so the outcome reaches the caller
		   // only through cb_result.
		   return;
		}
		case 396 : // SetA2
		{
		  double p1 = RemotingUtils.ReadDouble ( r, ref pos );
		  o.SetA2 ( p1, result =>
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
		case 397 : // SetB0
		{
		  double p1 = RemotingUtils.ReadDouble ( r, ref pos );
		  o.SetB0 ( p1, result =>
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
		case 398 : // SetB1
		{
		  double p1 = RemotingUtils.ReadDouble ( r, ref pos );
		  o.SetB1 ( p1, result =>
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
		case 399 : // SetB2
		{
		  double p1 = RemotingUtils.ReadDouble ( r, ref pos );
		  o.SetB2 ( p1, result =>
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
		// Ids other than 395 to 399 throw MissingMethodException carrying the id.
		default : throw new MissingMethodException ( "unknown method id: " + methodid );
		}
	}
}
