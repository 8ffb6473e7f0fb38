using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Parameters passed when accessing Daily Picks
    /// </summary>
    [ByVal]
    public sealed class DailyPicksParameters
    {
        /// <summary>
        /// Local time value (e.g. 2017-01-01T14:15:55)
        /// </summary>
        public string LocalTime { get; set; }

        /// <summary>
        /// Indicates if cache needs to be overridden when fetching content
        /// </summary>
        public bool OverrideCache { get; set; }

        /// <summary>
        /// Indicates if only recently added content is requested. Pass False to request all content. Use HasRecentlyAddedOnly to check if recently added content is available in returned results.
        /// </summary>
        public bool RecentlyAddedOnly { get; set; }

        /// <summary>
        /// Indicates if only new release content is requested.
        /// </summary>
        public bool NewReleasesOnly { get; set; }
    }

    /// <summary>
    /// Daily Picks box
    /// </summary>
    [ByVal]
    public sealed class DailyPicksBox
    {
        /// <summary>
        /// Unique id for the given DataList item. This allows caller to identify the context in
        /// which events occur when logging analytics, for example.
        /// </summary>
        public Sooid ObjectId { get; set; }

        /// <summary>
        /// Indication of what is being suggested in this given box. Examples include:
        ///  -NewFromSeed
        ///  -MoreFromSeed*
        ///  -TouchstoneSeed*
        ///  -HeydayLocaleSeed*
        ///  -MixDeepDive
        ///  -MixSeeDeeper
        ///  -MixSeeWider*
        ///  -WorksOfGenreSeed*
        ///  -GenreAttributeSeed*
        /// </summary>
        public string OneBoxType { get; set; }

        /// <summary>
        /// Reason for suggestion.
        /// 
        /// Examples include :
        ///  _New album by Fleetwood Mac_  Note: Items in a data list can have different descriptions.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Describes the recommended content in this block. One of:
        /// "Albums", "Performers", "Tracks", or "Unknown".
        /// </summary>
        public string ItemType { get; set; }

        /// <summary>
        /// List of recommended albums. Only present is ItemType == "Albums".
        /// </summary>
        public DataList<AlbumLite> Albums { get; set; }

        /// <summary>
        /// List of recommended performers. Only present is ItemType == "Performers".
        /// </summary>
        public DataList<PerformerLite> Performers { get; set; }

        /// <summary>
        /// List of recommended tracks. Only present is ItemType == "Tracks".
        /// </summary>
        public DataList<TrackLite> Tracks { get; set; }

        /// <summary>
        /// Pic for the sub drawer and to dev two main images for the perf/album
        /// </summary>
        public AlbumLite SeedAlbum { get; set; }

        /// <summary>
        /// An Artist pic for the sub drawer and to be one of the two main images for the perf/genre
        /// </summary>
        public PerformerLite SeedPerformer { get; set; }

        /// <summary>
        /// The actual genre name e.g. Future Jazz, Spiritual Jazz etc.
        /// We dont know the genreID that needs to be expanded by the client with GetWorksByGenre to then understand performer names to search with etc.
        /// </summary>
        public DataList<string> Genres { get; set; } 

        /// <summary>
        /// Kept as a string, like LocalTime in DailyPicksParameters, so no time-zone conversion
        /// happens on the wire.
        /// </summary>
        public string GeneratedForDate { get; set; }

        /// <summary>
        /// Albums and artists used for the box artwork, separate from the recommended items.
        /// </summary>
        public DataList<AlbumLite> DisplayAlbums { get; set; }

        public DataList<string> DisplayArtists { get; set; }
    }


	/// <summary>
	/// A OneBox without constructors, for wire serialization only
	/// </summary>
	[ByVal]
	public sealed class OneBox_Stub
	{
		/// <summary>
		/// Same box fields as DailyPicksBox but with single items in place of lists.
		/// </summary>
		public Sooid ObjectId { get; set; }

		public string OneBoxType { get; set; }

		public string Reason { get; set; }

		public string ItemType { get; set; }

		/// <summary>
		/// Filled when the box has a single seed album. Performer plays the same role for a seed
		/// performer.
		/// </summary>
		public AlbumLite Album { get; set; }

		public PerformerLite Performer { get; set; }

		/// <summary>
		/// Holds one of the OneBox_* payload types; its type is known only at run time, so readers
		/// must cast it.
		/// </summary>
		public object OneBox { get; set; }

	}

	/// <summary>
	/// Box used to hold Heyday albums
	/// </summary>
	[ByVal]
	public sealed class OneBox_HeydayAlbums
	{
		/// <summary>
		/// Start year of the Heyday range
		/// </summary>
		public int StartYear { get; set; }

		/// <summary>
		/// End year of the Heyday range
		/// </summary>
		public int EndYear { get; set; }

		/// <summary>
		/// The list of albums
		/// </summary>
		public DataList<AlbumWithExtras> Albums { get; set; }
	}

	/// <summary>
	/// Box used to hold heyday albums
	/// </summary>
	[ByVal]
	public sealed class OneBox_MoreFromDateRange
	{
        	/// <summary>
		/// Start year of the range
		/// </summary>
		public int StartYear { get; set; }

		/// <summary>
		/// End year of the range
		/// </summary>
		public int EndYear { get; set; }

		/// <summary>
		/// The list of albums
		/// </summary>
		public DataList<AlbumLite> Albums { get; set; }
	}


	/// <summary>
	/// OneBox More From Genre
	/// </summary>
	[ByVal]
	public sealed class OneBox_MoreFromGenre
	{
		/// <summary>
		/// Genre the albums belong to
		/// </summary>
		public string Genre { get; set; }

		/// <summary>
		/// Optional start year. If the albums are selected based on a date range, this will specify the start of the range. If date range isn't used, this will be null
		/// </summary>
		public int? StartYear { get; set; } 

		/// <summary>
		/// Optional end year. If the albums are selected based on a date range, this will specify the end of the range. If date range isn't used, this will be null
		/// </summary>
		public int? EndYear { get; set; }

		/// <summary>
		/// The list of returned Albums
		/// </summary>
		public DataList<AlbumLite> Albums { get; set; }

	}

	/// <summary>
	/// OneBox More From Form
	/// </summary>
	[ByVal]
	public sealed class OneBox_WorksByForm
	{
		/// <summary>
		/// Genre the albums belong to
		/// </summary>
		public string Form { get; set; }

		/// <summary>
		/// The list of Profiles of the works
		/// </summary>
		public DataList<WorkLite> Works { get; set; }

		/// <summary>
		/// The albums that hold the work, when the list comes from the library alone
		/// </summary>
		public DataList<AlbumLite> RecommendedAlbums { get; set; }

	}

	/// <summary>
	/// OneBox Performer also From
	/// </summary>
	[ByVal]
	public sealed class OneBox_PerformerAlsoFrom
	{
		/// <summary>
		/// Location  the performers are loacted in
		/// </summary>
		public string Location { get; set; }

		/// <summary>
		/// True indicates the list is 
		/// </summary>
		public bool IsGroupsOnly { get; set; }

		/// <summary>
		/// The list of Performers
		/// </summary>
		public DataList<PerformerWithExtras> Performers { get; set; }
	}

	/// <summary>
	/// OneBox Featured Covered Performer
	/// </summary>
	[ByVal]
	public sealed class OneBox_FeaturedCoveredPerformer
	{
		/// <summary>
		/// Performer that other performers are covering
		/// </summary>
		public PerformerLite Performer { get; set; }

		/// <summary>
		/// List of tracks that have been covered
		/// </summary>
		public DataList<TrackLite> Tracks { get; set; }
	}
}
