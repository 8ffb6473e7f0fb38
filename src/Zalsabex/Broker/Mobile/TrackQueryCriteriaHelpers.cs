/*
 * Fills a TrackQueryCriteria from a dictionary of focus settings so that a mobile request can
 * drive a track query. A single entry method checks its inputs and then hands each dictionary key
 * to a FocusHelpers routine, along with either a setter lambda or the criteria's own collection to
 * fill. Date, count, string, integer, boolean, location, format and mode fields are handled one
 * after another. Genre, performer and tag lookups then start together and are awaited as a group.
 * Progress and the raw input are written to a static logger shared by every call.
 */
namespace Zalsabex.Broker.Mobile
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Base;
    using Zalsabex.Broker.Api;
    using Zalsabex.Logging;

    /// <summary>
    /// Stateless helper; its only field is the shared logger, so concurrent calls share nothing but
    /// log output.
    /// </summary>
    public static class TrackQueryCriteriaHelpers
    {
        /// <summary>
        /// The criteria object is changed in place. Callers must await the returned task before
        /// reading the genre, performer, production, composer or tag collections, because those are
        /// filled only by the lookups awaited at the end.
        /// </summary>
        public static async Task PopulateFromDictionary(JDictionary criteriaDict, TrackQueryCriteria criteria, Context cx)
        {
            // Any null argument ends the call with only a warning, leaving the criteria exactly as
            // it was; the caller gets no error and cannot tell this from a dictionary with no
            // usable keys.
            if (criteriaDict == null || criteria == null || cx == null)
            {
                Log.WriteWarning("PopulateFromDictionary called with null parameters");
                return;
            }

            // The API is read once and passed to the location, genre and performer helpers. The
            // tag helper is given the whole context instead.
            var rootApi = cx.Api;
            // The whole dictionary is logged at info level on every call, so log size grows with
            // the request.
            Log.WriteInfo($"Populating track criteria from focus dictionary: {criteriaDict.ToOneLine()}");

            // Populate date range fields
            FocusHelpers.PopulateReleaseDate(criteriaDict,
                minDate => criteria.MinDate = minDate,
                maxDate => criteria.MaxDate = maxDate,
                invert => criteria.InvertDateRange = invert,
                Log);

            // For each setter, the helper's value is cast to int? before it is stored in the
            // nullable day-count properties.
            FocusHelpers.PopulatePlayedInTheLast(criteriaDict,
                require => criteria.RequirePlayedInLastNDays = (int?)require,
                exclude => criteria.ExcludePlayedInLastNDays = (int?)exclude,
                Log);

            FocusHelpers.PopulateAddedInTheLast(criteriaDict,
                require => criteria.RequireImportedInLastNDays = (int?)require,
                exclude => criteria.ExcludeImportedInLastNDays = (int?)exclude,
                Log);

            // Simple value fields
            FocusHelpers.PopulateString(criteriaDict, "requireChannelLayout", criteria.RequireChannelLayout, Log);
            // Collection-valued properties are passed rather than assigned. Because nothing is
            // written back, any change can only reach the criteria by altering that collection
            // object in place.
            FocusHelpers.PopulateString(criteriaDict, "excludeChannelLayout", criteria.ExcludeChannelLayout, Log);
            FocusHelpers.PopulateInt(criteriaDict, "requireSampleRates", criteria.RequireSampleRates, Log);
            FocusHelpers.PopulateInt(criteriaDict, "excludeSampleRates", criteria.ExcludeSampleRates, Log);
            // Bit-rate bounds are scalar properties, so they go through a setter lambda rather
            // than a collection argument.
            FocusHelpers.PopulateIntField(criteriaDict, "minLossyBitRate", val => criteria.MinLossyBitRate = (int?)val, Log);
            FocusHelpers.PopulateIntField(criteriaDict, "maxLossyBitRate", val => criteria.MaxLossyBitRate = (int?)val, Log);
            FocusHelpers.PopulateInt(criteriaDict, "requireBitsPerSample", criteria.RequireBitsPerSample, Log);
            FocusHelpers.PopulateInt(criteriaDict, "excludeBitsPerSample", criteria.ExcludeBitsPerSample, Log);

            // Boolean flags
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsPick", val => criteria.RequireIsPick = val, Log);
            // Flags come in require/exclude pairs per key. This code does nothing to stop both
            // members of a pair from being set.
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsPick", val => criteria.ExcludeIsPick = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsMqa", val => criteria.RequireIsMQA = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsMqa", val => criteria.ExcludeIsMQA = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsLive", val => criteria.RequireIsLive = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsLive", val => criteria.ExcludeIsLive = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireHasLyrics", val => criteria.RequireHasLyrics = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeHasLyrics", val => criteria.ExcludeHasLyrics = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsExportSupported", val => criteria.RequireIsExportSupported = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsExportSupported", val => criteria.ExcludeIsExportSupported = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsDownloadSupported", val => criteria.RequireIsDownloadSupported = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsDownloadSupported", val => criteria.ExcludeIsDownloadSupported = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsBanned", val => criteria.RequireIsBanned = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsBanned", val => criteria.ExcludeIsBanned = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsIdentified", val => criteria.RequireIsIdentified = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsIdentified", val => criteria.ExcludeIsIdentified = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsCorrupt", val => criteria.RequireIsCorrupt = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsCorrupt", val => criteria.ExcludeIsCorrupt = val, Log);
            // Hidden and favorite have only a require key here.
            FocusHelpers.PopulateBoolean(criteriaDict, "requireHidden", val => criteria.RequireHidden = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireIsAvailable", val => criteria.RequireIsAvailable = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "excludeIsAvailable", val => criteria.ExcludeIsAvailable = val, Log);
            FocusHelpers.PopulateBoolean(criteriaDict, "requireFavorite", val => criteria.RequireIsFavorite = val, Log);

            // Locations
            FocusHelpers.PopulateLocations(criteriaDict, "requireLocations", criteria.RequireLocations, rootApi, Log);
            // Location helpers run synchronously, so they finish before any async lookup below
            // starts.
            FocusHelpers.PopulateLocations(criteriaDict, "excludeLocations", criteria.ExcludeLocations, rootApi, Log);

            // File formats
            FocusHelpers.PopulateFileFormats(criteriaDict, "requireFormats", criteria.RequireFileFormats, Log);
            FocusHelpers.PopulateFileFormats(criteriaDict, "excludeFormats", criteria.ExcludeFileFormats, Log);

            // Criteria modes
            FocusHelpers.PopulateCriteriaMode(criteriaDict, "genresMode", mode => criteria.GenresMode = mode, Log);
            FocusHelpers.PopulateCriteriaMode(criteriaDict, "performersMode", mode => criteria.PerformersMode = mode, Log);
            FocusHelpers.PopulateCriteriaMode(criteriaDict, "productionMode", mode => criteria.ProductionMode = mode, Log);
            FocusHelpers.PopulateCriteriaMode(criteriaDict, "composersMode", mode => criteria.ComposersMode = mode, Log);

            // Async lookups
            var tasks = new List<Task>
            {
                FocusHelpers.PopulateGenres(criteriaDict, "requireGenres", criteria.RequireGenreObjects, rootApi, Log),
                FocusHelpers.PopulateGenres(criteriaDict, "excludeGenres", criteria.ExcludeGenreObjects, rootApi, Log),
                FocusHelpers.PopulatePerformers(criteriaDict, "requirePerformers", criteria.RequirePerformers, rootApi, Log),
                FocusHelpers.PopulatePerformers(criteriaDict, "excludePerformers", criteria.ExcludePerformers, rootApi, Log),
                FocusHelpers.PopulatePerformers(criteriaDict, "requireProduction", criteria.RequireProduction, rootApi, Log),
                FocusHelpers.PopulatePerformers(criteriaDict, "excludeProduction", criteria.ExcludeProduction, rootApi, Log),
                FocusHelpers.PopulatePerformers(criteriaDict, "requireComposers", criteria.RequireComposers, rootApi, Log),
                FocusHelpers.PopulatePerformers(criteriaDict, "excludeComposers", criteria.ExcludeComposers, rootApi, Log),
                FocusHelpers.PopulateTags(criteriaDict, "requireTagIds", criteria.RequireTags, cx, Log),
            };

            // Each task in the list starts as soon as it is created in the initializer, so all
            // nine lookups run concurrently and write to separate collections. WhenAll waits for
            // every one of them. If any lookup faults, awaiting here rethrows its exception to the
            // caller, and the completion message below is not logged.
            await Task.WhenAll(tasks);

            Log.WriteInfo("Track criteria population complete");
        }

        /// <summary>
        /// Initialized before any code reads the class's static fields. Every call writes through
        /// this one instance.
        /// </summary>
        private static readonly Logger Log = new Logger("mobile/track_criteria", "roonmobiledebug", null, null, null, false);
    }
}
