/*
 * Filters and orders a library's whole collection of works against a client's work query criteria.
 * The constructor resolves the criteria once. It builds a sort environment and comparer, compiles
 * a regex for each text filter that is set, and looks up composers, periods, forms, tags and
 * locations in the library. It marks the query as forced empty when the criteria ask for missing
 * items or when a required composer or location cannot be resolved. Perform walks the library's
 * works, already ordered by that comparer, and keeps each work Accepts passes. The alphabetic
 * navigation methods answer only under title ordering, keyed on each work's SortKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    /// <summary>The implementation of LibraryWorkFocus's
    /// IQueryCriteria.  Really filters and sorts the whole Library's
    /// collection of works.</summary>
    internal class LibraryWorkFocusQuery : IQueryCriteria<LibraryWork>, IQueryAlphaIndexOf<LibraryWork>
    {
        /// <summary>The query criteria our client wants</summary>
        private readonly WorkQueryCriteria _criteria;

        /// <summary>The library we're reading the whole collection
        /// from.</summary>
        private readonly Library _library;

        /// <summary>A comparer that orders the works how our
        /// client wants.</summary>
        private readonly IMutationAwareComparerProvider<ISortableWork> _comparer;

        /// <summary>Cached information of the criteria, i.e. are we
        /// comparing ascending</summary>
        private readonly bool _asc;

        /// <summary>The id of the profile, as a Guid</summary>
        private readonly Guid _profileid;

        /// <summary>The sort environment used for text matching of
        /// works and composers.</summary>
        private readonly SortEnv _env;

        /// <summary>The set of words from CriteriaTextFilter that
        /// must all be matched.</summary>
        private readonly Regex _keytextfilter;

        /// <summary>As for _keytextfilter, but using
        /// WorkTitleTextFilter</summary>
        private readonly Regex _keytextfilter_worktitle;

        /// <summary>As for _keytextfilter, but using
        /// WorkPeriodTextFilter.</summary>
        private readonly Regex _keytextfilter_workperiod;

        /// <summary>As for _keytextfilter, but using
        /// WorkFormTextFilter.</summary>
        private readonly Regex _keytextfilter_workform;

        /// <summary>As for _keytextfilter, but using
        /// WorkComposerTextFilter</summary>
        private readonly Regex _keytextfilter_workcomposer;

        /// <summary>As for _keytextfilter, but using
        /// WorkInstrumentationTextFilter</summary>
        private readonly Regex _keytextfilter_workinstrumentation;

        /// <summary>The composers we must have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private LibraryPerformer[] _requirecomposers;

        /// <summary>The composers we must not have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private LibraryPerformer[] _excludecomposers;

        /// <summary>The periods we must have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private LibraryPeriod[] _requireperiods;

        /// <summary>The periods we must not have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private LibraryPeriod[] _excludeperiods;

        /// <summary>The forms we must have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private LibraryForm[] _requireforms;

        /// <summary>The forms we must not have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private LibraryForm[] _excludeforms;

        /// <summary>The tags we must have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private LibraryTag[] _requiretags;

        /// <summary>The tags we must not have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private LibraryTag[] _excludetags;

        /// <summary>The minimum Composition Date.</summary>
        private NullDateValue _mincompositiondate;

        /// <summary>The maximum Composition Date.</summary>
        private NullDateValue _maxcompositiondate;

        /// <summary>The locations we must have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private Guid[] _requirelocations;

        /// <summary>The locations we must not have, lookups have been
        /// precomputed as a library lookup is expensive.</summary>
        private Guid[] _excludelocations;

        /// <summary>True on the situation where we know, based on
        /// query criteria sanity fixups/mangling that precomputes
        /// helped, that no sensible unique work set exists under the
        /// criteria.  Helps avoid silly work in corner cases.</summary>
        private bool _forceempty;

        /// <summary>
        /// Delegates to FocusUtil.AlphaNavNextCharsHelper using each work's SortKey; under any
        /// ordering other than title it returns null, so callers must treat null as "no alphabetic
        /// navigation".
        /// </summary>
        public IList<HistogramItem<char>> AlphaNavNextChars (IEnumerable<LibraryWork> works,
                                                             IList<IList<char>> prefix)
        {
            // SortKey only follows the list's order when works are sorted by title, so other
            // orderings yield null rather than an answer unrelated to the list.
            if (_criteria.Ordering.Ordering != WorkOrdering.Title)
                return null;

            return FocusUtil.AlphaNavNextCharsHelper (works, prefix, work => work.SortKey);
        }

        public int? AlphaNavIndexOf (IEnumerable<LibraryWork> works, IList<IList<char>> prefix)
        {
            if (_criteria.Ordering.Ordering != WorkOrdering.Title)
                return null;

            // _asc tells the helper whether sort keys rise or fall along the list, since a
            // descending title sort reverses where a prefix is found.
            return FocusUtil.AlphaNavIndexOfHelper (works, prefix, _asc, work => work.SortKey);
        }

        /// <summary>
        /// Same title-only rule as the navigation methods; mode and value are passed straight to
        /// FocusUtil.AlphaIndexOfHelper along with the direction.
        /// </summary>
        public int? AlphaIndexOf (IEnumerable<LibraryWork> works,
                                  AlphaIndexOfMode mode,
                                  string value)
        {
            if (_criteria.Ordering.Ordering != WorkOrdering.Title)
                return null;

            return FocusUtil.AlphaIndexOfHelper (works, value, _asc, mode, work => work.SortKey);
        }

        public IMutationAwareComparerProvider<ISortableWork> GetComparer(string language,
                                                                         Sooid profileid,
                                                                         WorkOrdering ordering,
                                                                         OrderingDirection direction,
                                                                         string system,
                                                                         bool lastfirst,
                                                                         bool complastfirst,
                                                                         bool includehidden)
        {
            // Of the parameters, only ordering, direction and system are passed on; language,
            // profile, name order and hidden settings reach the comparer through _env, so the
            // constructor must assign _env before calling this.
            return ComparerFactory.CreateWorkComparer(_env, ordering, direction, system);
        }

        public LibraryWorkFocusQuery(Library library, Sooid profileid, WorkQueryCriteria criteria)
        {
            _criteria = criteria;
            _library  = library;

            // Shared by the comparer and by the whole-work and composer text matching in Accepts,
            // so both sort and match under the same language, name order, profile and hidden-work
            // settings.
            _env = new SortEnv {
                Language = criteria.UiLanguage,
                OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
                OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
                ProfileId = profileid,
                IncludeHidden = criteria.IncludeHidden,
                LanguagePreferences = criteria.LanguagePreferences,
            };

            // Converted once here because the favorite and banned checks in Accepts take a Guid
            // for every work tested.
            _profileid = profileid.ToProfileGuid();

            _comparer = GetComparer(
                criteria.UiLanguage,
                profileid,
                criteria.Ordering.Ordering,
                criteria.Ordering.Direction,
                criteria.Ordering.NumberingSystemName,
                criteria.Ordering.OrderByLastFirstName,
                criteria.Ordering.OrderComposersByLastFirstName,
                criteria.IncludeHidden
            );

            // Only the alpha index methods read this; it records whether the chosen ordering and
            // direction run ascending.
            _asc = ComparerFactory.GetWorkComparerIsAscending(
                criteria.Ordering.Ordering,
                criteria.Ordering.Direction
            );

            if (criteria.RequiresMissingItems)
            {
                // A forced-empty query still builds its comparer and filters, but Accepts then
                // rejects every work at its first check.
                _forceempty = true;
            }
            if (!string.IsNullOrEmpty(criteria.TextFilter))
            {
                // Each text filter is compiled only when its string is non-empty; a field left
                // null makes Accepts skip that filter. The general filter goes through
                // LibraryUtils, the per-field ones through TextFilterHelper.
                _keytextfilter = LibraryUtils.GenerateKeyTextFilter(criteria.TextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.WorkTitleTextFilter))
            {
                _keytextfilter_worktitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkTitleTextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.WorkComposerTextFilter))
            {
                _keytextfilter_workcomposer = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkComposerTextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.WorkFormTextFilter))
            {
                _keytextfilter_workform = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkFormTextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.WorkPeriodTextFilter))
            {
                _keytextfilter_workperiod = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkPeriodTextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.WorkInstrumentationTextFilter))
            {
                _keytextfilter_workinstrumentation = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkInstrumentationTextFilter);
            }

            // Composer ids the library does not know resolve to null and are dropped, so these
            // arrays hold only real performers.
            _requirecomposers = (from x in criteria.RequireComposers
                                 select _library.GetPerformerById(x.PerformerId)).Where(x => x != null).
                                                                             Where(x => x != null).
                                                                             ToArray();

            _excludecomposers = (from x in criteria.ExcludeComposers
                                 select _library.GetPerformerById(x.PerformerId)).Where(x => x != null).
                                                                             Where(x => x != null).
                                                                             ToArray();

            // Any unresolved required composer empties the result in either composer mode; for
            // example, three required ids with two found gives 2 against 3, so _forceempty is set.
            // Unresolved excluded composers are simply dropped.
            if (_requirecomposers.Count() != criteria.RequireComposers.Count())
            {
                _forceempty = true;
            }

            // Each date bound is converted only when the criteria supply it; Accepts tests
            // HasValue on both bounds to decide whether the date filter applies.
            if (criteria.MaxCompositionDate != null)
                _maxcompositiondate = criteria.MaxCompositionDate.ToNullDateValue();
            if (criteria.MinCompositionDate != null)
                _mincompositiondate = criteria.MinCompositionDate.ToNullDateValue();

            // Periods and forms are resolved by batch library lookups; unlike composers and
            // locations, a shortfall here does not force the result empty.
            _requireperiods = _library.GetPeriods(criteria.RequirePeriods);
            _excludeperiods = _library.GetPeriods(criteria.ExcludePeriods);

            _requireforms = _library.GetForms(criteria.RequireForms);
            _excludeforms = _library.GetForms(criteria.ExcludeForms);

            // Accepts tests the tag arrays only with Any, so how many times a tag appears in an
            // array does not change the outcome.
            _requiretags = _library.GetTags(criteria.RequireTags).Concat(
                _library.GetTags(criteria.RequireTags)).ToArray();

            _excludetags = _library.GetTags(criteria.ExcludeTags).Concat(
                _library.GetTags(criteria.ExcludeTags)).ToArray();

            // Locations are reduced to their LocationId Guids because Accepts compares them
            // against each track's StorageBackendId; unknown ids are dropped.
            _requirelocations = (from x in criteria.RequireLocations
                                 select _library.GetLocation(x.LocationId)).Where(x => x != null).
                                                                            Select(x => x.LocationId).ToArray();

            _excludelocations = (from x in criteria.ExcludeLocations
                                 select _library.GetLocation(x.LocationId)).Where(x => x != null).
                                                                            Select(x => x.LocationId).ToArray();
            // As with composers, a required location the library cannot resolve empties the whole
            // result.
            if (_requirelocations.Count() != criteria.RequireLocations.Count())
            {
                _forceempty = true;
            }

            if (criteria.MaxCompositionDate != null)
                _maxcompositiondate = criteria.MaxCompositionDate.ToNullDateValue();
            if (criteria.MinCompositionDate != null)
                _mincompositiondate = criteria.MinCompositionDate.ToNullDateValue();
        }

        /// <summary>
        /// Returns the accepted works in comparer order; each call rescans the full ordered
        /// collection.
        /// </summary>
        public List<LibraryWork> Perform()
        {
            var list = new List<LibraryWork>();

            // Our IQueryCriteria is only used by LibraryFocus, which
            // is always sorted by the comparer, so just use the
            // somewhat cheapper publish of it from Library.
            //
            // If that assumption no longer holds you'll need to
            // change this method to instantiate and sort a list by
            // the comparer.
            var wks = _library.Index.GetOrderedWorks(_comparer);

            // Filtering an already ordered sequence keeps relative order, so the list needs no
            // sort of its own.
            foreach (var work in wks)
            {
                if (Accepts(work))
                    list.Add(work);
            }

            return list;
        }

        /// <summary>
        /// Applies each filter in a fixed order and returns false on the first that fails, so true
        /// means every configured filter passed. A filter left unset (empty array, null regex,
        /// false flag, no value) is skipped.
        /// </summary>
        public bool Accepts(LibraryWork work)
        {
            if (_forceempty)
                return false;

            // A work with no references is never listed, even when the criteria set no filters at
            // all.
            if (!work.HasReferences)
                return false;

            // With IncludeHidden false and RequireHidden true, hidden works fail this check and
            // visible ones fail the next, so nothing is accepted.
            if (!_criteria.IncludeHidden && work.IsHidden)
                return false;

            if (_criteria.RequireHidden && !work.IsHidden)
                return false;

            // Both classical-composer flags look at the work's own composers; setting both rejects
            // every work.
            if (_criteria.RequireHasClassicalComposer)
            {
                if (!work.Composers.Any(x => x.IsClassicalComposer))
                    return false;
            }

            if (_criteria.ExcludeHasClassicalComposer)
            {
                if (work.Composers.Any(x => x.IsClassicalComposer))
                    return false;
            }

            // In All mode a work must have every required composer, otherwise at least one;
            // exclusion is the same in both modes. For example, required {A, B} with work
            // composers {A} fails in All mode but passes in Any mode.
            if (_requirecomposers.Length > 0 || _excludecomposers.Length > 0)
            {
                var composers = work.Composers;

                if (_criteria.ComposersMode == CriteriaMode.All)
                {
                    if (_requirecomposers.Length > 0 &&
                        !_requirecomposers.All(x => composers.Contains(x)))
                    {
                        return false;
                    }
                    if (_excludecomposers.Length > 0 &&
                        _excludecomposers.Any(x => composers.Contains(x)))
                    {
                        return false;
                    }
                }
                else
                {
                    if (_requirecomposers.Length > 0 &&
                        !_requirecomposers.Any(x => composers.Contains(x)))
                    {
                        return false;
                    }
                    if (_excludecomposers.Length > 0 &&
                        _excludecomposers.Any(x => composers.Contains(x)))
                    {
                        return false;
                    }
                }
            }

            // A work has a single Period, so All mode passes only when every required entry equals
            // that one period; with one required period both modes behave alike.
            if (_criteria.PeriodsMode == CriteriaMode.All)
            {
                if (_requireperiods.Length > 0 &&
                    !_requireperiods.All(x => work.Period == x))
                {
                    return false;
                }
                if (_excludeperiods.Length > 0 &&
                    _excludeperiods.Any(x => work.Period == x))
                {
                    return false;
                }
            }
            else
            {
                if (_requireperiods.Length > 0 &&
                    !_requireperiods.Any(x => work.Period == x))
                {
                    return false;
                }
                if (_excludeperiods.Length > 0 &&
                    _excludeperiods.Any(x => work.Period == x))
                {
                    return false;
                }
            }

            // Forms follow the same single-value rule as periods, compared against the work's one
            // Form.
            if (_criteria.FormsMode == CriteriaMode.All)
            {
                if (_requireforms.Length > 0 &&
                    !_requireforms.All(x => work.Form == x))
                {
                    return false;
                }
                if (_excludeforms.Length > 0 &&
                    _excludeforms.Any(x => work.Form == x))
                {
                    return false;
                }
            }
            else
            {
                if (_requireforms.Length > 0 &&
                    !_requireforms.Any(x => work.Form == x))
                {
                    return false;
                }
                if (_excludeforms.Length > 0 &&
                    _excludeforms.Any(x => work.Form == x))
                {
                    return false;
                }
            }

            // Instrumentations are matched by display string (null language) against the
            // criteria's strings directly, without a precomputed lookup. A work with no
            // instrumentation yields null here and so equals no required string.
            if (this._criteria.InstrumentationsMode == CriteriaMode.All)
            {
                if (this._criteria.RequireInstrumentations.Count > 0
                    && !this._criteria.RequireInstrumentations.All(x => work.Instrumentation?.ToDisplayString(null) == x))
                {
                    return false;
                }
                if (this._criteria.ExcludeInstrumentations.Count > 0
                    && this._criteria.ExcludeInstrumentations.Any(x => work.Instrumentation?.ToDisplayString(null) == x))
                {
                    return false;
                }
            }
            else
            {
                if (this._criteria.RequireInstrumentations.Count > 0
                    && !this._criteria.RequireInstrumentations.Any(x => work.Instrumentation?.ToDisplayString(null) == x))
                {
                    return false;
                }
                if (this._criteria.ExcludeInstrumentations.Count > 0
                    && this._criteria.ExcludeInstrumentations.Any(x => work.Instrumentation?.ToDisplayString(null) == x))
                {
                    return false;
                }
            }

            // Tags ignore any mode setting: at least one required tag must accept the work, and
            // any excluded tag that accepts it rejects it. Matching is left to each tag's
            // AcceptsWork.
            if (_requiretags.Length > 0)
            {
                if (!_requiretags.Any(x => x.AcceptsWork(work)))
                {
                    return false;
                }
            }

            if (_excludetags.Length > 0)
            {
                if (_excludetags.Any(x => x.AcceptsWork(work)))
                {
                    return false;
                }
            }

            // Favorite and banned state is per profile; setting both the require and the exclude
            // flag for the same state rejects every work.
            if (_criteria.RequireIsFavorite)
            {
                if (!work.GetIsFavorite(_profileid))
                    return false;
            }

            if (_criteria.ExcludeIsFavorite)
            {
                if (work.GetIsFavorite(_profileid))
                    return false;
            }

            if (_criteria.RequireIsBanned)
            {
                if (!work.GetIsBanned(_profileid))
                    return false;
            }
            if (_criteria.ExcludeIsBanned)
            {
                if (work.GetIsBanned(_profileid))
                    return false;
            }

            // Both performance count bounds are inclusive; Min 2 and Max 5 accept counts 2, 3, 4
            // and 5.
            if (_criteria.MinPerformanceCount.HasValue)
            {
                if (work.Performances.Count < _criteria.MinPerformanceCount.Value)
                {
                    return false;
                }
            }

            if (_criteria.MaxPerformanceCount.HasValue)
            {
                if (work.Performances.Count > _criteria.MaxPerformanceCount.Value)
                {
                    return false;
                }
            }

            if (_mincompositiondate.HasValue ||
                _maxcompositiondate.HasValue)
            {
                // f holds when the work has a date inside the inclusive bounds, and a missing
                // bound leaves that side open. For example, with min 1800 and max 1850, a work
                // dated 1900 gives f false and is rejected unless the range is inverted.
                bool f = work.CompositionDate.HasValue
                         && (!_mincompositiondate.HasValue || work.CompositionDate >= _mincompositiondate)
                         && (_maxcompositiondate.HasValue ? work.CompositionDate <= _maxcompositiondate : true);

                // Inverting flips f, so a work with no composition date is rejected normally but
                // accepted under an inverted range.
                if (_criteria.InvertCompositionDateRange)
                {
                    f = !f;
                }
                if (!f)
                    return false;
            }

            // Location filters look at tracks: a required location needs at least one track stored
            // on one of those backends, and any track on an excluded backend rejects the work.
            if (_requirelocations.Length > 0)
            {
                if (!work.Tracks.Any(track => _Contains(_requirelocations, track.StorageBackendId)))
                {
                    return false;
                }
            }

            if (_excludelocations.Length > 0)
            {
                if (work.Tracks.Any(track => _Contains(_excludelocations, track.StorageBackendId)))
                {
                    return false;
                }
            }

            if (_keytextfilter != null)
            {
                // The general filter matches against the whole work through _env, so its match
                // depends on the sort environment's language and name settings.
                if (!LibraryUtils.MatchKeyTextFilter(_keytextfilter, work, _env))
                    return false;
            }

            if (_keytextfilter_worktitle != null)
            {
                // The title filter is matched against the work's FilterKey.
                if (!LibraryUtils.MatchKeyTextFilter(_keytextfilter_worktitle, work.FilterKey))
                    return false;
            }

            if (_keytextfilter_workcomposer != null)
            {
                // The composer filter passes when any one composer matches; a work with no
                // composers leaves match false and is rejected.
                bool match = false;
                foreach (var p in work.Composers)
                {
                    match = LibraryUtils.MatchKeyTextFilter(_keytextfilter_workcomposer, p, _env);

                    if (match)
                        break;
                }

                if (!match)
                    return false;
            }

            // The UI language selects the localized keys for periods and forms and the display
            // string for instrumentation in the last three filters.
            var language = _criteria.UiLanguage;

            if (_keytextfilter_workperiod != null)
            {
                // A work with no period, form or instrumentation fails the corresponding text
                // filter instead of being skipped.
                if (work.Period == null ||
                    !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_workperiod, work.Period.GetLocalizedFilterKey(language)))
                    return false;
            }

            if (_keytextfilter_workform != null)
            {
                if (work.Form == null ||
                    !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_workform, work.Form.GetLocalizedFilterKey(language)))
                    return false;
            }
            if (_keytextfilter_workinstrumentation != null)
            {
                if (work.Instrumentation == null ||
                    !LibraryUtils.MatchKeyTextFilter(_keytextfilter_workinstrumentation, work.Instrumentation.ToDisplayString(language)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Linear scan with Guid equality; used for the location checks, once for each track.
        /// </summary>
        private bool _Contains(Guid[] set, Guid single)
        {
            for (int i = 0; i < set.Length; i++)
                if (set[i] == single)
                    return true;

            return false;
        }

        /// <summary>
        /// Delegates to CheapSet.Intersects; the order of the two arguments makes no difference to
        /// which set's method is used.
        /// </summary>
        private bool _Intersects<T>(T[] set, CheapSet<T> otherset) where T : class
        {
            return otherset.Intersects(set);
        }

        private bool _Intersects<T>(CheapSet<T> set, T[] otherset) where T : class
        {
            return set.Intersects(otherset);
        }

        /// <summary>
        /// A nested scan that returns true on the first shared element. With T constrained to
        /// class, == here compares references.
        /// </summary>
        private bool _Intersects<T>(T[] set, T[] otherset) where T : class
        {
            for (int i = 0; i < otherset.Length; i++)
                for (int z = 0; z < set.Length; z++)
                    if (set[z] == otherset[i])
                        return true;

            return false;
        }

        /// <summary>
        /// Reference comparison, as in the array _Intersects, since T is constrained to class.
        /// </summary>
        private bool _Contains<T>(T[] set, T single) where T : class
        {
            for (int i = 0; i < set.Length; i++)
                if (set[i] == single)
                    return true;

            return false;
        }

        /// <summary>
        /// Exposes the same comparer Perform reads from, so consumers sort new or changed works in
        /// the same order as the list.
        /// </summary>
        public IComparer<LibraryWork> Ordering
        {
            get
            {
                return _comparer;
            }
        }

        /// <summary>
        /// This query gives no size estimate.
        /// </summary>
        public int? EstimatedMaximumCount
        {
            get
            { return null; }
        }

        /// <summary>
        /// Every filter is fixed at construction, so there is nothing to refresh when updates end.
        /// </summary>
        public void NotifyEndUpdates()
        {
            /* nothing */
        }
    }
}
