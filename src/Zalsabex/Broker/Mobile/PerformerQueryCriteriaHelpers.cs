/*
 * Fills a PerformerQueryCriteria from a focus dictionary. Genre, export, ban and favorite flags,
 * album-count bounds, countries, locations, performer types and two modes are read first, and then
 * the genre and tag lookups are started together and awaited. The composer helper fills this same
 * criteria type from a different key set.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Mobile;

public static class PerformerQueryCriteriaHelpers
{
    static readonly Logger Log = new Logger("mobile/performer_criteria", "roonmobiledebug");

    /// <summary>
    /// Populate a PerformerQueryCriteria from an ExtensionScreen.Focus dictionary.
    /// </summary>
    public static async Task PopulateFromDictionary(JDictionary criteriaDict, PerformerQueryCriteria criteria, Context cx)
    {
        // Null arguments produce a warning and an early, successful return with the criteria
        // unchanged.
        if (criteriaDict == null || criteria == null || cx == null)
        {
            Log.WriteWarning("PopulateFromDictionary called with null parameters");
            return;
        }

        var b = cx.Api;
        Log.WriteInfo("Populating performer criteria from focus dictionary: " + criteriaDict.ToOneLine());

        // Basic boolean properties
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasGenres", val => criteria.RequireHasGenres = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasGenres", val => criteria.ExcludeHasGenres = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsExportSupported", val => criteria.RequireIsExportSupported = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsExportSupported", val => criteria.ExcludeIsExportSupported = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsBanned", val => criteria.RequireIsBanned = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsBanned", val => criteria.ExcludeIsBanned = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireFavorite", val => criteria.RequireIsFavorite = val, Log);

        // Numeric properties
        FocusHelpers.PopulateIntField(criteriaDict, "minAlbumCount", val => criteria.MinAlbumCount = val, Log);
        // Min and max album counts are independent keys, and this method does not check that the
        // minimum is below the maximum.
        FocusHelpers.PopulateIntField(criteriaDict, "maxAlbumCount", val => criteria.MaxAlbumCount = val, Log);

        // String properties
        FocusHelpers.PopulateString(criteriaDict, "requireCountries", criteria.RequireCountries, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludeCountries", criteria.ExcludeCountries, Log);

        // Lists
        FocusHelpers.PopulateLocations(criteriaDict, "requireLocations", criteria.RequireLocations, b, Log);
        FocusHelpers.PopulateLocations(criteriaDict, "excludeLocations", criteria.ExcludeLocations, b, Log);
        // Performer types go through the generic enum helper with PerformerType as the type
        // argument, unlike album types, which have their own helper; the existing RequireTypes and
        // ExcludeTypes collections are passed as the targets.
        FocusHelpers.PopulateEnum<PerformerType>(criteriaDict, "requireTypes", criteria.RequireTypes, Log);
        FocusHelpers.PopulateEnum<PerformerType>(criteriaDict, "excludeTypes", criteria.ExcludeTypes, Log);

        // Criteria modes
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "countriesMode", mode => criteria.CountriesMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "genresMode", mode => criteria.GenresMode = mode, Log);

        // Complex object lists (concurrent)
        await Task.WhenAll(new List<Task>
        {
            FocusHelpers.PopulateGenres(criteriaDict, "requireGenres", criteria.RequireGenreObjects, b, Log),
            FocusHelpers.PopulateGenres(criteriaDict, "excludeGenres", criteria.ExcludeGenreObjects, b, Log),
            FocusHelpers.PopulateTags(criteriaDict, "requireTagIds", criteria.RequirePerformerTags, cx, Log),
        });

        // Reached once the genre and tag tasks have all finished, with tags placed in
        // RequirePerformerTags. A fault in any task is rethrown by the await, so this message is
        // missing from the log for that call.
        Log.WriteInfo("Performer criteria population complete");
    }
}
