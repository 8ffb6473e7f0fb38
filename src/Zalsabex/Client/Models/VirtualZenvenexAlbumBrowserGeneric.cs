/*
 * Pages album results from the Broker.Zenvenex service in blocks of 30 for one of several query
 * kinds, appending each page to _loadedItems and exposing them through the nested ItemsCollection.
 * Reading an index past the loaded items calls LoadMoreIfNeeded, which asks LoadPage for the next
 * page in sequence, and LoadPage refuses while any page is in flight. Refresh clears all state and
 * bumps a generation counter so late callbacks from earlier requests are dropped. While more
 * results remain, Count is one larger than the loaded items, so the extra row reads as null.
 * OnChanged raises the local events and forwards to RootBase.Instance.NotifyChanged under a
 * debounce, and alpha navigation works on show years of loaded albums.
 */
namespace Zalsabex.Client.Models {
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	///  Generic virtual query browser for zenvenex.net album queries.
	///  Loads data progressively using offset-based paging.
	///  Triggers new page loads when items beyond the loaded range are accessed.
	/// </summary>
	public class VirtualZenvenexAlbumBrowserGeneric : VirtualBrowserBase {
		/// <summary>
		/// Root whose Broker.Zenvenex service issues every page request; OnChanged notifies through
		/// RootBase.Instance, not through this field.
		/// </summary>
		readonly Zalsabex.Client.RootBase _root;
		/// <summary>
		/// Query kind and its optional arguments, fixed at construction; LoadPage's switch picks
		/// the service call and the argument it needs from these.
		/// </summary>
		readonly ZenvenexAlbumQueryType _queryType;
		readonly Zalsabex.Broker.Api.PerformerLite _performer;
		readonly string _year;
		readonly string _songTitle;
		readonly Zalsabex.Broker.Api.AlbumLite _album;
		/// <summary>
		/// Internal so the section builder in brooexposure_VirtualZenvenexAlbumBrowserGeneric can
		/// read the loaded rows directly.
		/// </summary>
		readonly internal List<Zalsabex.Broker.Api.AlbumLite> _loadedItems = new List<Zalsabex.Broker.Api.AlbumLite>();
		readonly HashSet<Zalsabex.Broker.Api.AlbumLite> _selectedItems = new HashSet<Zalsabex.Broker.Api.AlbumLite>();
		bool _loading;
		/// <summary>
		/// Loaded item count, plus one placeholder row while more pages remain;
		/// ItemsCollection.Count returns this value.
		/// </summary>
		int _count;
		int _selectedCount;
		Base.Status _error = Base.Status.Success;
		readonly ItemsCollection _items;
		/// <summary>
		/// Set from each successful page's TotalCount; it stays 0 until the first page arrives, so
		/// CanLoadMore is false before then.
		/// </summary>
		int _totalCount;
		/// <summary>
		/// Offset of the next page to request, advanced by PageSize per successful page, so it is
		/// always a multiple of 30.
		/// </summary>
		int _nextApiOffset;
		const int PageSize = 30;
		/// <summary>
		/// Highest page index loaded so far; with MaxAheadLoadPages 2 and page 0 loaded, page 1 may
		/// load but page 2 is skipped.
		/// </summary>
		int _maxLoadedPages;
		const int MaxAheadLoadPages = 2;
		/// <summary>
		/// Snapshot of the last state sent to RootBase, compared in OnChanged to decide whether to
		/// notify again.
		/// </summary>
		int _lastNotifiedCount;
		Base.Status _lastNotifiedError = Base.Status.Success;
		bool _lastNotifiedLoading;
		System.DateTime _lastNotifyTime = System.DateTime.MinValue;
		const int NotifyDebounceMs = 100;
		System.DateTime _lastTriggerTime = System.DateTime.MinValue;
		const int MinTriggerCooldownMs = 500;
		/// <summary>
		/// Pages with a request in flight; LoadPage refuses while it is non-empty, so it holds at
		/// most one index.
		/// </summary>
		readonly HashSet<int> _loadingPages = new HashSet<int>();
		/// <summary>
		/// Blocks a second Refresh until page 0's callback runs; the generation marks which refresh
		/// a callback belongs to.
		/// </summary>
		bool _refreshing = false;
		int _refreshGeneration = 0;

