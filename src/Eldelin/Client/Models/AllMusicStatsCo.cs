/*
 * Turns performer query statistics into ranked histogram lists: genres for main performers, and
 * periods plus genres for composers. It also holds a generic base that loads such statistics
 * asynchronously. FocusStats<T> runs _Query, throws away results from superseded or disposed
 * queries, and waits for the whole statistics through _ConnectWholeLoaded when they are not ready.
 * It then runs _Compute, notifies the root and replays callers queued by DoGetWork. Load and
 * Unload are reference-counted through _needsload, and the last Unload disposes the stats while
 * still allowing a later reload. BuildIntersection merges a whole and a part histogram into
 * HistogramItems that carry both focus and library counts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Eldelin.Client.Models;
using Zalsabex.Broker.Api.Extensions;
using Eldelin;
using Zalsabex.Client.Models;

namespace Eldelin.Client.Models
{
    public class AllPerformerFocusStats : AllFocusStats<PerformerQueryInfo>
    {
        /// <summary>
        /// Created on the first read of Instance with RootBase.Instance as its root, and then
        /// reused for every later read.
        /// </summary>
        private static AllPerformerFocusStats __instance;

        public static AllPerformerFocusStats Instance
        {
            get
            {
                if (__instance == null)
                {
                    __instance = new AllPerformerFocusStats(RootBase.Instance);
                }
                return __instance;
            }
        }

        private List<HistogramItem> _genres = new List<HistogramItem>();
        private int _peak_genre_count;

        protected AllPerformerFocusStats(RootBase root)
            : base(root)
        {
        }

        protected override void _Query(Base.ResultCallback<PerformerQueryInfo> cb)
        {
            // Asks the library for performer info limited to main performers for the current
            // profile, passing the localization preferences and the current UI language tag; the
            // result reaches the base through cb.
            _root.Broker.Library
                .GetPerformerQueryInfo(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                    new PerformerQueryCriteria
                    {
                        RequireIsMainPerformer = true,
                        LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
                        UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag,
                    }, cb);
        }

        protected override void _Compute()
        {
            _genres.Clear();
            // The peak restarts at 1 rather than 0, so it stays 1 even when every genre count is
            // zero or there are no genres at all.
            _peak_genre_count = 1;
            int i = 0;
            foreach (var s in Stats.ToplevelGenres)
            {
                _genres.Add(new Client.Models.HistogramItem
                {
                    Value = s.Value,
                    FocusCount = s.Count,
                    LibraryCount = s.Count,
                    IsPriority = s.IsPriority
                });
                // The peak covers every genre, including the ones the filter below drops, but
                // those have counts of 0 or less and cannot raise it above 1.
                _peak_genre_count = Math.Max(_peak_genre_count, s.Count);
            }
            // FocusCount is set from the count when items are built here; this filter keeps only
            // items whose FocusCount is above 0.
            _genres = _genres.Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount).ThenByDescending(hi => hi.IsPriority).ThenBy(hi => ((GenreLite)hi.Value).Name).ToList();
            // Index is the rank after sorting. For counts 3, 7 and 7 where only the second 7 is a
            // priority, the priority 7 gets 0, the other 7 gets 1 and the 3 gets 2. The name
            // tie-break casts every Value to GenreLite.
            i = 0; foreach (var _g in _genres) { _g.Index = i++; }
        }

        public int PeakGenreCount => _peak_genre_count;
        public List<HistogramItem> Genres => _genres;

    }


    public class AllComposerFocusStats : AllFocusStats<PerformerQueryInfo>
    {
        private static AllComposerFocusStats __instance;

        public static AllComposerFocusStats Instance
        {
            get
            {
                if (__instance == null)
                {
                    __instance = new AllComposerFocusStats(RootBase.Instance);
                }
                return __instance;
            }
        }

        private List<HistogramItem> _periods = new List<HistogramItem>();
        private List<HistogramItem> _genres = new List<HistogramItem>();
        private int _peak_period_count;
        private int _peak_genre_count;

        private AllComposerFocusStats(RootBase root)
            : base(root)
        {
        }

        protected override void _Query(Base.ResultCallback<PerformerQueryInfo> cb)
        {
            // Same query shape as the performer stats, but it requires composers and sends no UI
            // language.
            _root.Broker.Library
                .GetPerformerQueryInfo(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                    new PerformerQueryCriteria
                    {
                        RequireIsComposer = true,
                        LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
                    }, cb);
        }

        protected override void _Compute()
        {
            _periods.Clear();
            // Periods and genres each keep their own peak, and each peak is reset to 1 before it
            // is recomputed.
            _peak_period_count = 1;

            int i = 0;

            foreach (var i_ in Stats.Periods)
            {
                _periods.Add(new HistogramItem
                {
                    Value = i_.Value,
                    FocusCount = i_.Count,
                    LibraryCount = i_.Count,
                    IsPriority = i_.IsPriority
                });
                _peak_period_count = Math.Max(_peak_period_count, i_.Count);
            }

            // Periods break their final ties by comparing Value directly rather than a name, so
            // period values must be comparable by the default comparer.
            _periods = _periods.Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount).ThenByDescending(hi => hi.IsPriority).ThenBy(hi => hi.Value).ToList();
            i = 0; foreach (var _p in _periods) { _p.Index = i++; }

            // Genres are rebuilt exactly as in AllPerformerFocusStats.
            _genres.Clear();
            _peak_genre_count = 1;
            i = 0;
            foreach (var i_ in Stats.ToplevelGenres)
            {
                _genres.Add(new HistogramItem
                {
                    Value = i_.Value,
                    FocusCount = i_.Count,
                    LibraryCount = i_.Count,
                    IsPriority = i_.IsPriority
                });
                _peak_genre_count = Math.Max(_peak_genre_count, i_.Count);
            }

            _genres = _genres.Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount).ThenByDescending(hi => hi.IsPriority).ThenBy(hi => ((GenreLite)hi.Value).Name).ToList();
            i = 0; foreach (var _g in _genres) { _g.Index = i++; }
        }

        public int PeakPeriodCount => _peak_period_count;
        public List<HistogramItem> Periods => _periods;
        public int PeakGenreCount => _peak_genre_count;
        public List<HistogramItem> Genres => _genres;

    }

}

namespace Eldelin.Client.Models
{
    /// <summary>
    /// T must be disposable and raise Changed, because this class owns and disposes query results
    /// and recomputes whenever the whole statistics change.
    /// </summary>
    public abstract class FocusStats<T> : IDisposable where T : IDisposable, IChanged<T>
    {
        protected RootBase _root;
        private bool _disposed;
        private bool _statsloading;

        /// <summary>
        /// Callbacks queued by DoGetWork. They run with true after a compute completes and with
        /// false on Dispose, and the list is cleared either way.
        /// </summary>
        private List<Action<bool>> _gets = new List<Action<bool>>();
        /// <summary>
        /// _stats is owned here and is released in CleanStats. _wholestats comes from
        /// _GetWholeStats and is never disposed by this class.
        /// </summary>
        protected T _stats;
        protected T _wholestats;

        /// <summary>
        /// Net number of Load calls minus Unload calls. Only the transition to 1 issues a query.
        /// </summary>
        private int _needsload;
        /// <summary>
        /// Each query captures the incremented value. A callback whose captured value no longer
        /// matches treats its result as stale.
        /// </summary>
        private int _queryseq;

        /// <summary>
        /// Static inside a generic class, so the counter is shared by all instances with the same
        /// T, and Seq values can be compared across them.
        /// </summary>
        private static int __changeseq;
        private int _changeseq;

        protected abstract void _Compute(Action cb);
        protected abstract bool HasCriteria();
        protected abstract void _Query(Base.ResultCallback<T> cb);
        protected abstract T _GetWholeStats();
        protected abstract void _ConnectWholeLoaded(Action cb);
        protected abstract void _DisconnectWholeLoaded(Action cb);

        public FocusStats(RootBase root)
        {
            _root = root;
        }

        /// <summary>
        /// When Load already ran before the subclass was ready, this forces the query through,
        /// skipping the check that _needsload equals 1.
        /// </summary>
        protected void _Init()
        {
            if (_needsload > 0)
            {
                // resend the query after we become valid
                Load(true);
            }
        }

        /// <summary>
        /// Reports that a Load is outstanding, not that results have arrived. Use Loading for that.
        /// </summary>
        public bool IsLoaded => _needsload != 0;

        /// <summary>
        /// Only the first Load (0 to 1) queries. A second Load raises the count to 2, and
        /// Load(false) returns early, yet the root is still notified each time.
        /// </summary>
        public void Load()
        {
            _Load();

            _needsload++;
            Load(false);
            RootBase.Instance.NotifyChanged(this);
        }

        private void Load(bool force)
        {
            if (!force && _needsload != 1)
            {
                return;
            }

            if (!HasCriteria())
            {
                // nothing to query
                return;
            }

            if (_disposed)
            {
                return;
            }

            _statsloading = true;
            RootBase.Instance.NotifyChanged(this);

            // The captured number lets the callback tell whether a later query or a final Unload
            // has superseded this one.
            var queryseq = ++_queryseq;

            _Query(res =>
            {
                if (_queryseq != queryseq)
                {
                    // Dispose of the results of a superseded query
                    if (res.IsSuccess)
                    {
                        res.Value.Dispose();
                    }
                    return;
                }

                if (_disposed)
                {
                    if (res.IsSuccess)
                    {
                        res.Value.Dispose();
                    }
                    return;
                }

                // A failed query is logged and disposes this instance, so queued gets receive
                // false. Later loads stay blocked by _disposed until the last Unload clears it.
                if (!res.IsSuccess)
                {
                    Debug.WriteError("focus returned error: {0}", res.Status);
                    Dispose();
                    return;
                }

                // The previous result is released before the new one is stored, because this class
                // owns only one result at a time.
                CleanStats();
                _stats = res.Value;
                // If the whole statistics are not loaded yet, computing waits for their loaded
                // event, and ev_loaded unsubscribes before it continues.
                if (_GetWholeStats() == null)
                {
                    _ConnectWholeLoaded(ev_loaded);
                }
                else
                {
                    ev_loaded2();
                }
            });
        }

        public void Unload()
        {
            _Unload();
            // On the last Unload, bumping _queryseq makes any in-flight callback dispose its
            // result and return.
            _needsload--;
            if (_needsload == 0)
            {
                _queryseq++;
                Dispose();
                _disposed = false;  // but we can still reload
            }
        }

        protected virtual void _Load()
        {
        }
        protected virtual void _Unload()
        {
        }

        private void ev_loaded()
        {
            _DisconnectWholeLoaded(ev_loaded);
            ev_loaded2();
        }

        private void ev_loaded2()
        {
            // A dispose that happened while waiting for the whole statistics is repeated here to
            // release the stats just received, and computing is skipped.
            _wholestats = _GetWholeStats();

            if (_disposed)
            {
                Dispose();
                return;
            }
            _statsloading = false;
            _ComputeStats();

            // From here on, every Changed event on the whole statistics recomputes the histograms.
            _wholestats.Changed += ev_changed;
        }

        /// <summary>
        /// True only while the instance's very first query is pending. Reloads, including those
        /// after a final Unload, have _queryseq above 1.
        /// </summary>
        public bool LoadingFirst => _statsloading && _queryseq == 1;

        public bool Loading => _statsloading;

        private void ev_changed(T qi)
        {
            _ComputeStats();
        }

        /// <summary>
        /// Marks the instance disposed, releases the stats and fails every queued get with false.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            CleanStats();
            foreach (var g in _gets)
            {
                g(false);
            }
            _gets.Clear();
        }

        private void CleanStats()
        {
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = default(T);
            }
        }


        protected void _ComputeStats()
        {
            // Computing needs both the query result and the whole statistics, and returns silently
            // until both exist.
            if (_stats == null || _wholestats == null)
            {
                return;
            }

            _Compute(() =>
            {
                // Each finished compute takes a fresh shared sequence number, so Seq changes even
                // when the counts do not.
                _changeseq = ++__changeseq;
                RootBase.Instance.NotifyChanged(this);
                foreach (var g in _gets)
                {
                    g(true);
                }
                _gets.Clear();
            });
        }

        // work is performed onchaged or immediately
        // nogood is only called if the seq we used to get the work changes before we can do the work
        protected void DoGetWork(Action work, Action nogood)
        {
            // With no stats yet, the work is queued and runs after the next compute, or nogood
            // runs if the instance is disposed first. With stats present, the work runs at once.
            if (_stats == null)
            {
                _gets.Add((good) =>
                {
                    if (good)
                    {
                        work();
                    }
                    else
                    {
                        nogood();
                    }
                });
            }
            else
            {
                work();
            }
        }

        /// <summary>
        /// Exposes the sequence number of the last compute, which is 0 until the first compute
        /// finishes.
        /// </summary>
        public long Seq => _changeseq;

        // make a histogram like thing

        protected void BuildIntersection<TValue>(
            IEnumerable<HistogramItem<TValue>> whole,
            IEnumerable<HistogramItem<TValue>> part,
            ref List<Client.Models.HistogramItem> dest,
            ref int peak, Func<TValue, object> cb_sortkey = null, bool filterByLibraryCount = false
            ) where TValue : class
        {

            // Results are built in a temporary list and assigned to dest only at the end; peak is
            // reset to 1 before counting.
            var tmp_histo = new List<Client.Models.HistogramItem>();

            peak = 1;
            int i = 0;

            // First, add all items from the "whole" list and try to find them in the "part" list
            HashSet<TValue> added = new HashSet<TValue>();
            // Repeated values in whole are skipped through the HashSet, which uses the equality of
            // TValue.
            foreach (var wg in whole)
            {
                if (added.Add(wg.Value))
                {
                    // Each lookup scans the part list, so the cost grows with the product of the
                    // two list sizes.
                    var pg = part.Where(x => x.Value.Equals(wg.Value)).FirstOrDefault();
                    var item = new Client.Models.HistogramItem
                    {
                        Value = wg.Value,
                        FocusCount = pg == null ? 0 : pg.Count,
                        LibraryCount = wg == null ? 0 : wg.Count,
                        IsPriority = pg?.IsPriority == true || wg?.IsPriority == true,
                    };
                    tmp_histo.Add(item);
                    peak = Math.Max(peak, item.FocusCount);
                }
            }

            // Now add any items that are in the "part" list that we didn't see in
            // the "whole" list. (This should theoretically not be possible, but there
            // may be a race condition when the broker's whole-map changes.)
            foreach (var pg in part)
            {
                // Values already taken from whole are skipped, so only values seen only in part
                // are added here, with a LibraryCount of 0.
                if (added.Add(pg.Value))
                {
                    var wg = whole.Where(x => x.Value.Equals(pg.Value)).FirstOrDefault();
                    var item = new Client.Models.HistogramItem
                    {
                        Value = pg.Value,
                        FocusCount = pg == null ? 0 : pg.Count,
                        LibraryCount = wg == null ? 0 : wg.Count,
                        IsPriority = (pg?.IsPriority ?? false) || (wg?.IsPriority ?? false)   // just in case
                    };
                    tmp_histo.Add(item);
                    peak = Math.Max(peak, item.FocusCount);
                }
            }

            // Without a sort key, the final tie-break compares the values themselves.
            if (cb_sortkey == null)
            {
                cb_sortkey = (x) => x;
            }

            // With filterByLibraryCount, an item whose whole count is 4 but which is missing from
            // part (so its FocusCount is 0) is kept. Without the flag it is dropped.
            Func<HistogramItem, bool> cb_focuscount_iszeromakesnull = filterByLibraryCount 
                ? hi => hi.LibraryCount > 0
                : hi => hi.FocusCount > 0;
            // Sorts by focus count, then priority first, then the sort key, and this order fixes
            // each item's Index below.
            dest = tmp_histo.Where(cb_focuscount_iszeromakesnull).OrderByDescending(hi => hi.FocusCount).ThenByDescending(hi => hi.IsPriority).ThenBy(x => cb_sortkey((TValue)x.Value)).ToList();
            i = 0;
            foreach (var d in dest)
            {
                d.Index = i++;
            }
        }
    }
}
