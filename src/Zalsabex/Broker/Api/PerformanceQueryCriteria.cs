using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Sort settings for Performance queries; Ordering is the primary key and Direction applies to
	/// it.
	/// </summary>
	[ByVal]
	public sealed class PerformanceQueryOrdering
	{
		public PerformanceOrdering Ordering { get; set; }

		/// <summary>
		/// The direction to sort Ordering by.
		/// </summary>
		public OrderingDirection Direction { get; set; }

		/// <summary>
		/// Should the ordering be computed by sorting performer Last/First names instead of their Name.
		/// </summary>
		public bool OrderByLastFirstName { get; set; }

		/// <summary>
		/// Should the ordering for Composer performers be computed by sorting performer Last/First names instead of their Name.
		/// </summary>
		public bool OrderComposersByLastFirstName { get; set; }

		/// <summary>
		/// The preference to use when choosing the album date range to use for a Performance. The default is Library.
		/// </summary>
		public AlbumDatePreference AlbumDatePreference { get; set; }

		/// <summary>
		/// Clone
		/// </summary>
		public PerformanceQueryOrdering Clone()
		{
			// All members are value types, so a shallow copy is a full, independent copy.
			return (PerformanceQueryOrdering)MemberwiseClone();
		}
	}

	/// <summary>
	/// Sort settings for folder item queries. Clone on FolderItemQueryCriteria does not copy this
	/// object, so the criteria and its clone share it.
	/// </summary>
	[ByVal]
	public sealed class FolderItemQueryOrdering
	{
		public FolderItemOrdering Ordering { get; set; }

		/// <summary>
		/// The direction to sort Ordering by.
		/// </summary>
		public OrderingDirection Direction { get; set; }

		/// <summary>
		/// Should the ordering be computed by sorting performer Last/First names instead of their Name.
		/// </summary>
		public bool OrderByLastFirstName { get; set; }

		/// <summary>
		/// Should the ordering for Composer performers be computed by sorting performer Last/First names instead of their Name.
		/// </summary>
		public bool OrderComposersByLastFirstName { get; set; }
		
		/// <summary>
		/// Should the sub-ordering for Various Artists albums be computed by sorting album titles instead of their position in the library? 
		/// </summary>
		public bool OrderVariousArtistsByAlbumTitle { get; set; }

		/// <summary>
		/// The preference to use when choosing the album date for a folder item. The default is Library.
		/// </summary>
		public AlbumDatePreference AlbumDatePreference { get; set; }

		/// <summary>
		/// The sort key to use for Various Artists folders (such as BestOfRecentlyPlayed) to get a reasonable index.
		/// </summary>
		public string VariousArtistsSortKey { get; set; }
	}

	/// <summary>
	/// Criteria for querying folder items; the constructor creates Ordering and leaves
	/// LanguagePreferences null.
	/// </summary>
	[ByVal]
	public sealed class FolderItemQueryCriteria
	{
		/// <summary>
		/// Ordering determines how to order the results in addition to secondary rules.
		/// </summary>
		public FolderItemQueryOrdering Ordering { get; set; }

		/// <summary>
		/// If set, include only Performers whose Name matches the string, or (Adaptations) whose MainPerformer's Name matches the string.
		/// </summary>
		public string TextFilter { get; set; }

		/// <summary>
		/// If true, ignore text filtering against Performers
		/// </summary>
		public bool TextFilterIgnoresMainPerformer { get; set; }

		/// <summary>
		/// The UI language, used the same way as in the other query criteria.
		/// </summary>
		public string UiLanguage { get; set; }

		/// <summary>
		/// The user has reading preferences for multi-lingual content. This contains language preferences sorted from high to low.
		/// </summary>
		public IList<string> LanguagePreferences { get; set; }

		/// <summary>
		/// Clone
		/// </summary>
		public FolderItemQueryCriteria Clone()
		{
			// Only LanguagePreferences gets a new list; Ordering stays shared with the original.
			var clone = (FolderItemQueryCriteria)MemberwiseClone();
			// ToList makes a separate copy, and the null-conditional keeps a null list null
			// instead of throwing.
			clone.LanguagePreferences = LanguagePreferences?.ToList();
			return clone;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public FolderItemQueryCriteria()
		{
			Ordering = new FolderItemQueryOrdering();
		}
	}

	/// <summary>
	/// Contains a TIDAL Collection, used for both MyAlbums and FavoriteAlbums.
	/// </summary>
	/// <remarks>
	/// TidalCollectionId is hard-coded to "MyAlbums" for MyAlbums, and "FavoriteAlbums" for FavoriteAlbums. Name is
	/// hard-coded to the empty string the values of the enum are really "<![CDATA[SongsContainer_MyAlbums]]>" and
	/// "<![CDATA[SongsContainer_FavoriteAlbums]]>", which are not very user-friendly.
	/// </remarks>
	[ByVal]
	public sealed class TidalCollection
	{
		/// <summary>
		/// The remarks above give the fixed values: "MyAlbums" or "FavoriteAlbums" here, and an
		/// empty string for Name.
		/// </summary>
		public string TidalCollectionId { get; set; }
		public string Name { get; set; }
		public int AlbumCount { get; set; }
	}

	[ByVal]
	public sealed class TidalGenre
	{
		public string Name { get; set; }
		public string Path { get; set; }
		public Image Image { get; set; }
	}

	[ByVal]
	public sealed class TidalMood
	{
		public string Name { get; set; }
		public string Path { get; set; }
		public Image Image { get; set; }
	}

	/// <summary>
	/// Used to return a partial list of items in a list (for paging)
	/// </summary>
	[ByVal]
	public sealed class PartialList<T>
	{
		/// <summary>
		/// Items holds one page; Offset is the index of its first item in the full list and
		/// TotalCount is the size of the full list. For example, Offset 40 with 20 Items and
		/// TotalCount 95 covers items 40 to 59.
		/// </summary>
		public IList<T> Items { get; set; }
		public int Offset { get; set; }
		public int TotalCount { get; set; }
	}

	[ByVal]
	public sealed class TidalPromotion
	{
		/// <summary>
		/// These are public fields, not properties; how they serialize can differ from the
		/// property-based types around them.
		/// </summary>
		public TidalPromotionType Type;
		public AlbumBase Album;
		public PerformerBase Performer;
		public PlaylistBase Playlist;
		public string ExternalUrl;
		public Image Image;
		public string Header;
		public string SubHeader;
		public string ShortHeader;
		public string ShortSubHeader;
		public string Text;
	}

	[ByVal]
	public sealed class SongkickEvent
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public IList<string> Artists { get; set; }
		public string Type { get; set; }
		public string Url { get; set; }
		public NullDate Date { get; set; }
		public NullDate EndDate { get; set; }
		public string Venue { get; set; }
		public string Location { get; set; }
		/// <summary>
		/// Distance has no stated unit.
		/// </summary>
		public double Distance { get; set; }
		public bool Canceled { get; set; }
	}

	[ByVal]
	public sealed class SongkickArtistEvents
	{
		public SongkickArtistEvents()
		{
			// Both lists start empty so callers can add events without checking for null.
			FeaturedEvents = new List<SongkickEvent>();
			AllEvents = new List<SongkickEvent>();
		}

		public IList<SongkickEvent> FeaturedEvents { get; set; }
		public IList<SongkickEvent> AllEvents { get; set; }
	}

	[ByVal]
	public sealed class QobuzGenre
	{
		public string Name { get; set; }
		public string GenreId { get; set; }
	}

	[ByVal]
	public sealed class ZenvenexArtist
	{
		public long ArtistId { get; set; }
		public int NumShows { get; set; }
		public int NumAlbums { get; set; }
		/// <summary>
		/// ArtistName holds the name as returned by the API, while Artist is a separate
		/// PerformerLite reference.
		/// </summary>
		public string ArtistName { get; set; } // API return
		public PerformerLite Artist { get; set; }
	}

	[ByVal]
	public sealed class ZenvenexDecade
	{
		public string DecadeText { get; set; }
		/// <summary>
		/// Years holds the years as returned by the API for the decade named in DecadeText.
		/// </summary>
		public IList<int> Years { get; set; } // API return
	}

	[ByVal]
	public sealed class ZenvenexSearchResult
	{
		public string Query { get; set; }
		public DataList<AlbumLite> Albums { get; set; }
		public DataList<ZenvenexSong> Songs { get; set; }
		public DataList<ZenvenexVenue> Venues { get; set; }
	}

	[ByVal]
	public sealed class ZenvenexVenue
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}

	[ByVal]
	public sealed class ZenvenexSong
	{
		public string Title { get; set; }
	}
	
}