		public VirtualZenvenexAlbumBrowserGeneric(Zalsabex.Client.RootBase root, ZenvenexAlbumQueryType queryType,
		                               Zalsabex.Broker.Api.PerformerLite performer = null,
		                               string year = null,
		                               string songTitle = null,
		                               Zalsabex.Broker.Api.AlbumLite album = null) {
			_root = root;
			_queryType = queryType;
			_performer = performer;
			_year = year;
			_songTitle = songTitle;
			_album = album;
			_items = new ItemsCollection(this);
		}

		override public int Count { get { return _count; } }
		override public int SelectedCount { get { return _selectedCount; } }
		override public bool Loading { get { return _loading; } }
		override public int LoadingTimeMs { get { return 0; } }
		override public Base.Status Error { get { return _error; } }

		/// <summary>
		/// Number of loaded items (actually fetched from API)
		/// </summary>
		public int LoadedItemsCount { get { return _loadedItems.Count; } }

		/// <summary>
		/// Whether more items can be loaded from the API
		/// </summary>
		public bool CanLoadMore { get { return _nextApiOffset < _totalCount; } }

		/// <summary>
		/// The loaded items list (for method extensions)
		/// </summary>
		public IList<Zalsabex.Broker.Api.AlbumLite> LoadedItems { get { return _loadedItems; } }

		override public bool IsCustom { get; protected set; }

		override public System.IDataSource Items { get { return _items; } }

		override public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection> Sections { get { return null; } }

		/// <summary>
		/// Incrementing the generation before clearing makes any outstanding callback stale, and
		/// resetting _lastTriggerTime lets TriggerLoadMore fire straight after.
		/// </summary>
		override public void Refresh() {
			if (_refreshing) return;
			_refreshing = true;
			_refreshGeneration++;
			_loadingPages.Clear();
			_loadedItems.Clear();
			_selectedItems.Clear();
			_count = 0;
			_selectedCount = 0;
			_totalCount = 0;
			_nextApiOffset = 0;
			_maxLoadedPages = 0;
			_loading = true;
			_error = Base.Status.Success;
			_lastTriggerTime = System.DateTime.MinValue;
			OnChanged();
			LoadPage(0);
		}

