using Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Debug = Eldelin.Debug;
using Eldelin.Broker;

namespace Zalsabex.Broker {
	/// <summary>
	/// a sorted list class which contains INTERNALTYPE
	/// </summary>
	/// <typeparam name="INTERNALTYPE">the user visible type (for this query)</typeparam>
	public class Query<INTERNALTYPE,PUBLICTYPE,THREAD>
		: SharedObject<Query<INTERNALTYPE,PUBLICTYPE,THREAD>, THREAD>, Api.Query<PUBLICTYPE>, IQuery, IDiagnosticQuery, IConnectionScopedShared, IQueryResortStats
		where INTERNALTYPE : class, PUBLICTYPE
	{
		public int PendingResortCount
		{
			get { return _itemstoresort.Count; }
		}

		// when Rebuild() ran instead of incremental patching
		public bool LastUpdateRebuilt { get { return _last_update_rebuilt; } }
		bool _last_update_rebuilt;

		// strategy selection counts: skips, walks, scans, rebuilds
		public (long, long, long, long) SortedStrategyCounts
		{
			get { return (_n_skips, _n_walks, _n_scans, _n_rebuilds); }
		}

		bool ProfileDuplicateObjectsEnabled
		{
			get { return _bit_profile_duplicate_objects.GetBool(false); }
		}

		int ProfileDuplicateObjectsInterval
		{
			get { return _bit_profile_duplicate_objects_interval.GetInt(10); }
		}

		Bit _bit_profile_duplicate_objects = Bits.Get("zalsabex.broker.core.trace_for_duplicates_objects");
		Bit _bit_profile_duplicate_objects_interval = Bits.Get("zalsabex.broker.core.trace_for_duplicates_objects_interval");

		// Cost probe accumulators (sums per log window; reset after logging)
		long _probe_acc_ticks, _probe_acc_count;     // membership pass cost
		long _probe_rec_ticks, _probe_rec_members;   // reconcile cost + members walked
		long _probe_skips, _probe_inversions, _probe_unflagged_inv, _probe_scans;
		int _probe_windows_since_audit;              // cadence counter for the audit
		double _probe_est_ns, _probe_act_ns;         // predictor estimate vs measured, per cycle
		double _probe_ratio_sum, _probe_ratio_max, _probe_ratio_min = double.MaxValue;
		int _probe_cycles;
		// cost probe switch
		Bit _bit_cost_probe = Bits.Get("zalsabex.broker.core.rrd1354_cost_probe");

		// strategy selection counts
		long _n_skips;          // token-skip count
		long _n_walks;          // incremental reconcile count
		long _n_scans;          // base-scan count
		long _n_rebuilds;       // full-rebuild count
		// Measured cost EMAs, seeded from the first real sample. They drive the
		// strategy choice and the probe's estimate-vs-actual columns.
		double _acc_ns_ema = double.NaN;          // membership pass ns per notified item
		double _inc_ns_per_unit_ema = double.NaN; // incremental ns per (k + members)
		double _reb_ns_per_base_ema = double.NaN; // Rebuild ns/base (seeded from measured cost)
		double _scan_ns_per_base_ema = 25.0;      // Scan ns/base
		bool _have_real_reb_sample;
		// Adaptive-exploration state
		int _consecutive_non_incremental;
		int _explore_threshold = 4;

		// Feature switches kept as cached descriptors; `GetBool` still reads
		// the live value on every call.
		Bit _bit_adaptive = Bits.Get("zalsabex.broker.core.rrd1354_adaptive");
		Bit _bit_legacy_mode = Bits.Get("zalsabex.broker.core.rrd1354_legacy");
		bool _last_inc_was_exploration;

		readonly Music.Library _library;
		readonly IQueryCriteria<INTERNALTYPE> _query;
		readonly QuerySortedMerge<INTERNALTYPE> _sorted_merge;
		readonly IFilteredOrderedQueryCriteria<INTERNALTYPE> _foc;
		readonly IEqualityComparer<INTERNALTYPE> _eq;
		readonly QueryPerformanceSimulator _simulator;
		List<INTERNALTYPE> _elements = new List<INTERNALTYPE>();
		HashSet<INTERNALTYPE> _elementhash;
		HashSet<INTERNALTYPE> _itemstoresort;
		bool _isdisposed;
		bool _dirty;
		Func<long,int,bool> _should_update_cb;
		int _rebuild_threshold = 2000;
		double _rebuild_ratio = 0.8;
		bool _force_rebuild;
		DateTime _force_rebuild_next_dt = DateTime.MinValue;
		readonly OwnerRefCounts<THREAD> _owners = new OwnerRefCounts<THREAD>(() => typeof(PUBLICTYPE).Name);
		string _diagkey;
		bool _diagkey_computed;
		string _diagdesc;
		bool _diagdesc_computed;

		public Query(IQueryCriteria<INTERNALTYPE> query, object owner, IEqualityComparer<INTERNALTYPE> eq = null, Func<long,int,bool> should_update_cb = null, Music.Library library = null)
		{
			_library = library;
			_eq = eq;
			_query = query;
			if(owner == null)
				throw new ArgumentNullException(nameof(owner), "a query's creating ref must be attributed to an owner token");
			_owners.RetainFor(owner);

			// if the criteria supports incremental updates via
			// `IFilteredOrderedQueryCriteria`, construct the sorted
			// merge mechanism; otherwise the classic path is used.
			// `_bit_legacy_mode` forces the classic path.
			var _feature = _bit_legacy_mode.GetBool(false)
				? null
				: query as IFilteredOrderedQueryCriteria<INTERNALTYPE>;
			var _sortpred = _feature?.SortKeyChanged;
			if(_sortpred != null)
			{
				_sorted_merge = new QuerySortedMerge<INTERNALTYPE>(
					query.Ordering, _sortpred, _feature.SortIsPositionStable,
					100, eq);
				_foc = _feature;
			}

			_elementhash = new HashSet<INTERNALTYPE>(_eq);
			_itemstoresort = new HashSet<INTERNALTYPE>(_eq);
			_should_update_cb = should_update_cb;

			// debug logging and trace: if MTW sees an album twice, it splits seemingly unrealted songs in an album
			Dictionary<long, INTERNALTYPE> _seenalbumids = new Dictionary<long, INTERNALTYPE>();
			Stopwatch _sw = null;
			if (QueryManager.Trace)
			{
				_sw = Stopwatch.StartNew();
			}

			// Duplicate albums are only counted when the profiling switch is on; they are still
			// added to the list.
			List<INTERNALTYPE> _result = _query.Perform();
			int _countduplicates = 0;
			foreach (INTERNALTYPE _item in _result)
			{
				if (ProfileDuplicateObjectsEnabled)
				{
					if (_item is LibraryAlbum) // only checks albums (for now?)
					{
						LibraryAlbum _newalbum = _item as LibraryAlbum;
						if (_seenalbumids.TryGetValue(_newalbum.AlbumId, out INTERNALTYPE _oldalbum))
						{
							_countduplicates++;
						}
						else
						{
							_seenalbumids[_newalbum.AlbumId] = _item;
						}
					}
				}

				_elements.Add(_item);
				_elementhash.Add(_item);
			}
			if (_countduplicates > 0)
			{
				Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] duplicate object in query constructor count: {_countduplicates}, total albums from query perform: {_result.Count} (compare this value to the library stats, should be the same if unfiltered) (might be useful to grab this users database)");
			}

			if (QueryManager.Trace)
			{
				Debug.WriteInfo("[query] new query created in {0}ms", _sw.ElapsedMilliseconds);
			}
		}

