/*
 * Two client-side proxies stand in for remote objects, each known by a context and an object id.
 * Each one keeps a local copy of the object's properties in backing fields and hands them out
 * through explicit interface getters that go through the SharedObject Read helper. Populate
 * decodes a stream of property keys and values from a byte buffer into those fields. On an update,
 * as opposed to the first fill, it calls WriteBarrier(false) and Reset before decoding, so any
 * property missing from the update falls back to its default. The item proxy then raises its
 * Changed event, while the filter info proxy raises nothing, and neither proxy accepts any
 * incoming event id.
 */
using System;
using System.Linq;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Out = System.Console;

/// <summary>
/// Proxy for a work browser item, whose work, load flag, load state and sort key are cached locally
/// and refreshed only by Populate.
/// </summary>
public class Eldelin_Broker_Api_WorkBrowserItem_Proxy : SharedObject<Eldelin_Broker_Api_WorkBrowserItem_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.WorkBrowserItem {
	private readonly IRemotingContext _cx;
	/// <summary>
	/// Identifies the remote object within _cx and is exposed through IReferenceTypeProxy.ObjectId.
	/// </summary>
	private readonly long _oid;

	internal Eldelin_Broker_Api_WorkBrowserItem_Proxy(IRemotingContext cx, long oid) {
		_cx=cx;
		_oid=oid;
	}

	/// <summary>
	/// MemberwiseClone is a shallow copy, so the clone shares _cx, _oid and the same WorkLite and
	/// string references as the original.
	/// </summary>
	protected override Eldelin_Broker_Api_WorkBrowserItem_Proxy Copy() {
		var h=(Eldelin_Broker_Api_WorkBrowserItem_Proxy)MemberwiseClone();
		return h;
	}

	IRemotingContext IReferenceTypeProxy.Context{
		get{
			return _cx;
		}
	}

	long IReferenceTypeProxy.ObjectId{
		get{
			return _oid;
		}
	}

	// proxy fields

	Zalsabex.Broker.Api.WorkLite _backing__Eldelin_Broker_Api_WorkBrowserItem_work;
	bool _backing__Eldelin_Broker_Api_BrowserItem_isloaded;
	Zalsabex.Broker.Api.BrowserItemLoadState _backing__Eldelin_Broker_Api_BrowserItem_loadstate;
	string _backing__Eldelin_Broker_Api_BrowserItem_sortkey;

	// proxy initialize and populate

	internal void Reset() {
		// Sets every cached field back to its default, and loadstate becomes the enum's zero
		// value, so the decode that follows starts from a blank state.
		_backing__Eldelin_Broker_Api_WorkBrowserItem_work=null;
		_backing__Eldelin_Broker_Api_BrowserItem_isloaded=false;
		_backing__Eldelin_Broker_Api_BrowserItem_loadstate=0;
		_backing__Eldelin_Broker_Api_BrowserItem_sortkey=null;
	}

	/// <summary>
	/// Reads from r starting at pos and leaves pos just past the zero terminator, so the caller can
	/// go on reading whatever comes after this object.
	/// </summary>
	internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos) {
		// The first fill skips the barrier and reset because the fields already hold their
		// defaults.
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		while (true) {
			// Each entry begins with a flex-encoded key, and a key of zero ends the list. For
			// example, the key for local id 2, then a boolean, then 0 sets only isloaded and
			// leaves the other three fields at their reset defaults.
			int pk=RemotingUtils.ReadFlexInt(r,ref pos);
			if (0==pk) break;
			// The key from the stream is used directly as an index into props, and the mapping's
			// LocalId then picks the field, so wire keys and case numbers can differ.
			var p=props[pk];
			switch (p.LocalId) {
			case 1:
				// The context decodes the object reference from r itself, and the cast throws
				// InvalidCastException if the object is not a WorkLite.
				_backing__Eldelin_Broker_Api_WorkBrowserItem_work=(Zalsabex.Broker.Api.WorkLite)((IRemotingContext)_cx).GetObject(r,ref pos);
				break;
			case 2:
				_backing__Eldelin_Broker_Api_BrowserItem_isloaded=RemotingUtils.ReadBoolean(r,ref pos);
				break;
			case 3:
				// The integer read from the stream is cast straight to the enum.
				_backing__Eldelin_Broker_Api_BrowserItem_loadstate=(Zalsabex.Broker.Api.BrowserItemLoadState)RemotingUtils.ReadInteger(r,ref pos);
				break;
			case 4:
				_backing__Eldelin_Broker_Api_BrowserItem_sortkey=RemotingUtils.ReadString(r,ref pos);
				break;
			default:
				// Unrecognised local ids are skipped with the mapping's own Skip, so pos stays
				// lined up for the next key.
				p.Skip(r,ref pos);
				break;
			}
		}
		// Changed fires only on updates and only after all fields are decoded, so handlers that
		// read properties see the new state; this proxy is passed as the argument.
		if (!initial) FireEvent<Action<Zalsabex.Broker.Api.BrowserItem>>(Eldelin_Broker_Api_BrowserItem_ChangedEvent,h=>h(this));
	}

	// events

	private static Event<Action<Zalsabex.Broker.Api.BrowserItem>> Eldelin_Broker_Api_BrowserItem_ChangedEvent=new Event<Action<Zalsabex.Broker.Api.BrowserItem>>();

	/// <summary>
	/// No event ids are defined, so every notification throws MissingEventException naming the id.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos) {
		switch (eid) {
		default:
			throw new MissingEventException("unknown event id: "+eid);
		}
	}

	/// <summary>
	/// Handlers go into the static Event field, which is shared by every instance of this proxy
	/// class.
	/// </summary>
	event Action<Zalsabex.Broker.Api.BrowserItem> Zalsabex.Broker.Api.BrowserItem.Changed {
		add {
			AddHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent,value);
		}
		remove {
			RemoveHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent,value);
		}
	}

	Zalsabex.Broker.Api.WorkLite Zalsabex.Broker.Api.WorkBrowserItem.Work {
		get {
			// Returns the cached value through Read with a lambda over the instance; no remote
			// call happens here.
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserItem_work);
		}
	}

	bool Zalsabex.Broker.Api.BrowserItem.IsLoaded {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_BrowserItem_isloaded);
		}
	}

	Zalsabex.Broker.Api.BrowserItemLoadState Zalsabex.Broker.Api.BrowserItem.LoadState {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_BrowserItem_loadstate);
		}
	}

	string Zalsabex.Broker.Api.BrowserItem.SortKey {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_BrowserItem_sortkey);
		}
	}

} // proxy Eldelin_Broker_Api_WorkBrowserItem_Proxy

