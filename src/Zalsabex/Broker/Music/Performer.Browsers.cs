/*
 * Builds the browse views for one performer's tracks and live shows. PerformerTracksBrowser merges
 * groups from a streaming service with the performer's library tracks by matching source ids.
 * Library tracks that are left over become their own groups, either one per performance or one per
 * track. The merged groups are then sorted, filtered and published with a filter summary. Rebuild
 * gathers candidate tracks and then calls Compute; between NotifyBeginUpdate and NotifyEndUpdates,
 * changed tracks are queued and Compute runs again only if that batch affected them.
 * PerformerShowsBrowser groups shows by year, newest first, and each PerformerShowsGroup loads its
 * album details asynchronously.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.ServiceProxies;
using Zalsabex.Concurrency;
using BrowserItem = Zalsabex.Broker.Api.BrowserItem;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music {
	/// <summary>
	/// Keeps two track sets: _librarytracks holds candidates accepted under the caller's spec, and
	/// _libraryunfiltered holds candidates accepted under a freshly constructed spec that also have
	/// references. Compute turns them into _groups and _filterinfo.
	/// </summary>
	public class PerformerTracksBrowser : SharedObject<PerformerTracksBrowser,MediaThread>, Zalsabex.Broker.Api.PerformerTracksBrowser, IQuery {
		private readonly Zalsabex.Broker.Api.Profile _profile;
		private readonly Library _library;
		/// <summary>
		/// Set only when the streaming browser has at least one group; otherwise this and
		/// _streamingfilterinfo stay null and the view is built from the library alone.
		/// </summary>
		private readonly ServiceProxies.BrowseService.GroupedBrowser _streamingbrowser;
		private readonly ServiceProxies.BrowseService.TrackFilterInfo _streamingfilterinfo;
		private readonly LibraryPerformer _libraryperformer;
		private readonly Zalsabex.Broker.Api.TrackBrowserSpec _spec;
		private readonly TrackBrowserLibraryFilter _libraryfilter;
		private readonly TrackBrowserLibraryFilter _libraryunfilteredfilter;
		/// <summary>
		/// Starts as the caller's value and can be raised to true by the streaming filter info in
		/// the constructor.
		/// </summary>
		private readonly bool _has_complete_performances;
		private bool _isdisposed;
		private TrackBrowserFilterInfo _filterinfo;
		private readonly SortEnv _sortEnv;

		private readonly SharedList<Zalsabex.Broker.Api.PerformerTracksGroup> _groups = new SharedList<Zalsabex.Broker.Api.PerformerTracksGroup>();
		private readonly HashSet<LibraryTrack> _libraryunfiltered = new HashSet<LibraryTrack>();
		/// <summary>
		/// Tracks queued by NotifyBeginUpdate and consumed, then cleared, by NotifyEndUpdates.
		/// </summary>
		private List<LibraryTrack> _dirtylibrarytracks = new List<LibraryTrack>();
		private static readonly HashSet<LibraryTrack> EmptyLibraryTrackSet = new HashSet<LibraryTrack>();
		private HashSet<LibraryTrack> _librarytracks = new HashSet<LibraryTrack>();

		public PerformerTracksBrowser(Zalsabex.Broker.Api.Profile profile,Library library, Zalsabex.Broker.Api.TrackBrowserSpec spec, LibraryPerformer libraryperformer, ServiceProxies.BrowseService.GroupedBrowser streamingbrowser, ServiceProxies.BrowseService.TrackFilterInfo streamingfilterinfo, bool has_complete_performances, SortEnv sortEnv) {
			_profile = profile;
			_library = library;
			_spec = spec;
			_libraryperformer = libraryperformer;
			_has_complete_performances = has_complete_performances;
			_sortEnv = sortEnv;

			if (streamingbrowser != null && streamingbrowser.groups.Length > 0) {
				_streamingbrowser = streamingbrowser;
				_streamingfilterinfo = streamingfilterinfo;

				int count;
				// Any positive count under the true key marks the performer as having complete
				// performances, and both library filters built below receive that flag.
				if (_streamingfilterinfo.isCompletePerformance.TryGetValue(true, out count)) {
					if (count > 0) _has_complete_performances = true;
				}
			}

			if (_libraryperformer != null) {
				_libraryfilter = new TrackBrowserLibraryFilter(library, profile, spec, _libraryperformer, null, _has_complete_performances);
				// This second filter uses a new spec in place of the caller's, so
				// _libraryunfiltered does not depend on the user's filter choices.
				_libraryunfilteredfilter = new TrackBrowserLibraryFilter(library, profile, new Zalsabex.Broker.Api.TrackBrowserSpec(), _libraryperformer, null, _has_complete_performances);
			}

			// Runs before the constructor returns, so Groups and FilterInfo are populated as soon
			// as the object exists.
			Rebuild();
		}

		public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerTracksGroup> Groups { get { return _groups; } }

		private void Compute() {
			// This function runs on the worker thread.  We'll build some local
			// lists here and then use a write barrier over a simple Set or Replace
			// call to update the UI lists.

			if (_streamingbrowser == null && _libraryperformer == null) {
				return;
			}

			WriteBarrier();

			List<Zalsabex.Broker.Api.PerformerTracksGroup> groups_list = new List<Zalsabex.Broker.Api.PerformerTracksGroup>();
			// Groups are compared by their first item, so each group passed to the sort needs at
			// least one item; every library-only group built below has exactly one or more.
			IComparer<Zalsabex.Broker.Api.PerformerTracksGroup> group_comparer = new GroupOrdering<Zalsabex.Broker.Api.PerformerTracksGroup,TrackBrowserItem>(TrackOrderingFactory.Create(_spec), g => (TrackBrowserItem)g.Items[0]);
			var get_primary_sortkey = TrackOrderingFactory.GetPrimarySortKey(_spec);

			// All tracks that the streaming service knows about AND which are also in
			// the library get converted into LibraryTracks.  By the end,
			// libraryunfiltered will contain only those tracks which are NOT present
			// in the streaming service.

			var tinymap = new Dictionary<long,LibraryTrack>();
			// Maps each source id to its library track; if two tracks share an id, the one visited
			// later wins.
			foreach (var track in _librarytracks) {
				foreach (long val in track.SourceIds) {
					tinymap[val] = track;
				}
			}

			// Only consider a library track to be well and truly accounted for
			// if it appears in at least ONE of our results.  This means that if
			// a track appears on multiple albums we don't mark it as having been
			// "covered" until we at least include ONE of those appearances.
			var libraryunfiltered = _librarytracks.ToSet();

			if (_streamingbrowser != null) {
				foreach (var _group in _streamingbrowser.groups) {
					Dictionary<object,object> _group_data = (Dictionary<object,object>)(object)_group.data;
					List<TrackBrowserItem> group_list = new List<TrackBrowserItem>();

					Dictionary<ServiceProxies.BrowseService.TrackBrowserItem,LibraryTrack> converted = new Dictionary<ServiceProxies.BrowseService.TrackBrowserItem,LibraryTrack>();
					Dictionary<ServiceProxies.BrowseService.TrackBrowserItem,long> tinymap2 = new Dictionary<ServiceProxies.BrowseService.TrackBrowserItem,long>();

					int conversion_count = 0;

					foreach (ServiceProxies.BrowseService.TrackBrowserItem strackitem in (object[]) _group.items) {
						// The streaming track id is reduced to the same kind of long key that
						// tinymap is indexed by.
						long element_ids = TinySooid.Get(new Sooid(strackitem.trackId));
						tinymap2[strackitem] = element_ids;
						LibraryTrack ltrack;
						if (tinymap.TryGetValue(element_ids,out ltrack)) {
							converted[strackitem] = ltrack;
							++conversion_count;
						}
					}

					// Missing group data, a missing key or a false value all give false.
					bool isCompletePerformance = _group_data != null && _group_data.TryGetValue("isCompletePerformance",out object val) && (bool)val;

					foreach (ServiceProxies.BrowseService.TrackBrowserItem strackitem in (object[]) _group.items) {
						LibraryTrack ltrack = null;
						// NOTE: the only reason we require conversion_count == items.Length is
						// because per the interface spec, the subgroup information is per-group,
						// not per-item.  So for now we require that all or none of the tracks
						// match up to avoid confusion (if Apple ever violates the above constraint).
						if (((object[])_group.items).Length == conversion_count) {
							ltrack = converted[strackitem];
						}
						if (ltrack != null) {
							libraryunfiltered.Remove(ltrack);
							// PerformerTracks does not know the real album name or online id of this album so it is not set
						}
						group_list.Add(new TrackBrowserItem(strackitem,ltrack,null,get_primary_sortkey,_sortEnv));
					}

					groups_list.Add(new PerformerTracksGroup(_library,group_list,isCompletePerformance));
				}
			}

			// Shared across the loop so that each performance is emitted only once.
			var visitedtracks = new HashSet<LibraryTrack>();

			Comparer<LibraryTrack> fallback_track_comparer = Comparer<LibraryTrack>.Create((a,b) => _sortEnv.TrackFallbackComparer.Compare(a,b));

			if (_spec.Grouping == "Performance") {
				// Keep performance ids together
				var performances = new Dictionary<LibraryPerformance,IList<LibraryTrack>>();
				// First pass: bucket every leftover track that has a performance, so the second
				// pass can emit whole performances.
				foreach (var track in libraryunfiltered) {
					if (track.Performance != null) {
						if (performances.TryGetValue(track.Performance,out IList<LibraryTrack> performancetracks)) {
							performancetracks.Add(track);
						} else {
							performances[track.Performance] = new List<LibraryTrack>() { track };
						}
					}
				}

				foreach (var track in libraryunfiltered) {
					if (track.Performance != null) {
						var performancetracks = performances[track.Performance];
						// For performance P with tracks a and b, visiting a adds both a and b and
						// emits [a,b]; visiting b fails on Add(a), and because All short-circuits,
						// nothing is emitted twice.
						if (performancetracks.All(x => visitedtracks.Add(x))) {
							var tracks = performancetracks.OrderBy(x => x,fallback_track_comparer).ToList();
							// Tracks inside a group are ordered by the fallback comparer, and the
							// group's completeness comes from the first track's performance.
							groups_list.Add(new PerformerTracksGroup(_library,tracks.Select(x => new TrackBrowserItem(null,x,x,get_primary_sortkey,_sortEnv)).ToArray(),tracks.First()?.Performance.IsComplete ?? false));
						}
					} else {
						// A track without a performance becomes a single-item group that is never
						// marked complete.
						groups_list.Add(new PerformerTracksGroup(_library,new[] { new TrackBrowserItem(null,track,track,get_primary_sortkey,_sortEnv) },false));
					}
				}
			} else {
				foreach (var track in libraryunfiltered) {
					// Dump everything else as an ungrouped track group
					groups_list.Add(new PerformerTracksGroup(_library,new[] { new TrackBrowserItem(null,track,track,get_primary_sortkey,_sortEnv) },false));
				}
			}
			
			// Sorting happens on the local list before publishing, so _groups receives already
			// ordered content in one Replace.
			groups_list.Sort(group_comparer);

			_groups.Replace(groups_list);
			if (_spec.Filter.ExcludeInLibrary) {
				// Exclusion is applied after publishing, so both the filter info and the listeners
				// see the reduced list.
				_groups.RemoveAll(x => ((PerformerTracksGroup)x).ExcludeInLibrary());
			}

			// Built from the _libraryunfiltered field rather than the local set, so every
			// unfiltered candidate is offered, including tracks already matched to streaming
			// items.
			IEnumerable<LibraryTrack[]> eligible_completions;
			if (_spec.Grouping == "Performance") {
				// Gather performance id sets as one unit
				eligible_completions = _libraryunfiltered.Where(x => x.Performance != null).ToLookup(x => x.Performance).Select(x => x.ToArray())
					.Concat(_libraryunfiltered.Where(x => x.Performance == null).Select(x => new[] { x }));
			} else {
				eligible_completions = _libraryunfiltered.Select(x => new[] { x });
			}

			// The filter info is derived from the published groups, after any exclusion, plus
			// whether any library track passed the spec.
			_filterinfo = new TrackBrowserFilterInfo(_library,_libraryfilter,_librarytracks.Count > 0,_profile,_streamingfilterinfo,_groups.Select(group => group.Items.Select(item => (TrackBrowserItem)item).ToArray()).ToList(),eligible_completions,_sortEnv,_libraryperformer);

			// Hide filters that do not fit this performer's credits
			if (_libraryperformer != null) {
				// With a 0.8 threshold, a composerness of 0.9 hides composers, while a classical
				// composer always sees conductors and ensembles but never composers.
				bool show_composers = !_libraryperformer.IsClassicalComposer && _libraryperformer.Composerness < 0.8;
				bool show_conductors = _libraryperformer.IsClassicalComposer || (_libraryperformer.Classicalness > 0.8 && _libraryperformer.Conductorness < 0.8);
				bool show_ensembles = _libraryperformer.IsClassicalComposer || (_libraryperformer.Classicalness > 0.8 && _libraryperformer.Ensembleness < 0.8);
				if (!show_composers) ((PerformerHistogramBrowser)_filterinfo.Composers).Clear();
				if (!show_conductors) ((PerformerHistogramBrowser)_filterinfo.Conductors).Clear();
				if (!show_ensembles) ((PerformerHistogramBrowser)_filterinfo.Ensembles).Clear();
			}

			// Listeners are notified only after _groups and _filterinfo are both replaced.
			OnChanged();
		}

		public Zalsabex.Broker.Api.TrackBrowserFilterInfo FilterInfo { get { return _filterinfo; } }

		private bool Accepts(LibraryTrack track) {
			// Without a library performer no filter exists, so no library track is ever accepted.
			if (_libraryfilter == null) return false;
			return _libraryfilter.Accepts(track);
		}

		private bool AcceptsUnfiltered(LibraryTrack track) {
			if (_libraryunfilteredfilter == null) return false;
			// Tracks without references are kept out of the unfiltered set even if the filter
			// would accept them.
			if (!track.HasReferences) return false;
			return _libraryunfilteredfilter.Accepts(track);
		}

		public bool ShouldUpdate(long elapsedms) {
			return true;
		}

		/// <summary>
		/// Candidates are added without clearing either set first, so a repeat call can only grow
		/// them before recomputing.
		/// </summary>
		public void Rebuild() {
			Stopwatch sw_performer = Stopwatch.StartNew();
			if (_libraryperformer != null) {
				foreach (var track in _libraryperformer.GetTrackBrowseCandidates()) {
					if (AcceptsUnfiltered(track)) _libraryunfiltered.Add(track);
					if (Accepts(track)) _librarytracks.Add(track);
				}
			}
			Log.WriteTrace($"[performer/tracks] Rebuild() took {sw_performer.ElapsedMilliseconds}ms");

			sw_performer.Restart();
			Compute();
			Log.WriteTrace($"[performer/tracks] Compute() took {sw_performer.ElapsedMilliseconds}ms");
			sw_performer.Restart();
		}

		/// <summary>
		/// Only LibraryTrack objects are queued, and only when a library performer exists.
		/// </summary>
		public void NotifyBeginUpdate(object obj) {
			if (_libraryperformer == null) return;

			LibraryTrack track = obj as LibraryTrack;
			if (track == null) return;
			_dirtylibrarytracks.Add(track);
		}

		/// <summary>
		/// For each queued track, membership in both sets is re-evaluated. Compute runs if either
		/// set gained or lost the track, or if the spec filter accepted it.
		/// </summary>
		public void NotifyEndUpdates() {
			if (_isdisposed) return;
			if (_libraryperformer == null) return;

			try {
				bool _should_compute = false;

				foreach (LibraryTrack track in _dirtylibrarytracks) {
					if (AcceptsUnfiltered(track)) {
						if (_libraryunfiltered.Add(track)) _should_compute = true;
					} else if (_libraryunfiltered.Remove(track)) _should_compute = true;

					bool _accepted = Accepts(track);
					if (_accepted) {
						_librarytracks.Add(track);
						_should_compute = true;
					}
					if (!_accepted && _librarytracks.Remove(track)) _should_compute = true;
				}
				if (_should_compute) Compute();
			} finally {
				// Clearing in finally means a failing Compute does not carry the same tracks into
				// the next batch.
				_dirtylibrarytracks.Clear();
			}
		}

		public event Action<IQuery> Canceled;

        private static Event<Action<Zalsabex.Broker.Api.PerformerTracksBrowser>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PerformerTracksBrowser>>();

		public void OnChanged() {
			WriteBarrier();
			FireEvent(ChangedEvent,h => {
				h((Zalsabex.Broker.Api.PerformerTracksBrowser)this);
			});
		}

		public event Action<Zalsabex.Broker.Api.PerformerTracksBrowser> Changed { add { AddHandler(ChangedEvent,value); }  remove { RemoveHandler(ChangedEvent,value); } }

		public void Discard() {
			Dispose();
		}

		/// <summary>
		/// The work is posted to the object's thread, and the flag makes later posted calls return
		/// early, so Canceled is raised once.
		/// </summary>
		public void Dispose() {
			Post(() => {
				if (_isdisposed) return;
				_isdisposed = true;
				if (Canceled != null) Canceled(this);
			});
		}
	}

	/// <summary>
	/// A year's worth of shows; its items are fixed when it is constructed and are never replaced
	/// afterwards.
	/// </summary>
	public class PerformerShowsGroup : SharedObject<PerformerShowsGroup,MediaThread>, Zalsabex.Broker.Api.PerformerShowsGroup {
		private readonly Library _library;
		private readonly SharedList<Zalsabex.Broker.Api.ShowBrowserItem> _items = new SharedList<Zalsabex.Broker.Api.ShowBrowserItem>();
		private readonly int? _year;
		private bool _isdead;

		public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ShowBrowserItem> Items { get { return _items; } }

		public int? Year { get { return _year; } }

		internal PerformerShowsGroup(Library library, IList<ShowBrowserItem> shows, int? year) {
			_library = library;
			_year = year;
			_items.Replace(shows.ToDataList());
		}

		/// <summary>
		/// Runs on the object's thread, loads the requested slice of items through BrowserHelpers,
		/// and posts the result back to the caller's context.
		/// </summary>
		public void Load(int offset, int count, Base.ResultCallback cb_result) {
			Post(async clientcx => {
				if (_isdead) {
					// A discarded group reports Canceled without loading anything.
					clientcx.Post(() => cb_result(Status.Canceled));
					return;
				}

				// The cached-album lookup is given a cutoff four hours before now.
				var max_age = DateTime.UtcNow - TimeSpan.FromHours(4);

				Base.Result result = await BrowserHelpers.Load(offset,count,_items.Select(x => (ShowBrowserItem)x).ToList(),album_ids => _library.LoadBrowserAlbums(album_ids),albumid => _library.State.Metadata.GetCachedAlbumLite(TinySooid.TryGet(albumid),max_age));

				clientcx.Post(() => cb_result(result));
			});
		}

		/// <summary>
		/// Only sets the flag, so a load that has already passed the check still completes and
		/// reports its result.
		/// </summary>
		public void Discard() {
			_isdead = true;
		}

		private static Event<Action<Zalsabex.Broker.Api.PerformerShowsGroup>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PerformerShowsGroup>>();

		public void OnChanged() {
			WriteBarrier();
			FireEvent(ChangedEvent,h => {
				h((Zalsabex.Broker.Api.PerformerShowsGroup)this);
			});
		}

		public event Action<Zalsabex.Broker.Api.PerformerShowsGroup> Changed { add { AddHandler(ChangedEvent,value); }  remove { RemoveHandler(ChangedEvent,value); } }
	}

	/// <summary>
	/// Presents a fixed list of shows. Nothing here reacts to library updates, so the groups change
	/// only when Rebuild is called.
	/// </summary>
	public class PerformerShowsBrowser : SharedObject<PerformerShowsBrowser,MediaThread>, Zalsabex.Broker.Api.PerformerShowsBrowser, IQuery {
		private readonly Library _library;
		private readonly Zalsabex.Broker.Api.PerformerLite _performer;
		private readonly List<Zalsabex.Broker.Api.AlbumLite> _shows;

		private readonly SharedList<Zalsabex.Broker.Api.PerformerShowsGroup> _groups = new SharedList<Zalsabex.Broker.Api.PerformerShowsGroup>();

		public PerformerShowsBrowser(Library library,Zalsabex.Broker.Api.PerformerLite performer,List<Zalsabex.Broker.Api.AlbumLite> shows) {
			_library = library;
			_performer = performer;
			_shows = shows;
			Rebuild();
		}

		public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerShowsGroup> Groups { get { return _groups; } }

		private void Compute() {
			WriteBarrier();

			_groups.Clear();
			// Shows are grouped by performance year, and shows with no date form a group with a
			// null key that sorts last via int.MinValue; for example, years 2021, 2019 and null
			// appear in that order.
			foreach(var rgroup in _shows.GroupBy(show => show.ShowPerformanceDate?.Year).OrderByDescending(g => g.Key.GetValueOrDefault(int.MinValue)).ToList()) {
				if(rgroup.Any()) {
					var group = rgroup.Select(show => new ShowBrowserItem(show)).ToList();
					_groups.Add(new PerformerShowsGroup(_library,group,rgroup.Key));
				}
			}

			OnChanged();
		}

		/// <summary>
		/// Never requests periodic updates, which matches the empty update notifications below.
		/// </summary>
		public bool ShouldUpdate(long elapsedms) {
			return false;
		}

		public void Rebuild() {
			Compute();
		}

		public void NotifyBeginUpdate(object obj) {
		}

		public void NotifyEndUpdates() {
		}

		public event Action<IQuery> Canceled;

        private static Event<Action<Zalsabex.Broker.Api.PerformerShowsBrowser>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PerformerShowsBrowser>>();

		public void OnChanged() {
			WriteBarrier();
			FireEvent(ChangedEvent,h => {
				h((Zalsabex.Broker.Api.PerformerShowsBrowser)this);
			});
		}

		public event Action<Zalsabex.Broker.Api.PerformerShowsBrowser> Changed { add { AddHandler(ChangedEvent,value); }  remove { RemoveHandler(ChangedEvent,value); } }

		private bool _isdisposed;

		public void Discard() {
			Dispose();
		}

		/// <summary>
		/// Same posted, flag-guarded cancellation as the tracks browser, so Canceled is raised
		/// once.
		/// </summary>
		public void Dispose() {
			Post(() => {
				if (_isdisposed) return;
				_isdisposed = true;
				if (Canceled != null) Canceled(this);
			});
		}
	}
}
