namespace Zalsabex.Client.Models {
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	///  Generic virtual query browser for zenvenex.net artist queries.
	///  Supports AllArtists, FeaturedArtists, and ArtistsByYear.
	/// </summary>
	public class VirtualZenvenexArtistBrowserGeneric : VirtualBrowserBase
	{
		readonly Zalsabex.Client.RootBase _root;
		readonly ZenvenexArtistQueryType _queryType;
		readonly int? _year;
		/// <summary>
		/// Internal so helpers in the same assembly can read it directly; index order here is the
		/// display order.
		/// </summary>
		readonly internal List<Zalsabex.Broker.Api.ZenvenexArtist> _loadedItems = new List<Zalsabex.Broker.Api.ZenvenexArtist>();
		readonly HashSet<Zalsabex.Broker.Api.ZenvenexArtist> _selectedItems = new HashSet<Zalsabex.Broker.Api.ZenvenexArtist>();
		bool _loading;
		int _count;
		int _selectedCount;
		Base.Status _error = Base.Status.Success;
		readonly ItemsCollection _items;
		int _totalCount;
		int _nextApiOffset;
		const int PageSize = 30;
		int _maxLoadedPages;
		const int MaxAheadLoadPages = 2;
		int _lastNotifiedCount;
		Base.Status _lastNotifiedError = Base.Status.Success;
		bool _lastNotifiedLoading;
		System.DateTime _lastNotifyTime = System.DateTime.MinValue;
		const int NotifyDebounceMs = 100;
		System.DateTime _lastTriggerTime = System.DateTime.MinValue;
		const int MinTriggerCooldownMs = 500;
		/// <summary>
		/// Pages with a request in flight. LoadPage allows at most one entry at a time.
		/// </summary>
		readonly HashSet<int> _loadingPages = new HashSet<int>();
		bool _refreshing = false;
		/// <summary>
		/// Bumped by each Refresh so callbacks from requests issued before it can recognise
		/// themselves as stale and drop their results.
		/// </summary>
		int _refreshGeneration = 0;