		public Query(IQueryCriteria<INTERNALTYPE> query, object owner, QueryPerformanceSimulator simulator, IEqualityComparer<INTERNALTYPE> eq = null)
			: this(query, owner, eq, should_update_cb: null)
		{
			_simulator = simulator;
		}

		protected override Query<INTERNALTYPE,PUBLICTYPE,THREAD> Copy() => (Query<INTERNALTYPE,PUBLICTYPE,THREAD>) MemberwiseClone();

		// The sorted-merge path replaces the containers instead of mutating
		// them, so a new version needs no copy there; the classic path
		// mutates them in place and copies on each new version.
		protected override void OnNewVersion()
		{
			// The sorted path with no simulator replaces its containers, so copying them here
			// would be wasted work.
			if(_sorted_merge != null && _simulator == null)
				return;
			_elements = new List<INTERNALTYPE>(_elements);
			_elementhash = new HashSet<INTERNALTYPE>(_elementhash, _eq);
		}

		public bool ShouldUpdate(long elapsedms)
		{
			if (_should_update_cb == null)
			{
				return true;
			}

			return _should_update_cb(elapsedms, _itemstoresort.Count);
		}

		public void Rebuild()
		{
			Stopwatch _sw = Stopwatch.StartNew();

			// Pending re-sorts are dropped because the whole list is re-enumerated and re-sorted
			// by Perform.
			WriteBarrier(); // this is safe because we do this on the task queue
			// "these elements do nothing in a rebuild", because are forcing
			// a resort of the entire query, anyway
			_itemstoresort.Clear();

			// Anything still in this set after the walk was a member that the fresh result no
			// longer contains, so it is reported as removed.
			HashSet<INTERNALTYPE> _old = new HashSet<INTERNALTYPE>(_elementhash, _eq);
			List<INTERNALTYPE> _result = _query.Perform();
			List<INTERNALTYPE> _newelements = new List<INTERNALTYPE>(_result.Count);

			foreach (INTERNALTYPE _item in _result)
			{
				// An item already a member keeps its hash entry and fires no added event; it only
				// takes its new position.
				if (!_old.Remove(_item))
				{
					_elementhash.Add(_item);
					OnElementAdded( (PUBLICTYPE) _item);
				}
				_newelements.Add(_item);
			}

			foreach (INTERNALTYPE _item in _old)
			{
				_elementhash.Remove(_item);
				OnElementRemoved( (PUBLICTYPE) _item);
			}

			_elements = _newelements;
			// Changed fires on every rebuild, even when membership did not change, because order
			// may have.
			OnChanged();
			_dirty = false;

			if (QueryManager.Trace)
			{
				Debug.WriteInfo("[query]    rebuild in {0}ms => {1} elements", _sw.ElapsedMilliseconds, _result.Count);
			}
		}

		public void NotifyBeginUpdate(object inode)
		{
			if (inode is INTERNALTYPE)
			{
				_itemstoresort.Add((INTERNALTYPE)inode);
			}
		}

