/*
 * Client-side proxy for a remote PerformerQueryInfo object, named by a remoting context and an
 * object id. Populate decodes property records from a byte buffer into cached histogram lists and
 * a filtered count. On any update after the first, it clears the cache first and raises Changed
 * once decoding is done. Property getters return those cached values through Read. The Get...
 * methods post work, send a text filter to a numbered remote method, and decode a count-prefixed
 * list of histogram items. They then hand the result to the callback on the posting context, and
 * Dispose sends one last call for the object.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Base;
using Base;

/// <summary>
/// Each interface member is implemented explicitly, so callers reach it only through
/// PerformerQueryInfo, IReferenceTypeProxy, IDisposable or IChanged, never through the proxy type
/// itself.
/// </summary>
public class Eldelin_Broker_Api_PerformerQueryInfo_Proxy : SharedObject<Eldelin_Broker_Api_PerformerQueryInfo_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.PerformerQueryInfo, IDisposable, System.IChanged<Zalsabex.Broker.Api.PerformerQueryInfo>
{
	/// <summary>
	/// Used both to decode nested objects from buffers (GetObject) and to send every remote call
	/// made by this proxy.
	/// </summary>
	private readonly IRemotingContext _cx;
	/// <summary>
	/// Identifies the remote object; passed as the first argument of every CallMethod here,
	/// including the one sent on Dispose.
	/// </summary>
	private readonly long _oid;

	internal Eldelin_Broker_Api_PerformerQueryInfo_Proxy(IRemotingContext cx, long oid)
	{
	_cx = cx;
	_oid = oid;
	}
	
	/// <summary>
	/// MemberwiseClone makes a shallow copy, so the copy shares the same context, object id and
	/// list references as the original rather than holding duplicated lists.
	/// </summary>
	protected override Eldelin_Broker_Api_PerformerQueryInfo_Proxy Copy()
	{
	var ret = (Eldelin_Broker_Api_PerformerQueryInfo_Proxy) MemberwiseClone();
	return ret;
	}
	
	IRemotingContext IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	/// <summary>
	/// Cached property values, all null (or 0 for the count) until Populate assigns them. A
	/// property absent from the latest non-initial update stays at that default, because Reset runs
	/// before decoding.
	/// </summary>
	DataList<HistogramItem<PerformerType>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_types;
	DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_yearsactive;
	DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_yearsalive;
	DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_albumcount;
	DataList<HistogramItem<Location>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_locations;
	DataList<HistogramItem<GenreLite>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_allgenres;
	DataList<HistogramItem<GenreLite>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_toplevelgenres;
	DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_periods;
	DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_composertags;
	DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_performertags;
	DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_birthplaces;
	DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_deathplaces;
	DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_PerformerQueryInfo_countries;
	int _backing__Eldelin_Broker_Api_PerformerQueryInfo_filteredtotalcount;

	/// <summary>
	/// Returns every cached value to its default so that an update which omits a property leaves it
	/// unset instead of keeping the previous value.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_types = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_yearsactive = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_yearsalive = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_albumcount = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_locations = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_allgenres = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_toplevelgenres = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_periods = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_composertags = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_performertags = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_birthplaces = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_deathplaces = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_countries = null;
		_backing__Eldelin_Broker_Api_PerformerQueryInfo_filteredtotalcount = default;
	}
	/// <summary>
	/// Decodes one property set from r starting at pos and leaves pos just past it, so the caller
	/// can keep reading. When initial is true, no barrier, reset or event happens and fields are
	/// only overwritten.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial)
		{
			// Runs before Reset, and only on non-initial updates, so the barrier is in place
			// before any cached field is cleared.
			base.WriteBarrier(false);
			Reset();
		}
		
		// Each record starts with a flex integer that indexes props, and a zero ends the list. The
		// mapping's LocalId, not the index itself, picks the field. For example, if
		// props[3].LocalId is 14, a flex value of 3 makes the next bytes be read as an integer
		// into the filtered count.
		int flex;
		while ((flex = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[flex];
			switch (p.LocalId)
			{
			case 1:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_types = (DataList<HistogramItem<PerformerType>>) _cx.GetObject(r, ref pos);
				break;
			case 2:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_yearsactive = (DataList<HistogramItem<int>>) _cx.GetObject(r, ref pos);
				break;
			case 3:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_yearsalive = (DataList<HistogramItem<int>>) _cx.GetObject(r, ref pos);
				break;
			case 4:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_albumcount = (DataList<HistogramItem<int>>) _cx.GetObject(r, ref pos);
				break;
			case 5:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_locations = (DataList<HistogramItem<Location>>) _cx.GetObject(r, ref pos);
				break;
			case 6:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_allgenres = (DataList<HistogramItem<GenreLite>>) _cx.GetObject(r, ref pos);
				break;
			case 7:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_toplevelgenres = (DataList<HistogramItem<GenreLite>>) _cx.GetObject(r, ref pos);
				break;
			case 8:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_periods = (DataList<HistogramItem<string>>) _cx.GetObject(r, ref pos);
				break;
			case 9:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_composertags = (DataList<HistogramItem<TagLite>>) _cx.GetObject(r, ref pos);
				break;
			case 10:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_performertags = (DataList<HistogramItem<TagLite>>) _cx.GetObject(r, ref pos);
				break;
			case 11:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_birthplaces = (DataList<HistogramItem<string>>) _cx.GetObject(r, ref pos);
				break;
			case 12:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_deathplaces = (DataList<HistogramItem<string>>) _cx.GetObject(r, ref pos);
				break;
			case 13:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_countries = (DataList<HistogramItem<string>>) _cx.GetObject(r, ref pos);
				break;
			case 14:
				_backing__Eldelin_Broker_Api_PerformerQueryInfo_filteredtotalcount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			// A mapping with an unlisted LocalId still has its value consumed through Skip, which
			// keeps pos aligned with the next record.
			default:
				p.Skip(r, ref pos);
				break;
			}
		}
		// The event fires only after the terminating zero, so handlers see the full new state,
		// never a half-decoded one.
		if (!initial)
		{
			FireEvent(System_IChanged__Eldelin_Broker_Api_PerformerQueryInfo___ChangedEvent, h => h(this));
		}

	}
	/// <summary>
	/// Static, so a single Event instance backs Changed for every proxy of this class; FireEvent
	/// passes the specific proxy (this) to each handler.
	/// </summary>
	static Eldelin.Concurrency.Event<Action<PerformerQueryInfo>> System_IChanged__Eldelin_Broker_Api_PerformerQueryInfo___ChangedEvent = new Eldelin.Concurrency.Event<Action<PerformerQueryInfo>>();
	/// <summary>
	/// This type declares no remote events, so every event id, known or not, ends in
	/// MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		
		switch ((int) eid)
		{
			default:
				throw new MissingEventException("unknown event id: "+eid);
		}
	
	}

	event Action<Zalsabex.Broker.Api.PerformerQueryInfo> System.IChanged<Zalsabex.Broker.Api.PerformerQueryInfo>.Changed
	{
		add { AddHandler(System_IChanged__Eldelin_Broker_Api_PerformerQueryInfo___ChangedEvent, value); }
		remove { RemoveHandler(System_IChanged__Eldelin_Broker_Api_PerformerQueryInfo___ChangedEvent, value); }
	}

	
	/// <summary>
	/// Work runs inside Post, and clientcx is used to deliver the callback, so cb_result runs on
	/// that context rather than on the thread that completed the remote call. The request body is
	/// just the serialized filter string, sent to method 964.
	/// </summary>
	void Zalsabex.Broker.Api.PerformerQueryInfo.GetComposerTags(string textfilter,ResultCallback<IList<HistogramItem<TagLite>>> cb_result)
	{
		Post(clientcx => {
			using (var ms = new MemoryStream())
			{
			RemotingUtils.WriteString(textfilter, ms);
			_cx.CallMethod(_oid, 964, ms.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					var r = result.Value;
					// The leading integer is read only to move pos forward; its value is not used.
					RemotingUtils.ReadInteger(r, ref pos);
					// Element count. With n = 0 the loop is skipped and the callback gets an empty
					// list. Otherwise exactly n objects are decoded in order, each through the
					// context.
					int n = RemotingUtils.ReadInteger(r, ref pos);
					IList<HistogramItem<TagLite>> ret = new List<HistogramItem<TagLite>>(n);
					for (int i = 0; i < n; ++i) {
						var elem = (HistogramItem<TagLite>) _cx.GetObject(r, ref pos);
						ret.Add(elem);
					}
					// A null callback means the decoded list is silently dropped; the remote call
					// still happens.
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<TagLite>>>(ret)));
				} else {
					// On failure the original remote result is wrapped, so the callback sees the
					// failure rather than a list.
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<TagLite>>>(result)));
				}});
			}
		});
	}

	
	/// <summary>
	/// Identical flow to GetComposerTags, but sends the filter to method 965 and also decodes
	/// TagLite histogram items.
	/// </summary>
	void Zalsabex.Broker.Api.PerformerQueryInfo.GetPerformerTags(string textfilter,ResultCallback<IList<HistogramItem<TagLite>>> cb_result)
	{
		Post(clientcx => {
			using (var ms = new MemoryStream())
			{
			RemotingUtils.WriteString(textfilter, ms);
			_cx.CallMethod(_oid, 965, ms.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					var r = result.Value;
					RemotingUtils.ReadInteger(r, ref pos);
					int n = RemotingUtils.ReadInteger(r, ref pos);
					IList<HistogramItem<TagLite>> ret = new List<HistogramItem<TagLite>>(n);
					for (int i = 0; i < n; ++i) {
						var elem = (HistogramItem<TagLite>) _cx.GetObject(r, ref pos);
						ret.Add(elem);
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<TagLite>>>(ret)));
				} else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<TagLite>>>(result)));
				}});
			}
		});
	}

	
	/// <summary>
	/// Same request and decode steps as the other Get... methods, using method 966 and string
	/// histogram items.
	/// </summary>
	void Zalsabex.Broker.Api.PerformerQueryInfo.GetBirthPlaces(string textfilter,ResultCallback<IList<HistogramItem<string>>> cb_result)
	{
		Post(clientcx => {
			using (var ms = new MemoryStream())
			{
			RemotingUtils.WriteString(textfilter, ms);
			_cx.CallMethod(_oid, 966, ms.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					var r = result.Value;
					RemotingUtils.ReadInteger(r, ref pos);
					int n = RemotingUtils.ReadInteger(r, ref pos);
					IList<HistogramItem<string>> ret = new List<HistogramItem<string>>(n);
					for (int i = 0; i < n; ++i) {
						var elem = (HistogramItem<string>) _cx.GetObject(r, ref pos);
						ret.Add(elem);
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(ret)));
				} else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(result)));
				}});
			}
		});
	}

	
	/// <summary>
	/// Same request and decode steps, using method 967 and string histogram items.
	/// </summary>
	void Zalsabex.Broker.Api.PerformerQueryInfo.GetDeathPlaces(string textfilter,ResultCallback<IList<HistogramItem<string>>> cb_result)
	{
		Post(clientcx => {
			using (var ms = new MemoryStream())
			{
			RemotingUtils.WriteString(textfilter, ms);
			_cx.CallMethod(_oid, 967, ms.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					var r = result.Value;
					RemotingUtils.ReadInteger(r, ref pos);
					int n = RemotingUtils.ReadInteger(r, ref pos);
					IList<HistogramItem<string>> ret = new List<HistogramItem<string>>(n);
					for (int i = 0; i < n; ++i) {
						var elem = (HistogramItem<string>) _cx.GetObject(r, ref pos);
						ret.Add(elem);
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(ret)));
				} else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(result)));
				}});
			}
		});
	}

	
	/// <summary>
	/// Same request and decode steps, using method 968 and string histogram items.
	/// </summary>
	void Zalsabex.Broker.Api.PerformerQueryInfo.GetCountries(string textfilter,ResultCallback<IList<HistogramItem<string>>> cb_result)
	{
		Post(clientcx => {
			using (var ms = new MemoryStream())
			{
			RemotingUtils.WriteString(textfilter, ms);
			_cx.CallMethod(_oid, 968, ms.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					var r = result.Value;
					RemotingUtils.ReadInteger(r, ref pos);
					int n = RemotingUtils.ReadInteger(r, ref pos);
					IList<HistogramItem<string>> ret = new List<HistogramItem<string>>(n);
					for (int i = 0; i < n; ++i) {
						var elem = (HistogramItem<string>) _cx.GetObject(r, ref pos);
						ret.Add(elem);
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(ret)));
				} else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(result)));
				}});
			}
		});
	}

	
	/// <summary>
	/// Same request and decode steps, using method 969 and GenreLite histogram items.
	/// </summary>
	void Zalsabex.Broker.Api.PerformerQueryInfo.GetGenres(string textfilter,ResultCallback<IList<HistogramItem<GenreLite>>> cb_result)
	{
		Post(clientcx => {
			using (var ms = new MemoryStream())
			{
			RemotingUtils.WriteString(textfilter, ms);
			_cx.CallMethod(_oid, 969, ms.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					var r = result.Value;
					RemotingUtils.ReadInteger(r, ref pos);
					int n = RemotingUtils.ReadInteger(r, ref pos);
					IList<HistogramItem<GenreLite>> ret = new List<HistogramItem<GenreLite>>(n);
					for (int i = 0; i < n; ++i) {
						var elem = (HistogramItem<GenreLite>) _cx.GetObject(r, ref pos);
						ret.Add(elem);
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<GenreLite>>>(ret)));
				} else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<GenreLite>>>(result)));
				}});
			}
		});
	}

	/// <summary>
	/// Posts a call to method 970 with an empty body and no completion callback, so the caller gets
	/// no confirmation. Cached fields are left as they are.
	/// </summary>
	void IDisposable.Dispose()
	{
		Post(clientcx => { using (var ms = new MemoryStream())
		{
			
		_cx.CallMethod(_oid, 970, ms.ToArray());
		}});
	}
	
	/// <summary>
	/// Each getter passes a selector to Read, which takes the proxy instance (self) and returns the
	/// chosen field. The value is null until a Populate call has supplied that property.
	/// </summary>
	DataList<HistogramItem<PerformerType>> Zalsabex.Broker.Api.PerformerQueryInfo.Types
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_types); }
	}

	DataList<HistogramItem<int>> Zalsabex.Broker.Api.PerformerQueryInfo.YearsActive
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_yearsactive); }
	}

	DataList<HistogramItem<int>> Zalsabex.Broker.Api.PerformerQueryInfo.YearsAlive
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_yearsalive); }
	}

	DataList<HistogramItem<int>> Zalsabex.Broker.Api.PerformerQueryInfo.AlbumCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_albumcount); }
	}

	DataList<HistogramItem<Location>> Zalsabex.Broker.Api.PerformerQueryInfo.Locations
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_locations); }
	}

	DataList<HistogramItem<GenreLite>> Zalsabex.Broker.Api.PerformerQueryInfo.AllGenres
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_allgenres); }
	}

	DataList<HistogramItem<GenreLite>> Zalsabex.Broker.Api.PerformerQueryInfo.ToplevelGenres
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_toplevelgenres); }
	}

	DataList<HistogramItem<string>> Zalsabex.Broker.Api.PerformerQueryInfo.Periods
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_periods); }
	}

	DataList<HistogramItem<TagLite>> Zalsabex.Broker.Api.PerformerQueryInfo.ComposerTags
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_composertags); }
	}

	DataList<HistogramItem<TagLite>> Zalsabex.Broker.Api.PerformerQueryInfo.PerformerTags
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_performertags); }
	}

	DataList<HistogramItem<string>> Zalsabex.Broker.Api.PerformerQueryInfo.BirthPlaces
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_birthplaces); }
	}

	DataList<HistogramItem<string>> Zalsabex.Broker.Api.PerformerQueryInfo.DeathPlaces
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_deathplaces); }
	}

	DataList<HistogramItem<string>> Zalsabex.Broker.Api.PerformerQueryInfo.Countries
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_countries); }
	}

	/// <summary>
	/// Reads 0 when the latest update carried no record for this value, because Reset sets it back
	/// to default.
	/// </summary>
	int PerformerQueryInfo.FilteredTotalCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_PerformerQueryInfo_filteredtotalcount); }
	}
}
