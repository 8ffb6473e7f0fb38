/*
 * Keeps a sorted list of one performer's works, merging streaming browse results with local
 * library works that pass a filter. The constructor calls Rebuild, which scans every library work
 * into a spec-filtered set and an unfiltered set. Compute then rebuilds _items and the filter info
 * and raises Changed. Library changes are queued by NotifyBeginUpdate and applied in
 * NotifyEndUpdates, which recomputes only when a set changed. Load and Dispose do their work
 * inside Post callbacks, and Dispose sets the flag that makes later Load calls report Canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.BrowseService;
using WorkBrowserSpec = Zalsabex.Broker.Api.WorkBrowserSpec;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music;

public class PerformerWorksBrowser : SharedObject<PerformerWorksBrowser, MediaThread>, Zalsabex.Broker.Api.PerformerWorksBrowser, IQuery
{
    private static readonly HashSet<LibraryWork> EmptyLibraryWorkSet = new HashSet<LibraryWork>();



    private readonly Api.Profile _profile;
    private readonly Library _library;
    /// <summary>
    /// Set only when the browse result has at least one group; otherwise it stays null and Compute
    /// lists library works alone.
    /// </summary>
    private readonly GroupedBrowser _streamingbrowser;
    private readonly WorkFilterInfo _streamingfilterinfo;
    private readonly LibraryPerformer _libraryperformer;



    private readonly WorkBrowserSpec _spec;
    private readonly SharedList<Zalsabex.Broker.Api.WorkBrowserItem> _items = new SharedList<Zalsabex.Broker.Api.WorkBrowserItem>();
    private readonly WorkBrowserLibraryFilter _libraryfilter;
    private readonly WorkBrowserLibraryFilter _libraryunfilteredfilter;
    /// <summary>
    /// Works reported changed since the last NotifyEndUpdates; the list is cleared after each batch
    /// is processed.
    /// </summary>
    private List<LibraryWork> _dirtylibraryworks = new List<LibraryWork>();
    /// <summary>
    /// Library works accepted by the spec's filter.
    /// </summary>
    private HashSet<LibraryWork> _libraryworks = new HashSet<LibraryWork>();
    /// <summary>
    /// Library works that have references and pass a filter built from a default spec; this set
    /// feeds the filter info.
    /// </summary>
    private readonly HashSet<LibraryWork> _libraryunfiltered = new HashSet<LibraryWork>();
    private bool _isdisposed;
    private WorkBrowserFilterInfo _filterinfo;



    public PerformerWorksBrowser(Api.Profile profile, Library library, WorkBrowserSpec spec, LibraryPerformer libraryperformer, GroupedBrowser streamingbrowser, WorkFilterInfo streamingfilterinfo)
    {
        _profile = profile;
        _library = library;
        _spec = spec;
        _libraryperformer = libraryperformer;
        if (streamingbrowser != null && streamingbrowser.groups.Length > 0)
        {
            _streamingbrowser = streamingbrowser;
            _streamingfilterinfo = streamingfilterinfo;
        }

        // Without a library performer no filters are built, so Accepts and AcceptsUnfiltered both
        // return false and the library sets stay empty.
        if (_libraryperformer != null)
        {
            _libraryfilter = new WorkBrowserLibraryFilter(library, profile, spec, _libraryperformer);
            _libraryunfilteredfilter = new WorkBrowserLibraryFilter(library, profile, new WorkBrowserSpec(), _libraryperformer);
        }

        Rebuild();
    }



    public DataList<Zalsabex.Broker.Api.WorkBrowserItem> Items
    {
        get { return _items; }
    }

    public void Load(int offset, int count, ResultCallback cb_result)
    {
        Post(async clientcx =>
        {
            if (_isdisposed)
            {
                clientcx.Post(() => cb_result(Status.Canceled));
                return;
            }

            // Cutoff passed to the metadata cache lookup: now minus four hours.
            var max_age = DateTime.UtcNow - TimeSpan.FromHours(4);

            var copy_offset = offset;
            var copy_count = count;
            // Snapshot of the items taken before the await, so a Compute running meanwhile does
            // not change the list being loaded.
            var copy_items = _items.Select(x => (WorkBrowserItem)x).ToList();

            var result = await BrowserHelpers.Load(copy_offset, copy_count,
              copy_items,
              ids => _library.LoadBrowserWorks(ids),
              workid => _library.State.Metadata.GetCachedWorkLite(workid, max_age));

            clientcx.Post(() => cb_result(result));
        });
    }



    private void Compute()
    {
        // With neither source present it returns before clearing items or raising Changed.
        if (_streamingbrowser == null && _libraryperformer == null)
        {
            return;
        }

        this.WriteBarrier(false);



        _items.Clear();

        var ordering = WorkOrderingFactory.Create(_spec);
        var GetPrimarySortKey = WorkOrderingFactory.GetPrimarySortKey(_spec);

        // Library-only path: an empty set replaces nothing, so _items stays as cleared above.
        Action<HashSet<LibraryWork>, string> add_works = (set, name) =>
        {
            if (set.Count > 0)
            {
                var ret = new List<WorkBrowserItem>(set.Select(x => new WorkBrowserItem(x, GetPrimarySortKey)));
                ret.Sort(ordering);
               _items.Replace(ret);
            }
        };

        if (_streamingbrowser != null)
        {
            // Copy of the library works. Each streaming item that resolves to a library work
            // removes that work, so only library-only works are appended and none appears twice.
            // For example, library {A, B} and streaming A, C give streaming A linked to A, C, and
            // library B.
            var leftover = _libraryworks.ToSet();
            var ret = new List<WorkBrowserItem>();
            Action<BrowserGroup, HashSet<LibraryWork>> addgroup = (childset, set) =>
            {

                foreach (Zalsabex.ServiceProxies.BrowseService.WorkBrowserItem item in childset.items)
                {
                    // The streaming item is listed even when no library work matches; the library
                    // work is then null.
                    long lvid = TinySooid.Get(new Sooid(item.workId));
                    var work = _library.GetWorkById(lvid, true, false);
                    if (work != null)
                    {
                        set.Remove(work);
                    }
                    ret.Add(new WorkBrowserItem(item, work, null, GetPrimarySortKey));
                }
            };
            foreach (var childset in _streamingbrowser.groups)
            {
                addgroup(childset, leftover);
            }
            ret.AddRange(leftover.Select(x => new WorkBrowserItem(x, GetPrimarySortKey)));
            ret.Sort(ordering);
            _items.Replace(ret);
        }
        else
        {
            add_works(_libraryworks, null);
        }

        // Also drops streaming items that were matched to a library work.
        if (_spec.Filter.ExcludeInLibrary)
        {
            _items.RemoveAll(x => ((WorkBrowserItem)x).LibraryWork != null);
        }

        // Built from the final item list, after exclusion.
        _filterinfo = new WorkBrowserFilterInfo(_library, _libraryfilter, _libraryworks.Count > 0, _profile, _streamingfilterinfo, _items.Select(x => (WorkBrowserItem)x).ToList(), _libraryunfiltered, null);

        OnChanged();
    }





    public Api.WorkBrowserFilterInfo FilterInfo
    {
        get { return _filterinfo; }
    }




    private bool Accepts(LibraryWork work)
    {
        return _libraryfilter != null ? _libraryfilter.Accepts(work) : false;
    }



    private bool AcceptsUnfiltered(LibraryWork work)
    {
        // Besides passing the unfiltered filter, the work must have references.
        return _libraryunfilteredfilter != null ? work.HasReferences && _libraryunfilteredfilter.Accepts(work) : false;
    }



    public bool ShouldUpdate(long elapsedms)
    {
        return true;
    }


    /// <summary>
    /// Adds every accepting library work to the two sets, then computes the list; both steps are
    /// timed in trace logs.
    /// </summary>
    public void Rebuild()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();

        if (_libraryperformer != null)
        {
            foreach (var work in _library.Works)
            {
                bool unfiltered = AcceptsUnfiltered(work);
                if (unfiltered)
                {
                    _libraryunfiltered.Add(work);
                }

                bool accepts = Accepts(work);
                if (accepts)
                {
                    _libraryworks.Add(work);
                }
            }
        }

        Log.WriteTrace($"[performer/works] Rebuild() took {sw.ElapsedMilliseconds}ms");
        sw.Restart();

        Compute();

        Log.WriteTrace($"[performer/works] Compute() took {sw.ElapsedMilliseconds}ms");
        sw.Restart();
    }


    public void NotifyBeginUpdate(object obj)
    {
        if (_libraryperformer == null)
            return;

        // Only LibraryWork objects are queued; anything else is ignored.
        var album = obj as LibraryWork;
        if (album == null)
            return;

        _dirtylibraryworks.Add(album);
    }

    public void NotifyEndUpdates()
    {
        if (_isdisposed)
        {
            return;
        }

        if (_libraryperformer == null)
            return;

        try
        {

            var dirty = false;
            // Unfiltered changes count only when membership actually changes. Any accepted work
            // sets dirty even if already present, so an update to a listed work still rebuilds the
            // list.
            foreach (var work in _dirtylibraryworks)
            {
                bool unfiltered = AcceptsUnfiltered(work);
                if (unfiltered)
                {
                    if (_libraryunfiltered.Add(work))
                    {
                        dirty = true;
                    }
                }
                else
                {
                    if (_libraryunfiltered.Remove(work))
                    {
                        dirty = true;
                    }
                }

                bool accepts = Accepts(work);
                if (accepts)
                {
                    _libraryworks.Add(work);
                    dirty = true;
                }

                if (!accepts)
                {
                    if (_libraryworks.Remove(work))
                    {
                        dirty = true;
                    }
                }
            }

            if (dirty)
            {
                Compute();
            }
        }
        finally
        {
            // Runs even if Compute throws, so the next batch starts empty.
            _dirtylibraryworks.Clear();
        }
    }



    public event Action<IQuery> Canceled;

    private static Event<Action<Zalsabex.Broker.Api.PerformerWorksBrowser>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PerformerWorksBrowser>>();

    public void OnChanged()
    {
        WriteBarrier(false);

        FireEvent(ChangedEvent, h => h(this));
    }

    public event Action<Zalsabex.Broker.Api.PerformerWorksBrowser> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }



    public void Discard()
    {
        Dispose();
    }

    public void Dispose()
    {
        // The flag makes repeated calls harmless; Canceled is raised only by the first call that
        // runs.
        this.Post(() =>
        {
            if (_isdisposed)
            {
                return;
            }
            _isdisposed = true;

            if (Canceled != null)
            {
                Canceled(this);
            }
        });
    }
}
