/*
 * Describes what a swim session is seeded from and classifies it. SwimParameters bundles a
 * priority and a user-initiated flag with a SwimMediaSpec. The spec holds seed ids and names,
 * flags, and serialized query criteria. Its Perform*Query methods deserialize a criteria blob, run
 * the matching focus query against the library and cache the result in an internal field that
 * later calls return as is. RadioGenreHelper classifies genre names against two fixed,
 * case-sensitive name sets.
 */
namespace Zalsabex.Broker.Music
{
	using Base;
	using global::Messaging;
	using Base;
	using Zalsabex.Broker.Api;
	using Zalsabex;
	using Zalsabex.Broker.Remoting;
	using Zalsabex.Logging;
	using Sqlite;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using Broker = Zalsabex.Broker.Api.Broker;

	/// <summary>
	/// A group of tracks handled together in a swim session, optionally marked as a preplay track.
	/// </summary>
	public class SwimSessionItem : List<TrackLite>
	{
		public SwimSessionItem(IEnumerable<TrackLite> ts)
			: base(ts)
		{ }

		public SwimSessionItem(TrackLite t)
			: base(new List<TrackLite> { t })
		{ }

		public SwimSessionItem()
		{ }

		public bool IsPreplayTrack { get; set; }
	}

	public sealed class SwimParameters
	{
		public SwimPriority Priority { get; set; }
		public bool IsUserInitiated { get; set; }
		public SwimMediaSpec Media { get; set; }
	}

	public sealed class SwimMediaSpec
	{
		/// <summary>
		/// Every list starts empty rather than null, so the Count checks in IsSingleObjectRadio and
		/// ComputeSwimType work on a fresh spec.
		/// </summary>
		public SwimMediaSpec()
		{
			TrackIds = new List<long>();
			AlbumIds = new List<long>();
			ComposerIds = new List<long>();
			PerformerIds = new List<long>();
			Genres = new List<string>();
			Labels = new List<string>();
			Tags = new List<Sooid>();
			Playlists = new List<Sooid>();
			WorkIds = new List<long>();
			PerformanceIds = new List<long>();
		}

		/// <summary>
		/// MemberwiseClone copies references only, so the clone shares its id lists, criteria
		/// arrays and cached query results with the original; adding to one's TrackIds changes
		/// both.
		/// </summary>
		public SwimMediaSpec ShallowClone()
		{
			return (SwimMediaSpec)MemberwiseClone();
		}

		public string ComputeSwimType()
		{
			Eldelin.Debug.WriteInfo($"ComputeSwimType(LimitToSeed={LimitToSeed}, PerformerIds.Count={PerformerIds.Count}, ComposerIds.Count={ComposerIds.Count})");
			// Conditions are tested top to bottom and the first match wins. IsAutoSwim overrides
			// everything. PerformanceIds does not require a single-object seed, so two performance
			// ids give "performance". For example, PerformerIds = [7] with LimitToSeed gives
			// "artistonly". A lone label, tag or playlist, or any multi-item seed without
			// performances, returns null.
			return
				IsAutoSwim ?
					"queue" :
				IsSingleObjectRadio && PerformerIds.Count == 1 ?
					LimitToSeed ? "artistonly" : "artist" :
				IsSingleObjectRadio && ComposerIds.Count == 1 ?
					LimitToSeed ? "composeronly" : "composer" :
				IsSingleObjectRadio && AlbumIds.Count == 1 ?
					"album" :
				IsSingleObjectRadio && TrackIds.Count == 1 ?
					"track" :
				IsSingleObjectRadio && WorkIds.Count == 1 ?
					"work" :
				PerformanceIds.Count >= 1 ?
					"performance" :
				IsSingleObjectRadio && Genres.Count == 1 ?
					"genre" :
				null;
		}

