/*
 * Builds a profile's play-history query and keeps a play-date histogram over it, converts history
 * criteria to and from a versioned binary message, and wraps a history query as a virtual query
 * that summarizes its current selection. The HistoryQueryInfo constructor creates one or two
 * queries through _Query. Each query is registered with the library's query manager and hooked so
 * that a change recomputes state and raises Changed. When the criteria bound the play date, a
 * second query with those bounds cleared feeds the histogram, so its buckets span all dates while
 * the client query keeps the bounds. Dispose hands the disposal of every query to Post instead of
 * disposing them inline.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Music.QueryExtensions;

namespace Zalsabex.Broker.Music;

public class HistoryQueryInfo
	: SharedObject<HistoryQueryInfo, MediaThread>
	, Zalsabex.Broker.Api.HistoryQueryInfo, IDisposable
{
	private readonly Library _library;
	private readonly Sooid _profileid;
	/// <summary>
	/// _client_query always uses the caller's criteria, while _playdate_query is either that same
	/// object or a separate unbounded query; _Compute tells them apart by reference equality.
	/// </summary>
	private Query<HistoryPlay> _client_query;
	private Query<HistoryPlay> _playdate_query;
	readonly List<Query<HistoryPlay>> _queries = new List<Query<HistoryPlay>>();
	/// <summary>
	/// Holds the histogram buckets exposed through PlayDate; _Compute replaces its contents instead
	/// of appending.
	/// </summary>
	readonly SharedList<HistogramItem<NullDate>> _playdate = new SharedList<HistogramItem<NullDate>>();

	/// <summary>
	/// Lazily creates the helper, so plays are collected only once one is seen, while the final
	/// Replace in _Compute still always receives a helper.
	/// </summary>
	private HistogramHelper<T> _Ensure<T>(ref HistogramHelper<T>? x)
	{
		if (x == null) {
			x = new HistogramHelper<T>();
		}
		return x;
	}
	/// <summary>
	/// Only the play-date query contributes dates; computing a distinct client query collects
	/// nothing and only raises Changed.
	/// </summary>
	private void _Compute(Query<HistoryPlay> query)
	{
		this.WriteBarrier(false);
		HistogramHelper<NullDate>? playdate = null;

		// Every play is enumerated even when query is not the play-date query, in which case the
		// loop body does nothing.
		foreach (LibraryPlay play in query)  {
			if (object.ReferenceEquals(_playdate_query, query)) {
				var playdate_h = _Ensure(ref playdate);
				playdate_h.Add(new NullDate(play.Time));
			}
		}

		// The histogram is replaced whenever the play-date query is computed, so an empty result
		// clears the previous buckets.
		if (object.ReferenceEquals(_playdate_query, query))
			_playdate.Replace(_Ensure(ref playdate));

		OnChanged();
	}
	/// <summary>
	/// Adding to _queries ensures Dispose reaches this query, and the Changed hook makes later
	/// result changes recompute through _Compute.
	/// </summary>
	private Query<LibraryPlay, HistoryPlay, MediaThread> _Query(HistoryQueryCriteria criteria)
	{
		var history = _library.GetHistory(_profileid);
		var focus = new LibraryHistoryFocusQuery(_library, history, _profileid, criteria);
		var query = new Query<LibraryPlay, HistoryPlay, MediaThread>(focus, SharedState<MediaThread>.CurrentOwnerToken, null, null, null);
		_library.QueryManager.Manage(query);
		_queries.Add(query);
		((Query<HistoryPlay>)query).Changed += (a) => { 
			this.WriteBarrier(false);
			_Compute(query); 
			OnChanged(); 
		};
		return query;
	}

	public HistoryQueryInfo(Library library, Sooid profileid, HistoryQueryCriteria criteria)
	{
		_library = library;
		_profileid = profileid;

		// The client query is created first, so it is always the first entry in _queries.
		_client_query = _Query(criteria);
		// For example, criteria with only MinPlayDate set yield two queries; criteria with neither
		// bound yield one query that serves both roles.
		if (criteria.MinPlayDate != null || criteria.MaxPlayDate != null) {
			var playdate_criteria = criteria.Clone();
			// Only the two date bounds are cleared on the clone, and every other criterion carries
			// over to the histogram query.
			playdate_criteria.MaxPlayDate = playdate_criteria.MinPlayDate = null;
			_playdate_query = _Query(playdate_criteria);
		}
		else {
			_playdate_query = _client_query;
		}

		this.WriteBarrier(false);

		// Runs the initial computation for each query, which fills the histogram before any change
		// event arrives.
		foreach (var query in _queries) {
			_Compute(query);
		}

		OnChanged();
	}

	/// <summary>
	/// MemberwiseClone is shallow, so a copy shares the same _queries list and _playdate instance
	/// as the original.
	/// </summary>
	protected override HistoryQueryInfo Copy()
	{
		return (HistoryQueryInfo) this.MemberwiseClone();
	}

	public DataList<HistogramItem<NullDate>> PlayDate { get => _playdate; }

	/// <summary>
	/// The list is cleared after each query is disposed, inside the same posted callback, so the
	/// two steps stay in that order.
	/// </summary>
	public void Dispose()
	{
		Zalsabex.Concurrency.SharedObject<HistoryQueryInfo, MediaThread>.Post((clientcx) => {
			foreach (var query in _queries) {
				query.Dispose();
			}
			_queries.Clear();
		});
	}

	internal void OnChanged()
		=> FireEvent( ChangedEvent, (h) => h(this) );

	/// <summary>
	/// A single static event descriptor serves all instances; the handlers themselves are attached
	/// per instance through AddHandler and RemoveHandler.
	/// </summary>
	static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.HistoryQueryInfo>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.HistoryQueryInfo>>();
	public event Action<Zalsabex.Broker.Api.HistoryQueryInfo> Changed {
		add { AddHandler(ChangedEvent, value); } 
		remove { RemoveHandler(ChangedEvent, value); }
	}
}
public static class HistoryQueryCriteriaSerializer
{
	public static HistoryQueryCriteria Deserialize(Library library, byte[] bytes)
	{
		var m = (MusicQuery.HistoryCriteria) global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);
		// Only version 1 is accepted, and it is also the only version Serialize writes, so a round
		// trip always passes this check.
		if (m.Version != 1) throw new FormatException("unsupported version for history query: " + m.Version);
		HistoryQueryCriteria criteria = new HistoryQueryCriteria();
		// A missing ordering or direction falls back to the enum value 0.
		criteria.Ordering = new HistoryQueryOrdering() { 
			Ordering = (HistoryOrdering)(m.Ordering !=null? m.Ordering.Value : 0), 
			Direction = (OrderingDirection)(m.Direction !=null? m.Direction.Value : 0) };
		criteria.MinPlayDate = m.MinPlayDate.FromQueryDate();
		criteria.MaxPlayDate = m.MaxPlayDate.FromQueryDate();
		criteria.InvertPlayDateRange = m.InvertPlayDateRange.FromQueryBoolean();
		return criteria;
	}
	public static byte[] Serialize(Library library, HistoryQueryCriteria criteria)
	{
		var m = new MusicQuery.HistoryCriteria();
		m.Version = 1;
		m.Ordering = ((int) criteria.Ordering.Ordering).ToQueryEnum();
		m.Direction = ((int) criteria.Ordering.Direction).ToQueryEnum();
		m.MinPlayDate = criteria.MinPlayDate.ToQueryDate();
		m.MaxPlayDate = criteria.MaxPlayDate.ToQueryDate();
		m.InvertPlayDateRange = criteria.InvertPlayDateRange.ToQueryBoolean();
		return global::Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(m);
	}
}
public class VirtualHistoryPlayQuery
	: VirtualQuery<VirtualHistoryPlayQuery, HistoryPlay, HistoryPlayBase, MediaThread>
	, Zalsabex.Broker.Api.VirtualHistoryPlayQuery
{
	/// <summary>
	/// Converted once from the profile id, then used for the per-profile favorite and banned
	/// lookups in OnComputeSelection.
	/// </summary>
	private readonly Guid _profileguid;
	bool _selection_supports_add_to_library = false;
	bool _selection_contains_library_items = false;
	bool _selection_contains_local_items = false;
	int _selection_editable_count = 0;
	int _selection_exportable_count = 0;
	int _selection_is_favorite_count = 0;
	int _selection_is_banned_count = 0;
	int _selection_is_hidden_count = 0;
	int _selection_not_is_hidden_count = 0;
	bool _selection_is_all_tidal = false;
	bool _selection_is_all_qobuz = false;
	bool _selection_is_all_kkbox = false;
	DataList<HistogramItem<Zalsabex.Broker.Api.TagLite>>? _selection_tags;
	public VirtualHistoryPlayQuery(
		Sooid profileid,
		Query<HistoryPlay> query,
		VirtualQueryParameters parameters)
		: base(query, parameters)
	{
		_profileguid = profileid.ToProfileGuid();
	}
	/// <summary>
	/// Export is reported as supported when at least one selected track supports it, not only when
	/// all of them do.
	/// </summary>
	public bool SelectionSupportsExport => Read( (self) => self._selection_exportable_count != 0 );
	public bool SelectionContainsLibraryItems => Read( (self) => self._selection_contains_library_items );
	public bool SelectionContainsLocalItems => Read( (self) => self._selection_contains_local_items );
	public bool SelectionSupportsAddToLibrary => Read( (self) => self._selection_supports_add_to_library );
	public int SelectionEditableCount => Read( (self) => self._selection_editable_count );
	public int SelectionExportableCount => Read( (self) => self._selection_exportable_count );
	public int SelectionIsFavoriteCount => Read( (self) => self._selection_is_favorite_count );
	public int SelectionIsBannedCount => Read( (self) => self._selection_is_banned_count );
	public int SelectionIsHiddenCount => Read( (self) => self._selection_is_hidden_count );
	public int SelectionNotIsHiddenCount => Read( (self) => self._selection_not_is_hidden_count );
	public DataList<HistogramItem<Zalsabex.Broker.Api.TagLite>>? SelectionTags => Read( (self) => self._selection_tags );
	public bool SelectionIsAllTidal => Read( (self) => self._selection_is_all_tidal );
	public bool SelectionIsAllQobuz => Read( (self) => self._selection_is_all_qobuz );
	public bool SelectionIsAllKKBox => Read( (self) => self._selection_is_all_kkbox );
	protected override HistoryPlayBase GetBaseItem(HistoryPlay item) => new HistoryPlayLink(item);
	/// <summary>
	/// All counters are reset before the selection is walked. The three all-service flags start
	/// true and drop on the first track lacking that flag, so an empty selection reports true for
	/// all three. The hidden and not-hidden counts always add up to the number of selected plays.
	/// </summary>
	protected override void OnComputeSelection()
	{
		base.OnComputeSelection();
		_selection_supports_add_to_library = false;
		_selection_contains_library_items = false;
		_selection_contains_local_items = false;
		_selection_editable_count = 0;
		_selection_exportable_count = 0;
		_selection_is_favorite_count = 0;
		_selection_is_banned_count = 0;
		_selection_is_hidden_count = 0;
		_selection_not_is_hidden_count = 0;
		_selection_is_all_tidal = true;
		_selection_is_all_qobuz = true;
		_selection_is_all_kkbox = true;

		var tags = new Dictionary<LibraryTag, int>();
		foreach (var play in SelectedItemsUnordered) {
			var track = play.Track;
			// A track whose Source is Library and that is also a LibraryTrack is counted once
			// toward the editable count, here and not again in the LibraryTrack branch below.
			if (track.Source == MediaSource.Library) {
				_selection_contains_library_items = true;
				_selection_editable_count++;
			}
			if (track.ContentSource == MediaSource.Library) {
				_selection_contains_local_items = true;
			}
			// HasFlag lets a track whose ContentSource combines several services keep more than
			// one of these flags true.
			if (!track.ContentSource.HasFlag(MediaSource.Tidal)) {
				_selection_is_all_tidal = false;
			}
			if (!track.ContentSource.HasFlag(MediaSource.Qobuz)) {
				_selection_is_all_qobuz = false;
			}
			if (!track.ContentSource.HasFlag(MediaSource.KKBox)) {
				_selection_is_all_kkbox = false;
			}
			// A single selected track without a library id is enough to make adding to the library
			// supported.
			if (track.LibraryTrackId == null) {
				_selection_supports_add_to_library = true;
			}
			if (track.IsExportSupported) {
				_selection_exportable_count++;
			}
			if (track.IsHidden) {
				_selection_is_hidden_count++;
			} else {
				_selection_not_is_hidden_count++;
			}

			// Banned tracks are counted for both LibraryTrack and MetadataTrackLite, but favorites
			// and tags are counted only for LibraryTrack.
			if (track is LibraryTrack libtrack) {
				if (track.Source != MediaSource.Library) {
					_selection_editable_count++;
				}
				if (libtrack.GetIsFavorite(_profileguid)) {
					_selection_is_favorite_count++;
				}
				if (libtrack.GetIsBanned(_profileguid)) {
					_selection_is_banned_count++;
				}
				foreach (var tag in libtrack.Tags) {
					// TryGetValue leaves count at 0 for a new tag. For example, two selected
					// tracks both carrying tag X yield X with a count of 2.
					tags.TryGetValue(tag, out var count);
					tags[tag] = count + 1;
				}
			} else if (track is Zalsabex.Broker.Metadata.MetadataTrackLite metatrack) {
				if (metatrack.GetIsBanned(_profileguid)) {
					_selection_is_banned_count++;
				}
			}
		}
		// An empty selection yields an empty list; _selection_tags is null only until the first
		// selection computation.
		_selection_tags = tags.Select(x => new HistogramItem<Zalsabex.Broker.Api.TagLite>(x.Key, x.Value)).ToDataList();
	}
}