		public VirtualZenvenexArtistBrowserGeneric(Zalsabex.Client.RootBase root, ZenvenexArtistQueryType queryType, int? year = null)
		{
			_root = root;
			_queryType = queryType;
			_year = year;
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
		public IList<Zalsabex.Broker.Api.ZenvenexArtist> LoadedItems { get { return _loadedItems; } }

		override public bool IsCustom { get; protected set; }

		override public System.IDataSource Items { get { return _items; } }

		override public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection> Sections { get { return null; } }

		/// <summary>
		/// Resets all paging and selection state and starts again from page 0. A second call while
		/// page 0 is still pending is ignored, because _refreshing is cleared only when the page 0
		/// callback runs.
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
		/// Pages load strictly in sequence, one at a time. A page more than MaxAheadLoadPages past
		/// the highest completed one is refused.
		/// </summary>
		void LoadPage(int pageIndex) {
			// Prevent loading the same page multiple times concurrently
			if (_loadingPages.Contains(pageIndex)) return;

			if (_loadingPages.Count > 0) {
				Base.Log.WriteTrace("[VirtualZenvenexArtistBrowserGeneric] Deferring page " + pageIndex + " load - another page is already loading");
				return;
			}

			// Skip if this page exceeds the max ahead load limit
			if (pageIndex > 0 && pageIndex >= _maxLoadedPages + MaxAheadLoadPages) {
				Base.Log.WriteInfo("[VirtualZenvenexArtistBrowserGeneric] Skipping page " + pageIndex + " (max loaded: " + _maxLoadedPages + ", limit: " + MaxAheadLoadPages + ")");
				return;
			}

			// Not streaming capable means no request is sent; the error is surfaced as NotLoggedIn
			// and loading stops.
			if (!_root.Broker.Zenvenex.IsStreamingCapable) {
				_refreshing = false;
				_loading = false;
				_error = Base.Status.NotLoggedIn;
				OnChanged();
				return;
			}

			// Only load the page that's next in the API sequence
			if (pageIndex * PageSize != _nextApiOffset)
				return;

			_loadingPages.Add(pageIndex);
			_loading = true;
			int offset = _nextApiOffset;
			int requestGeneration = _refreshGeneration;

			Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> callback = (Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> result) => {
				// Drops results that belong to an earlier Refresh, so old pages are never mixed
				// into the new list.
				if (requestGeneration != _refreshGeneration) {
					Base.Log.WriteInfo("[VirtualZenvenexArtistBrowserGeneric] Ignoring stale callback from generation " + requestGeneration);
					return;
				}

				_loadingPages.Remove(pageIndex);

				var wasLoading = _loading;
				var oldError = _error;
				var oldCount = _count;
				_loading = _loadingPages.Count > 0;

				if (result.IsSuccess && result.Value != null) {
					_totalCount = result.Value.TotalCount;
					int newCount = 0;
					foreach (var item in result.Value.Items) {
						// Duplicates returned across pages are skipped, but newCount still counts
						// them.
						if (!_loadedItems.Contains(item)) {
							_loadedItems.Add(item);
						}
						newCount++;
					}
					if (pageIndex > _maxLoadedPages) {
						_maxLoadedPages = pageIndex;
					}

					// Special handling for queries where API ignores IncludeAllPages (AllArtists, ArtistsByYear)
					// These queries load all items in one request, so set _nextApiOffset beyond _totalCount
					// to prevent the "Load More..." row from appearing
					if (_queryType == ZenvenexArtistQueryType.AllArtists || _queryType == ZenvenexArtistQueryType.ArtistsByYear) {
						// Setting the offset equal to the total makes CanLoadMore false and stops
						// every later load path for these single-request queries.
						_nextApiOffset = _totalCount; // Prevent Load More row
						_count = _loadedItems.Count;
					} else {
						_nextApiOffset += PageSize;

						// For example, with total 75 and PageSize 30, after page 1 the offset is
						// 60, so _count becomes loaded + 1; after page 2 the offset is 90 and the
						// extra row disappears.
						if (_nextApiOffset >= _totalCount || (newCount == 0 && _loadedItems.Count > 0)) {
							_count = _loadedItems.Count;
						} else {
							_count = _loadedItems.Count + 1;
						}
					}

					_items.OnChanged();
					_error = Base.Status.Success;
				} else {
					_error = result.Status;
				}

				// Release the initial page lock after the first page completes
				if (pageIndex == 0) {
					_refreshing = false;
				}

				// Notifies only when loading, error or count actually changed.
				if (wasLoading != _loading || _error != oldError || _count != oldCount) {
					OnChanged();
				}
			};

			switch (_queryType) {
				case ZenvenexArtistQueryType.AllArtists:
					// Only the first page is ever requested for AllArtists and ArtistsByYear;
					// ArtistsByYear also needs a year. Otherwise the page stays in _loadingPages
					// and _loading stays true.
					if (_nextApiOffset == 0) {
						_root.Broker.Zenvenex.GetAllArtists(offset, PageSize, callback);
					}
					break;
				case ZenvenexArtistQueryType.FeaturedArtists:
					_root.Broker.Zenvenex.GetFeaturedArtists(offset, PageSize, callback);
					break;
				case ZenvenexArtistQueryType.FavoriteArtists:
					_root.Broker.Zenvenex.GetFavoriteArtists(offset, PageSize, callback);
					break;
				case ZenvenexArtistQueryType.RecommendedArtists:
					_root.Broker.Zenvenex.GetRecommendedArtists(offset, PageSize, callback);
					break;
				case ZenvenexArtistQueryType.ArtistsByYear:
					if (_year.HasValue && _nextApiOffset == 0) {
						_root.Broker.Zenvenex.GetArtistsByYear(_year.Value, callback);
					}
					break;
			}
		}

		/// <summary>
		/// Called by the QueryEngine when it's about to access an item at the given index.
		/// </summary>
		public void LoadMoreIfNeeded(int requestedIndex) {
			// Ignore negative indices
			if (requestedIndex < 0) return;

			// If we already have this item loaded, no need to load more
			if (requestedIndex < _loadedItems.Count) return;

			// If requested index is beyond total count, no more data to load
			if (_totalCount > 0 && requestedIndex >= _totalCount) return;

			// If we've loaded all available items from API, no need to load more
			if (_totalCount > 0 && _nextApiOffset >= _totalCount) return;

			// AllArtists and ArtistsByYear never request more pages after the first one.
			if (_queryType == ZenvenexArtistQueryType.AllArtists || _queryType == ZenvenexArtistQueryType.ArtistsByYear) {
				// These queries load all items in one request, so don't load more pages
				return;
			}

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
			// User-driven load; repeated presses within 500 ms of the last accepted one are
			// ignored.
			if (_loading || !CanLoadMore) return;

			// For queries that load all items in one request, don't trigger incremental loading
			if (_queryType == ZenvenexArtistQueryType.AllArtists || _queryType == ZenvenexArtistQueryType.ArtistsByYear) {
				return;
			}

			var now = System.DateTime.UtcNow;
			var msSinceLastTrigger = (now - _lastTriggerTime).TotalMilliseconds;
			if (msSinceLastTrigger < MinTriggerCooldownMs) {
				Base.Log.WriteTrace("[VirtualZenvenexArtistBrowserGeneric] Throttling trigger_load_more (last trigger was " + msSinceLastTrigger.ToString("F0") + "ms ago, need " + MinTriggerCooldownMs + "ms)");
				return;
			}
			_lastTriggerTime = now;

			LoadMoreIfNeeded(_loadedItems.Count);
		}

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

		override public void SelectToggle(object e, bool isrange) {
			if (e is Zalsabex.Broker.Api.ZenvenexArtist) {
				var item = (Zalsabex.Broker.Api.ZenvenexArtist) e;
				if (!_selectedItems.Remove(item))
					_selectedItems.Add(item);
				_selectedCount = _selectedItems.Count;
				OnChanged();
			}
		}

		override public void AsyncSelectAll(System.Action cb) { SelectAll(); if (cb != null) cb(); }
		override public void AsyncSelectNone(System.Action cb) { SelectNone(); if (cb != null) cb(); }
		override public void AsyncSelectRange(object e1, object e2, bool val, System.Action cb) { SelectRange(e1, e2, val); if (cb != null) cb(); }
		override public void AsyncSelectToggle(object e, bool isrange, System.Action cb) { SelectToggle(e, isrange); if (cb != null) cb(); }
		override public void JumpTo(IJumpTo list, string s, System.Action<int> cb) { if (cb != null) cb(0); }

		/// <summary>
		/// Counts loaded artists by the upper-cased first letter of their name. Names starting with
		/// a digit or symbol get no entry.
		/// </summary>
		override public void AlphaNavGetList(string s, System.Action<AlphaNavResponse> cb) {
			var alphaHistogram = new Dictionary<char, int>();
			foreach (var item in _loadedItems) {
				if (item != null && !string.IsNullOrEmpty(item.ArtistName)) {
					char firstChar = char.ToUpperInvariant(item.ArtistName[0]);
					if (char.IsLetter(firstChar)) {
						alphaHistogram[firstChar] = alphaHistogram.GetValueOrDefault(firstChar, 0) + 1;
					}
				}
			}

			// Convert to histogram list sorted by character
			var histogram = alphaHistogram.OrderBy(kvp => kvp.Key).Select(kvp => new Zalsabex.Broker.Api.HistogramItem<char> { Value = kvp.Key, Count = kvp.Value }).ToList();

			if (cb != null) {
				cb(new AlphaNavResponse(new AlphaNavPrefix(s), histogram));
			}
		}

		/// <summary>
		/// Case-insensitive prefix match on artist name; returns the first match, or 0 when s is
		/// empty or nothing matches.
		/// </summary>
		override public void AlphaNavJumpTo(string s, System.Action<int> cb)
		{
			if (string.IsNullOrEmpty(s)) {
				if (cb != null) cb(0);
				return;
			}

			string searchStr = s.ToUpperInvariant();
			for (int i = 0; i < _loadedItems.Count; i++)
			{
				if (_loadedItems[i] != null && !string.IsNullOrEmpty(_loadedItems[i].ArtistName) &&
					_loadedItems[i].ArtistName.ToUpperInvariant().StartsWith(searchStr, System.StringComparison.OrdinalIgnoreCase))
				{
					if (cb != null) cb(i);
					return;
				}
			}
			if (cb != null) cb(0);
		}

		override public void Discard() {
			_loadedItems.Clear();
			_selectedItems.Clear();
		}

		public event System.Action<VirtualBrowserBase> Changed;

		/// <summary>
		/// The Changed event and the items refresh always fire. The root-level NotifyChanged fires
		/// only on count or error changes, when loading has stopped, or on a loading flip at least
		/// 100 ms after the last notify.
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
			readonly VirtualZenvenexArtistBrowserGeneric _parent;

			public ItemsCollection(VirtualZenvenexArtistBrowserGeneric parent) {
				_parent = parent;
			}

			public event System.DataSourceChangedDelegate Changed;

			public int Count { get { return _parent._count; } }

			internal void OnChanged() { Changed?.Invoke(this); }

			/// <summary>
			/// Returns null both beyond Count and for the placeholder row; reading the placeholder
			/// triggers the next page load.
			/// </summary>
			public object this[int idx] {
				get {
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
