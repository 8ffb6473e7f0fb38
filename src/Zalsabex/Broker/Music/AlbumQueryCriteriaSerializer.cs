/*
 * Converts album search criteria between the in-process AlbumQueryCriteria and the AlbumCriteria
 * message, in both directions. Deserialize decodes a binary message, checks its version and maps
 * every field in one object initializer. Along the way it resolves wire references into library
 * objects and records whether any required reference could not be resolved. Serialize and
 * Stringify both build their message through get_messaging_criteria and differ only in the
 * encoder, binary or JSON. The class keeps no state of its own, so the library passed to each call
 * is its only lookup context.
 */
using System;
using System.Linq;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music.QueryExtensions;

namespace Zalsabex.Broker.Music
{
	using AlbumQueryCriteria =Zalsabex.Broker.Api.AlbumQueryCriteria;
	using AlbumCriteria = global::MusicQuery.AlbumCriteria;

	/// <summary>
	/// Converts album query criteria to and from the messaging AlbumCriteria. Binary uses
	/// PELRAVIAMessageHelper and text uses JSON. Tag, performer, location, genre and album references
	/// are translated through the library in both directions.
	/// </summary>
	public static class AlbumQueryCriteriaSerializer
	{
		/// <summary>
		/// Decodes, checks the version, then builds the result in a single initializer.
		/// FormatException comes only from the version check; failures inside the decoder or the
		/// library lookups surface from those calls. The returned object is not validated further,
		/// so combinations such as a minimum count above its maximum pass through as they were
		/// sent.
		/// </summary>
		public static AlbumQueryCriteria Deserialize(Library library, byte[] bytes)
		{
			// The decoder's result is cast directly to AlbumCriteria. If the bytes decode to
			// another message type, the cast throws InvalidCastException before any field is read.
			var msg = (AlbumCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);

			// The condition reduces to Version > 3, because any value above 3 is already not 1.
			// Versions 1, 2 and 3 pass, and so does any value below 1. For example, a version 4
			// message throws, while version 0 continues with And as its default mode.
			if(msg.Version != 1 && msg.Version > 3)
			{
				// The exception message carries the rejected version number, so a caller can
				// report which message version arrived.
				throw new FormatException("unsupported version for album query: " + msg.Version);
			}
			// Version 1 messages treat a missing mode as Or, and every other accepted version
			// treats it as And. This default applies only where FromQuery returns null for the
			// labels, genres, main performers, performers, production, composers and conductors
			// modes. For example, a version 2 message without GenresMode yields And, while the
			// same message marked version 1 yields Or. Serialized messages always carry Version 3,
			// so their missing modes come back as And.
			var defaultModeForVersion = msg.Version == 1 ? CriteriaMode.Or : CriteriaMode.And;

			// One flag is shared by reference across the Require-side resolvers for tags, main
			// performers, performers, production, composers, conductors and locations, so any one
			// of them can set it. The Exclude-side performer and location resolvers, the genre
			// lists and SimilarToAlbums are called without it. The flag's final value is stored in
			// RequiresMissingItems at the end of the initializer.
			var requiresMissingItems = false;
			var excludedTagsMissing = false;
			// Initializer members run in the order written. All the ref calls that can set
			// requiresMissingItems therefore execute before the last member reads it. If
			// RequiresMissingItems were moved above those calls, it would capture the flag's
			// starting value instead. Absent Ordering and Direction become the enum value 0. The
			// seed normalizer receives a flag that is true only when the raw ordering number
			// equals 7. The numeric lists for album types, file formats and image sizes are cast
			// straight to their enums. These casts accept any integer, so values the enum does not
			// define pass through unchanged. The genre wire list feeds both the plain
			// RequireGenres/ExcludeGenres strings and the resolved genre objects.
			var x = new AlbumQueryCriteria
			{
				UiLanguage = msg.UiLanguage,

				Ordering = new AlbumQueryOrdering
				{
					Ordering = (AlbumOrdering)(msg.Ordering ?? 0),
					Direction = (OrderingDirection)(msg.Direction ?? 0),
					RandomSeed = SortEnv.NormalizeSeed(
						(msg.Ordering ?? 0) == 7,
						msg.RandomSeed),
				},

				TextFilter = msg.TextFilter,
				RequireTags = msg.RequireTagIds.FromQueryTagList(library, msg.RequireTags, ref requiresMissingItems),
				ExcludeTags = msg.ExcludeTagIds.FromQueryTagList(library, msg.ExcludeTags, ref excludedTagsMissing),
				LabelsMode = msg.LabelsMode.FromQuery() ?? defaultModeForVersion,
				RequireLabels = msg.RequireLabels,
				ExcludeLabels = msg.ExcludeLabels,

				GenresMode = msg.GenresMode.FromQuery() ?? defaultModeForVersion,
				RequireGenres = msg.RequireGenres,
				ExcludeGenres = msg.ExcludeGenres,
				RequireGenreObjects = msg.RequireGenres.FromQueryGenreList(library),
				ExcludeGenreObjects = msg.ExcludeGenres.FromQueryGenreList(library),

				MainPerformersMode = msg.MainPerformersMode.FromQuery() ?? defaultModeForVersion,
				RequireMainPerformers = msg.RequireMainPerformers.FromQueryPerformerList(library, ref requiresMissingItems),
				ExcludeMainPerformers = msg.ExcludeMainPerformers.FromQueryPerformerList(library),

				PerformersMode = msg.PerformersMode.FromQuery() ?? defaultModeForVersion,
				RequirePerformers = msg.RequirePerformers.FromQueryPerformerList(library, ref requiresMissingItems),
				ExcludePerformers = msg.ExcludePerformers.FromQueryPerformerList(library),

				ProductionMode = msg.ProductionMode.FromQuery() ?? defaultModeForVersion,
				RequireProduction = msg.RequireProduction.FromQueryPerformerList(library, ref requiresMissingItems),
				ExcludeProduction = msg.ExcludeProduction.FromQueryPerformerList(library),

				ComposersMode = msg.ComposersMode.FromQuery() ?? defaultModeForVersion,
				RequireComposers = msg.RequireComposers.FromQueryPerformerList(library, ref requiresMissingItems),
				ExcludeComposers = msg.ExcludeComposers.FromQueryPerformerList(library),

				ConductorsMode = msg.ConductorsMode.FromQuery() ?? defaultModeForVersion,
				RequireConductors = msg.RequireConductors.FromQueryPerformerList(library, ref requiresMissingItems),
				ExcludeConductors = msg.ExcludeConductors.FromQueryPerformerList(library),

				RequireLocations = msg.RequireLocations.FromQueryLocationList(library, ref requiresMissingItems),
				ExcludeLocations = msg.ExcludeLocations.FromQueryLocationList(library),
				RequireDownloadedAlbumIds = msg.RequireDownloadedAlbumIds.FromQueryAlbumIdList(),
				ExcludeDownloadedAlbumIds = msg.ExcludeDownloadedAlbumIds.FromQueryAlbumIdList(),

				RequireIsFavorite = msg.RequireIsFavorite.FromQueryBoolean(), 
				ExcludeIsFavorite = msg.ExcludeIsFavorite.FromQueryBoolean(), 

				RequireIsBanned = msg.RequireIsBanned.FromQueryBoolean(),
				ExcludeIsBanned = msg.ExcludeIsBanned.FromQueryBoolean(),
				RequireIsBannedTrack = msg.RequireIsBannedTrack.FromQueryBoolean(), 
				ExcludeIsBannedTrack = msg.ExcludeIsBannedTrack.FromQueryBoolean(),
				RequireIsAvailableTrack = msg.RequireIsAvailableTrack.FromQueryBoolean(), 
				ExcludeIsAvailableTrack = msg.ExcludeIsAvailableTrack.FromQueryBoolean(),
				RequireIsPick = msg.RequireIsPick.FromQueryBoolean(),
				ExcludeIsPick = msg.ExcludeIsPick.FromQueryBoolean(),
				RequireIsLive = msg.RequireIsLive.FromQueryBoolean(),
				ExcludeIsLive = msg.ExcludeIsLive.FromQueryBoolean(),
				RequireIsCompilation = msg.RequireIsCompilation.FromQueryBoolean(),
				ExcludeIsCompilation = msg.ExcludeIsCompilation.FromQueryBoolean(),
				RequireIsBootleg = msg.RequireIsBootleg.FromQueryBoolean(),
				ExcludeIsBootleg = msg.ExcludeIsBootleg.FromQueryBoolean(),
				RequireRatings = msg.RequireRatings,
				ExcludeRatings = msg.ExcludeRatings,

				RequireTypes = msg.RequireTypes.Select(x => (AlbumType)x).ToArray(),
				ExcludeTypes = msg.ExcludeTypes.Select(x => (AlbumType)x).ToArray(),
				RequireIsExportSupported = msg.RequireIsExportSupported.FromQueryBoolean(),
				ExcludeIsExportSupported = msg.ExcludeIsExportSupported.FromQueryBoolean(),
				RequireIsDownloadSupported = msg.RequireIsDownloadSupported.FromQueryBoolean(),
				ExcludeIsDownloadSupported = msg.ExcludeIsDownloadSupported.FromQueryBoolean(),
				RequireIsMQA = msg.RequireIsMQA.FromQueryBoolean(),
				ExcludeIsMQA = msg.ExcludeIsMQA.FromQueryBoolean(),
				
				MinImageCount = msg.MinImageCount,
				MaxImageCount = msg.MaxImageCount,
				RequireHasGenres = msg.RequireHasGenres.FromQueryBoolean(),
				ExcludeHasGenres = msg.ExcludeHasGenres.FromQueryBoolean(),
				MinMediaCount = msg.MinMediaCount,
				MaxMediaCount = msg.MaxMediaCount,
				MinTrackCount = msg.MinTrackCount,
				MaxTrackCount = msg.MaxTrackCount,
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
				RequireFileFormats = msg.RequireFileFormats.Select(x => (FileFormat)x).ToList(),
				ExcludeFileFormats = msg.ExcludeFileFormats.Select(x => (FileFormat)x).ToList(),
				RequirePlayedInLastNDays = msg.RequirePlayedInLastNDays,
				ExcludePlayedInLastNDays = msg.ExcludePlayedInLastNDays,
				RequireImportedInLastNDays = msg.RequireImportedInLastNDays,
				ExcludeImportedInLastNDays = msg.ExcludeImportedInLastNDays,
				RequireInTheMostPlayedN = msg.RequireInTheMostPlayedN,
				ExcludeInTheMostPlayedN = msg.ExcludeInTheMostPlayedN,
				MinDate = msg.MinDate.FromQueryDate(),
				MaxDate = msg.MaxDate.FromQueryDate(),
				InvertDateRange = msg.InvertDateRange.FromQueryBoolean(),
				MinImportDate = msg.MinImportDate.FromQueryDate(),
				MaxImportDate = msg.MaxImportDate.FromQueryDate(),
				InvertImportDateRange = msg.InvertImportDateRange.FromQueryBoolean(),
				IncludeHidden = msg.IncludeHidden.FromQueryBoolean(),
				SimilarToAlbums = msg.SimilarToAlbums.FromQueryAlbumList(library),

				RequireMainImageSizes = msg.RequireMainImageSizes.Select(x => (ImageSize)x).ToArray(),
				ExcludeMainImageSizes = msg.ExcludeMainImageSizes.Select(x => (ImageSize)x).ToArray(),
				RequireHasMainImage = msg.RequireHasMainImage.FromQueryBoolean(),
				ExcludeHasMainImage = msg.ExcludeHasMainImage.FromQueryBoolean(),
				RequireContiguousTracks = msg.RequireContiguousTracks.FromQueryBoolean(),
                ExcludeContiguousTracks = msg.ExcludeContiguousTracks.FromQueryBoolean(),
				RequireHasDate = msg.RequireHasDate.FromQueryBoolean(),
				ExcludeHasDate = msg.ExcludeHasDate.FromQueryBoolean(),
				RequireHasCorruptTracks = msg.RequireHasCorruptTracks.FromQueryBoolean(),
				ExcludeHasCorruptTracks = msg.ExcludeHasCorruptTracks.FromQueryBoolean(),
				RequireIsIdentified = msg.RequireIsIdentified.FromQueryBoolean(),
				ExcludeIsIdentified = msg.ExcludeIsIdentified.FromQueryBoolean(),
				RequireMultipleFileFormats = msg.RequireMultipleFileFormats.FromQueryBoolean(),
				ExcludeMultipleFileFormats = msg.ExcludeMultipleFileFormats.FromQueryBoolean(),
				RequireDuplicates = msg.RequireDuplicates.FromQueryBoolean(),
				RequireHidden = msg.RequireHidden.FromQueryBoolean(),
				RequireHasBackCover = msg.RequireHasBackCover.FromQueryBoolean(),
				ExcludeHasBackCover = msg.ExcludeHasBackCover.FromQueryBoolean(),
				RequireHasLinerNotes = msg.RequireHasLinerNotes.FromQueryBoolean(),
				ExcludeHasLinerNotes = msg.ExcludeHasLinerNotes.FromQueryBoolean(),
				RequireHasPdf = msg.RequireHasPdf.FromQueryBoolean(),
				ExcludeHasPdf = msg.ExcludeHasPdf.FromQueryBoolean(),
				RequireHasAdditionalImages = msg.RequireHasAdditionalImages.FromQueryBoolean(),
				ExcludeHasAdditionalImages = msg.ExcludeHasAdditionalImages.FromQueryBoolean(),

				LanguagePreferences = msg.LanguagePreferences,

				RequiresMissingItems = requiresMissingItems,
			};

			// The initializer is the only place fields are set, so every property of the returned
			// object reflects the message exactly as mapped above, with no defaults applied
			// afterward apart from the mode fallbacks.
			return x;
		}


