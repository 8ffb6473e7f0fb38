/*
 * Translates PEQParametricEqualizer objects to and from the remoting wire. Channels is read
 * directly, while Spec and the three callable methods are reached through the
 * ParametricEqualizerConfig view of the object. Nested values such as the spec and the preset
 * travel through the shared remoting context. Calls reply through the callback instead of
 * returning a value.
 */
using System.IO;
using Base;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_PEQParametricEqualizer_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	
	public Eldelin_Broker_Api_PEQParametricEqualizer_Adapter ( IRemotingContext cx )
	{
		_cx = cx;
	}
	
	public object Create ( long oid )
	{
		return new Eldelin_Broker_Api_PEQParametricEqualizer_Proxy ( _cx, oid );
	}
	
	public void Populate ( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
	{
		Eldelin_Broker_Api_PEQParametricEqualizer_Proxy o = (Eldelin_Broker_Api_PEQParametricEqualizer_Proxy) obj;
		o.Populate ( props, initial, r, ref pos );
	}
	
	public void Serialize ( object obj, Stream stream )
	{
		Eldelin.Broker.Api.PEQParametricEqualizer o = (Eldelin.Broker.Api.PEQParametricEqualizer) obj;
		if ( null != o.Channels )
		{
			RemotingUtils.WriteFlexInt ( 1, stream );
			_cx.PutObject ( o.Channels, stream, false );  
		}
		// The cast selects the member that ParametricEqualizerConfig exposes, so that Spec is the
		// one written under tag 2.
		if ( null != ((Eldelin.Broker.Api.ParametricEqualizerConfig)(o)).Spec )
		{
			RemotingUtils.WriteFlexInt ( 2, stream );
			_cx.PutObject ( ((Eldelin.Broker.Api.ParametricEqualizerConfig)(o)).Spec, stream, false );  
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
                Eldelin.Broker.Api.PEQParametricEqualizer o = (Eldelin.Broker.Api.PEQParametricEqualizer) obj;
		switch ( methodid )
		{
		case 406 : // SetSpec
		{
		  // The spec object is decoded first and the boolean after it, so the caller must write
		  // them in that order. Any other order would shift pos and misread both.
		  Eldelin.Broker.Api.ParametricEqualizerSpec p1 = (Eldelin.Broker.Api.ParametricEqualizerSpec) _cx.GetObject ( r, ref pos );
		  bool p2= RemotingUtils.ReadBoolean ( r, ref pos );
		  ( (Eldelin.Broker.Api.ParametricEqualizerConfig) (o) ).SetSpec( p1, p2, result =>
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
		case 407 : // LoadPreset
		{
		  // The remoting context rebuilds the preset and advances pos past however many bytes it
		  // occupies.
		  Eldelin.Broker.Api.ParametricEqualizerPreset p1 = (Eldelin.Broker.Api.ParametricEqualizerPreset) _cx.GetObject ( r, ref pos );
		  ( (Eldelin.Broker.Api.ParametricEqualizerConfig) (o) ).LoadPreset( p1, result =>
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
		case 408 : // ResetToDefault
		{
		  ( (Eldelin.Broker.Api.ParametricEqualizerConfig) (o) ).ResetToDefault(  result =>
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
		// Any other id throws, including ids such as 394 that belong to other adapters.
		default : throw new MissingMethodException ( "unknown method id: " + methodid );
		}
	}
}