/// <summary>
/// Proxy for work browser filter info, which caches a library flag, four counts and four histogram
/// lists, following the same decoding pattern as the item proxy but with no Changed event.
/// </summary>
public class Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy : SharedObject<Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.WorkBrowserFilterInfo {
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	internal Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy(IRemotingContext cx, long oid) {
		_cx=cx;
		_oid=oid;
	}

	protected override Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy Copy() {
		var h=(Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy)MemberwiseClone();
		return h;
	}

	IRemotingContext IReferenceTypeProxy.Context{
		get{
			return _cx;
		}
	}

	long IReferenceTypeProxy.ObjectId{
		get{
			return _oid;
		}
	}

	// proxy fields

	bool _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isinlibrary;
	/// <summary>
	/// The four counts default to 0 after Reset, and an update that omits one of them reads back as
	/// zero.
	/// </summary>
	int _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isinlibrarycount;
	int _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isnotinlibrarycount;
	int _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isfavoritecount;
	int _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isnotfavoritecount;
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_periods;
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_instrumentations;
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_forms;
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> _backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_catalognumberingsystems;

	// proxy initialize and populate

	internal void Reset() {
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isinlibrary=false;
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isinlibrarycount=0;
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isnotinlibrarycount=0;
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isfavoritecount=0;
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isnotfavoritecount=0;
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_periods=null;
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_instrumentations=null;
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_forms=null;
		_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_catalognumberingsystems=null;
	}

	/// <summary>
	/// Works the same way as the item proxy's Populate, with local ids 1 to 9 mapped to the nine
	/// fields.
	/// </summary>
	internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos) {
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		while (true) {
			int pk=RemotingUtils.ReadFlexInt(r,ref pos);
			if (0==pk) break;
			var p=props[pk];
			switch (p.LocalId) {
			case 1:
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isinlibrary=RemotingUtils.ReadBoolean(r,ref pos);
				break;
			case 2:
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isinlibrarycount=RemotingUtils.ReadInteger(r,ref pos);
				break;
			case 3:
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isnotinlibrarycount=RemotingUtils.ReadInteger(r,ref pos);
				break;
			case 4:
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isfavoritecount=RemotingUtils.ReadInteger(r,ref pos);
				break;
			case 5:
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isnotfavoritecount=RemotingUtils.ReadInteger(r,ref pos);
				break;
			case 6:
				// Each histogram list arrives as an object reference resolved through the context,
				// and the cast throws if the type does not match.
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_periods=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)((IRemotingContext)_cx).GetObject(r,ref pos);
				break;
			case 7:
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_instrumentations=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)((IRemotingContext)_cx).GetObject(r,ref pos);
				break;
			case 8:
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_forms=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)((IRemotingContext)_cx).GetObject(r,ref pos);
				break;
			case 9:
				_backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_catalognumberingsystems=(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>)((IRemotingContext)_cx).GetObject(r,ref pos);
				break;
			default:
				p.Skip(r,ref pos);
				break;
			}
		}
		// The update branch is empty, so updates replace the values without notifying anyone.
		if (!initial) {
		}
	}

	// events

	void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos) {
		// This proxy defines no events, so every event id ends up as a MissingEventException.
		switch (eid) {
		default:
			throw new MissingEventException("unknown event id: "+eid);
		}
	}

	/// <summary>
	/// Like every getter here, this returns the cached field through Read.
	/// </summary>
	bool Zalsabex.Broker.Api.WorkBrowserFilterInfo.IsInLibrary {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isinlibrary);
		}
	}

	int Zalsabex.Broker.Api.WorkBrowserFilterInfo.IsInLibraryCount {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isinlibrarycount);
		}
	}

	int Zalsabex.Broker.Api.WorkBrowserFilterInfo.IsNotInLibraryCount {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isnotinlibrarycount);
		}
	}

	int Zalsabex.Broker.Api.WorkBrowserFilterInfo.IsFavoriteCount {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isfavoritecount);
		}
	}

	int Zalsabex.Broker.Api.WorkBrowserFilterInfo.IsNotFavoriteCount {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_isnotfavoritecount);
		}
	}

	/// <summary>
	/// Can return null when the latest populate did not include this list, because Reset clears it.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.WorkBrowserFilterInfo.Periods {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_periods);
		}
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.WorkBrowserFilterInfo.Instrumentations {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_instrumentations);
		}
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.WorkBrowserFilterInfo.Forms {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_forms);
		}
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>> Zalsabex.Broker.Api.WorkBrowserFilterInfo.CatalogNumberingSystems {
		get {
			return Read(self=>self._backing__Eldelin_Broker_Api_WorkBrowserFilterInfo_catalognumberingsystems);
		}
	}

} // proxy Eldelin_Broker_Api_WorkBrowserFilterInfo_Proxy
