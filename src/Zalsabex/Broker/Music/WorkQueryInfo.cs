/*
 * Builds facet histograms for a work search: periods, locations, forms, instrumentations,
 * performance counts, composition dates, composers and tags. The constructor creates a live client
 * query from the criteria. For each facet it then either reuses that query or, when that facet's
 * own filter is set, creates an extra query with that filter cleared. Every query is kept in
 * _queries, computed once at construction and recomputed through _Compute whenever it raises
 * Changed, and _Compute then replaces the shared lists and notifies listeners. The Get methods do
 * their work through Post and hand results back by posting the callback to the client context they
 * receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Kv;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    public class WorkQueryInfo : SharedObject<WorkQueryInfo,MediaThread>,Zalsabex.Broker.Api.WorkQueryInfo
    {
        /// <summary>
        /// Source of location state and the query manager that every live query is registered with.
        /// </summary>
        readonly Library _library;
        readonly System.Sooid _profileid;
        readonly Zalsabex.Broker.Api.WorkQueryCriteria _criteria;
        /// <summary>
        /// Sort and language environment, used only when GetComposers matches composers against the
        /// text filter.
        /// </summary>
        readonly SortEnv _env;
        /// <summary>
        /// Live query with the unmodified criteria; FilteredTotalCount reads its count and facets
        /// without their own query share it.
        /// </summary>
        Query<LibraryWork, Zalsabex.Broker.Api.WorkLite,MediaThread> _client_query;
        /// <summary>
        /// Every live query created by _Query, the client query first; the constructor computes
        /// each one and Dispose disposes them all.
        /// </summary>
        readonly List<Query<Zalsabex.Broker.Api.WorkLite>> _queries = new List<Query<Zalsabex.Broker.Api.WorkLite>>();
        readonly SharedList<Zalsabex.Broker.Api.HistogramItem<string>> _periods = new SharedList<Zalsabex.Broker.Api.HistogramItem<string>>();
        readonly SharedList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.Location>> _locations = new SharedList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.Location>>();
        readonly SharedList<Zalsabex.Broker.Api.HistogramItem<string>> _forms = new SharedList<Zalsabex.Broker.Api.HistogramItem<string>>();
        readonly SharedList<Zalsabex.Broker.Api.HistogramItem<string>> _instrumentations = new SharedList<Zalsabex.Broker.Api.HistogramItem<string>>();
        readonly SharedList<Zalsabex.Broker.Api.HistogramItem<int>> _performancecount = new SharedList<Zalsabex.Broker.Api.HistogramItem<int>>();
        readonly SharedList<Zalsabex.Broker.Api.HistogramItem<NullDate>> _compositiondate = new SharedList<Zalsabex.Broker.Api.HistogramItem<NullDate>>();
        /// <summary>
        /// Backs the Composers property and holds at most 20 entries.
        /// </summary>
        readonly SharedList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>> _firstcomposers = new SharedList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>();
        readonly SharedList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>> _tags = new SharedList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>();

        /// <summary>
        /// Each facet field refers either to _client_query or to a dedicated query, and _Compute
        /// tells them apart by reference equality.
        /// </summary>
        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> _performancecount_query;
        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> _compositiondate_query;
        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> _locations_query;
        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> _tags_query;
        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> _periods_query;
        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> _forms_query;
        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> _instrumentations_query;
        Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> _composers_query;

        public int FilteredTotalCount { get { return _client_query.Count; } }

        /// <summary>
        /// Creates the helper only when the reference is still null, so priority items count only
        /// on first creation; because _Compute starts every helper at null, each call builds fresh
        /// helpers.
        /// </summary>
        HistogramHelper<TItem> _Ensure<TItem>(ref HistogramHelper<TItem> x,IEnumerable<TItem> priorityitems=null)
        {
            if (x == null)
                x = new HistogramHelper<TItem>(priorityitems);
            return x;
        }

        /// <summary>
        /// One query can back several facets, so every facet is checked against it by reference.
        /// With no filters all eight fields equal _client_query and a single pass fills all eight
        /// lists. Lists for facets bound to other queries are left as they are.
        /// </summary>
        void _Compute(Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite> query)
        {
            this.WriteBarrier(false);

            HistogramHelper<string> periods_helper = null;
            HistogramHelper<Zalsabex.Broker.Api.Location> locations_helper = null;
            HistogramHelper<string> forms_helper = null;
            HistogramHelper<string> instrumentations_helper = null;
            HistogramHelper<int> performancecount_helper = null;
            HistogramHelper<NullDate> compositiondate_helper = null;
            HistogramHelper<PerformerLite> composers_helper = null;
            HistogramHelper<TagLite> tags_helper = null;

            // A helper is created only for facets bound to this query; helpers left null skip
            // their Replace below.
            if (this._locations_query == query)
                locations_helper = _Ensure(ref locations_helper);

            if (this._performancecount_query == query)
                performancecount_helper = _Ensure(ref performancecount_helper);

            if (this._compositiondate_query == query)
                compositiondate_helper = _Ensure(ref compositiondate_helper);

            if (this._tags_query == query)
                tags_helper = _Ensure(ref tags_helper);

            // In And mode the values the user already required or excluded are seeded as
            // priority items. This keeps them in the panel even when the current results no longer
            // contain them.
            if (this._periods_query == query)
                periods_helper = _Ensure(ref periods_helper,_criteria.PeriodsMode == CriteriaMode.And ? _criteria.RequirePeriods.Concat(_criteria.ExcludePeriods) : null);

            if (this._forms_query == query)
                forms_helper = _Ensure(ref forms_helper,_criteria.FormsMode == CriteriaMode.And ? _criteria.RequireForms.Concat(_criteria.ExcludeForms) : null);

            if (this._instrumentations_query == query)
                instrumentations_helper = _Ensure(ref instrumentations_helper,_criteria.InstrumentationsMode == CriteriaMode.And ? _criteria.RequireInstrumentations.Concat(_criteria.ExcludeInstrumentations) : null);

            if (this._composers_query == query)
                composers_helper = _Ensure(ref composers_helper,_criteria.ComposersMode == CriteriaMode.And ? _criteria.RequireComposers.Concat(_criteria.ExcludeComposers) : null);
                


            // map StorageBackendId to Location for fast lookup
            var storageBackendId_to_location = _library.State.Locations.Locations.ToDictionary(x => x.LocationId, x => (Zalsabex.Broker.Api.Location)x);

            // Each work is visited once, and every facet bound to this query takes its value from
            // it in the same pass.
            foreach (LibraryWork work in query)
            {
                if (this._locations_query == query)
                {
                    // The set counts a work once per location however many of its tracks live
                    // there: two tracks on A and one on B add one to A and one to B. Tracks whose
                    // backend id has no matching location are skipped.
                    var locations = new HashSet<Zalsabex.Broker.Api.Location>();
                    foreach (var track in work.Tracks)
                    {
                        Zalsabex.Broker.Api.Location loc;
                        if (storageBackendId_to_location.TryGetValue(track.StorageBackendId,out loc))
                            locations.Add(loc);
                    }
                    foreach (var loc in locations)
                        locations_helper.Add(loc);
                }

                // Works without a period are left out of this histogram rather than counted under
                // an empty value.
                if (this._periods_query == query && work.Period != null)
                    periods_helper.Add(work.Period.Name);

                if (this._forms_query == query && work.Form != null)
                    forms_helper.Add(work.Form.Name);

                if (this._instrumentations_query == query && work.Instrumentation != null)
                    instrumentations_helper.Add(work.Instrumentation?.ToDisplayString(null));

                // Bucketed by the exact count, so a work with 3 performances adds one to bucket 3
                // and a work with none adds to bucket 0.
                if (this._performancecount_query == query)
                    performancecount_helper.Add(work.Performances.Count);

                if (this._compositiondate_query == query)
                {
                    // Works without a composition date are not counted.
                    var date = work.CompositionDate;
                    if (date.HasValue)
                        compositiondate_helper.Add(date.ToNullDate());
                }

                // Every composer of a work is counted, so a work with two composers adds one to
                // each.
                if (this._composers_query == query)
                    foreach (var composer in work.Composers)
                        composers_helper.Add(composer);

                if (this._tags_query == query)
                    foreach (var tag in work.Tags)
                        tags_helper.Add(tag);
            }

            // Highest count first, with ties ordered by value: counts Romantic 8, Baroque 5,
            // Classical 5 give Romantic, Baroque, Classical.
            if (periods_helper != null)            
                _periods.Replace(periods_helper.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value));

            if (locations_helper != null)            
                _locations.Replace(locations_helper.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value.Name));

            if (forms_helper != null)                 
                _forms.Replace(forms_helper.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value));

            if (instrumentations_helper != null)                         
                _instrumentations.Replace(instrumentations_helper.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value));

            // Performance counts and dates are stored in the helper's own enumeration order,
            // without sorting.
            if (performancecount_helper != null)                     
                _performancecount.Replace(performancecount_helper);

            if (compositiondate_helper != null)                     
                _compositiondate.Replace(compositiondate_helper);

            // Drops zero-count entries and keeps the top 20; periods, forms and instrumentations
            // keep their zero-count entries.
            if (composers_helper != null)            
                _firstcomposers.Replace(composers_helper.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value.Name).Where(x=>x.Count!=0).Take(20));

            // Tags drop zero-count entries like composers but are not limited in number.
            if (tags_helper != null)            
                _tags.Replace(tags_helper.OrderByDescending(x=>x.Count).ThenBy(x=>x.Value.Name).Where(x=>x.Count!=0));

            // Notifies listeners once every list fed by this query has been replaced.
            OnChanged();
        }

        /// <summary>
        /// Creates a live query over library works, hands it to the query manager and records it in
        /// _queries. The owner token is read from the current shared state at call time. The
        /// subscription recomputes the facets bound to this query on every change.
        /// </summary>
        Query<LibraryWork, Zalsabex.Broker.Api.WorkLite,MediaThread> _Query(Zalsabex.Broker.Api.WorkQueryCriteria criteria)
        {
            var querycrit = new LibraryWorkFocusQuery(_library, _profileid, criteria);

            var query = new Query<LibraryWork, Zalsabex.Broker.Api.WorkLite,MediaThread>
                (
                    querycrit,
                    SharedState<MediaThread>.CurrentOwnerToken,
                    null,
                    null,
                    null
                );
            _library.QueryManager.Manage(query);
            _queries.Add(query);

            ((Query<WorkLite>)query).Changed += (q) =>
            {
                this.WriteBarrier(false);
                _Compute(query);
                OnChanged();
            };

            return query;
        }

        /// <summary>
        /// _client_query is created first so facets without their own filter can fall back to it,
        /// and _Compute runs only after all eight facet fields are set, because it reads every one
        /// of them.
        /// </summary>
        public WorkQueryInfo(Library library,System.Sooid profileid,Zalsabex.Broker.Api.WorkQueryCriteria criteria)
        {
            _library = library;
            _profileid = profileid;
            _criteria = criteria;
            _env = new SortEnv()
            {
                Language = _criteria.UiLanguage,
                Library = _library,
                LanguagePreferences = _criteria.LanguagePreferences,
            };
            _client_query = _Query(criteria);

            // The Instrumentations, Forms, Composers and Periods panels get their own query only
            // when a filter is set in Or mode. That query clears the filter so that excluded
            // values still show their counts. In And mode, or with no filter, the panel shares
            // the client results, and the seeded priority items keep the chosen values visible.
            if ((criteria.RequireInstrumentations.Count > 0 || criteria.ExcludeInstrumentations.Count > 0)
                && criteria.InstrumentationsMode == CriteriaMode.Or)
            {
                // Works on a clone so that _criteria, which later code still reads, keeps the
                // user's filters.
                var c = criteria.Clone();
                c.RequireInstrumentations.Clear();
                c.ExcludeInstrumentations.Clear();
                _instrumentations_query = _Query(c);
            }
            else
                _instrumentations_query = _client_query;

            if ((criteria.RequireForms.Count > 0 || criteria.ExcludeForms.Count > 0)
                && criteria.FormsMode == CriteriaMode.Or)
            {
                var c = criteria.Clone();
                c.RequireForms.Clear();
                c.ExcludeForms.Clear();
                _forms_query = _Query(c);
            }
            else
                _forms_query = _client_query;

            if ((criteria.RequireComposers.Count > 0 || criteria.ExcludeComposers.Count > 0)
                && criteria.ComposersMode == CriteriaMode.Or)
            {
                var c = criteria.Clone();
                c.RequireComposers.Clear();
                c.ExcludeComposers.Clear();
                _composers_query = _Query(c);
            }
            else
                _composers_query = _client_query;

            if ((criteria.RequirePeriods.Count > 0 || criteria.ExcludePeriods.Count > 0)
                && criteria.PeriodsMode == CriteriaMode.Or)
            {
                var c = criteria.Clone();
                c.RequirePeriods.Clear();
                c.ExcludePeriods.Clear();
                _periods_query = _Query(c);
            }
            else
                _periods_query = _client_query;

            // Tags, locations, performance count and composition date get their own query whenever
            // their filter is set, whatever the mode.
            if (criteria.RequireTags.Count > 0 || criteria.ExcludeTags.Count > 0)
            {
                var c = criteria.Clone();
                c.RequireTags.Clear();
                c.ExcludeTags.Clear();
                _tags_query = _Query(c);
            }
            else
                _tags_query = _client_query;

            if (criteria.RequireLocations.Count > 0 || criteria.ExcludeLocations.Count > 0)
            {
                var c = criteria.Clone();
                c.RequireLocations.Clear();
                c.ExcludeLocations.Clear();
                _locations_query = _Query(c);
            }
            else
                _locations_query = _client_query;

            // With MinPerformanceCount 2 this query clears both bounds, so the panel still shows
            // counts for works with 0 or 1 performances.
            if (criteria.MinPerformanceCount != null || criteria.MaxPerformanceCount != null)
            {
                var c = criteria.Clone();
                c.MinPerformanceCount=null;
                c.MaxPerformanceCount=null;
                _performancecount_query = _Query(c);
            }
            else
                _performancecount_query = _client_query;

            if (criteria.MinCompositionDate != null || criteria.MaxCompositionDate != null)
            {
                var c = criteria.Clone();
                c.MinCompositionDate = null;
                c.MaxCompositionDate = null;
                _compositiondate_query = _Query(c);
            }
            else
                _compositiondate_query = _client_query;

            this.WriteBarrier(false);
            // Computes each live query once; the client query comes first and may fill several
            // facets in one pass.
            foreach (var query in _queries)
            {
                _Compute(query);
            }

            OnChanged();
        }

        /// <summary>
        /// A shallow copy, so the copy shares the lists and queries with this instance.
        /// </summary>
        protected override WorkQueryInfo Copy()
        {
            return (WorkQueryInfo)this.MemberwiseClone();
        }

        public DataList<HistogramItem<string>> Periods { get { return _periods; } }

        public DataList<HistogramItem<Zalsabex.Broker.Api.Location>> Locations { get { return _locations; } }

        public DataList<HistogramItem<int>> PerformanceCount { get { return _performancecount; } }

        public DataList<HistogramItem<NullDate>> CompositionDate { get { return _compositiondate; } }

        /// <summary>
        /// Runs the criteria once and returns the matching works; unlike _Query it registers
        /// nothing with the query manager and adds nothing to _queries.
        /// </summary>
        List<LibraryWork> _OneShotQuery(Zalsabex.Broker.Api.WorkQueryCriteria criteria)
        {
            return new LibraryWorkFocusQuery(_library,_profileid, criteria).Perform();
        }

        public DataList<HistogramItem<Zalsabex.Broker.Api.PerformerLite>> Composers { get { return _firstcomposers; } }

        public DataList<HistogramItem<Zalsabex.Broker.Api.TagLite>> Tags { get { return _tags; } }

        public DataList<HistogramItem<string>> Forms { get { return _forms; } }

        public DataList<HistogramItem<string>> Instrumentations { get { return _instrumentations; } }

        /// <summary>
        /// Unlike the Composers property, which holds the top 20, this builds the full composer
        /// histogram on demand and filters it by text. In And mode the chosen composers are seeded
        /// as priority items; otherwise the composer filter is cleared first. Results keep the
        /// helper's order, unsorted.
        /// </summary>
        public void GetComposers(string textfilter, ResultCallback<IList<HistogramItem<Zalsabex.Broker.Api.PerformerLite>>> cb_result)
        {
            Post(clientcx => {
                List<LibraryWork> query;
                if (_criteria.ComposersMode == CriteriaMode.And)
                    query = _OneShotQuery(_criteria);
                else
                {
                    var c = _criteria.Clone();
                    c.RequireComposers.Clear();
                    c.ExcludeComposers.Clear();
                    query = _OneShotQuery(c);
                }
                var histogram = new HistogramHelper<Zalsabex.Broker.Api.PerformerLite>(_criteria.ComposersMode == CriteriaMode.And
                                                                                       ? _criteria.RequireComposers.Concat(_criteria.ExcludeComposers) : null);
                foreach (var work in query)
                    foreach (var composer in work.Composers)
                        histogram.Add(composer);

                // A null key filter stands for no filter, and then every entry passes.
                var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
                // Each value is cast to LibraryPerformer for matching, so the composers must be
                // instances of that type or the cast throws.
                var result = histogram.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, (LibraryPerformer)x.Value, _env)).ToList();
                clientcx.Post(() => cb_result(result));
            });
        }

        /// <summary>
        /// This overload ignores the text filter and always hands back an empty list.
        /// </summary>
        public void GetTags(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result)
        {
            Post(clientcx => { clientcx.Post(() => cb_result(Array.Empty<HistogramItem<string>>())); });
        }

        /// <summary>
        /// Clears the tag filter whenever one is set, whatever the mode, and seeds no priority
        /// items, so only tags found on matching works appear.
        /// </summary>
        public void GetTags(string textfilter, ResultCallback<IList<HistogramItem<Zalsabex.Broker.Api.TagLite>>> cb_result)
        {
            Post(clientcx =>
            {
                List<LibraryWork> query;
                if (_criteria.RequireTags.Count > 0 || _criteria.ExcludeTags.Count > 0)
                {
                    var c = _criteria.Clone();
                    c.RequireTags.Clear();
                    c.ExcludeTags.Clear();
                    query = _OneShotQuery(c);
                }
                else
                    query = _OneShotQuery(_criteria);
                var histogram = new HistogramHelper<Zalsabex.Broker.Api.TagLite>(null);
                foreach (var work in query)
                    foreach (var tag in work.Tags)
                        histogram.Add(tag);

                var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
                var result = histogram.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, (LibraryTag)x.Value)).ToList();
                clientcx.Post(() => cb_result(result));
            });
        }

        /// <summary>
        /// Filters the already computed _instrumentations list instead of running a query, so
        /// results follow its last recompute and keep its sorted order.
        /// </summary>
        public void GetInstrumentations(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result)
        {
            Post(
                clientcx =>
                {
                    var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
                    if (keytextfilter == null)
                    {
                        // Without a text filter the whole list is returned as a copy.
                        var result1 = _instrumentations.ToList();
                        clientcx.Post(() => cb_result(result1));
                        return;
                    }

                    var localDict = global::Base.LocalizationDict.Instance;
                    var uiLanguage = _criteria.UiLanguage;
                    // Matching uses the name localized into the UI language, not the stored value.
                    var result = _instrumentations.Where(
                            x => LibraryUtils.MatchKeyTextFilter(keytextfilter,
                                                                 localDict.LookupLocalizedInstrumentation(uiLanguage, x.Value)))
                                                  .ToList();

                    clientcx.Post(() => cb_result(result));
                });
        }

        /// <summary>
        /// Like GetInstrumentations, filters the computed _forms list against names localized into
        /// the UI language, and a null key filter keeps every entry.
        /// </summary>
        public void GetForms(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result)
        {
            Post(clientcx =>
            {
                var keytextfilter = LibraryUtils.GenerateKeyTextFilter(textfilter);
                var result = _forms.Where(x => keytextfilter == null || LibraryUtils.MatchKeyTextFilter(keytextfilter, global::Base.LocalizationDict.Instance.LookupLocalizedForm(_criteria.UiLanguage,x.Value))).ToList();
                clientcx.Post(() => cb_result(result));
            });
        }

        /// <summary>
        /// Disposal runs through Post, and clearing _queries afterwards keeps any later pass over
        /// it from touching disposed queries.
        /// </summary>
        public void Dispose()
        {
            Post(clientcx => {
                foreach (var query in _queries)
                    query.Dispose();

                _queries.Clear();
            });
        }

        internal void OnChanged()
        {
            // Raises Changed with this instance through the shared event key.
            FireEvent(ChangedEvent, h => h((WorkQueryInfo)this));
        }

        public event Action<Zalsabex.Broker.Api.WorkQueryInfo> Changed
        {
            add { this.AddHandler(ChangedEvent, value); }
            remove { this.RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// One static key that the add and remove accessors and OnChanged all pass to the handler
        /// helpers.
        /// </summary>
        static Event<Action<Zalsabex.Broker.Api.WorkQueryInfo>> ChangedEvent=new Event<Action<Zalsabex.Broker.Api.WorkQueryInfo>>();
    };
}
