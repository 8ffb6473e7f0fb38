/*
 * Translates PEQRemixRule objects to and from the remoting wire. Create and Populate manage the
 * proxy, and Serialize writes up to four tagged fields. Call decodes one setter request per method
 * id and forwards it to the local rule. Channel arguments arrive as objects resolved by the shared
 * remoting context, while gain and phase arrive as plain values.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_PEQRemixRule_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	
	public Eldelin_Broker_Api_PEQRemixRule_Adapter ( IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create ( long oid )
	{
		return new Eldelin_Broker_Api_PEQRemixRule_Proxy ( _cx, oid );
	}
	
	public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
	{
		Eldelin_Broker_Api_PEQRemixRule_Proxy o = (Eldelin_Broker_Api_PEQRemixRule_Proxy) obj;
		o.Populate ( props, initial, r, ref pos );
	}
	
	public void Serialize ( object obj, Stream stream )
	{
		Eldelin.Broker.Api.PEQRemixRule o = (Eldelin.Broker.Api.PEQRemixRule) obj;
		if ( null != o.InputChannel )
		{
			RemotingUtils.WriteFlexInt ( 1, stream );
			_cx.PutObject ( o.InputChannel, stream, false );  
		}
		// Input and output channels have separate tags, 1 and 2, so either can be absent on its
		// own.
		if ( null != o.OutputChannel )
		{
			RemotingUtils.WriteFlexInt ( 2, stream );
			_cx.PutObject ( o.OutputChannel, stream, false );  
		}
		// A gain of 0 dB is omitted. A rule with only InvertPhase set writes tag 4, true, then 0.
		if ( o.GainDb != 0 )
		{
			RemotingUtils.WriteFlexInt ( 3, stream );
			RemotingUtils.WriteDouble ( o.GainDb, stream );
		}
		if ( o.InvertPhase )
		{
			RemotingUtils.WriteFlexInt ( 4, stream );
			RemotingUtils.WriteBoolean ( o.InvertPhase, stream );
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
                Eldelin.Broker.Api.PEQRemixRule o = (Eldelin.Broker.Api.PEQRemixRule) obj;
		switch ( methodid )
		{
		case 402 : // SetInputChannel
		{
		  // The channel is decoded through the remoting context and then cast. An object of
		  // another type makes the cast throw before SetInputChannel runs.
		  Eldelin.Broker.Api.DspChannel p1 = (Eldelin.Broker.Api.DspChannel) _cx.GetObject ( r, ref pos );
		  o.SetInputChannel( p1, result =>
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
		case 403 : // SetOutputChannel
		{
		  Eldelin.Broker.Api.DspChannel p1 = (Eldelin.Broker.Api.DspChannel) _cx.GetObject ( r, ref pos );
		  o.SetOutputChannel( p1, result =>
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
		case 404 : // SetGainDb
		{
		  double p1 = RemotingUtils.ReadDouble ( r, ref pos );
		  o.SetGainDb ( p1, result =>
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
		case 405 : // SetInvertPhase
		{
		  // Unlike the channel setters, the gain and phase setters read raw values from r instead
		  // of going through the remoting context.
		  bool p1 = RemotingUtils.ReadBoolean ( r, ref pos );
		  o.SetInvertPhase ( p1, result =>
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
		// Ids outside 402 to 405 throw without invoking cb_result.
		default : throw new MissingMethodException ( "unknown method id: " + methodid );
		}
	}
}
