/*
 * Translates PEQDelay objects to and from the remoting wire. Its only serialized field is the
 * Rules object, written through the remoting context, and it offers no callable methods.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_PEQDelay_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	
	public Eldelin_Broker_Api_PEQDelay_Adapter ( IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create ( long oid )
	{
		return new Eldelin_Broker_Api_PEQDelay_Proxy ( _cx, oid );
	}
	
	public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
	{
		Eldelin_Broker_Api_PEQDelay_Proxy o = (Eldelin_Broker_Api_PEQDelay_Proxy) obj;
		o.Populate ( props, initial, r, ref pos );
	}
	
	public void Serialize ( object obj, Stream stream )
	{
		Eldelin.Broker.Api.PEQDelay o = (Eldelin.Broker.Api.PEQDelay) obj;
		// With Rules null, the record is just the 0 terminator.
		if ( null != o.Rules )
		{
			RemotingUtils.WriteFlexInt ( 1, stream );
			_cx.PutObject ( o.Rules, stream, false );  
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
                // The cast runs before the switch, so an object of the wrong type fails with
                // InvalidCastException even for an unknown id.
                Eldelin.Broker.Api.PEQDelay o = (Eldelin.Broker.Api.PEQDelay) obj;
		switch ( methodid )
		{
		// Every method id lands here and throws.
		default : throw new MissingMethodException ( "unknown method id: " + methodid );
		}
	}
}
