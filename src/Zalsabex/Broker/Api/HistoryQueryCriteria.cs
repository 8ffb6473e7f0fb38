using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Defines how to sort History objects
	/// </summary>
	[ByVal]
	public sealed class HistoryQueryOrdering
	{
		/// <summary>
		/// Ordering is the primary sort criteria
		/// </summary>
		public HistoryOrdering Ordering { get; set; }

		/// <summary>
		/// The direction to sort Ordering by.
		/// </summary>
		public OrderingDirection Direction { get; set; }
	}

	/// <summary>
	/// Contains criteria for querying History (playback history) collections.
	/// </summary>
	[ByVal]
	public sealed class HistoryQueryCriteria
	{
		/// <summary>
		/// Ordering determines how to order the results in addition to secondary rules.
		/// </summary>
		public HistoryQueryOrdering Ordering { get; set; }
		
		/// <summary>
		///	Include History objects with PlayData.DateTimePlayed on and after this date
		/// </summary>
		public DateTime? MinPlayDate { get; set; }

		/// <summary>
		///	Include History objects with PlayData.DateTimePlayed on and prior to this date
		/// </summary>
		public DateTime? MaxPlayDate { get; set; }

		/// <summary>
		/// if true, invert the date range, meaning that the configured start and end dates specify a date range to exclude from the results.
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool InvertPlayDateRange { get; set; }

		/// <summary>
		/// If set, include only History whose Title, or Album or whose Artist matches the string.
		/// </summary>
		public string TextFilter { get; set; }

		/// <summary>
		/// If true, ignore text filtering against Albums
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool TextFilterIgnoresAlbum { get; set; }

		/// <summary>
		/// If true, ignore text filtering against MainPerformers
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool TextFilterIgnoresMainPerformer { get; set; }

		/// <summary>
		/// Require History that point at one of these Albums (referenced by their Ids).
		/// </summary>
		public IList<AlbumLite> RequireAlbums { get; set; }

		/// <summary>
		/// Exclude History that points at one of these Albums (referenced by their Ids).
		/// </summary>
		public IList<AlbumLite> ExcludeAlbums { get; set; }

		/// <summary>
		/// Require History that point at one of these Tracks (referenced by their Ids).
		/// </summary>
		public IList<TrackLite> RequireTracks { get; set; }

		/// <summary>
		/// Exclude History that point at one of these Tracks (referenced by their Ids)
		/// </summary>
		public IList<TrackLite> ExcludeTracks { get; set; }

		/// <summary>
		/// Require these Artists (referenced by their Ids) are among the MainPerformersIds in History. RequireAlbums is preferred,
		/// so if RequireAlbums is not empty, this will be ignored.
		/// </summary>
		public IList<PerformerLite> RequireMainPerformers { get; set; }

		/// <summary>
		/// Exclude History when any of the MainPerformerIds in History matches one of these Artists (referenced by their Ids).
		/// RequireAlbums is preferred, so if RequireAlbums is not empty, this will be ignored.
		/// </summary>
		public IList<PerformerLite> ExcludeMainPerformers { get; set; }

		/// <summary>
		/// The UI language, which is used to fetch multi-lingual resources such as Fuzzy Tags.
		/// </summary>
		public string UiLanguage { get; set; }

		/// <summary>
		/// The user has reading preferences for multi-lingual content. This contains language preferences sorted from high to low.
		/// </summary>
		public IList<string> LanguagePreferences { get; set; }

		/// <summary>
		/// Clone
		/// </summary>
		public HistoryQueryCriteria Clone()
		{
			// This is a shallow copy: the Require/Exclude lists, LanguagePreferences and Ordering
			// stay shared with the original, so changing one changes both.
			var clone = (HistoryQueryCriteria)MemberwiseClone();
			return clone;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public HistoryQueryCriteria()
		{
			// The lists start empty, not null; an empty list applies no filter.
			RequireAlbums = new List<AlbumLite>();
			ExcludeAlbums = new List<AlbumLite>();
			RequireTracks = new List<TrackLite>();
			ExcludeTracks = new List<TrackLite>();
			RequireMainPerformers = new List<PerformerLite>();
			ExcludeMainPerformers = new List<PerformerLite>();
            // Ordering starts non-null so the sort settings can be set without a null check first.
            Ordering = new HistoryQueryOrdering();
		}
	}
}
