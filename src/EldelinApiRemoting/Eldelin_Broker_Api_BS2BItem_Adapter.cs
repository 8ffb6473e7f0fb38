/*
 * Connects the BS2B item type to the remoting layer. Create and Populate build client-side proxies
 * from an object id and fill them from incoming bytes. Serialize writes a live object's properties
 * as tag/value pairs, and Call decodes a method id and its arguments, runs the method, and reports
 * the outcome through a byte-array callback. The context passed to the constructor is shared by
 * every proxy this adapter creates and is used to write the nested preset collection.
 */
using System;
using System.IO;
using Eldelin.Broker.Remoting;

/// <summary>
/// ITypeAdapter for BS2BItem
/// </summary>
public class Eldelin_Broker_Api_BS2BItem_Adapter 
	: ITypeAdapter
{
	#region Private State
	
	/// <summary>
	/// Context passed to each proxy made by Create and used by Serialize to write the
	/// SupportedPresets object through PutObject.
	/// </summary>
	readonly IRemotingContext _cx;

	#endregion // Private State
	
	#region  Constructing / Destroying
	
	public Eldelin_Broker_Api_BS2BItem_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	
	#endregion // Constructing / Destroying
	
	#region ITypeAdapter Implementation
	
	public object Create(long oid) 
	{
		// The proxy gets this adapter's context and the given id, so every proxy from one adapter
		// shares the same context.
		return new Eldelin_Broker_Api_BS2BItem_Proxy(_cx, oid);
	}

	/// <summary>
	/// The object must be a proxy produced by Create, because the cast throws for any other type.
	/// The proxy reads its values from r and advances pos, so the caller's position moves past the
	/// consumed bytes.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) 
	{
		var e = (Eldelin_Broker_Api_BS2BItem_Proxy)obj;
		e.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Each property is written as a flex-int tag followed by its value, but only when the value
	/// differs from its default (false, null or zero). The tag 0 then ends the record, so a reader
	/// can detect a default value only by the missing tag. For example, a FeedLevelDb of exactly
	/// 0.0 writes nothing under tag 11, and an object whose properties are all at their defaults
	/// produces just the terminator.
	/// </summary>
	public void Serialize(object obj, Stream stream) 
	{
		var o = (Eldelin.Broker.Api.BS2BItem)obj;
		
		if (o.SupportsPreset)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(o.SupportsPreset, stream);
		}
		
		if (o.SupportedPresets != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			// The nested preset collection is written through the context's PutObject rather than
			// inline, unlike the scalar properties around it.
			_cx.PutObject(o.SupportedPresets, stream, false);
		}
		
		if (o.Preset != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(o.Preset, stream);
		}
		
		if (o.SupportsCutFrequency)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(o.SupportsCutFrequency, stream);
		}
		
		if (o.MinCutFrequency != 0)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteInteger(o.MinCutFrequency, stream);
		}
		
		if (o.MaxCutFrequency != 0)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteInteger(o.MaxCutFrequency, stream);
		}
		
		if (o.CutFrequency != 0)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteInteger(o.CutFrequency, stream);
		}
		
		if (o.SupportsFeedLevelDb)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteBoolean(o.SupportsFeedLevelDb, stream);
		}
		
		if (o.MinFeedLevelDb != 0.0d)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteDouble(o.MinFeedLevelDb, stream);
		}
		
		if (o.MaxFeedLevelDb != 0.0d)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteDouble(o.MaxFeedLevelDb, stream);
		}
		
		if (o.FeedLevelDb != 0.0d)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteDouble(o.FeedLevelDb, stream);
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
	/// Each case reads its arguments from r at pos in declaration order, then calls the method with
	/// a callback. On success the callback receives EmptyBytes; on failure it receives the failing
	/// result wrapped unchanged. An id with no matching case throws MissingMethodException.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) 
	{
		var _object = (Eldelin.Broker.Api.BS2BItem)obj;
		switch (methodid) {
			case 0x161: // SetPreset
			{
				// The string argument must come first in the buffer, since it is the only value
				// this case reads.
				var _preset = RemotingUtils.ReadString(r, ref pos);
				// serialize ServiceResult
				_object.SetPreset(_preset, delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x162: // SetCutFrequency
			{
				var _frequency = RemotingUtils.ReadInteger(r, ref pos);
				// serialize ServiceResult
				_object.SetCutFrequency(_frequency, delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x163: // SetFeedLevelDb
			{
				// The level is read as a double, matching the WriteDouble encoding that Serialize
				// uses for the feed level properties.
				var _level = RemotingUtils.ReadDouble(r, ref pos);
				// serialize ServiceResult
				_object.SetFeedLevelDb(_level, delegate(Base.Result result) {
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
