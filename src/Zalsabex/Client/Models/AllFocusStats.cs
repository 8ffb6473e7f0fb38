/*
 * Keeps one shared, reference-counted snapshot of library statistics for each kind (work, track,
 * album) and turns it into histogram lists for display. Callers pair Load and Unload; only the
 * first Load sends a broker query. Each answer passes a sequence check before it replaces, and
 * disposes, the previous snapshot. A new snapshot, or a Changed event from it, reruns the
 * subclass's _Compute, which rebuilds its lists and peak counts, then bumps Seq and raises change
 * notifications. Each subclass is a lazily created singleton bound to RootBase.Instance, and a
 * show-hidden toggle forces a fresh query while anyone still holds a load.
 */
using Base;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// T is the snapshot type: it must be disposable and raise Changed. The base owns the current
    /// snapshot in Stats and disposes it whenever it is replaced or released.
    /// </summary>
    public abstract class AllFocusStats<T> where T : IDisposable, IChanged<T>
    {
        /// <summary>
        /// Set by Dispose so that a query answer arriving afterwards is disposed instead of kept;
        /// only Unload bringing the load count to zero clears it again.
        /// </summary>
        bool        _disposed;
        /// <summary>
        /// Number of Load calls minus Unload calls. A query starts only on the step from 0 to 1, or
        /// when forced while the count is above zero.
        /// </summary>
        int         _needsload  = 0;
        /// <summary>
        /// Bumped for each query and on the final Unload; a callback whose captured number no
        /// longer matches is stale. Example: Refresh starts query 3 while query 2 is still pending;
        /// when 2 answers, 3 != 2, so its value is disposed and ignored.
        /// </summary>
        int         _queryseq   = 0;

        protected RootBase _root;

        public T Stats { get; private set; }

        protected abstract void _Query(ResultCallback<T> cb);
        protected abstract void _Compute();

        public AllFocusStats(RootBase root)
        {
            _root = root;

            // A show-hidden change reruns Init, which requeries only while loaded; the track and
            // album queries pass ShowHidden to the broker.
            root.ShowHiddenChanged += ev_show_hidden_changed;

            // At construction the load count is still 0, so this call sends no query.
            Init();
        }

        void ev_show_hidden_changed()
        {
            Init();
        }

        void Init()
        {
            if (_needsload > 0)
            {
                Load(true);
            }
        }

        /// <summary>
        /// True whenever the load count is nonzero, so it turns true as soon as Load is called,
        /// before any answer arrives; Stats may still be empty then.
        /// </summary>
        public bool IsLoaded
        {
            get { return _needsload != 0;  }
        }

        /// <summary>
        /// Each Load must be balanced by one Unload. Only the call that raises the count to 1
        /// queries; later calls just add a reference and notify.
        /// </summary>
        public void Load()
        {
            _needsload++;

            Load(false);

            RootBase.Instance.NotifyChanged(this);
        }

        /// <summary>
        /// With force false this queries only for the first reference; Init and Refresh pass true
        /// to requery while a snapshot is already held.
        /// </summary>
        void Load(bool force)
        {
            if (!force && _needsload != 1)
            {
                return;
            }

            // Captured by the callback below so that only the answer to the most recent query is
            // kept.
            int queryseq = ++_queryseq;

            _Query(
                res =>
                {
                    // A newer query or a final Unload has moved the sequence on; the result is
                    // disposed here because nothing else will own it.
                    if (_queryseq != queryseq)
                    {
                        if(res.IsSuccess)
                            res.Value.Dispose();
                        return;
                    }

                    if (_disposed)
                    {
                        if (res.IsSuccess)
                            res.Value.Dispose();
                        return;
                    }
                    
                    // On failure the error is logged and Dispose drops the current snapshot, so
                    // Stats is left empty.
                    if (!res.IsSuccess)
                    {
                        Debug.WriteError(@"allstatsfocus returned error: {0}", res.Status);

                        Dispose();
                        return;
                    }

                    // The previous snapshot is disposed before the new one is taken over.
                    CleanStats();

                    if (res.IsSuccess)
                    {
                        Stats = res.Value;
                        // Lists are computed before the Changed subscription and the Loaded event,
                        // so Loaded handlers see filled lists.
                        _ComputeStats();

                        Stats.Changed += ev_changed;
                        if (Loaded != null)
                            Loaded();
                    }
                    
                });
        }

        /// <summary>
        /// Releases one reference. At zero the sequence is bumped so any in-flight answer is
        /// dropped, the snapshot is disposed, and _disposed is reset afterwards so a later Load can
        /// accept answers again. Notifies on every call, not only at zero.
        /// </summary>
        public void Unload()
        {
            _needsload--;
            if (_needsload == 0)
            {
                _queryseq++;

                Dispose();

                _disposed = false;
            }

            RootBase.Instance.NotifyChanged(this);
        }

        public void Dispose()
        {
            _disposed = true;

            CleanStats();
        }

        /// <summary>
        /// Disposes and drops the current snapshot; does nothing when none is held.
        /// </summary>
        void CleanStats()
        {
            if (Stats != null)
            {
                Stats.Dispose();
                Stats = default(T);
            }
        }

        public event Action Loaded;

        /// <summary>
        /// The snapshot raised Changed (the parameter is unused); the lists are recomputed from it
        /// in place.
        /// </summary>
        void ev_changed(T qi)
        {
            _ComputeStats();
        }

        /// <summary>
        /// Shared by the arrival of a new snapshot and by every later change to it. Does nothing
        /// while Stats is empty.
        /// </summary>
        void _ComputeStats()
        {
            if (Stats == null)
                return;

            _Compute();

            // Takes the next value of a counter shared by all instances with the same T, since a
            // static field in a generic class exists once per closed type; Seq changes whenever
            // the lists are recomputed.
            _changeseq = ++__changeseq;

            RootBase.Instance.NotifyChanged(this);

            if (Changed != null)
                Changed.Invoke();
        }

        public event Action Changed;
        static int __changeseq;
        int _changeseq;
        public long Seq { get { return _changeseq;  } }

        /// <summary>
        /// Requeries at once while at least one Load is outstanding; does nothing when unloaded.
        /// </summary>
        public void Refresh()
        {
            if (_needsload > 0)
            {
                Load(true);
            }
        }
    }

    /// <summary>
    /// Singleton statistics for works, exposing periods as a sorted histogram.
    /// </summary>
    public class AllWorkFocusStats : AllFocusStats<WorkQueryInfo>
    {
        static AllWorkFocusStats __instance;

        /// <summary>
        /// Created on first access with RootBase.Instance; the constructor is private, so this is
        /// the only way to get one.
        /// </summary>
        public static AllWorkFocusStats Instance
        {
            get
            {
                if (__instance == null)
                {
                    __instance = new AllWorkFocusStats(RootBase.Instance);
                }
                return __instance;
            }
        }

        List<HistogramItem> _periods = new List<HistogramItem>();
        /// <summary>
        /// Largest period count seen, never below 1.
        /// </summary>
        int   _peak_period_count;

        AllWorkFocusStats(RootBase root)
            : base(root)
        {
        }

        /// <summary>
        /// Asks the broker for work statistics for the current profile, with the user's language
        /// preferences and UI language.
        /// </summary>
        protected override void _Query(ResultCallback<WorkQueryInfo> cb)
        {
            _root.Broker.Library.GetWorkQueryInfo(
              _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, 
              new WorkQueryCriteria {
                  LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences, 
                  UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag }, 
              cb );
        }

        /// <summary>
        /// Rebuilds Periods from the snapshot. Example: A count 5, B count 5 with priority, C count
        /// 0 gives B at Index 0, then A at Index 1; C is dropped because its count is zero.
        /// </summary>
        protected override void _Compute()
        {
            _periods.Clear();
            // Starts at 1 so the peak stays at least 1 when there are no periods or all counts are
            // zero.
            _peak_period_count = 1;

            int i = 0;

            foreach (HistogramItem<string> d in Stats.Periods)
            {
                // Both counts take the same source count here.
                _periods.Add(new HistogramItem()
                                 {
                                     Value = d.Value, 
                                     LibraryCount = d.Count, 
                                     FocusCount = d.Count,
                                     IsPriority = d.IsPriority
                                 });
                _peak_period_count = Math.Max(_peak_period_count, d.Count);
            }

            // Keeps nonzero counts, orders by count descending, then priority items first (true
            // sorts above false when descending), then by value.
            _periods = _periods.Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount).ThenByDescending(hi => hi.IsPriority).ThenBy(hi => hi.Value).ToList();

            i = 0;
            // Index records the position in the sorted list, so it must be assigned after sorting.
            foreach (HistogramItem hi in _periods)
            {
                hi.Index = i++;
            }
        }

        public int PeakPeriodCount { get { return _peak_period_count; } }

        public List<HistogramItem> Periods { get { return _periods; } }
    }

    /// <summary>
    /// Singleton statistics for tracks: loudness, year and top-level genre histograms, each with
    /// its peak count.
    /// </summary>
    public class AllTrackFocusStats : AllFocusStats<TrackQueryInfo>
    {
        static AllTrackFocusStats __instance;

        public static AllTrackFocusStats Instance
        {
            get
            {
                if (__instance == null)
                {
                    __instance = new AllTrackFocusStats(RootBase.Instance);
                }
                return __instance;
            }
        }

        List<HistogramItem> _loudnessranges = new List<HistogramItem>();
        List<HistogramItem> _years = new List<HistogramItem>();
        List<HistogramItem> _genres = new List<HistogramItem>();
        int   _peak_loudnessrange_count;
        int   _peak_year_count;
        int   _peak_genre_count;

        AllTrackFocusStats(RootBase root)
            : base(root)
        {
        }

        /// <summary>
        /// Includes hidden tracks only when ShowHidden is on, which is why a show-hidden change
        /// triggers a requery.
        /// </summary>
        protected override void _Query(ResultCallback<TrackQueryInfo> cb)
        {
            _root.Broker.Library.GetTrackQueryInfo(
              _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
              new TrackQueryCriteria{IncludeHidden = RootBase.Instance.ShowHidden},
              cb
              );
        }

        protected override void _Compute()
        {
            _loudnessranges.Clear();

            int i;
            // Always 20 loudness buckets, values 0 to 19, created fresh on each compute.
            for (i = 0; i <= 19; i++ )
            {
                _loudnessranges.Add(new HistogramItem { Value = i });
            }

            if (Stats.LoudnessRange.Count == 0)
            {
                _peak_loudnessrange_count = 1;
            }
            else
            {
                _peak_loudnessrange_count = 1;
                foreach (HistogramItem<double> d in Stats.LoudnessRange)
                {
                    // Each value is floored and clamped into 0–19. Example: 7.8 goes to bucket 7,
                    // -2.3 floors to -3 and goes to 0, 25 goes to 19. The peak is taken over the
                    // running bucket totals.
                    var li = _loudnessranges[Math.Max(0, Math.Min(19, (int)Math.Floor(d.Value)))];
                    li.LibraryCount += d.Count;
                    _peak_loudnessrange_count = Math.Max(_peak_loudnessrange_count, li.LibraryCount);
                }
            }

            // Start from the extremes so the first year sets both bounds.
            int min_year_value = Int32.MaxValue;
            int max_year_value = Int32.MinValue;

            if (Stats.Years.Count == 0)
            {
                _years.Clear();
                min_year_value = -1;
                max_year_value = -1;
                _peak_year_count = 1;
            }
            else
            {
                _peak_year_count = 1;
                foreach (HistogramItem<int> d in Stats.Years)
                {
                    _peak_year_count = Math.Max(_peak_year_count, d.Count);
                    // The lower bound is never below 1901 and the upper bound never above next
                    // year. Example: years 1850, 1995 and 2010 give min 1901 and max 2010. The
                    // peak counts every entry, including ones outside that window.
                    min_year_value = Math.Max(1901, Math.Min(min_year_value, d.Value));
                    max_year_value = Math.Min(DateTime.Now.Year+1, Math.Max(max_year_value, d.Value));
                }

                // A window of at most one year (max - min <= 1) yields an empty year histogram.
                if (min_year_value == Int32.MaxValue || max_year_value == Int32.MinValue || max_year_value - min_year_value <= 1)
                {
                    _years.Clear();
                    _peak_year_count = 1;
                }
                else
                {
                    _years.Clear();
                    // Narrow windows are widened backwards to 31 years. Example: 2000 to 2010
                    // becomes 1980 to 2010; the widened start may fall below 1901, giving extra
                    // empty buckets.
                    if(max_year_value - min_year_value < 30)
                    {
                        min_year_value = max_year_value - 30;
                    }
                    for (i=min_year_value; i<=max_year_value; i++)
                    {
                        _years.Add(new HistogramItem { Value = i });
                    }

                    foreach (HistogramItem<int> d in Stats.Years)
                    {
                        if (d.Value < 1901)
                        {
                            continue;
                        }
                        if (d.Value > DateTime.Now.Year + 1)
                        {
                            continue;
                        }
                        // Years outside the window were skipped above, so the index d.Value -
                        // min_year_value falls within the list. Example: with min 1901, 1995 goes
                        // to index 94. This assigns rather than adds, so a repeated year keeps its
                        // last count.
                        _years[d.Value - min_year_value].LibraryCount = d.Count;
                    }
                }
            }

            _genres.Clear();
            _peak_genre_count = 1;
            i = 0;

            // Same pattern as the work periods: copy, drop zero counts, sort, index; ties on count
            // and priority are ordered by genre name.
            foreach (HistogramItem<GenreLite> d in Stats.ToplevelGenres)
            {
                _genres.Add(new HistogramItem()
                                {
                                    Value = d.Value,
                                    LibraryCount = d.Count,
                                    FocusCount = d.Count,
                                    IsPriority = d.IsPriority
                                });
                _peak_genre_count = Math.Max(_peak_genre_count, d.Count);

            }

            _genres =
                _genres.Where(hi => hi.FocusCount > 0)
                       .OrderByDescending(hi => hi.FocusCount)
                       .ThenByDescending(hi => hi.IsPriority)
                       .ThenBy(hi => ((GenreLite) hi.Value).Name)
                       .ToList();

            i = 0;
            foreach (HistogramItem hi in _genres)
            {
                hi.Index = i++;
            }
        }

        /// <summary>
        /// Every peak is at least 1, including for empty lists.
        /// </summary>
        public int PeakLoudnessRangeCount { get { return _peak_loudnessrange_count; } }
        public List<HistogramItem> LoudnessRanges { get { return _loudnessranges; } }

        public int PeakYearCount { get { return _peak_year_count; } }
        public List<HistogramItem> Years { get { return _years; } }

        public int PeakGenreCount { get { return _peak_genre_count; } }
        public List<HistogramItem> Genres { get { return _genres; } }
    }

    /// <summary>
    /// Album counterpart of the track statistics; the computation is the same and only the query
    /// differs.
    /// </summary>
    public class AllAlbumFocusStats : AllFocusStats<AlbumQueryInfo>
    {
        static AllAlbumFocusStats __instance;

        public static AllAlbumFocusStats Instance
        {
            get
            {
                if (__instance == null)
                {
                    __instance = new AllAlbumFocusStats(RootBase.Instance);
                }
                return __instance;
            }
        }

        List<HistogramItem> _loudnessranges = new List<HistogramItem>();
        List<HistogramItem> _years = new List<HistogramItem>();
        List<HistogramItem> _genres = new List<HistogramItem>();
        int   _peak_loudnessrange_count;
        int   _peak_year_count;
        int   _peak_genre_count;

        AllAlbumFocusStats(RootBase root)
            : base(root)
        {
        }

        protected override void _Query(ResultCallback<AlbumQueryInfo> cb)
        {
            // Unlike the track query, this also passes language preferences.
            _root.Broker.Library.GetAlbumQueryInfo(
              _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
              new AlbumQueryCriteria { IncludeHidden = RootBase.Instance.ShowHidden, LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences },
              cb
              );
        }

        protected override void _Compute()
        {
            _loudnessranges.Clear();

            int i;
            for (i = 0; i <= 19; i++ )
            {
                _loudnessranges.Add(new HistogramItem { Value = i });
            }

            if (Stats.LoudnessRange.Count == 0)
            {
                _peak_loudnessrange_count = 1;
            }
            else
            {
                _peak_loudnessrange_count = 1;
                foreach (HistogramItem<double> d in Stats.LoudnessRange)
                {
                    // Same 0–19 flooring and clamping as the track loudness buckets; values in one
                    // bucket add up.
                    var li = _loudnessranges[Math.Max(0, Math.Min(19, (int)Math.Floor(d.Value)))];
                    li.LibraryCount += d.Count;
                    _peak_loudnessrange_count = Math.Max(_peak_loudnessrange_count, li.LibraryCount);
                }
            }

            int min_year_value = Int32.MaxValue;
            int max_year_value = Int32.MinValue;

            if (Stats.Years.Count == 0)
            {
                min_year_value = -1;
                max_year_value = -1;
                _years.Clear();
                _peak_year_count = 1;
            }
            else
            {
                _peak_year_count = 1;
                foreach (HistogramItem<int> d in Stats.Years)
                {
                    _peak_year_count = Math.Max(_peak_year_count, d.Count);
                    min_year_value = Math.Max(1901, Math.Min(min_year_value, d.Value));
                    max_year_value = Math.Min(DateTime.Now.Year+1, Math.Max(max_year_value, d.Value));
                }

                // Same year window rules as the track statistics: lower bound at least 1901, upper
                // bound at most next year, windows of at most one year left empty.
                if (min_year_value == Int32.MaxValue || max_year_value == Int32.MinValue || max_year_value - min_year_value <= 1)
                {
                    _years.Clear();
                    _peak_year_count = 1;
                }
                else
                {
                    _years.Clear();
                    if(max_year_value - min_year_value < 30)
                    {
                        min_year_value = max_year_value - 30;
                    }
                    for (i=min_year_value; i<=max_year_value; i++)
                    {
                        _years.Add(new HistogramItem { Value = i });
                    }

                    foreach (HistogramItem<int> d in Stats.Years)
                    {
                        if (d.Value < 1901)
                        {
                            continue;
                        }
                        if (d.Value > DateTime.Now.Year + 1)
                        {
                            continue;
                        }
                        // Indexes are in range for the same reason as in the track version.
                        _years[d.Value - min_year_value].LibraryCount = d.Count;
                    }
                }
            }

            _genres.Clear();
            _peak_genre_count = 1;
            i = 0;

            foreach (HistogramItem<GenreLite> d in Stats.ToplevelGenres)
            {
                _genres.Add(new HistogramItem()
                                {
                                    Value = d.Value,
                                    LibraryCount = d.Count,
                                    FocusCount = d.Count,
                                    IsPriority = d.IsPriority
                                });
                _peak_genre_count = Math.Max(_peak_genre_count, d.Count);

            }

            // Sorted and indexed like the track genres.
            _genres =
                _genres.Where(hi => hi.FocusCount > 0)
                       .OrderByDescending(hi => hi.FocusCount)
                       .ThenByDescending(hi => hi.IsPriority)
                       .ThenBy(hi => ((GenreLite) hi.Value).Name)
                       .ToList();

            i = 0;
            foreach (HistogramItem hi in _genres)
            {
                hi.Index = i++;
            }
        }

        public int PeakLoudnessRangeCount { get { return _peak_loudnessrange_count; } }
        public List<HistogramItem> LoudnessRanges { get { return _loudnessranges; } }

        public int PeakYearCount { get { return _peak_year_count; } }
        public List<HistogramItem> Years { get { return _years; } }

        public int PeakGenreCount { get { return _peak_genre_count; } }
        public List<HistogramItem> Genres { get { return _genres; } }
    }
}
