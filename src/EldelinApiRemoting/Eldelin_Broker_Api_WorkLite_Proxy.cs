/*
 * Keeps a local copy of a remote work object's properties, fills it by decoding a byte buffer, and
 * serves it through the WorkLite and WorkBase interface getters. Populate reads a sequence of
 * property keys ending in zero, maps each key through a PropertyMapping table to a local id from 1
 * to 28, and decodes the matching value into a backing field. On a non-initial call it calls
 * WriteBarrier and Reset before decoding, then fires Changed once every field is written. Each
 * getter passes a selector lambda to the base Read method instead of reading its field directly.
 */
using System;
using System.Linq;

using Eldelin;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Remoting;
using Zalsabex;

using Callable = Zalsabex.Broker.RemotingThread;
using Image = Zalsabex.Broker.Api.Image;

/// <summary>
/// Proxy for one remote object, known by its context and object id; the numeric markers on the
/// backing fields below match the LocalId cases in Populate.
/// </summary>
public class Eldelin_Broker_Api_WorkLite_Proxy : SharedObject<Eldelin_Broker_Api_WorkLite_Proxy, Callable>, IReferenceTypeProxy, WorkLite {
	/// <summary>
	/// Context used to turn nested object references in the buffer into objects through GetObject,
	/// and returned as IReferenceTypeProxy.Context.
	/// </summary>
	private readonly IRemotingContext _cx;
	/// <summary>
	/// Remote object id, fixed at construction and returned as IReferenceTypeProxy.ObjectId.
	/// </summary>
	private readonly long _oid;
	/* 1 */private long? _backing__Eldelin_Broker_Api_WorkLite_roonworkid;
	/* 2 */private DataList<PerformerLite> _backing__Eldelin_Broker_Api_WorkLite_composers;
	/* 3 */private string _backing__Eldelin_Broker_Api_WorkLite_title;
	/* 4 */private string _backing__Eldelin_Broker_Api_WorkLite_sortkey;
	/* 5 */private string _backing__Eldelin_Broker_Api_WorkLite_filterkey;
	/* 6 */private string _backing__Eldelin_Broker_Api_WorkLite_period;
	/* 7 */private NullDate _backing__Eldelin_Broker_Api_WorkLite_compositionstartdate;
	/* 8 */private NullDate _backing__Eldelin_Broker_Api_WorkLite_compositionenddate;
	/* 9 */private Description _backing__Eldelin_Broker_Api_WorkLite_description;
	/* 10 */private DataList<Image> _backing__Eldelin_Broker_Api_WorkLite_images;
	/* 11 */private Instrumentation _backing__Eldelin_Broker_Api_WorkLite_instrumentation;
	/* 12 */private string _backing__Eldelin_Broker_Api_WorkLite_form;
	/* 13 */private int? _backing__Eldelin_Broker_Api_WorkLite_performancecount;
	/* 14 */private int? _backing__Eldelin_Broker_Api_WorkLite_performancecountincludinghidden;
	/* 15 */private bool _backing__Eldelin_Broker_Api_WorkLite_hasworklevelmetadata;
	/* 16 */private bool _backing__Eldelin_Broker_Api_WorkLite_isworkinteresting;
	/* 17 */private ProfileData<bool> _backing__Eldelin_Broker_Api_WorkLite_isfavorite;
	/* 18 */private ProfileData<bool> _backing__Eldelin_Broker_Api_WorkLite_isbanned;
	/* 19 */private ProfileData<bool> _backing__Eldelin_Broker_Api_WorkLite_islistenlater;
	/* 20 */private bool _backing__Eldelin_Broker_Api_WorkLite_isexportsupported;
	/* 21 */private DataList<CatalogNumber> _backing__Eldelin_Broker_Api_WorkLite_catalognumbers;
	/* 22 */private DataList<TagLite> _backing__Eldelin_Broker_Api_WorkLite_tags;
	/* 23 */private int? _backing__Eldelin_Broker_Api_WorkLite_lengthseconds;
	/* 24 */private bool _backing__Eldelin_Broker_Api_WorkLite_ishidden;
	/* 25 */private double? _backing__Eldelin_Broker_Api_WorkLite_popularity;
	/* 26 */private long _backing__Eldelin_Broker_Api_WorkBase_workid;
	/* 27 */private Broker _backing__Eldelin_Broker_Api_WorkBase_broker;
	/* 28 */private MediaSource _backing__Eldelin_Broker_Api_WorkBase_source;
	/// <summary>
	/// Stores only the context and id; every backing field stays at its default until Populate is
	/// called.
	/// </summary>
	internal Eldelin_Broker_Api_WorkLite_Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}
	/// <summary>
	/// MemberwiseClone makes a shallow copy, so the clone shares this instance's list, description,
	/// instrumentation and broker references rather than copying them.
	/// </summary>
	protected override Eldelin_Broker_Api_WorkLite_Proxy Copy() {
		var h = (Eldelin_Broker_Api_WorkLite_Proxy)MemberwiseClone();
		return h;
	}
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	/// <summary>
	/// Returns every backing field to its default: null for references and nullable values, false
	/// for flags, 0 for the work id, and 0 cast to MediaSource for the source. After an update, any
	/// property missing from the buffer therefore reads as this default rather than as an old
	/// value.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_WorkLite_roonworkid = null;
		_backing__Eldelin_Broker_Api_WorkLite_composers = null;
		_backing__Eldelin_Broker_Api_WorkLite_title = null;
		_backing__Eldelin_Broker_Api_WorkLite_sortkey = null;
		_backing__Eldelin_Broker_Api_WorkLite_filterkey = null;
		_backing__Eldelin_Broker_Api_WorkLite_period = null;
		_backing__Eldelin_Broker_Api_WorkLite_compositionstartdate = null;
		_backing__Eldelin_Broker_Api_WorkLite_compositionenddate = null;
		_backing__Eldelin_Broker_Api_WorkLite_description = null;
		_backing__Eldelin_Broker_Api_WorkLite_images = null;
		_backing__Eldelin_Broker_Api_WorkLite_instrumentation = null;
		_backing__Eldelin_Broker_Api_WorkLite_form = null;
		_backing__Eldelin_Broker_Api_WorkLite_performancecount = null;
		_backing__Eldelin_Broker_Api_WorkLite_performancecountincludinghidden = null;
		_backing__Eldelin_Broker_Api_WorkLite_hasworklevelmetadata = false;
		_backing__Eldelin_Broker_Api_WorkLite_isworkinteresting = false;
		_backing__Eldelin_Broker_Api_WorkLite_isfavorite = null;
		_backing__Eldelin_Broker_Api_WorkLite_isbanned = null;
		_backing__Eldelin_Broker_Api_WorkLite_islistenlater = null;
		_backing__Eldelin_Broker_Api_WorkLite_isexportsupported = false;
		_backing__Eldelin_Broker_Api_WorkLite_catalognumbers = null;
		_backing__Eldelin_Broker_Api_WorkLite_tags = null;
		_backing__Eldelin_Broker_Api_WorkLite_lengthseconds = null;
		_backing__Eldelin_Broker_Api_WorkLite_ishidden = false;
		_backing__Eldelin_Broker_Api_WorkLite_popularity = null;
		_backing__Eldelin_Broker_Api_WorkBase_workid = 0;
		_backing__Eldelin_Broker_Api_WorkBase_broker = null;
		_backing__Eldelin_Broker_Api_WorkBase_source = (MediaSource)0;
	}
	/// <summary>
	/// props maps each key read from the buffer to a PropertyMapping; r is the encoded data and pos
	/// is advanced past every byte consumed, so the caller can keep reading after the terminating
	/// zero key. Example: keys 3, then a string, then 0 give k = 3, props[3].LocalId selects a case
	/// (for instance the title case), the string is read, then k = 0 ends the loop.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		// On an update, WriteBarrier(false) and Reset run before any decoding, so the buffer
		// replaces the whole state instead of merging with it.
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		int k;
		// A zero key ends the property list; any other key indexes props directly, so a key at or
		// beyond props.Length throws IndexOutOfRangeException.
		while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var p = props[k];
			// The switch uses p.LocalId, not k, so the numbering in the buffer can differ from the
			// local field numbering.
			switch (p.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_WorkLite_roonworkid = RemotingUtils.ReadOptionalLong(r, ref pos);
					break;
				case 2:
					// Nested objects come back from the context as object and are cast; a non-null
					// result of another type throws InvalidCastException.
					_backing__Eldelin_Broker_Api_WorkLite_composers = (DataList<PerformerLite>)_cx.GetObject(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_WorkLite_title = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_WorkLite_sortkey = RemotingUtils.ReadString(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_WorkLite_filterkey = RemotingUtils.ReadString(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_WorkLite_period = RemotingUtils.ReadString(r, ref pos);
					break;
				case 7:
					// The integer read here is discarded; it precedes the NullDate payload and is
					// consumed only to move pos to the value.
					RemotingUtils.ReadInteger(r, ref pos);
					_backing__Eldelin_Broker_Api_WorkLite_compositionstartdate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read(r, ref pos);
					break;
				case 8:
					RemotingUtils.ReadInteger(r, ref pos);
					_backing__Eldelin_Broker_Api_WorkLite_compositionenddate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read(r, ref pos);
					break;
				case 9:
					_backing__Eldelin_Broker_Api_WorkLite_description = (Description)_cx.GetObject(r, ref pos);
					break;
				case 10:
					_backing__Eldelin_Broker_Api_WorkLite_images = (DataList<Image>)_cx.GetObject(r, ref pos);
					break;
				case 11:
					_backing__Eldelin_Broker_Api_WorkLite_instrumentation = (Instrumentation)_cx.GetObject(r, ref pos);
					break;
				case 12:
					_backing__Eldelin_Broker_Api_WorkLite_form = RemotingUtils.ReadString(r, ref pos);
					break;
				case 13:
					_backing__Eldelin_Broker_Api_WorkLite_performancecount = RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 14:
					_backing__Eldelin_Broker_Api_WorkLite_performancecountincludinghidden = RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 15:
					_backing__Eldelin_Broker_Api_WorkLite_hasworklevelmetadata = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 16:
					_backing__Eldelin_Broker_Api_WorkLite_isworkinteresting = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 17:
					// As with the dates, a leading integer is read and dropped before the
					// ProfileData<bool> value; cases 18 and 19 do the same.
					RemotingUtils.ReadInteger(r, ref pos);
					_backing__Eldelin_Broker_Api_WorkLite_isfavorite = CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.Read(r, ref pos);
					break;
				case 18:
					RemotingUtils.ReadInteger(r, ref pos);
					_backing__Eldelin_Broker_Api_WorkLite_isbanned = CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.Read(r, ref pos);
					break;
				case 19:
					RemotingUtils.ReadInteger(r, ref pos);
					_backing__Eldelin_Broker_Api_WorkLite_islistenlater = CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.Read(r, ref pos);
					break;
				case 20:
					_backing__Eldelin_Broker_Api_WorkLite_isexportsupported = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 21:
					_backing__Eldelin_Broker_Api_WorkLite_catalognumbers = (DataList<CatalogNumber>)_cx.GetObject(r, ref pos);
					break;
				case 22:
					_backing__Eldelin_Broker_Api_WorkLite_tags = (DataList<TagLite>)_cx.GetObject(r, ref pos);
					break;
				case 23:
					_backing__Eldelin_Broker_Api_WorkLite_lengthseconds = RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 24:
					_backing__Eldelin_Broker_Api_WorkLite_ishidden = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 25:
					_backing__Eldelin_Broker_Api_WorkLite_popularity = RemotingUtils.ReadOptionalDouble(r, ref pos);
					break;
				case 26:
					_backing__Eldelin_Broker_Api_WorkBase_workid = RemotingUtils.ReadLong(r, ref pos);
					break;
				case 27:
					_backing__Eldelin_Broker_Api_WorkBase_broker = (Broker)_cx.GetObject(r, ref pos);
					break;
				case 28:
					// The integer is cast to MediaSource with no range check, so a number with no
					// named member is stored as is.
					_backing__Eldelin_Broker_Api_WorkBase_source = (MediaSource)RemotingUtils.ReadInteger(r, ref pos);
					break;
				default: {
					// Ids this proxy does not handle are passed over by the mapping's own Skip,
					// which keeps pos aligned for the keys that follow.
					p.Skip(r, ref pos);
					break;
				}
			}
		}
		// Changed fires only after an update, never on the initial fill, and only after the loop
		// ends, so handlers see the complete new state; each handler receives this proxy.
		if (!initial) {
			FireEvent(Eldelin_Broker_Api_WorkLite_ChangedEvent, h => h(this));
		}
	}
	/// <summary>
	/// No event ids are handled here: every id reaching this method throws MissingEventException
	/// with the id in its message.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}
	/// <summary>
	/// The field is static, so every proxy of this type passes the same Event object to AddHandler,
	/// RemoveHandler and FireEvent.
	/// </summary>
	private static Event<Action<WorkLite>> Eldelin_Broker_Api_WorkLite_ChangedEvent = new Event<Action<WorkLite>>();
	/// <summary>
	/// Subscriptions go through the base AddHandler and RemoveHandler with the shared event key
	/// instead of a delegate field on this class.
	/// </summary>
	event Action<WorkLite> WorkLite.Changed {
		add { AddHandler(Eldelin_Broker_Api_WorkLite_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_WorkLite_ChangedEvent, value); }
	}
	/// <summary>
	/// ZalsabexWorkId reads the field filled by local id 1; like every getter here, it returns what
	/// the last Populate stored and does not ask the remote side.
	/// </summary>
	long? WorkLite.ZalsabexWorkId { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_roonworkid); } }
	DataList<PerformerLite> WorkLite.Composers { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_composers); } }
	string WorkLite.Title { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_title); } }
	string WorkLite.SortKey { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_sortkey); } }
	string WorkLite.FilterKey { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_filterkey); } }
	string WorkLite.Period { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_period); } }
	NullDate WorkLite.CompositionStartDate { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_compositionstartdate); } }
	NullDate WorkLite.CompositionEndDate { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_compositionenddate); } }
	Description WorkLite.Description { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_description); } }
	DataList<Image> WorkLite.Images { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_images); } }
	Instrumentation WorkLite.Instrumentation { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_instrumentation); } }
	string WorkLite.Form { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_form); } }
	int? WorkLite.PerformanceCount { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_performancecount); } }
	int? WorkLite.PerformanceCountIncludingHidden { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_performancecountincludinghidden); } }
	/// <summary>
	/// Plain bool properties cannot be null, so after Reset or an update that omits them they read
	/// as false, not as unknown.
	/// </summary>
	bool WorkLite.HasWorkLevelMetadata { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_hasworklevelmetadata); } }
	bool WorkLite.IsWorkInteresting { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_isworkinteresting); } }
	/// <summary>
	/// The three ProfileData&lt;bool&gt; properties are filled by local ids 17 to 19 and are null
	/// until the buffer includes them.
	/// </summary>
	ProfileData<bool> WorkLite.IsFavorite { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_isfavorite); } }
	ProfileData<bool> WorkLite.IsBanned { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_isbanned); } }
	ProfileData<bool> WorkLite.IsListenLater { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_islistenlater); } }
	bool WorkLite.IsExportSupported { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_isexportsupported); } }
	DataList<CatalogNumber> WorkLite.CatalogNumbers { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_catalognumbers); } }
	DataList<TagLite> WorkLite.Tags { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_tags); } }
	int? WorkLite.LengthSeconds { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_lengthseconds); } }
	bool WorkLite.IsHidden { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_ishidden); } }
	double? WorkLite.Popularity { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkLite_popularity); } }
	/// <summary>
	/// The WorkBase members come from local ids 26 to 28; WorkId is a non-nullable long, so a
	/// missing value reads as 0.
	/// </summary>
	long WorkBase.WorkId { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkBase_workid); } }
	Broker WorkBase.Broker { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkBase_broker); } }
	MediaSource WorkBase.Source { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkBase_source); } }
}
