/*
 * Builds the grouped track listing for one work by merging streaming browse groups with matching
 * tracks from the local library, and keeps it current as library tracks change. The constructor
 * records its inputs, builds a filtered and an unfiltered library filter, and calls Rebuild, which
 * scans the library into two track sets and then calls Compute. Compute turns those sets and the
 * streaming groups into sorted WorkTracksGroup objects and a set of filter facets, then raises
 * Changed. Library edits arrive as NotifyBeginUpdate calls that queue tracks, and NotifyEndUpdates
 * re-tests them and recomputes only if a set changed. Dispose raises Canceled once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Zalsabex.Concurrency;
using Base;
using Zalsabex.Broker.Api;
using ProxyTrackFilterInfo = Zalsabex.ServiceProxies.BrowseService.TrackFilterInfo;
using ProxyDict = System.Collections.Generic.Dictionary<object, object>;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    public class WorkTracksBrowser : SharedObject<WorkTracksBrowser, MediaThread>, Zalsabex.Broker.Api.WorkTracksBrowser, IQuery
    {
        readonly Api.Profile _profile;

        static readonly HashSet<LibraryTrack> EmptyLibraryTrackSet = new HashSet<LibraryTrack>();

        readonly Library _library;
        readonly ServiceProxies.BrowseService.GroupedBrowser _streamingbrowser;
        readonly ServiceProxies.BrowseService.TrackFilterInfo _streamingfilterinfo;
        readonly LibraryWork _librarywork;
        readonly TrackBrowserSpec _spec;
        readonly TrackBrowserLibraryFilter _libraryfilter;
        readonly TrackBrowserLibraryFilter _libraryunfilteredfilter;
        readonly SharedList<Api.WorkTracksGroup> _groups = new SharedList<Api.WorkTracksGroup>();
        readonly bool _has_complete_performances;
        bool _isdisposed;

        /// <summary>
        /// Work tracks that pass the spec-less filter, used only to build facet counts.
        /// </summary>
        readonly HashSet<LibraryTrack> _libraryunfiltered = new HashSet<LibraryTrack>();
        /// <summary>
        /// Tracks reported between NotifyBeginUpdate and NotifyEndUpdates, emptied after each
        /// batch.
        /// </summary>
        List<LibraryTrack> _dirtylibrarytracks = new List<LibraryTrack>();
        /// <summary>
        /// Work tracks that pass the user's spec; these feed the groups.
        /// </summary>
        HashSet<LibraryTrack> _librarytracks = new HashSet<LibraryTrack>();

        TrackBrowserFilterInfo _filterinfo;
        private readonly SortEnv _sortEnv;        

        public WorkTracksBrowser(Api.Profile profile, Library library, TrackBrowserSpec spec, LibraryWork librarywork, ServiceProxies.BrowseService.GroupedBrowser streamingbrowser, ProxyTrackFilterInfo streamingfilterinfo, bool has_complete_performances, SortEnv sortEnv)
        {
            _profile = profile;
            _library = library;
            _spec = spec;
            _librarywork = librarywork;
            _has_complete_performances = has_complete_performances;
            _sortEnv = sortEnv;
            // Streaming data is kept only when the browser has at least one group; otherwise both
            // streaming fields stay null and Compute works from the library alone.
            if (streamingbrowser != null && streamingbrowser.groups.Length > 0)
            {
                _streamingbrowser = streamingbrowser;
                _streamingfilterinfo = streamingfilterinfo;
                int count;
                // If the streaming facets count any complete performance, the local flag passed to
                // both library filters becomes true even when the caller passed false, while
                // _has_complete_performances keeps the caller's value.
                if (_streamingfilterinfo.isCompletePerformance.TryGetValue(true, out count) && count > 0)
                    has_complete_performances = true;
            }
            // Without a library work no filters exist, so Accepts and AcceptsUnfiltered return
            // false and NotifyBeginUpdate ignores every change.
            if (librarywork != null)
            {
                _libraryfilter = new TrackBrowserLibraryFilter(library, profile, spec, null, _librarywork, has_complete_performances);
                // An empty spec gives the unfiltered view used for facet counts.
                _libraryunfilteredfilter = new TrackBrowserLibraryFilter(library, profile, new TrackBrowserSpec(), null, _librarywork, has_complete_performances);
            }
            Rebuild();
        }

        public DataList<Api.WorkTracksGroup> Groups { get { return _groups; } }

        void Compute()
        {
            // With neither source there is nothing to show, so groups and filter info stay as they
            // were and Changed is not raised.
            if (_streamingbrowser == null && _librarywork == null)
                return;

            WriteBarrier(false);
            var groups = new List<Api.WorkTracksGroup>();
            // Groups are ordered by their first items, so every group built below must hold at
            // least one item.
            var groupordering = new GroupOrdering<Api.WorkTracksGroup, TrackBrowserItem>(TrackOrderingFactory.Create(_spec), g => (TrackBrowserItem)g.Items[0]);
            var GetPrimarySortKey = TrackOrderingFactory.GetPrimarySortKey(_spec);
            // Maps each source id to a local track so that streaming items can be matched. Tracks
            // on duplicate albums are skipped, and when two tracks share an id the one seen later
            // wins.
            var lookup_local_track_by_sourceid = new Dictionary<long, LibraryTrack>();
            foreach (var x in _librarytracks)
            {
                if (x.Album.IsDuplicate)
                    continue;
                foreach (long sourceid in x.SourceIds)
                    lookup_local_track_by_sourceid[sourceid] = x;
            }
            // Working copy: each track matched to a streaming item is removed from it so that the
            // track is not listed again as a local-only group below.
            var librarytracks = _librarytracks.ToSet();
            if (_streamingbrowser != null)
            {
                foreach (var wg in _streamingbrowser.groups)
                {
                    var data = (ProxyDict)wg.data;
                    var trackitems = new List<TrackBrowserItem>();
                    var items_by_track = new Dictionary<ServiceProxies.BrowseService.TrackBrowserItem, LibraryTrack>();
                    var streaming_ids = new Dictionary<ServiceProxies.BrowseService.TrackBrowserItem, long>();
                    int items_with_local_tracks = 0;
                    foreach (ServiceProxies.BrowseService.TrackBrowserItem item in wg.items)
                    {
                        // The streaming track id is reduced to the same long form as local source
                        // ids for the lookup.
                        long local_id = TinySooid.Get(new Sooid(item.trackId));
                        streaming_ids[item] = local_id;

                        LibraryTrack track;
                        if (lookup_local_track_by_sourceid.TryGetValue(local_id, out track))
                        {
                            items_by_track[item] = track;
                            items_with_local_tracks += 1;
                        }
                    }
                    bool iscompleteperformance = data != null && data.TryGetValue("isCompletePerformance", out var _icp) && (bool)_icp;
                    foreach (ServiceProxies.BrowseService.TrackBrowserItem item in wg.items)
                    {
                        LibraryTrack track = null;
                        // Links are all or nothing per group: if only two of three items match
                        // local tracks, none are linked, all three stay streaming-only, and the
                        // two local tracks remain for local grouping.
                        if (wg.items.Length == items_with_local_tracks)
                            track = items_by_track[item];

                        if (track != null)
                            librarytracks.Remove(track);

                        trackitems.Add(new TrackBrowserItem(item, track, null, GetPrimarySortKey, _sortEnv));
                    }
                    groups.Add(new WorkTracksGroup(_library, trackitems, iscompleteperformance));
                }
            }
            // Remaining local tracks that have a performance are bucketed so each performance
            // becomes one group; tracks without one become single-item groups below.
            var groupsByPerformance = new Dictionary<LibraryPerformance, IList<LibraryTrack>>();
            foreach (var track in librarytracks)
            {
                if (track.Performance != null)
                {
                    IList<LibraryTrack> tracks;
                    if (groupsByPerformance.TryGetValue(track.Performance, out tracks))
                        tracks.Add(track);
                    else
                        groupsByPerformance[track.Performance] = new List<LibraryTrack>{track};
                }
            }
            var visitedlibrarytracks = new HashSet<LibraryTrack>();
            var visitedsourceids = new HashSet<long>();
            foreach (var track in librarytracks)
            {
                if (track.Performance != null)
                {
                    var tracks = groupsByPerformance[track.Performance];
                    // Any stops at the first track already visited, so only the first track of a
                    // performance reaches the checks below and its later tracks skip. The bucket
                    // counts as visited even if the next checks reject it.
                    if (tracks.Any(x => !visitedlibrarytracks.Add(x)))
                        continue;
                    // A performance with any track on a duplicate album is left out entirely.
                    if (tracks.Any(x => x.Album.IsDuplicate))
                        continue;
                    // A performance sharing a source id with one already grouped is left out, so
                    // the same recording is not listed twice; otherwise its ids are recorded for
                    // the next checks.
                    if (tracks.Any(x => x.GetSourceIds().Any(y => visitedsourceids.Contains(y))))
                        continue;
                    foreach (long y in tracks.SelectMany(x => x.GetSourceIds()))
                        visitedsourceids.Add(y);
                    // Local items pass the track both as the library track and as the third
                    // argument. Completeness comes from the performance, which is non-null on this
                    // branch.
                    groups.Add(new WorkTracksGroup(_library, tracks.Select(x => new TrackBrowserItem(null, x, x, GetPrimarySortKey, _sortEnv)).ToArray(), tracks.First()?.Performance.IsComplete ?? false));
                }
                else
                {
                    groups.Add(new WorkTracksGroup(_library, new TrackBrowserItem[] { new TrackBrowserItem(null, track, track, GetPrimarySortKey, _sortEnv) }));
                }
            }
            groups.Sort(groupordering);

            // Replace swaps the visible list in one step. When the spec asks to exclude library
            // content, groups for which ExcludeInLibrary returns true are then dropped.
            _groups.Replace(groups);
            if (_spec.Filter.ExcludeInLibrary)
                _groups.RemoveAll(x => ((WorkTracksGroup)x).ExcludeInLibrary());

            // Unfiltered tracks are bundled the same way as the chosen grouping so that facet
            // counts match what a group is; any other grouping value counts each track alone.
            IEnumerable<LibraryTrack[]> libraryunfilteredenumerable;
            if (_spec.Grouping == "Performance")
            {
                libraryunfilteredenumerable = _libraryunfiltered.ToLookup(x => x.Performance).Select(x => x.ToArray());
            }
            else if (_spec.Grouping == "Album")
            {
                libraryunfilteredenumerable = _libraryunfiltered.ToLookup(x => x.Album).Select(x => x.ToArray());
            }
            else
            {
                libraryunfilteredenumerable = _libraryunfiltered.Select(x => new LibraryTrack[] { x });
            }

            // Facets come from the final groups, after exclusion, plus the unfiltered bundles; the
            // third argument says whether any local track passed the filter.
            _filterinfo = new TrackBrowserFilterInfo(
                _library,
                _libraryfilter,
                _librarytracks.Count > 0,
                _profile,
                _streamingfilterinfo,
                _groups.Select(group => group.Items.Select(item => (TrackBrowserItem)item).ToArray()).ToList(),
                libraryunfilteredenumerable,
                _sortEnv
                );

            if (_librarywork != null)
            {
                // Composers must be non-empty here, since First throws on an empty sequence.
                LibraryPerformer first_composer = _librarywork.Composers.First();
                bool has_multiple_composers = _filterinfo.Composers.Items.Count > 1;
                bool is_classical = first_composer.IsClassicalComposer || first_composer.Classicalness > 0.8;
                bool is_pop = first_composer.IsClassicalComposer || first_composer.Classicalness > 0.8;
                // The composer facet is kept only when more than one composer appears, and the
                // conductor facet only when the first composer is marked classical or scores above
                // 0.8.
                if (!has_multiple_composers)
                    _filterinfo.Composers.Clear();
                if (!is_classical)
                    _filterinfo.Conductors.Clear();
                if (!is_pop)
                    _filterinfo.Ensembles.Clear();
            }

            // Raised last so that listeners see the new groups and filter info together.
            OnChanged();
        }

        public Api.TrackBrowserFilterInfo FilterInfo
        {
            get { return _filterinfo; }
        }

        bool Accepts(LibraryTrack track)
        {
            // False whenever no library work was given, since the filter is then null.
            return _libraryfilter != null && _libraryfilter.Accepts(track);
        }

        bool AcceptsUnfiltered(LibraryTrack track)
        {
            // The track must also have references, so a track that loses them leaves the
            // unfiltered set on the next update.
            return _libraryunfilteredfilter != null && track.HasReferences && _libraryunfilteredfilter.Accepts(track);
        }

        public bool ShouldUpdate(long elapsedms)
        {
            // Reports that updates are wanted whatever the elapsed time.
            return true;
        }

        public void Rebuild()
        {
            var stopwatch = Stopwatch.StartNew();
            if (_librarywork != null)
            {
                // Rebuild only adds to the two sets, which keep out duplicates, so a track that no
                // longer passes stays until an update removes it.
                foreach (var track in _library.Tracks)
                {
                    // Null-conditional access makes tracks without a performance or a work count
                    // as non-matching.
                    if (track?.Performance?.Work == _librarywork)
                    {
                        if (AcceptsUnfiltered(track))
                        {
                            _libraryunfiltered.Add(track);
                        }
                        if (Accepts(track))
                        {
                            _librarytracks.Add(track);
                        }
                    }
                }
            }
            Log.WriteTrace($"[work/tracks] Rebuild() took {stopwatch.ElapsedMilliseconds}ms");
            stopwatch.Restart();

            Compute();
            Log.WriteTrace($"[work/tracks] Compute() took {stopwatch.ElapsedMilliseconds}ms");
            stopwatch.Restart();
        }

        public void NotifyBeginUpdate(Object obj)
        {
            if (_librarywork == null)
                return;
            var track = obj as LibraryTrack;
            if (track == null)
                return;
            // The track is only queued here; the work is done in NotifyEndUpdates, so a batch of
            // edits leads to at most one Compute.
            _dirtylibrarytracks.Add(track);
        }

        public void NotifyEndUpdates()
        {
            if (_isdisposed)
                return;
            if (_librarywork == null)
                return;
            try
            {
                bool list_changed = false;
                foreach (var track in _dirtylibrarytracks)
                {
                    // Each queued track is re-tested against both filters, so it is added to or
                    // removed from each set to match its current state.
                    if (AcceptsUnfiltered(track))
                    {
                        if (_libraryunfiltered.Add(track))
                        {
                            list_changed = true;
                        }
                    }
                    else
                    {
                        if (_libraryunfiltered.Remove(track))
                        {
                            list_changed = true;
                        }
                    }
                    bool accepts = Accepts(track);
                    // An accepted track sets list_changed even when it was already present, so any
                    // accepted dirty track leads to a Compute.
                    if (accepts)
                    {
                        _librarytracks.Add(track);
                        list_changed = true;
                    }
                    if (!accepts && _librarytracks.Remove(track))
                    {
                        list_changed = true;
                    }
                }
                if (list_changed)
                    Compute();
            }
            finally
            {
                // Cleared in finally so that a throwing Compute does not leave stale tracks for
                // the next batch.
                _dirtylibrarytracks.Clear();
            }
        }

        public event Action<IQuery> Canceled;

        public void OnChanged()
        {
            WriteBarrier(false);
            // Changed handlers receive this browser.
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Api.WorkTracksBrowser> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        public void Discard()
        {
            // Discard and Dispose behave the same.
            Dispose();
        }

        public void Dispose()
        {
            // Runs on the owning thread. The flag makes repeat calls do nothing, so Canceled fires
            // at most once, and later NotifyEndUpdates calls return early.
            Post(() =>
            {
                if (_isdisposed)
                    return;
                _isdisposed = true;
                if (Canceled != null)
                    Canceled(this);
            });
        }

        static Event<Action<Api.WorkTracksBrowser>> ChangedEvent = new Event<Action<Api.WorkTracksBrowser>>();
    }
}
