/*
 * Converts track query criteria between the broker's TrackQueryCriteria object and the
 * MusicQuery.TrackCriteria message, resolving performer, location, tag and genre entries against a
 * Library in both directions. Deserialize decodes a binary message, checks its version, picks the
 * default combining mode for unset modes and maps each field across. Serialize and Stringify both
 * build the message through get_messaging_criteria and differ only in emitting binary or JSON
 * text. Reading passes one shared flag by ref through the required performer, location and tag
 * lookups and stores its final value as RequiresMissingItems. Writing always stamps version 1.
 */
using System;
using System.Linq;
using MusicDb;
using MessagePack;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music.QueryExtensions;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Holds no state: each method takes the Library it needs as an argument, and the list
    /// conversions in both directions pass that library to the query extension methods, so the same
    /// criteria can be converted against whichever library the caller supplies.
    /// </summary>
    public static class TrackQueryCriteriaSerializer
    {
        /// <summary>
        /// Throws FormatException for any version other than 1 or 2. Plain values such as labels,
        /// ratings, sample rates, play counts and day counts are assigned directly, while
        /// performer, location, tag and genre lists go through library-aware conversions. Booleans,
        /// dates and modes pass through the FromQuery* helpers.
        /// </summary>
        public static TrackQueryCriteria Deserialize(Library library, byte[] bytes)
        {
            // The explicit cast throws InvalidCastException if the bytes decode to a message type
            // other than MusicQuery.TrackCriteria, so callers must only hand this method
            // track-criteria payloads.
            var msg = (MusicQuery.TrackCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);

            // we provide two stable API modes
            if (msg.Version != 1 && msg.Version != 2)
                throw new System.FormatException("unsupported version for track query: " + msg.Version);
            // Only *Mode fields for which FromQuery yields null fall back to this value, and an
            // explicit mode in the message takes precedence through ??. Example: a version-1
            // message with no PerformersMode produces PerformersMode = Or, and the same message
            // tagged version 2 produces And.
            CriteriaMode emptySetMode = msg.Version == 1 ? CriteriaMode.Or : CriteriaMode.And;

            // Only the Require* performer, location and tag lists receive this flag by ref.
            // Exclude lists never set it, so a missing excluded item does not mark the filter as
            // needing absent items.
            bool requiresMissingItems = false;
            // FromQueryTagList needs a ref flag for the excluded tag lookup as well. Giving it
            // this separate local keeps whatever that lookup reports out of requiresMissingItems,
            // which alone feeds RequiresMissingItems.
            bool excludedTagsMissing = false;

            // RequiresMissingItems must stay the last member assigned. Object initializer
            // assignments run in the order written, so moving it above any Require* lookup would
            // capture the flag before that lookup could set it. A null Ordering or Direction
            // becomes enum value 0. NormalizeSeed receives true only when the raw msg.Ordering
            // equals 16, and a null ordering compares false. Genres are kept twice: once as the
            // raw name strings and once as the objects resolved from the library. Both file format
            // lists must be non-null, because Select throws ArgumentNullException on null.
            return new TrackQueryCriteria
            {
                UiLanguage = msg.UiLanguage,
                Ordering = new TrackQueryOrdering { Ordering = (TrackOrdering)(msg.Ordering ?? 0), Direction = (OrderingDirection)(msg.Direction ?? 0), RandomSeed = SortEnv.NormalizeSeed(msg.Ordering==16,msg.RandomSeed) },
                TrackTitleTextFilter = msg.TrackTitleTextFilter,
                AlbumTitleTextFilter = msg.AlbumTitleTextFilter,
                AlbumPerformedByTextFilter = msg.AlbumPerformedByTextFilter,
                TrackMainPerformerTextFilter = msg.TrackMainPerformerTextFilter,
                TrackComposerTextFilter = msg.TrackComposerTextFilter,
                PathTextFilter = msg.PathTextFilter,
                TextFilter = msg.TextFilter,
                TextFilterIgnoresMainPerformer = msg.TextFilterIgnoresMainPerformer.FromQueryBoolean(),
                MainPerformersMode= msg.MainPerformersMode.FromQuery() ?? emptySetMode,
                RequireMainPerformers= msg.RequireMainPerformers.FromQueryPerformerList(library, ref requiresMissingItems),
                ExcludeMainPerformers = msg.ExcludeMainPerformers.FromQueryPerformerList(library),
                PerformersMode= msg.PerformersMode.FromQuery() ?? emptySetMode,
                RequirePerformers= msg.RequirePerformers.FromQueryPerformerList(library, ref requiresMissingItems),
                ExcludePerformers = msg.ExcludePerformers.FromQueryPerformerList(library),
                ComposersMode= msg.ComposersMode.FromQuery() ?? emptySetMode,
                RequireComposers= msg.RequireComposers.FromQueryPerformerList(library, ref requiresMissingItems),
                ExcludeComposers = msg.ExcludeComposers.FromQueryPerformerList(library),
                ConductorsMode= msg.ConductorsMode.FromQuery() ?? emptySetMode,
                RequireConductors= msg.RequireConductors.FromQueryPerformerList(library, ref requiresMissingItems),
                ExcludeConductors = msg.ExcludeConductors.FromQueryPerformerList(library),
                ProductionMode= msg.ProductionMode.FromQuery() ?? emptySetMode,
                RequireProduction= msg.RequireProduction.FromQueryPerformerList(library, ref requiresMissingItems),
                ExcludeProduction = msg.ExcludeProduction.FromQueryPerformerList(library),
                RequireLocations = msg.RequireLocations.FromQueryLocationList(library, ref requiresMissingItems),
                ExcludeLocations = msg.ExcludeLocations.FromQueryLocationList(library),
                RequireTags = msg.RequireTagIds.FromQueryTagList(library, msg.RequireTags, ref requiresMissingItems),
                ExcludeTags = msg.ExcludeTagIds.FromQueryTagList(library, msg.ExcludeTags, ref excludedTagsMissing),
                LabelsMode = msg.LabelsMode.FromQuery() ?? emptySetMode,
                RequireLabels = msg.RequireLabels,
                ExcludeLabels = msg.ExcludeLabels,
                GenresMode = msg.GenresMode.FromQuery() ?? emptySetMode,
                RequireGenres = msg.RequireGenres,
                ExcludeGenres = msg.ExcludeGenres,
                RequireGenreObjects = msg.RequireGenres.FromQueryGenreList(library),
                ExcludeGenreObjects = msg.ExcludeGenres.FromQueryGenreList(library),
                MinDate = msg.MinDate.FromQueryDate(),
                MaxDate = msg.MaxDate.FromQueryDate(),
                InvertDateRange = msg.InvertDateRange.FromQueryBoolean(),
                MinImportDate = msg.MinImportDate.FromQueryDate(),
                MaxImportDate = msg.MaxImportDate.FromQueryDate(),
                InvertImportDateRange = msg.InvertImportDateRange.FromQueryBoolean(),
                RequirePlayedInLastNDays = msg.RequirePlayedInLastNDays,
                ExcludePlayedInLastNDays = msg.ExcludePlayedInLastNDays,
                RequireImportedInLastNDays = msg.RequireImportedInLastNDays,
                ExcludeImportedInLastNDays = msg.ExcludeImportedInLastNDays,
                RequireRatings = msg.RequireRatings,
                ExcludeRatings = msg.ExcludeRatings,
                RequireIsFavorite = msg.RequireIsFavorite.FromQueryBoolean(),
                ExcludeIsFavorite = msg.ExcludeIsFavorite.FromQueryBoolean(),
                RequireIsBanned = msg.RequireIsBanned.FromQueryBoolean(),
                ExcludeIsBanned = msg.ExcludeIsBanned.FromQueryBoolean(),
                RequireIsBannedAlbum = msg.RequireIsBannedAlbum.FromQueryBoolean(),
                ExcludeIsBannedAlbum = msg.ExcludeIsBannedAlbum.FromQueryBoolean(),
                RequireIsPick = msg.RequireIsPick.FromQueryBoolean(),
                ExcludeIsPick = msg.ExcludeIsPick.FromQueryBoolean(),
                RequireIsLive = msg.RequireIsLive.FromQueryBoolean(),
                ExcludeIsLive = msg.ExcludeIsLive.FromQueryBoolean(),
                RequireHasLyrics = msg.RequireHasLyrics.FromQueryBoolean(),
                ExcludeHasLyrics = msg.ExcludeHasLyrics.FromQueryBoolean(),
                RequireInTheMostPlayedN = msg.RequireInTheMostPlayedN,
                ExcludeInTheMostPlayedN = msg.ExcludeInTheMostPlayedN,
                IncludeHidden = msg.IncludeHidden.FromQueryBoolean(),
                RequireHidden = msg.RequireHidden.FromQueryBoolean(),
                RequireIsTidal = msg.RequireIsTidal.FromQueryBoolean(),
                ExcludeIsTidal = msg.ExcludeIsTidal.FromQueryBoolean(),
                RequireIsQobuz = msg.RequireIsQobuz.FromQueryBoolean(),
                ExcludeIsQobuz = msg.ExcludeIsQobuz.FromQueryBoolean(),
                RequireIsLossy = msg.RequireIsLossy.FromQueryBoolean(),
                ExcludeIsLossy = msg.ExcludeIsLossy.FromQueryBoolean(),
                RequireIsLossless = msg.RequireIsLossless.FromQueryBoolean(),
                ExcludeIsLossless = msg.ExcludeIsLossless.FromQueryBoolean(),
                RequireIsLocal = msg.RequireIsLocal.FromQueryBoolean(),
                ExcludeIsLocal = msg.ExcludeIsLocal.FromQueryBoolean(),
                MinPlayCount = msg.MinPlayCount,
                MaxPlayCount = msg.MaxPlayCount,
                RequireIsExportSupported = msg.RequireIsExportSupported.FromQueryBoolean(),
                ExcludeIsExportSupported = msg.ExcludeIsExportSupported.FromQueryBoolean(),
                RequireIsDownloadSupported = msg.RequireIsDownloadSupported.FromQueryBoolean(),
                ExcludeIsDownloadSupported = msg.ExcludeIsDownloadSupported.FromQueryBoolean(),
                RequireIsAvailable = msg.RequireIsAvailable.FromQueryBoolean(),
                ExcludeIsAvailable = msg.ExcludeIsAvailable.FromQueryBoolean(),
                RequireIsMQA = msg.RequireIsMQA.FromQueryBoolean(),
                ExcludeIsMQA = msg.ExcludeIsMQA.FromQueryBoolean(),
                RequireInDirectory = msg.RequireInDirectory,
                RequireSampleRates = msg.RequireSampleRates,
                ExcludeSampleRates = msg.ExcludeSampleRates,
                MinLossyBitRate = msg.MinLossyBitRate,
                MaxLossyBitRate = msg.MaxLossyBitRate,
                MinLoudnessRange = msg.MinLoudnessRange,
                MaxLoudnessRange = msg.MaxLoudnessRange,
                RequireBitsPerSample = msg.RequireBitsPerSample,
                ExcludeBitsPerSample = msg.ExcludeBitsPerSample,
                RequireChannelLayout = msg.RequireChannelLayout,
                ExcludeChannelLayout = msg.ExcludeChannelLayout,
                RequireFileFormats = msg.RequireFileFormats.Select(x => (Zalsabex.Broker.Api.FileFormat)x).ToList(),
                ExcludeFileFormats = msg.ExcludeFileFormats.Select(x => (Zalsabex.Broker.Api.FileFormat)x).ToList(),
                RequireIsCorrupt = msg.RequireIsCorrupt.FromQueryBoolean(),
                ExcludeIsCorrupt = msg.ExcludeIsCorrupt.FromQueryBoolean(),
                RequireIsIdentified = msg.RequireIsIdentified.FromQueryBoolean(),
                ExcludeIsIdentified = msg.ExcludeIsIdentified.FromQueryBoolean(),
                RequiresMissingItems=requiresMissingItems
            };
        }

        /// <summary>
        /// Produces the binary form that Deserialize reads back. Because get_messaging_criteria
        /// always writes version 1, a reader applies the version-1 default (Or) to any mode the
        /// message leaves unset.
        /// </summary>
        public static byte[] Serialize(Library library, TrackQueryCriteria criteria)
        {
            // Encoding happens after the whole message is built, so any failure in a library
            // lookup surfaces here before any bytes are produced.
            return PELRAVIAMessageHelper.EncodeBinaryMessage(get_messaging_criteria(library,criteria));
        }

        /// <summary>
        /// Produces JSON text from the same message that Serialize encodes in binary, so both
        /// outputs carry identical field values. Only the binary form has a matching reader in this
        /// class.
        /// </summary>
        public static string Stringify(Library library, TrackQueryCriteria criteria)
        {
            // JsonMessageHelper handles the text encoding; the message content is the same one the
            // binary encoder receives.
            return JsonMessageHelper.EncodeTextMessage(get_messaging_criteria(library, criteria));
        }

        /// <summary>
        /// Builds the message field by field, mirroring Deserialize in reverse. Each call creates a
        /// new message, and criteria is read but not modified here. Performer and tag lists are
        /// converted with the library, while locations are converted without it.
        /// </summary>
        private static MusicQuery.TrackCriteria get_messaging_criteria(Library library, TrackQueryCriteria criteria)
        {
            // RandomSeed is written as stored, without the NormalizeSeed step that Deserialize
            // applies. Enum orderings and file formats become their underlying int values. Genre
            // names from the resolved objects are concatenated with the raw genre strings and
            // de-duplicated with the default case-sensitive string comparison. Example: objects
            // named Jazz plus strings Jazz and Blues yield two entries, Jazz and Blues, while jazz
            // and Jazz would both be kept. RequireGenreObjects, RequireGenres and both file format
            // lists must be non-null, because Select and Concat throw on null.
            var msg = new MusicQuery.TrackCriteria
            {
                Version = 1,
                UiLanguage = criteria.UiLanguage,
                Ordering = ((int)criteria.Ordering.Ordering).ToQueryEnum(),
                Direction = ((int)criteria.Ordering.Direction).ToQueryEnum(),
                RandomSeed = criteria.Ordering.RandomSeed,
                TrackTitleTextFilter = criteria.TrackTitleTextFilter,
                AlbumTitleTextFilter = criteria.AlbumTitleTextFilter,
                AlbumPerformedByTextFilter = criteria.AlbumPerformedByTextFilter,
                TrackMainPerformerTextFilter = criteria.TrackMainPerformerTextFilter,
                TrackComposerTextFilter = criteria.TrackComposerTextFilter,
                PathTextFilter = criteria.PathTextFilter,
                TextFilter = criteria.TextFilter,
                TextFilterIgnoresMainPerformer = criteria.TextFilterIgnoresMainPerformer.ToQueryBoolean(),
                MainPerformersMode = criteria.MainPerformersMode.ToQuery(),
                RequireMainPerformers = criteria.RequireMainPerformers.ToQueryPerformerList(library),
                ExcludeMainPerformers = criteria.ExcludeMainPerformers.ToQueryPerformerList(library),
                PerformersMode = criteria.PerformersMode.ToQuery(),
                RequirePerformers = criteria.RequirePerformers.ToQueryPerformerList(library),
                ExcludePerformers = criteria.ExcludePerformers.ToQueryPerformerList(library),
                ComposersMode = criteria.ComposersMode.ToQuery(),
                RequireComposers = criteria.RequireComposers.ToQueryPerformerList(library),
                ExcludeComposers = criteria.ExcludeComposers.ToQueryPerformerList(library),
                ConductorsMode = criteria.ConductorsMode.ToQuery(),
                RequireConductors = criteria.RequireConductors.ToQueryPerformerList(library),
                ExcludeConductors = criteria.ExcludeConductors.ToQueryPerformerList(library),
                ProductionMode = criteria.ProductionMode.ToQuery(),
                RequireProduction = criteria.RequireProduction.ToQueryPerformerList(library),
                ExcludeProduction = criteria.ExcludeProduction.ToQueryPerformerList(library),
                RequireLocations = criteria.RequireLocations.ToQueryLocationList(),
                ExcludeLocations = criteria.ExcludeLocations.ToQueryLocationList(),
                RequireTagIds = criteria.RequireTags.ToQueryTagList(library),
                ExcludeTagIds = criteria.ExcludeTags.ToQueryTagList(library),
                LabelsMode = criteria.LabelsMode.ToQuery(),
                RequireLabels = criteria.RequireLabels,
                ExcludeLabels = criteria.ExcludeLabels,
                GenresMode = criteria.GenresMode.ToQuery(),
                RequireGenres = criteria.RequireGenreObjects.Select(x => x.Name).Concat(criteria.RequireGenres).Distinct().ToList(),
                ExcludeGenres = criteria.ExcludeGenreObjects.Select(x => x.Name).Concat(criteria.ExcludeGenres).Distinct().ToList(),
                MinDate = criteria.MinDate.ToQueryDate(),
                MaxDate = criteria.MaxDate.ToQueryDate(),
                InvertDateRange = criteria.InvertDateRange.ToQueryBoolean(),
                MinImportDate = criteria.MinImportDate.ToQueryDate(),
                MaxImportDate = criteria.MaxImportDate.ToQueryDate(),
                InvertImportDateRange = criteria.InvertImportDateRange.ToQueryBoolean(),
                RequirePlayedInLastNDays = criteria.RequirePlayedInLastNDays,
                ExcludePlayedInLastNDays = criteria.ExcludePlayedInLastNDays,
                RequireImportedInLastNDays = criteria.RequireImportedInLastNDays,
                ExcludeImportedInLastNDays = criteria.ExcludeImportedInLastNDays,
                RequireRatings = criteria.RequireRatings,
                ExcludeRatings = criteria.ExcludeRatings,
                RequireIsFavorite = criteria.RequireIsFavorite.ToQueryBoolean(),
                ExcludeIsFavorite = criteria.ExcludeIsFavorite.ToQueryBoolean(),
                RequireIsBanned = criteria.RequireIsBanned.ToQueryBoolean(),
                ExcludeIsBanned = criteria.ExcludeIsBanned.ToQueryBoolean(),
                RequireIsBannedAlbum = criteria.RequireIsBannedAlbum.ToQueryBoolean(),
                ExcludeIsBannedAlbum = criteria.ExcludeIsBannedAlbum.ToQueryBoolean(),
                RequireIsPick = criteria.RequireIsPick.ToQueryBoolean(),
                ExcludeIsPick = criteria.ExcludeIsPick.ToQueryBoolean(),
                RequireIsLive = criteria.RequireIsLive.ToQueryBoolean(),
                ExcludeIsLive = criteria.ExcludeIsLive.ToQueryBoolean(),
                RequireHasLyrics = criteria.RequireHasLyrics.ToQueryBoolean(),
                ExcludeHasLyrics = criteria.ExcludeHasLyrics.ToQueryBoolean(),
                RequireInTheMostPlayedN = criteria.RequireInTheMostPlayedN,
                ExcludeInTheMostPlayedN = criteria.ExcludeInTheMostPlayedN,
                IncludeHidden = criteria.IncludeHidden.ToQueryBoolean(),
                RequireHidden = criteria.RequireHidden.ToQueryBoolean(),
                RequireIsTidal = criteria.RequireIsTidal.ToQueryBoolean(),
                ExcludeIsTidal = criteria.ExcludeIsTidal.ToQueryBoolean(),
                RequireIsQobuz = criteria.RequireIsQobuz.ToQueryBoolean(),
                ExcludeIsQobuz = criteria.ExcludeIsQobuz.ToQueryBoolean(),
                RequireIsLossy = criteria.RequireIsLossy.ToQueryBoolean(),
                ExcludeIsLossy = criteria.ExcludeIsLossy.ToQueryBoolean(),
                RequireIsLossless = criteria.RequireIsLossless.ToQueryBoolean(),
                ExcludeIsLossless = criteria.ExcludeIsLossless.ToQueryBoolean(),
                RequireIsLocal = criteria.RequireIsLocal.ToQueryBoolean(),
                ExcludeIsLocal = criteria.ExcludeIsLocal.ToQueryBoolean(),
                MinPlayCount = criteria.MinPlayCount,
                MaxPlayCount = criteria.MaxPlayCount,
                RequireIsExportSupported = criteria.RequireIsExportSupported.ToQueryBoolean(),
                ExcludeIsExportSupported = criteria.ExcludeIsExportSupported.ToQueryBoolean(),
                RequireIsDownloadSupported = criteria.RequireIsDownloadSupported.ToQueryBoolean(),
                ExcludeIsDownloadSupported = criteria.ExcludeIsDownloadSupported.ToQueryBoolean(),
                RequireIsAvailable = criteria.RequireIsAvailable.ToQueryBoolean(),
                ExcludeIsAvailable = criteria.ExcludeIsAvailable.ToQueryBoolean(),
                RequireIsMQA = criteria.RequireIsMQA.ToQueryBoolean(),
                ExcludeIsMQA = criteria.ExcludeIsMQA.ToQueryBoolean(),
                RequireInDirectory = criteria.RequireInDirectory,
                RequireSampleRates = criteria.RequireSampleRates,
                ExcludeSampleRates = criteria.ExcludeSampleRates,
                MinLossyBitRate = criteria.MinLossyBitRate,
                MaxLossyBitRate = criteria.MaxLossyBitRate,
                MinLoudnessRange = criteria.MinLoudnessRange,
                MaxLoudnessRange = criteria.MaxLoudnessRange,
                RequireBitsPerSample = criteria.RequireBitsPerSample,
                ExcludeBitsPerSample = criteria.ExcludeBitsPerSample,
                RequireChannelLayout = criteria.RequireChannelLayout,
                ExcludeChannelLayout = criteria.ExcludeChannelLayout,
                RequireFileFormats = criteria.RequireFileFormats.Select(x => (int)x).ToList(),
                ExcludeFileFormats = criteria.ExcludeFileFormats.Select(x => (int)x).ToList(),
                RequireIsCorrupt = criteria.RequireIsCorrupt.ToQueryBoolean(),
                ExcludeIsCorrupt = criteria.ExcludeIsCorrupt.ToQueryBoolean(),
                RequireIsIdentified = criteria.RequireIsIdentified.ToQueryBoolean(),
                ExcludeIsIdentified = criteria.ExcludeIsIdentified.ToQueryBoolean()
            };
            // Returns the newly built message, which Serialize and Stringify each pass straight to
            // their encoder.
            return msg;
        }
    }
}