		/// <summary>
		/// Produces the binary form read by Deserialize. A round trip is therefore possible, with
		/// two effects: the version becomes 3, and genre names from both genre properties end up in
		/// the plain genre lists as well as the resolved objects.
		/// </summary>
		public static byte[] Serialize(Zalsabex.Broker.Music.Library library, AlbumQueryCriteria criteria)
		{
		    // The message is built fresh on every call, so repeated serialization of the same
		    // criteria reflects the library's current state for each reference lookup.
		    return PELRAVIAMessageHelper.EncodeBinaryMessage(get_messaging_criteria(library, criteria));
		}

		/// <summary>
		/// Produces the JSON text form of the same message that Serialize encodes in binary.
		/// Deserialize only reads bytes through the binary decoder, so this output is not read back
		/// by anything in this class.
		/// </summary>
		public static string Stringify(Library library, AlbumQueryCriteria criteria)
		{
		    // Apart from the encoder, the content is identical to Serialize, including Version 3
		    // and the merged genre lists.
		    return JsonMessageHelper.EncodeTextMessage(get_messaging_criteria(library, criteria));
		}

		/// <summary>
		/// Shared by Serialize and Stringify so both formats carry identical content. Tag,
		/// performer and album references are converted using the library. Location lists are
		/// converted without it, even though Deserialize resolves them through the library.
		/// RequiresMissingItems is not written to the message, and Deserialize recomputes it
		/// against whatever library reads the message back.
		/// </summary>
		private static AlbumCriteria get_messaging_criteria(
		    Library library,
		    AlbumQueryCriteria criteria)
		{
		    // Version is fixed at 3, which passes Deserialize's version check and selects And as
		    // the default for any mode that comes back null. Each genre list merges the names of
		    // the resolved genre objects with the plain genre strings and drops repeats using the
		    // default string equality, which is case-sensitive. For example, objects named "Jazz"
		    // plus strings "Jazz" and "jazz" produce "Jazz" and "jazz". Enum lists for types, file
		    // formats and image sizes are written as their integer values, the form Deserialize
		    // casts back.
		    return new AlbumCriteria
		    {
		        Version = 3,

		        UiLanguage = criteria.UiLanguage,
		        Ordering = ((int)criteria.Ordering.Ordering).ToQueryEnum(),
		        Direction = ((int)criteria.Ordering.Direction).ToQueryEnum(),
		        RandomSeed = criteria.Ordering.RandomSeed,

		        TextFilter = criteria.TextFilter,
		        RequireTagIds = criteria.RequireTags.ToQueryTagList(library),
		        ExcludeTagIds = criteria.ExcludeTags.ToQueryTagList(library),
		        LabelsMode = criteria.LabelsMode.ToQuery(),
		        RequireLabels = criteria.RequireLabels,
		        ExcludeLabels = criteria.ExcludeLabels,

		        GenresMode = criteria.GenresMode.ToQuery(),
		        RequireGenres = criteria.RequireGenreObjects.Select(x => x.Name).Concat(criteria.RequireGenres).Distinct().ToList(),
		        ExcludeGenres = criteria.ExcludeGenreObjects.Select(x => x.Name).Concat(criteria.ExcludeGenres).Distinct().ToList(),

		        MainPerformersMode = criteria.MainPerformersMode.ToQuery(),
		        RequireMainPerformers = criteria.RequireMainPerformers.ToQueryPerformerList(library),
		        ExcludeMainPerformers = criteria.ExcludeMainPerformers.ToQueryPerformerList(library),

		        PerformersMode = criteria.PerformersMode.ToQuery(),
		        RequirePerformers = criteria.RequirePerformers.ToQueryPerformerList(library),
		        ExcludePerformers = criteria.ExcludePerformers.ToQueryPerformerList(library),

		        ProductionMode = criteria.ProductionMode.ToQuery(),
		        RequireProduction = criteria.RequireProduction.ToQueryPerformerList(library),
		        ExcludeProduction = criteria.ExcludeProduction.ToQueryPerformerList(library),

		        ComposersMode = criteria.ComposersMode.ToQuery(),
		        RequireComposers = criteria.RequireComposers.ToQueryPerformerList(library),
		        ExcludeComposers = criteria.ExcludeComposers.ToQueryPerformerList(library),

		        ConductorsMode = criteria.ConductorsMode.ToQuery(),
		        RequireConductors = criteria.RequireConductors.ToQueryPerformerList(library),
		        ExcludeConductors = criteria.ExcludeConductors.ToQueryPerformerList(library),

		        RequireLocations = criteria.RequireLocations.ToQueryLocationList(),
		        ExcludeLocations = criteria.ExcludeLocations.ToQueryLocationList(),
		        RequireDownloadedAlbumIds = criteria.RequireDownloadedAlbumIds.ToQueryAlbumIdList(),
		        ExcludeDownloadedAlbumIds = criteria.ExcludeDownloadedAlbumIds.ToQueryAlbumIdList(),

		        RequireIsFavorite = criteria.RequireIsFavorite.ToQueryBoolean(),
		        ExcludeIsFavorite = criteria.ExcludeIsFavorite.ToQueryBoolean(),

		        RequireIsBanned = criteria.RequireIsBanned.ToQueryBoolean(),
		        ExcludeIsBanned = criteria.ExcludeIsBanned.ToQueryBoolean(),
		        RequireIsBannedTrack = criteria.RequireIsBannedTrack.ToQueryBoolean(),
		        ExcludeIsBannedTrack = criteria.ExcludeIsBannedTrack.ToQueryBoolean(),
		        RequireIsAvailableTrack = criteria.RequireIsAvailableTrack.ToQueryBoolean(),
		        ExcludeIsAvailableTrack = criteria.ExcludeIsAvailableTrack.ToQueryBoolean(),
		        RequireIsPick = criteria.RequireIsPick.ToQueryBoolean(),
		        ExcludeIsPick = criteria.ExcludeIsPick.ToQueryBoolean(),
		        RequireIsLive = criteria.RequireIsLive.ToQueryBoolean(),
		        ExcludeIsLive = criteria.ExcludeIsLive.ToQueryBoolean(),
		        RequireIsCompilation = criteria.RequireIsCompilation.ToQueryBoolean(),
		        ExcludeIsCompilation = criteria.ExcludeIsCompilation.ToQueryBoolean(),
		        RequireIsBootleg = criteria.RequireIsBootleg.ToQueryBoolean(),
		        ExcludeIsBootleg = criteria.ExcludeIsBootleg.ToQueryBoolean(),
		        RequireRatings = criteria.RequireRatings,
		        ExcludeRatings = criteria.ExcludeRatings,

		        RequireTypes = criteria.RequireTypes.Select(x => (int)x).ToList(),
		        ExcludeTypes = criteria.ExcludeTypes.Select(x => (int)x).ToList(),
		        RequireIsExportSupported = criteria.RequireIsExportSupported.ToQueryBoolean(),
		        ExcludeIsExportSupported = criteria.ExcludeIsExportSupported.ToQueryBoolean(),
		        RequireIsDownloadSupported = criteria.RequireIsDownloadSupported.ToQueryBoolean(),
		        ExcludeIsDownloadSupported = criteria.ExcludeIsDownloadSupported.ToQueryBoolean(),
		        RequireIsMQA = criteria.RequireIsMQA.ToQueryBoolean(),
		        ExcludeIsMQA = criteria.ExcludeIsMQA.ToQueryBoolean(),
		        
		        MinImageCount = criteria.MinImageCount,
		        MaxImageCount = criteria.MaxImageCount,
		        RequireHasGenres = criteria.RequireHasGenres.ToQueryBoolean(),
		        ExcludeHasGenres = criteria.ExcludeHasGenres.ToQueryBoolean(),
		        MinMediaCount = criteria.MinMediaCount,
		        MaxMediaCount = criteria.MaxMediaCount,
		        MinTrackCount = criteria.MinTrackCount,
		        MaxTrackCount = criteria.MaxTrackCount,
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
		        RequirePlayedInLastNDays = criteria.RequirePlayedInLastNDays,
		        ExcludePlayedInLastNDays = criteria.ExcludePlayedInLastNDays,
		        RequireImportedInLastNDays = criteria.RequireImportedInLastNDays,
		        ExcludeImportedInLastNDays = criteria.ExcludeImportedInLastNDays,
		        RequireInTheMostPlayedN = criteria.RequireInTheMostPlayedN,
		        ExcludeInTheMostPlayedN = criteria.ExcludeInTheMostPlayedN,
		        MinDate = criteria.MinDate.ToQueryDate(),
		        MaxDate = criteria.MaxDate.ToQueryDate(),
		        InvertDateRange = criteria.InvertDateRange.ToQueryBoolean(),
		        MinImportDate = criteria.MinImportDate.ToQueryDate(),
		        MaxImportDate = criteria.MaxImportDate.ToQueryDate(),
		        InvertImportDateRange = criteria.InvertImportDateRange.ToQueryBoolean(),
		        IncludeHidden = criteria.IncludeHidden.ToQueryBoolean(),
		        SimilarToAlbums = criteria.SimilarToAlbums.ToQueryAlbumList(library),

		        RequireMainImageSizes = criteria.RequireMainImageSizes.Select(x => (int)x).ToList(),
		        ExcludeMainImageSizes = criteria.ExcludeMainImageSizes.Select(x => (int)x).ToList(),
		        RequireHasMainImage = criteria.RequireHasMainImage.ToQueryBoolean(),
		        ExcludeHasMainImage = criteria.ExcludeHasMainImage.ToQueryBoolean(),
		        RequireContiguousTracks = criteria.RequireContiguousTracks.ToQueryBoolean(),
		        ExcludeContiguousTracks = criteria.ExcludeContiguousTracks.ToQueryBoolean(),
		        RequireHasDate = criteria.RequireHasDate.ToQueryBoolean(),
		        ExcludeHasDate = criteria.ExcludeHasDate.ToQueryBoolean(),
		        RequireHasCorruptTracks = criteria.RequireHasCorruptTracks.ToQueryBoolean(),
		        ExcludeHasCorruptTracks = criteria.ExcludeHasCorruptTracks.ToQueryBoolean(),
		        RequireIsIdentified = criteria.RequireIsIdentified.ToQueryBoolean(),
		        ExcludeIsIdentified = criteria.ExcludeIsIdentified.ToQueryBoolean(),
		        RequireMultipleFileFormats = criteria.RequireMultipleFileFormats.ToQueryBoolean(),
		        ExcludeMultipleFileFormats = criteria.ExcludeMultipleFileFormats.ToQueryBoolean(),
		        RequireDuplicates = criteria.RequireDuplicates.ToQueryBoolean(),
		        RequireHidden = criteria.RequireHidden.ToQueryBoolean(),
		        RequireHasBackCover = criteria.RequireHasBackCover.ToQueryBoolean(),
		        ExcludeHasBackCover = criteria.ExcludeHasBackCover.ToQueryBoolean(),
		        RequireHasLinerNotes = criteria.RequireHasLinerNotes.ToQueryBoolean(),
		        ExcludeHasLinerNotes = criteria.ExcludeHasLinerNotes.ToQueryBoolean(),
		        RequireHasPdf = criteria.RequireHasPdf.ToQueryBoolean(),
		        ExcludeHasPdf = criteria.ExcludeHasPdf.ToQueryBoolean(),
		        RequireHasAdditionalImages = criteria.RequireHasAdditionalImages.ToQueryBoolean(),
		        ExcludeHasAdditionalImages = criteria.ExcludeHasAdditionalImages.ToQueryBoolean(),

		        LanguagePreferences = criteria.LanguagePreferences,
		    };
		}
	}
}