		/// <summary>
		/// Guards run in order: same page in flight, any page in flight, too far ahead, no
		/// streaming, not the next offset.
		/// </summary>
		void LoadPage(int pageIndex) {
			if (_loadingPages.Contains(pageIndex)) return;

			if (_loadingPages.Count > 0) {
				Base.Log.WriteTrace("[VirtualZenvenexAlbumBrowserGeneric] Deferring page " + pageIndex + " load - another page is already loading");
				return;
			}

			// Skip if this page exceeds the max ahead load limit
			if (pageIndex > 0 && pageIndex >= _maxLoadedPages + MaxAheadLoadPages) {
				Base.Log.WriteInfo("[VirtualZenvenexAlbumBrowserGeneric] Skipping page " + pageIndex + " (max loaded: " + _maxLoadedPages + ", limit: " + MaxAheadLoadPages + ")");
				return;
			}

			// Clearing _refreshing here lets a later Refresh retry after the NotLoggedIn state.
			if (!_root.Broker.Zenvenex.IsStreamingCapable) {
				_refreshing = false;
				_loading = false;
				_error = Base.Status.NotLoggedIn;
				OnChanged();
				return;
			}

			// Only the page at the next offset is requested; with _nextApiOffset 60 only page 2
			// passes.
			if (pageIndex * PageSize != _nextApiOffset)
				return;

			_loadingPages.Add(pageIndex);
			_loading = true;
			int offset = _nextApiOffset;
			// Captured so the callback can tell whether a Refresh happened while the request was
			// out.
			int requestGeneration = _refreshGeneration;

			Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> callback = (Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> result) => {
				if (requestGeneration != _refreshGeneration) {
					Base.Log.WriteInfo("[VirtualZenvenexAlbumBrowserGeneric] Ignoring stale callback from generation " + requestGeneration);
					return;
				}

				_loadingPages.Remove(pageIndex);

				var wasLoading = _loading;
				var oldError = _error;
				var oldCount = _count;
				// Recomputed from the in-flight set rather than forced false.
				_loading = _loadingPages.Count > 0;

				if (result.IsSuccess && result.Value != null) {
					_totalCount = result.Value.TotalCount;
					int newCount = 0;
					foreach (var item in result.Value.Items) {
						// Already loaded albums are not added twice, yet newCount counts every
						// returned item, duplicates included.
						if (!_loadedItems.Contains(item)) {
							_loadedItems.Add(item);
						}
						newCount++;
					}
					if (pageIndex > _maxLoadedPages) {
						_maxLoadedPages = pageIndex;
					}
					// Advances by PageSize whatever the page size returned, since the next
					// request's offset must follow on.
					_nextApiOffset += PageSize;

					// With TotalCount 75: after page 0, offset 30 < 75, so Count is 30+1; after
					// page 2, offset 90 ≥ 75, so Count equals the loaded items. An empty page with
					// items already loaded also drops the placeholder.
					if (_nextApiOffset >= _totalCount || (newCount == 0 && _loadedItems.Count > 0)) {
						_count = _loadedItems.Count;
					} else {
						_count = _loadedItems.Count + 1;
					}

					_items.OnChanged();
					_error = Base.Status.Success;
				} else {
					// The offset is not advanced on failure, so the same page is the one requested
					// next.
					_error = result.Status;
				}

				// Page 0 ends the refresh whether it succeeded or failed.
				if (pageIndex == 0) {
					_refreshing = false;
				}

				// Notifies only when loading, error or count differs from before this callback.
				if (wasLoading != _loading || _error != oldError || _count != oldCount) {
					OnChanged();
				}
			};

			// For the kinds that need an argument, a null argument means no request is sent and
			// the callback never runs.
			switch (_queryType) {
				case ZenvenexAlbumQueryType.ArtistReleases:
					if (_performer != null)
						_root.Broker.Zenvenex.GetArtistReleases(_performer, offset, PageSize, callback);
					break;
				case ZenvenexAlbumQueryType.RecentReleases:
					_root.Broker.Zenvenex.GetRecentReleases(offset, PageSize, callback);
					break;
				case ZenvenexAlbumQueryType.PopularReleases:
					_root.Broker.Zenvenex.GetPopularReleases(offset, PageSize, callback);
					break;
				case ZenvenexAlbumQueryType.RecommendedReleases:
					_root.Broker.Zenvenex.GetRecommendedReleases(offset, PageSize, callback);
					break;
				case ZenvenexAlbumQueryType.FavoriteReleases:
					_root.Broker.Zenvenex.GetFavoriteReleases(offset, PageSize, callback);
					break;
				case ZenvenexAlbumQueryType.ArtistShowsByYear:
					if (_performer != null && _year != null) {
						_root.Broker.Zenvenex.GetArtistShowsByYear(_performer, _year, offset, PageSize, callback);
					}
					break;
				case ZenvenexAlbumQueryType.SongReleases:
					if (_songTitle != null) {
						_root.Broker.Zenvenex.GetSongReleases(_songTitle, offset, PageSize, callback);
					}
					break;
				case ZenvenexAlbumQueryType.SimilarReleases:
					if (_album != null) {
						_root.Broker.Zenvenex.GetSimilarReleases(_album, offset, PageSize, callback);
					}
					break;
			}
		}

