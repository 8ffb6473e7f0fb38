/*
 * Connects equalizer presets to the remoting layer and is the smallest adapter of the four.
 * Proxies are created and filled as in the other adapters. Serialize writes only the name, under
 * tag 1 when it is non-null, and then the 0 terminator. Call has no operations, so every method id
 * is rejected.
 */
using System;
using System.IO;
using Eldelin.Broker.Remoting;

/// <summary>
/// ITypeAdapter for ParametricEqualizerPreset
/// </summary>
public class Eldelin_Broker_Api_ParametricEqualizerPreset_Adapter 
	: ITypeAdapter
{
	#region Private State
	
	/// <summary>
	/// Context stored for the proxies that Create builds.
	/// </summary>
	readonly IRemotingContext _cx;

	#endregion // Private State
	
	#region  Constructing / Destroying
	
	public Eldelin_Broker_Api_ParametricEqualizerPreset_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	
	#endregion // Constructing / Destroying
	
	#region ITypeAdapter Implementation
	
	public object Create(long oid) 
	{
		return new Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) 
	{
		// The object must be a proxy from Create, or the cast throws.
		var e = (Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy)obj;
		e.Populate(props, initial, r, ref pos);
	}

	public void Serialize(object obj, Stream stream) 
	{
		var o = (Eldelin.Broker.Api.ParametricEqualizerPreset)obj;
		
		// A null name writes nothing, and the record consists of the terminator alone.
		if (o.Name != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(o.Name, stream);
		}
		
		RemotingUtils.WriteFlexInt(0, stream);
	}
	
	public void Bind(object obj) 
	{
	}
	
	public void Unbind(object obj) 
	{
	}
	
	/// <summary>
	/// The switch has no cases besides the default, so every method id throws
	/// MissingMethodException. The cast runs first, so a non-preset object throws on the cast
	/// before the id is checked.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) 
	{
		var _object = (Eldelin.Broker.Api.ParametricEqualizerPreset)obj;
		switch (methodid) {
			default: throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}

	#endregion // ITypeAdapter Implementation
}
