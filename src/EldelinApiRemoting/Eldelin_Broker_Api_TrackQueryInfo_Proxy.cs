/*
 * Client-side proxy for one remote object, identified by a remoting context and an object id.
 * Populate decodes a byte buffer of property-id/value pairs into private backing fields, and the
 * property getters read those fields through the base class's Read. On a non-initial Populate, the
 * proxy calls WriteBarrier, clears every field, refills them from the buffer and then raises the
 * Changed event. The text-search methods post work that serializes the filter, calls a numbered
 * remote method, decodes the returned list and posts the result callback back to the client
 * context. Dispose posts one more remote call with no arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex;

/// <summary>
/// Each TrackQueryInfo member is implemented explicitly, so the properties, searches and Changed
/// event are reachable only through an interface reference such as TrackQueryInfo, IChanged or
/// IDisposable.
/// </summary>
public class Eldelin_Broker_Api_TrackQueryInfo_Proxy : SharedObject<Eldelin_Broker_Api_TrackQueryInfo_Proxy, RemotingThread>, IReferenceTypeProxy, TrackQueryInfo, IDisposable, IChanged<TrackQueryInfo>
{
	/// <summary>
	/// Static, so every instance passes this same Event object as the key to AddHandler,
	/// RemoveHandler and FireEvent.
	/// </summary>
	private static Event<Action<TrackQueryInfo>> System_IChanged__Eldelin_Broker_Api_TrackQueryInfo___ChangedEvent = new Event<Action<TrackQueryInfo>>();

	/// <summary>
	/// Together with _oid this identifies the remote object. Both are set once in the constructor,
	/// used by every CallMethod here, and exposed through IReferenceTypeProxy.
	/// </summary>
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	/// <summary>
	/// Cached property values: the lists stay null and the counts stay 0 until Populate assigns
	/// them, and Reset returns them to those values before each update.
	/// </summary>
	private DataList<HistogramItem<PerformerLite>> _backing__Eldelin_Broker_Api_TrackQueryInfo_composers;
	private DataList<HistogramItem<PerformerLite>> _backing__Eldelin_Broker_Api_TrackQueryInfo_performers;
	private DataList<HistogramItem<PerformerLite>> _backing__Eldelin_Broker_Api_TrackQueryInfo_production;
	private DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_TrackQueryInfo_tags;
	private DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackQueryInfo_labels;
	private DataList<HistogramItem<double>> _backing__Eldelin_Broker_Api_TrackQueryInfo_loudnessrange;
	private DataList<HistogramItem<GenreLite>> _backing__Eldelin_Broker_Api_TrackQueryInfo_allgenres;
	private DataList<HistogramItem<GenreLite>> _backing__Eldelin_Broker_Api_TrackQueryInfo_toplevelgenres;
	private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_TrackQueryInfo_lossybitrate;
	private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_TrackQueryInfo_years;
	private DataList<HistogramItem<NullDate>> _backing__Eldelin_Broker_Api_TrackQueryInfo_importdate;
	private DataList<HistogramItem<NullDate>> _backing__Eldelin_Broker_Api_TrackQueryInfo_playdate;
	private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_TrackQueryInfo_ratings;
	private DataList<HistogramItem<Location>> _backing__Eldelin_Broker_Api_TrackQueryInfo_locations;
	private DataList<HistogramItem<FileFormat>> _backing__Eldelin_Broker_Api_TrackQueryInfo_fileformat;
	private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_TrackQueryInfo_samplerate;
	private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_TrackQueryInfo_bitspersample;
	private DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_TrackQueryInfo_channellayout;
	/// <summary>
	/// The eight counters are plain ints rather than lists; they are read with
	/// RemotingUtils.ReadInteger instead of _cx.GetObject.
	/// </summary>
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_ismqacount;
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_notismqacount;
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_ispickcount;
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_notispickcount;
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_islivecount;
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_notislivecount;
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_haslyricscount;
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_nothaslyricscount;
	private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_TrackQueryInfo_playcounts;
	/// <summary>
	/// Filled from property LocalId 28, and also read with ReadInteger.
	/// </summary>
	private int _backing__Eldelin_Broker_Api_TrackQueryInfo_filteredtotalcount;

	/// <summary>
	/// Stores only the identity; every backing field keeps its default until Populate runs.
	/// </summary>
	internal Eldelin_Broker_Api_TrackQueryInfo_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone is a shallow copy, so the copy shares the same DataList instances, _cx and
	/// _oid with the original; only the int counters are duplicated by value.
	/// </summary>
	protected override Eldelin_Broker_Api_TrackQueryInfo_Proxy Copy()
	{
		return (Eldelin_Broker_Api_TrackQueryInfo_Proxy)MemberwiseClone();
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
	/// Clears all 28 backing fields, setting lists to null and counts to 0. Populate calls it
	/// before applying an update, so any property missing from the update buffer reads as null or 0
	/// instead of keeping its previous value.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_TrackQueryInfo_composers = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_performers = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_production = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_tags = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_labels = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_loudnessrange = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_allgenres = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_toplevelgenres = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_lossybitrate = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_years = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_importdate = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_playdate = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_ratings = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_locations = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_fileformat = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_samplerate = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_bitspersample = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_channellayout = null;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_ismqacount = 0;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_notismqacount = 0;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_ispickcount = 0;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_notispickcount = 0;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_islivecount = 0;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_notislivecount = 0;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_haslyricscount = 0;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_nothaslyricscount = 0;
		_backing__Eldelin_Broker_Api_TrackQueryInfo_playcounts = null;
		// default for int is 0, the same as the other counters.
		_backing__Eldelin_Broker_Api_TrackQueryInfo_filteredtotalcount = default;
	}

	/// <summary>
	/// props maps each wire property index to a PropertyMapping whose LocalId selects the field; r
	/// is the encoded buffer and pos is advanced past everything consumed. initial is true for the
	/// first fill, which skips the reset and the Changed event.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// For an update, WriteBarrier(false) runs before any field changes, and Reset follows, so
		// the update replaces the whole state rather than merging into it.
		if (!initial)
		{
			WriteBarrier(false);
			Reset();
		}

		int k;
		// Reads wire indexes until a 0 terminator. Example: the sequence 3, value, 7, value, 0
		// applies two properties and stops. An index outside props throws IndexOutOfRangeException
		// from the array access.
		while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			PropertyMapping p = props[k];
			// The switch uses LocalId, not the wire index, so the sender's numbering may differ
			// from the case numbers here. For example, wire index 5 mapped to LocalId 19 has its
			// value read as an integer into the first counter.
			switch (p.LocalId)
			{
				case 1:
					// GetObject both decodes the value and advances pos; the cast throws
					// InvalidCastException if the decoded object is of another type.
					_backing__Eldelin_Broker_Api_TrackQueryInfo_composers = (DataList<HistogramItem<PerformerLite>>)_cx.GetObject(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_performers = (DataList<HistogramItem<PerformerLite>>)_cx.GetObject(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_production = (DataList<HistogramItem<PerformerLite>>)_cx.GetObject(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_tags = (DataList<HistogramItem<TagLite>>)_cx.GetObject(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_labels = (DataList<HistogramItem<string>>)_cx.GetObject(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_loudnessrange = (DataList<HistogramItem<double>>)_cx.GetObject(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_allgenres = (DataList<HistogramItem<GenreLite>>)_cx.GetObject(r, ref pos);
					break;
				case 8:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_toplevelgenres = (DataList<HistogramItem<GenreLite>>)_cx.GetObject(r, ref pos);
					break;
				case 9:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_lossybitrate = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
					break;
				case 10:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_years = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
					break;
				case 11:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_importdate = (DataList<HistogramItem<NullDate>>)_cx.GetObject(r, ref pos);
					break;
				case 12:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_playdate = (DataList<HistogramItem<NullDate>>)_cx.GetObject(r, ref pos);
					break;
				case 13:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_ratings = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
					break;
				case 14:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_locations = (DataList<HistogramItem<Location>>)_cx.GetObject(r, ref pos);
					break;
				case 15:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_fileformat = (DataList<HistogramItem<FileFormat>>)_cx.GetObject(r, ref pos);
					break;
				case 16:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_samplerate = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
					break;
				case 17:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_bitspersample = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
					break;
				case 18:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_channellayout = (DataList<HistogramItem<string>>)_cx.GetObject(r, ref pos);
					break;
				case 19:
					// Counter properties 19 to 26 and 28 are read as raw integers.
					_backing__Eldelin_Broker_Api_TrackQueryInfo_ismqacount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 20:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_notismqacount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 21:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_ispickcount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 22:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_notispickcount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 23:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_islivecount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 24:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_notislivecount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 25:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_haslyricscount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 26:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_nothaslyricscount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 27:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_playcounts = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
					break;
				case 28:
					_backing__Eldelin_Broker_Api_TrackQueryInfo_filteredtotalcount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				default:
					// Unknown LocalIds still have their encoded value consumed by Skip. Without
					// that, pos would land inside the value and the next wire index would be
					// misread.
					p.Skip(r, ref pos);
					break;
			}
		}

		// Fired only for updates and only after the whole loop has finished, so handlers see every
		// field already set. An initial Populate raises nothing.
		if (!initial)
			FireEvent<Action<TrackQueryInfo>>(System_IChanged__Eldelin_Broker_Api_TrackQueryInfo___ChangedEvent, h => h(this));
	}

	/// <summary>
	/// This type defines no remote events, so any event id throws, with the id in the message. For
	/// example, eid 4 gives "unknown event id: 4".
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		throw new MissingEventException("unknown event id: " + eid.ToString());
	}

	/// <summary>
	/// Subscriptions go through the base class's AddHandler and RemoveHandler, keyed by the static
	/// Event that Populate fires.
	/// </summary>
	event Action<TrackQueryInfo> IChanged<TrackQueryInfo>.Changed
	{
		add { AddHandler<Action<TrackQueryInfo>>(System_IChanged__Eldelin_Broker_Api_TrackQueryInfo___ChangedEvent, value); }
		remove { RemoveHandler<Action<TrackQueryInfo>>(System_IChanged__Eldelin_Broker_Api_TrackQueryInfo___ChangedEvent, value); }
	}

	// text search of performers
	void TrackQueryInfo.GetPerformers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
	{
		// The request is built and sent inside Post, which hands the lambda a ClientContext; the
		// result callback is later posted back through that same context.
		Post((ClientContext clientcx) =>
		{
			// ToArray copies the stream contents, so the byte array passed to CallMethod stays
			// valid after the using block disposes the stream.
			using (MemoryStream args = new MemoryStream())
			{
				RemotingUtils.WriteString(textfilter, args);
				// 971 selects the remote performer search. The reply handler runs when the call
				// completes, not inside GetPerformers.
				_cx.CallMethod(_oid, 971, args.ToArray(), (Result<byte[]> result) =>
				{
					if (result.IsSuccess)
					{
						int pos = 0;
						byte[] data = result.Value;
						// The leading integer of the reply is read only to move pos forward; its
						// value is not used.
						RemotingUtils.ReadInteger(data, ref pos);
						// The count gives the number of encoded items that follow. Example: a
						// count of 3 makes the loop call GetObject three times. A negative count
						// makes the List constructor throw ArgumentOutOfRangeException.
						int count = RemotingUtils.ReadInteger(data, ref pos);
						IList<HistogramItem<PerformerLite>> ret = new List<HistogramItem<PerformerLite>>(count);
						for (int i = 0; i < count; i++)
							ret.Add((HistogramItem<PerformerLite>)_cx.GetObject(data, ref pos));
						// With a null callback the remote call is still made and decoded, but the
						// list is discarded.
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(ret)));
					}
					else
					{
						// The failure result is converted to the typed Result so the callback
						// receives it in the same form as a success.
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>((Result)result)));
					}
				});
			}
		});
	}

	// text search of production performers
	void TrackQueryInfo.GetProduction(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
	{
		// Same request and reply layout as GetPerformers; only the remote method id differs.
		Post((ClientContext clientcx) =>
		{
			using (MemoryStream args = new MemoryStream())
			{
				RemotingUtils.WriteString(textfilter, args);
				// 972 selects the production-performer search on the remote side.
				_cx.CallMethod(_oid, 972, args.ToArray(), (Result<byte[]> result) =>
				{
					if (result.IsSuccess)
					{
						int pos = 0;
						byte[] data = result.Value;
						RemotingUtils.ReadInteger(data, ref pos);
						// Same layout as the other searches: one ignored integer, then a count,
						// then that many objects.
						int count = RemotingUtils.ReadInteger(data, ref pos);
						IList<HistogramItem<PerformerLite>> ret = new List<HistogramItem<PerformerLite>>(count);
						for (int i = 0; i < count; i++)
							ret.Add((HistogramItem<PerformerLite>)_cx.GetObject(data, ref pos));
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>((Result)result)));
					}
				});
			}
		});
	}

	// text search of composers
	void TrackQueryInfo.GetComposers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
	{
		// Same flow as GetPerformers, with the filter as the only argument.
		Post((ClientContext clientcx) =>
		{
			using (MemoryStream args = new MemoryStream())
			{
				RemotingUtils.WriteString(textfilter, args);
				// 973 selects the composer search.
				_cx.CallMethod(_oid, 973, args.ToArray(), (Result<byte[]> result) =>
				{
					if (result.IsSuccess)
					{
						int pos = 0;
						byte[] data = result.Value;
						RemotingUtils.ReadInteger(data, ref pos);
						int count = RemotingUtils.ReadInteger(data, ref pos);
						IList<HistogramItem<PerformerLite>> ret = new List<HistogramItem<PerformerLite>>(count);
						for (int i = 0; i < count; i++)
							ret.Add((HistogramItem<PerformerLite>)_cx.GetObject(data, ref pos));
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>((Result)result)));
					}
				});
			}
		});
	}

	// get tags
	void TrackQueryInfo.GetTags(string textfilter, ResultCallback<IList<HistogramItem<TagLite>>> cb_result)
	{
		// Same flow as the other searches, but the items are decoded as HistogramItem<TagLite>.
		Post((ClientContext clientcx) =>
		{
			using (MemoryStream args = new MemoryStream())
			{
				RemotingUtils.WriteString(textfilter, args);
				// 974 selects the tag search. The filter is serialized with the same WriteString
				// as the other searches.
				_cx.CallMethod(_oid, 974, args.ToArray(), (Result<byte[]> result) =>
				{
					if (result.IsSuccess)
					{
						int pos = 0;
						byte[] data = result.Value;
						RemotingUtils.ReadInteger(data, ref pos);
						int count = RemotingUtils.ReadInteger(data, ref pos);
						IList<HistogramItem<TagLite>> ret = new List<HistogramItem<TagLite>>(count);
						for (int i = 0; i < count; i++)
							ret.Add((HistogramItem<TagLite>)_cx.GetObject(data, ref pos));
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<TagLite>>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<TagLite>>>((Result)result)));
					}
				});
			}
		});
	}

	// text search of labels
	void TrackQueryInfo.GetLabels(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result)
	{
		// Same flow as the other searches; the items carry string values.
		Post((ClientContext clientcx) =>
		{
			using (MemoryStream args = new MemoryStream())
			{
				RemotingUtils.WriteString(textfilter, args);
				// 975 selects the label search.
				_cx.CallMethod(_oid, 975, args.ToArray(), (Result<byte[]> result) =>
				{
					if (result.IsSuccess)
					{
						int pos = 0;
						byte[] data = result.Value;
						RemotingUtils.ReadInteger(data, ref pos);
						int count = RemotingUtils.ReadInteger(data, ref pos);
						IList<HistogramItem<string>> ret = new List<HistogramItem<string>>(count);
						for (int i = 0; i < count; i++)
							ret.Add((HistogramItem<string>)_cx.GetObject(data, ref pos));
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>((Result)result)));
					}
				});
			}
		});
	}

	// text search of genres
	void TrackQueryInfo.GetGenres(string textfilter, ResultCallback<IList<HistogramItem<GenreLite>>> cb_result)
	{
		// Same flow as the other searches, but the items are decoded as HistogramItem<GenreLite>.
		Post((ClientContext clientcx) =>
		{
			using (MemoryStream args = new MemoryStream())
			{
				RemotingUtils.WriteString(textfilter, args);
				// 976 selects the genre search, the last of the six searches, which use ids 971 to
				// 976.
				_cx.CallMethod(_oid, 976, args.ToArray(), (Result<byte[]> result) =>
				{
					if (result.IsSuccess)
					{
						int pos = 0;
						byte[] data = result.Value;
						RemotingUtils.ReadInteger(data, ref pos);
						int count = RemotingUtils.ReadInteger(data, ref pos);
						IList<HistogramItem<GenreLite>> ret = new List<HistogramItem<GenreLite>>(count);
						for (int i = 0; i < count; i++)
							ret.Add((HistogramItem<GenreLite>)_cx.GetObject(data, ref pos));
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<GenreLite>>>(ret)));
					}
					else
					{
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<GenreLite>>>((Result)result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Posts remote method 977 with an empty argument array and no result callback, so the caller
	/// never sees the outcome. The local backing fields are left as they are.
	/// </summary>
	void IDisposable.Dispose()
	{
		Post((ClientContext clientcx) =>
		{
			using (MemoryStream args = new MemoryStream())
			{
				// This CallMethod overload takes no reply handler, unlike the search calls.
				_cx.CallMethod(_oid, 977, args.ToArray());
			}
		});
	}

	/// <summary>
	/// Each getter passes a field selector to the base class's Read rather than returning the field
	/// directly, so the value comes from whichever instance Read supplies as self. Before the first
	/// Populate, the list getters return null.
	/// </summary>
	DataList<HistogramItem<PerformerLite>> TrackQueryInfo.Composers
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_composers); }
	}

	DataList<HistogramItem<PerformerLite>> TrackQueryInfo.Performers
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_performers); }
	}

	DataList<HistogramItem<PerformerLite>> TrackQueryInfo.Production
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_production); }
	}

	DataList<HistogramItem<TagLite>> TrackQueryInfo.Tags
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_tags); }
	}

	DataList<HistogramItem<string>> TrackQueryInfo.Labels
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_labels); }
	}

	/// <summary>
	/// The list getters return the cached DataList reference as it stands; they make no remote
	/// call.
	/// </summary>
	DataList<HistogramItem<double>> TrackQueryInfo.LoudnessRange
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_loudnessrange); }
	}

	DataList<HistogramItem<GenreLite>> TrackQueryInfo.AllGenres
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_allgenres); }
	}

	DataList<HistogramItem<GenreLite>> TrackQueryInfo.ToplevelGenres
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_toplevelgenres); }
	}

	DataList<HistogramItem<int>> TrackQueryInfo.LossyBitRate
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_lossybitrate); }
	}

	DataList<HistogramItem<int>> TrackQueryInfo.Years
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_years); }
	}

	DataList<HistogramItem<NullDate>> TrackQueryInfo.ImportDate
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_importdate); }
	}

	DataList<HistogramItem<NullDate>> TrackQueryInfo.PlayDate
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_playdate); }
	}

	DataList<HistogramItem<int>> TrackQueryInfo.Ratings
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_ratings); }
	}

	DataList<HistogramItem<Location>> TrackQueryInfo.Locations
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_locations); }
	}

	/// <summary>
	/// The property shares its name with the FileFormat item type, but as an explicit interface
	/// member it does not clash with that type.
	/// </summary>
	DataList<HistogramItem<FileFormat>> TrackQueryInfo.FileFormat
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_fileformat); }
	}

	DataList<HistogramItem<int>> TrackQueryInfo.SampleRate
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_samplerate); }
	}

	DataList<HistogramItem<int>> TrackQueryInfo.BitsPerSample
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_bitspersample); }
	}

	DataList<HistogramItem<string>> TrackQueryInfo.ChannelLayout
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_channellayout); }
	}

	/// <summary>
	/// The counter getters return 0 until a Populate supplies the matching property, and again
	/// after any update that omits it.
	/// </summary>
	int TrackQueryInfo.IsMQACount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_ismqacount); }
	}

	int TrackQueryInfo.NotIsMQACount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_notismqacount); }
	}

	int TrackQueryInfo.IsPickCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_ispickcount); }
	}

	int TrackQueryInfo.NotIsPickCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_notispickcount); }
	}

	int TrackQueryInfo.IsLiveCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_islivecount); }
	}

	int TrackQueryInfo.NotIsLiveCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_notislivecount); }
	}

	int TrackQueryInfo.HasLyricsCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_haslyricscount); }
	}

	int TrackQueryInfo.NotHasLyricsCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_nothaslyricscount); }
	}

	/// <summary>
	/// Filled from LocalId 27, the only list whose id falls after the counters.
	/// </summary>
	DataList<HistogramItem<int>> TrackQueryInfo.PlayCounts
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_playcounts); }
	}

	/// <summary>
	/// Reads the value Populate stored from LocalId 28; an update without that property leaves it
	/// at 0 because of Reset.
	/// </summary>
	int TrackQueryInfo.FilteredTotalCount
	{
		get { return Read(self => self._backing__Eldelin_Broker_Api_TrackQueryInfo_filteredtotalcount); }
	}
}
