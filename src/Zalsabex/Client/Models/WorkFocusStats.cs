/*
 * Builds histogram statistics for a focused subset of works and sets them beside the whole
 * library's statistics. The focused data comes from a broker query that uses the current profile
 * and the stored criteria. The whole-library data comes from the shared AllWorkFocusStats
 * instance, whose Loaded and Changed events are attached and detached through the base class
 * hooks. _Compute merges the two sources into one list per dimension, where each HistogramItem has
 * a focus count, a library count and a display index, and each list has a peak count. The Get
 * methods run filtered lookups on the focused stats and drop any reply that a newer call of the
 * same kind has superseded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class WorkFocusStats : FocusStats<WorkQueryInfo>
    {
        WorkQueryCriteria _criteria;
        /// <summary>
        /// These sequence counters for the four filtered lookups are static, so every instance
        /// shares them. A newer call of one kind on any instance turns pending replies of that
        /// kind, on all instances, into "Overridden".
        /// </summary>
        static int _composerqueryseq;
        static int _tagqueryseq;
        static int _formqueryseq;
        static int _instrumentationqueryseq;

        public WorkFocusStats(RootBase root, WorkQueryCriteria c)
            : base(root)
        {
            Init(c);
        }

        /// <summary>
        /// Can be called again to swap criteria. The field is set before _Init runs, so anything
        /// _Init triggers reads the new criteria.
        /// </summary>
        public void Init(WorkQueryCriteria c)
        {
            _criteria = c;
            _Init();
        }

        protected override WorkQueryInfo _GetWholeStats()
        {
            return AllWorkFocusStats.Instance.Stats;
        }

        protected override void _ConnectWholeLoaded(Action cb)
        {
            AllWorkFocusStats.Instance.Loaded += cb;
        }

        protected override void _DisconnectWholeLoaded(Action cb)
        {
            AllWorkFocusStats.Instance.Loaded -= cb;
        }

        protected override bool HasCriteria()
        {
            return _criteria != null;
        }

        protected override void _Query(ResultCallback<WorkQueryInfo> cb)
        {
            // Sends the current account's current profile id along with the criteria, and the
            // result goes back through cb.
            _root.Broker.Library.GetWorkQueryInfo(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _criteria, cb);
        }

        protected override void _Load()
        {
            // The handler is subscribed before Load is called, so a Changed event raised during
            // loading still reaches ev_all_changed. _Unload undoes both steps.
            AllWorkFocusStats.Instance.Changed += ev_all_changed;
            AllWorkFocusStats.Instance.Load();
        }

        protected override void _Unload()
        {
            AllWorkFocusStats.Instance.Changed -= ev_all_changed;
            AllWorkFocusStats.Instance.Unload();
        }

        /// <summary>
        /// Recomputes the merged stats each time the whole-library stats change.
        /// </summary>
        void ev_all_changed()
        {
            _ComputeStats();
        }

        protected override void _Compute(Action cb)
        {
            // Counts pending steps. Only one step exists here, so cb runs once, when _compute1 is
            // called at the end of the method.
            int queries = 1;

            Action _compute1 = () =>
            {
                if (--queries == 0)
                    cb();
            };

            _periods.Clear();
            _peak_period_count = 1;
            int n = 0;

            // Walks the whole-library periods, so every item carries a library count, and a period
            // found only in the focused stats is not listed. FocusCount is the matching focused
            // count, or 0 when there is no match.
            foreach (var wg_hi in _wholestats.Periods)
            {
                var hi = _stats.Periods.Where(x => x.Value == wg_hi.Value).FirstOrDefault();

                HistogramItem _hi;

                // IsPriority is true if either side marks the value as priority. In this branch hi
                // is null, so only wg_hi decides.
                if (hi == null)
                    _hi = new HistogramItem() { Value = wg_hi.Value, FocusCount = 0, LibraryCount = wg_hi.Count, IsPriority = hi?.IsPriority == true || wg_hi?.IsPriority == true };
                else
                    _hi = new HistogramItem() { Value = wg_hi.Value, FocusCount = hi.Count, LibraryCount = wg_hi.Count, IsPriority = hi?.IsPriority == true || wg_hi?.IsPriority == true };

                _periods.Add(_hi);
                // The peak starts at 1, so it stays at least 1 even when no period has a focus
                // count. For example, focus counts of 0, 3 and 7 give a peak of 7.
                _peak_period_count = Math.Max(_peak_period_count, _hi.FocusCount);
            }

            // Keeps only values present in the focus and orders them by focus count descending,
            // then priority items first, then by value. For example, A(5), B(5, priority) and C(2)
            // become B, A, C, with Index 0, 1 and 2.
            _periods = (from hi in _periods where hi.FocusCount > 0 orderby hi.FocusCount descending, hi.IsPriority descending, hi.Value select hi).ToList();
            n = 0;

            foreach (var hi in _periods)
                hi.Index = n++;

            int min_pc = int.MaxValue;
            int max_pc = int.MinValue;

            // With no performance-count data the list is empty, the peak is 1 and both bounds are
            // -1.
            if (_stats.PerformanceCount.Count == 0)
            {
                _performancecounts.Clear();
                min_pc = -1;
                max_pc = -1;
                _peak_performancecount_count = 1;
            }
            else
            {
                _peak_performancecount_count = 1;
                foreach (var hi in _stats.PerformanceCount)
                {
                    // The peak is the highest count among the entries, but never below 1.
                    _peak_performancecount_count = Math.Max(_peak_performancecount_count, hi.Count);
                    min_pc = Math.Min(min_pc, hi.Value);
                    max_pc = Math.Max(max_pc, hi.Value);
                }

                // If either bound still holds its starting value, the list is left empty.
                if (min_pc == int.MaxValue || max_pc == int.MinValue)
                {
                    _performancecounts.Clear();
                    _peak_performancecount_count = 1;
                }
                else
                {
                    _performancecounts.Clear();

                    // Builds a dense run covering every value from min to max, so gaps appear as
                    // items with no counts. Value v sits at index v - min_pc. For example, counts
                    // at 2 and 5 give four items for 2, 3, 4 and 5, with 5 at index 3 and the
                    // items for 3 and 4 left empty. The focused counts are stored as LibraryCount,
                    // and FocusCount is not set.
                    for (int i = min_pc; i <= max_pc; )
                        _performancecounts.Add(new HistogramItem() { Value = i++ });

                    foreach (var hi in _stats.PerformanceCount)
                        _performancecounts[hi.Value - min_pc].LibraryCount = hi.Count;
                }
            }

            // Composers go through the BuildIntersection helper with a Name selector, not through
            // the inline merge used for the other dimensions.
            BuildIntersection(_wholestats.Composers, _stats.Composers, ref _composers, ref _peak_composer_count, (p) => p.Name, false);

            _instrumentations.Clear();
            _peak_instrumentation_count = 1;
            n = 0;

            // Instrumentations, and forms after them, follow the same merge, filter, sort and
            // index steps as periods.
            foreach (var wg_hi in _wholestats.Instrumentations)
            {
                var hi = _stats.Instrumentations.Where(x => x.Value == wg_hi.Value).FirstOrDefault();
                HistogramItem _hi;

                if (hi == null)
                    _hi = new HistogramItem() { Value = wg_hi.Value, FocusCount = 0, LibraryCount = wg_hi.Count, IsPriority = hi?.IsPriority == true || wg_hi?.IsPriority == true };
                else
                    _hi = new HistogramItem() { Value = wg_hi.Value, FocusCount = hi.Count, LibraryCount = wg_hi.Count, IsPriority = hi?.IsPriority == true || wg_hi?.IsPriority == true };

                _instrumentations.Add(_hi);
                _peak_instrumentation_count = Math.Max(_peak_instrumentation_count, _hi.FocusCount);
            }

            _instrumentations = (from hi in _instrumentations where hi.FocusCount > 0 orderby hi.FocusCount descending, hi.IsPriority descending, hi.Value select hi).ToList();
            n = 0;

            foreach (var hi in _instrumentations)
                hi.Index = n++;

            _forms.Clear();
            _peak_form_count = 1;
            n = 0;

            foreach (var wg_hi in _wholestats.Forms)
            {
                var hi = _stats.Forms.Where(x => x.Value == wg_hi.Value).FirstOrDefault();
                HistogramItem _hi;

                if (hi == null)
                    _hi = new HistogramItem() { Value = wg_hi.Value, FocusCount = 0, LibraryCount = wg_hi.Count, IsPriority = hi?.IsPriority == true || wg_hi?.IsPriority == true };
                else
                    _hi = new HistogramItem() { Value = wg_hi.Value, FocusCount = hi.Count, LibraryCount = wg_hi.Count, IsPriority = hi?.IsPriority == true || wg_hi?.IsPriority == true };

                _forms.Add(_hi);
                _peak_form_count = Math.Max(_peak_form_count, _hi.FocusCount);
            }

            _forms = (from hi in _forms where hi.FocusCount > 0 orderby hi.FocusCount descending, hi.IsPriority descending, hi.Value select hi).ToList();
            n = 0;

            foreach (var hi in _forms)
                hi.Index = n++;


            _tags.Clear();
            _peak_tag_count = 1;
            n = 0;

            // Tags are merged the same way, except that IsPriority is not set here. Ties sort by
            // the tag's Name, which needs every Value to be a TagLite, or the cast throws.
            foreach (var wg_hi in _wholestats.Tags)
            {
                var hi = _stats.Tags.Where(x => x.Value == wg_hi.Value).FirstOrDefault();
                HistogramItem _hi;

                if (hi == null)
                    _hi = new HistogramItem() { Value = wg_hi.Value, FocusCount = 0, LibraryCount = wg_hi.Count };
                else
                    _hi = new HistogramItem() { Value = wg_hi.Value, FocusCount = hi.Count, LibraryCount = wg_hi.Count };

                _tags.Add(_hi);
                _peak_tag_count = Math.Max(_peak_tag_count, _hi.FocusCount);
            }

            _tags = (from hi in _tags where hi.FocusCount > 0 orderby hi.FocusCount descending, hi.IsPriority descending, ((TagLite)hi.Value).Name select hi).ToList();
            n = 0;

            foreach (var hi in _tags)
                hi.Index = n++;

            // Reports completion through the pending-step counter.
            _compute1();
        }

        public void GetComposers(string filter, Action<string, IList<HistogramItem<PerformerLite>>> cb)
        {
            // Each call takes a new sequence number. If a later GetComposers call happens before
            // this reply arrives, cb gets "Overridden" and null instead of the stale data.
            var seq = ++_composerqueryseq;

            Action work = () =>
            {
                _stats.GetComposers(filter, (res) =>
                {
                    if (seq != _composerqueryseq)
                    {
                        cb("Overridden", null);
                        return;
                    }

                    // On success the list keeps entries with Count of at least 1, sorted by count
                    // descending, then priority first, then composer Name. On failure cb gets the
                    // status and null.
                    cb(res.Status, (!res.IsSuccess) ? null :
                        (from x in res.Value where x.Count >= 1 orderby x.Count descending, x.IsPriority descending, x.Value.Name select x).ToList());
                });
            };

            // DoGetWork receives the work and a fallback that reports "Disposed" with null.
            DoGetWork(work, () => cb("Disposed", null));
        }

        public void GetTags(string filter, Action<string, IList<HistogramItem<TagLite>>> cb)
        {
            // Uses the same superseding pattern as GetComposers with its own counter, and ties
            // sort by tag Name.
            var seq = ++_tagqueryseq;

            Action work = () =>
            {
                _stats.GetTags(filter, (res) =>
                {
                    if (seq != _tagqueryseq)
                    {
                        cb("Overridden", null);
                        return;
                    }

                    cb(res.Status, (!res.IsSuccess) ? null :
                        (from x in res.Value where x.Count >= 1 orderby x.Count descending, x.IsPriority descending, x.Value.Name select x).ToList());
                });
            };

            DoGetWork(work, () => cb("Disposed", null));
        }

        public void GetForms(string filter, Action<string, IList<HistogramItem<string>>> cb)
        {
            // Uses the same pattern with the forms counter, and ties sort by the form string
            // itself.
            var seq = ++_formqueryseq;

            Action work = () =>
            {
                _stats.GetForms(filter, (res) =>
                {
                    if (seq != _formqueryseq)
                    {
                        cb("Overridden", null);
                        return;
                    }

                    cb(res.Status, (!res.IsSuccess) ? null :
                        (from x in res.Value where x.Count >= 1 orderby x.Count descending, x.IsPriority descending, x.Value select x).ToList());
                });
            };

            DoGetWork(work, () => cb("Disposed", null));
        }

        public void GetInstrumentations(string filter, Action<string, IList<HistogramItem<string>>> cb)
        {
            // Uses the same pattern with the instrumentations counter, and ties sort by the
            // instrumentation string.
            var seq = ++_instrumentationqueryseq;

            Action work = () =>
            {
                _stats.GetInstrumentations(filter, (res) =>
                {
                    if (seq != _instrumentationqueryseq)
                    {
                        cb("Overridden", null);
                        return;
                    }

                    cb(res.Status, (!res.IsSuccess) ? null :
                        (from x in res.Value where x.Count >= 1 orderby x.Count descending, x.IsPriority descending, x.Value select x).ToList());
                });
            };

            DoGetWork(work, () => cb("Disposed", null));
        }

        /// <summary>
        /// _Compute fills these peak and list pairs. The periods, forms, instrumentations and tags
        /// lists are replaced by new instances on each compute, so callers holding an old reference
        /// keep the previous data. The performance counts list is cleared and refilled in place.
        /// </summary>
        int _peak_period_count;
        public int PeakPeriodCount { get { return _peak_period_count; } }

        List<HistogramItem> _periods = new List<HistogramItem>();
        public List<HistogramItem> Periods { get { return _periods; } }

        int _peak_performancecount_count;
        public int PeakPerformanceCount { get { return _peak_performancecount_count; } }

        List<HistogramItem> _performancecounts = new List<HistogramItem>();
        public List<HistogramItem> PerformanceCounts { get { return _performancecounts; } }

        int _peak_composer_count;
        public int PeakComposerCount { get { return _peak_composer_count; } }

        List<HistogramItem> _composers = new List<HistogramItem>();
        public List<HistogramItem> Composers { get { return _composers; } }

        int _peak_form_count;
        public int PeakFormCount { get { return _peak_form_count; } }

        List<HistogramItem> _forms = new List<HistogramItem>();
        public List<HistogramItem> Forms { get { return _forms; } }

        int _peak_instrumentation_count;
        public int PeakInstrumentationCount { get { return _peak_instrumentation_count; } }

        List<HistogramItem> _instrumentations = new List<HistogramItem>();
        public List<HistogramItem> Instrumentations { get { return _instrumentations; } }

        int _peak_tag_count;
        public int PeakTagCount { get { return _peak_tag_count; } }

        List<HistogramItem> _tags = new List<HistogramItem>();
        public List<HistogramItem> Tags { get { return _tags; } }

        public DataList<HistogramItem<Location>> Locations
        {
            get
            {
                // Passes through the focused stats' locations without merging them, and returns
                // null while _stats is null.
                return (_stats == null) ? null : _stats.Locations;
            }
        }
    };
}
