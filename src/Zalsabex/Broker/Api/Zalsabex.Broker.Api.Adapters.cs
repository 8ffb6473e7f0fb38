/*
 * Connects four broker API types to the remoting layer through ITypeAdapter classes, each keeping
 * the IRemotingContext it was built with. When receiving, Create makes a proxy for a remote object
 * id and Populate passes the incoming property bytes to that proxy. When sending, Serialize writes
 * each property that differs from its default as a numeric tag followed by its value, and ends
 * with tag 0. Nested objects and collections go to the context's PutObject. Call reads a method id
 * and its arguments from a byte buffer and runs the matching asynchronous method on the local
 * object. Its callback receives empty bytes or a serialized return value on success, and the
 * wrapped failure otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Broker.Api;
namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Adapter for BS2BItem: local instances are written tag by tag, remote ones become proxies,
	/// and three setters can be invoked by method id.
	/// </summary>
	public class Zalsabex_Broker_Api_BS2BItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		/// <summary>
		/// Used by Create to bind proxies, by Serialize to write nested objects, and by Call
		/// closures, which may run after Call has returned.
		/// </summary>
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Zalsabex_Broker_Api_BS2BItem_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}
		/// <summary>
		/// Returns a fresh proxy tied to this context and the given object id; its property values
		/// arrive later through Populate.
		/// </summary>
		public object Create(long oid)
		{
			return new Eldelin_Broker_Api_BS2BItem_Proxy(_cx, oid);
		}
		/// <summary>
		/// The object must be the proxy type that Create builds, or the cast throws
		/// InvalidCastException; the proxy advances pos past the bytes it reads, so the caller can
		/// keep reading the same buffer.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r,
			ref int pos)
		{
			Eldelin_Broker_Api_BS2BItem_Proxy proxy = (Eldelin_Broker_Api_BS2BItem_Proxy)obj;
			proxy.Populate(props, initial, r, ref pos);
		}
		/// <summary>
		/// Example: with SupportsPreset true, Preset "x" and every other property at its default,
		/// the stream holds tag 1, true, tag 3, "x", then tag 0; omitted tags carry no bytes at
		/// all.
		/// </summary>
		public void Serialize(object obj, Stream stream)
		{
			Zalsabex.Broker.Api.BS2BItem typed = (Zalsabex.Broker.Api.BS2BItem)obj;
			// A boolean is written only when true, so false is sent as the absence of its tag.
			if (typed.SupportsPreset) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.SupportsPreset, stream);
			}
			// Reference properties are written only when non-null, and the context's PutObject
			// handles their encoding.
			if (typed.SupportedPresets != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
				_cx.PutObject(typed.SupportedPresets, stream, false);
			}
			if (typed.Preset != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString(typed.Preset, stream);
			}
			if (typed.SupportsCutFrequency) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.SupportsCutFrequency, stream);
			}
			// A value of 0 sends no tag 5, so zero and "not sent" look the same on the wire.
			if (typed.MinCutFrequency != 0) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(typed.MinCutFrequency, stream);
			}
			if (typed.MaxCutFrequency != 0) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(typed.MaxCutFrequency, stream);
			}
			if (typed.CutFrequency != 0) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(typed.CutFrequency, stream);
			}
			if (typed.SupportsFeedLevelDb) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.SupportsFeedLevelDb, stream);
			}
			// The comparison is numeric, so -0.0 equals 0 and is skipped, while NaN is not equal
			// to 0 and is written.
			if (typed.MinFeedLevelDb != 0) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(typed.MinFeedLevelDb, stream);
			}
			if (typed.MaxFeedLevelDb != 0) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(typed.MaxFeedLevelDb, stream);
			}
			if (typed.FeedLevelDb != 0) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(typed.FeedLevelDb, stream);
			}

			// Property tags start at 1, which leaves 0 free to mark the end of the record.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj)
		{
		}
		public void Unbind(object obj)
		{
		}
		/// <summary>
		/// Each case reads its arguments from r in order, advancing pos, then starts the
		/// asynchronous method; cb_result is invoked from that method's callback, possibly after
		/// Call returns.
		/// </summary>
		public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
		{
			Zalsabex.Broker.Api.BS2BItem typed = (Zalsabex.Broker.Api.BS2BItem)obj;
			switch (methodid) {
			// Reads one string argument and forwards it to SetPreset.
			case 367: {
				string preset = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				typed.SetPreset(preset, delegate(Result result) {
					// Success returns the shared empty byte array because the method has no return
					// value; failure wraps the original Result so the caller receives it in place
					// of bytes.
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 368: {
				// Reads one integer argument and forwards it to SetCutFrequency.
				int cutFreq = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
				typed.SetCutFrequency(cutFreq, delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 369: {
				// Reads one double argument and forwards it to SetFeedLevelDb.
				double feedLevel = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos);
				typed.SetFeedLevelDb(feedLevel, delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			default:
				// Unknown ids throw synchronously, and cb_result is not invoked for them.
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
			}
		}
	}
	/// <summary>
	/// Adapter for DspConfigItem: three flags plus nested processing sections, and a single
	/// invocable method.
	/// </summary>
	public class Zalsabex_Broker_Api_DspConfigItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Zalsabex_Broker_Api_DspConfigItem_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}
		public object Create(long oid)
		{
			return new Eldelin_Broker_Api_DspConfigItem_Proxy(_cx, oid);
		}
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r,
			ref int pos)
		{
			Eldelin_Broker_Api_DspConfigItem_Proxy proxy = (Eldelin_Broker_Api_DspConfigItem_Proxy)obj;
			proxy.Populate(props, initial, r, ref pos);
		}
		public void Serialize(object obj, Stream stream)
		{
			Zalsabex.Broker.Api.DspConfigItem typed = (Zalsabex.Broker.Api.DspConfigItem)obj;
			// Tags 1–3 are flags written only when true.
			if (typed.SupportsRemove) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.SupportsRemove, stream);
			}
			if (typed.SupportsSetEnabled) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.SupportsSetEnabled, stream);
			}
			if (typed.IsEnabled) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.IsEnabled, stream);
			}
			// Tags 4–15 are nested sections, each written through PutObject only when non-null.
			if (typed.HeadroomAdjustment != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
				_cx.PutObject(typed.HeadroomAdjustment, stream, false);
			}
			if (typed.SampleRateConversion != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
				_cx.PutObject(typed.SampleRateConversion, stream, false);
			}
			if (typed.BS2B != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
				_cx.PutObject(typed.BS2B, stream, false);
			}
			if (typed.Radiance != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
				_cx.PutObject(typed.Radiance, stream, false);
			}
			if (typed.SpeakerSetup != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
				_cx.PutObject(typed.SpeakerSetup, stream, false);
			}
			if (typed.Convolution != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
				_cx.PutObject(typed.Convolution, stream, false);
			}
			if (typed.PEQ != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
				_cx.PutObject(typed.PEQ, stream, false);
			}
			if (typed.ParametricEqualizer != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
				_cx.PutObject(typed.ParametricEqualizer, stream, false);
			}
			if (typed.AudezePresets != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
				_cx.PutObject(typed.AudezePresets, stream, false);
			}
			if (typed.AudezeSpatializer != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
				_cx.PutObject(typed.AudezeSpatializer, stream, false);
			}
			if (typed.SonarworksSR != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
				_cx.PutObject(typed.SonarworksSR, stream, false);
			}
			if (typed.OpenHeadphoneDatabase != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
				_cx.PutObject(typed.OpenHeadphoneDatabase, stream, false);
			}

			// Ends the record after the last present tag.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj)
		{
		}
		public void Unbind(object obj)
		{
		}
		/// <summary>
		/// Only method id 366 is handled; its single boolean argument is passed to SetEnabled.
		/// </summary>
		public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
		{
			Zalsabex.Broker.Api.DspConfigItem typed = (Zalsabex.Broker.Api.DspConfigItem)obj;
			if (methodid == 366) {
				bool enabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				typed.SetEnabled(enabled, delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				return;
			}
			// Any other id throws before any callback is registered.
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
	/// <summary>
	/// Adapter for DspConfig, the largest type here: sixteen tagged properties and twelve invocable
	/// methods.
	/// </summary>
	public class Zalsabex_Broker_Api_DspConfig_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Zalsabex_Broker_Api_DspConfig_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}
		public object Create(long oid)
		{
			return new Eldelin_Broker_Api_DspConfig_Proxy(_cx, oid);
		}
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r,
			ref int pos)
		{
			Eldelin_Broker_Api_DspConfig_Proxy proxy = (Eldelin_Broker_Api_DspConfig_Proxy)obj;
			proxy.Populate(props, initial, r, ref pos);
		}
		public void Serialize(object obj, Stream stream)
		{
			Zalsabex.Broker.Api.DspConfig typed = (Zalsabex.Broker.Api.DspConfig)obj;
			// Tags 1–5 are preset collections and the before, main and after item lists, all
			// written by reference through PutObject.
			if (typed.DspPresets != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				_cx.PutObject(typed.DspPresets, stream, false);
			}
			if (typed.ParametricEqualizerPresets != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
				_cx.PutObject(typed.ParametricEqualizerPresets, stream, false);
			}
			if (typed.BeforeItems != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
				_cx.PutObject(typed.BeforeItems, stream, false);
			}
			if (typed.Items != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
				_cx.PutObject(typed.Items, stream, false);
			}
			if (typed.AfterItems != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
				_cx.PutObject(typed.AfterItems, stream, false);
			}
			// Feature flags and state flags share one tag sequence and are emitted only when true.
			if (typed.SupportsActivePreset) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.SupportsActivePreset, stream);
			}
			if (typed.SupportsOpenHeadphones) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.SupportsOpenHeadphones, stream);
			}
			// The active preset is a nested object, so a missing preset is shown by the absence of
			// tag 8.
			if (typed.ActivePreset != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
				_cx.PutObject(typed.ActivePreset, stream, false);
			}
			if (typed.ActivePresetIsModified) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.ActivePresetIsModified, stream);
			}
			if (typed.IsEnabled) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.IsEnabled, stream);
			}
			if (typed.AddItemTypes != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
				_cx.PutObject(typed.AddItemTypes, stream, false);
			}
			if (typed.IsApplyPending) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.IsApplyPending, stream);
			}
			if (typed.AutoApply) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.AutoApply, stream);
			}
			if (typed.IsBypassFilters) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.IsBypassFilters, stream);
			}
			if (typed.CanBypassFilters) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.CanBypassFilters, stream);
			}
			if (typed.CanRestoreFilters) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(typed.CanRestoreFilters, stream);
			}

			// The terminator comes after tag 16; a reader stops at this 0.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj)
		{
		}
		public void Unbind(object obj)
		{
		}
		/// <summary>
		/// Ids 354 to 365 map to the twelve DspConfig operations; most reply with empty bytes, and
		/// AddItem replies with the serialized new item.
		/// </summary>
		public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
		{
			Zalsabex.Broker.Api.DspConfig typed = (Zalsabex.Broker.Api.DspConfig)obj;
			switch (methodid) {
			case 354: {
				// The preset is read as an object reference from the context; a null reference
				// passes through the cast, and an object of another type throws
				// InvalidCastException.
				Zalsabex.Broker.Api.DspPreset preset = (Zalsabex.Broker.Api.DspPreset)_cx.GetObject(r, ref pos);
				typed.LoadPreset(preset, delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 355: {
				// Takes no arguments, so pos is left unchanged.
				typed.RevertToActivePreset(delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 356: {
				typed.SaveToActivePreset(delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 357: {
				bool enabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				typed.SetEnabled(enabled, delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 358: {
				typed.ResetToDefault(delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 359: {
				// Two integers come before the item references; both are read so that pos ends up
				// at the first item.
				int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
				IList<Zalsabex.Broker.Api.DspConfigItem> items;
				// The second integer sets how many object references follow.
				int count1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
				// The list is pre-sized to count1; a negative count1 makes the List constructor
				// throw ArgumentOutOfRangeException.
				items = new List<Zalsabex.Broker.Api.DspConfigItem>(count1);
				for (int k = 0; k < count1; ++k) {
					Zalsabex.Broker.Api.DspConfigItem v = (Zalsabex.Broker.Api.DspConfigItem)_cx.GetObject(r, ref pos);
					// Null references are dropped. For example, with count1 = 3 and one null,
					// ReorderItems receives 2 items while pos still moves past all 3 references.
					if (v != null)
						items.Add(v);
				}
				// The filtered list is passed to ReorderItems, so dropped entries never reach it.
				typed.ReorderItems(items, delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 360: {
				// Uses the same wire layout as the reorder case: two integers, then count1 item
				// references with nulls dropped.
				int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
				IList<Zalsabex.Broker.Api.DspConfigItem> items;
				int count1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
				items = new List<Zalsabex.Broker.Api.DspConfigItem>(count1);
				for (int k = 0; k < count1; ++k) {
					Zalsabex.Broker.Api.DspConfigItem v = (Zalsabex.Broker.Api.DspConfigItem)_cx.GetObject(r, ref pos);
					if (v != null)
						items.Add(v);
				}
				// The filtered list is passed to RemoveItems.
				typed.RemoveItems(items, delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 361: {
				// The item type is identified by a string name read from the buffer.
				string typename = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				// AddItem returns the created item, so on success it is serialized into the reply
				// instead of replying with empty bytes.
				typed.AddItem(typename, delegate(Result<Zalsabex.Broker.Api.DspConfigItem> result) {
					if (result.IsSuccess) {
						// ToArray copies the written bytes before the stream is disposed at the
						// end of the using block.
						using (MemoryStream w = new MemoryStream()) {
							_cx.PutObject(result.Value, w, false);
							cb_result(new Result<byte[]>(w.ToArray()));
						}
					} else {
						// On failure the typed result is wrapped in the same way as the untyped
						// failures.
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 362: {
				typed.Apply();
				break;
			}
			case 363: {
				// Reads one boolean argument for SetAutoApply.
				bool autoApply = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				typed.SetAutoApply(autoApply, delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 364: {
				// Takes no arguments.
				typed.BypassFilters(delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			case 365: {
				// Takes no arguments.
				typed.RestoreFilters(delegate(Result result) {
					if (result.IsSuccess)
						cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					else
						cb_result(new Result<byte[]>(result));
				});
				break;
			}
			default:
				// Unknown ids throw, and no reply is sent through cb_result.
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
			}
		}
	}
	/// <summary>
	/// Adapter for ParametricEqualizerPreset, whose only property on the wire is Name.
	/// </summary>
	public class Zalsabex_Broker_Api_ParametricEqualizerPreset_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Zalsabex_Broker_Api_ParametricEqualizerPreset_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}
		public object Create(long oid)
		{
			// Builds the proxy for a remote preset id; Name is filled later by Populate.
			return new Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy(_cx, oid);
		}
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r,
			ref int pos)
		{
			Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy proxy = (Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy)obj;
			proxy.Populate(props, initial, r, ref pos);
		}
		public void Serialize(object obj, Stream stream)
		{
			Zalsabex.Broker.Api.ParametricEqualizerPreset typed = (Zalsabex.Broker.Api.ParametricEqualizerPreset)obj;
			// Name is written only when non-null, so a null name produces a record that holds just
			// the terminator.
			if (typed.Name != null) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString(typed.Name, stream);
			}

			// Tag 0 ends the single-property record.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}
		public void Bind(object obj)
		{
		}
		public void Unbind(object obj)
		{
		}
		/// <summary>
		/// This type exposes no invocable methods, so every id throws MissingMethodException and
		/// cb_result is never called.
		/// </summary>
		public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
		{
			Zalsabex.Broker.Api.ParametricEqualizerPreset typed = (Zalsabex.Broker.Api.ParametricEqualizerPreset)obj;
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
