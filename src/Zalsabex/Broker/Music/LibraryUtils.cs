/*
 * Utility helpers for the broker's music library. They cover title and file-key normalization,
 * genre and media-source handling, key text filtering, ids derived from sorted track ids, and
 * merging per-profile play, rating, favorite/ban, discovery-strip and listen-later data. The
 * largest group rewrites "[[id|name]]" and markdown links in biographies, reviews and descriptions
 * to local numeric ids. ResolveLinks may also ask the metadata service to resolve ids the library
 * lacks, then call back once every lookup has finished. Playback helpers filter tracks by hidden
 * and banned state, and the `Aggregate` overloads reuse static dictionaries that each call clears
 * before filling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Threading;
using Base;
using Eldelin;
using Eldelin.Msg.Common;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Broker.Api;
using Messaging;
using BrokerUtils = Eldelin.Broker.BrokerUtils;

namespace Zalsabex.Broker.Music {
	/*
	 * Miscellaneous utilities that rely on the internals of the broker.
	 */
	public static class LibraryUtils {
		/// <summary>
		/// Lazily cached values, filled on the first read of the matching property below and reused
		/// after that.
		/// </summary>
		static System.Sooid? _variousArtistsSooid; static long? _variousArtistsId;
		static System.Sooid? _unknownComposerSooid; static long? _unknownComposerId;

		public static System.Sooid VariousArtistsSooid => _variousArtistsSooid ?? (_variousArtistsSooid = new System.Sooid(99, "Various Artists")).Value;
		/// <summary>
		/// Builds the same Sooid as VariousArtistsSooid and converts it with TinySooid.Get, so the
		/// cached long always corresponds to that Sooid.
		/// </summary>
		public static long VariousArtistsId => _variousArtistsId ?? (_variousArtistsId = TinySooid.Get(new System.Sooid(99, "Various Artists"))).Value;
		public static System.Sooid UnknownComposerSooid => _unknownComposerSooid ?? (_unknownComposerSooid = new System.Sooid(99, "Unknown Composer")).Value;
		public static long UnknownComposerId => _unknownComposerId ?? (_unknownComposerId = TinySooid.Get(new System.Sooid(99, "Unknown Composer"))).Value;

		/// <summary>
		/// Keeps only letters and digits, lower-cased with the invariant culture, so punctuation,
		/// spaces and case do not affect comparisons. For example, "Don't Stop!" becomes
		/// "dontstop". A null title gives the empty string.
		/// </summary>
		public static string FoldTitle(string s) {
			if (s == null)
				return "";
			StringBuilder builder = new StringBuilder(s.Length);
			foreach (char c in s) {
				if (char.IsLetterOrDigit(c))
					builder.Append(char.ToLowerInvariant(c));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Drops one trailing parenthesized or bracketed suffix: "Symphony No. 5 (Live)" becomes
		/// "Symphony No. 5". Only the last "(" or "[" counts, and it must be at index &gt; 0, so
		/// "(Intro)" stays unchanged. Only the last pair is removed, so "A (x) (y)" becomes "A
		/// (x)".
		/// </summary>
		public static string NormalizeWorkTitle(string title) {
			if (title.EndsWith(')')) {
				int index = title.LastIndexOf('(');
				if (index > 0)
					title = title.Substring(0, index).Trim();
			} else if (title.EndsWith(']')) {
				int index = title.LastIndexOf('[');
				if (index > 0)
					title = title.Substring(0, index).Trim();
			}
			return title;
		}

		// Normalize filekeys for file paths that contain backslash or leading slash characters.
		// This may be (been) useful for broken library upgrades where we need to remap LibraryTrack filekeys to the correct version of the filekey.
		public static System.Sooid NormalizeBrokenFileKey(System.Sooid fk) {
			// Only string-valued normal file keys are rewritten; every other Sooid is returned as
			// given.
			if (fk.IsString && fk.Type == SooidType.NormalFileKey) {
				bool changed = false;
				string str = fk.StringData;
				if (str.Contains('\\')) {
					// All backslashes become forward slashes: "\\Music\\a.flac" becomes
					// "/Music/a.flac", and the step below then gives "Music/a.flac".
					str = str.Replace('\\', '/');
					changed = true;
				}
				// Removes at most one leading slash, so "//a" becomes "/a".
				if (str.Length > 0 && str[0] == '/') {
					str = str.Substring(1);
					changed = true;
				}
				// A new Sooid is built only when something changed; otherwise the original value
				// comes back.
				if (changed)
					return new System.Sooid(SooidType.NormalFileKey, str);
			}
			return fk;
		}

		/// <summary>
		/// Depth-first walk that yields the genre itself before every subgenre at any depth.
		/// </summary>
		static IEnumerable<LibraryGenre> AggregateSubgenres(LibraryGenre g) {
			yield return g;
			foreach (LibraryGenre e in g.Subgenres) foreach (LibraryGenre r in AggregateSubgenres(e)) yield return r;
		}

		static IEnumerable<LibraryGenre> AggregateSubgenres(IEnumerable<LibraryGenre> genres) {
			foreach (LibraryGenre genre in genres) foreach (LibraryGenre r in AggregateSubgenres(genre)) yield return r;
		}

		/// <summary>
		/// Expands the required and the excluded genres to include all their subgenres. It then
		/// removes the directly named excluded genres from the required set, and the directly named
		/// required genres from the excluded set. For example, require "Rock" and exclude "Punk", a
		/// subgenre of Rock: Punk drops out of the required list, while Rock's other subgenres
		/// stay. Except also removes duplicates.
		/// </summary>
		public static void ComputeQueryGenres(Library library, IList<string> requiregenres, IList<string> excludegenres, out LibraryGenre[] out_requiregenres, out LibraryGenre[] out_excludegenres) {
			LibraryGenre[] rg = library.GetGenres(requiregenres);
			LibraryGenre[] eg = library.GetGenres(excludegenres);
			HashSet<LibraryGenre> set_rg = AggregateSubgenres(rg).ToSet();
			HashSet<LibraryGenre> set_eg = AggregateSubgenres(eg).ToSet();
			// Only the named genres (rg/eg) are subtracted, not their expanded subgenres, so a
			// named genre wins over one that was only reached by expansion.
			out_requiregenres = Enumerable.Except(set_rg, eg).ToArray();
			out_excludegenres = Enumerable.Except(set_eg, rg).ToArray();
		}

		/// <summary>
		/// The explicit start date wins. Otherwise the first listed performance date is used, and
		/// Empty is returned when there is neither.
		/// </summary>
		public static Zalsabex.NullDateValue GetStartDate(Eldelin.Msg.Metadata.Track metadata) {
			if (metadata.PerformanceDates == null)
				return Zalsabex.NullDateValue.Empty;
			Eldelin.Msg.Metadata.PerformanceDates p = metadata.PerformanceDates;
			if (p.StartDate != null)
				return p.StartDate.ToNullDateValue();
			if (p.Dates.Count > 0)
				return p.Dates.First().ToNullDateValue();
			return Zalsabex.NullDateValue.Empty;
		}

		/// <summary>
		/// Mirrors GetStartDate: the explicit end date, otherwise the last listed date, otherwise
		/// Empty. A null metadata object also gives Empty here.
		/// </summary>
		public static Zalsabex.NullDateValue GetEndDate(Eldelin.Msg.Metadata.Track metadata) {
			if (metadata?.PerformanceDates == null)
				return Zalsabex.NullDateValue.Empty;
			Eldelin.Msg.Metadata.PerformanceDates p = metadata.PerformanceDates;
			if (p.EndDate != null)
				return p.EndDate.ToNullDateValue();
			if (p.Dates.Count > 0)
				return p.Dates.Last().ToNullDateValue();
			return Zalsabex.NullDateValue.Empty;
		}

		/// <summary>
		/// Splits a flag combination into its single-bit members by testing every power of two up
		/// to the largest enum value. Tidal|Qobuz, for example, yields Tidal and Qobuz separately.
		/// Bits above the largest declared value are never yielded.
		/// </summary>
		public static IEnumerable<MediaSource> ExplodeMediaSource(this MediaSource source) {
			List<int> values = Enum.GetValues<MediaSource>().Cast<int>().ToList();
			for (int i = 1; i <= values.Max(); i *= 2)
				if ((source & (MediaSource)i) != 0)
					yield return (MediaSource)i;
		}

		/// <summary>
		/// Case-insensitive inverse of MediaSourceToStrings; it also accepts "none". Any other
		/// string throws NotImplementedException.
		/// </summary>
		public static MediaSource StringToMediaSource(string s) {
			switch (s.ToLowerInvariant()) {
				case "tidal": return MediaSource.Tidal;
				case "qobuz": return MediaSource.Qobuz;
				case "kkbox": return MediaSource.KKBox;
				case "zenvenex": return MediaSource.Zenvenex;
				case "local": return MediaSource.Local;
				case "none": return MediaSource.None;
				default: throw new NotImplementedException("[library_utils] Couldn't find a media source associated with string '" + s + "'");
			}
		}

		/// <summary>
		/// The names always come out in the fixed order local, tidal, qobuz, kkbox, zenvenex,
		/// whatever the flag order. MediaSource.None adds nothing and gives an empty array.
		/// </summary>
		public static string[] MediaSourceToStrings(MediaSource source) {
			List<string> list = new List<string>();
			if (source.HasFlag(MediaSource.Local)) list.Add("local");
			if (source.HasFlag(MediaSource.Tidal)) list.Add("tidal");
			if (source.HasFlag(MediaSource.Qobuz)) list.Add("qobuz");
			if (source.HasFlag(MediaSource.KKBox)) list.Add("kkbox");
			if (source.HasFlag(MediaSource.Zenvenex)) list.Add("zenvenex");
			return list.ToArray();
		}

		/// <summary>
		/// A service counts only when the configuration supports it and its session is logged in.
		/// Zenvenex and Local are never included.
		/// </summary>
		public static HashSet<MediaSource> GetLoggedInMediaSources(this Library library) {
			HashSet<MediaSource> loggedInSources = new HashSet<MediaSource>();

			if (library.State.Config.TidalSupported && library.State.Tidal.IsLoggedIn)
				loggedInSources.Add(MediaSource.Tidal);
			if (library.State.Config.QobuzSupported && library.State.Qobuz.IsLoggedIn)
				loggedInSources.Add(MediaSource.Qobuz);
			if (library.State.Config.KKBoxSupported && library.State.KKBox.IsLoggedIn)
				loggedInSources.Add(MediaSource.KKBox);

			return loggedInSources;
		}

		/// <summary>
		/// Streaming counts as disabled only when none of the three service sessions exists and
		/// reports IsStreamingCapable. It does not check login state or configuration support.
		/// </summary>
		public static bool IsStreamingDisabled(Library library) {
			if (library.State.Tidal != null && library.State.Tidal.IsStreamingCapable) return false;
			if (library.State.Qobuz != null && library.State.Qobuz.IsStreamingCapable) return false;
			if (library.State.KKBox != null && library.State.KKBox.IsStreamingCapable) return false;
			return true;
		}

		public static Regex GenerateKeyTextFilter(string textfilter) {
			return TextFilterHelper.GenerateKeyTextFilter(textfilter, true);
		}

		// Matches any arbitrary string against the given key textfilter
		public static bool MatchKeyTextFilter(Regex keytextfilter, string any_string) {
			// Null input is treated as "no match" rather than passed on to TextFilterHelper.
			if (any_string == null) return false;
			return TextFilterHelper.MatchKeyTextFilter(keytextfilter, any_string);
		}

		// Matches any keyed string against the given key textfilter
		public static bool MatchKeyTextFilterFast(this Regex keytextfilter, string filter_key) {
			if (filter_key == null) return false;
			return TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, filter_key);
		}

		public static bool ExactMatchKeyTextFilter(string keytextfilter, string any_string) {
			if (any_string == null) return false;
			return TextFilterHelper.ExactMatchKeyTextFilter(keytextfilter, any_string);
		}

		public static bool ExactMatchKeyTextFilterFast(string keytextfilter, string filter_key) {
			if (filter_key == null) return false;
			return TextFilterHelper.ExactMatchKeyTextFilterFast(keytextfilter, filter_key);
		}

		/// <summary>
		/// Tags already carry a precomputed filter key, so the fast keyed matcher is used directly.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryTag tag) {
			return MatchKeyTextFilterFast(keytextfilter, tag.FilterKey);
		}

		/// <summary>
		/// A work matches on its own filter key, on any composer's key, or on a key built from its
		/// instrumentation display string. The first hit returns true.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryWork work, SortEnv env) {
			if (MatchKeyTextFilterFast(keytextfilter, work.FilterKey))
				return true;

			foreach (LibraryPerformer performer in work.Composers) {
				if (MatchKeyTextFilterFast(keytextfilter, performer.GetFilterKey(env)))
					return true;
			}

			if (work.Instrumentation != null && MatchKeyTextFilterFast(keytextfilter, KeyNameHelper.DefaultFilterKey(work.Instrumentation.ToDisplayString(null), true)))
				return true;

			return false;
		}

		/// <summary>
		/// A track matches on its own key, its album's key, or, unless
		/// textfilterignoresmainperformer is set, the album's performed-by key.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryTrack track, SortEnv env, bool textfilterignoresmainperformer = false) {
			if (MatchKeyTextFilterFast(keytextfilter, track.FilterKey))
				return true;

			if (MatchKeyTextFilterFast(keytextfilter, track.Album.GetFilterKey(env)))
				return true;

			if (!textfilterignoresmainperformer && MatchKeyTextFilterFast(keytextfilter, track.Album.GetPerformedByFilterKey(env)))
				return true;

			return false;
		}

		/// <summary>
		/// Every folder item is tested against a key built from its path name. Tracks additionally
		/// match on their own, album and performed-by keys, on the composers of the work they
		/// perform, and on the performers of their credits.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, Zalsabex.Broker.Api.FolderItem folderitem, SortEnv env) {
			if (MatchKeyTextFilterFast(keytextfilter, KeyNameHelper.DefaultFilterKey(folderitem.PathName, false)))
				return true;

			if (folderitem is LibraryTrack) {
				LibraryTrack track = (LibraryTrack)folderitem;
				if (MatchKeyTextFilterFast(keytextfilter, track.FilterKey))
					return true;

				if (MatchKeyTextFilterFast(keytextfilter, track.Album.GetFilterKey(env)))
					return true;

				if (MatchKeyTextFilterFast(keytextfilter, track.Album.GetPerformedByFilterKey(env)))
					return true;

				// Composers are checked only when the track has a performance that is linked to a
				// work.
				if (track.Performance?.Work != null) {
					foreach (LibraryPerformer cc in track.Performance.Work.Composers) {
						if (MatchKeyTextFilterFast(keytextfilter, cc.GetFilterKey(env))) {
							return true;
						}
					}
				}

				foreach (LibraryCredit ac in track.Credits) {
					if (ac.Type == CreditType.Performer || ac.Type == CreditType.Performer) {
						if (MatchKeyTextFilterFast(keytextfilter, ac.Performer.GetFilterKey(env))) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Goes through the null-guarded any-string overload, because the computed performer key
		/// may be null.
		/// </summary>
		public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryPerformer performer, SortEnv env) {
			return MatchKeyTextFilter(keytextfilter, performer.GetFilterKey(env));
		}

		public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryAlbum album, SortEnv env) {
			return MatchKeyTextFilter(keytextfilter, album.GetFilterKey(env)) ||
				MatchKeyTextFilter(keytextfilter, album.GetPerformedByFilterKey(env));
		}

		/// <summary>
		/// The track Sooids are sorted and then serialized in sequence, so the same set of tracks
		/// gives the same bytes, and the same Guid, in any input order. Duplicate tracks are kept
		/// and do change the result.
		/// </summary>
		public static Guid GenerateClumpId(IEnumerable<ClumpingTrack> tracks) {
			var trackSooids_sortedLikeServer = tracks.Select(x => x.ClumpingData.TrackSooid).ToArray();
			Array.Sort(trackSooids_sortedLikeServer);

			using (var stream = new ByteBufferStream()) {
				foreach (Sooid x in trackSooids_sortedLikeServer)
					BinaryHelper.WriteSooid(x, stream);
				return Eldelin.Utils.BytesToGuid(stream.Buffer.Data, 0, stream.Buffer.Length);
			}
		}

		/// <summary>
		/// Same byte sequence as GenerateClumpId, built from ComputeTrack ids; the resulting Guid
		/// is wrapped as a BrokerPerformance Sooid.
		/// </summary>
		public static Sooid GeneratePerformanceId(IEnumerable<Library.ComputeTrack> tracks) {
			var trackSooids_sortedLikeServer = tracks.Select(x => x.TrackSooid).ToArray();
			Array.Sort(trackSooids_sortedLikeServer);

			using (var stream = new ByteBufferStream()) {
				foreach (Sooid x in trackSooids_sortedLikeServer)
					BinaryHelper.WriteSooid(x, stream);

				return new System.Sooid(SooidType.BrokerPerformance, Eldelin.Utils.BytesToGuid(stream.Buffer.Data, 0, stream.Buffer.Length));
			}
		}

		/// <summary>
		/// Gives each new image the BrokerImageId of the first old image with the same non-null Url
		/// or byte-for-byte equal non-null Bytes. old_images is scanned again for every new image.
		/// </summary>
		public static bool CopyImageIds(IEnumerable<Eldelin.Msg.Metadata.Image> old_images, IEnumerable<Eldelin.Msg.Metadata.Image> new_images) {
			int matched = 0;
			int dontmatched = 0;

			foreach (var new_image in new_images) {
				var match = old_images.Where(x => (x.Url != null && x.Url == new_image.Url) || (x.Bytes != null && new_image.Bytes != null && Eldelin.Utils.ByteArrayEquals(x.Bytes, new_image.Bytes))).FirstOrDefault();

				if (match != null) {
					new_image.BrokerImageId = match.BrokerImageId;
					matched++;
				} else {
					dontmatched++;
				}
			}

			// True only when at least one new image existed and none of them matched. An empty
			// new_images gives false.
			return matched == 0 && dontmatched > 0;
		}

		/// <summary>
		/// Shared scratch dictionary, cleared at the start of every Aggregate call that uses it.
		/// The result is copied out with ToArray, so the next call's Clear does not touch a
		/// returned array.
		/// </summary>
		static Dictionary<Guid, LibraryProfileLastPlay> __playdict = new Dictionary<Guid, LibraryProfileLastPlay>();

		/// <summary>
		/// Merges two per-profile play lists by ProfileId. For profiles in both lists, PlayCount
		/// comes from playcount_agg, SecondsPlayed is summed and LastPlay is the later one.
		/// Profiles in only one list pass through unchanged. If one input is empty, the other array
		/// instance itself is returned. Example: a has count 3 and b has count 5 for the same
		/// profile; AggregateSum gives 8 and AggregateMax gives 5.
		/// </summary>
		public static LibraryProfileLastPlay[] Aggregate(LibraryProfileLastPlay[] a, LibraryProfileLastPlay[] b, Func<int, int, int> playcount_agg) {
			if (a.Length == 0) return b;
			if (b.Length == 0) return a;

			__playdict.Clear();
			foreach (var x in a)
				__playdict[x.ProfileId] = x;
			foreach (var x in b) {
				if (__playdict.TryGetValue(x.ProfileId, out var x2)) {
					// x comes from b and x2 is the current entry, so a second entry in b for the
					// same profile combines with the already merged value.
					__playdict[x.ProfileId] = new LibraryProfileLastPlay { ProfileId = x.ProfileId, PlayCount = playcount_agg(x.PlayCount, x2.PlayCount), SecondsPlayed = x.SecondsPlayed + x2.SecondsPlayed, LastPlay = x.LastPlay > x2.LastPlay ? x.LastPlay : x2.LastPlay };
				} else {
					__playdict[x.ProfileId] = x;
				}
			}
			// The output order is the dictionary's enumeration order, not the input order.
			return __playdict.Values.ToArray();
		}

		public static LibraryProfileLastPlay[] AggregateSum(LibraryProfileLastPlay[] a, LibraryProfileLastPlay[] b) {
			return Aggregate(a, b, (x, y) => x + y);
		}

		public static LibraryProfileLastPlay[] AggregateMax(LibraryProfileLastPlay[] a, LibraryProfileLastPlay[] b) {
			return Aggregate(a, b, (x, y) => Math.Max(x, y));
		}

		static Dictionary<Guid, LibraryProfileFavoriteBanData> __favoritebandict = new Dictionary<Guid, LibraryProfileFavoriteBanData>();
		static Dictionary<Guid, LibraryProfileRatingData> __ratingdict = new Dictionary<Guid, LibraryProfileRatingData>();

		/// <summary>
		/// For profiles in both lists, the entry with the strictly newer RatingTimestamp wins; on a
		/// tie the entry from a is kept. Empty inputs return the other array unchanged.
		/// </summary>
		public static LibraryProfileRatingData[] Aggregate(LibraryProfileRatingData[] a, LibraryProfileRatingData[] b) {
			if (a.Length == 0) return b;
			if (b.Length == 0) return a;
			__ratingdict.Clear();
			foreach (var x in a)
				__ratingdict[x.ProfileId] = x;
			foreach (var x in b) {
				if (__ratingdict.TryGetValue(x.ProfileId, out var x2)) {
					if (x2.RatingTimestamp < x.RatingTimestamp)
						__ratingdict[x.ProfileId] = x;
				} else {
					__ratingdict[x.ProfileId] = x;
				}
			}
			return __ratingdict.Values.ToArray();
		}

		/// <summary>
		/// Same newest-wins merge as the rating overload, keyed by ProfileId and decided by
		/// StateTimestamp.
		/// </summary>
		public static LibraryProfileFavoriteBanData[] Aggregate(LibraryProfileFavoriteBanData[] a, LibraryProfileFavoriteBanData[] b) {
			if (a.Length == 0) return b;
			if (b.Length == 0) return a;
			__favoritebandict.Clear();
			foreach (var x in a)
				__favoritebandict[x.ProfileId] = x;
			foreach (var x in b) {
				if (__favoritebandict.TryGetValue(x.ProfileId, out var x2)) {
					if (x2.StateTimestamp < x.StateTimestamp)
						__favoritebandict[x.ProfileId] = x;
				} else {
					__favoritebandict[x.ProfileId] = x;
				}
			}
			return __favoritebandict.Values.ToArray();
		}

		static Dictionary<Guid, LibraryProfileDiscoveryStripData> __discoverystripdict = new Dictionary<Guid, LibraryProfileDiscoveryStripData>();

		/// <summary>
		/// Newest-wins merge by StateTimestamp for discovery-strip state, using its own shared
		/// scratch dictionary.
		/// </summary>
		public static LibraryProfileDiscoveryStripData[] Aggregate(LibraryProfileDiscoveryStripData[] a, LibraryProfileDiscoveryStripData[] b) {
			if (a.Length == 0) return b;
			if (b.Length == 0) return a;
			__discoverystripdict.Clear();
			foreach (var x in a)
				__discoverystripdict[x.ProfileId] = x;
			foreach (var x in b) {
				if (__discoverystripdict.TryGetValue(x.ProfileId, out var x2)) {
					if (x2.StateTimestamp < x.StateTimestamp)
						__discoverystripdict[x.ProfileId] = x;
				} else {
					__discoverystripdict[x.ProfileId] = x;
				}
			}
			return __discoverystripdict.Values.ToArray();
		}

		/// <summary>
		/// Collects each media id whose data holds a hidden entry for the given profile. The break
		/// stops after the first such entry, so each key-value pair adds its key at most once.
		/// </summary>
		public static List<long> HiddenDiscoveryStripMediaIds(IEnumerable<KeyValuePair<long, LibraryProfileDiscoveryStripData[]>> data, Guid profileid) {
			var list = new List<long>();
			foreach (var entry in data) {
				foreach (var x in entry.Value) {
					if (x.ProfileId == profileid && x.Hidden) {
						list.Add(entry.Key);
						break;
					}
				}
			}
			return list;
		}

		static Dictionary<Guid, LibraryProfileListenLaterData> __listenlaterdict = new Dictionary<Guid, LibraryProfileListenLaterData>();

		/// <summary>
		/// Newest-wins merge by StateTimestamp for listen-later state, with the same empty-input
		/// shortcut as the other overloads.
		/// </summary>
		public static LibraryProfileListenLaterData[] Aggregate(LibraryProfileListenLaterData[] a, LibraryProfileListenLaterData[] b) {
			if (a.Length == 0) return b;
			if (b.Length == 0) return a;
			__listenlaterdict.Clear();
			foreach (var x in a)
				__listenlaterdict[x.ProfileId] = x;
			foreach (var x in b) {
				if (__listenlaterdict.TryGetValue(x.ProfileId, out var x2)) {
					if (x2.StateTimestamp < x.StateTimestamp)
						__listenlaterdict[x.ProfileId] = x;
				} else {
					__listenlaterdict[x.ProfileId] = x;
				}
			}
			return __listenlaterdict.Values.ToArray();
		}

		/// <summary>
		/// Case-insensitive check for a hexadecimal digit. TransformLinks uses it to tell a real
		/// "[[id|name]]" link from other text that starts with "[[".
		/// </summary>
		static bool _IsHex(char c) {
			switch (Char.ToLowerInvariant(c)) {
				case '0': return true;
				case '1': return true;
				case '2': return true;
				case '3': return true;
				case '4': return true;
				case '5': return true;
				case '6': return true;
				case '7': return true;
				case '8': return true;
				case '9': return true;
				case 'a': return true;
				case 'b': return true;
				case 'c': return true;
				case 'd': return true;
				case 'e': return true;
				case 'f': return true;
				default: return false;
			}
		}

		/// <summary>
		/// Replaces each "[[link|text]]" with just its text, then turns the escaped brackets "\["
		/// and "\]" back into plain ones. Null input returns null.
		/// </summary>
		public static string StripLinks(this string text) {
			var TextRE = "\\[\\[[^|]+\\|(?'text'[^\\[\\]]+|[\\w\\\\\\[\\\\\\]]+)\\]\\]";

			string GetName(Match m) => $"{m.Groups["text"]}";

			return text == null ? null : Regex.Replace(text, TextRE, GetName, RegexOptions.Compiled).Replace("\\[", "[").Replace("\\]", "]");
		}

		/// <summary>
		/// The performer names of a PerformedBy credit, which joins them with " / ": links stripped,
		/// each name trimmed, empty ones dropped. Null gives none.
		/// </summary>
		public static IEnumerable<string> SplitAndTrimPerformedBy(string performedby) {
			return (StripLinks(performedby) ?? "").Split(" / ").Select(x => x.Trim()).Where(x => x.Length > 0);
		}

		/// <summary>
		/// The items in an order drawn from the seed (Fisher-Yates): the same seed gives the same
		/// order.
		/// </summary>
		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> items, int seed) {
			// The items are buffered into a list right away, because the method returns that list
			// and is not a lazy iterator. The source is enumerated once, at the call.
			var rng = new Random(seed);
			var list = items.ToList();
			for (int i = list.Count - 1; i > 0; i--) {
				// j is drawn from 0..i inclusive, so an item may stay where it is, as Fisher-Yates
				// requires.
				int j = rng.Next(i + 1);
				(list[i], list[j]) = (list[j], list[i]);
			}
			return list;
		}

		/// <summary>
		/// True when no value of <paramref name="values"/> equals one of <paramref name="excluded"/>
		/// under the comparison.
		/// </summary>
		public static bool ContainsNone(string[] values, string[] excluded, StringComparison comparison) {
			// An empty values array gives true.
			return !values.Any(v => excluded.Any(x => string.Equals(v, x, comparison)));
		}

		/// <summary>
		/// Walks the text once. pos marks the start of text not yet copied, and searchpos marks
		/// where the next "[[" search begins. For each valid link, the text before it and the link
		/// name go through CleanXml, and the link id goes through transform_link. Example: "see
		/// [[a1|Bach]] now" with a transform returning "42" gives "see [[42|Bach]] now"; a null
		/// transform result gives "see Bach now".
		/// </summary>
		public static string TransformLinks(string text, Func<string, string> transform_link) {
			var builder = new StringBuilder();
			int pos = 0;
			int searchpos = 0;
			for (;;) {
				int marker = text.IndexOf("[[", searchpos, StringComparison.Ordinal);

				// No further "[[", or "[[" at the very end of the text: the remaining text is
				// appended and the walk ends.
				if (marker == -1 || marker + 2 == text.Length) {
					builder.Append(text.Substring(pos));
					break;
				}

				// Skip invalid link
				if (!_IsHex(text[marker + 2])) {
					// Only searchpos moves, so the rejected "[[" stays in the uncopied segment and
					// is copied later together with the text around it.
					searchpos = marker + 1;
					continue;
				}

				builder.Append(BrokerUtils.CleanXml(text.Substring(pos, marker - pos)));

				int marker2 = text.IndexOf('|', marker);
				// A link with no "|" or no closing "]]" makes the method return the untouched
				// input text, discarding everything built so far.
				if (marker2 == -1)
					return text;

				string link = text.Substring(marker + 2, marker2 - marker - 2);

				int marker3 = text.IndexOf("]]", marker2, StringComparison.Ordinal);
				if (marker3 == -1)
					return text;

				string name = text.Substring(marker2 + 1, marker3 - marker2 - 1);
				string newlink = transform_link(link);
				if (newlink != null)
					builder.AppendFormat("[[{0}|{1}]]", newlink, BrokerUtils.CleanXml(name));
				else
					builder.Append(BrokerUtils.CleanXml(name)); // Link removed: replace with only the name

				// Both markers move past the closing "]]", so the next search starts after this
				// link.
				pos = marker3 + 2;
				searchpos = pos;
			}

			string s = builder.ToString();
			// When nothing changed, the original string instance is returned rather than the equal
			// copy.
			return s == text ? text : s;
		}

		/// <summary>
		/// Matches markdown links of the form "[text](link)", capturing the text and the link
		/// separately.
		/// </summary>
		static Regex _markdown_link_regex = new Regex(@"\[(?'text'[^\]]+)\]\((?'link'[^)]+)\)", RegexOptions.Compiled);

		/// <summary>
		/// Links starting with "http" (any case) are left as they are and recorded once per
		/// distinct URL as a UrlImage in the returned dictionary. Other links go through
		/// transform_link: "[Bach](abc)" becomes "[Bach](42)", or plain "Bach" when the transform
		/// returns null.
		/// </summary>
		public static (string, Dictionary<string, Api.Image>) TransformMarkdownLinks(string text, Func<string, string> transform_link) {
			Dictionary<string, Api.Image> image_dict = new();
			var x = _markdown_link_regex.Replace(text, m => {
				if (m.Groups["link"].ToString().StartsWith("http", StringComparison.OrdinalIgnoreCase)) {
					var url = m.Groups["link"].ToString();
					if (!image_dict.ContainsKey(url)) {
						image_dict.Add(url, new UrlImage(url));
					}
					return m.Value;
				}
				if (m.Groups["link"].ToString().StartsWith("./", StringComparison.Ordinal)) {
					return $"[{m.Groups["text"]}";
				}
				var t = transform_link(m.Groups["link"].ToString());
				return t != null ? $"[{m.Groups["text"]}]({t})" : $"{m.Groups["text"]}";
			});
			return (x, image_dict);
		}

		/// <summary>
		/// Parses each link into a Sooid: the string constructor when it contains ':', Sooid.Decode
		/// otherwise. Returns the resolved id as text. Unresolved links and links to selfid become
		/// null, so only their text is kept.
		/// </summary>
		public static (string, Dictionary<string, Api.Image>) TransformMarkdownLinks(string text, long selfid, Func<Sooid, long?> transform_link) {
			return TransformMarkdownLinks(text, link => {
				var linksooid = link.Contains(':') ? new Sooid(link) : Sooid.Decode(link);
				var other = transform_link(linksooid);
				return other == null || other == selfid ? null : other.ToString();
			});
		}

		/// <summary>
		/// Same id handling as the markdown overload, applied to the "[[id|name]]" link syntax.
		/// </summary>
		public static string TransformLinks(string text, long selfid, Func<Sooid, long?> transform_link) {
			return TransformLinks(text, link => {
				var linksooid = link.Contains(':') ? new Sooid(link) : Sooid.Decode(link);
				var other = transform_link(linksooid);
				return other == null || other == selfid ? null : other.ToString();
			});
		}

		public static string _TransformLinks(Library library, string text, long selfid) {
			return TransformLinks(text, selfid, x => TransformLinkSooid(library, x));
		}

		/// <summary>
		/// Maps a linked Sooid to a local numeric id only when the object exists in the library and
		/// has references. Albums first follow their DuplicateOf chain to the final album;
		/// performers must also be interesting as a composer or as a performer. Any other kind of
		/// id gives null.
		/// </summary>
		public static long? TransformLinkSooid(Library library, Sooid linksooid) {
			if (Api.Utils.IsAlbumId(linksooid)) {
				LibraryAlbum album = library.GetAlbumById(TinySooid.Get(linksooid), true, false);
				while (album != null && album.DuplicateOf != null)
					album = album.DuplicateOf;
				if (album != null && album.HasReferences)
					return album.AlbumId;
			} else if (Api.Utils.IsPerformerId(linksooid)) {
				LibraryPerformer performer = library.GetPerformerById(TinySooid.Get(linksooid), true, false);
				if (performer != null && performer.HasReferences && (performer.IsComposerInteresting || performer.IsPerformerInteresting))
					return performer.PerformerId;
			} else if (Api.Utils.IsWorkId(linksooid)) {
				LibraryWork work = library.GetWorkById(TinySooid.Get(linksooid), true, false);
				if (work != null && work.HasReferences)
					return work.WorkId;
			}
			return null;
		}

		/// <summary>
		/// Strips link markup instead of resolving it, keeping the author. Null gives null.
		/// </summary>
		public static Biography StripBiography(TextBlob biography) {
			return biography == null ? null : new Biography {
				Text = StripLinks(biography.text),
				Author = biography.author,
			};
		}

		public static Review StripReview(TextBlob review) {
			return review == null ? null : new Review {
				Text = StripLinks(review.text),
				Author = review.author,
			};
		}

		/// <summary>
		/// Rewrites links against the library and drops links that point back to selfid. Null text
		/// gives null.
		/// </summary>
		public static string ConvertText(Library library, long selfid, string text) {
			return text == null ? null : _TransformLinks(library, text, selfid);
		}

		/// <summary>
		/// The Convert* overloads only differ in their source type. Each one rebuilds the API
		/// object with its links rewritten through _TransformLinks and its author copied, and
		/// returns null for a null input.
		/// </summary>
		public static Biography ConvertBiography(Library library, long selfid, Eldelin.Msg.Metadata.Biography biography) {
			return biography == null ? null : new Biography {
				Text = _TransformLinks(library, biography.Text, selfid),
				Author = biography.Author,
			};
		}

		public static Biography ConvertBiography(Library library, long selfid, TextBlob biography) {
			return biography == null ? null : new Biography {
				Text = _TransformLinks(library, biography.text, selfid),
				Author = biography.author,
			};
		}

		public static Biography ConvertBiography(Library library, long selfid, Biography biography) {
			return biography == null ? null : new Biography {
				Text = _TransformLinks(library, biography.Text, selfid),
				Author = biography.Author,
			};
		}

		public static Review ConvertReview(Library library, long selfid, Review review) {
			return review == null ? null : new Review {
				Text = _TransformLinks(library, review.Text, selfid),
				Author = review.Author,
			};
		}

		public static Review ConvertReview(Library library, long selfid, TextBlob review) {
			return review == null ? null : new Review {
				Text = _TransformLinks(library, review.text, selfid),
				Author = review.author,
			};
		}

		public static Review ConvertReview(Library library, long selfid, Eldelin.Msg.Metadata.Review review) {
			return review == null ? null : new Review {
				Text = _TransformLinks(library, review.Text, selfid),
				Author = review.Author,
			};
		}

		public static Description ConvertDescription(Library library, long selfid, Eldelin.Msg.Metadata.Description description) {
			return description == null ? null : new Description {
				Text = _TransformLinks(library, description.Text, selfid),
				Author = description.Author,
			};
		}

		public static Description ConvertDescription(Library library, long selfid, TextBlob description) {
			return description == null ? null : new Description {
				Text = _TransformLinks(library, description.text, selfid),
				Author = description.author,
			};
		}

		public static Description ConvertDescription(Library library, long selfid, Description description) {
			return description == null ? null : new Description {
				Text = _TransformLinks(library, description.Text, selfid),
				Author = description.Author,
			};
		}

		/// <summary>
		/// The Resolve*Links wrappers run ResolveLinks on the text and hand the callback a new
		/// object that carries the resolved text and the original author.
		/// </summary>
		public static void ResolveBiographyLinks(Library library, long selfid, Biography biography, Action<Biography> cb_biography) {
			ResolveLinks(library, selfid, biography.Text, text => cb_biography(new Biography { Text = text, Author = biography.Author }));
		}

		public static void ResolveDescriptionLinks(Library library, long selfid, Description description, Action<Description> cb_description) {
			ResolveLinks(library, selfid, description.Text, text => cb_description(new Description { Text = text, Author = description.Author }));
		}

		public static void ResolveReviewLinks(Library library, long selfid, Review review, Action<Review> cb_review) {
			ResolveLinks(library, selfid, review.Text, text => cb_review(new Review { Text = text, Author = review.Author }));
		}

		public static void ResolveBiographyLinks(Library library, long selfid, Eldelin.Msg.Metadata.Biography biography, Action<Biography> cb_biography) {
			ResolveLinks(library, selfid, biography.Text, text => cb_biography(new Biography { Text = text, Author = biography.Author }));
		}

		public static void ResolveDescriptionLinks(Library library, long selfid, Eldelin.Msg.Metadata.Description description, Action<Description> cb_description) {
			ResolveLinks(library, selfid, description.Text, text => cb_description(new Description { Text = text, Author = description.Author }));
		}

		public static void ResolveReviewLinks(Library library, long selfid, Eldelin.Msg.Metadata.Review review, Action<Review> cb_review) {
			ResolveLinks(library, selfid, review.Text, text => cb_review(new Review { Text = text, Author = review.Author }));
		}

		public static void ResolveBiographyLinks(Library library, long selfid, TextBlob blob, Action<Biography> cb_biography) {
			ResolveLinks(library, selfid, blob.text, text => cb_biography(new Biography { Text = text, Author = blob.author }));
		}

		public static void ResolveReviewLinks(Library library, long selfid, TextBlob blob, Action<Review> cb_review) {
			ResolveLinks(library, selfid, blob.text, text => cb_review(new Review { Text = text, Author = blob.author }));
		}

		public static void ResolveDescriptionLinks(Library library, long selfid, TextBlob blob, Action<Description> cb_description) {
			ResolveLinks(library, selfid, blob.text, text => cb_description(new Description { Text = text, Author = blob.author }));
		}

		/// <summary>
		/// Resolves links in two passes. The first pass records what the library knows locally and
		/// collects the ids it could not map. If the streaming context has collections, those ids
		/// are looked up through the metadata service by kind. The last completed lookup then
		/// rewrites the text from the collected map. cb_text runs once, either synchronously or
		/// from whichever lookup completes last.
		/// </summary>
		public static void ResolveLinks(Library library, long selfid, string text, Action<string> cb_text) {
			Dictionary<System.Sooid, long?> sooidtolong = new Dictionary<System.Sooid, long?>();
			HashSet<System.Sooid> toresolvesooids = new HashSet<System.Sooid>();
			HashSet<long> toresolveids = new HashSet<long>();
			// Records every link it sees, including ones that resolve to null. Because the final
			// pass walks the same text and finds the same links, its dictionary reads always find
			// a key.
			long? fn(System.Sooid linksooid) {
				long? x = TransformLinkSooid(library, linksooid);
				sooidtolong[linksooid] = x;
				if (x == null) {
					toresolvesooids.Add(linksooid);
					toresolveids.Add(TinySooid.Get(linksooid));
				}
				return x;
			}

			// With no streaming collections there is nothing to look up remotely, so a single
			// local pass is done and the callback runs right away.
			if (library.State.Metadata.StreamingContext.Collections.Count == 0) {
				text = TransformLinks(text, selfid, fn);
				cb_text(text);
				return;
			}

			// The returned text is ignored; this pass only fills sooidtolong and the sets of
			// unresolved ids.
			TransformLinks(text, selfid, fn);

			var album_sooids = new List<System.Sooid>();
			var track_sooids = new List<System.Sooid>();
			var performer_sooids = new List<System.Sooid>();
			var work_sooids = new List<System.Sooid>();

			// The checks are independent ifs, so an id that satisfies more than one kind is queued
			// for each of those lookups.
			foreach (var sooid in toresolvesooids) {
				if (Api.Utils.IsAlbumId(sooid))
					album_sooids.Add(sooid);
				if (Api.Utils.IsTrackId(sooid))
					track_sooids.Add(sooid);
				if (Api.Utils.IsWorkId(sooid))
					work_sooids.Add(sooid);
				if (Api.Utils.IsPerformerId(sooid))
					performer_sooids.Add(sooid);
			}

			// The counter starts at 1 for the call at the end of the method. Each lookup adds 1
			// before it is issued, so the callback cannot fire before every lookup has been
			// counted, even if a lookup completes synchronously.
			int remain = 1;

			void onekilled() {
				if (Interlocked.Decrement(ref remain) == 0) {
					// Runs only for the last decrement. Entries that the lookups resolved have
					// been overwritten with service ids, unresolved ones still map to null and
					// become plain text, and links to selfid are dropped.
					string newText = TransformLinks(text, selfid, linksooid => sooidtolong[linksooid]);
					cb_text(newText);
				}
			}

			if (album_sooids.Count > 0) {
				Interlocked.Increment(ref remain);
				// A returned album is matched back to a link through its source ids. The first
				// source id that was requested decides which link gets v.AlbumId, and a failed
				// result simply leaves the nulls. onekilled runs whether or not the lookup
				// succeeded.
				library.State.Metadata.GetAlbumLites(album_sooids, library.State.Metadata.StreamingContext, library.LibraryApi.ContentPreferencesString, result => {
					if (result.IsSuccess) {
						foreach (var v in result.Value) {
							foreach (var x in v.GetSourceIds()) {
								if (toresolveids.Contains(x)) {
									sooidtolong[TinySooid.Get(x)] = v.AlbumId;
									break;
								}
							}
						}
					}
					onekilled();
				});
			}

			if (track_sooids.Count > 0) {
				Interlocked.Increment(ref remain);
				library.State.Metadata.GetTrackLites(track_sooids, library.State.Metadata.StreamingContext, library.LibraryApi.ContentPreferencesString, result => {
					if (result.IsSuccess) {
						foreach (var v in result.Value) {
							foreach (var x in v.GetSourceIds()) {
								if (toresolveids.Contains(x)) {
									sooidtolong[TinySooid.Get(x)] = v.TrackId;
									break;
								}
							}
						}
					}
					onekilled();
				});
			}

			if (work_sooids.Count > 0) {
				Interlocked.Increment(ref remain);
				library.State.Metadata.GetWorkLites(work_sooids, library.State.Metadata.StreamingContext, result => {
					if (result.IsSuccess) {
						foreach (var v in result.Value) {
							foreach (var x in v.GetSourceIds()) {
								if (toresolveids.Contains(x)) {
									sooidtolong[TinySooid.Get(x)] = v.WorkId;
									break;
								}
							}
						}
					}
					onekilled();
				});
			}

			if (performer_sooids.Count > 0) {
				Interlocked.Increment(ref remain);
				library.State.Metadata.GetPerformerLites(performer_sooids, library.State.Metadata.StreamingContext, result => {
					if (result.IsSuccess) {
						foreach (var v in result.Value) {
							foreach (var x in v.GetSourceIds()) {
								if (toresolveids.Contains(x)) {
									sooidtolong[TinySooid.Get(x)] = v.PerformerId;
									break;
								}
							}
						}
					}
					onekilled();
				});
			}

			// Releases the initial count of 1. If no lookup was issued, or all of them have
			// already completed, this call produces the callback.
			onekilled();
		}

		/// <summary>
		/// Synchronous alternative to ResolveLinks. An id that the library cannot map is still
		/// kept, as its TinySooid value, when its string form appears in availableIds. Links to
		/// selfid are removed.
		/// </summary>
		public static void ResolveLinksV2(Library library, long selfid, string text, IList<string> availableIds, Action<string> cb_text) {
			string newText = TransformLinks(text, selfid, linksooid => {
				var transformedId = TransformLinkSooid(library, linksooid);
				if (transformedId == null && availableIds.Contains(linksooid.ToString()))
					transformedId = TinySooid.Get(linksooid);
				return transformedId == selfid ? null : transformedId;
			});
			cb_text(newText);
		}

		/// <summary>
		/// The markdown counterpart of ResolveLinksV2. The callback also receives the http image
		/// URLs that were found in the text.
		/// </summary>
		public static void ResolveMarkdownLinksAndImagesV2(Library library, long selfid, string text, IList<string> availableIds, Action<(string, Dictionary<string, Api.Image>)> cb) {
			var (newText, image_dict) = TransformMarkdownLinks(text, selfid, linksooid => {
				var transformedId = TransformLinkSooid(library, linksooid);
				if (transformedId == null && availableIds.Contains(linksooid.ToString()))
					transformedId = TinySooid.Get(linksooid);
				return transformedId == selfid ? null : transformedId;
			});
			cb((newText, image_dict));
		}

		/// <summary>
		/// Applies adds before removes, so an item present in both lists is added and then one
		/// occurrence of it is removed again.
		/// </summary>
		public static void UpdateSimpleList<T>( IList<T> list, IList<T> adds, IList<T> removes ) {
			foreach( T x in adds )
				list.Add( x );
			foreach( T x in removes )
				list.Remove( x );
		}

		public static Eldelin.Msg.Metadata.YearRange ToMetadataMessage(this Eldelin.Msg.Common.YearRange r) {
			return r == null ? null : new Eldelin.Msg.Metadata.YearRange { StartYear = r.StartYear, EndYear = r.EndYear };
		}

		public static Eldelin.Msg.Metadata.YearRange ToMetadataMessage(this Zalsabex.YearRange r) {
			return r == null ? null : new Eldelin.Msg.Metadata.YearRange { StartYear = r.StartYear, EndYear = r.EndYear };
		}

		public static Eldelin.Msg.Common.DateTime ToMessage(this Zalsabex.NullDate date) {
			return date == null ? null : new Eldelin.Msg.Common.DateTime(date);
		}

		/// <summary>
		/// Only Individual and Group map across; null and every other value give null.
		/// </summary>
		public static Eldelin.Msg.Metadata.PerformerType? ToMetadataMessage(this PerformerType? type) {
			switch (type) {
				case PerformerType.Individual: return Eldelin.Msg.Metadata.PerformerType.Individual;
				case PerformerType.Group: return Eldelin.Msg.Metadata.PerformerType.Group;
				default: return null;
			}
		}

		/// <summary>
		/// A missing value, or a value whose Exists is false (in the overload below), gives null.
		/// </summary>
		public static Eldelin.Msg.Common.YearRange ToMessage(this YearRangeValue? val) {
			return (!val.HasValue) ? null : val.Value.ToMessage();
		}

		public static Eldelin.Msg.Common.YearRange ToMessage(this YearRangeValue val) {
			return (!val.Exists) ? null : new Eldelin.Msg.Common.YearRange { StartYear = val.StartYear, EndYear = val.EndYear };
		}

		/// <summary>
		/// Maps each genre name through the library's genre mappings. A mapping may rename a genre
		/// or drop it, when the destination is null. unmapped_genres keeps the original library
		/// name at the same index as the input. It is set to null when no genre was mapped, and
		/// also for empty input, which returns a default ShortList.
		/// </summary>
		public static ShortList<LibraryGenre> CopyAndRemapGenreList(LibraryMutationEnv env, string[] genres, out string[] unmapped_genres) {
			if (genres.Length != 0) {
				var genrelist = new List<LibraryGenre>();
				unmapped_genres = new string[genres.Length];

				bool didmap = false;
				for (int i = 0; i < genres.Length; i++) {
					if (env.Library.GenreMappings.TryMapGenre(genres[i], out var destgenre)) {
						didmap = true;
						var unmappedgenre = env.Library.GetGenre(genres[i]);
						unmapped_genres[i] = unmappedgenre.Name;
						if (destgenre != null) {
							var mappedgenre = env.Library.GetGenre(destgenre);
							genrelist.Add(mappedgenre);
						}
					} else {
						var genre = env.Library.GetGenre(genres[i]);
						genrelist.Add(genre);
						unmapped_genres[i] = genre.Name;
					}
				}

				if (!didmap)
					unmapped_genres = null;

				return genrelist.ToShortList();
			}
			unmapped_genres = null;
			return default;
		}

		/// <summary>
		/// Resolves each name through Library.GetGenre, keeping order and duplicates.
		/// </summary>
		public static ShortList<LibraryGenre> CopyGenreList(LibraryMutationEnv env, string[] genres) {
			if (genres.Length != 0) {
				var array = new LibraryGenre[genres.Length];
				for (int index = 0; index < genres.Length; ++index)
					array[index] = env.Library.GetGenre(genres[index]);
				return new ShortList<LibraryGenre>(array);
			}
			return new ShortList<LibraryGenre>();
		}

		public static ShortList<LibraryLabel> CopyLabelList(LibraryMutationEnv env, string[] labels) {
			if (labels.Length != 0) {
				var array = new LibraryLabel[labels.Length];
				for (int index = 0; index < labels.Length; ++index)
					array[index] = env.Library.GetLabel(labels[index]);
				return new ShortList<LibraryLabel>(array);
			}
			return new ShortList<LibraryLabel>();
		}

		/// <summary>
		/// Keeps only credits the library can resolve through TryGetCredit, minus any found in
		/// removes, and keeps the input order.
		/// </summary>
		public static ShortList<LibraryCredit> CopyCreditList(LibraryMutationEnv env, ShortList<LibraryCredit> credits, ShortList<LibraryCredit>? removes = null) {
			if (credits.Count > 0) {
				var creditList = new List<LibraryCredit>();
				foreach (LibraryCredit credit in credits) {
					LibraryCredit? c = env.Library.TryGetCredit(credit, true);
					if (!(c == null)) {
						if (removes == null || !removes.Value.Contains(c.Value))
							creditList.Add(c.Value);
					}
				}
				return creditList.ToShortList();
			}
			return new ShortList<LibraryCredit>();
		}

		public static ShortList<LibraryCredit> CopyCreditList(LibraryMutationEnv env, CreditData[] credits, ShortList<LibraryCredit>? removes = null) {
			if (credits.Length != 0) {
				var creditList = new List<LibraryCredit>();
				foreach (var credit in credits) {
					LibraryCredit? c = env.Library.TryGetCredit(credit, true);
					if (!(c == null)) {
						if (removes == null || !removes.Value.Contains(c.Value))
							creditList.Add(c.Value);
					}
				}
				return creditList.ToShortList();
			}
			return new ShortList<LibraryCredit>();
		}

		/// <summary>
		/// Starts from the base genres, drops any that also appear in the add or remove lists, and
		/// then appends the added ones. Re-adding an existing genre therefore moves it to the end:
		/// [A,B,C] with add [A] gives [B,C,A], and [A,B] with remove [A] gives [B].
		/// </summary>
		public static ShortList<LibraryGenre> CopyGenreList(LibraryMutationEnv env, string[] genres, string[] addgenres, string[] removegenres) {
			ShortList<LibraryGenre> shortList1 = CopyGenreList(env, genres);
			if (addgenres.Length == 0 && removegenres.Length == 0)
				return new ShortList<LibraryGenre>(shortList1);
			ShortList<LibraryGenre> shortList2 = CopyGenreList(env, addgenres);
			ShortList<LibraryGenre> shortList3 = CopyGenreList(env, removegenres);
			List<LibraryGenre> genreList = new List<LibraryGenre>();
			foreach (LibraryGenre genre in shortList1) {
				if (!shortList2!.Contains(genre) && !shortList3!.Contains(genre))
					genreList.Add(genre);
			}
			foreach (LibraryGenre genre in shortList2!)
				genreList.Add(genre);
			return new ShortList<LibraryGenre>(genreList);
		}

		/// <summary>
		/// Same add/remove rule as CopyGenreList, applied to labels.
		/// </summary>
		public static ShortList<LibraryLabel> CopyLabelList(
		  LibraryMutationEnv env,
		  string[] labels,
		  string[] addlabels,
		  string[] removelabels) {
			ShortList<LibraryLabel> shortList1 = CopyLabelList(env, labels);
			if (addlabels.Length == 0 && removelabels.Length == 0)
				return new ShortList<LibraryLabel>(shortList1);
			ShortList<LibraryLabel> shortList2 = CopyLabelList(env, addlabels);
			ShortList<LibraryLabel> shortList3 = CopyLabelList(env, removelabels);
			List<LibraryLabel> libraryLabelList = new List<LibraryLabel>();
			foreach (LibraryLabel libraryLabel in shortList1) {
				if (!shortList2.Contains(libraryLabel) && !shortList3.Contains(libraryLabel))
					libraryLabelList.Add(libraryLabel);
			}
			foreach (LibraryLabel libraryLabel in shortList2)
				libraryLabelList.Add(libraryLabel);
			return new ShortList<LibraryLabel>(libraryLabelList);
		}

		/// <summary>
		/// Collects the works of composers not banned for the profile and sorts them with
		/// LibraryWork's own ordering. By default, only each work's best performance is used,
		/// unlike the default of the works overload it calls.
		/// </summary>
		public static IList<LibraryTrack> GetPlaybackTracksForComposers(System.Sooid profileid, IEnumerable<LibraryPerformer> list, bool includeallperformances = false, bool onlyclassical = false) {
			var ws = new List<LibraryWork>();
			foreach (var x in list) {
				// This is not the right behavior, since its checking if all performers on the track are banned. We could instead check /before/ this function where we go through all _works_ for given composers.
				if (!x.GetIsBanned(profileid.ToProfileGuid()))
					ws.AddRange(x.Works);
			}
			ws.Sort();
			return GetPlaybackTracks(profileid, ws, includeallperformances, onlyclassical);
		}

		/// <summary>
		/// Uses the non-hidden main albums of performers not banned for the profile, sorted with
		/// LibraryAlbum's ordering, and expands them through the albums overload.
		/// </summary>
		public static IList<LibraryTrack> GetPlaybackTracksRequireMainAlbums(System.Sooid profileid, IEnumerable<LibraryPerformer> list)
		{
			var ws = new List<LibraryAlbum>();
			foreach (var x in list)
			{
				// This is not the right behavior, since its checking if all performers on the track are banned. We could instead check /before/ this function where we go through all _works_ for given composers.
				if (!x.GetIsBanned(profileid.ToProfileGuid()))
					ws.AddRange(x.MainAlbums.Where(y=>!y.IsHidden));
			}
			ws.Sort();
			return GetPlaybackTracks(profileid, ws);
		}

		/// <summary>
		/// An album counts as banned when the album itself or any of its main performers is banned
		/// for the profile. A null album is not banned.
		/// </summary>
		static bool GetIsBannedAlbumForPlayback(LibraryAlbum album, Guid profileguid) {
			if (album == null)
				return false;
			if (album.GetIsBanned(profileguid))
				return true;
			foreach (var x in album.MainPerformers) {
				if (x != null && x.GetIsBanned(profileguid))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Checks the track, then each enclosing folder up to the root by following Parent.
		/// </summary>
		static bool GetIsBannedTrackOrFolderForPlayback(LibraryTrack track, Guid profileguid) {
			if (track == null)
				return false;
			if (track.GetIsBanned(profileguid))
				return true;
			for (var folder = track.Folder; folder != null; folder = (LibraryFolder)folder.Parent) {
				if (folder.GetIsBanned(profileguid))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Combines the track-and-folder check with the album-and-main-performer check.
		/// </summary>
		public static bool GetIsBannedForPlayback(LibraryTrack track, Sooid profileid) {
			if (track == null)
				return false;
			var profileguid = profileid.ToProfileGuid();
			if (GetIsBannedTrackOrFolderForPlayback(track, profileguid))
				return true;
			if (GetIsBannedAlbumForPlayback(track.Album, profileguid))
				return true;
			return false;
		}

		/// <summary>
		/// This overload filters only on banned state; hidden tracks are kept.
		/// </summary>
		public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryTrack> etracks) {
			var ts = new List<LibraryTrack>();
			foreach (LibraryTrack track in etracks) {
				if (!GetIsBannedForPlayback(track, profileid))
					ts.Add(track);
			}
			return ts;
		}

		public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryPerformance> performances) {
			var ts = new List<LibraryTrack>();
			foreach (var performance in performances) {
				foreach (LibraryTrack track in performance.Tracks) {
					if (!track.IsTrackHidden && !GetIsBannedForPlayback(track, profileid))
						ts.Add(track);
				}
			}
			return ts;
		}

		/// <summary>
		/// Skips banned works, then takes tracks from every performance or only from
		/// BestPerformance. Hidden tracks, banned tracks and, with onlyclassical, tracks whose
		/// album has no genre named exactly "Classical" are dropped. A track without an album is
		/// dropped under onlyclassical.
		/// </summary>
		public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryWork> works, bool includeallperformances = true, bool onlyclassical = false) {
			var ts = new List<LibraryTrack>();
			foreach (var work in works) {
				if (!work.GetIsBanned(profileid.ToProfileGuid())) {
					if (includeallperformances) {
						foreach (var performance in work.Performances)
							foreach (LibraryTrack track in performance.Tracks) {
								if (track.IsTrackHidden)
									continue;

								if (onlyclassical && (track.Album == null || !track.Album.Genres.Any(x => x.Name == "Classical")))
									continue;

								if (!GetIsBannedForPlayback(track, profileid))
									ts.Add(track);
							}
					} else {
						if (work.BestPerformance != null)
							foreach (LibraryTrack track in work.BestPerformance.Tracks) {
								if (track.IsTrackHidden)
									continue;

								if (onlyclassical && (track.Album == null || !track.Album.Genres.Any(x => x.Name == "Classical")))
									continue;

								if (!GetIsBannedForPlayback(track, profileid))
									ts.Add(track);
							}
					}
				}
			}
			// NOTE : Let clients sort--no reason for broker to do it at this point.
			return ts;
		}

		/// <summary>
		/// The album ban check runs once per album, so each track only needs the cheaper
		/// track-and-folder check. Tracks are taken in TracksInOrder order.
		/// </summary>
		public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryAlbum> albums) {
			var ts = new List<LibraryTrack>();
			var profileguid = profileid.ToProfileGuid();
			foreach (LibraryAlbum album in albums) {
				if (GetIsBannedAlbumForPlayback(album, profileguid))
					continue;
				foreach (LibraryTrack track in album.TracksInOrder) {
					if (!track.IsTrackHidden && !GetIsBannedTrackOrFolderForPlayback(track, profileguid))
						ts.Add(track);
				}
			}
			return ts;
		}

		/// <summary>
		/// Returns the id of the six metadata message kinds handled here, and Sooid.Empty for any
		/// other message.
		/// </summary>
		public static Sooid GetMetadataObjectId(IMessage msg) {
			switch (msg) {
				case Eldelin.Msg.Metadata.Performer m: return m.PerformerId;
				case Eldelin.Msg.Metadata.Album m: return m.AlbumId;
				case Eldelin.Msg.Metadata.Work m: return m.WorkId;
				case Eldelin.Msg.Metadata.Performance m: return m.PerformanceId;
				case Eldelin.Msg.Metadata.Track m: return m.TrackId;
				case Eldelin.Msg.Metadata.Lyrics m: return m.LyricsId;
			}
			return Sooid.Empty;
		}

		/// <summary>
		/// A track's quality key (TrackQuality.Parse), for library and metadata tracks alike: both
		/// sort as ISortableTrack.
		/// </summary>
		public static ulong GetQuality(this TrackLite track, bool ignoreContentSource = false, bool verbose = false) {
			// The cast selects the ISortableTrack extension rather than recursing into this
			// method.
			return ((ISortableTrack)track).GetQuality(ignoreContentSource, verbose);
		}

		 /// <summary>
		 /// Flac, Wav, Aiff and Alac count as lossless; null and every other format do not.
		 /// </summary>
		 public static bool IsLossless(this FileFormat? fileformat) {
			 if (fileformat != null) {
				switch (fileformat) {
					 case FileFormat.Flac:
					 case FileFormat.Wav:
					 case FileFormat.Aiff:
					 case FileFormat.Alac:
						 return true;
					 default:
						 return false;
				 }
			}
			return false;
		}

		/// <summary>
		/// Builds a display string from format, sample rate, bit depth and channels when all of
		/// them are known, and falls back to the upper-cased content source name otherwise.
		/// </summary>
		static string GetAlbumFormatDisplayString(Zalsabex.Broker.Api.AlbumLite album) {
			// try to give expanded string representation
			if (album.AlbumFormat != null && album.AlbumFormat.Format != null && album.AlbumFormat.SampleRate != null && album.AlbumFormat.BitsPerSample != null && album.AlbumFormat.Channels != null) {
				int sr = album.AlbumFormat.SampleRate.Value;
				int ch = album.AlbumFormat.Channels.Value;
				int bits = album.AlbumFormat.BitsPerSample.Value;

				string samplerateString = TinyFileFormat.SampleRateToString(sr);
				// Stereo adds nothing and mono adds "MONO". Other counts use the stored channel
				// layout, or "<n>ch" such as "6ch" when there is none; Trim removes the gap left
				// by stereo.
				string channelLayoutString = ch == 1 ? "MONO" : (ch == 2 ? "" : (album.AlbumFormat.ChannelLayout ?? (ch + "ch")));

				string ss = album.AlbumFormat.Format.Value.ToString().ToUpperInvariant();
				// Bit depth is shown only for lossless formats and never for 1-bit audio.
				string info = (bits == 1 || !album.AlbumFormat.Format.IsLossless())
					? $"{ss} {samplerateString} {channelLayoutString}".Trim()
					: $"{ss} {samplerateString} {bits}bit {channelLayoutString}".Trim();

				var MQA = album.AlbumFormat.MQASampleRate;
				return MQA != null ? (info + ", MQA " + TinyFileFormat.SampleRateToString(MQA.Value)) : info;
			}

			return album.ContentSource.ToString().ToUpperInvariant();
		}

		/// <summary>
		/// A metadata-only version has a single content source and format and no content locations.
		/// TrackCount is known only for MetadataAlbumLite, and is 0 otherwise or when null.
		/// </summary>
		public static AlternateAlbumVersion MakeAlternateAlbumVersion(AlbumLite album) {
			return new AlternateAlbumVersion
			{
				Album = album,
				ContentSources = new[] { album.ContentSource },
				Formats = new[] { GetAlbumFormatDisplayString(album) },
				ContentLocations = Array.Empty<Api.ContentLocation>(),
				TrackCount = album is Zalsabex.Broker.Metadata.MetadataAlbumLite lite ? lite.TrackCount ?? 0 : 0,
			};
		}

		/// <summary>
		/// Describes a library album as an alternate version: its distinct content sources, one
		/// format string per distinct track format, and its distinct storage locations. Version is
		/// read from the album database entry and stays null when there is none.
		/// </summary>
		public static AlternateAlbumVersion MakeAlternateAlbumVersion(Library library, LibraryAlbum album) {
			library.Database.TryGetValue(album.AlbumId, out AlbumLiteData albumdata);
			return new AlternateAlbumVersion {
				Album = album,
				TrackCount = album.Tracks.Count,
				ContentSources = album.Tracks.Cast<LibraryTrack>().Select(x => x.ContentSource).Distinct().ToList(),
				Formats = album.Tracks.Cast<LibraryTrack>().ToLookup(x => x.Format).Select(tracks => {
					int key = tracks.Key;
					MusicDb.FileFormat? nullable = TinyFileFormat.GetFileFormat(key);
					// Only these formats get an average bitrate in their label.
					bool flag = nullable.GetValueOrDefault() == MusicDb.FileFormat.Mp3 || nullable.GetValueOrDefault() == MusicDb.FileFormat.Aac || nullable.GetValueOrDefault() == MusicDb.FileFormat.Alac || nullable.GetValueOrDefault() == MusicDb.FileFormat.AlacWebRadio;
					int num1 = 0, num2 = 0;
					// Sums the bitrates of tracks that report one; num2 counts them, and the
					// integer average follows below. Tracks at 320 and 256 give "…, 288kbps".
					foreach (LibraryTrack libraryTrack in tracks) {
						if (flag) {
							int? nullable1 = libraryTrack.BitRate;
							if (nullable1.HasValue) {
								int num3 = num1;
								nullable1 = libraryTrack.BitRate;
								int num4 = nullable1.Value;
								num1 = num3 + num4;
								++num2;
							}
						}
					}
					LibraryAlbumFormat albumFormat = album.AlbumFormat;
					// Streaming albums use the album-wide display string for every format group
					// instead of a per-format label.
					if (albumFormat.IsStreaming)
						return GetAlbumFormatDisplayString(album);
					string displayString = TinyFileFormat.ToDisplayString(key);
					int? mqaSampleRate = album.MQASampleRate;
					// An MQA sample rate replaces the bitrate suffix. Without MQA, the label has a
					// bitrate suffix only when at least one track reported a bitrate.
					return mqaSampleRate == null ? (num2 <= 0 ? displayString : $"{displayString}, {num1 / num2}kbps") : $"{displayString}, MQA {TinyFileFormat.SampleRateToString(mqaSampleRate.Value)}";
				}).ToList(),
				ContentLocations = album.Tracks.Cast<LibraryTrack>().Select(x => _GetContentLocation(library, x)).Where(x => x != null).Distinct().ToList(),
				Version = albumdata?.Version
			};
		}

		/// <summary>
		/// A track contributes a location, the directory of its clumping path on its storage
		/// backend, only when that backend is known and the path is set.
		/// </summary>
		static Api.ContentLocation _GetContentLocation(Library library, LibraryTrack track) {
			return library.State.Storage.GetStorageBackendById(track.StorageBackendId) == null || track.ClumpingPath == null
				? null : new Api.ContentLocation(track.StorageBackendId, Base.IO.LongPath.GetDirectoryName(track.ClumpingPath));
		}

		/// <summary>
		/// Narrows a recording period to one date. Start alone gives start; end before start gives
		/// Empty. A span of at most 1095 days (365 × 3) gives start, and a wider span gives Empty:
		/// 2001-03-01 to 2002-06-01 gives the start date, while 1999 to 2005 gives Empty.
		/// </summary>
		public static NullDateValue GetNarrowRecordedDate(NullDateValue start, NullDateValue end) {
			if (!start.HasValue && !end.HasValue)
				return NullDateValue.Empty;
			if (start.HasValue && !end.HasValue)
				return start;
			if (!start.HasValue && end.HasValue)
				return start;
			if (end < start)
				return NullDateValue.Empty;
			if ((end.ToDateTime() - start.ToDateTime()) <= TimeSpan.FromDays(365 * 3))
				return start;
			return NullDateValue.Empty;
		}

		public static SortEnv DefaultLocalizationSortEnv = new SortEnv { LanguagePreferences = new[] { "*" } };

		/// <summary>
		/// Localization applies only when the sort environment has a library and at least one
		/// language preference, and the lookup has at least one entry.
		/// </summary>
		public static bool ShouldLocalize(SortEnv sortEnv, LocalizedTextLookup ltl) {
			if (sortEnv.Library == null || sortEnv.LanguagePreferences == null || sortEnv.LanguagePreferences.Count == 0)
				return false;

			if (ltl == null || ltl.List.Count == 0)
				return false;

			return true;
		}

		/// <summary>
		/// Copies each localized text into the API shape, leaving Map empty. When linkifiedText is
		/// set, every link id is rewritten to its TinySooid number as text. This transform never
		/// returns null, so link names stay linked. Null input gives null.
		/// </summary>
		public static LocalizedTextLookup ConvertLocalizedTextToApi(this IList<Eldelin.Msg.Metadata.LocalizedText> localizedText, string type, bool linkifiedText = false) {
			if (localizedText == null)
				return null;

			var ltlist = new List<Api.LocalizedText>(localizedText.Select(x => new Api.LocalizedText {
				Languages = x.Languages,
				Text = !linkifiedText ? x.Text : TransformLinks(x.Text, link => TinySooid.Get(new Sooid(link)).ToString()),
				IsNative = x.IsNative,
				SortKey = x.SortKey,
			}));

			var rv = new LocalizedTextLookup {
				List = ltlist,
				Map = new Dictionary<string, string>(),
				Type = type,
			};
			return rv;
		}

		/// <summary>
		/// Same conversion for metadata service proxy texts, which use lower-case member names.
		/// </summary>
		public static LocalizedTextLookup ConvertLocalizedTextToApi(this IList<Zalsabex.ServiceProxies.MetadataService2.LocalizedText> localizedText, string type, bool linkifiedText = false) {
			if (localizedText == null)
				return null;

			var ltlist = new List<Api.LocalizedText>(localizedText.Select(x => new Api.LocalizedText {
				Languages = x.languages,
				Text = !linkifiedText ? x.text : TransformLinks(x.text, link => TinySooid.Get(new System.Sooid(link)).ToString()),
				IsNative = x.isNative,
				SortKey = x.sortKey
			}));

			var rv = new LocalizedTextLookup {
				List = ltlist,
				Map = new Dictionary<string, string>(),
				Type = type
			};
			return rv;
		}

		/// <summary>
		/// Maps each playlist type to its lower-case analytics label; any type not listed gives
		/// null.
		/// </summary>
		public static string PlaylistTypeToAnalytics(this PlaylistType type) {
			switch (type) {
				case PlaylistType.Eldelin:			return "user";
				case PlaylistType.ITunes:				return "itunes";
				case PlaylistType.Tidal:				return "tidal";
				case PlaylistType.KKBox:				return "kkbox";
				case PlaylistType.Qobuz:				return "qobuz";
				case PlaylistType.File:					return "file";
				case PlaylistType.Smart:				return "smart";
				case PlaylistType.ZalsabexEditorial:	return "zalsabex_editorial";
				default:
					return null;
			}
		}
	}
}
