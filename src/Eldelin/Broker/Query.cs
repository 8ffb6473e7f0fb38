/*
 * Keeps a sorted list of the items a query criteria matches and keeps it current as items change.
 * The constructor fills _elements and _elementhash from _query.Perform(). Callers then report
 * changed items through NotifyBeginUpdate and finish the batch with NotifyEndUpdates. That call
 * either rebuilds from a fresh Perform or moves each changed item into place, adding and removing
 * members as _query.Accepts decides, and raises ElementAdded and ElementRemoved for membership
 * changes and Changed once per batch. Reads go through Read and the lookup methods through Post,
 * with results posted back to the caller's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Base;
using Broker.Api;
using MusicDb;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Eldelin.Concurrency;
using Message=Broker.Messages.Message;


namespace Eldelin.Broker
{
	// type specific stuff
	public class Query<INTERNALTYPE,PUBLICTYPE,THREAD> : SharedObject<Query<INTERNALTYPE,PUBLICTYPE,THREAD>,THREAD>, Api.Query<PUBLICTYPE>, IQuery, IQueryResortStats
		where INTERNALTYPE : class, PUBLICTYPE
	{
		/// <summary>
		/// Number of changed items recorded by NotifyBeginUpdate and not yet handled;
		/// NotifyEndUpdates and Rebuild clear this set.
		/// </summary>
		public int PendingResortCount => _itemstoresort.Count;
		/// <summary>
		/// True when the last NotifyEndUpdates call did a full Rebuild instead of moving items one
		/// by one.
		/// </summary>
		public bool LastUpdateRebuilt => _last_update_rebuilt;
		
		/// <summary>
		/// These events are static, so one Event object serves every instance with the same type
		/// arguments; each firing passes this query to the handlers.
		/// </summary>
		static private Concurrency.Event<Action<Broker.Api.Query<PUBLICTYPE>,PUBLICTYPE>> ElementRemovedEvent = new Concurrency.Event<Action<Broker.Api.Query<PUBLICTYPE>,PUBLICTYPE>>();
		static private Concurrency.Event<Action<Broker.Api.Query<PUBLICTYPE>,PUBLICTYPE>> ElementAddedEvent = new Concurrency.Event<Action<Broker.Api.Query<PUBLICTYPE>,PUBLICTYPE>>();
		static private Concurrency.Event<Action<Broker.Api.Query<PUBLICTYPE>>> ChangedEvent = new Concurrency.Event<Action<Broker.Api.Query<PUBLICTYPE>>>();

		private bool _last_update_rebuilt;
		
		/// <summary>
		/// Profiling switch read from a bit, off by default; when on, the constructor and the
		/// periodic check in NotifyEndUpdates count LibraryAlbum elements whose AlbumId repeats.
		/// </summary>
		private bool ProfileDuplicateObjectsEnabled => _bit_profile_duplicate_objects.GetBool(false);
		private Bit _bit_profile_duplicate_objects = Bits.Get("zalsabex.broker.core.trace_for_duplicates_objects");
		
		/// <summary>
		/// How many NotifyEndUpdates calls pass between duplicate checks, 10 by default; with 10
		/// the check runs when the sequence reaches 10, 20, 30 and so on.
		/// </summary>
		private int ProfileDuplicateObjectsInterval => _bit_profile_duplicate_objects_interval.GetInt(10);
		private Bit _bit_profile_duplicate_objects_interval = Bits.Get("zalsabex.broker.core.trace_for_duplicates_objects_interval");
		/// <summary>
		/// Count of NotifyEndUpdates calls, wrapped back to 0 at int.MaxValue; drives the check
		/// interval and tags log lines.
		/// </summary>
		private int _end_notify_seq;
		
		/// <summary>
		/// Members in _query.Ordering order; the item-by-item paths binary search and merge against
		/// this list, so they depend on it staying sorted.
		/// </summary>
		private List<INTERNALTYPE> _elements = new List<INTERNALTYPE>();
		private readonly Music.Library _library;
		private readonly IQueryCriteria<INTERNALTYPE> _query;
		private readonly IEqualityComparer<INTERNALTYPE> _eq;

		/// <summary>
		/// Membership set over the same items as _elements, using _eq, for constant-time Contains
		/// when classifying changed items.
		/// </summary>
		private HashSet<INTERNALTYPE> _elementhash;
		private readonly Music.QueryPerformanceSimulator _simulator;

		private bool _isdisposed;
		/// <summary>
		/// Fallback when neither a simulator threshold nor an estimated maximum is available: 2001
		/// dirty items rebuild, 2000 do not, since the test is strictly greater.
		/// </summary>
		private int _rebuild_threshold = 2000;

		/// <summary>
		/// Set when the list changed during an update; NotifyEndUpdates raises Changed once and
		/// clears it.
		/// </summary>
		private bool _dirty;

		/// <summary>
		/// Items reported since the last NotifyEndUpdates; as a set using _eq, an item reported
		/// twice is handled once.
		/// </summary>
		private HashSet<INTERNALTYPE> _itemstoresort;
		private Func<long, int, bool> _should_update_cb;
		
		/// <summary>
		/// Share of _query.EstimatedMaximumCount at which a rebuild is chosen: with an estimate of
		/// 1000, 800 dirty items rebuild and 799 are moved one by one.
		/// </summary>
		private double _rebuild_ratio = 0.8;
		
		/// <summary>
		/// When set, the next NotifyEndUpdates rebuilds whatever the dirty count; the duplicate
		/// check sets and clears it and keeps _force_rebuild_next_dt as its cooldown time.
		/// </summary>
		private bool _force_rebuild = false;
		private DateTime _force_rebuild_next_dt = DateTime.MinValue;
		
		public Query(IQueryCriteria<INTERNALTYPE> query, IEqualityComparer<INTERNALTYPE> eq = null, Func<long, int, bool> should_update_cb = null, Music.Library library = null)
		{
			_library = library;
			_eq = eq;
			_query = query;
			_elementhash = new HashSet<INTERNALTYPE>(_eq);
			_itemstoresort = new HashSet<INTERNALTYPE>(_eq);
			_should_update_cb = should_update_cb;

			// Maps AlbumId to the first album seen, so later albums with the same id can be
			// counted.
			var temp = new Dictionary<long, INTERNALTYPE>();
			Stopwatch sw = null;
			if (QueryManager.Trace)
			{
				sw = Stopwatch.StartNew();
			}
			
			var results = _query.Perform();
			var duplicate_albumids_count = 0;
			foreach (var element in results)
			{
				// Only LibraryAlbum elements are counted, and only with profiling on; every
				// element is still added below whatever the count.
				if (ProfileDuplicateObjectsEnabled && element is Music.LibraryAlbum)
				{
					var album = element as Music.LibraryAlbum;
					if (temp.TryGetValue(album.AlbumId, out var existing_item))
					{
						duplicate_albumids_count++;
					}
					else
					{
						temp[album.AlbumId] = element;
					}	
				}
				
				// _elements keeps every result, while _elementhash collapses items equal under
				// _eq, so the two can differ in size when Perform returns duplicates.
				_elements.Add(element);
				_elementhash.Add(element);
			}

			if (duplicate_albumids_count > 0)
			{
				Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] duplicate object in query constructor count: {duplicate_albumids_count}, total albums from query perform: {results.Count} (compare this value to the library stats, should be the same if unfiltered) (might be useful to grab this users database)");
			}
			
			if (QueryManager.Trace)
			{
				Debug.WriteInfo("[query] new query created in {0}ms", sw.ElapsedMilliseconds);
			}
		}
		
		/// <summary>
		/// Chains to the main constructor without a callback or library, so ShouldUpdate returns
		/// true every time and Dispose skips the ordered-cache removal.
		/// </summary>
		public Query(IQueryCriteria<INTERNALTYPE> query, Music.QueryPerformanceSimulator simulator, IEqualityComparer<INTERNALTYPE> eq = null) : this(query, eq)
		{
			_simulator = simulator;
		}
		
		/// <summary>
		/// MemberwiseClone copies fields shallowly, so the copy shares the list and both sets with
		/// this instance until they are replaced.
		/// </summary>
		protected override Query<INTERNALTYPE,PUBLICTYPE,THREAD> Copy() 
			=> (Query<INTERNALTYPE,PUBLICTYPE,THREAD>)MemberwiseClone();

		/// <summary>
		/// Gives the new version its own copies of _elements and _elementhash, so later inserts and
		/// removes leave the collections of the previous version untouched; _itemstoresort stays
		/// shared.
		/// </summary>
		protected override void OnNewVersion()
		{
			_elements = new List<INTERNALTYPE>(_elements);
			_elementhash = new HashSet<INTERNALTYPE>(_elementhash, _eq);
		}

		/// <summary>
		/// With no callback every update is allowed; otherwise the callback decides from the
		/// elapsed milliseconds and the number of pending dirty items.
		/// </summary>
		public bool ShouldUpdate(long elapsedms)
		{
			if (_should_update_cb == null) return true;
			return _should_update_cb.Invoke(elapsedms, _itemstoresort.Count);
		}
		
		public void Rebuild()
		{
			var stopwatch = Stopwatch.StartNew();

			// make sure no one who read _elements before this point pays for the update
			WriteBarrier(false);

			// The list is refilled in the order Perform returns results, and pending resorts are
			// dropped because the fresh results replace them.
			_elements.Clear();
			_itemstoresort.Clear();

			// Starts as every current member. Each result found again is struck from it without an
			// event, so what remains afterwards is exactly the items that left the query.
			var items_to_expire = new HashSet<INTERNALTYPE>(_elementhash, _eq);
			var results = _query.Perform();
			foreach (var element in results)
			{
				// Remove returns false for items that were not members, so only those are added to
				// _elementhash and raise ElementAdded.
				if (!items_to_expire.Remove(element))
				{
					_elementhash.Add(element);
					OnElementAdded(element);
				}
				_elements.Add(element);
			}

			// notify any remove
			foreach (var element in items_to_expire)
			{
				_elementhash.Remove(element);
				OnElementRemoved(element);
			}

			// Changed is raised once after all add and remove events, and _dirty is cleared
			// because the rebuild covers any pending change.
			OnChanged();
			_dirty = false;

			if (QueryManager.Trace)
			{
				Debug.WriteInfo("[query]    rebuild in {0}ms => {1} elements", stopwatch.ElapsedMilliseconds, results.Count);
			}
		}

		/// <summary>
		/// Records an item that is about to change; objects that aren't INTERNALTYPE are ignored,
		/// and nothing moves until NotifyEndUpdates.
		/// </summary>
		public void NotifyBeginUpdate(object inode)
		{
			if (inode is INTERNALTYPE node)
			{
				_itemstoresort.Add(node);
			}
		}

		public void NotifyEndUpdates()
		{
			var started_perf = false;
			bool rebuild;
			// The simulator times this call only when IsValidNotify accepts the dirty count;
			// started_perf ensures End is called only after Start.
			if (_simulator != null && _simulator.IsValidNotify(_itemstoresort.Count))
			{
				Debug.WriteWarning("[QueryPerformance] " + typeof(INTERNALTYPE) + ": " + _itemstoresort.Count + " dirty items.");
				_simulator.Start(_itemstoresort.Count);
				started_perf = true;
			}
			// The rebuild decision is taken in order, and the first matching case wins: nothing
			// dirty, a simulator threshold (count >= threshold), an empty query, the estimate
			// ratio, then the fixed threshold.
			if (_itemstoresort.Count == 0)
			{
				rebuild = false;
			}
			else if(_simulator?.RebuildThreshold.HasValue == true)
			{
				// normally only Performance.Test sets RebuildThreshold, which implies this profiling for a test
				rebuild = _itemstoresort.Count >= _simulator.RebuildThreshold.Value;
				Debug.WriteDebug($"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty items, simulator rebuild threshold: {_simulator.RebuildThreshold.Value}, rebuilding? {rebuild}");
			}
			else if (_elementhash.Count == 0)
			{
				// if we have no items in the query, rebuilding is fast (just performing the query), updating is slow because we will
				// do an insert sort
				rebuild = false;
				Debug.WriteDebug($"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty items, no items in query, rebuilding? {rebuild}");
			}
			else if (_query.EstimatedMaximumCount.HasValue && _query.EstimatedMaximumCount.Value > 0)
			{
				var estimated_total_items = _query.EstimatedMaximumCount.Value;
				var metadata_items = _itemstoresort.Count;
				// The limit is a double and need not be whole: an estimate of 7 gives 5.6, so 6
				// dirty items rebuild and 5 do not.
				rebuild = metadata_items >= estimated_total_items * _rebuild_ratio;
				if (rebuild)
				{
					var msg = $"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty (>= rebuild threshold of {estimated_total_items * _rebuild_ratio}).  rebuilding query instead of re-sorting item-by-item (internaltype={typeof(INTERNALTYPE).Name})";
					Debug.WriteDebug(msg);
				}
				else
				{
					var msg = $"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty (< rebuild threshold of {estimated_total_items * _rebuild_ratio}).  re-sorting item-by-item (internaltype={typeof(INTERNALTYPE).Name})";
					Debug.WriteDebug(msg);
				}
			}
			else
			{
				rebuild = _itemstoresort.Count > _rebuild_threshold;
				Debug.WriteDebug($"[query] {typeof(INTERNALTYPE)}:{_itemstoresort.Count} dirty items, rebuild threshold: {_rebuild_threshold}, rebuilding? {rebuild}");
			}

			// A forced rebuild runs even when no items are dirty.
			if (rebuild || _force_rebuild)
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
				
				// the removes and adds need to be synchronized, so that if a track goes from playlist A to playlist B
				// we don't inadvertantly remove it from playlist B
				if (_itemstoresort.Count > 0)
				{
					WriteBarrier(false);

					var removes = new HashSet<INTERNALTYPE>(_eq);
					var adds = new List<INTERNALTYPE>();
					var in_both = new List<INTERNALTYPE>();
					var removes_list = new List<INTERNALTYPE>();
					var adds_list = new List<INTERNALTYPE>();

					// Each dirty item is classified by comparing its current membership with
					// _query.Accepts; items that are neither members nor accepted are dropped. The
					// *_list copies keep the true membership changes apart from resorts merged
					// into adds and removes later.
					foreach (var item in _itemstoresort)
					{
						var currently_in_queue = _elementhash.Contains(item);
						var should_be_in_queue = _query.Accepts(item);
				
						if (currently_in_queue && should_be_in_queue)
						{
							in_both.Add(item);
						}
						else if (!currently_in_queue && should_be_in_queue)
						{
							adds.Add(item);
							adds_list.Add(item);		
						}
						else if (currently_in_queue && !should_be_in_queue)
						{
							removes.Add(item);
							removes_list.Add(item);
						}
					}
					
					var sw = Stopwatch.StartNew();
					var sw2 = Stopwatch.StartNew();
					// _ProcessResort returns only members whose position may now be wrong; other
					// members stay where they are.
					var resorts = _ProcessResort(in_both);
					if (QueryManager.Trace)
					{
						Debug.WriteInfo("[query] " + typeof(INTERNALTYPE) + ":  changed items: {0}", removes.Count + adds.Count + resorts.Count);
					}

					// Under 50 changes, each item is placed by binary search; at 50 or more, a
					// single linear merge over the whole list is used.
					if (removes.Count + adds.Count + resorts.Count < 50)
					{
						// Removes go first, then resorts, then adds. Resorted items are taken out
						// with is_resort, so they keep their _elementhash entry and raise no
						// ElementRemoved. _DoInsert raises no ElementAdded for them either, since
						// the set already holds them.
						foreach (var item in removes_list)
						{
							_ProcessRemove(item);
						}
						foreach (var item in resorts)
						{
							_ProcessRemove(item, true);
							_ProcessAdd(item);
						}
						foreach (var item in adds_list)
						{
							_ProcessAdd(item);
						}
						sw2.Stop();
						if (QueryManager.Trace)
						{
							Debug.WriteInfo("[query] " + typeof(INTERNALTYPE) + ": Process Removes/Adds (small) in {0}ms", sw2.ElapsedMilliseconds);
						}	
					}
					else
					{
						// Resorted items join both collections, so the merge drops them from their
						// old place and reinserts them in order.
						adds.AddRange(resorts);
						removes.UnionWith(resorts);

						_ProcessRemovesAndAdds(removes, adds);
						sw.Stop();
						if (QueryManager.Trace)
						{
							Debug.WriteInfo("[query] " + typeof(INTERNALTYPE) + ":  Process Removes/Adds (medium) in {0}ms", sw.ElapsedMilliseconds);	
						}

						// The merge changes only _elements, so membership and events are updated
						// here, and only for true membership changes, not resorts.
						foreach (var item in removes_list)
						{
							_elementhash.Remove(item);
							OnElementRemoved(item);
						}

						foreach (var item in adds_list)
						{
							_elementhash.Add(item);
							OnElementAdded(item);
						}
					}
					
					_itemstoresort.Clear();

					// In the medium path, removes also holds the resorts after UnionWith; any
					// change at all marks the list dirty, so Changed is raised below.
					if (removes.Count + adds.Count + resorts.Count != 0)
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
			
			// _query is told the batch ended on both the rebuild and the item-by-item paths.
			_query.NotifyEndUpdates();
			// Example: after 9 calls the sequence is 9; the 10th call makes it 10, which matches
			// the default interval.
			_end_notify_seq = (_end_notify_seq + 1) % int.MaxValue;
			
			if (started_perf)
			{
				_simulator.End();
			}
			
			if ((QueryManager.Trace || ProfileDuplicateObjectsEnabled) && 
			    (_end_notify_seq % ProfileDuplicateObjectsInterval == 0 || _force_rebuild))
			{
				// Each check clears _force_rebuild and moves _force_rebuild_next_dt ten minutes
				// ahead of now.
				_force_rebuild_next_dt = DateTime.Now.AddMinutes(10);
				_force_rebuild = false;
				// determine is there is a duplicate of metadata in the query
				// as if so, this indicates the query is broken. Once we've identified those cases
				// we can alert the user to dump their database
				var temp = new Dictionary<long, INTERNALTYPE>();
				var duplicate_albumids_count = 0;
				// The scan stops at the first element that is not a LibraryAlbum, so it counts
				// only while the list starts with albums.
				foreach (var element in _elements)
				{
					if (!(element is Music.LibraryAlbum))
					{
						break;
					}
				    var album = element as Music.LibraryAlbum;
				    if (temp.TryGetValue(album.AlbumId, out var existing_item))
				    {
					    duplicate_albumids_count++;
				    }
				    else
				    {
					    temp[album.AlbumId] = element;
				    }					
				}

				if (duplicate_albumids_count > 0)
				{
					Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] duplicate object in NotifyEndUpdates count: {duplicate_albumids_count}, total albums from query perform: {_elements.Count} (compare this value to the library stats, should be the same if unfiltered) (might be useful to grab this users database)");
					if (_force_rebuild_next_dt < DateTime.Now)
					{
						_force_rebuild = true;
						Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] forcing query rebuild");
						return;
					}
					else
					{
						Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] skipping force rebuild, cooldown until {_force_rebuild_next_dt}");
					}
				}
			}
		}

		/// <summary>
		/// Merges the sorted adds into _elements in one pass, skipping removed items; _elements
		/// must already be in Ordering order. Example: [A,C,E], remove {C}, add [D,B]. The adds
		/// sort to [B,D]. A &lt; B keeps A, and C is skipped. E &gt; B and E &gt; D emit B and D,
		/// then E, giving [A,B,D,E].
		/// </summary>
		private void _ProcessRemovesAndAdds(HashSet<INTERNALTYPE> items_to_remove, List<INTERNALTYPE> items_to_add)
		{
			var comp = _query.Ordering;
			var new_elements = new List<INTERNALTYPE>(_elementhash.Count);

			items_to_add.Sort(comp);

			int j = 0;
			int count = 0;

			foreach (var item in _elements)
			{
				if (!items_to_remove.Contains(item))
				{
					bool did_add = false;

					while (j < items_to_add.Count)
					{
						var add = items_to_add[j];
						// An add that compares equal to or below the current item is emitted
						// first, so on ties added items come before existing ones; count only
						// tallies comparisons for the trace.
						var compared = comp.Compare(item, add);
						count++;
						if (compared < 0)
						{
							// add item
							new_elements.Add(item);
							did_add = true;
							break;
						}
						else
						{
							new_elements.Add(add);
							j++;
						}
					}
					// Reached when every remaining add was emitted before this item, so the item
					// is appended as is.
					if (!did_add)
						new_elements.Add(item);
				}
			}

			// Adds that sort after every kept item go on the end.
			for (int i = j; i < items_to_add.Count; i++)
			{
				new_elements.Add(items_to_add[i]);
			}

			if (QueryManager.Trace)
			{
				Debug.WriteInfo("did adds {0} - {1} items + {2} items => {3} items ({4} compares)", _elements.Count, items_to_remove.Count, items_to_add.Count, new_elements.Count, count);
			}
			
			_elements = new_elements;
		}

		/// <summary>
		/// Finds the insert point by binary search over the range from start_index up to, but not
		/// including, end_index. Example: in [A,C,E], inserting D probes index 1 (C); D &gt; C
		/// moves start to 2. It then probes index 2 (E); D &lt; E moves end to 2. The empty range
		/// gives index 2, so the list becomes [A,C,D,E].
		/// </summary>
		private void _ProcessAdd(INTERNALTYPE item)
		{
			// make sure no one who read _elements before this point pays for the update
			WriteBarrier(false);

			var comp = _query.Ordering;
			if (_elements.Count == 0)
			{
				_DoInsert(item, 0);
				return;
			}

			// do a binary search
			int start_index = 0;
			int end_index = _elements.Count;
			int insert_index = 0;
			int current_index;
			while (true)
			{
				if (end_index - start_index < 1)
				{
					insert_index = start_index;
					break;
				}

				current_index = start_index + (end_index - start_index) / 2;
				var compared = comp.Compare(item, _elements[current_index]);
				if (compared > 0)
				{
					start_index = current_index + 1;
				}
				else if (compared < 0)
				{
					end_index = current_index;
				}
				else if (compared == 0)
				{
					// When Ordering reports the item equal to an existing one, the item is neither
					// inserted nor added to _elementhash; the warnings log both items.
					Debug.WriteWarning("[query] equal elements in query. this is not allowed (internaltype=" + typeof(INTERNALTYPE).Name + ")");
					Debug.WriteWarning("[query]    " + item);
					Debug.WriteWarning("[query]    " + _elements[current_index]);
					if (ReferenceEquals(item, _elements[current_index])) {
						Debug.WriteWarning("[quest]    refeq too");
					}
					if (ProfileDuplicateObjectsEnabled && item is Music.LibraryAlbum)
					{
						Debug.WriteInfo($"[ProfileDuplicateObjects] [seq={_end_notify_seq}] duplicate album found in _ProcessAdd");
					}
					return;
				}
			}
			_DoInsert(item, insert_index);
		}

		/// <summary>
		/// Raises ElementAdded only when the item was new to _elementhash, so reinserting a
		/// resorted member is silent; every insert still marks the list dirty.
		/// </summary>
		private void _DoInsert(INTERNALTYPE item, int i)
		{
			var notify = _elementhash.Add(item);
			_elements.Insert(i, item);
			if (notify)
			{
				OnElementAdded(item);
			}
			_dirty = true;
		}

		private void _ProcessRemove(INTERNALTYPE item, bool is_resort=false)
		{
			// make sure no one who read _elements before this point pays for the update
			WriteBarrier(false);

			// Without is_resort, the item must be found in _elementhash and is announced through
			// ElementRemoved; with is_resort, the set keeps it and no event fires.
			if (is_resort || _elementhash.Remove(item))
			{
				if(!is_resort)
					OnElementRemoved(item);

				// With no comparer, List.Remove uses default equality; with one, a linear scan
				// finds the first item equal under _eq and removes it by position. Either way only
				// the first match is removed.
				if (_eq == null)
				{
					_elements.Remove(item);
				}
				else
				{
					var found = false;
					var pos = 0;
					foreach (var i in _elements)
					{
						if (_eq.Equals(i, item))
						{
							found = true;
							break;
						}
						pos++;
					}
					if (found)
						_elements.RemoveAt(pos);
				}
				_dirty = true;
			}
		}

		/// <summary>
		/// Decides which changed members must move. It binary searches _elements for each distinct
		/// item and queues the item if the slot found doesn't hold that same object. Otherwise it
		/// widens to the run of neighbours that are also being resorted and queues the whole run
		/// when any adjacent pair near it is out of order.
		/// </summary>
		private List<INTERNALTYPE> _ProcessResort(List<INTERNALTYPE> items_to_resort)
		{
			if (_elements.Count == 0)
			{
				// With an empty list there is no order to check, so every item is returned.
				return items_to_resort.ToList();
			}

			var comp = _query.Ordering;

			// convert this to a HashSet so that for multiple copies we don't continuously shift the elements multiple times
			// which causes a O(n!)
			var resort_items_as_hashset = new HashSet<INTERNALTYPE>();

			var items_to_update = new List<INTERNALTYPE>(items_to_resort.Count);

			int start_index = 0;
			int end_index = _elements.Count;
			int current_index = 0;

			foreach (var item in items_to_resort)
			{
				// The set also holds items already queued as part of a run, so each item is queued
				// at most once.
				if (!resort_items_as_hashset.Add(item))
					continue;

				// do a binary search
				while (true)
				{
					// check to see if our search region is 0 or 1 - no more searching. we never found it, which means we're still in the collection
					if (end_index - start_index < 1)
					{
						current_index = start_index;
						break;
					}

					// cut search space in 1/2, look at middle element and see if it's less than or greater than (or equal) to our target
					var middle = start_index + (end_index - start_index) / 2;
					var compared = comp.Compare(item, _elements[middle]);
					if (compared > 0)
					{
						start_index = middle + 1;
					}
					else if (compared < 0)
					{
						end_index = middle;
					}
					else if (compared == 0)
					{
						// match
						current_index = middle;
						break;
					}
				}

				// we've exited while loop, we've found a match or we're at the end

				// if we're past the end of the object, or we don't have a match since we did a binary search and we know we're at a target equal/ (this is a way of converting AllowDuplicates to !AllowDuplicates)
				if (current_index >= _elements.Count || !ReferenceEquals(item, _elements[current_index]))
				{
					// The slot is checked by reference identity; an equal but different object at
					// that slot still counts as misplaced.
					items_to_update.Add(item);
				}
				else
				{
					bool sifted = false;

					var down = current_index;
					var up = current_index;

					var previous = _elements[current_index];

					//shift this puppy down and maybe sift
					while (down > 0)
					{
						// The order test runs before the membership test, so the first neighbour
						// outside the run is still compared. Example: at index 5, with index 4 a
						// resort item and index 3 not, e3 is compared with e4, then down returns
						// to 4.
						down--;
						var x = _elements[down];
						// whats goin' on? if current item is actually greater than previous item that means I'm going to be > 
						// so mark this as a sift
						var compared = comp.Compare(x, previous);
						if (compared > 0)
						{
							sifted = true;
						}

						// also, if you're _not_ a resort item, you're goin' down
						if (!items_to_resort.Contains(x))
						{
							down++;
							break;
						}

						previous = x;
					}

					// ok, shift that puppy up and maybe sift (if we haven't already found a sift) and if it makes sense to sift (if your on top of me and you know you're not
					// supposed to, why not)
					previous = _elements[current_index];
					while (up < _elements.Count - 1)
					{
						up++;
						var x = _elements[up];
						// Same test upward: a pair whose earlier item compares greater than the
						// later one marks the run as out of order.
						if (comp.Compare(previous, x) > 0)
						{
							sifted = true;
						}

						if (!items_to_resort.Contains(x))
						{
							up--;
							break;
						}

						previous = x;
					}

					if (sifted)
					{
						// The whole run from down to up is queued, since its items may be
						// misplaced relative to each other; items already queued are skipped.
						for (var i = down; i <= up; i++)
						{
							if (!resort_items_as_hashset.Add(_elements[i]))
								continue;

							items_to_update.Add(_elements[i]);
						}
					}
				}
			}

			return items_to_update;
		}
		
		public event Action<IQuery> Canceled;
		/// <summary>
		/// Runs through Post, and _isdisposed makes repeat calls do nothing. When a library is set
		/// and the ordering is a TrackHashCodeOrdering, that ordering is removed from the library
		/// index's ordered cache before Canceled is raised.
		/// </summary>
		public void Dispose()
		{
			Post(() => 
			{
				if (_isdisposed) return;
				
				_isdisposed = true;
				
				if (_library != null)
				{
					var cached = _query.Ordering as Music.TrackHashCodeOrdering;
					if (cached != null)
					{
						_library.Index.RemoveFromOrderedCache(cached);
					}
				}
				
				if (Canceled != null)
					Canceled(this);
			});
		}
		
		
		
		
		// API support implementation
		private int _CompareElements(IComparer<INTERNALTYPE> comparer, PUBLICTYPE x, PUBLICTYPE y)
		{
			// Casts both public values to INTERNALTYPE; a value of any other type throws
			// InvalidCastException.
			return comparer.Compare((INTERNALTYPE) x, (INTERNALTYPE) y);
		}

		// IEnumerable<T>
		IEnumerator<PUBLICTYPE> IEnumerable<PUBLICTYPE>.GetEnumerator()
		{
			// Read returns a copy of the list, so iteration is unaffected by updates made after
			// the copy is taken.
			var elements = Read(self => self._elements.ToList());
			foreach (var element in elements)
			{
				yield return element;
			}
		}

		// IEnumerable
		IEnumerator IEnumerable.GetEnumerator()
		{
			var elements = Read(self => self._elements.ToList());
			foreach (var element in elements)
			{
				yield return element;
			}
		}

		// IReadOnlyList<T>
		public int Count => Read(self => self._elements.Count);
		/// <summary>
		/// The list index is read through Read; an index out of range throws from the List indexer.
		/// </summary>
		public PUBLICTYPE this[int index] => Read(self => (PUBLICTYPE) self._elements[index]);

		private void OnElementRemoved(PUBLICTYPE e)
		{
			// FireEvent passes this query and the element to each handler; OnElementAdded and
			// OnChanged work the same way.
			FireEvent(ElementRemovedEvent, h => h(this, e));
		}

		private void OnElementAdded(PUBLICTYPE e)
		{
			FireEvent(ElementAddedEvent, h => h(this, e));
		}

		private void OnChanged()
		{
			FireEvent(ChangedEvent, h => h(this));
		}

		void Broker.Api.Query<PUBLICTYPE>.NumericIndexOf(int value, ResultCallback<int> cb_result)
		{
			// The caller's context is captured before Post, so the result is delivered back to
			// that thread through cx.Post.
			var cx = CallingThread.Current;
			Post(() =>
			{
				if (_query is IQueryNumericIndexOf<INTERNALTYPE>)
				{
					var q = (IQueryNumericIndexOf<INTERNALTYPE>)_query;
					// The criteria sees the list only through Select, as an enumerable rather than
					// the List itself. A null index reports NotSupported, and an index outside 0
					// to Count-1 reports NotFound.
					var index = q.NumericIndexOf(_elements.Select(x => x), value);
					if (index != null)
					{
						// Not irritated at all by the fact that we're doing bounds checks oddly
						if (index.Value >= 0 && index.Value < Count)
							cx.Post(() => cb_result(index.Value));
						else
							cx.Post(() => cb_result(Status.NotFound));	
					}
					else
					{
						cx.Post(() => cb_result(Status.NotSupported));
					}
				}
				else
				{
					cx.Post(() => cb_result(Status.NotSupported));
				}
			});
		}

		void Broker.Api.Query<PUBLICTYPE>.AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> cb_result)
		{
			var cx = CallingThread.Current;
			Post(() =>
			{
				if (_query is IQueryAlphaIndexOf<INTERNALTYPE>)
				{
					var q = (IQueryAlphaIndexOf<INTERNALTYPE>)_query;
					// A null result from the criteria reports NotSupported; the character
					// histogram has no range check.
					var chars = q.AlphaNavNextChars(_elements.Select(x => x), prefix);
					if (chars != null)
						cx.Post(() => cb_result(chars));
					else
						cx.Post(() => cb_result(Status.NotSupported));
				}
				else
				{
					cx.Post(() => cb_result(Status.NotSupported));
				}
			});
		}

		void Broker.Api.Query<PUBLICTYPE>.AlphaNavIndexOf(IList<IList<char>> prefix, ResultCallback<int> cb_result)
		{
			var cx = CallingThread.Current;
			Post(() =>
			{
				if (_query is IQueryAlphaIndexOf<INTERNALTYPE>)
				{
					var q = (IQueryAlphaIndexOf<INTERNALTYPE>)_query;
					// Maps outcomes as NumericIndexOf does: a null index reports NotSupported, and
					// an index out of range reports NotFound.
					var index = q.AlphaNavIndexOf(_elements.Select(x => x), prefix);
					if (index != null)
						// Not irritated at all by the fact that we're doing bounds checks oddly
						if (index.Value >= 0 && index.Value < Count)
							cx.Post(() => cb_result(index.Value));
						else
							cx.Post(() => cb_result(Status.NotFound));
					else
					{
						cx.Post(() => cb_result(Status.NotSupported));
					}
				}
				else
				{
					cx.Post(() => cb_result(Status.NotSupported));
				}
			});
		}

		void Broker.Api.Query<PUBLICTYPE>.AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> cb_result)
		{
			var cx = CallingThread.Current;
			Post(() =>
			{
				if (_query is IQueryAlphaIndexOf<INTERNALTYPE>)
				{
					var q = (IQueryAlphaIndexOf<INTERNALTYPE>)_query;
					// Same outcome mapping as AlphaNavIndexOf; the criteria takes mode before
					// value.
					var index = q.AlphaIndexOf(_elements.Select(x => x), mode, value);
					if (index != null)
						// Not irritated at all by the fact that we're doing bounds checks oddly
						if (index.Value >= 0 && index.Value < Count)
							cx.Post(() => cb_result(index.Value));
						else
							cx.Post(() => cb_result(Status.NotFound));
					else
					{
						cx.Post(() => cb_result(Status.NotSupported));
					}
				}
				else
				{
					cx.Post(() => cb_result(Status.NotSupported));
				}
			});
		}

		event Action<Broker.Api.Query<PUBLICTYPE>, PUBLICTYPE> Broker.Api.Query<PUBLICTYPE>.ElementRemoved
		{
			// Handlers are registered on the shared static event through AddHandler and
			// RemoveHandler; the other two events follow the same pattern.
			add => AddHandler(ElementRemovedEvent, value);
			remove => RemoveHandler(ElementRemovedEvent, value);
		}

		event Action<Broker.Api.Query<PUBLICTYPE>, PUBLICTYPE> Broker.Api.Query<PUBLICTYPE>.ElementAdded
		{
			add => AddHandler(ElementAddedEvent, value);
			remove => RemoveHandler(ElementAddedEvent, value);
		}

		event Action<Broker.Api.Query<PUBLICTYPE>> Broker.Api.Query<PUBLICTYPE>.Changed
		{
			add => AddHandler(ChangedEvent, value);
			remove => RemoveHandler(ChangedEvent, value);
		}
	}
}
