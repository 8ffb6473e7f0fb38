/*
 * Fills a PerformerQueryCriteria from a focus dictionary using the composer key set: export, ban,
 * favorite and classical-composer flags, period, country and birth- and death-place strings,
 * locations and five criteria modes. The performer helper fills the same criteria type from
 * different keys, so album counts and performer types are not touched here. Synchronous reads run
 * first, then the two genre lookups and the tag lookup are started together and awaited.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Mobile;

public static class ComposerQueryCriteriaHelpers
{
    /// <summary>
    /// Created with its own name rather than sharing the performer helper's logger, even though
    /// both fill the same criteria type.
    /// </summary>
    static readonly Logger Log = new Logger("mobile/composer_criteria", "roonmobiledebug");

    /// <summary>
    /// Populate a PerformerQueryCriteria (used for composers) from an ExtensionScreen.Focus dictionary.
    /// </summary>
    public static async Task PopulateFromDictionary(JDictionary criteriaDict, PerformerQueryCriteria criteria, Context cx)
    {
        // A null argument only logs a warning and returns, leaving the criteria as the caller
        // built it without any exception reaching the caller.
        if (criteriaDict == null || criteria == null || cx == null)
        {
            Log.WriteWarning("PopulateFromDictionary called with null parameters");
            return;
        }

        var b = cx.Api;
        Log.WriteInfo("Populating composer criteria from focus dictionary: " + criteriaDict.ToOneLine());

        // Basic boolean properties
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsExportSupported", val => criteria.RequireIsExportSupported = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsExportSupported", val => criteria.ExcludeIsExportSupported = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsBanned", val => criteria.RequireIsBanned = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsBanned", val => criteria.ExcludeIsBanned = val, Log);
        // The key is requireFavorite but the property is RequireIsFavorite; the key is the name
        // the dictionary must use.
        FocusHelpers.PopulateBoolean(criteriaDict, "requireFavorite", val => criteria.RequireIsFavorite = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsClassicalComposer", val => criteria.RequireIsClassicalComposer = val, Log);

        // String properties
        FocusHelpers.PopulateString(criteriaDict, "requirePeriods", criteria.RequirePeriods, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludePeriods", criteria.ExcludePeriods, Log);
        FocusHelpers.PopulateString(criteriaDict, "requireCountries", criteria.RequireCountries, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludeCountries", criteria.ExcludeCountries, Log);
        FocusHelpers.PopulateString(criteriaDict, "requireBirthPlaces", criteria.RequireBirthPlaces, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludeBirthPlaces", criteria.ExcludeBirthPlaces, Log);
        FocusHelpers.PopulateString(criteriaDict, "requireDeathPlaces", criteria.RequireDeathPlaces, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludeDeathPlaces", criteria.ExcludeDeathPlaces, Log);

        // Lists
        FocusHelpers.PopulateLocations(criteriaDict, "requireLocations", criteria.RequireLocations, b, Log);
        FocusHelpers.PopulateLocations(criteriaDict, "excludeLocations", criteria.ExcludeLocations, b, Log);

        // Criteria modes
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "periodsMode", mode => criteria.PeriodsMode = mode, Log);
        // The genres mode is read here, while the genre lists are resolved later in the awaited
        // group.
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "genresMode", mode => criteria.GenresMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "countriesMode", mode => criteria.CountriesMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "birthPlacesMode", mode => criteria.BirthPlacesMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "deathPlacesMode", mode => criteria.DeathPlacesMode = mode, Log);

        // Complex object lists (concurrent)
        await Task.WhenAll(new List<Task>
        {
            FocusHelpers.PopulateGenres(criteriaDict, "requireGenres", criteria.RequireGenreObjects, b, Log),
            FocusHelpers.PopulateGenres(criteriaDict, "excludeGenres", criteria.ExcludeGenreObjects, b, Log),
            FocusHelpers.PopulateTags(criteriaDict, "requireTagIds", criteria.RequirePerformerTags, cx, Log),
        });

        // Runs only once the three lookup tasks have all finished; a fault in any of them is
        // rethrown by the await and skips this message. Tags go into RequirePerformerTags here,
        // not into a RequireTags property.
        Log.WriteInfo("Composer criteria population complete");
    }
}
