/*
 * Builds the album list for one work by merging rows from a streaming grouped browser with
 * matching albums from the local library, then sorts them and derives filter information. The
 * constructor picks the sources and calls Rebuild, which rescans every library album into a
 * filtered and an unfiltered set and then calls Compute to rebuild the shared item list and fire
 * Changed. Library changes arrive as NotifyBeginUpdate calls that queue albums, then a closing
 * NotifyEndUpdates that reclassifies them and recomputes only when a set changed. Load and Dispose
 * post their work onto the object's thread, and once disposed, loads report Canceled.
 */
using System.Diagnostics;
using Base;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.BrowseService;
using AlbumBrowserSpec = Zalsabex.Broker.Api.AlbumBrowserSpec;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music;

public class WorkAlbumsBrowser : SharedObject<WorkAlbumsBrowser, MediaThread>, Api.WorkAlbumsBrowser, IQuery
{
    private static readonly HashSet<LibraryAlbum> EmptyLibraryAlbumSet = new HashSet<LibraryAlbum>();
    private static Event<Action<Api.WorkAlbumsBrowser>> ChangedEvent = new Event<Action<Api.WorkAlbumsBrowser>>();
    /// <summary>
    /// Shared with clients through Items; Compute fills it with a single Replace and may then
    /// remove library-linked rows.
    /// </summary>
    private readonly SharedList<Api.AlbumBrowserItem> _items = [];
    private readonly Api.Profile _profile;
    private readonly Library _library;
    private readonly GroupedBrowser _streamingbrowser;
    private readonly AlbumFilterInfo _streamingfilterinfo;
    private readonly LibraryWork _librarywork;
    private readonly AlbumBrowserSpec _spec;
    private readonly AlbumBrowserLibraryFilter _libraryfilter;
    private readonly AlbumBrowserLibraryFilter _libraryunfilteredfilter;

    private readonly SortEnv _sortEnv;

    /// <summary>
    /// Albums reported by NotifyBeginUpdate since the last NotifyEndUpdates; cleared in that
    /// method's finally block.
    /// </summary>
    private List<LibraryAlbum> _dirtylibraryalbums = [];
    /// <summary>
    /// Library albums that pass the caller's spec for this work; these are the library rows Compute
    /// works from.
    /// </summary>
    private HashSet<LibraryAlbum> _libraryalbums = [];
    /// <summary>
    /// Albums that pass the default-spec filter and still have references; handed to the filter
    /// info as the unfiltered set.
    /// </summary>
    private HashSet<LibraryAlbum> _libraryunfiltered = [];

    private bool _isdisposed = false;
    private AlbumBrowserFilterInfo _filterinfo;

    public WorkAlbumsBrowser(Api.Profile profile, Library library, AlbumBrowserSpec spec, LibraryWork librarywork, GroupedBrowser? streamingbrowser, AlbumFilterInfo? streamingfilterinfo, SortEnv sortEnv)
    {
        _profile = profile;
        _library = library;
        _spec = spec;
        _librarywork = librarywork;
        _sortEnv = sortEnv;

        // A streaming browser with no groups is dropped, leaving _streamingbrowser null so Compute
        // takes the library-only path.
        if (streamingbrowser != null && streamingbrowser.groups.Length != 0)
        {
            _streamingbrowser = streamingbrowser;
            _streamingfilterinfo = streamingfilterinfo;
        }

        // Without a work both filters stay null, so Accepts and AcceptsUnfiltered reject every
        // album and both library sets stay empty.
        if (_librarywork != null)
        {
            _libraryfilter = new AlbumBrowserLibraryFilter(library, profile, spec, null, _librarywork, null, _sortEnv);
            // The second filter gets the same work but a default spec, so the caller's filter
            // settings do not apply to it.
            _libraryunfilteredfilter = new AlbumBrowserLibraryFilter(library, profile, new AlbumBrowserSpec(), null, _librarywork, null, _sortEnv);
        }

        // Rebuild ends in Compute, so Items and FilterInfo are populated before the constructor
        // returns.
        Rebuild();
    }
    public DataList<Api.AlbumBrowserItem> Items => _items;