		/// <summary>
		/// Called by the QueryEngine when it's about to access an item at the given index.
		/// </summary>
		public void LoadMoreIfNeeded(int requestedIndex) {
			if (requestedIndex < 0) return;

			// If we already have this item loaded, no need to load more
			if (requestedIndex < _loadedItems.Count) return;

			// Once a total is known, indices past it or a fully consumed result set stop here.
			if (_totalCount > 0 && requestedIndex >= _totalCount) return;
			if (_totalCount > 0 && _nextApiOffset >= _totalCount) return;
			// Page index of the next sequential request, e.g. offset 30 gives page 1.
			int currentPageIndex = _nextApiOffset / PageSize;
			if (_loadingPages.Contains(currentPageIndex)) return;

			// Only load the next page if this index is near the end of what we've loaded
			if (requestedIndex >= _loadedItems.Count - 1) {
				if (!_loading) {
					LoadPage(currentPageIndex);
				}
			}
		}

		/// <summary>
		/// Explicitly trigger loading more data (for user-initiated "Load More" actions)
		/// </summary>
		public void TriggerLoadMore() {
			// Cooldown keeps repeated user triggers at least 500 ms apart; the first unloaded
			// index is passed on so LoadMoreIfNeeded requests the next page.
			if (_loading || !CanLoadMore) return;

			var now = System.DateTime.UtcNow;
			var msSinceLastTrigger = (now - _lastTriggerTime).TotalMilliseconds;
			if (msSinceLastTrigger < MinTriggerCooldownMs) {
				Base.Log.WriteTrace("[VirtualZenvenexAlbumBrowserGeneric] Throttling trigger_load_more (last trigger was " + msSinceLastTrigger.ToString("F0") + "ms ago, need " + MinTriggerCooldownMs + "ms)");
				return;
			}
			_lastTriggerTime = now;

			LoadMoreIfNeeded(_loadedItems.Count);
		}

		/// <summary>
		/// Only loaded albums can be selected; the placeholder row is not.
		/// </summary>
		override public void SelectAll() {
			foreach (var item in _loadedItems)
				_selectedItems.Add(item);
			_selectedCount = _selectedItems.Count;
			OnChanged();
		}

		override public void SelectNone() {
			_selectedItems.Clear();
			_selectedCount = 0;
			OnChanged();
		}

		override public void SelectRange(object e1, object e2, bool val) { /* not supported */ }

		/// <summary>
		/// Toggles membership: Remove fails when absent, so the item is added instead. Non-album
		/// arguments are ignored.
		/// </summary>
		override public void SelectToggle(object e, bool isrange) {
			if (e is Zalsabex.Broker.Api.AlbumLite) {
				var item = (Zalsabex.Broker.Api.AlbumLite) e;
				if (!_selectedItems.Remove(item))
					_selectedItems.Add(item);
				_selectedCount = _selectedItems.Count;
				OnChanged();
			}
		}

		/// <summary>
		/// The async variants run synchronously and then call the callback.
		/// </summary>
		override public void AsyncSelectAll(System.Action cb) { SelectAll(); if (cb != null) cb(); }
		override public void AsyncSelectNone(System.Action cb) { SelectNone(); if (cb != null) cb(); }
		override public void AsyncSelectRange(object e1, object e2, bool val, System.Action cb) { SelectRange(e1, e2, val); if (cb != null) cb(); }
		override public void AsyncSelectToggle(object e, bool isrange, System.Action cb) { SelectToggle(e, isrange); if (cb != null) cb(); }
		override public void JumpTo(IJumpTo list, string s, System.Action<int> cb) { if (cb != null) cb(0); }

