/*
 * Builds typed Sooid values for KKBox tracks, albums, playlists, stations, users and performers
 * from raw id strings, and turns each into a long through TinySooid.Get. Playlist and station
 * Sooids carry a "Category|Id" string, and the rest of the code reads that string back.
 * TryGetKKBoxPlaylistParts does the parsing through TrySplitCategory, and the accessors and
 * category checks build on it. The category checks first match the Sooid type, then compare the
 * parsed category against fixed names.
 */
using Zalsabex;

namespace Zalsabex.Broker.KKBox {
	public static class KKBoxUtils {
		public static System.Sooid ToKKBoxTrackSooid(this string s) {
			return new System.Sooid(SooidType.KKBoxTrack, s);
		}

		public static System.Sooid ToKKBoxAlbumSooid(this string s) {
			return new System.Sooid(SooidType.KKBoxAlbum, s);
		}

		/// <summary>
		/// The category's enum name goes before the id, joined by '|', so a Shared category and id
		/// "abc" give "Shared|abc".
		/// </summary>
		public static System.Sooid ToKKBoxPlaylistSooid(this string s, KKBoxPlaylist.PlaylistCategory playlistcategory) {
			return new System.Sooid(SooidType.KKBoxPlaylist, playlistcategory.ToString() + "|" + s);
		}

		/// <summary>
		/// Uses the same "Category|Id" layout as playlists, so TryGetKKBoxPlaylistParts can parse
		/// both kinds.
		/// </summary>
		public static System.Sooid ToKKBoxStationSooid(this string s, KKBoxPlaylist.PlaylistCategory playlistcategory) {
			return new System.Sooid(SooidType.KKBoxStation, playlistcategory.ToString() + "|" + s);
		}

		public static System.Sooid ToKKBoxUserSooid(this string s) {
			return new System.Sooid(SooidType.KKBoxUser, s);
		}

		public static System.Sooid ToKKBoxPerformerSooid(this string s) {
			return new System.Sooid(SooidType.KKBoxPerformer, s);
		}

		/// <summary>
		/// The long comes from TinySooid.Get on the typed Sooid, so the same string under another
		/// type goes through a different Sooid.
		/// </summary>
		public static long ToKKBoxTrackId(this string s) {
			return TinySooid.Get( s.ToKKBoxTrackSooid() );
		}

		public static long ToKKBoxAlbumId(this string s) {
			return TinySooid.Get( s.ToKKBoxAlbumSooid() );
		}

		/// <summary>
		/// The category is part of the hashed Sooid string, so one id under two categories passes
		/// different Sooids to TinySooid.Get.
		/// </summary>
		public static long ToKKBoxPlaylistId(this string s, KKBoxPlaylist.PlaylistCategory playlistcategory) {
			return TinySooid.Get( s.ToKKBoxPlaylistSooid(playlistcategory) );
		}

		public static long ToKKBoxStationId(this string s, KKBoxPlaylist.PlaylistCategory playlistcategory) {
			return TinySooid.Get( s.ToKKBoxStationSooid(playlistcategory) );
		}

		public static long ToKKBoxUserId(this string s) {
			return TinySooid.Get( s.ToKKBoxUserSooid() );
		}

		public static long ToKKBoxPerformerId(this string s) {
			return TinySooid.Get( s.ToKKBoxPerformerSooid() );
		}