    public void Load(int offset, int count, Base.ResultCallback cb_result)
    {
        Post(async clientcx =>
        {
            if (_isdisposed)
            {
                clientcx.Post(() => cb_result(Base.Status.Canceled));
                return;
            }
            // Passed as the max age to the cached-album lookup, so cached entries older than four
            // hours before now are not reused.
            var max_age = DateTime.UtcNow - TimeSpan.FromHours(4.0);
            // Works on a snapshot copy of the items, so a Compute that runs later does not change
            // the list being loaded.
            var result = await BrowserHelpers.Load<AlbumBrowserItem, AlbumLite>(offset, count, _items.Select(x => (AlbumBrowserItem)x).ToList(), ids => _library.LoadBrowserAlbums(ids), id => _library.State.Metadata.GetCachedAlbumLite(id, max_age));
            clientcx.Post(() => cb_result(result));
        });
    }

    private void Compute()
    {
        // With neither source there is nothing to list, and the previous items and filter info are
        // kept.
        if (_streamingbrowser == null && _librarywork == null)
            return;
        WriteBarrier();

        // Maps album id to the AlbumLite already loaded for a current row, so a streaming row
        // rebuilt without a library match keeps its loaded data.
        var reusealbums = new Dictionary<long, AlbumLite>();
        foreach (var item in _items)
            if (item != null && item.Album != null)
                reusealbums[item.Album.AlbumId] = item.Album;

        _items.Clear();

        var ordering = AlbumOrderingFactory.Create(_spec);
        var GetPrimarySortKey = AlbumOrderingFactory.GetPrimarySortKey(_spec);

        void AddGroup(HashSet<LibraryAlbum> set, string? name)
        {
            if (set.Count > 0)
            {
                var list = new List<AlbumBrowserItem>();

                HashSet<long> visitedsourceids = new HashSet<long>();

                foreach (var album in set.InQualityOrder())
                {
                    var libraryalbum = album;

                    // An album marked as a duplicate is listed as the album it duplicates whenever
                    // the filter accepts that one.
                    var hiddenByDuplicate = libraryalbum?.DuplicateOf != null && Accepts(libraryalbum?.DuplicateOf!);
                    if (hiddenByDuplicate)
                    {
                        libraryalbum = libraryalbum?.DuplicateOf;
                    }

                    // Quality order puts the best copy first, and any later album sharing one of
                    // its source ids is skipped: A with source ids 1 and 2 is kept, then B with 2
                    // and 3 is dropped.
                    if (libraryalbum.SourceIds.Any(x => visitedsourceids.Contains(x)))
                        continue;

                    foreach (var item in libraryalbum.SourceIds)
                        visitedsourceids.Add(item);

                    list.Add(new AlbumBrowserItem(libraryalbum, GetPrimarySortKey, _sortEnv));
                }

                list.Sort(ordering);

                _items.Replace(list);
            }
        }

        if (_streamingbrowser != null)
        {
            // The rows of every group are merged as one list, so no group replaces another's rows
            // and each library album that no row claims is appended once.
            MergeGroup(_streamingbrowser.groups.SelectMany(x => x.items), _libraryalbums);
        }
        else
        {
            AddGroup(_libraryalbums, null);
        }

        // Removes every row linked to a library album, including streaming rows that matched one,
        // so only albums not in the library remain.
        if (_spec.Filter.ExcludeInLibrary)
            _items.RemoveAll(x => ((AlbumBrowserItem)x).LibraryAlbum != null);

        // Built from the final rows after exclusion, together with the filtered and unfiltered
        // library sets.
        _filterinfo = new AlbumBrowserFilterInfo(
                    _library,
                    _libraryfilter,
                    _libraryalbums.Count > 0,
                    _profile,
                    _streamingfilterinfo,
                    _items.Select(x => (AlbumBrowserItem)x).ToList(),
                    _libraryunfiltered,
                    _sortEnv
                );

        // Clobber classical performer data if this isn't a classical query.
        if (_librarywork != null)
        {
            // First throws if the work lists no composers, so every work here needs at least one.
            // Each list is cleared when its hide flag is false; a non-classical composer with
            // Composerness 0.9 gives hidecomposer false, so the composer list is cleared.
            var performer = _librarywork.Composers.First();
            bool hidecomposer = !performer.IsClassicalComposer && performer.Composerness < 0.8;
            bool hideconductor = performer.IsClassicalComposer || (performer.Classicalness > 0.8 && performer.Conductorness < 0.8);
            bool hideensemble = performer.IsClassicalComposer || (performer.Classicalness > 0.8 && performer.Ensembleness < 0.8);
            if (!hidecomposer)
                ((PerformerHistogramBrowser)_filterinfo.Composers).Clear();
            if (!hideconductor)
                ((PerformerHistogramBrowser)_filterinfo.Conductors).Clear();
            if (!hideensemble)
                ((PerformerHistogramBrowser)_filterinfo.Ensembles).Clear();
        }

        // Fires Changed on every completed Compute, even when the rebuilt rows equal the previous
        // ones.
        OnChanged();

        void MergeGroup(IEnumerable<object> items, IEnumerable<LibraryAlbum> libraryalbums)
        {
            // Working copy of the library albums; each one claimed by a streaming row is removed,
            // and what remains is appended after the rows.
            var libraryset = libraryalbums.ToSet();
            var list = new List<AlbumBrowserItem>();
            // Library albums already linked to a row, so one library album is linked to at most
            // one row.
            var consumedset = new HashSet<LibraryAlbum>();

            HashSet<long> visitedsourceids = new HashSet<long>();

            foreach (Zalsabex.ServiceProxies.BrowseService.AlbumBrowserItem album in items)
            {
                AlbumLite reused = null;

                LibraryAlbum libraryalbum = null;

                // A row whose id does not convert gets no library link and no reused album, but is
                // still listed.
                var id = TinySooid.TryGet(new Sooid(album.albumId));
                if (id != null)
                {
                    var candidate = _library.GetAlbumById(id.Value, true, true);

                    if (candidate != null && !Accepts(candidate))
                        candidate = null;

                    libraryalbum = candidate;

                    if (!_spec.IncludeHidden)
                    {
                        var hiddenByDuplicate = libraryalbum?.DuplicateOf != null && Accepts(libraryalbum.DuplicateOf);

                        if (hiddenByDuplicate)
                        {
                            libraryalbum = libraryalbum.DuplicateOf;
                        }
                    }

                    // A later row resolving to an already consumed album keeps its streaming data
                    // but loses the library link.
                    if (libraryalbum != null && !consumedset.Add(libraryalbum))
                    {
                        libraryset.Remove(candidate);

                        libraryalbum = null;
                    }

                    if (libraryalbum != null)
                        libraryset.Remove(libraryalbum);

                    if (libraryalbum != null)
                    {
                        foreach (var item in libraryalbum.GetSourceIds())
                            visitedsourceids.Add(item);
                    }

                    // The streaming id itself is marked too, so a library album sourced from it is
                    // not appended again below.
                    visitedsourceids.Add(id.Value);
                }

                // Only rows left without a library album take the previously loaded AlbumLite.
                if (libraryalbum == null && id != null)
                    reusealbums.TryGetValue(id.Value, out reused!);

                list.Add(new AlbumBrowserItem(album, libraryalbum, reused, GetPrimarySortKey, _sortEnv));
            }

            // Unclaimed library albums follow in quality order; with IncludeHidden set no
            // duplicate or source-id check runs, so every remaining album is appended.
            foreach (var album in libraryset.InQualityOrder())
            {
                var libraryalbum = album;

                if (!_spec.IncludeHidden)
                {
                    var hiddenByDuplicate = libraryalbum?.DuplicateOf != null && Accepts(libraryalbum?.DuplicateOf!);
                    if (hiddenByDuplicate)
                    {
                        libraryalbum = libraryalbum?.DuplicateOf;
                    }

                    if (!_spec.DisableEquivalenceBasedDuplicateHandling)
                    {
                        if (libraryalbum != null && !consumedset.Add(libraryalbum))
                            continue;

                        if (libraryalbum.SourceIds.Any(x => visitedsourceids.Contains(x)))
                            continue;
                    }
                }

                foreach (var item in libraryalbum.SourceIds)
                    visitedsourceids.Add(item);

                list.Add(new AlbumBrowserItem(libraryalbum, GetPrimarySortKey, _sortEnv));
            }

            // Streaming and library rows are sorted together by the spec's ordering, so the
            // streaming service's own order is not kept.
            list.Sort(ordering);

            _items.Replace(list);
        }
    }

