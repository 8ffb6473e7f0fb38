/*
 * Connects the DSP configuration object to the remoting layer. Create and Populate handle
 * client-side proxies. Serialize writes preset collections, item lists, the active preset and
 * state flags as tagged values, and Call decodes and dispatches eleven remote operations. List
 * arguments are read as a leading integer, a count and that many objects, with the initial list
 * capacity bounded by ListCapacity. Every nested object is read or written through the shared
 * context.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Eldelin.Broker.Remoting;

/// <summary>
/// ITypeAdapter for DspConfig
/// </summary>
public class Eldelin_Broker_Api_DspConfig_Adapter 
	: ITypeAdapter
{
	#region Private State
	
	/// <summary>
	/// Context shared with proxies and used for every nested object read (GetObject) and write
	/// (PutObject) in this adapter.
	/// </summary>
	readonly IRemotingContext _cx;

	#endregion // Private State
	
	#region  Constructing / Destroying
	
	public Eldelin_Broker_Api_DspConfig_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	
	#endregion // Constructing / Destroying
	
	#region ITypeAdapter Implementation
	
	public object Create(long oid) 
	{
		return new Eldelin_Broker_Api_DspConfig_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) 
	{
		// Casts to the proxy type from Create and lets the proxy read from r, advancing pos.
		var e = (Eldelin_Broker_Api_DspConfig_Proxy)obj;
		e.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Tags 1 to 16 mix objects, which are written when non-null, and booleans, which are written
	/// when true. The record ends with tag 0, so false flags and null references are left out and
	/// recognized only by their absence.
	/// </summary>
	public void Serialize(object obj, Stream stream) 
	{
		var o = (Eldelin.Broker.Api.DspConfig)obj;
		
		if (o.DspPresets != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(o.DspPresets, stream, false);
		}
		
		if (o.ParametricEqualizerPresets != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject(o.ParametricEqualizerPresets, stream, false);
		}
		
		if (o.BeforeItems != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			_cx.PutObject(o.BeforeItems, stream, false);
		}
		
		if (o.Items != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			_cx.PutObject(o.Items, stream, false);
		}
		
		if (o.AfterItems != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			_cx.PutObject(o.AfterItems, stream, false);
		}
		
		if (o.SupportsActivePreset)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteBoolean(o.SupportsActivePreset, stream);
		}
		
		if (o.SupportsOpenHeadphones)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteBoolean(o.SupportsOpenHeadphones, stream);
		}
		
		if (o.ActivePreset != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			_cx.PutObject(o.ActivePreset, stream, false);
		}
		
		if (o.ActivePresetIsModified)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteBoolean(o.ActivePresetIsModified, stream);
		}
		
		if (o.IsEnabled)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteBoolean(o.IsEnabled, stream);
		}
		
		if (o.AddItemTypes != null)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			_cx.PutObject(o.AddItemTypes, stream, false);
		}
		
		if (o.IsApplyPending)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteBoolean(o.IsApplyPending, stream);
		}
		
		if (o.AutoApply)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			RemotingUtils.WriteBoolean(o.AutoApply, stream);
		}
		
		if (o.IsBypassFilters)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteBoolean(o.IsBypassFilters, stream);
		}
		
		if (o.CanBypassFilters)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			RemotingUtils.WriteBoolean(o.CanBypassFilters, stream);
		}
		
		if (o.CanRestoreFilters)
		{
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteBoolean(o.CanRestoreFilters, stream);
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
	/// Arguments are read from r at pos in declaration order; cases without arguments leave pos
	/// untouched. Each callback maps success to a byte array and failure to the wrapped result. An
	/// unknown id throws MissingMethodException.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) 
	{
		var _object = (Eldelin.Broker.Api.DspConfig)obj;
		switch (methodid) {
			case 0x154: // LoadPreset
			{
				// The preset is decoded as an object through the context, and the cast throws if
				// the decoded value is not a DspPreset.
				var _preset = (Eldelin.Broker.Api.DspPreset)_cx.GetObject(r, ref pos);
				// serialize ServiceResult
				_object.LoadPreset(_preset, delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x155: // RevertToActivePreset
			{
				// serialize ServiceResult
				_object.RevertToActivePreset(delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x156: // SaveToActivePreset
			{
				// serialize ServiceResult
				_object.SaveToActivePreset(delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x157: // SetEnabled
			{
				var _value = RemotingUtils.ReadBoolean(r, ref pos);
				// serialize ServiceResult
				_object.SetEnabled(_value, delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x158: // ResetToDefault
			{
				// serialize ServiceResult
				_object.ResetToDefault(delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x159: // ReorderItems
			{
				// skip list item
				RemotingUtils.ReadInteger(r, ref pos);
				// The integer read just before this line is discarded, and the next one is the
				// element count. A negative count makes ListCapacity throw InvalidDataException
				// before anything is allocated.
				var _length = RemotingUtils.ReadInteger(r, ref pos);
				// Capacity is only a starting size. The loop still reads exactly _length objects,
				// and the list grows if needed.
				var _items = new List<Eldelin.Broker.Api.DspConfigItem>(ListCapacity(_length, r, pos));
				for(int i = 0; i < _length; ++i) {
					var _items__temp = (Eldelin.Broker.Api.DspConfigItem)_cx.GetObject(r, ref pos);
					_items.Add(_items__temp);
				}
				
				// serialize ServiceResult
				_object.ReorderItems(_items, delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x15a: // RemoveItems
			{
				// skip list item
				RemotingUtils.ReadInteger(r, ref pos);
				// Decoded exactly like the ReorderItems list: one discarded integer, a checked
				// count, then that many items.
				var _length = RemotingUtils.ReadInteger(r, ref pos);
				var _items = new List<Eldelin.Broker.Api.DspConfigItem>(ListCapacity(_length, r, pos));
				for(int i = 0; i < _length; ++i) {
					var _items__temp = (Eldelin.Broker.Api.DspConfigItem)_cx.GetObject(r, ref pos);
					_items.Add(_items__temp);
				}
				
				// serialize ServiceResult
				_object.RemoveItems(_items, delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x15b: // AddItem
			{
				var _name = RemotingUtils.ReadString(r, ref pos);
				// The new item is written into a temporary MemoryStream through PutObject, and its
				// bytes become the success payload. This is the only case that returns data rather
				// than EmptyBytes.
				_object.AddItem(_name, delegate(Base.Result<Eldelin.Broker.Api.DspConfigItem> result) {
					if (result.IsSuccess) {
						using (var mem = new MemoryStream()) {
							_cx.PutObject(result.Value, mem, false); // DspConfigItem
							cb_result(new Base.Result<byte[]>(mem.ToArray()));
						}
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x15c: // Apply
			{
				// Apply takes no arguments and is called without a callback, so this branch never
				// passes anything to cb_result.
				_object.Apply();
				break;
			}
			case 0x15d: // SetAutoApply
			{
				// Reads the single boolean that controls automatic application.
				var _enabled = RemotingUtils.ReadBoolean(r, ref pos);
				// serialize ServiceResult
				_object.SetAutoApply(_enabled, delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x15e: // BypassFilters
			{
				// serialize ServiceResult
				_object.BypassFilters(delegate(Base.Result result) {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result(new Base.Result<byte[]>(result));
					}
				});
				break;
			}
			case 0x15f: // RestoreFilters
			{
				// serialize ServiceResult
				_object.RestoreFilters(delegate(Base.Result result) {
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

	/// <summary>
	/// Rejects a negative count. Otherwise it returns the smaller of the count and the bytes left
	/// after pos, so an oversized count cannot reserve more slots than there are remaining bytes.
	/// For example, a count of 1000 with r.Length 50 and pos 20 gives 30. When pos is at or beyond
	/// the end of the buffer, Math.Max clamps the remainder to 0 and the result is 0.
	/// </summary>
	private static int ListCapacity(int length, byte[] r, int pos)
	{
		if (length < 0)
			throw new InvalidDataException("invalid list length: " + length);
		return Math.Min(length, Math.Max(0, r.Length - pos));
	}

	#endregion // ITypeAdapter Implementation
}
