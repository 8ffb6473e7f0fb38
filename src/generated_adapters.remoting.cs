//
// This file provides the necessary infrastructure for the concrete proxy
// classes to marshal and unmarshal messages into and out of the on-wire
// remoting format.
//

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker.Api;

/// <summary>
/// Bridges the item type and the remoting layer in both directions. Create and Populate build and
/// fill a client-side proxy from an object id and incoming bytes. Serialize and Call work on a
/// local instance: Serialize writes its state to a stream, and Call dispatches numbered method
/// calls to it. The four adapters below share this shape and differ only in fields, tags and method
/// ids.
/// </summary>
public class Eldelin_Broker_Api_BS2BItem_Adapter : ITypeAdapter {
	/// <summary>
	/// Shared remoting context, set once at construction. It is handed to every proxy this adapter
	/// creates and used to write and read nested objects.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_BS2BItem_Adapter(IRemotingContext cx) {
		_cx = cx;
	}

	/// <summary>
	/// Only wraps the id in a new proxy bound to the same context. No state is read here; that
	/// happens later in Populate.
	/// </summary>
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_BS2BItem_Proxy(_cx, oid);
	}

	/// <summary>
	/// The object must be the proxy type made by Create, or the cast throws InvalidCastException.
	/// The proxy reads from r and advances pos itself, so the caller sees pos just past the
	/// consumed properties.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_BS2BItem_Proxy proxy = (Eldelin_Broker_Api_BS2BItem_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Writes each field as a flex-int tag followed by its value, in tag order 1 to 11, and ends
	/// with tag 0. A field equal to its type's default (false, 0, 0.0, null) is skipped entirely,
	/// so on the wire it looks the same as an absent field. Example: SupportsPreset true,
	/// CutFrequency 700 and everything else default yields tag 1, true, tag 7, 700, then 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.BS2BItem actual = (Zalsabex.Broker.Api.BS2BItem)obj;
		if ( actual.SupportsPreset != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(actual.SupportsPreset, stream);
		}
		if (null != actual.SupportedPresets) {
			RemotingUtils.WriteFlexInt(2, stream);
			// The nested value is written by the context rather than inline, so its encoding after
			// tag 2 is whatever PutObject produces.
			_cx.PutObject(actual.SupportedPresets, stream, false);
		}
		if (null != actual.Preset) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(actual.Preset, stream);
		}
		if ( actual.SupportsCutFrequency != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(actual.SupportsCutFrequency, stream);
		}
		// A real minimum of 0 is not sent at all, because zero equals the default and tag 5 is
		// skipped.
		if ( actual.MinCutFrequency != (default(int)) ) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteInteger(actual.MinCutFrequency, stream);
		}
		if ( actual.MaxCutFrequency != (default(int)) ) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteInteger(actual.MaxCutFrequency, stream);
		}
		if ( actual.CutFrequency != (default(int)) ) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteInteger(actual.CutFrequency, stream);
		}
		if ( actual.SupportsFeedLevelDb != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteBoolean(actual.SupportsFeedLevelDb, stream);
		}
		// Because the comparison uses ==, a value of -0.0 also counts as default and is skipped,
		// while NaN compares unequal and is written.
		if ( actual.MinFeedLevelDb != (default(double)) ) {
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteDouble(actual.MinFeedLevelDb, stream);
		}
		if ( actual.MaxFeedLevelDb != (default(double)) ) {
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteDouble(actual.MaxFeedLevelDb, stream);
		}
		if ( actual.FeedLevelDb != (default(double)) ) {
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteDouble(actual.FeedLevelDb, stream);
		}
		// Terminator tag. It must come last, since tags 1 and up appear only for fields that are
		// present.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// Nothing is attached or detached for this type, so Bind and Unbind do nothing.
	/// </summary>
	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	/// <summary>
	/// Reads the arguments for methodid from r starting at pos, advancing pos through the shared
	/// ref, then calls the matching method on the local instance. Completion is reported through
	/// cb_result. On success it carries RemotingUtils.EmptyBytes, since these methods return
	/// nothing. On failure it wraps the failed result, so the error passes back.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		Zalsabex.Broker.Api.BS2BItem actual = (Zalsabex.Broker.Api.BS2BItem)obj;

		switch (methodid) {
		    case 357 /* SetPreset */: {
				// Arguments are read with the same cursor, so they must be read in the order the
				// caller wrote them.
				string preset = (string)RemotingUtils.ReadString(r, ref pos);
				actual.SetPreset(preset, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 358 /* SetCutFrequency */: {
				int frequency = (int)RemotingUtils.ReadInteger(r, ref pos);
				actual.SetCutFrequency(frequency, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 359 /* SetFeedLevelDb */: {
				double level = (double)RemotingUtils.ReadDouble(r, ref pos);
				actual.SetFeedLevelDb(level, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
			// Any id not listed above throws, and cb_result is not called for it.
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}

/// <summary>
/// Same adapter pattern for the per-item configuration type, whose nested sub-objects are written
/// through the context rather than inline.
/// </summary>
public class Eldelin_Broker_Api_DspConfigItem_Adapter : ITypeAdapter {
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_DspConfigItem_Adapter(IRemotingContext cx) {
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_DspConfigItem_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_DspConfigItem_Proxy proxy = (Eldelin_Broker_Api_DspConfigItem_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Tags 1 to 3 are booleans written inline. Tags 4 to 15 are nested objects handed to
	/// _cx.PutObject, which writes them into the same stream after their tag. Null sub-objects are
	/// omitted, so the stream holds only the ones that are set, followed by tag 0.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.DspConfigItem actual = (Zalsabex.Broker.Api.DspConfigItem)obj;
		if ( actual.SupportsRemove != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(actual.SupportsRemove, stream);
		}
		if ( actual.SupportsSetEnabled != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(actual.SupportsSetEnabled, stream);
		}
		if ( actual.IsEnabled != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(actual.IsEnabled, stream);
		}
		if (null != actual.HeadroomAdjustment) {
			RemotingUtils.WriteFlexInt(4, stream);
			_cx.PutObject(actual.HeadroomAdjustment, stream, false);
		}
		if (null != actual.SampleRateConversion) {
			RemotingUtils.WriteFlexInt(5, stream);
			_cx.PutObject(actual.SampleRateConversion, stream, false);
		}
		if (null != actual.BS2B) {
			RemotingUtils.WriteFlexInt(6, stream);
			_cx.PutObject(actual.BS2B, stream, false);
		}
		if (null != actual.Radiance) {
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(actual.Radiance, stream, false);
		}
		if (null != actual.SpeakerSetup) {
			RemotingUtils.WriteFlexInt(8, stream);
			_cx.PutObject(actual.SpeakerSetup, stream, false);
		}
		if (null != actual.Convolution) {
			RemotingUtils.WriteFlexInt(9, stream);
			_cx.PutObject(actual.Convolution, stream, false);
		}
		if (null != actual.PEQ) {
			RemotingUtils.WriteFlexInt(10, stream);
			_cx.PutObject(actual.PEQ, stream, false);
		}
		if (null != actual.ParametricEqualizer) {
			RemotingUtils.WriteFlexInt(11, stream);
			_cx.PutObject(actual.ParametricEqualizer, stream, false);
		}
		if (null != actual.AudezePresets) {
			RemotingUtils.WriteFlexInt(12, stream);
			_cx.PutObject(actual.AudezePresets, stream, false);
		}
		if (null != actual.AudezeSpatializer) {
			RemotingUtils.WriteFlexInt(13, stream);
			_cx.PutObject(actual.AudezeSpatializer, stream, false);
		}
		if (null != actual.SonarworksSR) {
			RemotingUtils.WriteFlexInt(14, stream);
			_cx.PutObject(actual.SonarworksSR, stream, false);
		}
		if (null != actual.OpenHeadphoneDatabase) {
			RemotingUtils.WriteFlexInt(15, stream);
			_cx.PutObject(actual.OpenHeadphoneDatabase, stream, false);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	/// <summary>
	/// Only one method id is handled for this type; every other id falls through to the exception.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		Zalsabex.Broker.Api.DspConfigItem actual = (Zalsabex.Broker.Api.DspConfigItem)obj;

		switch (methodid) {
		    case 356 /* SetEnabled */: {
				// A single boolean is read at pos, so the caller must have written exactly one
				// boolean argument there.
				bool enabled = (bool)RemotingUtils.ReadBoolean(r, ref pos);
				actual.SetEnabled(enabled, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}

/// <summary>
/// Adapter for the top-level configuration type, which holds the item lists and presets and has the
/// largest set of remote methods.
/// </summary>
public class Eldelin_Broker_Api_DspConfig_Adapter : ITypeAdapter {
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_DspConfig_Adapter(IRemotingContext cx) {
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_DspConfig_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_DspConfig_Proxy proxy = (Eldelin_Broker_Api_DspConfig_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Mixes object fields written by the context (lists, presets, item types) with inline
	/// booleans, in tag order 1 to 16. The order of these blocks fixes the byte layout, so moving
	/// one changes where its tag appears in the stream.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.DspConfig actual = (Zalsabex.Broker.Api.DspConfig)obj;
		if (null != actual.DspPresets) {
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(actual.DspPresets, stream, false);
		}
		if (null != actual.ParametricEqualizerPresets) {
			RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject(actual.ParametricEqualizerPresets, stream, false);
		}
		if (null != actual.BeforeItems) {
			RemotingUtils.WriteFlexInt(3, stream);
			_cx.PutObject(actual.BeforeItems, stream, false);
		}
		if (null != actual.Items) {
			RemotingUtils.WriteFlexInt(4, stream);
			_cx.PutObject(actual.Items, stream, false);
		}
		if (null != actual.AfterItems) {
			RemotingUtils.WriteFlexInt(5, stream);
			_cx.PutObject(actual.AfterItems, stream, false);
		}
		if ( actual.SupportsActivePreset != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteBoolean(actual.SupportsActivePreset, stream);
		}
		if ( actual.SupportsOpenHeadphones != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteBoolean(actual.SupportsOpenHeadphones, stream);
		}
		if (null != actual.ActivePreset) {
			RemotingUtils.WriteFlexInt(8, stream);
			_cx.PutObject(actual.ActivePreset, stream, false);
		}
		if ( actual.ActivePresetIsModified != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteBoolean(actual.ActivePresetIsModified, stream);
		}
		if ( actual.IsEnabled != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteBoolean(actual.IsEnabled, stream);
		}
		if (null != actual.AddItemTypes) {
			RemotingUtils.WriteFlexInt(11, stream);
			_cx.PutObject(actual.AddItemTypes, stream, false);
		}
		if ( actual.IsApplyPending != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteBoolean(actual.IsApplyPending, stream);
		}
		if ( actual.AutoApply != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(13, stream);
			RemotingUtils.WriteBoolean(actual.AutoApply, stream);
		}
		if ( actual.IsBypassFilters != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteBoolean(actual.IsBypassFilters, stream);
		}
		if ( actual.CanBypassFilters != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(15, stream);
			RemotingUtils.WriteBoolean(actual.CanBypassFilters, stream);
		}
		if ( actual.CanRestoreFilters != (default(bool)) ) {
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteBoolean(actual.CanRestoreFilters, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		Zalsabex.Broker.Api.DspConfig actual = (Zalsabex.Broker.Api.DspConfig)obj;

		switch (methodid) {
		    case 344 /* LoadPreset */: {
				// The argument arrives as an encoded object, which the context decodes and this
				// line casts. An object of another type throws InvalidCastException before
				// LoadPreset runs.
				Zalsabex.Broker.Api.DspPreset preset = (Zalsabex.Broker.Api.DspPreset)_cx.GetObject(r, ref pos);
				actual.LoadPreset(preset, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 345 /* RevertToActivePreset */: {
				// This method takes no arguments, so pos is not advanced before the call.
				actual.RevertToActivePreset(delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 346 /* SaveToActivePreset */: {
				actual.SaveToActivePreset(delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 347 /* SetEnabled */: {
				bool enabled = (bool)RemotingUtils.ReadBoolean(r, ref pos);
				actual.SetEnabled(enabled, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 348 /* ResetToDefault */: {
				actual.ResetToDefault(delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 349 /* ReorderItems */: {
				// A list argument starts with two integers. The first is consumed into dummy0 so
				// that pos lands on the second, which is the element count. Example: a count of 2
				// means two GetObject reads, giving a two-element list. A count of 0 gives an
				// empty list and no object reads.
				int dummy0 = (int)RemotingUtils.ReadInteger(r, ref pos);
				IList<Zalsabex.Broker.Api.DspConfigItem> items;
				int count0 = (int)RemotingUtils.ReadInteger(r, ref pos);
				// The count is passed only as the list's initial capacity. The list still grows by
				// one Add per decoded item.
				items = new List<Zalsabex.Broker.Api.DspConfigItem>(count0);
				for ( int i = 0 ; i < count0 ; ++i ) {
					Zalsabex.Broker.Api.DspConfigItem item = (Zalsabex.Broker.Api.DspConfigItem)_cx.GetObject(r, ref pos);
					items.Add(item);
				}
				actual.ReorderItems(items, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 350 /* RemoveItems */: {
				// Same list encoding as ReorderItems: a leading integer, the count, then that many
				// encoded items.
				int dummy0 = (int)RemotingUtils.ReadInteger(r, ref pos);
				IList<Zalsabex.Broker.Api.DspConfigItem> items;
				int count0 = (int)RemotingUtils.ReadInteger(r, ref pos);
				items = new List<Zalsabex.Broker.Api.DspConfigItem>(count0);
				for ( int i = 0 ; i < count0 ; ++i ) {
					Zalsabex.Broker.Api.DspConfigItem item = (Zalsabex.Broker.Api.DspConfigItem)_cx.GetObject(r, ref pos);
					items.Add(item);
				}
				actual.RemoveItems(items, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 351 /* AddItem */: {
				string type = (string)RemotingUtils.ReadString(r, ref pos);
				// Unlike the other cases, this one returns a value. On success the new item is
				// written through the context into a fresh MemoryStream, and those bytes become
				// the result. The stream is disposed only after ToArray has copied them.
				actual.AddItem(type, delegate (Base.Result<Zalsabex.Broker.Api.DspConfigItem> result) {
					if (result.IsSuccess) {
						using (MemoryStream writeStream = new MemoryStream()) {
							_cx.PutObject(result.Value, writeStream, false);
							cb_result(new Base.Result<byte[]>(writeStream.ToArray()));
						}
					} else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 352 /* Apply */: {
				// Apply is invoked without a callback, and this case returns without calling
				// cb_result.
				actual.Apply();
		      break;
			}
		    case 353 /* SetAutoApply */: {
				// One boolean is read just before the call, so exactly one boolean must follow at
				// pos.
				bool auto_apply_p = (bool)RemotingUtils.ReadBoolean(r, ref pos);
				actual.SetAutoApply(auto_apply_p, delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 354 /* BypassFilters */: {
				actual.BypassFilters(delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
		    case 355 /* RestoreFilters */: {
				actual.RestoreFilters(delegate (Base.Result result) {
					if (result.IsSuccess)
						cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
					else
						cb_result(new Base.Result<byte[]>(result));
				});
		      break;
			}
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}

/// <summary>
/// Adapter for the named preset type, which carries a single string field and has no remote
/// methods.
/// </summary>
public class Eldelin_Broker_Api_ParametricEqualizerPreset_Adapter : ITypeAdapter {
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_ParametricEqualizerPreset_Adapter(IRemotingContext cx) {
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy proxy = (Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Only a non-null Name is written. An empty string is still written, since the check is for
	/// null alone, so an empty name and a missing one differ on the wire.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.ParametricEqualizerPreset actual = (Zalsabex.Broker.Api.ParametricEqualizerPreset)obj;
		if (null != actual.Name) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(actual.Name, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {
	}

	public void Unbind(object obj) {
	}

	/// <summary>
	/// The switch has only a default branch, so every methodid throws. The cast runs first, so an
	/// object of the wrong type fails with InvalidCastException before the method id is checked.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		Zalsabex.Broker.Api.ParametricEqualizerPreset actual = (Zalsabex.Broker.Api.ParametricEqualizerPreset)obj;

		switch (methodid) {
			default:
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
