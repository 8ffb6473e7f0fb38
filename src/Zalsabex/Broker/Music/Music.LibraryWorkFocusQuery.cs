/*
 * Filters and orders the library's works for one work query. The constructor turns the criteria
 * into ready-to-use state: a sort environment, a comparer, regexes for the text filters, id lists
 * resolved into library objects, and a force-empty flag. Perform walks the library index in
 * comparer order and keeps each work that Accepts approves. Accepts checks the force-empty flag,
 * then the work's references, then takes either a cheap hidden-only check or the full filter
 * chain. Ordering, SortKeyChanged, SortedBase and the alpha helpers expose that same comparer, so
 * callers can rebuild or navigate the result as works change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.Core.OrderedCache; //required for OrderedCache based mutation aware comparers
using Eldelin.Broker;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	///<summary>QueryCriteria for QueryManager.CreateWorkQuery</summary>
	internal class LibraryWorkFocusQuery : IQueryCriteria<LibraryWork>, IQueryAlphaIndexOf<LibraryWork>, IFilteredOrderedQueryCriteria<LibraryWork>, IDiagKeyedCriteria
	{
		// Identifies the query in diagnostics. Built with the sort
		// environment's profile id.
		public byte[] BuildDiagKeyBytes() { return MusicQueryShareKeys.Work(_library, _env.ProfileId, _criteria); }
		/// <summary>
		/// Combines the ordering, its direction and the criteria into a readable label for
		/// diagnostics.
		/// </summary>
		public string DiagDescription { get { return MusicQueryShareKeys.Describe(_criteria.Ordering.Ordering, _criteria.Ordering.Direction, _criteria); } }

		private readonly WorkQueryCriteria _criteria;
		private readonly Library _library;
		/// <summary>
		/// Built once in the constructor and shared by Perform, SortedBase and Ordering, so every
		/// view of the result uses one sort order.
		/// </summary>
		private readonly IMutationAwareComparerProvider<ISortableWork> _comparer;
		/// <summary>
		/// True when the comparer sorts ascending; the alpha index helpers need it to search in the
		/// list's own direction.
		/// </summary>
		private readonly bool _asc;
		/// <summary>
		/// The profile id in Guid form, used for the per-profile favorite and banned checks.
		/// </summary>
		private readonly Guid _profileid;
		private readonly SortEnv _env;
		/// <summary>
		/// Each text filter regex stays null when its criterion is empty, and null means that
		/// filter imposes no constraint.
		/// </summary>
		private readonly Regex _keytextfilter;
		private readonly Regex _keytextfilter_worktitle;
		private readonly Regex _keytextfilter_workperiod;
		private readonly Regex _keytextfilter_workform;
		private readonly Regex _keytextfilter_workcomposer;
		private readonly Regex _keytextfilter_workinstrumentation;
		/// <summary>
		/// Composers, periods, forms and tags resolved from the criteria's ids; composer ids that
		/// do not resolve are dropped.
		/// </summary>
		private LibraryPerformer[] _requirecomposers;
		private LibraryPerformer[] _excludecomposers;
		private LibraryPeriod[] _requireperiods;
		private LibraryPeriod[] _excludeperiods;
		private LibraryForm[] _requireforms;
		private LibraryForm[] _excludeforms;
		private LibraryTag[] _requiretags;
		private LibraryTag[] _excludetags;
		/// <summary>
		/// Composition date bounds, assigned only when the criteria supply them.
		/// </summary>
		private NullDateValue _mincompositiondate;
		private NullDateValue _maxcompositiondate;
		/// <summary>
		/// Location ids kept only when the library knows the location.
		/// </summary>
		private Guid[] _requirelocations;
		private Guid[] _excludelocations;
		/// <summary>
		/// Once set, Accepts rejects every work, so the query returns nothing.
		/// </summary>
		private bool _forceempty;
		/// <summary>
		/// Computed at the end of the constructor; when true, Accepts skips the full filter chain.
		/// </summary>
		private readonly bool _passthrough;


		///<inheritdoc cref="IQueryAlphaIndexOf{LibraryWork}.AlphaNavNextChars"/> 
		public IList<HistogramItem<char>> AlphaNavNextChars(IEnumerable<LibraryWork> works, IList<IList<char>> prefix)
		{
			// The helper reads SortKey, so alpha navigation only works when the list is ordered by
			// title; other orderings return null.
			if (_criteria.Ordering.Ordering == WorkOrdering.Title)
			{
				return FocusUtil.AlphaNavNextCharsHelper(works, prefix, delegate(LibraryWork work) { return work.SortKey; });
			}
			return null;
		}

		///<inheritdoc cref="IQueryAlphaIndexOf{LibraryWork}.AlphaNavIndexOf"/>  
		public int? AlphaNavIndexOf(IEnumerable<LibraryWork> works, IList<IList<char>> prefix)
		{
			if (_criteria.Ordering.Ordering == WorkOrdering.Title)
			{
				// The ascending flag lets the helper search the list in the direction it is
				// sorted.
				return FocusUtil.AlphaNavIndexOfHelper(works, prefix, _asc, delegate(LibraryWork work) { return work.SortKey; });
			}
			return null;
		}

		///<inheritdoc cref="IQueryAlphaIndexOf{LibraryWork}.AlphaIndexOf"/>  
		public int? AlphaIndexOf(IEnumerable<LibraryWork> works, AlphaIndexOfMode mode, string value)
		{
			if (_criteria.Ordering.Ordering == WorkOrdering.Title)
			{
				// Same title-only rule as the navigation helpers; the mode and value are passed
				// through to the shared helper.
				return FocusUtil.AlphaIndexOfHelper(works, value, _asc, mode, delegate(LibraryWork work) { return work.SortKey; });
			}
			return null;
		}

		///<inheritdoc cref="IFilteredOrderedQueryCriteria{T}.GetComparer"/>
		public IMutationAwareComparerProvider<ISortableWork> GetComparer(string language,
													System.Sooid profileid,
													WorkOrdering ordering,
													OrderingDirection direction,
													string system,
													bool lastfirst,
													bool complastfirst, // Only relevant for ordering by Composer
													bool includehidden
										  )
		{
			// Reads _env, so the constructor must build _env before it calls this method.
			return ComparerFactory.CreateWorkComparer(_env, ordering, direction, system);
		}


		public LibraryWorkFocusQuery(Library library, System.Sooid profileid, WorkQueryCriteria criteria)
		{
			_criteria = criteria;
			_library = library;
			// Built first because GetComparer reads it; it also carries language and name-order
			// settings into the text filter matching.
			_env = new SortEnv
			{
				Language = criteria.UiLanguage,
				OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
				OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
				ProfileId = profileid,
				IncludeHidden = criteria.IncludeHidden,
				LanguagePreferences = criteria.LanguagePreferences,
			};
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

			// Derived from the same ordering and direction that were passed to the comparer, so
			// the flag matches the list's real order.
			_asc = ComparerFactory.GetWorkComparerIsAscending(criteria.Ordering.Ordering, criteria.Ordering.Direction);

			// Criteria that require missing items make the result empty at once.
			if (criteria.RequiresMissingItems)
			{
				_forceempty = true;
			}
			if (!string.IsNullOrEmpty(criteria.TextFilter))
			{
				// The general filter is compiled by LibraryUtils, while each field filter below
				// goes through TextFilterHelper with the flag set to true.
				_keytextfilter = LibraryUtils.GenerateKeyTextFilter(criteria.TextFilter);
			}
			if (!string.IsNullOrEmpty(_criteria.WorkTitleTextFilter))
			{
				_keytextfilter_worktitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkTitleTextFilter, true);
			}
			if (!string.IsNullOrEmpty(_criteria.WorkComposerTextFilter))
			{
				_keytextfilter_workcomposer = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkComposerTextFilter, true);
			}
			if (!string.IsNullOrEmpty(_criteria.WorkFormTextFilter))
			{
				_keytextfilter_workform = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkFormTextFilter, true);
			}
			if (!string.IsNullOrEmpty(_criteria.WorkPeriodTextFilter))
			{
				_keytextfilter_workperiod = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkPeriodTextFilter, true);
			}
			if (!string.IsNullOrEmpty(_criteria.WorkInstrumentationTextFilter))
			{
				_keytextfilter_workinstrumentation = TextFilterHelper.GenerateKeyTextFilter(_criteria.WorkInstrumentationTextFilter, true);
			}
			// Composer ids are looked up in the library, and ids with no matching performer are
			// removed by the Where.
			_requirecomposers = criteria.RequireComposers.Select(
				x => _library.GetPerformerById(x.PerformerId, false, false)
				).Where(x => x != null).ToArray();
			_excludecomposers = criteria.ExcludeComposers.Select(
				x => _library.GetPerformerById(x.PerformerId, false, false)
				).Where(x => x != null).ToArray();

			// If any required composer fails to resolve, the whole result is empty whatever
			// ComposersMode is. For example, 3 required ids of which 2 resolve gives 2 != 3, so
			// the flag is set. Unresolved excluded composers are simply dropped.
			if (_requirecomposers.Length != criteria.RequireComposers.Count)
			{
				_forceempty = true;
			}
			if (criteria.MaxCompositionDate != null)
			{
				_maxcompositiondate = criteria.MaxCompositionDate.ToNullDateValue();
			}
			if (criteria.MinCompositionDate != null)
			{
				_mincompositiondate = criteria.MinCompositionDate.ToNullDateValue();
			}
			// Unlike composers and locations, no count comparison is made for periods, forms or
			// tags.
			_requireperiods = _library.GetPeriods(criteria.RequirePeriods);
			_excludeperiods = _library.GetPeriods(criteria.ExcludePeriods);
			_requireforms = _library.GetForms(criteria.RequireForms);
			_excludeforms = _library.GetForms(criteria.ExcludeForms);
			_requiretags = _library.GetTags(criteria.RequireTags).ToArray();
			_excludetags = _library.GetTags(criteria.ExcludeTags).ToArray();
			// Each location is resolved and then mapped back to its id, so only locations the
			// library knows are kept.
			_requirelocations = criteria.RequireLocations.Select(x => _library.GetLocation(x.LocationId)).Where(x => x != null).Select(x => x.LocationId).ToArray();
			_excludelocations = criteria.ExcludeLocations.Select(x => _library.GetLocation(x.LocationId)).Where(x => x != null).Select(x => x.LocationId).ToArray();
			// A required location that cannot be resolved empties the result, the same rule as for
			// composers.
			if (_requirelocations.Length != criteria.RequireLocations.Count)
			{
				_forceempty = true;
			}
			// Must run last because _ComputeUnfiltered reads every resolved array and regex. The
			// && short-circuits, so when the bit is true passthrough is off and the full filter
			// chain always runs.
			_passthrough = !BitsManagement.Bits.Get("zalsabex.broker.core.rrd1354_legacy").GetBool(false) && _ComputeUnfiltered();
			if (QueryManager.Trace)
			{
				Log.WriteInfo("[matcher] LibraryWorkFocusQuery passthrough=" + _passthrough);
			}
		}

		//inheritdoc IQuery.Perform 
		public List<LibraryWork> Perform()
		{
			var outlist = new List<LibraryWork>();
			// The works come back already in comparer order, and filtering in a single pass keeps
			// that order in the output.
			var works = _library.Index.GetOrderedWorks(_comparer);
			foreach (var work in works)
			{
				if (Accepts(work))
				{
					outlist.Add(work);
				}
			}
			return outlist;
		}

		// True when the criteria constrain nothing beyond hidden visibility,
		// so acceptance of a library work reduces to the reference and
		// hidden checks.
		private bool _ComputeUnfiltered()
		{
			return !_criteria.RequireHidden
				&& !_criteria.RequireHasClassicalComposer
				&& !_criteria.ExcludeHasClassicalComposer
				&& _requirecomposers.Length == 0
				&& _excludecomposers.Length == 0
				&& _requireperiods.Length == 0
				&& _excludeperiods.Length == 0
				&& _requireforms.Length == 0
				&& _excludeforms.Length == 0
				&& _criteria.RequireInstrumentations.Count == 0
				&& _criteria.ExcludeInstrumentations.Count == 0
				&& _requiretags.Length == 0
				&& _excludetags.Length == 0
				&& !_criteria.RequireIsFavorite
				&& !_criteria.ExcludeIsFavorite
				&& !_criteria.RequireIsBanned
				&& !_criteria.ExcludeIsBanned
				&& _criteria.MinPerformanceCount == null
				&& _criteria.MaxPerformanceCount == null
				&& !_mincompositiondate.HasValue
				&& !_maxcompositiondate.HasValue
				&& _requirelocations.Length == 0
				&& _excludelocations.Length == 0
				&& _keytextfilter == null
				&& _keytextfilter_worktitle == null
				&& _keytextfilter_workcomposer == null
				&& _keytextfilter_workperiod == null
				&& _keytextfilter_workform == null
				&& _keytextfilter_workinstrumentation == null;
		}

		public bool Accepts(LibraryWork work)
		{
			// This check comes before everything else, so even the passthrough path returns
			// nothing when the flag is set.
			if (_forceempty)
			{
				return false;
			}

			// Works without references are never returned, on either path.
			if (!work.HasReferences)
			{
				return false;
			}

			if (_passthrough)
			{
				// Gives the same result as the hidden check that opens _AcceptsFiltered, which is
				// all the filter chain would test when passthrough is on.
				return _criteria.IncludeHidden || !work.IsHidden;
			}

			return _AcceptsFiltered(work);
		}

		private bool _AcceptsFiltered(LibraryWork work)
		{
			//hidden works are only returned when requested
			if (!_criteria.IncludeHidden && work.IsHidden)
			{
				return false;
			}

			// If IncludeHidden is false, hidden works were already rejected above, so also setting
			// RequireHidden leaves no work that passes.
			if (_criteria.RequireHidden)
			{
				if (!work.IsHidden)
				{
					return false;
				}
			}
			if (_criteria.RequireHasClassicalComposer)
			{
				if (!work.Composers.Any(x => x.IsClassicalComposer))
				{
					return false;
				}
			}
			if (_criteria.ExcludeHasClassicalComposer)
			{
				if (work.Composers.Any(x => x.IsClassicalComposer))
				{
					return false;
				}
			}
			// In And mode every required composer must be among the work's composers; in Or mode
			// one is enough. In both modes a single excluded composer rejects the work. For
			// example, required {A,B} with composers {A}: And rejects, Or accepts.
			if (_requirecomposers.Length > 0 || _excludecomposers.Length > 0)
			{
				var composers = work.Composers;
				if (_criteria.ComposersMode == CriteriaMode.And)
				{
					if (_requirecomposers.Length > 0)
					{
						if (!_requirecomposers.All(x => composers.Contains(x)))
						{
							return false;
						}
					}
					if (_excludecomposers.Length > 0)
					{
						if (_excludecomposers.Any(x => composers.Contains(x)))
						{
							return false;
						}
					}
				}
				else
				{
					if (_requirecomposers.Length > 0)
					{
						if (!_requirecomposers.Any(x => composers.Contains(x)))
						{
							return false;
						}
					}
					if (_excludecomposers.Length > 0)
					{
						if (_excludecomposers.Any(x => composers.Contains(x)))
						{
							return false;
						}
					}
				}
			}
			// A work has a single Period, so in And mode the check passes only when every required
			// entry is that same period. Required {Baroque, Classical} can therefore only pass in
			// Or mode.
			if (_criteria.PeriodsMode == CriteriaMode.And)
			{
				if (_requireperiods.Length > 0)
				{
					if (!_requireperiods.All(x => work.Period == x))
					{
						return false;
					}
				}
				if (_excludeperiods.Length > 0)
				{
					if (_excludeperiods.Any(x => work.Period == x))
					{
						return false;
					}
				}
			}
			else
			{
				if (_requireperiods.Length > 0)
				{
					if (!_requireperiods.Any(x => work.Period == x))
					{
						return false;
					}
				}
				if (_excludeperiods.Length > 0)
				{
					if (_excludeperiods.Any(x => work.Period == x))
					{
						return false;
					}
				}
			}
			if (_criteria.FormsMode == CriteriaMode.And)
			{
				if (_requireforms.Length > 0)
				{
					if (!_requireforms.All(x => work.Form == x))
					{
						return false;
					}
				}
				if (_excludeforms.Length > 0)
				{
					if (_excludeforms.Any(x => work.Form == x))
					{
						return false;
					}
				}
			}
			else
			{
				if (_requireforms.Length > 0)
				{
					if (!_requireforms.Any(x => work.Form == x))
					{
						return false;
					}
				}
				if (_excludeforms.Length > 0)
				{
					if (_excludeforms.Any(x => work.Form == x))
					{
						return false;
					}
				}
			}
			if (_criteria.InstrumentationsMode == CriteriaMode.And)
			{
				if (_criteria.RequireInstrumentations.Count > 0)
				{
					// Instrumentations are compared as display strings. A work with no
					// instrumentation yields null through ?. and so fails any requirement that is
					// a non-null string.
					if (!_criteria.RequireInstrumentations.All(x => work.Instrumentation?.ToDisplayString() == x))
					{
						return false;
					}
				}

				if (_criteria.ExcludeInstrumentations.Count > 0)
				{
					if (_criteria.ExcludeInstrumentations.Any(x => work.Instrumentation?.ToDisplayString() == x))
					{
						return false;
					}
				}
			}
			else
			{
				if (_criteria.RequireInstrumentations.Count > 0)
				{
					if (!_criteria.RequireInstrumentations.Any(x => work.Instrumentation?.ToDisplayString() == x))
					{
						return false;
					}
				}

				if (_criteria.ExcludeInstrumentations.Count > 0)
				{
					if (_criteria.ExcludeInstrumentations.Any(x => work.Instrumentation?.ToDisplayString() == x))
					{
						return false;
					}
				}
			}
			// Tags ignore any mode: one accepting tag satisfies the requirement, and one accepting
			// excluded tag rejects the work. Each tag decides through AcceptsWork.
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
			// Favorite and banned flags are stored per profile, so the same work can pass for one
			// profile and fail for another.
			if (_criteria.RequireIsFavorite)
			{
				if (!work.GetIsFavorite(_profileid))
				{
					return false;
				}
			}
			if (_criteria.ExcludeIsFavorite)
			{
				if (work.GetIsFavorite(_profileid))
				{
					return false;
				}
			}
			if (_criteria.RequireIsBanned)
			{
				if (!work.GetIsBanned(_profileid))
				{
					return false;
				}
			}
			if (_criteria.ExcludeIsBanned)
			{
				if (work.GetIsBanned(_profileid))
				{
					return false;
				}
			}

			// Both bounds are inclusive. Min 2 and max 5 accept works with 2 through 5
			// performances.
			if (_criteria.MinPerformanceCount != null)
			{
				if (work.Performances.Count < _criteria.MinPerformanceCount.Value)
				{
					return false;
				}
			}
			if (_criteria.MaxPerformanceCount != null)
			{
				if (work.Performances.Count > _criteria.MaxPerformanceCount.Value)
				{
					return false;
				}
			}

			if (_mincompositiondate.HasValue || _maxcompositiondate.HasValue)
			{
				// An undated work counts as out of range. For example, with bounds 1800–1850 a
				// 1820 work is in range, while a 1900 work and an undated work are not.
				bool dateinrange = work.CompositionDate.HasValue &&
					(!_mincompositiondate.HasValue || work.CompositionDate >= _mincompositiondate) &&
					(!_maxcompositiondate.HasValue || work.CompositionDate <= _maxcompositiondate);
				// Inverting flips the outcome, so with the bounds above the 1900 work and the
				// undated work are accepted and the 1820 work is rejected.
				if (_criteria.InvertCompositionDateRange)
				{
					dateinrange = !dateinrange;
				}
				if (!dateinrange)
				{
					return false;
				}
			}
			if (_requirelocations.Length > 0)
			{
				// A work passes if at least one of its tracks is on a required location; a single
				// track on an excluded location rejects it.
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
				// The general filter is matched against the whole work using the sort environment,
				// unlike the field filters, which match one key each.
				if (!LibraryUtils.MatchKeyTextFilter(_keytextfilter, work, _env))
				{
					return false;
				}
			}
			if (_keytextfilter_worktitle != null)
			{
				if (!LibraryUtils.MatchKeyTextFilter(_keytextfilter_worktitle, work.FilterKey))
				{
					return false;
				}
			}
			// One matching composer is enough, and a work with no composers fails this filter.
			if (_keytextfilter_workcomposer != null)
			{
				var matched = false;
				foreach (var composer in work.Composers)
				{
					matched = LibraryUtils.MatchKeyTextFilter(_keytextfilter_workcomposer, composer, _env);
					if (matched)
					{
						break;
					}
				}
				if (!matched)
				{
					return false;
				}
			}
			// The UI language picks the localized keys that the period, form and instrumentation
			// filters match against.
			var language = _criteria.UiLanguage;
			if (_keytextfilter_workperiod != null)
			{
				// A work with no period is rejected outright when a period filter is set; forms
				// below follow the same rule.
				if (work.Period == null || !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_workperiod, work.Period.GetLocalizedFilterKey(language)))
				{
					return false;
				}
			}
			if (_keytextfilter_workform != null)
			{
				if (work.Form == null || !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_workform, work.Form.GetLocalizedFilterKey(language)))
				{
					return false;
				}
			}
			if (_keytextfilter_workinstrumentation != null)
			{
				// Uses the regular matcher on the localized display string rather than the fast
				// one used for periods and forms.
				if (work.Instrumentation == null || !LibraryUtils.MatchKeyTextFilter(_keytextfilter_workinstrumentation, work.Instrumentation.ToDisplayString(language)))
				{
					return false;
				}
			}

			return true;
		}


		private bool _Contains(Guid[] set, Guid single)
		{
			// A linear scan; == on Guid compares values.
			for (var i = 0; i < set.Length; i++)
			{
				if (set[i] == single)
				{
					return true;
				}
			}
			return false;
		}

		private bool _Intersects<T>(T[] set, CheapSet<T> otherset) where T : class
		{
			return otherset.Intersects(set);
		}

		private bool _Intersects<T>(CheapSet<T> set, T[] otherset) where T : class
		{
			return set.Intersects(otherset);
		}

		private bool _Intersects<T>(T[] set, T[] otherset) where T : class
		{
			for (var i = 0; i < otherset.Length; i++)
			{
				for (var j = 0; j < set.Length; j++)
				{
					if (set[j] == otherset[i])
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool _Contains<T>(T[] set, T single) where T : class
		{
			// With the class constraint, == here compares references, not Equals overrides.
			for (var i = 0; i < set.Length; i++)
			{
				if (set[i] == single)
				{
					return true;
				}
			}
			return false;
		}

		//
		// IOrderedQueryCriteria
		//

		///<inheritdoc cref="IOrderedQueryCriteria{LibraryWork}.Ordering"/>
		public IComparer<LibraryWork> Ordering
		{
			// The same instance that sorted the base list, so comparisons agree with the list
			// order.
			get { return _comparer; }
		}

		//
		// IQueryCriteria
		//

		///<inheritdoc cref="IQueryCriteria{LibraryWork}.SortKeyChanged"/>
		public Func<LibraryWork, bool> SortKeyChanged
		{
			// Lets a caller detect that a changed work's sort key moved, so that work can be
			// repositioned instead of re-sorting the whole list.
			get { return _comparer.CompiledComparer.HasChanged; }
		}

		///<inheritdoc cref="IQueryCriteria{LibraryWork}.SortIsPositionStable"/>
		public bool SortIsPositionStable
		{
			// Stability is read from whether the comparer implements the marker interface.
			get { return _comparer is IPositionStableOnMutation; }
		}

		///<inheritdoc cref="IQueryCriteria{LibraryWork}.SortedBase"/>
		public IEnumerable<LibraryWork> SortedBase
		{
			// The full ordered set before filtering; callers apply Accepts to it themselves.
			get { return _library.Index.GetOrderedWorks(_comparer); }
		}

		///<inheritdoc cref="IQueryCriteria{LibraryWork}.EstimatedMaximumCount"/>
		public int? EstimatedMaximumCount
		{
			get
			{
				// No estimate is offered.
				return null;
			}
		}

		///<inheritdoc cref="IQueryCriteria{LibraryWork}.NotifyEndUpdates"/>
		public void NotifyEndUpdates()
		{
		}
	}
}