		/// <summary>
		/// Counts loaded albums per show year, then sums them per decade in ascending order. Years
		/// 1995, 1998 and 2003 give decades 1990 (2) and 2000 (1), labelled by the third digit, '9'
		/// and '0'.
		/// </summary>
		override public void AlphaNavGetList(string s, System.Action<AlphaNavResponse> cb) {
			var yearHistogram = new Dictionary<string, int>();
			foreach (var item in _loadedItems) {
				if (item is Zalsabex.Broker.Api.AlbumLite) {
					var album = (Zalsabex.Broker.Api.AlbumLite) item;
					if (album.ShowPerformanceDate != null) {
						string year = album.ShowPerformanceDate.Year.ToString();
						yearHistogram[year] = yearHistogram.GetValueOrDefault(year, 0) + 1;
					}
				}
			}
			// Build histogram for decades (2020s, 2010s, 2000s, etc.)
			var histogram = new List<Zalsabex.Broker.Api.HistogramItem<char>>();
			var decades = yearHistogram.Keys
				.Select(year => int.Parse(year))
				.GroupBy(year => (year / 10) * 10)
				.OrderBy(group => group.Key);

			foreach (var group in decades) {
				char decadeChar = group.Key.ToString()[2];
				int decadeCount = group.Sum(year => yearHistogram[year.ToString()]);
				histogram.Add(new Zalsabex.Broker.Api.HistogramItem<char> { Value = decadeChar, Count = decadeCount });
			}

			if (cb != null) {
				cb(new AlphaNavResponse(new AlphaNavPrefix(s), histogram));
			}
		}

		/// <summary>
		/// Returns the first loaded album whose show year starts with s, e.g. "19" matches 1995;
		/// with no match it reports 0.
		/// </summary>
		override public void AlphaNavJumpTo(string s, System.Action<int> cb) {
			for (int i = 0; i < _loadedItems.Count; i++) {
				var item = _loadedItems[i];
				if (item != null && item.ShowPerformanceDate != null) {
					string date = item.ShowPerformanceDate.Year.ToString();
					if (date.StartsWith(s, System.StringComparison.OrdinalIgnoreCase)) {
						if (cb != null) cb(i);
						return;
					}
				}
			}
			if (cb != null) cb(0);
		}

		/// <summary>
		/// Drops loaded and selected items but leaves counts and paging state as they are.
		/// </summary>
		override public void Discard() {
			_loadedItems.Clear();
			_selectedItems.Clear();
		}

		public event System.Action<VirtualBrowserBase> Changed;

		/// <summary>
		/// Changed and the items event fire on every call. RootBase is notified when count or error
		/// moved, when not loading, or when only loading flipped and at least 100 ms passed since
		/// the last notify.
		/// </summary>
		void OnChanged() {
			Changed?.Invoke(this);
			_items.OnChanged();

			var now = System.DateTime.UtcNow;
			bool countChanged = _count != _lastNotifiedCount;
			bool errorChanged = _error != _lastNotifiedError;
			bool loadingChanged = (_loading != _lastNotifiedLoading);
			bool simpleNotifyAllowed = (now - _lastNotifyTime).TotalMilliseconds >= NotifyDebounceMs;

			if (countChanged || errorChanged || !_loading || (loadingChanged && simpleNotifyAllowed)) {
				_lastNotifiedCount = _count;
				_lastNotifiedError = _error;
				_lastNotifiedLoading = _loading;
				_lastNotifyTime = now;
				Zalsabex.Client.RootBase.Instance.NotifyChanged(this);
			}
		}

		/// <summary>
		/// ItemsCollection that works with the generic framework.
		/// </summary>
		public class ItemsCollection : System.IDataSource {
			readonly VirtualZenvenexAlbumBrowserGeneric _parent;

			public ItemsCollection(VirtualZenvenexAlbumBrowserGeneric parent) {
				_parent = parent;
			}

			public event System.DataSourceChangedDelegate Changed;

			public int Count { get { return _parent._count; } }

			internal void OnChanged() { Changed?.Invoke(this); }

			public object this[int idx] {
				get {
					// Rows at or past Count, including the placeholder boundary, return null
					// without triggering a load.
					if (idx >= _parent._count) return null;

					// If we have the item loaded, return it immediately
					if (idx < _parent._loadedItems.Count) {
						return _parent._loadedItems[idx];
					}

					// Item is not loaded yet - trigger loading if needed and return null (loading indicator)
					_parent.LoadMoreIfNeeded(idx);
					return null;
				}
			}
		}
	}
}
