/*
 * Translates PEQRemix objects to and from the remoting wire. Serialize writes the Rules and
 * Channels objects as tagged fields through the remoting context. Call handles removing a list of
 * rules and creating a rule from a creation object. A removal request carries an element count
 * followed by that many rule objects, which are gathered into a list before the call.
 */
using System.IO;
using System.Collections.Generic;
using Base;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_PEQRemix_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	
	public Eldelin_Broker_Api_PEQRemix_Adapter ( IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create ( long oid )
	{
		return new Eldelin_Broker_Api_PEQRemix_Proxy ( _cx, oid );
	}
	
	public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
	{
		Eldelin_Broker_Api_PEQRemix_Proxy o = (Eldelin_Broker_Api_PEQRemix_Proxy) obj;
		o.Populate ( props, initial, r, ref pos );
	}
	
	public void Serialize ( object obj, Stream stream )
	{
		Eldelin.Broker.Api.PEQRemix o = (Eldelin.Broker.Api.PEQRemix) obj;
		if ( null != o.Rules )
		{
			RemotingUtils.WriteFlexInt ( 1, stream );
			_cx.PutObject ( o.Rules, stream, false );  
		}
		if ( null != o.Channels )
		{
			RemotingUtils.WriteFlexInt ( 2, stream );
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
                Eldelin.Broker.Api.PEQRemix o = (Eldelin.Broker.Api.PEQRemix) obj;
		switch ( methodid )
		{
		case 400 : // RemoveRules
		{
		  // This integer comes before the element count in the request, and it is read first so
		  // that pos reaches the count.
		  int n1 = RemotingUtils.ReadInteger ( r, ref pos );
		  IList<Eldelin.Broker.Api.PEQRemixRule> p1;
		  {
		   int count = RemotingUtils.ReadInteger ( r, ref pos );
		   // A negative count is rejected as invalid data. A count of 0 yields an empty list that
		   // is still passed on.
		   if ( count < 0 )
		   {
		    throw new InvalidDataException ( "invalid element count: " + count );
		   }
		   // The initial capacity is capped by the bytes left in r, so a huge claimed count cannot
		   // force a large allocation. For example, count 1000000 with 40 bytes remaining reserves
		   // 40 slots.
		   p1 = new List<Eldelin.Broker.Api.PEQRemixRule> ( System.Math.Min ( count, System.Math.Max ( 0, r.Length - pos ) ) );
		   for ( int i1 = 0; i1 < count; i1++ )
		   {
		    Eldelin.Broker.Api.PEQRemixRule i;   
		    // Each element is decoded by the remoting context, which advances pos, and the list
		    // keeps the order the caller sent.
		    i = (Eldelin.Broker.Api.PEQRemixRule) _cx.GetObject ( r, ref pos );
		    p1.Add ( i );
		   }
		  }
		  o.RemoveRules( p1, result =>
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
		case 401 : // CreateRule
		{
		  Eldelin.Broker.Api.PEQRemixRuleCreate p1 = (Eldelin.Broker.Api.PEQRemixRuleCreate) _cx.GetObject ( r, ref pos );
		  o.CreateRule( p1, result =>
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
		default : throw new MissingMethodException ( "unknown method id: " + methodid );
		}
	}
}