		public void NotifyEndUpdates()
		{
			// the sorted-merge path is used unless the query-performance
			// simulator is attached or a rebuild is being forced
			if (_sorted_merge != null && _simulator == null && !_force_rebuild)
			{
				_NotifyEndUpdatesSorted();
				_query.NotifyEndUpdates();
				// The sequence wraps before int.MaxValue so the modulo checks on it never see a
				// negative value.
				_end_notify_seq = (_end_notify_seq + 1) % int.MaxValue;
				return;
			}

			// Cost probe: times the re-sort of the notified items below.
			bool _probe = _bit_cost_probe.GetBool(false) && _itemstoresort.Count > 0;
			int _probe_k = _itemstoresort.Count;
			long _probe_t0 = _probe ? Stopwatch.GetTimestamp() : 0;

			var _was_simmed = false;
			if (_simulator != null && _simulator.IsValidNotify(_itemstoresort.Count))
			{
				Debug.WriteWarning("[QueryPerformance] " + typeof(INTERNALTYPE) + ": " + _itemstoresort.Count.ToString() + " dirty items.");
				_simulator.Start(_itemstoresort.Count);
				_was_simmed = true;
			}

			bool _should_rebuild;
			if (_itemstoresort.Count == 0)
			{
				_should_rebuild = false;
			}
			else if (_simulator?.RebuildThreshold != null)
			{
				_should_rebuild = (_itemstoresort.Count >= _simulator.RebuildThreshold.Value);
				Debug.WriteDebug($"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty items, simulator rebuild threshold: {_simulator.RebuildThreshold.Value}, rebuilding? {_should_rebuild}");
			}
			else if (_elementhash.Count == 0)
			{
				_should_rebuild = false;
				Debug.WriteDebug($"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty items, no items in query, rebuilding? {_should_rebuild}");
			}
			else if (_query.EstimatedMaximumCount != null && _query.EstimatedMaximumCount.Value > 0)
			{
				// Rebuild when the notified items reach 80% of the estimated maximum, e.g. 800 of
				// 1000.
				_should_rebuild = ((double) _itemstoresort.Count >= (_query.EstimatedMaximumCount.Value * _rebuild_ratio));
				if (_should_rebuild)
				{
					Debug.WriteDebug($"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty (>= rebuild threshold of {_query.EstimatedMaximumCount.Value * _rebuild_ratio}).  rebuilding query instead of re-sorting item-by-item (internaltype={typeof(INTERNALTYPE).Name})");
				}
				else
				{
					Debug.WriteDebug($"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty (< rebuild threshold of {_query.EstimatedMaximumCount.Value * _rebuild_ratio}).  re-sorting item-by-item (internaltype={typeof(INTERNALTYPE).Name})");
				}
			}
			else
			{
				// Without an estimate a fixed threshold is used: more than 2000 notified items
				// triggers a rebuild.
				_should_rebuild = (_itemstoresort.Count > _rebuild_threshold);
				Debug.WriteDebug($"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty items, rebuild threshold: {_rebuild_threshold}, rebuilding? {_should_rebuild}");
			}

			if (_should_rebuild || _force_rebuild)
			{
				_last_update_rebuilt = true;
				if (_force_rebuild)
				{
					Debug.WriteInfo($"[ProfileDuplicateObjects] force rebuilding query {typeof(INTERNALTYPE)}");
				}
				Rebuild();
			}
			else
			{
				_last_update_rebuilt = false;
				if (_itemstoresort.Count > 0)
				{
					WriteBarrier(); // this is safe because we do this on the task queue
					HashSet<INTERNALTYPE> _items_to_remove = new HashSet<INTERNALTYPE>(_eq);
					List<INTERNALTYPE> _items_to_add = new List<INTERNALTYPE>();
					List<INTERNALTYPE> _items_added = new List<INTERNALTYPE>();
					List<INTERNALTYPE> _items_removed = new List<INTERNALTYPE>();
					List<INTERNALTYPE> _items_to_resort = new List<INTERNALTYPE>();

					// when _items changes outside of this loop, we need to make sure
					// there isn't a possibility that we didn't check it yet and already
					// dispatched an alert, cause we still need to do checks on it

					// in some cases where modifications are done, the query object
					// might get the change notification of the item before we actually
					// make the change. if we have the item twice in 'test', this will
					// happen eventually.

					foreach (INTERNALTYPE _item in _itemstoresort)
					{
						bool _found = _elementhash.Contains(_item);
						bool _test = _query.Accepts(_item);

						if (_found && _test) // resort
						{
							_items_to_resort.Add(_item);
						}
						else if (!_found && _test) // not found && found by filter.  add it
						{
							_items_to_add.Add(_item);
							_items_added.Add(_item);
						}
						else if (_found && !_test)
						{
							_items_to_remove.Add(_item);
							_items_removed.Add(_item);
						}
					}
					Stopwatch _stoptwatcher = Stopwatch.StartNew();
					Stopwatch _stopwatch = Stopwatch.StartNew();

					List<INTERNALTYPE> _actually_needs_resorting = _ProcessResort(_items_to_resort);
					if(QueryManager.Trace) Debug.WriteInfo("[query] " + typeof(INTERNALTYPE) + ":  changed items: {0}", _items_to_remove.Count + _items_to_add.Count + _actually_needs_resorting.Count);

					// Under 50 changes the per-item binary-search insert is used; at 50 or more a
					// single merge pass over the whole list is cheaper than many O(N) inserts.
					if ((_items_to_remove.Count + _items_to_add.Count + _actually_needs_resorting.Count) < 50)
					{
						// we can do individual items, the list is small enough
						foreach (INTERNALTYPE _item in _items_removed)
						{
							_ProcessRemove(_item, false);
						}

						foreach (INTERNALTYPE _item in _actually_needs_resorting)
						{
							// is_resort keeps the item in the hash and fires no removed event,
							// because the item stays a member and only moves.
							_ProcessRemove(_item, true);
							_ProcessAdd(_item);
						}

						foreach (INTERNALTYPE _item in _items_added)
						{
							_ProcessAdd(_item);
						}
						_stoptwatcher.Stop();
						if(QueryManager.Trace) Debug.WriteInfo("[query] " + typeof(INTERNALTYPE) + ": Process Removes/Adds (small) in {0}ms", _stoptwatcher.ElapsedMilliseconds);
					}
					else
					{
						// we're in a lot of trouble, or not - we have a bulk update
						// we can merge lists here, i think, and take advantage of that
						// if we need to

						_items_to_add.AddRange(_actually_needs_resorting);
						_items_to_remove.UnionWith(_actually_needs_resorting);

						_ProcessRemovesAndAdds(_items_to_remove, _items_to_add);
						_stopwatch.Stop();
						if(QueryManager.Trace) Debug.WriteInfo("[query] " + typeof(INTERNALTYPE) + ":  Process Removes/Adds (medium) in {0}ms", _stopwatch.ElapsedMilliseconds);

						// Only true additions and removals update the hash and fire events here;
						// the merge itself touched only the list.
						foreach (INTERNALTYPE _item in _items_removed)
						{
							_elementhash.Remove(_item);
							OnElementRemoved( (PUBLICTYPE) _item);
						}
						foreach (INTERNALTYPE _item in _items_added)
						{
							_elementhash.Add(_item);
							OnElementAdded( (PUBLICTYPE) _item);
						}
					}
					_itemstoresort.Clear(); // this is safe because it's in ScheduleUpdate

					if (( _items_to_remove.Count + _items_to_add.Count + _actually_needs_resorting.Count ) != 0)
					{
						_dirty = true;
					}
				}

				if (_dirty)
				{
					OnChanged();
					_dirty = false;
				}
			}

			// cost probe row for the classic path
			if (_probe)
			{
				double _probe_ns = (Stopwatch.GetTimestamp() - _probe_t0) * (1_000_000_000.0 / Stopwatch.Frequency);
				Debug.WriteInfo($"[RRD-1354/flush] {typeof(INTERNALTYPE).Name} LEGACY k={_probe_k} members={_elementhash.Count} act_ns={_probe_ns:F0}");
			}

			_query.NotifyEndUpdates();
			_end_notify_seq = (_end_notify_seq + 1) % int.MaxValue;

			if (_was_simmed)
			{
				_simulator.End();
			}

			// only printed if trace is on as there's no way for consumers
			// of the library to know this is happening...  we need to improve this
			if (QueryManager.Trace || ProfileDuplicateObjectsEnabled)
			{
				if (_end_notify_seq % ProfileDuplicateObjectsInterval == 0 || _force_rebuild)
				{
					// _force_rebuild_next_dt = now plus cooldown
					_force_rebuild_next_dt = DateTime.Now.AddMinutes(10);
					_force_rebuild = false; // always reset (to prevent constant rebuilding)
					Dictionary<long, INTERNALTYPE> _seenalbumids = new Dictionary<long, INTERNALTYPE>();
					int _countduplicates = 0;
					foreach (INTERNALTYPE _item in _elements)
					{
						// The loop stops at the first non-album element, so for non-album queries
						// the audit costs a single type check.
						if (!(_item is LibraryAlbum)) // only checks albums (for now?)
						{
							break;
						}

						LibraryAlbum _newalbum = _item as LibraryAlbum;
						if (_seenalbumids.TryGetValue(_newalbum.AlbumId, out INTERNALTYPE _oldalbum))
						{
							_countduplicates++;
						}
						else
						{
							_seenalbumids[_newalbum.AlbumId] = _item;
						}
					}
					if (_countduplicates > 0)
					{
						Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] duplicate object in NotifyEndUpdates count: {_countduplicates}, total albums from query perform: {_elements.Count} (compare this value to the library stats, should be the same if unfiltered) (might be useful to grab this users database)");
						// A forced rebuild is only requested once the cooldown has passed; it
						// takes effect on the next flush, because the sorted path is skipped while
						// the flag is set.
						if (_force_rebuild_next_dt < DateTime.Now)
						{
							_force_rebuild = true;
							Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] forcing query rebuild");
						}
						else
						{
							Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] skipping force rebuild, cooldown until {_force_rebuild_next_dt}");
						}
					}
				}
			}
		}

		// -- sorted-merge incremental update path --

		// flush counter, shared by both update paths for the
		// ProfileDuplicateObjects diagnostics
		int _end_notify_seq = 0;

		void _NotifyEndUpdatesSorted()
		{
			_last_update_rebuilt = false;

			// The adaptive switch picks a strategy per flush; the probe adds
			// cost logging. Either one needs the timing samples.
			bool _adaptive = _bit_adaptive.GetBool(true);
			bool _probe = _bit_cost_probe.GetBool(false);
			bool _accum = _adaptive || _probe;
			double _ns_per_tick = 1_000_000_000.0 / Stopwatch.Frequency;

			if (_itemstoresort.Count > 0)
			{
				int _k = _itemstoresort.Count;
				WriteBarrier();
				var _notify_reorder = new List<INTERNALTYPE>();
				var _notify_change = new HashSet<INTERNALTYPE>(_eq);
				var _notify_unchanged = new List<INTERNALTYPE>();

				// measure the membership pass
				long _acc_t0 = (_accum ? Stopwatch.GetTimestamp() : 0);
				foreach (INTERNALTYPE _item in _itemstoresort)
				{
					bool _found_new = _query.Accepts(_item);
					bool _is_member = _elementhash.Contains(_item);
					// Membership is applied to the hash and events fire at once; the list itself
					// is only corrected by the reconcile or scan below.
					if (_found_new && !_is_member)
					{
						// added; placed by the reconcile below
						_elementhash.Add(_item);
						_notify_reorder.Add(_item);
						OnElementAdded(_item);
					}
					else if (!_found_new && _is_member)
					{
						// removed; pruned by the reconcile below
						_elementhash.Remove(_item);
						_notify_change.Add(_item);
						OnElementRemoved(_item);
					}
					else if (_found_new)
					{
						// still a member; its sort key is checked by ShouldReconcile
						_notify_unchanged.Add(_item);
					}
				}
				var _notify_force = new List<INTERNALTYPE>();
				// The first argument tells the merge that membership changed, so it must reconcile
				// even if no sort key moved.
				bool _needs = _sorted_merge.ShouldReconcile(
					_notify_reorder.Count > 0 || _notify_change.Count > 0,
					_notify_unchanged, _notify_force);
				long _acc_ticks = (_accum ? Stopwatch.GetTimestamp() - _acc_t0 : 0);
				if (_accum && _k > 0)
				{
					_acc_ns_ema = Ema(_acc_ns_ema, _acc_ticks * _ns_per_tick / _k);
				}

				// When reconciling is not needed, any membership change has already been applied
				// to the hash; the list is left as it is.
				if (!_needs)
				{
					// nothing to reorder: no notified item changed its place
					_itemstoresort.Clear();
					_n_skips++;
					if (_probe)
					{
						// skip: cost = the membership pass alone
						_probe_acc_ticks += _acc_ticks;
						_probe_acc_count += _k;
						_probe_skips++;
						_ProbeMaybeLog();
					}
					return;
				}

				QueryMaintenanceStrategy _strategy = (_adaptive
					? _ChooseStrategy(_k)
					: QueryMaintenanceStrategy.Walk);
				if (_strategy == QueryMaintenanceStrategy.Rebuild)
				{
					// full re-enumeration; the estimate uses the measured
					// ns/base once a real sample exists
					int _nbase_for_est = _query.EstimatedMaximumCount ?? 0;
					// Until a rebuild has been timed, the per-item membership cost stands in for
					// the per-base rebuild cost.
					double _reb_cost = _have_real_reb_sample
						? _reb_ns_per_base_ema
						: _acc_ns_ema; // proxy until a rebuild has been measured
					double _reb_est_ns = (_nbase_for_est > 0 && !double.IsNaN(_reb_cost)
						? (double) _nbase_for_est * _reb_cost
						: 0.0);
					long _reb_t0 = Stopwatch.GetTimestamp();
					_last_update_rebuilt = true;
					_n_rebuilds++;
					Rebuild();
					double _reb_act_ns = (Stopwatch.GetTimestamp() - _reb_t0) * _ns_per_tick;
					if (_nbase_for_est > 0 && _reb_act_ns > 0)
					{
						// The rebuild cost is learned per base item, e.g. 2,000,000 ns over 10,000
						// items gives 200 ns per base.
						_reb_ns_per_base_ema = Ema(_reb_ns_per_base_ema, _reb_act_ns / _nbase_for_est);
						_have_real_reb_sample = true;
					}
					// a rebuild does not measure the incremental path
					_consecutive_non_incremental++;
					_MaybeBackOffExploration();
					if (_probe)
						Debug.WriteInfo($"[RRD-1354/flush] {typeof(INTERNALTYPE).Name} REBUILD nbase={_nbase_for_est} est_ns={_reb_est_ns:F0} act_ns={_reb_act_ns:F0} est/act={(_reb_act_ns > 0 ? _reb_est_ns / _reb_act_ns : 0):F2} consec={_consecutive_non_incremental}");
					return;
				}
				else if (_strategy == QueryMaintenanceStrategy.BaseScan)
				{
					// filter the sorted base down to the current members,
					// keeping its order
					int _nbase_for_est = _query.EstimatedMaximumCount ?? 0;
					double _scan_est_ns = (_nbase_for_est > 0 ? _nbase_for_est * _scan_ns_per_base_ema : 0.0);
					long _scan_t0 = Stopwatch.GetTimestamp();
					_n_scans++;
					// The scan keeps the base order and only the items in the hash, so the hash
					// must already hold the final membership, which the pass above ensures.
					var _scan_survivors = QueryBaseScan.Filter(_foc.SortedBase, _elementhash);
					double _scan_act_ns = (Stopwatch.GetTimestamp() - _scan_t0) * _ns_per_tick;
					if (_nbase_for_est > 0 && _scan_act_ns > 0)
					{
						_scan_ns_per_base_ema = Ema(_scan_ns_per_base_ema, _scan_act_ns / _nbase_for_est);
					}
					// a scan does not measure the incremental path
					_consecutive_non_incremental++;
					_MaybeBackOffExploration();
					_elements = _scan_survivors;
					_itemstoresort.Clear();
					if (_probe)
					{
						_probe_scans++;
						Debug.WriteInfo($"[RRD-1354/flush] {typeof(INTERNALTYPE).Name} SCAN nbase={_nbase_for_est} members={_elementhash.Count} est_ns={_scan_est_ns:F0} act_ns={_scan_act_ns:F0} est/act={(_scan_act_ns > 0 ? _scan_est_ns / _scan_act_ns : 0):F2} consec={_consecutive_non_incremental}");
						_ProbeMaybeLog();
					}
					OnChanged();
					_dirty = false;
					return;
				}

				// incremental reconcile; counts as an exploration run when
				// enough non-incremental flushes preceded it
				_last_inc_was_exploration = (_consecutive_non_incremental >= _explore_threshold);
				if (!_last_inc_was_exploration) _explore_threshold = 4;
				_consecutive_non_incremental = 0;
				_n_walks++;

				long _rec_t0 = (_accum ? Stopwatch.GetTimestamp() : 0);
				var _stats = _sorted_merge.Reconcile(
					_elements,
					_notify_reorder,
					_notify_change,
					_notify_force);
				// A null Elements result means the reconcile left the list unchanged, so no
				// Changed event is raised for it.
				if (_stats.Elements != null)
				{
					_elements = _stats.Elements;
					_dirty = true;
				}
				_itemstoresort.Clear();

				// cost EMA update and, with the probe on, the per-cycle
				// estimate-vs-measured pair
				if (_accum)
				{
					long _rec_ticks = Stopwatch.GetTimestamp() - _rec_t0;
					int _rec_members = _elementhash.Count;
					long _all = _acc_ticks + _rec_ticks;
					// Incremental cost is measured per unit of notified items plus members, e.g.
					// 50 notified and 950 members give 1000 units.
					int _nbase = _k + _rec_members;
					// The estimate is taken before the EMA is updated, so it predicts this flush
					// from earlier samples only.
					double _est_ns = double.IsNaN(_inc_ns_per_unit_ema)
						? 0.0 // no estimate before the first sample
						: (double) _nbase * _inc_ns_per_unit_ema;
					if (_nbase > 0 && _all > 0)
					{
						_inc_ns_per_unit_ema = Ema(_inc_ns_per_unit_ema, _all * _ns_per_tick / _nbase);
					}
					if (_probe)
					{
						_probe_cycles++;
						_probe_inversions += _stats.Inversions;
						_probe_unflagged_inv += _stats.UnflaggedInversions;
						_probe_acc_ticks += _acc_ticks;
						_probe_acc_count += _k;
						_probe_rec_ticks += _rec_ticks;
						_probe_rec_members += _rec_members;
						double _act_ns = _all * _ns_per_tick;
						_probe_est_ns += _est_ns;
						_probe_act_ns += _act_ns;
						if (_act_ns > 0 && !double.IsNaN(_est_ns))
						{
							double _ratio = _est_ns / _act_ns;
							_probe_ratio_sum += _ratio;
							if (_ratio < _probe_ratio_min) _probe_ratio_min = _ratio;
							if (_ratio > _probe_ratio_max) _probe_ratio_max = _ratio;
						}
					}
				}
				if (_probe)
					_ProbeMaybeLog();
			}

			// element add/remove events were fired above; only the change
			// notification remains
			if (_dirty)
			{
				OnChanged();
				_dirty = false;
			}
		}

		// Exponential moving average; the first sample becomes the
		// estimate directly.
		static double Ema(double cur, double sample) =>
			double.IsNaN(cur) ? sample : 0.2 * sample + 0.8 * cur;

		// Strategy selection from the live cost estimates, plus whether the
		// criteria offers a sorted base for the scan strategy.
		QueryMaintenanceStrategy _ChooseStrategy(int k)
		{
			double reb = _have_real_reb_sample ? _reb_ns_per_base_ema : _acc_ns_ema;
			return QueryRebuildDecision.Choose(
				_query.EstimatedMaximumCount ?? 0, k, _elementhash.Count,
				_inc_ns_per_unit_ema, _scan_ns_per_base_ema, reb,
				_consecutive_non_incremental, _explore_threshold, _foc?.SortedBase != null);
		}

		// Exploration back-off: if the flush right after an exploration run
		// is again non-incremental, double the exploration threshold (max 64).
		void _MaybeBackOffExploration()
		{
			// Only the first non-incremental flush after an exploration counts, so the threshold
			// goes 4, 8, 16, 32, 64 and then stays.
			if (_consecutive_non_incremental == 1 && _last_inc_was_exploration)
			{
				_explore_threshold = Math.Min(_explore_threshold * 2, 64);
				_last_inc_was_exploration = false;
			}
		}

		// Logs the probe aggregate every 32 flush cycles (walks, skips and
		// scans all count) and resets the accumulators.
		void _ProbeMaybeLog()
		{
			// Walks, skips and scans all count toward the 32-flush window; averages of estimate
			// and actual use walks only.
			long _cycles = _probe_cycles + _probe_skips + _probe_scans;
			if (_cycles < 32) return;

			double _ns_per_tick = 1_000_000_000.0 / Stopwatch.Frequency;
			double _acc_ns = (_probe_acc_count > 0)
				? (_probe_acc_ticks * _ns_per_tick / _probe_acc_count)
				: 0;
			int _nbase = _query.EstimatedMaximumCount ?? -1;
			double _reb = _have_real_reb_sample
				? _reb_ns_per_base_ema
				: _acc_ns_ema; // proxy until a rebuild has been measured
			double _avg_k = (double) _probe_acc_count / _cycles;
			bool _real = _probe_cycles > 0;
			double _avg_m = _real ? (double) _probe_rec_members / _probe_cycles : 0;
			double _est_ns = _real ? _probe_est_ns / _probe_cycles : 0;
			double _act_ns = _real ? _probe_act_ns / _probe_cycles : 0;
			double _ratio = _real ? _probe_ratio_sum / _probe_cycles : 0;
			double _ratio_min = _probe_ratio_min == double.MaxValue ? 0 : _probe_ratio_min;
			Debug.WriteInfo($"[RRD-1354/cost] {typeof(INTERNALTYPE).Name} lib~{_nbase} members={_elementhash.Count} walks={_probe_cycles} scans={_probe_scans} skips={_probe_skips} scan_ns_per_base={_scan_ns_per_base_ema:F1} explore_at={_explore_threshold} inv={_probe_inversions} inv_unflagged={_probe_unflagged_inv} avg_k={_avg_k:F0} avg_members={_avg_m:F0} accepts_ns={_acc_ns:F1} inc_ns_per_unit={_inc_ns_per_unit_ema:F1} reb_ns_per_base={_reb:F1} est_flush_ns={_est_ns:F0} act_flush_ns={_act_ns:F0} est/act_mean={_ratio:F2} est/act_min={_ratio_min:F2} est/act_max={_probe_ratio_max:F2} adaptive={_bit_adaptive.GetBool(true)}");

			_probe_acc_ticks = _probe_acc_count = _probe_rec_ticks = _probe_rec_members = 0;
			_probe_est_ns = _probe_act_ns = 0;
			_probe_ratio_sum = _probe_ratio_max = 0;
			_probe_ratio_min = double.MaxValue;
			_probe_cycles = 0;
			_probe_skips = _probe_inversions = _probe_unflagged_inv = _probe_scans = 0;

			_ProbeMaybeAudit();
		}

		// Self-audit on the 2nd and every 8th probe log window: compares the
		// members against a fresh Perform. Missing members mean a change that
		// was never notified; stale members mean a removal not yet applied.
		void _ProbeMaybeAudit()
		{
			_probe_windows_since_audit++;
			// Audits run on window 2, then windows 8, 16, 24 and so on; each one calls Perform, so
			// it costs a full query.
			if (_probe_windows_since_audit != 2 && _probe_windows_since_audit % 8 != 0) return;

			var perform = _query.Perform();
			var fresh = new HashSet<INTERNALTYPE>(perform, _eq);
			int missing = 0, stale = 0;
			var samples = new List<string>();
			foreach (var item in fresh)
			{
				if (!_elementhash.Contains(item))
				{
					missing++;
					if (samples.Count < 5) samples.Add(item.ToString());
				}
			}
			foreach (var item in _elementhash)
			{
				if (!fresh.Contains(item)) stale++;
			}
			if (missing > 0 || stale > 0)
				Debug.WriteInfo($"[RRD-1354/audit] {typeof(INTERNALTYPE).Name} members={_elementhash.Count} perform={perform.Count} missing={missing} stale={stale} missing_samples=[{string.Join(" | ", samples)}]");
			else
				Debug.WriteInfo($"[RRD-1354/audit] {typeof(INTERNALTYPE).Name} CLEAN members={_elementhash.Count} perform={perform.Count}");
		}

		// -- / sorted-merge incremental update path --

		// logic confuses me, but it does seem to work/
		void _ProcessRemovesAndAdds(HashSet<INTERNALTYPE> items_to_remove, List<INTERNALTYPE> items_to_add)
		{
			IComparer<INTERNALTYPE> ordering = _query.Ordering;
			var newlist = new List<INTERNALTYPE>(_elementhash.Count);

			// what we do here is first order everything %items_to_add
			items_to_add.Sort(ordering);

			// then we step through both lists building up 'newlist',
			// as if we were in a merge function

			int addcounter = 0;
			int comparecounter = 0;
			// Merge step: the sorted additions are emitted before each kept element until one
			// sorts after it. Equal compares emit the addition first.
			foreach (var item in _elements)
			{
				if (items_to_remove.Contains(item))
				{
					continue; // skip it and waste a compare
				}

				// step through our arguments, putting them in if they're necessary
				bool added = false;
				// addcounter persists across elements, so every addition is placed at most once
				// and the walk stays linear.
				for (; addcounter < items_to_add.Count; addcounter++)
				{
					INTERNALTYPE itemadd = items_to_add[addcounter];
					int comparereal = ordering.Compare(item, itemadd);
					comparecounter++;
					if (comparereal < 0)
					{
						newlist.Add(item);
						added = true;
						break;
					}
					else
					{
						newlist.Add(itemadd);
					}
				}

				// if there's no add associated, we just add it back,
				// it doesn't need resorting
				if (!added)
				{
					newlist.Add(item);
				}
			}

			// add whatever else we need
			for (int i = addcounter; i < items_to_add.Count; i++)
			{
				newlist.Add(items_to_add[i]);
			}

			if (QueryManager.Trace)
			{
				Debug.WriteInfo("did adds {0} - {1} items + {2} items => {3} items ({4} compares)", _elements.Count, items_to_remove.Count, items_to_add.Count, newlist.Count, comparecounter);
			}

			_elements = newlist;
		}

		/// <summary>
		/// Binary-search insert into the sorted list; an element that compares equal to an existing
		/// one is logged and not inserted.
		/// </summary>
		void _ProcessAdd(INTERNALTYPE item)
		{
			WriteBarrier(); // we're in a new write on the oldest version.
			IComparer<INTERNALTYPE> ordering = _query.Ordering;
			// uses a binary search to add an element to the sorted list
			// amongst the elements.
			// this is O(lgN), so long as the insertion is O(N), we get
			// roughly what we want out of our inserts.

			if (_elements.Count == 0)
			{
				_DoInsert(item, 0);
			}
			else
			{
				int lo = 0;
				int hi = _elements.Count;
				int iOut = 0;
				while (true)
				{
					if ((hi - lo) < 1)
					{
						iOut = lo;
						break;
					}
					int iMid = lo + (hi - lo) / 2;
					int cmp = ordering.Compare(item, _elements[iMid]);
					if (cmp > 0)
						lo = iMid + 1;
					else if (cmp < 0)
						hi = iMid;
					else if (cmp == 0)
					{
						Debug.WriteWarning("[query] equal elements in query. this is not allowed (internaltype=" + typeof(INTERNALTYPE).Name + ")");
						Debug.WriteWarning("[query]    " + item.ToString());
						Debug.WriteWarning("[query]    " + _elements[iMid].ToString());
						if (item == _elements[iMid])
						{
							Debug.WriteWarning("[quest]    refeq too");
						}
						if (ProfileDuplicateObjectsEnabled)
						{
							if(item is LibraryAlbum)
							{
								Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] duplicate album found in _ProcessAdd");
							}
						}

						return; // dupe, we don't add it
					}
				}

				_DoInsert(item, iOut);
			}
		}

		void _DoInsert(INTERNALTYPE item, int i)
		{
			// The hash add may already have been done by a caller; the added event only fires when
			// this call made it a member.
			bool added = _elementhash.Add(item);
			_elements.Insert(i, item);
			if (added)
				OnElementAdded((PUBLICTYPE)item);
			_dirty = true;
		}

		void _ProcessRemove(INTERNALTYPE item, bool is_resort=false)
		{
			WriteBarrier(); // we're in a new write on the oldest version
			// iterate over all the elements, find one that matches
			// remove it, unless it's the one we're replacing it with
			if (is_resort || _elementhash.Remove(item))
			{
				if (!is_resort)
					OnElementRemoved((PUBLICTYPE)item);

				// With a custom comparer the list is searched by that comparer, because
				// List.Remove would use the default equality.
				if (_eq == null)
				{
					_elements.Remove(item);
				}
				else
				{
					bool found = false;
					int i = 0;
					foreach (INTERNALTYPE p in _elements)
					{
						if (_eq.Equals(p, item))
						{
							found = true;
							break; // out of the foreach
						}
						i += 1;
					}
					if (found) _elements.RemoveAt(i);
				}

				_dirty = true;
			}
		}

		// Picks the items that really have to be re-sorted: an item found at
		// its place and still in order against its neighbours stays; otherwise
		// it and the run of adjacent notified items around it are re-sorted.
		List<INTERNALTYPE> _ProcessResort(List<INTERNALTYPE> items_to_resort)
		{
			// With an empty list there is no position to check, so every item is re-sorted.
			if (_elements.Count == 0)
			{
				return items_to_resort.ToList();
			}

			IComparer<INTERNALTYPE> ordering = _query.Ordering;
			HashSet<INTERNALTYPE> visited = new HashSet<INTERNALTYPE>();
			List<INTERNALTYPE> result = new List<INTERNALTYPE>(items_to_resort.Count);
			// lo and hi are not reset between items, so each search only narrows the range
			// further; items whose search range has closed end up re-sorted below.
			int lo = 0;
			int hi = _elements.Count;
			int index = 0;
			foreach (INTERNALTYPE item in items_to_resort)
			{
				if (!visited.Add(item))
				{
					continue;
				}

				while (true)
				{
					if ((hi - lo) < 1)
					{
						index = lo;
						break;
					}
					int mid = lo + (hi - lo) / 2;
					int cmp = ordering.Compare(item, _elements[mid]);
					if (cmp > 0)
						lo = mid + 1;
					else if (cmp < 0)
						hi = mid;
					else
					{
						index = mid;
						break;
					}
				}

				// An item not found at its searched place is out of position, so it is re-sorted.
				if (index >= _elements.Count || item != _elements[index])
				{
					result.Add(item);
					continue;
				}

				bool out_of_order = false;
				int first = index;
				int last = index;
				INTERNALTYPE prev = _elements[index];
				// Walk outward over the run of neighbouring notified items, checking each adjacent
				// pair; the run ends at the first item that was not notified.
				while (first > 0)
				{
					first--;
					INTERNALTYPE candidate = _elements[first];
					if (ordering.Compare(candidate, prev) > 0)
					{
						out_of_order = true;
					}
					if (!items_to_resort.Contains(candidate))
					{
						first++;
						break;
					}
					prev = candidate;
				}

				prev = _elements[index];
				while (last < _elements.Count - 1)
				{
					last++;
					INTERNALTYPE candidate = _elements[last];
					if (ordering.Compare(prev, candidate) > 0)
					{
						out_of_order = true;
					}
					if (!items_to_resort.Contains(candidate))
					{
						last--;
						break;
					}
					prev = candidate;
				}

				// If any pair in the run is out of order, the item and its whole run are
				// re-sorted; visited stops them being queued twice.
				if (out_of_order)
				{
					result.Add(item);
					for (int i = first; i <= last; i++)
					{
						if (visited.Add(_elements[i]))
						{
							result.Add(_elements[i]);
						}
					}
				}
			}
			return result;
		}

		public event Action<IQuery> Canceled;

		public bool IsDisposed
		{
			get { return _isdisposed; }
		}

		public void Retain(object owner)
		{
			if(owner == null) throw new ArgumentNullException(nameof(owner), "a shared-query acquire must be attributed to a connection owner");
			_owners.RetainFor(owner);
		}

		/// <summary>
		/// Cancel marks the query disposed, drops its ordered cache entry, notifies listeners, then
		/// empties all containers.
		/// </summary>
		void _Cancel()
		{
			_isdisposed = true;
			if (_library != null)
			{
				Music.TrackHashCodeOrdering to = _query.Ordering as Music.TrackHashCodeOrdering;
				if (to != null)
				{
					_library.Index.RemoveFromOrderedCache<Music.ISortableTrack>(to);
				}
			}

			if (Canceled != null)
				Canceled(this);

			// features which might be able to be re-enabled if we weren't so gross
			// about queries: clears all the elements out of the list

			// the alternative is to spam all of our queries with a dispose
			// message that might let us free the INTERNALTYPE but not
			// necessarily; we need to make a decision here: do we have
			// bad query code, or do we as the api consumer know if
			// we're supposed to keep it valid?
			_elements = new List<INTERNALTYPE>();
			_elementhash = new HashSet<INTERNALTYPE>(_eq);
			_itemstoresort = new HashSet<INTERNALTYPE>(_eq);
		}
		#region IConnectionScopedShared

		/// <summary>
		/// Posted so the release and any cancel run on the query's own queue; only a release that
		/// dropped something and left no owners cancels.
		/// </summary>
		public void ReleaseAllForOwner(object owner)
		{
			Post(() => {
				if(_isdisposed) return;
				if(_owners.ReleaseAllForOwner(owner) > 0 && _owners.Total <= 0) _Cancel();
			});
		}

		#endregion

		#region IDiagnosticQuery

		// Computed once and cached; read for the query trace.
		public string DiagKey
		{
			get
			{
				if(!_diagkey_computed)
				{
					// The flag is set before the value, so a concurrent reader may see null
					// instead of computing twice.
					_diagkey_computed = true; // publish before payload so the diagnostic getter reads from the cache even if a request races in
					try
					{
						var diag = _query as IDiagKeyedCriteria;
						if(diag != null) _diagkey = SharedQueryKey.ShortHash(diag.BuildDiagKeyBytes());
					}

					catch (Exception e)
					{
						_diagkey = "?err";
						_WarnDiagOnce("DiagKey", e);
					}
					// leave null on no-diag-surface criteria
				}
				return _diagkey;
			}
		}

		public string DiagDescription
		{
			get
			{
				if(!_diagdesc_computed)
				{
					_diagdesc_computed = true;
					try
					{
						_diagdesc = (_query as IDiagKeyedCriteria)?.DiagDescription;
					}

					catch (Exception e)
					{
						_diagdesc = "?err";
						_WarnDiagOnce("DiagDescription", e);
					}
				}
				return _diagdesc;
			}
		}

		// A failing description or key must not stop the query trace: the
		// failure is contained here, warned about once, and leaves a '?err'
		// sentinel.
		static volatile bool _diag_warned;
		static void _WarnDiagOnce(string what, Exception e)
		{
			if(_diag_warned) return;
			_diag_warned = true; // benign write race; at worst warns twice
			Debug.WriteWarning("[broker/query] querytrace " + what + " threw; affected queries show a '?err' sentinel: " + e.Message);
		}

		#endregion

		public void Dispose()
		{
			// Capture the calling connection's owner before posting: inside the
			// lambda the ambient owner is no longer the disposing request.
			object owner = ConnectionIdentity.Current;
			Post(() =>
			{
				if(_isdisposed)
				{
					// over-release: a consumer disposed the query twice
					Debug.WriteWarning("[broker/query] Dispose on already-disposed query (over-release; a consumer likely disposed twice)");
					return;
				}
				// A release for an owner that holds no reference is ignored and does not cancel.
				if(!_owners.ReleaseFor(owner)) return;
				if(_owners.Total <= 0) _Cancel();
			});
		}

		int _CompareElements(IComparer<INTERNALTYPE> comparer, PUBLICTYPE x, PUBLICTYPE y)
		{
			var xt = (INTERNALTYPE)x;
			var yt = (INTERNALTYPE)y;

			return comparer.Compare(xt, yt);
		}

		#region members

		IEnumerator<PUBLICTYPE> IEnumerable<PUBLICTYPE>.GetEnumerator()
		{
			// A snapshot is copied inside Read so enumeration is not affected by later flushes.
			var elements = Read(self => self._elements.ToList());
			foreach (var item in elements)
			{
				yield return item;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			var elements = Read(self => self._elements.ToList());
			foreach (var item in elements)
			{
				yield return item;
			}
		}

		public int Count
		{
			get { return Read(self => self._elements.Count); }
		}

		public PUBLICTYPE this[int index]
		{
			get { return Read(self => self._elements[index]);}
		}

		void OnElementRemoved(PUBLICTYPE e)
		{
			FireEvent(ElementRemovedEvent, (h) => h(this, e));
		}

		void OnElementAdded(PUBLICTYPE e)
		{
			FireEvent(ElementAddedEvent, (h) => h(this, e));
		}

		void OnChanged()
		{
			FireEvent(ChangedEvent, (h) => h(this));
		}
		#endregion

		#region querylist support

		void Api.Query<PUBLICTYPE>.NumericIndexOf(int value, Base.ResultCallback<int> cb_result)
		{
			var csp = (Zalsabex.CallingThread)Zalsabex.CallingThread.Current;
			Post(() =>
			{
				if (_query is IQueryNumericIndexOf<INTERNALTYPE>)
				{
					var query_numeric = (IQueryNumericIndexOf<INTERNALTYPE>)_query;
					int? index = query_numeric.NumericIndexOf(_elements.Select(x => (INTERNALTYPE)x), value);
					if (index != null)
					{
						// Indexes outside the current element count are reported as not found
						// rather than returned.
						if (index >= 0 && index < Count)
						{
							csp.Post(() => cb_result(new Base.Result<int>(index.Value)));
						}
						else
						{
							csp.Post(() => cb_result(Base.Status.NotFound));
						}
					}
					else
					{
						csp.Post(() => cb_result(Base.Status.NotSupported));
					}
				}
				else
				{
					csp.Post(() => cb_result(Base.Status.NotSupported));
				}
			});
		}

		void Api.Query<PUBLICTYPE>.AlphaNavNextChars(IList<IList<char>> prefix, Base.ResultCallback<IList<HistogramItem<char>>> cb_result)
		{
			var csp = (Zalsabex.CallingThread)Zalsabex.CallingThread.Current;
			Post(() =>
			{
				if (_query is IQueryAlphaIndexOf<INTERNALTYPE>)
				{
					var query_characters = (IQueryAlphaIndexOf<INTERNALTYPE>)_query;
					IList<HistogramItem<char>> chars = query_characters.AlphaNavNextChars(_elements.Select(x => (INTERNALTYPE)x), prefix);
					if (chars != null)
					{
						csp.Post(() => cb_result(new Base.Result<IList<HistogramItem<char>>>(chars)));
					}
					else
					{
						csp.Post(() => cb_result(Base.Status.NotSupported));
					}
				}
				else
				{
					csp.Post(() => cb_result(Base.Status.NotSupported));
				}
			});
		}

		void Api.Query<PUBLICTYPE>.AlphaNavIndexOf(IList<IList<char>> prefix, Base.ResultCallback<int> cb_result)
		{
			var csp = (Zalsabex.CallingThread)Zalsabex.CallingThread.Current;
			Post(() =>
			{
				if (_query is IQueryAlphaIndexOf<INTERNALTYPE>)
				{
					var query_characters = (IQueryAlphaIndexOf<INTERNALTYPE>)_query;
					int? index = query_characters.AlphaNavIndexOf(_elements.Select(x => (INTERNALTYPE)x), prefix);
					if (index != null)
					{
						if (index >= 0 && index < Count)
						{
							csp.Post(() => cb_result(new Base.Result<int>(index.Value)));
						}
						else
						{
							csp.Post(() => cb_result(Base.Status.NotFound));
						}
					}
					else
					{
						csp.Post(() => cb_result(Base.Status.NotSupported));
					}
				}
				else
				{
					csp.Post(() => cb_result(Base.Status.NotSupported));
				}
			});
		}

		void Api.Query<PUBLICTYPE>.AlphaIndexOf(string value, Api.AlphaIndexOfMode mode, Base.ResultCallback<int> cb_result)
		{
			var csp = (Zalsabex.CallingThread)Zalsabex.CallingThread.Current;
			Post(() =>
			{
				if (_query is IQueryAlphaIndexOf<INTERNALTYPE>)
				{
					var query_alpha = (IQueryAlphaIndexOf<INTERNALTYPE>)_query;
					int? index = query_alpha.AlphaIndexOf(_elements.Select(x=>(INTERNALTYPE)x), mode, value);
					if (index != null)
					{
						if (index >= 0 && index < Count)
						{
							csp.Post(() => cb_result(index.Value));
						}
						else
						{
							csp.Post(() => cb_result(Base.Status.NotFound));
						}
					}
					else
					{
						csp.Post(() => cb_result(Base.Status.NotSupported));
					}
				}
				else
				{
					csp.Post(() => cb_result(Base.Status.NotSupported));
				}
			});
		}

		event Action<Api.Query<PUBLICTYPE>, PUBLICTYPE> Api.Query<PUBLICTYPE>.ElementRemoved
		{
			add { AddHandler(ElementRemovedEvent, value); }
			remove { RemoveHandler(ElementRemovedEvent, value); }
		}

		event Action<Api.Query<PUBLICTYPE>, PUBLICTYPE> Api.Query<PUBLICTYPE>.ElementAdded
		{
			add { AddHandler(ElementAddedEvent, value); }
			remove { RemoveHandler(ElementAddedEvent, value); }
		}

		event Action<Api.Query<PUBLICTYPE>> Api.Query<PUBLICTYPE>.Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		static Event<Action<Api.Query<PUBLICTYPE>, PUBLICTYPE>> ElementRemovedEvent = new Event<Action<Api.Query<PUBLICTYPE>, PUBLICTYPE>>();
		static Event<Action<Api.Query<PUBLICTYPE>, PUBLICTYPE>> ElementAddedEvent = new Event<Action<Api.Query<PUBLICTYPE>, PUBLICTYPE>>();
		static Event<Action<Api.Query<PUBLICTYPE>>> ChangedEvent = new Event<Action<Api.Query<PUBLICTYPE>>>();
		#endregion
	}
}