		/// <summary>
		/// Accepts the string payload either in raw form ("Category|Id")
		/// or URI-escaped once.
		/// </summary>
		public static bool TryGetKKBoxPlaylistParts(this System.Sooid id, out string category, out string playlistid) {
			// Both outputs stay null whenever the method returns false.
			category = playlistid = null;

			//	parse string data
			string s = id.StringData;
			if (s == null) {
				return false;
			}

			// Raw form is tried first, so a payload that already splits is never unescaped.
			if (s.TrySplitCategory(out category, out playlistid)) {
				return true;
			}

			//	fall back to unescaping once
			string unescaped = null;
			try {
				// An escaped payload such as "Genre%7C42" unescapes to "Genre|42" and then splits.
				// Only one pass is made, so a double-escaped payload still fails.
				unescaped = System.Uri.UnescapeDataString(s);
			}
			catch {
			}

			// If unescaping throws or changes nothing, the raw split has already failed, so there
			// is nothing left to try.
			if (unescaped == null || unescaped == s) {
				return false;
			}

			if (!unescaped.TrySplitCategory(out category, out playlistid)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Throws ArgumentException instead of returning null when the payload does not parse.
		/// </summary>
		public static string ToKKBoxPlaylistCategory(this System.Sooid id) {
			string category, playlistid;
			if (id.TryGetKKBoxPlaylistParts(out category, out playlistid) == false) {
				throw new System.ArgumentException($"invalid KKBOX playlist sooid: {id}");
			}

			return category;
		}
		
		public static string ToKKBoxPlaylistId(this System.Sooid id) {
			string category, playlistid;
			if (id.TryGetKKBoxPlaylistParts(out category, out playlistid) == false) {
				throw new System.ArgumentException($"invalid KKBOX playlist sooid: {id}");
			}

			return playlistid;
		}

		/// <summary>
		/// Checks only the Sooid type and never parses the payload, so a malformed string still
		/// returns true.
		/// </summary>
		public static bool IsKKBoxPlaylist(this System.Sooid id) {
			return id.Type == SooidType.KKBoxPlaylist || id.Type == SooidType.KKBoxStation;
		}

		//	playlist: Private|xxx, Shared|xxx, NewHits|xxx, Session|xxx, Featured|xxx
		public static bool IsPlaylist(this System.Sooid id) {
			if (id.Type != SooidType.KKBoxPlaylist) {
				return false;
			}
			string category, playlistid;
			if (id.TryGetKKBoxPlaylistParts(out category, out playlistid) == false) {
				return false;
			}
			// The category comparisons are ordinal and case-sensitive, so "private" does not
			// match.
			return category == "Private" || category == "Shared" || category == "NewHits" || category == "Session" || category == "Featured";
		}

		//	recommended seed playlist: Seed|xxx
		public static bool IsRecommendedSeed(this System.Sooid id) {
			if (id.Type != SooidType.KKBoxPlaylist) {
				return false;
			}
			string category, playlistid;
			if (id.TryGetKKBoxPlaylistParts(out category, out playlistid) == false) {
				return false;
			}
			return category == "Seed";
		}

		//	radio: Radio|id
		public static bool IsRadio(this System.Sooid id) {
			if (id.Type != SooidType.KKBoxStation) {
				return false;
			}
			string category, playlistid;
			if (id.TryGetKKBoxPlaylistParts(out category, out playlistid) == false) {
				return false;
			}
			return category == "Radio";
		}

		//	station: Genre|xxx, Mood|xxx
		public static bool IsStation(this System.Sooid id) {
			if (id.Type != SooidType.KKBoxStation) {
				return false;
			}
			string category, playlistid;
			if (id.TryGetKKBoxPlaylistParts(out category, out playlistid) == false) {
				return false;
			}
			return category == "Genre" || category == "Mood";
		}

		internal static bool TrySplitCategory(this string value, out string category, out string playlistid) {
			category = playlistid = null;
			// The split is made at the first '|', so further '|' characters stay in the id. For
			// example, "Radio|1|2" gives "Radio" and "1|2".
			int separator = value.IndexOf('|');
			// Both sides must be non-empty, so "|abc" and "abc|" are rejected, as is a string with
			// no '|'.
			if (separator <= 0 || separator >= value.Length - 1) {
				return 	false;
			}
			category = value.Substring(0, separator);
			playlistid = value.Substring(separator + 1);
			return true;
		}
	}
}
