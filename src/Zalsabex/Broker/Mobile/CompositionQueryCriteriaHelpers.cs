/*
 * Fills a WorkQueryCriteria from a focus dictionary. Ban, favorite and classical-composer flags,
 * performance-count bounds, instrumentation, form and period strings, locations and four criteria
 * modes are read synchronously, and then the composer lists and tags are resolved together. Unlike
 * the other helpers here, this method is an extension on JDictionary, so it can also be called as
 * criteriaDict.PopulateFromDictionary(criteria, cx).
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Mobile;

public static class CompositionQueryCriteriaHelpers
{
    static readonly Logger Log = new Logger("mobile/composition_criteria", "roonmobiledebug");

    /// <summary>
    /// Populate a WorkQueryCriteria from an ExtensionScreen.Focus dictionary.
    /// </summary>
    public static async Task PopulateFromDictionary(this JDictionary criteriaDict, WorkQueryCriteria criteria, Context cx)
    {
        // Because this is an extension method, a call on a null dictionary reference still reaches
        // this line instead of throwing, and this check turns that call into a logged warning and
        // an early return.
        if (criteriaDict == null || criteria == null || cx == null)
        {
            Log.WriteWarning("PopulateFromDictionary called with null parameters");
            return;
        }

        var b = cx.Api;
        Log.WriteInfo("Populating composition criteria from focus dictionary: " + criteriaDict.ToOneLine());

        // Basic boolean properties
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsBanned", val => criteria.RequireIsBanned = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsBanned", val => criteria.ExcludeIsBanned = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireFavorite", val => criteria.RequireIsFavorite = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasClassicalComposer", val => criteria.RequireHasClassicalComposer = val, Log);

        // Numeric properties
        FocusHelpers.PopulateIntField(criteriaDict, "minPerformanceCount", val => criteria.MinPerformanceCount = val, Log);
        // Min and max are separate keys, and nothing in this method requires the minimum to be
        // below the maximum.
        FocusHelpers.PopulateIntField(criteriaDict, "maxPerformanceCount", val => criteria.MaxPerformanceCount = val, Log);

        // String/ID properties
        FocusHelpers.PopulateString(criteriaDict, "requireInstrumentations", criteria.RequireInstrumentations, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludeInstrumentations", criteria.ExcludeInstrumentations, Log);
        FocusHelpers.PopulateString(criteriaDict, "requireForms", criteria.RequireForms, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludeForms", criteria.ExcludeForms, Log);
        FocusHelpers.PopulateString(criteriaDict, "requirePeriods", criteria.RequirePeriods, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludePeriods", criteria.ExcludePeriods, Log);

        // Lists
        FocusHelpers.PopulateLocations(criteriaDict, "requireLocations", criteria.RequireLocations, b, Log);
        FocusHelpers.PopulateLocations(criteriaDict, "excludeLocations", criteria.ExcludeLocations, b, Log);

        // Criteria modes
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "instrumentationsMode", mode => criteria.InstrumentationsMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "formsMode", mode => criteria.FormsMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "periodsMode", mode => criteria.PeriodsMode = mode, Log);
        // The composers mode is set now, while the composer lists are filled by the awaited
        // lookups. Composers are resolved with PopulatePerformers, the same helper the album code
        // uses for composers and production.
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "composersMode", mode => criteria.ComposersMode = mode, Log);

        // Complex object lists (concurrent)
        await Task.WhenAll(new List<Task>
        {
            FocusHelpers.PopulatePerformers(criteriaDict, "requireComposers", criteria.RequireComposers, b, Log),
            FocusHelpers.PopulatePerformers(criteriaDict, "excludeComposers", criteria.ExcludeComposers, b, Log),
            FocusHelpers.PopulateTags(criteriaDict, "requireTagIds", criteria.RequireTags, cx, Log),
        });

        // Logged only after the two composer lookups and the tag lookup have all ended without a
        // fault; otherwise the await rethrows and the values already set above remain.
        Log.WriteInfo("Composition criteria population complete");
    }
}