    public Api.AlbumBrowserFilterInfo FilterInfo => _filterinfo;

    private bool Accepts(LibraryAlbum album)
    {
        // With no work there is no filter, and then no album is accepted.
        return _libraryfilter!=null && _libraryfilter.Accepts(album);
    }

    private bool AcceptsUnfiltered(LibraryAlbum album)
    {
        // Albums without references never enter the unfiltered set.
        return _libraryunfilteredfilter!=null && album.HasReferences && _libraryunfilteredfilter.Accepts(album);
    }

    public bool ShouldUpdate(long elapsedms)
    {
        return true;
    }

    public void Rebuild()
    {
        var timer = Stopwatch.StartNew();

        // Both sets are refilled from a full scan of library albums, so nothing from earlier
        // incremental updates carries over.
        _libraryalbums.Clear();
        _libraryunfiltered.Clear();

        if (_librarywork != null)
        {
            foreach (var album in _library.Albums)
            {
                if (AcceptsUnfiltered(album))
                    _libraryunfiltered.Add(album);

                if (Accepts(album))
                    _libraryalbums.Add(album);
            }
        }

        Log.WriteTrace($"[work/albums] Rebuild() took {timer.ElapsedMilliseconds}ms");
        timer.Restart();

        Compute();
        Log.WriteTrace($"[work/albums] Compute() took {timer.ElapsedMilliseconds}ms");
        timer.Restart();
    }

