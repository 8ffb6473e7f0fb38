/*
 * Builds the facet counts shown beside a work browser: periods, forms, instrumentations, catalogue
 * numbering systems, plus library and favourite tallies. Counts start from the browse service's
 * filter info and then add the local library works that a filter accepts. For a facet in Or mode
 * with a selection, a clone of the top filter without that facet's criteria does the counting, so
 * the other values still show how many works they would add. Works that are only in the browse
 * results are tallied as not in library and not favourite. Each dictionary is then turned into a
 * histogram list by Finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.BrowseService;

namespace Zalsabex.Broker.Music
{
	public class WorkBrowserFilterInfo : SharedObject<WorkBrowserFilterInfo, MediaThread>, Api.WorkBrowserFilterInfo
	{
		public WorkBrowserFilterInfo(Library library, WorkBrowserLibraryFilter? topfilter, bool isinlibrary, Api.Profile profile, WorkFilterInfo? browse_filterinfo, IEnumerable<WorkBrowserItem> items, HashSet<LibraryWork> libraryunfiltered, LibraryPerformer? performer = null)
		{
			Guid profileidguid = profile.ProfileId.GuidData;
			// These maps are keyed by display name and hold running counts, so a local count adds
			// onto a service count for the same name.
			var periods     = new Dictionary<string, int>();
			var forms       = new Dictionary<string, int>();
			var instrumentations = new Dictionary<string, int>();
			var cninfo      = new Dictionary<string, int>();
			IsInLibrary = isinlibrary;

			if (browse_filterinfo != null) {
				// Summing through TryGetValue means a name listed twice is added up, so
				// ("Baroque", 3) and ("Baroque", 2) give 5.
				foreach (var (name, inittial_count) in browse_filterinfo.periods) { periods[name]     = periods    .TryGetValue(name, out var cur) ? cur + inittial_count : inittial_count; }
				foreach (var (name, inittial_count) in browse_filterinfo.forms) { forms[name]       = forms      .TryGetValue(name, out var cur) ? cur + inittial_count : inittial_count; }
				foreach (var (name, inittial_count) in browse_filterinfo.instrumentations) { instrumentations[name] = instrumentations.TryGetValue(name, out var cur) ? cur + inittial_count : inittial_count; }
				// Only the catalogue system list is checked for null; the other three lists are
				// enumerated directly.
				if (browse_filterinfo.catalogNumberingSystems != null)
					foreach (var (name, inittial_count) in browse_filterinfo.catalogNumberingSystems) { cninfo[name] = cninfo.TryGetValue(name, out var cur) ? cur + inittial_count : inittial_count; }
			}

			if (topfilter != null) {
				// The top filter always runs first; facet clones are appended only when needed, so
				// this list holds one to four filters.
				var topfilters = new List<WorkBrowserLibraryFilter> { topfilter };
				var periodsfilter = topfilter;
				// A clone is made only when the facet has a selection and its mode is Or;
				// otherwise that facet is counted on the top filter pass.
				if (topfilter.Spec.Filter.RequirePeriods.Count + topfilter.Spec.Filter.ExcludePeriods.Count > 0) {
					if (topfilter.Spec.Filter.PeriodsMode == CriteriaMode.Or) {
						topfilters.Add(periodsfilter = topfilter.CloneWith(f => { f.Filter.RequirePeriods.Clear(); f.Filter.ExcludePeriods.Clear(); }));
					}
				}
				var formsfilter = topfilter;
				if (topfilter.Spec.Filter.RequireForms.Count + topfilter.Spec.Filter.ExcludeForms.Count > 0) {
					if (topfilter.Spec.Filter.FormsMode == CriteriaMode.Or) {
						topfilters.Add(formsfilter = topfilter.CloneWith(f => { f.Filter.RequireForms.Clear(); f.Filter.ExcludeForms.Clear(); }));
					}
				}
				var instrumentationsfilter = topfilter;
				if (topfilter.Spec.Filter.RequireInstrumentations.Count + topfilter.Spec.Filter.ExcludeInstrumentations.Count > 0) {
					if (topfilter.Spec.Filter.InstrumentationsMode == CriteriaMode.Or) {
						topfilters.Add(instrumentationsfilter = topfilter.CloneWith(f => { f.Filter.RequireInstrumentations.Clear(); f.Filter.ExcludeInstrumentations.Clear(); }));
					}
				}
				// Each filter pass counts only its own criterion; catalogue systems, library
				// and favourite totals are counted on the top filter pass only.
				foreach (var filter in topfilters) {
					// Every filter in the list rescans the whole unfiltered library set, so each
					// clone costs one full pass.
					foreach (var value in libraryunfiltered.Where(x => filter.Accepts(x))) {
						// These comparisons are by reference: a facet filter that was never cloned
						// is still the top filter, so its counts come from the top pass.
						if (filter == periodsfilter && value.Period != null) {
							periods[value.Period.Name] = periods.TryGetValue(value.Period.Name, out var cur) ? cur + 1 : 1;
						}
						if (filter == formsfilter && value.Form != null) {
							forms[value.Form.Name] = forms.TryGetValue(value.Form.Name, out var cur) ? cur + 1 : 1;
						}
						if (filter == instrumentationsfilter) {
							// The display string is the key, the same one AcceptsImp compares
							// against selected instrumentations.
							if (value?.Instrumentation?.ToDisplayString() is string str) {
								instrumentations[str] = instrumentations.TryGetValue(str, out var cur) ? cur + 1 : 1;
							}
						}
						// Clone passes stop here, so catalogue systems and the library and
						// favourite totals count each accepted work once.
						if (filter != topfilter) continue;
						if (value.CatalogNumbers.Length > 0) {
							foreach (var cn in value.CatalogNumbers) {
								var system = cn.SystemName;
								// WoO numbers are counted under Opus, matching the catalogue sort,
								// which falls back to WoO when ordering by Opus.
								if (system == "WoO") system = "Opus";
								cninfo[system] = cninfo.TryGetValue(system, out var cur) ? cur + 1 : 1;
							}
						}
						IsInLibraryCount++;
						if (value.GetIsFavorite(profileidguid)) {
							IsFavoriteCount++;
						} else {
							IsNotFavoriteCount++;
						}
					}
				}
			}
			// Only browse results with no library work are tallied here; library works were
			// already counted in the top pass, and with no top filter those library counts stay
			// zero.
			foreach (var value in items) {
				if (value.LibraryWork == null) {
					IsNotInLibraryCount++;
					IsNotFavoriteCount++;
				}
			}
			// The facet mode and the selected values (required and excluded together) go to
			// Finish; with no top filter both are null.
			Periods = periods.Finish(topfilter?.Spec.Filter.PeriodsMode, topfilter?.Spec.Filter.RequirePeriods.Concat(topfilter?.Spec.Filter.ExcludePeriods));
			Instrumentations = instrumentations.Finish(topfilter?.Spec.Filter.InstrumentationsMode, topfilter?.Spec.Filter.RequireInstrumentations.Concat(topfilter?.Spec.Filter.ExcludeInstrumentations));
			Forms = forms.Finish(topfilter?.Spec.Filter.FormsMode, topfilter?.Spec.Filter.RequireForms.Concat(topfilter?.Spec.Filter.ExcludeForms));
			// Catalogue systems carry no selection, so Finish gets only null.
			CatalogNumberingSystems = cninfo!.Finish(null);
		}

		public bool IsInLibrary { get; private set; }
		public int IsInLibraryCount { get; private set; }
		public int IsNotInLibraryCount { get; private set; }

		public int IsFavoriteCount { get; private set; }
		public int IsNotFavoriteCount { get; private set; }


		public DataList<HistogramItem<string>> Periods { get; private set; }
		public DataList<HistogramItem<string>> Instrumentations { get; private set; }
		public DataList<HistogramItem<string>> Forms { get; private set; }
		public DataList<HistogramItem<string>> CatalogNumberingSystems { get; private set; }
	}
}
