/*
 * Connects DSP config items to the remoting layer using the same structure as the other adapters.
 * Proxies are made and filled by Create and Populate. Serialize writes three boolean flags and
 * then up to twelve optional nested feature objects through the context, each under its own tag.
 * Call dispatches the single remote setter.
 */
using System;
using System.IO;
using Eldelin.Broker.Remoting;

/// <summary>
/// ITypeAdapter for DspConfigItem
/// </summary>
public class Eldelin_Broker_Api_DspConfigItem_Adapter 
	: ITypeAdapter
{
	#region Private State
	
	/// <summary>
	/// Context shared with created proxies and used to write every nested feature object in
	/// Serialize.
	/// </summary>
	readonly IRemotingContext _cx;

	#endregion // Private State
	
	#region  Constructing / Destroying
	
	public Eldelin_Broker_Api_DspConfigItem_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	
	#endregion // Constructing / Destroying
	
	#region ITypeAdapter Implementation
	
	public object Create(long oid) 
	{
		return new Eldelin_Broker_Api_DspConfigItem_Proxy(_cx, oid);
	}

	/// <summary>
	/// The object must be a proxy from Create, or the cast throws. Bytes are consumed from r
	/// starting at pos.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) 
	{
		var e = (Eldelin_Broker_Api_DspConfigItem_Proxy)obj;
		e.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Tags 1 to 3 are booleans that are written only when true. Tags 4 to 15 are objects that are
	/// written through PutObject only when non-null. A closing 0 follows. An item whose flags are
	/// all false and whose features are all null serializes as the terminator alone.
	/// </summary>
	public void Serialize(object obj, Stream stream) 
	{
		var o = (Eldelin.Broker.Api.DspConfigItem)obj;
		
		if (o.SupportsRemove)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(o.SupportsRemove, stream);
		}
		
		if (o.SupportsSetEnabled)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(o.SupportsSetEnabled, stream);
		}
		
		if (o.IsEnabled)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(o.IsEnabled, stream);
		}
		
		if (o.HeadroomAdjustment != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			_cx.PutObject(o.HeadroomAdjustment, stream, false);
		}
		
		if (o.SampleRateConversion != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			_cx.PutObject(o.SampleRateConversion, stream, false);
		}
		
		if (o.BS2B != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			_cx.PutObject(o.BS2B, stream, false);
		}
		
		if (o.Radiance != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(o.Radiance, stream, false);
		}
		
		if (o.SpeakerSetup != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			_cx.PutObject(o.SpeakerSetup, stream, false);
		}
		
		if (o.Convolution != null)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			_cx.PutObject(o.Convolution, stream, false);
		}
		
		if (o.PEQ != null)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			_cx.PutObject(o.PEQ, stream, false);
		}
		
		if (o.ParametricEqualizer != null)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			_cx.PutObject(o.ParametricEqualizer, stream, false);
		}
		
		if (o.AudezePresets != null)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			_cx.PutObject(o.AudezePresets, stream, false);
		}
		
		if (o.AudezeSpatializer != null)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			_cx.PutObject(o.AudezeSpatializer, stream, false);
		}
		
		if (o.SonarworksSR != null)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			_cx.PutObject(o.SonarworksSR, stream, false);
		}
		
		if (o.OpenHeadphoneDatabase != null)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			_cx.PutObject(o.OpenHeadphoneDatabase, stream, false);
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
	/// Only id 0x160 is handled. It reads one boolean from r and passes it to SetEnabled, mapping
	/// success to EmptyBytes and failure to the wrapped result. Any other id throws
	/// MissingMethodException.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) 
	{
		var _object = (Eldelin.Broker.Api.DspConfigItem)obj;
		switch (methodid) {
			case 0x160: // SetEnabled
			{
				var _enabled = RemotingUtils.ReadBoolean(r, ref pos);
				// serialize ServiceResult
				_object.SetEnabled(_enabled, delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			default: throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}

	#endregion // ITypeAdapter Implementation
}
