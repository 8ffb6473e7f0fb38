/*
 * Keeps a client-side copy of a broker-side DspConfig object, which is identified by a context and
 * an object id. Populate decodes property updates from a byte buffer into private backing fields,
 * and the getters return those fields through Read. Each action writes its arguments into a memory
 * stream and posts a CallMethod for this object id. Any reply is handed back through the
 * ClientContext that Post supplied. On every update after the first, Populate clears the fields
 * before refilling them and then fires Changed.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using IO = System.IO;
using Base;
using Zalsabex.Broker.Api;

/// <summary>
/// Implements DspConfig explicitly, so its properties, actions and event can only be reached
/// through the interface or through IReferenceTypeProxy.
/// </summary>
public class Eldelin_Broker_Api_DspConfig_Proxy : SharedObject<Eldelin_Broker_Api_DspConfig_Proxy,RemotingThread>, IReferenceTypeProxy, DspConfig {
	private readonly IRemotingContext _cx;
	/// <summary>
	/// The id is sent as the first argument of every CallMethod below, so each remote call targets
	/// this object.
	/// </summary>
	private readonly long _oid;			// the id of the object on the broker side
	
	internal Eldelin_Broker_Api_DspConfig_Proxy(IRemotingContext cx, long oid) {
		_cx = cx; _oid = oid;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy: the clone shares the same context, id and referenced
	/// lists and presets, and its bool fields start with the same values.
	/// </summary>
	protected override Eldelin_Broker_Api_DspConfig_Proxy Copy() {
		Eldelin_Broker_Api_DspConfig_Proxy r = (Eldelin_Broker_Api_DspConfig_Proxy)MemberwiseClone();
		return r;
	}
	
	IRemotingContext IReferenceTypeProxy.Context {
		get { return this._cx; }
	}
	
	long IReferenceTypeProxy.ObjectId {
		get { return this._oid; }
	}
	
	/// <summary>
	/// One static Event object serves every instance of this proxy. Handlers are added and removed
	/// through it with this instance, and Populate fires it only after a non-initial update.
	/// </summary>
	static Event<System.Action<DspConfig>> Eldelin_Broker_Api_DspConfig_ChangedEvent = new Event<System.Action<DspConfig>>();
	
	event System.Action<DspConfig> DspConfig.Changed {
		add { this.AddHandler<System.Action<DspConfig>>(Eldelin_Broker_Api_DspConfig_ChangedEvent, value); }
		remove { this.RemoveHandler<System.Action<DspConfig>>(Eldelin_Broker_Api_DspConfig_ChangedEvent, value); }
	}
	
	/// <summary>
	/// Sets every cached field back to null or false. After an update, any property the buffer does
	/// not mention therefore reads as null or false instead of keeping its old value.
	/// </summary>
	internal void Reset() {
		this._backing__Eldelin_Broker_Api_DspConfig_dsppresets = null;
		this._backing__Eldelin_Broker_Api_DspConfig_parametricequalizerpresets = null;
		this._backing__Eldelin_Broker_Api_DspConfig_beforeitems = null;
		this._backing__Eldelin_Broker_Api_DspConfig_items = null;
		this._backing__Eldelin_Broker_Api_DspConfig_afteritems = null;
		this._backing__Eldelin_Broker_Api_DspConfig_supportsactivepreset = false;
		this._backing__Eldelin_Broker_Api_DspConfig_supportsopenheadphones = false;
		this._backing__Eldelin_Broker_Api_DspConfig_activepreset = null;
		this._backing__Eldelin_Broker_Api_DspConfig_activepresetismodified = false;
		this._backing__Eldelin_Broker_Api_DspConfig_isenabled = false;
		this._backing__Eldelin_Broker_Api_DspConfig_additemtypes = null;
		this._backing__Eldelin_Broker_Api_DspConfig_isapplypending = false;
		this._backing__Eldelin_Broker_Api_DspConfig_autoapply = false;
		this._backing__Eldelin_Broker_Api_DspConfig_isbypassfilters = false;
		this._backing__Eldelin_Broker_Api_DspConfig_canbypassfilters = false;
		this._backing__Eldelin_Broker_Api_DspConfig_canrestorefilters = false;
	}
	
	/// <summary>
	/// Reads (index, value) pairs from r, starting at pos, until it reads an index of 0. Each index
	/// selects an entry in props, and that entry's LocalId picks the field to fill. For example, an
	/// index of 4 whose mapping has LocalId 10 makes the next value be read with ReadBoolean into
	/// IsEnabled. pos is passed by reference and ends just past the terminating 0, so the caller
	/// can keep reading.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			// For an update, the barrier and Reset run before any field is written. Values from
			// the previous update therefore never mix with the new ones.
			this.WriteBarrier(false);
			this.Reset();
		}
		int idx;
		// An index of 0 marks the end, so props[0] is never looked up. An index beyond props
		// throws instead.
		while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping p = props[idx];
			// The case labels are the mapping's LocalId, not the index read from the buffer. The
			// buffer can number properties differently and still land in the right field.
			switch (p.LocalId) {
			case 1:
				// Eldelin.Broker.Api.DspConfig.DspPresets
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_dsppresets = (DspPresets)this._cx.GetObject(r, ref pos);
				break;
			case 2:
				// Eldelin.Broker.Api.DspConfig.ParametricEqualizerPresets
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_parametricequalizerpresets = (ParametricEqualizerPresets)this._cx.GetObject(r, ref pos);
				break;
			case 3:
				// Eldelin.Broker.Api.DspConfig.BeforeItems
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_beforeitems = (DataList<DspConfigItem>)this._cx.GetObject(r, ref pos);
				break;
			case 4:
				// Eldelin.Broker.Api.DspConfig.Items
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_items = (DataList<DspConfigItem>)this._cx.GetObject(r, ref pos);
				break;
			case 5:
				// Eldelin.Broker.Api.DspConfig.AfterItems
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_afteritems = (DataList<DspConfigItem>)this._cx.GetObject(r, ref pos);
				break;
			case 6:
				// Eldelin.Broker.Api.DspConfig.SupportsActivePreset
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_supportsactivepreset = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 7:
				// Eldelin.Broker.Api.DspConfig.SupportsOpenHeadphones
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_supportsopenheadphones = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 8:
				// Eldelin.Broker.Api.DspConfig.ActivePreset
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_activepreset = (DspPreset)this._cx.GetObject(r, ref pos);
				break;
			case 9:
				// Eldelin.Broker.Api.DspConfig.ActivePresetIsModified
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_activepresetismodified = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 10:
				// Eldelin.Broker.Api.DspConfig.IsEnabled
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_isenabled = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 11:
				// Eldelin.Broker.Api.DspConfig.AddItemTypes
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_additemtypes = (DataList<string>)this._cx.GetObject(r, ref pos);
				break;
			case 12:
				// Eldelin.Broker.Api.DspConfig.IsApplyPending
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_isapplypending = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 13:
				// Eldelin.Broker.Api.DspConfig.AutoApply
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_autoapply = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 14:
				// Eldelin.Broker.Api.DspConfig.IsBypassFilters
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_isbypassfilters = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 15:
				// Eldelin.Broker.Api.DspConfig.CanBypassFilters
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_canbypassfilters = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 16:
				// Eldelin.Broker.Api.DspConfig.CanRestoreFilters
				// DspConfig
				this._backing__Eldelin_Broker_Api_DspConfig_canrestorefilters = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			default:
				// An unrecognised LocalId is not ignored silently. Skip must move pos past its
				// value, or the next index would be read from the middle of that value.
				p.Skip(r, ref pos);
				break;
			}
		}
		if (!initial) {
			// Fires once per update, after every field is filled, and passes this proxy to each
			// handler. The initial fill fires nothing.
			this.FireEvent<System.Action<DspConfig>>(Eldelin_Broker_Api_DspConfig_ChangedEvent, delegate(System.Action<DspConfig> h) { h(this); });
		}
	}
	
	/// <summary>
	/// No event ids are handled. Any id reaching this proxy throws MissingEventException, with the
	/// id in the message.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
		default: throw new MissingEventException("unknown event id: " + eid);
		}
	}
	
	/// <summary>
	/// The preset is written with PutObject, passing false, and the reply is turned into a plain
	/// Result. With a null callback the call is still made, but its result is dropped.
	/// </summary>
	void DspConfig.LoadPreset(DspPreset preset, ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				this._cx.PutObject(preset, argmem, false);
				// The number passed to CallMethod picks the server method; each action here uses
				// its own number from 354 to 365, and changing one sends the call to a different
				// method.
				this._cx.CallMethod(this._oid, 354, argmem.ToArray(), delegate(Result<byte[]> result) {
					// The callback is posted through clientcx, not invoked directly. It runs
					// wherever that context runs its posted work, not on the thread that received
					// the reply.
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	/// <summary>
	/// Takes no arguments, so an empty buffer is sent. The same applies to SaveToActivePreset,
	/// ResetToDefault, BypassFilters and RestoreFilters.
	/// </summary>
	void DspConfig.RevertToActivePreset(ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				this._cx.CallMethod(this._oid, 355, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	void DspConfig.SaveToActivePreset(ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				this._cx.CallMethod(this._oid, 356, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	/// <summary>
	/// The argument buffer holds one boolean.
	/// </summary>
	void DspConfig.SetEnabled(bool enabled, ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				RemotingUtils.WriteBoolean(enabled, argmem);
				this._cx.CallMethod(this._oid, 357, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	void DspConfig.ResetToDefault(ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				this._cx.CallMethod(this._oid, 358, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	/// <summary>
	/// The list goes inside a length prefix: first the item count, then each item written with
	/// PutObject, and EndLengthPrefix is called with the position that BeginLengthPrefix returned.
	/// For example, two items give a count of 2 followed by two objects, all covered by the prefix.
	/// The items go in list order, so the order of the list is what gets sent.
	/// </summary>
	void DspConfig.ReorderItems(IList<DspConfigItem> items, ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				int posold_items = RemotingUtils.BeginLengthPrefix(argmem);
				RemotingUtils.WriteInteger(items.Count, argmem);
				foreach (DspConfigItem subitem_items in items) {
					this._cx.PutObject(subitem_items, argmem, false);
				}
				RemotingUtils.EndLengthPrefix(argmem, posold_items);
				this._cx.CallMethod(this._oid, 359, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	/// <summary>
	/// Uses the same list layout as ReorderItems and differs only in the method number.
	/// </summary>
	void DspConfig.RemoveItems(IList<DspConfigItem> items, ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				int posold_items = RemotingUtils.BeginLengthPrefix(argmem);
				RemotingUtils.WriteInteger(items.Count, argmem);
				foreach (DspConfigItem subitem_items in items) {
					this._cx.PutObject(subitem_items, argmem, false);
				}
				RemotingUtils.EndLengthPrefix(argmem, posold_items);
				this._cx.CallMethod(this._oid, 360, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	/// <summary>
	/// Writes one string argument. On success the reply buffer holds a single object, which is
	/// decoded as a DspConfigItem. On failure the failed result is wrapped in
	/// Result&lt;DspConfigItem&gt; without reading any bytes.
	/// </summary>
	void DspConfig.AddItem(string item_type, ResultCallback<DspConfigItem> cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				RemotingUtils.WriteString(item_type, argmem);
				this._cx.CallMethod(this._oid, 361, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (result.IsSuccess) {
						int stuckpos;
						// Decoding starts at offset 0 of the reply, because the reply buffer
						// carries only this one return value.
						stuckpos = 0;
						byte[] stuckbuf;
						stuckbuf = result.Value;
						DspConfigItem ret; // DspConfig
						ret = (DspConfigItem)this._cx.GetObject(stuckbuf, ref stuckpos);
						if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DspConfigItem>(ret)); });
					}
					else {
						if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DspConfigItem>(result)); });
					}
				});
			}
		});
	}
	/// <summary>
	/// Uses the CallMethod overload that takes no callback. The caller gets no sign of success or
	/// failure, except perhaps through later property updates.
	/// </summary>
	void DspConfig.Apply() {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				this._cx.CallMethod(this._oid, 362, argmem.ToArray());
			}
		});
	}
	/// <summary>
	/// The argument buffer holds one boolean. The AutoApply property itself changes only when
	/// Populate receives a new value.
	/// </summary>
	void DspConfig.SetAutoApply(bool autoapply, ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				RemotingUtils.WriteBoolean(autoapply, argmem);
				this._cx.CallMethod(this._oid, 363, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	void DspConfig.BypassFilters(ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				this._cx.CallMethod(this._oid, 364, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	void DspConfig.RestoreFilters(ResultCallback cb_result) {
		Post(delegate(ClientContext clientcx) {
			using (IO::MemoryStream argmem = new IO::MemoryStream()) {
				this._cx.CallMethod(this._oid, 365, argmem.ToArray(), delegate(Result<byte[]> result) {
					if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result(result)); });
				});
			}
		});
	}
	/// <summary>
	/// Each backing field is written only by Populate and cleared only by Reset. Each getter passes
	/// Read a lambda that reads the field from the instance Read hands it, not from this.
	/// </summary>
	private DspPresets _backing__Eldelin_Broker_Api_DspConfig_dsppresets;
	DspPresets DspConfig.DspPresets {
		// Null until an update carries the value, and null again after any update that leaves it
		// out.
		get { return this.Read<DspPresets>((self) => self._backing__Eldelin_Broker_Api_DspConfig_dsppresets); }
	}
	private ParametricEqualizerPresets _backing__Eldelin_Broker_Api_DspConfig_parametricequalizerpresets;
	ParametricEqualizerPresets DspConfig.ParametricEqualizerPresets {
		get { return this.Read<ParametricEqualizerPresets>((self) => self._backing__Eldelin_Broker_Api_DspConfig_parametricequalizerpresets); }
	}
	/// <summary>
	/// BeforeItems, Items and AfterItems are three separate lists, each decoded on its own and each
	/// replaced whole by an update.
	/// </summary>
	private DataList<DspConfigItem> _backing__Eldelin_Broker_Api_DspConfig_beforeitems;
	DataList<DspConfigItem> DspConfig.BeforeItems {
		get { return this.Read<DataList<DspConfigItem>>((self) => self._backing__Eldelin_Broker_Api_DspConfig_beforeitems); }
	}
	private DataList<DspConfigItem> _backing__Eldelin_Broker_Api_DspConfig_items;
	DataList<DspConfigItem> DspConfig.Items {
		get { return this.Read<DataList<DspConfigItem>>((self) => self._backing__Eldelin_Broker_Api_DspConfig_items); }
	}
	private DataList<DspConfigItem> _backing__Eldelin_Broker_Api_DspConfig_afteritems;
	DataList<DspConfigItem> DspConfig.AfterItems {
		get { return this.Read<DataList<DspConfigItem>>((self) => self._backing__Eldelin_Broker_Api_DspConfig_afteritems); }
	}
	/// <summary>
	/// After an update, false can mean either that the value sent was false or that the property
	/// was not sent. These bool getters cannot tell the two apart.
	/// </summary>
	private bool _backing__Eldelin_Broker_Api_DspConfig_supportsactivepreset;
	bool DspConfig.SupportsActivePreset {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_supportsactivepreset); }
	}
	private bool _backing__Eldelin_Broker_Api_DspConfig_supportsopenheadphones;
	bool DspConfig.SupportsOpenHeadphones {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_supportsopenheadphones); }
	}
	private DspPreset _backing__Eldelin_Broker_Api_DspConfig_activepreset;
	/// <summary>
	/// Null when no preset was sent. A new update replaces it with a new object rather than
	/// changing the old one.
	/// </summary>
	DspPreset DspConfig.ActivePreset {
		get { return this.Read<DspPreset>((self) => self._backing__Eldelin_Broker_Api_DspConfig_activepreset); }
	}
	private bool _backing__Eldelin_Broker_Api_DspConfig_activepresetismodified;
	bool DspConfig.ActivePresetIsModified {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_activepresetismodified); }
	}
	private bool _backing__Eldelin_Broker_Api_DspConfig_isenabled;
	bool DspConfig.IsEnabled {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_isenabled); }
	}
	private DataList<string> _backing__Eldelin_Broker_Api_DspConfig_additemtypes;
	DataList<string> DspConfig.AddItemTypes {
		get { return this.Read<DataList<string>>((self) => self._backing__Eldelin_Broker_Api_DspConfig_additemtypes); }
	}
	/// <summary>
	/// Like AutoApply, this reflects only the last value Populate received, not calls such as Apply
	/// that are still in flight.
	/// </summary>
	private bool _backing__Eldelin_Broker_Api_DspConfig_isapplypending;
	bool DspConfig.IsApplyPending {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_isapplypending); }
	}
	private bool _backing__Eldelin_Broker_Api_DspConfig_autoapply;
	bool DspConfig.AutoApply {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_autoapply); }
	}
	private bool _backing__Eldelin_Broker_Api_DspConfig_isbypassfilters;
	bool DspConfig.IsBypassFilters {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_isbypassfilters); }
	}
	private bool _backing__Eldelin_Broker_Api_DspConfig_canbypassfilters;
	/// <summary>
	/// CanBypassFilters and CanRestoreFilters are read-only flags. BypassFilters and RestoreFilters
	/// send their calls whatever these flags hold.
	/// </summary>
	bool DspConfig.CanBypassFilters {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_canbypassfilters); }
	}
	private bool _backing__Eldelin_Broker_Api_DspConfig_canrestorefilters;
	bool DspConfig.CanRestoreFilters {
		get { return this.Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfig_canrestorefilters); }
	}
}