		public bool IsSingleObjectRadio
		{
			get
			{
				// Counts every seed entry across all ten lists; for example, one album id plus one
				// genre gives 2.
				int itemcount = TrackIds.Count + AlbumIds.Count + ComposerIds.Count + PerformerIds.Count + Genres.Count +
					 Labels.Count + Tags.Count + Playlists.Count + WorkIds.Count + PerformanceIds.Count;

				// Each non-null criteria blob counts as one criterion, so a single seed combined
				// with any criteria is not a single-object radio.
				int criteriacount = (AlbumCriteria != null ? 1 : 0) + (TrackCriteria != null ? 1 : 0) +
					 (PerformerCriteria != null ? 1 : 0) + (ComposerCriteria != null ? 1 : 0) + (WorkCriteria != null ? 1 : 0);

				return itemcount == 1 && criteriacount == 0;
			}
		}

		public Sooid ProfileId { get; set; }

		#region Info
		public IList<long> TrackIds { get; set; }
		public IList<long> AlbumIds { get; set; }
		public IList<long> ComposerIds { get; set; }
		public IList<long> PerformerIds { get; set; }
		public IList<string> Genres { get; set; }
		public IList<string> Labels { get; set; }
		public IList<Sooid> Tags { get; set; }
		public IList<Sooid> Playlists { get; set; }
		public IList<long> WorkIds { get; set; }
		public IList<long> PerformanceIds { get; set; }
		public bool LimitToSeed { get; set; }
		public bool LimitToLibrary { get; set; }
		public bool PreplayTrackFromSeed { get; set; }
		/// <summary>
		/// Serialized query criteria. The matching Perform*Query method deserializes it, and
		/// ToString prints it.
		/// </summary>
		public byte[] AlbumCriteria { get; set; }
		public byte[] TrackCriteria { get; set; }
		public byte[] PerformerCriteria { get; set; }
		public byte[] ComposerCriteria { get; set; }
		public byte[] WorkCriteria { get; set; }
		public bool IncludeHidden { get; set; }
		public bool FilterExplicit { get; set; }
		public bool IsAutoSwim { get; set; }
		#endregion

		#region Query Building
		/// <summary>
		/// Cached result of PerformAlbumQuery; it stays null until the first call.
		/// </summary>
		internal IList<LibraryAlbum> _albumfocus;
		/// <summary>
		/// On the first call this deserializes AlbumCriteria, runs the focus query, and times both
		/// between PT.Start and PT.End. Later calls return the cached list even if a different
		/// library or profile id is passed.
		/// </summary>
		internal IList<LibraryAlbum> PerformAlbumQuery(Library library, Sooid profileid)
		{
			if (_albumfocus == null)
			{
				global::PT.Start("perform album query");
				AlbumQueryCriteria criteria = AlbumQueryCriteriaSerializer.Deserialize(library, AlbumCriteria);
				_albumfocus = new LibraryAlbumFocusQuery(library, profileid, criteria).Perform();
				global::PT.End();
			}
			return _albumfocus;
		}

		internal IList<LibraryTrack> _trackfocus;
		/// <summary>
		/// Same caching pattern as PerformAlbumQuery, applied to TrackCriteria and stored in
		/// _trackfocus.
		/// </summary>
		internal IList<LibraryTrack> PerformTrackQuery(Library library, Sooid profileid)
		{
			if (_trackfocus == null)
			{
				global::PT.Start("perform track query");
				TrackQueryCriteria criteria = TrackQueryCriteriaSerializer.Deserialize(library, TrackCriteria);
				_trackfocus = new LibraryTrackFocusQuery(library, profileid, criteria).Perform();
				global::PT.End();
			}
			return _trackfocus;
		}

		internal IList<LibraryPerformer> _performerfocus;
		/// <summary>
		/// Same caching pattern, applied to PerformerCriteria and stored in _performerfocus.
		/// </summary>
		internal IList<LibraryPerformer> PerformPerformerQuery(Library library, Sooid profileid)
		{
			if (_performerfocus == null)
			{
				global::PT.Start("perform performer query");
				PerformerQueryCriteria criteria = PerformerQueryCriteriaSerializer.Deserialize(library, PerformerCriteria);
				_performerfocus = new LibraryPerformerFocusQuery(library, profileid, criteria).Perform();
				global::PT.End();
			}
			return _performerfocus;
		}