    public void NotifyBeginUpdate(object obj)
    {
        // Only library albums are queued; other updated objects are ignored.
        if (obj is not LibraryAlbum trackalbum)
            return;

        _dirtylibraryalbums.Add(trackalbum);
    }

    public void NotifyEndUpdates()
    {
        if (_isdisposed)
        {
            return;
        }

        try
        {
            // With nothing queued, even albums that lost their references stay in the set until
            // the next batch.
            if (_dirtylibraryalbums.Count == 0)
                return;

            var changed = false;

            var removed = new List<LibraryAlbum>();

            var expired = new List<LibraryAlbum>();

            foreach (var album in _libraryalbums)
            {
                // Albums whose references are gone are collected first and removed afterwards,
                // because the set cannot be changed while it is being enumerated.
                if (!album.HasReferences)
                    expired.Add(album);
            }

            if (expired.Count > 0)
            {
                foreach (var album in expired)
                {
                    _libraryalbums.Remove(album);
                }
                changed = true;
            }

            foreach (var album in _dirtylibraryalbums)
            {
                if (AcceptsUnfiltered(album))
                {
                    if (_libraryunfiltered.Add(album))
                        changed = true;
                }
                else
                {
                    if (_libraryunfiltered.Remove(album))
                        changed = true;
                }

                // Each queued album is reclassified in both sets; the Add and Remove results mark
                // a change only when membership actually moved.
                var accepted = Accepts(album);

                if (accepted && _libraryalbums.Add(album))
                    changed = true;

                if (!accepted && _libraryalbums.Remove(album))
                    changed = true;
            }

            // Compute runs at most once per batch of notifications, and not at all when membership
            // is unchanged.
            if (changed)
            {
                var timer = Stopwatch.StartNew();
                Compute();
                Log.WriteTrace($"[work/albums] Compute() took {timer.ElapsedMilliseconds}ms");
                timer.Restart();
            }
        }
        finally
        {
            // Cleared even on early return or exception, so a failed batch is not replayed with
            // the next one.
            _dirtylibraryalbums.Clear();
        }
    }

    public event Action<IQuery> Canceled;

    public void OnChanged()
    {
        WriteBarrier();
        FireEvent<Action<Api.WorkAlbumsBrowser>>(ChangedEvent, h => h(this));
    }

    public event Action<Api.WorkAlbumsBrowser> Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    public void Discard()
    {
        Dispose();
    }

    public void Dispose()
    {
        // Runs on the object's thread so it is ordered after queued loads; a second call does
        // nothing, and Canceled fires at most once.
        Post(() =>
        {
            if (_isdisposed)
                return;

            _isdisposed = true;

            if (Canceled!=null)
                Canceled(this);
        });
    }
}
