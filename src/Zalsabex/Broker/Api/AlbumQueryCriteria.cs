/*
 * Holds every filter and sort option for an album query as plain settable properties on a class
 * marked [ByVal]. Most filters come in Require/Exclude pairs, whether as lists of values, bool
 * flags or nullable counts and day windows, and some list pairs have a CriteriaMode beside them.
 * The constructor gives every list property an empty list and a fresh AlbumQueryOrdering, so a new
 * instance starts with no list filters and callers can add items directly. Clone makes a copy
 * whose lists can be edited without touching the source, while the list elements stay shared. No
 * member here validates or applies the criteria; the class only carries them.
 */
using Zalsabex.Broker.Remoting;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// This criteria is used to return albums from the database.
    /// </summary>
    [ByVal]
    public sealed class AlbumQueryCriteria
    {
        /// <summary>
        /// Creates each list property as an empty List so code building a query can call Add on any
        /// of them without a null check. Bool flags start false, nullable bounds start null and
        /// each CriteriaMode property starts at its enum's default value.
        /// </summary>
        public AlbumQueryCriteria()
        {
            LanguagePreferences = new List<string>();
            // This is the value the property would hold anyway; a new instance has no UI language.
            UiLanguage = null;

            // Ordering starts as an object rather than null, and Clone relies on that because it
            // calls Ordering.Clone() without a null check.
            Ordering = new AlbumQueryOrdering();

            RequireTags = new List<TagLite>();
            ExcludeTags = new List<TagLite>();

            RequireLabels = new List<string>();
            ExcludeLabels = new List<string>();

            RequireGenres = new List<string>();
            ExcludeGenres = new List<string>();

            RequireGenreObjects = new List<GenreLite>();
            ExcludeGenreObjects = new List<GenreLite>();

            RequireMainPerformers = new List<PerformerLite>();
            ExcludeMainPerformers = new List<PerformerLite>();

            RequirePerformers = new List<PerformerLite>();
            ExcludePerformers = new List<PerformerLite>();

            RequireProduction = new List<PerformerLite>();
            ExcludeProduction = new List<PerformerLite>();

            RequireComposers = new List<PerformerLite>();
            ExcludeComposers = new List<PerformerLite>();

            RequireConductors = new List<PerformerLite>();
            ExcludeConductors = new List<PerformerLite>();

            RequireRatings = new List<int>();
            ExcludeRatings = new List<int>();

            RequireTypes = new List<AlbumType>();
            ExcludeTypes = new List<AlbumType>();

            RequireMainImageSizes = new List<ImageSize>();
            ExcludeMainImageSizes = new List<ImageSize>();

            RequireLocations = new List<Location>();
            ExcludeLocations = new List<Location>();

            SimilarToAlbums = new List<AlbumLite>();

            RequireSampleRates = new List<int>();
            ExcludeSampleRates = new List<int>();

            RequireBitsPerSample = new List<int>();
            ExcludeBitsPerSample = new List<int>();

            RequireChannelLayout = new List<string>();
            ExcludeChannelLayout = new List<string>();

            RequireFileFormats = new List<FileFormat>();
            ExcludeFileFormats = new List<FileFormat>();

            RequireDownloadedAlbumIds = new List<long>();
            ExcludeDownloadedAlbumIds = new List<long>();
        }

        /// <summary>
        /// MemberwiseClone first copies every field, including bools, nullable numbers, enums,
        /// strings and the NullDate properties. Each list is then replaced by a new List holding
        /// the same elements, so adding or removing items in the copy leaves the source's lists
        /// unchanged, while element objects such as TagLite or PerformerLite are the same objects
        /// in both. A new list property must be added both to the constructor and here, or the copy
        /// will share that list with the source.
        /// </summary>
        public AlbumQueryCriteria Clone()
        {
            // Clone needs Ordering to be non-null: the Ordering.Clone() call just below throws
            // NullReferenceException when Ordering has been set to null.
            var ret = (AlbumQueryCriteria)MemberwiseClone();
            //This contains a few refs but it cloned the bools/strings anyway
            ret.Ordering = Ordering.Clone();

            // If any list property was set to null, new List<T>(null) throws
            // ArgumentNullException, so every list must be non-null before Clone is called. The
            // copies are always List<T>, whatever IList implementation the source held.
            ret.LanguagePreferences = new List<string>(LanguagePreferences);
            ret.UiLanguage = UiLanguage;

            ret.RequireTags = new List<TagLite>(RequireTags);
            ret.ExcludeTags = new List<TagLite>(ExcludeTags);

            ret.RequireLabels = new List<string>(RequireLabels);
            ret.ExcludeLabels = new List<string>(ExcludeLabels);

            ret.RequireGenres = new List<string>(RequireGenres);
            ret.ExcludeGenres = new List<string>(ExcludeGenres);

            ret.RequireGenreObjects = new List<GenreLite>(RequireGenreObjects);
            ret.ExcludeGenreObjects = new List<GenreLite>(ExcludeGenreObjects);

            ret.RequireTypes = new List<AlbumType>(RequireTypes);
            ret.ExcludeTypes = new List<AlbumType>(ExcludeTypes);

            ret.RequireMainImageSizes = new List<ImageSize>(RequireMainImageSizes);
            ret.ExcludeMainImageSizes = new List<ImageSize>(ExcludeMainImageSizes);

            ret.RequireMainPerformers = new List<PerformerLite>(RequireMainPerformers);
            ret.ExcludeMainPerformers = new List<PerformerLite>(ExcludeMainPerformers);

            ret.RequirePerformers = new List<PerformerLite>(RequirePerformers);
            ret.ExcludePerformers = new List<PerformerLite>(ExcludePerformers);

            ret.RequireProduction = new List<PerformerLite>(RequireProduction);
            ret.ExcludeProduction = new List<PerformerLite>(ExcludeProduction);

            ret.RequireComposers = new List<PerformerLite>(RequireComposers);
            ret.ExcludeComposers = new List<PerformerLite>(ExcludeComposers);

            ret.RequireConductors = new List<PerformerLite>(RequireConductors);
            ret.ExcludeConductors = new List<PerformerLite>(ExcludeConductors);

            ret.RequireRatings = new List<int>(RequireRatings);
            ret.ExcludeRatings = new List<int>(ExcludeRatings);

            ret.RequireLocations = new List<Location>(RequireLocations);
            ret.ExcludeLocations = new List<Location>(ExcludeLocations);

            ret.SimilarToAlbums = new List<AlbumLite>(SimilarToAlbums);

            ret.RequireSampleRates = new List<int>(RequireSampleRates);
            ret.ExcludeSampleRates = new List<int>(ExcludeSampleRates);

            ret.RequireBitsPerSample = new List<int>(RequireBitsPerSample);
            ret.ExcludeBitsPerSample = new List<int>(ExcludeBitsPerSample);

            ret.RequireChannelLayout = new List<string>(RequireChannelLayout);
            ret.ExcludeChannelLayout = new List<string>(ExcludeChannelLayout);

            ret.RequireFileFormats = new List<FileFormat>(RequireFileFormats);
            ret.ExcludeFileFormats = new List<FileFormat>(ExcludeFileFormats);

            ret.RequireDownloadedAlbumIds = new List<long>(RequireDownloadedAlbumIds);
            ret.ExcludeDownloadedAlbumIds = new List<long>(ExcludeDownloadedAlbumIds);
            // Example: after var b = a.Clone(); calling b.RequireRatings.Add(5) leaves
            // a.RequireRatings unchanged, but a TagLite object reached through b.RequireTags is
            // the same object found in a.RequireTags.
            return ret;
        }

        /// <summary>
        /// Sort settings for the result. The constructor sets this to a non-null object, and Clone
        /// depends on that.
        /// </summary>
        public AlbumQueryOrdering Ordering { get; set; }

        public string UiLanguage { get; set; }

        /// <summary>
        /// Starts empty; Clone copies it with its order kept.
        /// </summary>
        public IList<string> LanguagePreferences { get; set; }

        //Whether to return only albums that have some missing media/tracks
        public bool RequiresMissingItems { get; set; }


        /// <summary>
        /// The Require and Exclude side of each pair are independent properties, and nothing in
        /// this class checks one side against the other.
        /// </summary>
        public IList<AlbumType> RequireTypes { get; set; }
        public IList<AlbumType> ExcludeTypes { get; set; }

        public IList<ImageSize> RequireMainImageSizes { get; set; }
        public IList<ImageSize> ExcludeMainImageSizes { get; set; }

        //Locations

        public IList<Location> RequireLocations { get; set; }
        public IList<Location> ExcludeLocations { get; set; }



        /// <summary>
        /// Null on a new instance, as is UiLanguage.
        /// </summary>
        public string TextFilter { get; set; }

        public IList<TagLite> RequireTags { get; set; }
        public IList<TagLite> ExcludeTags { get; set; }
        
        /// <summary>
        /// Only labels, genres and the five performer-role list pairs have a CriteriaMode beside
        /// them. Tags, genre objects, types, ratings and the technical lists have none.
        /// </summary>
        public CriteriaMode LabelsMode { get; set; }
        public IList<string> RequireLabels { get; set; }
        public IList<string> ExcludeLabels { get; set; }

        public CriteriaMode GenresMode { get; set; }
        public IList<string> RequireGenres { get; set; }
        public IList<string> ExcludeGenres { get; set; }


        /// <summary>
        /// Genres appear twice: as plain strings in RequireGenres and ExcludeGenres, and as
        /// GenreLite objects here. The two pairs are separate lists, and only the string pair has a
        /// mode.
        /// </summary>
        public IList<GenreLite> RequireGenreObjects { get; set; }
        public IList<GenreLite> ExcludeGenreObjects { get; set; }

        public CriteriaMode MainPerformersMode { get; set; }
        public IList<PerformerLite> RequireMainPerformers { get; set; }
        public IList<PerformerLite> ExcludeMainPerformers { get; set; }

        public CriteriaMode PerformersMode { get; set; }
        public IList<PerformerLite> RequirePerformers { get; set; }
        public IList<PerformerLite> ExcludePerformers { get; set; }

        public CriteriaMode ProductionMode { get; set; }
        public IList<PerformerLite> RequireProduction { get; set; }
        public IList<PerformerLite> ExcludeProduction { get; set; }

        public CriteriaMode ComposersMode { get; set; }
        public IList<PerformerLite> RequireComposers { get; set; }
        public IList<PerformerLite> ExcludeComposers { get; set; }

        public CriteriaMode ConductorsMode { get; set; }
        public IList<PerformerLite> RequireConductors { get; set; }
        public IList<PerformerLite> ExcludeConductors { get; set; }

        public IList<int> RequireSampleRates { get; set; }
        public IList<int> ExcludeSampleRates { get; set; }

        /// <summary>
        /// Null for no filter.
        /// </summary>
        public int? MinLossyBitRate { get; set; }

        /// <summary>
        /// Null for no filter.
        /// </summary>
        public int? MaxLossyBitRate { get; set; }

        /// <summary>
        /// Null for no filter.
        /// </summary>
        public double? MinLoudnessRange { get; set; }

        /// <summary>
        /// Null for no filter.
        /// </summary>
        public double? MaxLoudnessRange { get; set; }

        public IList<int> RequireBitsPerSample { get; set; }
        public IList<int> ExcludeBitsPerSample { get; set; }

        public IList<string> RequireChannelLayout { get; set; }
        public IList<string> ExcludeChannelLayout { get; set; }

        public IList<FileFormat> RequireFileFormats { get; set; }
        public IList<FileFormat> ExcludeFileFormats { get; set; }

        /// <summary>
        /// Flag pairs like this one hold no value beyond the flag. Both sides are false on a new
        /// instance.
        /// </summary>
        public bool RequireMultipleFileFormats { get; set; }
        public bool ExcludeMultipleFileFormats { get; set; }

        public bool RequireIsFavorite { get; set; }
        public bool ExcludeIsFavorite { get; set; }

        public bool RequireIsBanned { get; set; }
        public bool ExcludeIsBanned { get; set; }

        public bool RequireIsBannedTrack { get; set; }
        public bool ExcludeIsBannedTrack { get; set; }

        public bool RequireIsAvailableTrack { get; set; }
        public bool ExcludeIsAvailableTrack { get; set; }

        public bool RequireIsPick { get; set; }
        public bool ExcludeIsPick { get; set; }

        public IList<int> RequireRatings { get; set; }
        public IList<int> ExcludeRatings { get; set; }

        public bool RequireIsExportSupported { get; set; }
        public bool ExcludeIsExportSupported { get; set; }

        public bool RequireIsDownloadSupported { get; set; }
        public bool ExcludeIsDownloadSupported { get; set; }

        /// <summary>
        /// Master Quality Authenticated
        /// </summary>
        public bool RequireIsMQA { get; set; }

        /// <summary>
        /// Master Quality Authenticated
        /// </summary>
        public bool ExcludeIsMQA { get; set; }

        //Has any image to use as MainImage
        public bool RequireHasMainImage { get; set; }
        public bool ExcludeHasMainImage { get; set; }

        /// <summary>
        /// Whether the album is linked to a certain source. Could be MB, Omnidisc...
        /// </summary>
        public bool RequireIsIdentified { get; set; }
        public bool ExcludeIsIdentified { get; set; }

        /// <summary>
        /// Whether some tracks were found to be corrupt during the import for instance
        /// </summary>
        public bool RequireHasCorruptTracks { get; set; }
        public bool ExcludeHasCorruptTracks { get; set; }

        /// <summary>
        /// These count bounds start null on a new instance, and no code here keeps Min at or below
        /// Max.
        /// </summary>
        public int? MinImageCount { get; set; }
        public int? MaxImageCount { get; set; }

        public int? MinTrackCount { get; set; }
        public int? MaxTrackCount { get; set; }

        public int? MinMediaCount { get; set; }
        public int? MaxMediaCount { get; set; }

        /// <summary>
        /// Windows given as a number of days; each starts null.
        /// </summary>
        public int? RequirePlayedInLastNDays { get; set; }
        public int? ExcludePlayedInLastNDays { get; set; }

        //date added in DB
        public int? RequireImportedInLastNDays { get; set; }
        public int? ExcludeImportedInLastNDays { get; set; }

        /// <summary>
        /// Only keep albums played in the last N days and played in the N most played albums
        /// </summary>
        public int? RequireInTheMostPlayedN { get; set; }
        public int? ExcludeInTheMostPlayedN { get; set; }


        public bool RequireIsLive { get; set; }
        public bool ExcludeIsLive { get; set; }

        public bool RequireIsCompilation { get; set; }
        public bool ExcludeIsCompilation { get; set; }

        public bool RequireIsBootleg { get; set; }
        public bool ExcludeIsBootleg { get; set; }


        /// <summary>
        /// Null for no filter (non inclusive)
        /// </summary>
        public NullDate MinDate { get; set; }

        /// <summary>
        /// Null for no filter (non inclusive)
        /// </summary>
        public NullDate MaxDate { get; set; }
        /// <summary>
        /// Like MinDate and MaxDate above, this is neither created by the constructor nor replaced
        /// in Clone. The copy holds whatever MemberwiseClone copied.
        /// </summary>
        public bool InvertDateRange { get; set; }

        public bool RequireHasDate { get; set; }
        public bool ExcludeHasDate { get; set; }

        /// <summary>
        /// Null for no filter (non inclusive)
        /// </summary>
        public NullDate MinImportDate { get; set; }

        /// <summary>
        /// Null for no filter (non inclusive)
        /// </summary>
        public NullDate MaxImportDate { get; set; }
        public bool InvertImportDateRange { get; set; }

        /// <summary>
        /// IncludeHidden and RequireHidden are two separate flags rather than a Require/Exclude
        /// pair; both start false.
        /// </summary>
        public bool IncludeHidden { get; set; }
        public bool RequireHidden { get; set; }

        //if it has at least as many copies of a media track as the most copies of a media trak in something
        public bool RequireDuplicates { get; set; }

        public bool RequireHasGenres { get; set; }
        public bool ExcludeHasGenres { get; set; }


        //if the album has two tracks that are adjacent and have the same locations
        public bool RequireContiguousTracks { get; set; }
        public bool ExcludeContiguousTracks { get; set; }


        public bool RequireHasBackCover { get; set; }
        public bool ExcludeHasBackCover { get; set; }


        public bool RequireHasAdditionalImages { get; set; }
        public bool ExcludeHasAdditionalImages { get; set; }


        public bool RequireHasLinerNotes { get; set; }
        public bool ExcludeHasLinerNotes { get; set; }


        //if there's a PDF in the albums Directory
        public bool RequireHasPdf { get; set; }
        public bool ExcludeHasPdf { get; set; }

        /// <summary>
        /// Album ids held as long values. Like the other lists, they start empty and Clone copies
        /// them.
        /// </summary>
        public IList<long> RequireDownloadedAlbumIds { get; set; }
        public IList<long> ExcludeDownloadedAlbumIds { get; set; }

        /// <summary>
        /// This is the only list with no Exclude counterpart.
        /// </summary>
        public IList<AlbumLite> SimilarToAlbums { get; set; }
    }
}