		internal IList<LibraryPerformer> _composerfocus;
		/// <summary>
		/// Composer criteria use the performer serializer and the performer focus query, but are
		/// cached separately in _composerfocus.
		/// </summary>
		internal IList<LibraryPerformer> PerformComposerQuery(Library library, Sooid profileid)
		{
			if (_composerfocus == null)
			{
				global::PT.Start("perform composer query");
				PerformerQueryCriteria criteria = PerformerQueryCriteriaSerializer.Deserialize(library, ComposerCriteria);
				_composerfocus = new LibraryPerformerFocusQuery(library, profileid, criteria).Perform();
				global::PT.End();
			}
			return _composerfocus;
		}

		internal IList<LibraryWork> _workfocus;
		/// <summary>
		/// Same caching pattern, applied to WorkCriteria and stored in _workfocus.
		/// </summary>
		internal IList<LibraryWork> PerformWorkQuery(Library library, Sooid profileid)
		{
			if (_workfocus == null)
			{
				global::PT.Start("perform work query");
				WorkQueryCriteria criteria = WorkQueryCriteriaSerializer.Deserialize(library, WorkCriteria);
				_workfocus = new LibraryWorkFocusQuery(library, profileid, criteria).Perform();
				global::PT.End();
			}
			return _workfocus;
		}

		/// <summary>
		/// Builds a multi-line debug description with one line per seed that resolves in the
		/// library. Ids or names whose lookup returns null are left out without notice.
		/// </summary>
		public string ToString(Library library)
		{
			SwimMediaSpec s = this;
			if (library == null) return "SwimMediaSpec[no library]";
			var sb = new StringBuilder();
			sb.AppendFormatLine("SwimMediaSpec:");
			sb.AppendFormatLine("  LimitToSeed = " + s.LimitToSeed);
			sb.AppendFormatLine("  PreplayTrackFromSeed = " + s.PreplayTrackFromSeed);
			foreach (var item in s.Genres)
			{
				var g = library.GetGenre(item);
				if (g != null) sb.AppendFormatLine("  Genre: " + g.Name);
			}
			foreach (var item in s.Labels)
			{
				var g = library.GetLabel(item);
				if (g != null) sb.AppendFormatLine("  Label: " + g.Name);
			}
			foreach (var item in s.TrackIds)
			{
				var g = library.GetTrackLite(item);
				if (g != null) sb.AppendFormatLine("  Track: " + g);
			}
			foreach (var item in s.AlbumIds)
			{
				var g = library.GetAlbumById(item, true, false);
				if (g != null) sb.AppendFormatLine("  Album: " + g);
			}
			foreach (var item in s.ComposerIds)
			{
				var g = library.GetPerformerById(item, true, false);
				if (g != null) sb.AppendFormatLine("  Composer: " + g);
			}
			foreach (var item in s.PerformerIds)
			{
				var g = library.GetPerformerById(item, true, false);
				if (g != null) sb.AppendFormatLine("  Performer: " + g);
			}
			foreach (var item in s.WorkIds)
			{
				var g = library.GetWorkById(item, true, false);
				if (g != null) sb.AppendFormatLine("  Work: " + g);
			}
			foreach (var item in s.PerformanceIds)
			{
				var g = library.GetPerformanceById(item, true);
				if (g != null) sb.AppendFormatLine("  Performance: " + g);
			}
			foreach (var item in s.Tags)
			{
				var g = library.GetTag(item);
				if (g != null) sb.AppendFormatLine("  Tag: " + g.Name);
			}
			foreach (var item in s.Playlists)
			{
				var g = library.PlaylistManager.GetPlaylistById(item);
				if (g != null) sb.AppendFormatLine("  Playlist: " + g.Name);
			}
			// Album criteria are printed as a decoded binary message. The other criteria are
			// deserialized against the library and pretty-printed.
			if (s.AlbumCriteria != null) sb.AppendFormatLine("  AlbumCriteria: {0}", PELRAVIAMessageHelper.DecodeBinaryMessage(s.AlbumCriteria));
			if (s.TrackCriteria != null) sb.AppendFormatLine("  TrackCriteria: {0}", TrackQueryCriteriaSerializer.Deserialize(library, s.TrackCriteria).ToPrettyString());
			if (s.PerformerCriteria != null) sb.AppendFormatLine("  PerformerCriteria: {0}", PerformerQueryCriteriaSerializer.Deserialize(library, s.PerformerCriteria).ToPrettyString());
			if (s.ComposerCriteria != null) sb.AppendFormatLine("  ComposerCriteria: {0}", PerformerQueryCriteriaSerializer.Deserialize(library, s.ComposerCriteria).ToPrettyString());
			if (s.WorkCriteria != null) sb.AppendFormatLine("  WorkCriteria: {0}", WorkQueryCriteriaSerializer.Deserialize(library, s.WorkCriteria).ToPrettyString());
			return sb.ToString();
		}
		#endregion
	}

