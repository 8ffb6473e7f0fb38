/*
 * Fills an AlbumQueryCriteria that the caller has already created from a focus dictionary, reading
 * named keys and writing each result into the matching property or collection. Scalar values such
 * as flags, counts, date bounds and modes go to FocusHelpers as setter lambdas. Collection-typed
 * criteria instead pass the property's current object for the helper to fill. The synchronous
 * reads all run first; the genre, performer, production, composer and tag lookups are then started
 * together and awaited as one group. Nothing is returned, since the criteria object is changed in
 * place.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Mobile;

public static class AlbumQueryCriteriaHelpers
{
    /// <summary>
    /// One logger for the class, created once and passed into every FocusHelpers call below so that
    /// the helpers' messages are written through the same logger as this method's own.
    /// </summary>
    static readonly Logger Log = new Logger("mobile/criteria", "roonmobiledebug");

    /// <summary>
    /// Populate an AlbumQueryCriteria from an ExtensionScreen.Focus dictionary.
    /// </summary>
    public static async Task PopulateFromDictionary(JDictionary criteriaDict, AlbumQueryCriteria criteria, Context cx)
    {
        // Any null argument ends the call with only a warning. The returned task completes
        // normally, no exception is thrown and the criteria is left untouched, so a caller cannot
        // tell this case from a successful run except through the log.
        if (criteriaDict == null || criteria == null || cx == null)
        {
            Log.WriteWarning("PopulateFromDictionary called with null parameters");
            return;
        }

        // The location, genre and performer lookups need the API handle, while the tag lookup is
        // given the whole context instead.
        var b = cx.Api;
        // On each call that passes the null check, the complete incoming dictionary is written on
        // one line at info level, which is the place to look when a criterion did not take effect.
        Log.WriteInfo("Populating criteria from focus dictionary: " + criteriaDict.ToOneLine());

        // Basic properties (non-object, JSON-native types)
        FocusHelpers.PopulateReleaseDate(
            criteriaDict,
            minDate => criteria.MinDate = minDate,
            maxDate => criteria.MaxDate = maxDate,
            invert => criteria.InvertDateRange = invert,
            Log);
        // The release-date call above hands one helper three setters (min, max, invert), and the
        // played and added groups likewise hand one helper a require setter and an exclude setter.
        FocusHelpers.PopulateMostPlayed(
            criteriaDict,
            require => criteria.RequireInTheMostPlayedN = require,
            exclude => criteria.ExcludeInTheMostPlayedN = exclude,
            Log);

        FocusHelpers.PopulatePlayedInTheLast(
            criteriaDict,
            require => criteria.RequirePlayedInLastNDays = require,
            exclude => criteria.ExcludePlayedInLastNDays = exclude,
            Log);

        FocusHelpers.PopulateAddedInTheLast(
            criteriaDict,
            require => criteria.RequireImportedInLastNDays = require,
            exclude => criteria.ExcludeImportedInLastNDays = exclude,
            Log);
        // Calls that pass a property value instead of a setter (labels, ratings, channel layouts,
        // sample rates, bit depths, types, locations, formats, image sizes, downloaded ids) give
        // the helper the criteria's current collection object. The helper can only change the
        // criteria through that object and cannot replace it, so these calls rely on the criteria
        // already holding those instances.
        FocusHelpers.PopulateString(criteriaDict, "requireLabels", criteria.RequireLabels, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludeLabels", criteria.ExcludeLabels, Log);
        // PopulateInt fills a collection such as the rating set, whereas PopulateIntField further
        // down sets a single number through a setter; the names differ by one word but the kinds
        // of target do not match.
        FocusHelpers.PopulateInt(criteriaDict, "requireRatings", criteria.RequireRatings, Log);
        FocusHelpers.PopulateInt(criteriaDict, "excludeRatings", criteria.ExcludeRatings, Log);
        // Each flag comes as a require/exclude pair under two separate keys, and each key is read
        // on its own. A dictionary can therefore carry both halves of a pair, and nothing in this
        // method checks one half against the other.
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsPick", val => criteria.RequireIsPick = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsPick", val => criteria.ExcludeIsPick = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsMqa", val => criteria.RequireIsMQA = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsMqa", val => criteria.ExcludeIsMQA = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsLive", val => criteria.RequireIsLive = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsLive", val => criteria.ExcludeIsLive = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsBootleg", val => criteria.RequireIsBootleg = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsBootleg", val => criteria.ExcludeIsBootleg = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsCompilation", val => criteria.RequireIsCompilation = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsCompilation", val => criteria.ExcludeIsCompilation = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasBackCover", val => criteria.RequireHasBackCover = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasBackCover", val => criteria.ExcludeHasBackCover = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasAdditionalImages", val => criteria.RequireHasAdditionalImages = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasAdditionalImages", val => criteria.ExcludeHasAdditionalImages = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasLinerNotes", val => criteria.RequireHasLinerNotes = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasLinerNotes", val => criteria.ExcludeHasLinerNotes = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasPdf", val => criteria.RequireHasPdf = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasPdf", val => criteria.ExcludeHasPdf = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsExportSupported", val => criteria.RequireIsExportSupported = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsExportSupported", val => criteria.ExcludeIsExportSupported = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsDownloadSupported", val => criteria.RequireIsDownloadSupported = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsDownloadSupported", val => criteria.ExcludeIsDownloadSupported = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsBanned", val => criteria.RequireIsBanned = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsBanned", val => criteria.ExcludeIsBanned = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireIsIdentified", val => criteria.RequireIsIdentified = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsIdentified", val => criteria.ExcludeIsIdentified = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasCorruptTracks", val => criteria.RequireHasCorruptTracks = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasCorruptTracks", val => criteria.ExcludeHasCorruptTracks = val, Log);
        // A few criteria are read only in their require form: duplicates, hidden, downloaded ids,
        // favorite and tags have no exclude key in this method.
        FocusHelpers.PopulateBoolean(criteriaDict, "requireDuplicates", val => criteria.RequireDuplicates = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasDate", val => criteria.RequireHasDate = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasDate", val => criteria.ExcludeHasDate = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasGenres", val => criteria.RequireHasGenres = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasGenres", val => criteria.ExcludeHasGenres = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHasMainImage", val => criteria.RequireHasMainImage = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasMainImage", val => criteria.ExcludeHasMainImage = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireHidden", val => criteria.RequireHidden = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireMultipleFileFormats", val => criteria.RequireMultipleFileFormats = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeMultipleFileFormats", val => criteria.ExcludeMultipleFileFormats = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "requireContiguousTracks", val => criteria.RequireContiguousTracks = val, Log);
        FocusHelpers.PopulateBoolean(criteriaDict, "excludeContiguousTracks", val => criteria.ExcludeContiguousTracks = val, Log);
        // Track, media and lossy bit-rate bounds are separate min and max keys, and this method
        // makes no comparison between a minimum and its maximum.
        FocusHelpers.PopulateIntField(criteriaDict, "minTrackCount", val => criteria.MinTrackCount = val, Log);
        FocusHelpers.PopulateIntField(criteriaDict, "maxTrackCount", val => criteria.MaxTrackCount = val, Log);
        FocusHelpers.PopulateIntField(criteriaDict, "minMediaCount", val => criteria.MinMediaCount = val, Log);
        FocusHelpers.PopulateIntField(criteriaDict, "maxMediaCount", val => criteria.MaxMediaCount = val, Log);
        FocusHelpers.PopulateString(criteriaDict, "requireChannelLayout", criteria.RequireChannelLayout, Log);
        FocusHelpers.PopulateString(criteriaDict, "excludeChannelLayout", criteria.ExcludeChannelLayout, Log);
        FocusHelpers.PopulateInt(criteriaDict, "requireSampleRates", criteria.RequireSampleRates, Log);
        FocusHelpers.PopulateInt(criteriaDict, "excludeSampleRates", criteria.ExcludeSampleRates, Log);
        FocusHelpers.PopulateIntField(criteriaDict, "minLossyBitRate", val => criteria.MinLossyBitRate = val, Log);
        FocusHelpers.PopulateIntField(criteriaDict, "maxLossyBitRate", val => criteria.MaxLossyBitRate = val, Log);
        FocusHelpers.PopulateInt(criteriaDict, "requireBitsPerSample", criteria.RequireBitsPerSample, Log);
        FocusHelpers.PopulateInt(criteriaDict, "excludeBitsPerSample", criteria.ExcludeBitsPerSample, Log);
        FocusHelpers.PopulateAlbumType(criteriaDict, "requireTypes", criteria.RequireTypes, Log);
        FocusHelpers.PopulateAlbumType(criteriaDict, "excludeTypes", criteria.ExcludeTypes, Log);
        FocusHelpers.PopulateLocations(criteriaDict, "requireLocations", criteria.RequireLocations, b, Log);
        FocusHelpers.PopulateLocations(criteriaDict, "excludeLocations", criteria.ExcludeLocations, b, Log);
        // Key and property names differ in places. For example, requireFormats fills
        // RequireFileFormats, requireDownloadedIds fills RequireDownloadedAlbumIds, and
        // requireFavorite, requireGenres and requireTagIds feed RequireIsFavorite,
        // RequireGenreObjects and RequireTags. Renaming a property therefore does not rename the
        // key the dictionary must contain.
        FocusHelpers.PopulateFileFormats(criteriaDict, "requireFormats", criteria.RequireFileFormats, Log);
        FocusHelpers.PopulateFileFormats(criteriaDict, "excludeFormats", criteria.ExcludeFileFormats, Log);
        FocusHelpers.PopulateImageSizes(criteriaDict, "requireMainImageSizes", criteria.RequireMainImageSizes, Log);
        FocusHelpers.PopulateImageSizes(criteriaDict, "excludeMainImageSizes", criteria.ExcludeMainImageSizes, Log);
        FocusHelpers.PopulateDownloadedAlbumIds(criteriaDict, "requireDownloadedIds", criteria.RequireDownloadedAlbumIds, Log);

        // Favorites
        FocusHelpers.PopulateBoolean(criteriaDict, "requireFavorite", val => criteria.RequireIsFavorite = val, Log);

        // Criteria modes
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "genresMode", mode => criteria.GenresMode = mode, Log);
        // The modes are set before the genre, performer, production and composer lists are
        // resolved below, and nothing in this method links a mode to whether its list ends up
        // filled.
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "performersMode", mode => criteria.PerformersMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "productionMode", mode => criteria.ProductionMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "composersMode", mode => criteria.ComposersMode = mode, Log);
        FocusHelpers.PopulateCriteriaMode(criteriaDict, "labelsMode", mode => criteria.LabelsMode = mode, Log);

        // Complex object lists (concurrent)
        await Task.WhenAll(new List<Task>
        {
            FocusHelpers.PopulateGenres(criteriaDict, "requireGenres", criteria.RequireGenreObjects, b, Log),
            FocusHelpers.PopulateGenres(criteriaDict, "excludeGenres", criteria.ExcludeGenreObjects, b, Log),
            FocusHelpers.PopulatePerformers(criteriaDict, "requirePerformers", criteria.RequirePerformers, b, Log),
            FocusHelpers.PopulatePerformers(criteriaDict, "excludePerformers", criteria.ExcludePerformers, b, Log),
            FocusHelpers.PopulatePerformers(criteriaDict, "requireProduction", criteria.RequireProduction, b, Log),
            FocusHelpers.PopulatePerformers(criteriaDict, "excludeProduction", criteria.ExcludeProduction, b, Log),
            FocusHelpers.PopulatePerformers(criteriaDict, "requireComposers", criteria.RequireComposers, b, Log),
            FocusHelpers.PopulatePerformers(criteriaDict, "excludeComposers", criteria.ExcludeComposers, b, Log),
            FocusHelpers.PopulateTags(criteriaDict, "requireTagIds", criteria.RequireTags, cx, Log),
        });

        // Reached only after every lookup task has finished. The nine tasks are started while the
        // list is built and run concurrently, each given a different target collection. If any of
        // them faults, the await rethrows once all have ended, this line is skipped, and the
        // synchronous settings made above stay in place.
        Log.WriteInfo("Criteria population complete");
    }
}
