/*
 * Decides whether a library work passes a work browser spec. The checks run in a fixed order and
 * reject early: composer, text filter, favourite flags, then period, form and instrumentation.
 * Each of the last three has two modes. In the default mode every required value must equal the
 * work's single value. In the other mode any required value is enough. Excluded values reject in
 * both modes. CloneWith gives altered copies, which the facet counting uses to drop one facet's
 * criteria.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using Zalsabex;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Kv;
using Zalsabex.Metadata;
using Zalsabex;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Music
{
	public sealed class WorkBrowserLibraryFilter : BrowserLibraryFilterBase<LibraryWork>
	{

		public WorkBrowserLibraryFilter(Library library, Api.Profile profile, WorkBrowserSpec spec, LibraryPerformer performer = null) : base(library, profile)
		{
			_spec = spec;
			_performer = performer;
			// The text filter is compiled to a regex once here, not on every call.
			if (spec.Filter.TextFilter != null)
				_keytextfilter = TextFilterHelper.GenerateKeyTextFilter(spec.Filter.TextFilter, true);
		}

		public override bool AcceptsImp(LibraryWork work)
		{
			var spec = _spec;
			var filter = spec.Filter;
			// With a performer given, only works that list that performer among their composers
			// pass.
			if (_performer != null) {
				if (!work.Composers.Contains(_performer))
					return false;
			}
			if (_keytextfilter != null) {
				if (!TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, work.FilterKey))
					return false;
			}
			if (filter.RequireIsFavorite) {
				if (!work.GetIsFavorite(_profileidguid))
					return false;
			}
			if (filter.ExcludeIsFavorite) {
				if (work.GetIsFavorite(_profileidguid))
					return false;
			}

			// In this mode each required name must equal the work's one period name, so requiring
			// "Baroque" and "Classical" together lets no work pass.
			if (filter.PeriodsMode == default(CriteriaMode)) {
				// Multit=False
				if (filter.RequirePeriods.Count > 0) {
					if (!filter.RequirePeriods.All(x => (work.Period?.Name == x)))
						return false;
				}
				if (filter.ExcludePeriods.Count > 0) {
					if (filter.ExcludePeriods.Any(x => (work.Period?.Name == x)))
						return false;
				}
			} else {
				// Multit=True
				if (filter.RequirePeriods.Count > 0) {
					if (!filter.RequirePeriods.Any(x => (work.Period?.Name == x)))
						return false;
				}
				if (filter.ExcludePeriods.Count > 0) {
					if (filter.ExcludePeriods.Any(x => (work.Period?.Name == x)))
						return false;
				}
			}
			if (filter.FormsMode == default(CriteriaMode)) {
				// Multit=False
				if (filter.RequireForms.Count > 0) {
					if (!filter.RequireForms.All(x => (work.Form?.Name == x)))
						return false;
				}
				if (filter.ExcludeForms.Count > 0) {
					if (filter.ExcludeForms.Any(x => (work.Form?.Name == x)))
						return false;
				}
			} else {
				// Multit=True
				if (filter.RequireForms.Count > 0) {
					if (!filter.RequireForms.Any(x => (work.Form?.Name == x)))
						return false;
				}
				if (filter.ExcludeForms.Count > 0) {
					if (filter.ExcludeForms.Any(x => (work.Form?.Name == x)))
						return false;
				}
			}
			if (filter.InstrumentationsMode == default(CriteriaMode)) {
				// Multit=False
				if (filter.RequireInstrumentations.Count > 0) {
					// Instrumentations are compared by display string, the same key the facet
					// counts use.
					if (!filter.RequireInstrumentations.All(x => (work.Instrumentation?.ToDisplayString() == x)))
						return false;
				}
				if (filter.ExcludeInstrumentations.Count > 0) {
					if (filter.ExcludeInstrumentations.Any(x => (work.Instrumentation?.ToDisplayString() == x)))
						return false;
				}
			} else {
				// Multit=True
				if (filter.RequireInstrumentations.Count > 0) {
					if (!filter.RequireInstrumentations.Any(x => (work.Instrumentation?.ToDisplayString() == x)))
						return false;
				}
				if (filter.ExcludeInstrumentations.Count > 0) {
					if (filter.ExcludeInstrumentations.Any(x => (work.Instrumentation?.ToDisplayString() == x)))
						return false;
				}
			}
			return true;
		}

		public WorkBrowserLibraryFilter CloneWith(Action<WorkBrowserSpec> cb_spec)
		{
			// The callback gets the result of _spec.Clone() rather than _spec, and the new filter
			// keeps this one's library, profile and performer.
			var spec = _spec.Clone();
			cb_spec(spec);
			return new WorkBrowserLibraryFilter(_library, _profile, spec, _performer);
		}

		public WorkBrowserSpec Spec => _spec;

		private readonly WorkBrowserSpec _spec;
		private readonly LibraryPerformer? _performer;
		private readonly Regex? _keytextfilter;
	}
}