	/// <summary>
	/// RadioGenreHelper tells you if a genre is one of "broad genres", "tied to holidays" or "direct only" (i.e. not a broad genre
	/// but yields a mediocre radio experience, such as "Bad Devil", "Unforgotten: A Celebration of the Brill Building Sound", etc.)
	/// </summary>
	static class RadioGenreHelper
	{
		/// <summary>
		/// Genre names whose radios are mixed with other genres; both IsBroadGenre and
		/// IsStratifiedGenre test this set.
		/// </summary>
		static HashSet<string> _broad = new HashSet<string>();
		/// <summary>
		/// Holiday genre names; IsDirectOnlyGenre also treats every name in this set as
		/// direct-only.
		/// </summary>
		static HashSet<string> _holiday = new HashSet<string>();
		static RadioGenreHelper()
		{
			// these are going to be radio genres
			_broad.Add("International");
			_broad.Add("Adult Alternative");
			_broad.Add("Adult Alternative Pop/Rock");
			_broad.Add("Adult Contemporary");
			_broad.Add("Adult Contemporary R&B");
			_broad.Add("Alternative Pop/Rock");
			_broad.Add("Disco");
			_broad.Add("EDM");
			_broad.Add("Electro");
			_broad.Add("Experimental");
			_broad.Add("Funk");
			_broad.Add("Indie Pop");
			_broad.Add("Indie Rock");
			_broad.Add("Pop");
			_broad.Add("Pop/Rock");
			_broad.Add("Punk");
			_broad.Add("Rap");
			_broad.Add("Keyboard");
			_broad.Add("Club/Dance");

			// these are "one-shot" radios with no stratification, since they're only tied to holidays
			_holiday.Add("Holiday");
			_holiday.Add("Carols");
			_holiday.Add("Christmas");
			_holiday.Add("Easter");
			_holiday.Add("Halloween");
			_holiday.Add("Holidays");
			_holiday.Add("Thanksgiving");
		}

		/// <summary>
		/// Returns true if a radio for this genre should not be stratified - i.e. the radio should contain only media tagged
		/// with the genre in question. You don't want an Easter genre radio to play other genres.
		/// </summary>
		public static bool IsDirectOnlyGenre(string s)
		{
			// Classical is direct-only without being in either set; any other name is direct-only
			// only if it is a holiday genre.
			if (s == "Classical") return true;
			if (IsHoliday(s)) return true;
			return false;
		}

		/// <summary>
		/// Gives the same answer as IsBroadGenre, since both check _broad.
		/// </summary>
		public static bool IsStratifiedGenre(string s)
		{
			return _broad.Contains(s);
		}

		/// <summary>
		/// Returns true if a genre for a radio should be stratified with other genres.
		/// </summary>
		public static bool IsBroadGenre(string s)
		{
			return _broad.Contains(s);
		}

		/// <summary>
		/// Returns true if the genre is tied to a holiday.
		/// </summary>
		public static bool IsHoliday(string s)
		{
			// Matching uses the HashSet's default ordinal comparer, so "christmas" does not match
			// "Christmas".
			return _holiday.Contains(s);
		}
		/// <summary>
		/// Returns true as soon as any name in the sequence is a holiday genre; an empty sequence
		/// returns false.
		/// </summary>
		public static bool IsHoliday(IEnumerable<string> e)
		{
			foreach (string s in e)
			{
				if (_holiday.Contains(s)) return true;
			}
			return false;
		}
		
	}

}
