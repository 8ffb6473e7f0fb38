/*
 * Static helpers for the music library. They normalize titles and file keys, expand genre trees
 * for queries, map streaming-source flags to and from strings, and match text filters against
 * library objects. They also derive stable ids from sorted track keys, merge per-profile play,
 * rating, favorite/ban and listen-later records, rewrite [[id|name]] and markdown links, build
 * genre, label and credit lists during mutations, collect playable tracks and format album-version
 * summaries. Link handling is layered: TransformLinks and TransformMarkdownLinks scan text and
 * call a delegate per link, the selfid overloads parse each link into a Sooid and drop self-links,
 * TransformLinkSooid resolves it against the local library, and ResolveLinks adds remote lookups
 * and delivers the final text through a callback. The four Aggregate overloads each reuse one
 * static dictionary that they clear at the start of every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Base;
using Base.IO;
using Eldelin.Broker.Api;
using Eldelin.Broker.Metadata;
using Zalsabex;
using Messaging;

namespace Eldelin.Broker.Music
{
    public static class LibraryUtils
    {
        /// <summary>
        /// Lazily filled caches for the four properties below; each is computed on first read with
        /// ??= and reused after that.
        /// </summary>
        private static Sooid? _variousArtistsSooid;
        private static long? _variousArtistsId;
        private static Sooid? _unknownComposerSooid;
        private static long? _unknownComposerId;

        /// <summary>
        /// Built from type byte 99 and a fixed name, so every read returns an equal Sooid;
        /// VariousArtistsId is the TinySooid long form of that same Sooid.
        /// </summary>
        public static Sooid VariousArtistsSooid { get { _variousArtistsSooid ??= new Sooid((byte)99, "Various Artists"); return _variousArtistsSooid.Value; } }
        public static long VariousArtistsId { get { _variousArtistsId ??= TinySooid.Get(new Sooid((byte)99, "Various Artists")); return _variousArtistsId.Value; } }

        /// <summary>
        /// Same lazy pattern as the various-artists pair, with its own fixed name.
        /// </summary>
        public static Sooid UnknownComposerSooid { get { _unknownComposerSooid ??= new Sooid((byte)99, "Unknown Composer"); return _unknownComposerSooid.Value; } }
        public static long UnknownComposerId { get { _unknownComposerId ??= TinySooid.Get(new Sooid((byte)99, "Unknown Composer")); return _unknownComposerId.Value; } }

        /// <summary>
        /// Removes one trailing bracketed qualifier. If the title ends with ')', it cuts at the
        /// last '(' and trims; an ending ']' is cut at the last '[' the same way. "Symphony No. 5
        /// (Live)" becomes "Symphony No. 5", and "A (b) (c)" becomes "A (b)", because only one
        /// group is removed per call.
        /// </summary>
        public static string NormalizeWorkTitle(string title)
        {
            if (title.EndsWith(")", StringComparison.Ordinal))
            {
                var index = title.LastIndexOf('(');
                // The index > 0 test keeps titles that open with the bracket, so "(Untitled)" is
                // returned whole rather than emptied; a ')' with no '(' at all gives -1 and is
                // also kept.
                if (index > 0)
                    title = title.Substring(0, index).Trim();
            }
            else if (title.EndsWith("]", StringComparison.Ordinal))
            {
                var index = title.LastIndexOf('[');
                if (index > 0)
                    title = title.Substring(0, index).Trim();
            }
            return title;
        }

        /// <summary>
        /// Repairs string file keys of type 67 whose path uses backslashes or a leading slash:
        /// backslashes become '/', then one leading '/' is removed. "\music\a.flac" becomes
        /// "/music/a.flac" and then "music/a.flac". Other types, non-string keys and paths needing
        /// no change come back as the same fk.
        /// </summary>
        public static Sooid NormalizeBrokenFileKey(Sooid fk)
        {
            if (fk.IsString && fk.Type == 67)
            {
                bool modified = false;
                var path = fk.StringData;
                if (path.Contains('\\'))
                {
                    path = path.Replace('\\', '/');
                    modified = true;
                }
                // Only one leading slash is stripped, so "//x" ends as "/x".
                if (path.Length > 0 && path[0] == '/')
                {
                    path = path.Substring(1);
                    modified = true;
                }
                if (modified)
                    return new Sooid((byte)67, path);
            }
            return fk;
        }

        /// <summary>
        /// Yields the genre itself, then each subgenre depth-first in pre-order, so a genre always
        /// precedes its descendants. A genre reachable through two parents is yielded twice;
        /// ComputeQueryGenres removes such repeats with ToSet.
        /// </summary>
        static IEnumerable<LibraryGenre> AggregateSubgenres(LibraryGenre g)
        {
            yield return g;
            foreach (var x in g.Subgenres)
                foreach (var y in AggregateSubgenres(x))
                    yield return y;
        }

        /// <summary>
        /// Concatenates the expansions of each given genre in input order; repeats across inputs
        /// are kept.
        /// </summary>
        static IEnumerable<LibraryGenre> AggregateSubgenres(IEnumerable<LibraryGenre> genres)
        {
            foreach (var genre in genres)
                foreach (var g in AggregateSubgenres(genre))
                    yield return g;
        }

        /// <summary> Complex logic if one sets Require and Exclude lists then:
        /// - always remove anything that is both required and excluded
        /// - if inclusion of a genre would force us to always exclude another genre then we exclude it
        /// That way one can specify required genre Classical and genre Jazz but always exclude Impressionism which is in neither list but is a subgenre of
        /// both Classical and Jazz.
        /// </summary>
        public static void ComputeQueryGenres(Library library, IList<string> requiregenres, IList<string> excludegenres, out LibraryGenre[] out_requiregenres, out LibraryGenre[] out_excludegenres)
        {
            // Only the two expansions include subgenres; each subtraction below uses the genres as
            // named. Require Classical (with subgenre Impressionism) and exclude Impressionism:
            // required expands to {Classical, Impressionism} and loses Impressionism, while
            // excluded stays {Impressionism} because it is not itself a named required genre. A
            // genre named in both lists drops out of both outputs.
            var lib_requiregenres = library.GetGenres(requiregenres);
            var lib_excludegenres = library.GetGenres(excludegenres);

            // ToSet drops genres yielded more than once by overlapping trees before the Except
            // calls.
            var expanded_requiregenres = AggregateSubgenres(lib_requiregenres).ToSet();
            var expanded_excludegenres = AggregateSubgenres(lib_excludegenres).ToSet();

            // compute required genres based on not including genres that are both required and excluded and genres that we always exclude anyway
            out_requiregenres = expanded_requiregenres.Except(lib_excludegenres).ToArray();

            // compute excluded genres based on not including genres that are both required and excluded and genres that we always use anyway
            out_excludegenres = expanded_excludegenres.Except(lib_requiregenres).ToArray();
        }

        /// <summary>
        /// Picks the earliest known performance date: the explicit StartDate when set, else the
        /// first entry of Dates, else Empty. It reads metadata.PerformanceDates directly, so
        /// metadata must be non-null.
        /// </summary>
        public static NullDateValue GetStartDate(Eldelin.Msg.Metadata.Track metadata)
        {
            if (metadata.PerformanceDates == null)
                return NullDateValue.Empty;

            var pd = metadata.PerformanceDates;

            if (pd.StartDate != null)
                return pd.StartDate.ToNullDateValue();

            if (pd.Dates.Count > 0)
                return pd.Dates.First().ToNullDateValue();

            return NullDateValue.Empty;
        }

        /// <summary>
        /// End-date counterpart: EndDate, else the last entry of Dates, else Empty; a null metadata
        /// or null PerformanceDates also gives Empty. With only Dates [d1, d2, d3], start is d1 and
        /// end is d3.
        /// </summary>
        public static NullDateValue GetEndDate(Eldelin.Msg.Metadata.Track metadata)
        {
            if (metadata == null)
                return NullDateValue.Empty;

            if (metadata.PerformanceDates == null)
                return NullDateValue.Empty;

            var pd = metadata.PerformanceDates;

            if (pd.EndDate != null)
                return pd.EndDate.ToNullDateValue();

            if (pd.Dates.Count > 0)
                return pd.Dates.Last().ToNullDateValue();

            return NullDateValue.Empty;
        }

        /// <summary>
        /// Splits a flag combination into single-bit members by testing each power of two from 1 up
        /// to the largest defined enum value. If that maximum is 16, i takes 1, 2, 4, 8 and 16, and
        /// a source with bits 1 and 4 set yields those two members in ascending bit order. A zero
        /// value is never yielded because i starts at 1.
        /// </summary>
        public static IEnumerable<MediaSource> ExplodeMediaSource(this MediaSource source)
        {
            var values = Enum.GetValues(typeof(MediaSource)).Cast<int>().ToList();
            for (var i = 1; i <= values.Max(); i *= 2)
            {
                var ms = (MediaSource)i;
                if ((source & ms) != 0)
                    yield return ms;
            }
        }

        /// <summary>
        /// Case-insensitive mapping of the names that MediaSourceToStrings emits, plus "none". Any
        /// other string throws NotImplementedException rather than falling back to a default.
        /// </summary>
        public static MediaSource StringToMediaSource(string s)
        {
            switch (s.ToLowerInvariant())
            {
                case "tidal": return MediaSource.Tidal;
                case "qobuz": return MediaSource.Qobuz; 
                case "kkbox": return MediaSource.KKBox;
                case "zenvenex": return MediaSource.Zenvenex;
                case "local": return MediaSource.Local;
                case "none": return MediaSource.None;
                default: throw new NotImplementedException($"[library_utils] Couldn't find a media source associated with string '{s}'");
            }
        }

        public static string[] MediaSourceToStrings(MediaSource source)
        {
            var strings = new List<string>();

            // Output order is fixed as local, tidal, qobuz, kkbox, zenvenex, whatever the flag order.
            if (source.HasFlag(MediaSource.Local))
                strings.Add("local");

            if (source.HasFlag(MediaSource.Tidal))
                strings.Add("tidal");

            if (source.HasFlag(MediaSource.Qobuz))
                strings.Add("qobuz");

            if (source.HasFlag(MediaSource.KKBox))
                strings.Add("kkbox");
            
            if (source.HasFlag(MediaSource.Zenvenex))
                strings.Add("zenvenex");

            // No string is produced for none, so an empty array means none of the five checked
            // flags was set.
            return strings.ToArray();
        }

        /// <summary>
        /// A service is included only when the configuration supports it and its session reports
        /// logged in; Local and Zenvenex are never added. Each call builds a new set.
        /// </summary>
        public static HashSet<MediaSource> GetLoggedInMediaSources(Library library)
        {
            var services = new HashSet<MediaSource>();

            if (library.State.Config.TidalSupported && library.State.Tidal.IsLoggedIn)
                services.Add(MediaSource.Tidal);

            if (library.State.Config.QobuzSupported && library.State.Qobuz.IsLoggedIn)
                services.Add(MediaSource.Qobuz);

            if (library.State.Config.KKBoxSupported && library.State.KKBox.IsLoggedIn)
                services.Add(MediaSource.KKBox);

            return services;
        }

        public static bool IsStreamingDisabled(Library library)
        {
            // True when none of the three services is streaming-capable. The ?. and == true
            // comparison make a null service count as not capable instead of throwing.
            return !(library.State.Tidal?.IsStreamingCapable == true || library.State.Qobuz?.IsStreamingCapable == true || library.State.KKBox?.IsStreamingCapable == true);
        }

        /// <summary>
        /// The Regex built here is the keytextfilter argument taken by the MatchKeyTextFilter
        /// overloads below.
        /// </summary>
        public static Regex GenerateKeyTextFilter(string textfilter)
        {
            return TextFilterHelper.GenerateKeyTextFilter(textfilter);
        }

        /// <summary>
        /// The plain and Fast pairs differ in input: any_string is arbitrary text passed on as is,
        /// while filter_key is an already computed filter key. Both return false for null rather
        /// than handing it to TextFilterHelper.
        /// </summary>
        public static bool MatchKeyTextFilter(Regex keytextfilter, string any_string)
        {
            if (any_string == null)
                return false;

            return TextFilterHelper.MatchKeyTextFilter(keytextfilter, any_string);
        }

        public static bool MatchKeyTextFilterFast(Regex keytextfilter, string filter_key)
        {
            if (filter_key == null)
                return false;

            return TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, filter_key);
        }

        /// <summary>
        /// Exact-match variants take the filter as a plain string instead of a Regex, with the same
        /// null handling.
        /// </summary>
        public static bool ExactMatchKeyTextFilter(string keytextfilter, string any_string)
        {
            if (any_string == null)
                return false;

            return TextFilterHelper.ExactMatchKeyTextFilter(keytextfilter, any_string);
        }

        public static bool ExactMatchKeyTextFilterFast(string keytextfilter, string filter_key)
        {
            if (filter_key == null)
                return false;

            return TextFilterHelper.ExactMatchKeyTextFilterFast(keytextfilter, filter_key);
        }

        /// <summary>
        /// Tags match on their stored FilterKey only.
        /// </summary>
        public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryTag tag)
        {
            return TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, tag.FilterKey);
        }

        /// <summary>
        /// A work matches on its own key, then on any composer's key under env, then on its
        /// instrumentation rendered as display text and converted to a filter key. The first hit
        /// returns true, so later keys are not computed.
        /// </summary>
        public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryWork work, SortEnv env)
        {
            if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, work.FilterKey))
                return true;

            foreach (var p in work.Composers)
                if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, p.GetFilterKey(env)))
                    return true;

            if (work.Instrumentation != null && TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, KeyNameHelper.DefaultFilterKey(work.Instrumentation.ToDisplayString(null), true)))
                return true;

            return false;
        }

        /// <summary>
        /// A track matches on its own key, its album's key, or the album's performed-by key. The
        /// last check is skipped when textfilterignoresmainperformer is set, so text matching only
        /// the album's performer then does not select the track.
        /// </summary>
        public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryTrack track, SortEnv env, bool textfilterignoresmainperformer = false)
        {
            if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.FilterKey))
                return true;

            if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.Album.GetFilterKey(env)))
                return true;

            if (!textfilterignoresmainperformer && TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.Album.GetPerformedByFilterKey(env)))
                return true;

            return false;
        }

        /// <summary>
        /// Folder items match on their path name first. Tracks then get a wider search than the
        /// LibraryTrack overload: own key, album key, album performed-by key (always, with no
        /// ignore option), composers of the performance's work, and every Performer or Featured
        /// credit; other credit types are ignored.
        /// </summary>
        public static bool MatchKeyTextFilter(Regex keytextfilter, FolderItem folderitem, SortEnv env)
        {
            if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, KeyNameHelper.DefaultFilterKey(folderitem.PathName, false)))
                return true;

            if (folderitem is LibraryTrack track)
            {
                if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.FilterKey))
                    return true;

                if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.Album.GetFilterKey(env)))
                    return true;

                if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.Album.GetPerformedByFilterKey(env)))
                    return true;

                // Performance and its Work may be absent, so tracks without a linked work skip the
                // composer check.
                if (track.Performance?.Work != null)
                    foreach (var p in track.Performance.Work.Composers)
                        if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, p.GetFilterKey(env)))
                            return true;

                foreach (var c in track.Credits)
                {
                    switch (c.Type)
                    {
                        case CreditType.Performer:
                        case CreditType.Featured:
                            {
                                if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, c.Performer.GetFilterKey(env)))
                                    return true;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Performers and albums use the non-Fast matcher on keys computed under env.
        /// </summary>
        public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryPerformer performer, SortEnv env)
        {
            return TextFilterHelper.MatchKeyTextFilter(keytextfilter, performer.GetFilterKey(env));
        }

        /// <summary>
        /// An album matches on its own key or on its performed-by key.
        /// </summary>
        public static bool MatchKeyTextFilter(Regex keytextfilter, LibraryAlbum album, SortEnv env)
        {
            if (TextFilterHelper.MatchKeyTextFilter(keytextfilter, album.GetFilterKey(env)))
                return true;

            if (TextFilterHelper.MatchKeyTextFilter(keytextfilter, album.GetPerformedByFilterKey(env)))
                return true;

            return false;
        }

        /// <summary>
        /// Derives a Guid from the track keys alone. The keys are sorted, serialized one after
        /// another into a buffer, and the bytes are turned into a Guid by Utils.BytesToGuid. Tracks
        /// [x, y] and [y, x] give the same id, while a repeated key changes it because it is
        /// written twice.
        /// </summary>
        public static Guid GenerateClumpId(IEnumerable<ClumpingTrack> tracks)
        {
            var sorted = tracks.Select(x => x.ClumpingData.TrackSooid).ToArray();
            // Sorting makes the id independent of enumeration order; without it the same group
            // could get different ids.
            Array.Sort(sorted);

            using (var stream = new ByteBufferStream())
            {
                foreach (var fk in sorted)
                    BinaryHelper.WriteSooid(fk, stream);

                return Utils.BytesToGuid(stream.Buffer.Data, 0, stream.Buffer.Length);
            }
        }

        /// <summary>
        /// Same derivation as GenerateClumpId over ComputeTrack keys, wrapped as a Sooid of type
        /// byte 117.
        /// </summary>
        public static Sooid GeneratePerformanceId(IEnumerable<Library.ComputeTrack> tracks)
        {
            var sorted = tracks.Select(x => x.TrackSooid).ToArray();
            Array.Sort(sorted);

            using (var stream = new ByteBufferStream())
            {
                foreach (var fk in sorted)
                    BinaryHelper.WriteSooid(fk, stream);

                return new Sooid((byte)117, Utils.BytesToGuid(stream.Buffer.Data, 0, stream.Buffer.Length));
            }
        }

        /// <summary>
        /// Carries BrokerImageId from old images to new ones that are the same image. A match needs
        /// an equal non-null Url, or equal byte content when both have bytes, and the first
        /// matching old image wins. The result reports whether nothing matched: 3 new images with 0
        /// matches gives true, 3 with 1 match gives false, and no new images gives false.
        /// old_images is enumerated once per new image.
        /// </summary>
        public static bool CopyImageIds(IEnumerable<Eldelin.Msg.Metadata.Image> old_images, IEnumerable<Eldelin.Msg.Metadata.Image> new_images)
        {
            var match_count = 0;
            var non_match_count = 0;

            foreach (var new_image in new_images)
            {
                var old_image = old_images.Where(x => (x.Url != null && x.Url == new_image.Url) ||
                                                      (x.Bytes != null && new_image.Bytes != null && Utils.ByteArrayEquals(x.Bytes, new_image.Bytes)))
                                          .FirstOrDefault();
                if (old_image != null)
                {
                    new_image.BrokerImageId = old_image.BrokerImageId;
                    match_count++;
                }
                else
                {
                    non_match_count++;
                }
            }

            // If we found 0 matches and have > 0 images, we should copy new images
            return match_count == 0 && non_match_count > 0;
        }

        /// <summary>
        /// Scratch dictionaries, one per Aggregate overload, keyed by profile id. Each is cleared
        /// at the start of its overload and copied out with ToArray, so no entries carry over
        /// between calls, though the storage itself is shared by every caller.
        /// </summary>
        static Dictionary<Guid, LibraryProfileLastPlay> __playdict = new Dictionary<Guid, LibraryProfileLastPlay>();
        static Dictionary<Guid, LibraryProfileFavoriteBanData> __favoritebandict = new Dictionary<Guid, LibraryProfileFavoriteBanData>();
        static Dictionary<Guid, LibraryProfileRatingData> __ratingdict = new Dictionary<Guid, LibraryProfileRatingData>();
        static Dictionary<Guid, LibraryProfileListenLaterData> __listenlaterdict = new Dictionary<Guid, LibraryProfileListenLaterData>();

        /// <summary>
        /// Merges two per-profile play lists into one entry per ProfileId. A profile found in only
        /// one list is kept as is; for a profile in both, PlayCount comes from playcount_agg,
        /// SecondsPlayed is summed and LastPlay is the later value. If either list is empty, the
        /// other array itself is returned, not a copy. Result order follows the dictionary, not the
        /// inputs.
        /// </summary>
        public static LibraryProfileLastPlay[] Aggregate(LibraryProfileLastPlay[] a, LibraryProfileLastPlay[] b, Func<int, int, int> playcount_agg)
        {
            if (a.Length == 0)
                return b;

            if (b.Length == 0)
                return a;

            __playdict.Clear();

            foreach (var lp in a)
            {
                // A repeated ProfileId inside a keeps only its last entry, while repeats inside b
                // are each merged into the running entry.
                __playdict[lp.ProfileId] = lp;
            }

            foreach (var lp_b in b)
            {
                if (__playdict.TryGetValue(lp_b.ProfileId, out var lp_a))
                {
                    // If a has {P, PlayCount 3, SecondsPlayed 100, LastPlay T1} and b has {P, 2,
                    // 50, T2} with T2 later, the merge gives SecondsPlayed 150 and LastPlay T2.
                    // PlayCount is 5 under AggregateSum and 3 under AggregateMax.
                    __playdict[lp_b.ProfileId] = new LibraryProfileLastPlay
                    {
                        ProfileId = lp_b.ProfileId,
                        PlayCount = playcount_agg(lp_b.PlayCount, lp_a.PlayCount),
                        SecondsPlayed = lp_b.SecondsPlayed + lp_a.SecondsPlayed,
                        LastPlay = lp_b.LastPlay > lp_a.LastPlay ? lp_b.LastPlay : lp_a.LastPlay,
                    };
                }
                else
                {
                    __playdict[lp_b.ProfileId] = lp_b;
                }
            }

            return __playdict.Values.ToArray();
        }

        /// <summary>
        /// Play counts from both sides are added, as seconds always are.
        /// </summary>
        public static LibraryProfileLastPlay[] AggregateSum(LibraryProfileLastPlay[] a, LibraryProfileLastPlay[] b)
        {
            return Aggregate(a, b, (x, y) => (x + y));
        }

        /// <summary>
        /// Keeps the larger play count, so 3 against 2 gives 3, while seconds still add.
        /// </summary>
        public static LibraryProfileLastPlay[] AggregateMax(LibraryProfileLastPlay[] a, LibraryProfileLastPlay[] b)
        {
            return Aggregate(a, b, (x, y) => Math.Max(x, y));
        }

        /// <summary>
        /// Per profile, the entry with the later RatingTimestamp wins. On equal timestamps the
        /// entry from a is kept, because replacement needs a strictly older a. Empty inputs
        /// short-circuit to the other array, as in the play merge.
        /// </summary>
        public static LibraryProfileRatingData[] Aggregate(LibraryProfileRatingData[] a, LibraryProfileRatingData[] b)
        {
            if (a.Length == 0)
                return b;

            if (b.Length == 0)
                return a;

            __ratingdict.Clear();

            foreach (var r in a)
            {
                __ratingdict[r.ProfileId] = r;
            }

            foreach (var r_b in b)
            {
                if (__ratingdict.TryGetValue(r_b.ProfileId, out var r_a))
                {
                    if (r_a.RatingTimestamp < r_b.RatingTimestamp)
                        __ratingdict[r_b.ProfileId] = r_b;
                }
                else
                {
                    __ratingdict[r_b.ProfileId] = r_b;
                }
            }

            return __ratingdict.Values.ToArray();
        }

        /// <summary>
        /// Same newer-wins rule as ratings, decided by StateTimestamp; a repeated ProfileId in b
        /// replaces the running entry only when it is newer.
        /// </summary>
        public static LibraryProfileFavoriteBanData[] Aggregate(LibraryProfileFavoriteBanData[] a, LibraryProfileFavoriteBanData[] b)
        {
            if (a.Length == 0)
                return b;

            if (b.Length == 0)
                return a;

            __favoritebandict.Clear();

            foreach (var f in a)
            {
                __favoritebandict[f.ProfileId] = f;
            }

            foreach (var f_b in b)
            {
                if (__favoritebandict.TryGetValue(f_b.ProfileId, out var f_a))
                {
                    if (f_a.StateTimestamp < f_b.StateTimestamp)
                        __favoritebandict[f_b.ProfileId] = f_b;
                }
                else
                {
                    __favoritebandict[f_b.ProfileId] = f_b;
                }
            }

            return __favoritebandict.Values.ToArray();
        }

        /// <summary>
        /// Listen-later entries merge exactly like favorite/ban data, keyed by ProfileId and
        /// decided by StateTimestamp.
        /// </summary>
        public static LibraryProfileListenLaterData[] Aggregate(LibraryProfileListenLaterData[] a, LibraryProfileListenLaterData[] b)
        {
            if (a.Length == 0)
                return b;

            if (b.Length == 0)
                return a;

            __listenlaterdict.Clear();

            foreach (var l in a)
            {
                __listenlaterdict[l.ProfileId] = l;
            }

            foreach (var l_b in b)
            {
                if (__listenlaterdict.TryGetValue(l_b.ProfileId, out var l_a))
                {
                    if (l_a.StateTimestamp < l_b.StateTimestamp)
                        __listenlaterdict[l_b.ProfileId] = l_b;
                }
                else
                {
                    __listenlaterdict[l_b.ProfileId] = l_b;
                }
            }

            return __listenlaterdict.Values.ToArray();
        }

        // http://en.wikipedia.org/wiki/Wikipedia:Advanced_editing_guide
        // [[ArticleName|displayName]]

        static bool _IsHex(char c)
        {
            // Case-insensitive hexadecimal digit test. TransformLinks uses it to tell id links
            // from other double-bracket text by looking only at the first character after the
            // brackets.
            switch (Char.ToLowerInvariant(c))
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case 'a':
                case 'b':
                case 'c':
                case 'd':
                case 'e':
                case 'f':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Replaces each [[target|name]] link with its name alone, then unescapes \[ and \] to
        /// plain brackets, so "by [[1f|Sun Ra]]" becomes "by Sun Ra". The name is either a run
        /// without brackets or a run of word characters, backslashes and brackets, which lets
        /// escaped brackets appear inside names. Null gives null.
        /// </summary>
        public static string StripLinks(string text)
        {
            if (text == null)
                return null;

            string pattern = "\\[\\[[^|]+\\|(?'text'[^\\[\\]]+|[\\w\\\\\\[\\\\\\]]+)\\]\\]";

            string GetName(Match m)
            {
                var name = $"{m.Groups["text"]}";
                return name;
            }

            // Unescaping runs after the link replacement, so escaped brackets inside names are not
            // taken for link delimiters; the static Regex.Replace call relies on the regex cache
            // rather than keeping its own instance.
            return Regex.Replace(text, pattern, GetName, RegexOptions.Compiled)
                        .Replace("\\[", "[").Replace("\\]", "]");
        }

        // pass in tx_link for local objects
        // [[0000000003680933|Sun Ra and the Arkestra]] -> [[5149|Sun Ra and The Arkestra]] (Sun Ra)
        // [[0100000000184f58|Sonic Slosh]] -> [[Sonic Slosh]] (Work/Performance/Album/Track)
        public static string TransformLinks(string text, Func<string, string> transform_link)
        {
            // Scans left to right without a regex. Each [[ followed by a hex digit starts a link
            // whose id runs to the next '|' and whose name runs to the following ]]. The delegate
            // receives the id: a non-null result is written as [[result|name]], a null result
            // leaves only the name. The text just before each link, and each name, pass through
            // BrokerUtils.CleanXml.
            var rtn = new StringBuilder();

            var start = 0;

            while (true)
            {
                var mb = text.IndexOf("[[", start, StringComparison.Ordinal);
                // Stopping when [[ ends the text also keeps text[mb + 2] below in range.
                if (mb == -1 || (mb + 2 == text.Length))
                {
                    rtn.Append(text.Substring(start));
                    break;
                }

                // Not an id link: copy up to and including the first '[' and resume one character
                // later, so "[[[1a|x]]" is retried from its second bracket and then found as a
                // link.
                if (!_IsHex(text[mb + 2]))
                {
                    rtn.Append(text.Substring(start, mb + 1 - start));
                    start = mb + 1;
                    continue;
                }

                rtn.Append(BrokerUtils.CleanXml(text.Substring(start, mb - start)));

                var pb = text.IndexOf("|", mb, StringComparison.Ordinal);
                // A link without '|' or without a closing ]] abandons all rewriting and returns
                // the input unchanged, including links already processed.
                if (pb == -1)
                    return text;

                var link = text.Substring(mb + 2, pb - mb - 2);

                var me = text.IndexOf("]]", pb, StringComparison.Ordinal);
                if (me == -1)
                    return text;

                var name = text.Substring(pb + 1, me - pb - 1);

                var tx_link = transform_link(link);

                if (tx_link != null)
                    rtn.AppendFormat("[[{0}|{1}]]", tx_link, BrokerUtils.CleanXml(name));
                else
                    rtn.Append(BrokerUtils.CleanXml(name));

                // Resume right after the closing brackets; text up to the next link is handled on
                // the next pass.
                start = me + 2;
            }

            var newtext = rtn.ToString();

            // When the rewrite changed nothing, the input instance itself is returned rather than
            // an equal copy.
            return newtext == text ? text : newtext;
        }

        //[C. Levi-Strauss](https://en.wikipedia.org/wiki/Claude_L%C3%A9vi-Strauss)
        public static (string, Dictionary<string, Image>) TransformMarkdownLinks(string text, Func<string, string> transform_link)
        {
            // Rewrites [text](link) links with the shared _markdown_link_regex and also gathers
            // every http or https target, each once, into a dictionary of UrlImage keyed by that
            // URL. Web links stay exactly as written. Other targets go to transform_link, and a
            // null answer reduces the link to its text.
            var image_dict = new Dictionary<string, Image>();

            var regex_text = _markdown_link_regex.Replace(text, m =>
            {
                // StartsWith "http" with OrdinalIgnoreCase also covers https and any other target
                // beginning with those letters in any case.
                if (m.Groups["link"].ToString().StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    var link = m.Groups["link"].ToString();

                    if (!image_dict.ContainsKey(link))
                    {
                        var item = new UrlImage(link);
                        image_dict.Add(link, item);
                    }

                    return m.Value;
                }

                if (m.Groups["link"].ToString().StartsWith("./", StringComparison.Ordinal))
                {
                    return $"[{m.Groups["text"]}";
                }

                var tx_link = transform_link(m.Groups["link"].ToString());
                if (tx_link != null)
                {
                    return $"[{m.Groups["text"]}]({tx_link})";
                }

                return $"{m.Groups["text"]}";
            });

            return (regex_text, image_dict);
        }


        public static (string, Dictionary<string, Image>) TransformMarkdownLinks(string text, long selfid, Func<Sooid, long?> transform_link)
        {
            // Each link is parsed as a Sooid: text containing ':' goes to the Sooid string
            // constructor, other text to Sooid.Decode. Links the delegate cannot map, or that map
            // to selfid, come back null, so an object never links to itself.
            return TransformMarkdownLinks(text, link =>
            {
                var linksooid = link.Contains(":") ? new Sooid(link) : Sooid.Decode(link);

                var linkid = transform_link(linksooid);

                if (linkid == null || linkid == selfid)
                    return null;

                return linkid.ToString();
            });
        }

        /// <summary>
        /// Same parsing and self-link rule as the markdown overload, applied to [[id|name]] links.
        /// </summary>
        public static string TransformLinks(string text, long selfid, Func<Sooid, long?> transform_link)
        {
            return TransformLinks(text, link =>
            {
                var linksooid = link.Contains(":") ? new Sooid(link) : Sooid.Decode(link);

                var linkid = transform_link(linksooid);

                if (linkid == null || linkid == selfid)
                    return null;

                return linkid.ToString();
            });
        }

        /// <summary>
        /// Resolves links only against the local library through TransformLinkSooid; unresolved
        /// links become plain names.
        /// </summary>
        public static string _TransformLinks(Library library, string text, long selfid)
        {
            return TransformLinks(text, selfid, x => TransformLinkSooid(library, x));
        }

        /// <summary>
        /// Maps a link to a local id only when the target is present and has references. Albums
        /// first follow DuplicateOf to the end of the chain, performers must also be interesting as
        /// composer or performer, and works need references only. Any other kind, tracks included,
        /// gives null.
        /// </summary>
        public static long? TransformLinkSooid(Library library, Sooid linksooid)
        {
            if (linksooid.IsAlbumId())
            {
                var album = library.GetAlbumById(TinySooid.Get(linksooid), true);

                // An album marked as a duplicate resolves to the album it duplicates, so links to
                // any copy land on the same id.
                while (album?.DuplicateOf != null)
                    album = album.DuplicateOf;

                if (album?.HasReferences == true)
                    return album.AlbumId;
            }
            else if (linksooid.IsPerformerId())
            {
                var performer = library.GetPerformerById(TinySooid.Get(linksooid), true);
                if (performer?.HasReferences == true && (performer.IsComposerInteresting || performer.IsPerformerInteresting))
                    return performer.PerformerId;
            }
            else if (linksooid.IsWorkId())
            {
                var work = library.GetWorkById(TinySooid.Get(linksooid), true);
                if (work?.HasReferences == true)
                    return work.WorkId;
            }

            return null;
        }

        /// <summary>
        /// Drops link markup instead of resolving it; a null blob gives null.
        /// </summary>
        public static Biography StripBiography(Zalsabex.ServiceProxies.MetadataService2.TextBlob biography)
        {
            return biography == null ? null : new Biography
            {
                Text = StripLinks(biography.text),
                Author = biography.author
            };
        }

        /// <summary>
        /// Review counterpart of StripBiography, with the same null handling.
        /// </summary>
        public static Review StripReview(Zalsabex.ServiceProxies.MetadataService2.TextBlob review)
        {
            return review == null ? null : new Review
            {
                Text = StripLinks(review.text),
                Author = review.author
            };
        }

        /// <summary>
        /// Null text stays null; otherwise links resolve against the local library and self-links
        /// are removed.
        /// </summary>
        public static string ConvertText(Library library, long selfid, string text)
        {
            return text == null ? null : _TransformLinks(library, text, selfid);
        }

        /// <summary>
        /// The Convert overloads differ only in source type: each copies Author, rewrites Text
        /// through _TransformLinks and returns null for a null object. Text itself must be
        /// non-null, because TransformLinks reads it directly.
        /// </summary>
        public static Biography ConvertBiography(Library library, long selfid, Eldelin.Msg.Metadata.Biography biography)
        {
            return biography == null ? null : new Biography
            {
                Text = _TransformLinks(library, biography.Text, selfid),
                Author = biography.Author
            };
        }

        /// <summary>
        /// TextBlob variant, reading the lower-case text and author fields.
        /// </summary>
        public static Biography ConvertBiography(Library library, long selfid, Zalsabex.ServiceProxies.MetadataService2.TextBlob biography)
        {
            return biography == null ? null : new Biography
            {
                Text = _TransformLinks(library, biography.text, selfid),
                Author = biography.author
            };
        }

        public static Biography ConvertBiography(Library library, long selfid, Eldelin.Broker.Api.Biography biography)
        {
            return biography == null ? null : new Biography
            {
                Text = _TransformLinks(library, biography.Text, selfid),
                Author = biography.Author
            };
        }

        /// <summary>
        /// Review variants follow the same pattern as the biography ones.
        /// </summary>
        public static Review ConvertReview(Library library, long selfid, Eldelin.Broker.Api.Review review)
        {
            return review == null ? null : new Review
            {
                Text = _TransformLinks(library, review.Text, selfid),
                Author = review.Author
            };
        }

        public static Review ConvertReview(Library library, long selfid, Zalsabex.ServiceProxies.MetadataService2.TextBlob review)
        {
            return review == null ? null : new Review
            {
                Text = _TransformLinks(library, review.text, selfid),
                Author = review.author
            };
        }

        public static Review ConvertReview(Library library, long selfid, Eldelin.Msg.Metadata.Review review)
        {
            return review == null ? null : new Review
            {
                Text = _TransformLinks(library, review.Text, selfid),
                Author = review.Author
            };
        }

        /// <summary>
        /// Description variants follow the same pattern as well.
        /// </summary>
        public static Description ConvertDescription(Library library, long selfid, Eldelin.Msg.Metadata.Description description)
        {
            return description == null ? null : new Description
            {
                Text = _TransformLinks(library, description.Text, selfid),
                Author = description.Author
            };
        }

        public static Description ConvertDescription(Library library, long selfid, Zalsabex.ServiceProxies.MetadataService2.TextBlob description)
        {
            return description == null ? null : new Description
            {
                Text = _TransformLinks(library, description.text, selfid),
                Author = description.author
            };
        }

        public static Description ConvertDescription(Library library, long selfid, Eldelin.Broker.Api.Description description)
        {
            return description == null ? null : new Description
            {
                Text = _TransformLinks(library, description.Text, selfid),
                Author = description.Author
            };
        }

        /// <summary>
        /// Rebuilds a Biography around the resolved text with the original author. When remote
        /// lookups are needed, the callback may run after this method returns.
        /// </summary>
        public static void ResolveBiographyLinks(Library library, long selfid, Biography biography, Action<Biography> cb_biography)
        {
            ResolveLinks(library, selfid, biography.Text, text => cb_biography(new Biography
            {
                Text = text,
                Author = biography.Author
            }));
        }

        /// <summary>
        /// Description counterpart of ResolveBiographyLinks.
        /// </summary>
        public static void ResolveDescriptionLinks(Library library, long selfid, Description description, Action<Description> cb_description)
        {
            ResolveLinks(library, selfid, description.Text, text => cb_description(new Description
            {
                Text = text,
                Author = description.Author
            }));
        }

        /// <summary>
        /// Review counterpart of ResolveBiographyLinks.
        /// </summary>
        public static void ResolveReviewLinks(Library library, long selfid, Review review, Action<Review> cb_review)
        {
            ResolveLinks(library, selfid, review.Text, text => cb_review(new Review
            {
                Text = text,
                Author = review.Author
            }));
        }

        /// <summary>
        /// Message-type overloads, reading Text and Author from the metadata message classes.
        /// </summary>
        public static void ResolveBiographyLinks(Library library, long selfid, Eldelin.Msg.Metadata.Biography biography, Action<Biography> cb_biography)
        {
            ResolveLinks(library, selfid, biography.Text, text => cb_biography(new Biography
            {
                Text = text,
                Author = biography.Author
            }));
        }

        public static void ResolveDescriptionLinks(Library library, long selfid, Eldelin.Msg.Metadata.Description description, Action<Description> cb_description)
        {
            ResolveLinks(library, selfid, description.Text, text => cb_description(new Description
            {
                Text = text,
                Author = description.Author
            }));
        }

        public static void ResolveReviewLinks(Library library, long selfid, Eldelin.Msg.Metadata.Review review, Action<Review> cb_review)
        {
            ResolveLinks(library, selfid, review.Text, text => cb_review(new Review
            {
                Text = text,
                Author = review.Author
            }));
        }

        /// <summary>
        /// TextBlob overloads, reading the lower-case text and author fields of the proxy type.
        /// </summary>
        public static void ResolveBiographyLinks(Library library, long selfid, Zalsabex.ServiceProxies.MetadataService2.TextBlob blob, Action<Biography> cb_biography)
        {
            ResolveLinks(library, selfid, blob.text, text => cb_biography(new Biography
            {
                Text = text,
                Author = blob.author
            }));
        }

        public static void ResolveReviewLinks(Library library, long selfid, Zalsabex.ServiceProxies.MetadataService2.TextBlob blob, Action<Review> cb_review)
        {
            ResolveLinks(library, selfid, blob.text, text => cb_review(new Review
            {
                Text = text,
                Author = blob.author
            }));
        }

        public static void ResolveDescriptionLinks(Library library, long selfid, Zalsabex.ServiceProxies.MetadataService2.TextBlob blob, Action<Description> cb_description)
        {
            ResolveLinks(library, selfid, blob.text, text => cb_description(new Description
            {
                Text = text,
                Author = blob.author
            }));
        }

        /// <summary>
        /// Captures text up to the first ']' and a link up to the first ')'; neither part may be
        /// empty.
        /// </summary>
        static Regex _markdown_link_regex = new Regex(@"\[(?'text'[^\]]+)\]\((?'link'[^)]+)\)", RegexOptions.Compiled);

        /// <summary>
        /// Resolves [[id|name]] links, asking remote metadata for links the local library cannot
        /// map. cb_text is called once, after every lookup that was started has reported back.
        /// </summary>
        public static void ResolveLinks(Library library, long selfid, string text, Action<string> cb_text)
        {
            var sooidtolong = new Dictionary<Sooid, long?>();
            var toresolvesooids = new HashSet<Sooid>();
            var toresolveids = new HashSet<long>();

            // Without streaming collections nothing is asked remotely: local resolution alone
            // builds the text, and cb_text runs before this method returns.
            if (library.State.Metadata.StreamingContext.Collections.Count == 0)
            {
                cb_text(TransformLinks(text, selfid, linksooid =>
                {
                    var linkid = TransformLinkSooid(library, linksooid);
                    sooidtolong[linksooid] = linkid;
                    if (linkid == null)
                    {
                        toresolvesooids.Add(linksooid);
                        toresolveids.Add(TinySooid.Get(linksooid));
                    }
                    return linkid;
                }));
                return;
            }

            // This first pass only records each link's local result in sooidtolong and collects
            // the unresolved ones; its output text is discarded.
            TransformLinks(text, selfid, linksooid =>
            {
                var linkid = TransformLinkSooid(library, linksooid);
                sooidtolong[linksooid] = linkid;
                if (linkid == null)
                {
                    toresolvesooids.Add(linksooid);
                    toresolveids.Add(TinySooid.Get(linksooid));
                }
                return linkid;
            });

            var albumsooids = new List<Sooid>();
            var tracksooids = new List<Sooid>();
            var performersooids = new List<Sooid>();
            var workssooids = new List<Sooid>();

            // A link goes into every list whose kind test it passes. Unresolved track links always
            // land here, because TransformLinkSooid never maps tracks.
            foreach (var linksooid in toresolvesooids)
            {
                if (linksooid.IsAlbumId())
                    albumsooids.Add(linksooid);
                if (linksooid.IsTrackId())
                    tracksooids.Add(linksooid);
                if (linksooid.IsWorkId())
                    workssooids.Add(linksooid);
                if (linksooid.IsPerformerId())
                    performersooids.Add(linksooid);
            }

            // remain starts at 1 as a guard, so a request that finishes early cannot bring the
            // count to zero before every request is issued; the final _Callback call releases it.
            // With album and work lookups pending, remain climbs from 1 to 3, and whichever of the
            // three decrements reaches 0 builds the text.
            int remain = 1;

            void _Callback()
            {
                // Interlocked keeps the count exact if lookup callbacks complete concurrently. The
                // second pass reads only the map, since every link it meets was recorded in the
                // first pass, and the TransformLinks wrapper still drops links equal to selfid.
                if (System.Threading.Interlocked.Decrement(ref remain) == 0)
                    cb_text(TransformLinks(text, selfid, linksooid => sooidtolong[linksooid]));
            }

            void _Callback_AlbumLites(Result<IList<AlbumLite>> result)
            {
                // A failed lookup leaves its links mapped to null, which renders them as plain
                // names. For each returned lite, only the first of its source ids that was
                // requested gets that lite's id; the rest are not checked.
                if (result.IsSuccess)
                    foreach (var lite in result.Value)
                        foreach (var source_id in lite.GetSourceIds())
                            if (toresolveids.Contains(source_id))
                            {
                                sooidtolong[TinySooid.Get(source_id)] = lite.AlbumId;
                                break;
                            }

                _Callback();
            }

            void _Callback_TrackLites(Result<IList<TrackLite>> result)
            {
                if (result.IsSuccess)
                    foreach (var lite in result.Value)
                        foreach (var source_id in lite.GetSourceIds())
                            if (toresolveids.Contains(source_id))
                            {
                                sooidtolong[TinySooid.Get(source_id)] = lite.TrackId;
                                break;
                            }

                _Callback();
            }

            void _Callback_WorkLites(Result<IList<WorkLite>> result)
            {
                if (result.IsSuccess)
                    foreach (var lite in result.Value)
                        foreach (var source_id in lite.GetSourceIds())
                            if (toresolveids.Contains(source_id))
                            {
                                sooidtolong[TinySooid.Get(source_id)] = lite.WorkId;
                                break;
                            }

                _Callback();
            }

            void _Callback_PerformerLites(Result<IList<PerformerLite>> result)
            {
                if (result.IsSuccess)
                    foreach (var lite in result.Value)
                        foreach (var source_id in lite.GetSourceIds())
                            if (toresolveids.Contains(source_id))
                            {
                                sooidtolong[TinySooid.Get(source_id)] = lite.PerformerId;
                                break;
                            }

                _Callback();
            }

            if (albumsooids.Count > 0)
            {
                System.Threading.Interlocked.Increment(ref remain);
                // Album and track lookups pass the content preferences string; work and performer
                // lookups do not.
                library.State.Metadata.GetAlbumLites(albumsooids, library.State.Metadata.StreamingContext, library.LibraryApi.ContentPreferencesString, _Callback_AlbumLites);
            }
            if (tracksooids.Count > 0)
            {
                System.Threading.Interlocked.Increment(ref remain);
                library.State.Metadata.GetTrackLites(tracksooids, library.State.Metadata.StreamingContext, library.LibraryApi.ContentPreferencesString, _Callback_TrackLites);
            }
            if (workssooids.Count > 0)
            {
                System.Threading.Interlocked.Increment(ref remain);
                library.State.Metadata.GetWorkLites(workssooids, library.State.Metadata.StreamingContext, _Callback_WorkLites);
            }
            if (performersooids.Count > 0)
            {
                System.Threading.Interlocked.Increment(ref remain);
                library.State.Metadata.GetPerformerLites(performersooids, library.State.Metadata.StreamingContext, _Callback_PerformerLites);
            }

            // Releases the initial guard count; if no lookup was started, this builds the text at
            // once.
            _Callback();
        }

        /// <summary>
        /// Synchronous variant with no remote calls. A link the library cannot map is still
        /// accepted when its Sooid string appears in availableIds, using its TinySooid value as the
        /// id, and cb_text runs before return.
        /// </summary>
        public static void ResolveLinksV2(Library library, long selfid, string text, IList<string> availableIds, Action<string> cb_text)
        {
            var newtext = TransformLinks(text, selfid, linksooid =>
            {
                var linkid = TransformLinkSooid(library, linksooid);
                if (linkid == null && availableIds.Contains(linksooid.ToString()))
                {
                    linkid = TinySooid.Get(linksooid);
                }
                if (linkid == selfid)
                    return null;
                return linkid;
            });
            cb_text(newtext);
        }

        /// <summary>
        /// Markdown counterpart of ResolveLinksV2; the callback receives the rewritten text
        /// together with the web links collected by TransformMarkdownLinks.
        /// </summary>
        public static void ResolveMarkdownLinksAndImagesV2(Library library, long selfid, string text, IList<string> availableIds, Action<(string text, Dictionary<string, Image> images)> cb)
        {
            var (newtext, images) = TransformMarkdownLinks(text, selfid, linksooid =>
            {
                var linkid = TransformLinkSooid(library, linksooid);
                if (linkid == null && availableIds.Contains(linksooid.ToString()))
                {
                    linkid = TinySooid.Get(linksooid);
                }
                if (linkid == selfid)
                    return null;
                return linkid;
            });
            cb((newtext, images));
        }

        /// <summary>
        /// Applies adds first and removes second, and IList.Remove drops only the first equal
        /// element. With list [a], adds [a] and removes [a], the result is [a], because only one of
        /// the two copies is removed.
        /// </summary>
        public static void UpdateSimpleList<T>(IList<T> list, IList<T> adds, IList<T> removes)
        {
            foreach (var add in adds)
                list.Add(add);
            foreach (var remove in removes)
                list.Remove(remove);
        }

        /// <summary>
        /// Null-preserving copy of a year range into the metadata message type.
        /// </summary>
        public static Eldelin.Msg.Metadata.YearRange ToMetadataMessage(this Eldelin.Msg.Common.YearRange r)
        {
            if (r == null)
                return null;
            return new Eldelin.Msg.Metadata.YearRange
            {
                StartYear = r.StartYear,
                EndYear = r.EndYear
            };
        }

        public static Eldelin.Msg.Metadata.YearRange ToMetadataMessage(this YearRange r)
        {
            if (r == null)
                return null;
            return new Eldelin.Msg.Metadata.YearRange
            {
                StartYear = r.StartYear,
                EndYear = r.EndYear
            };
        }

        public static Eldelin.Msg.Common.DateTime ToMessage(this NullDate date)
        {
            if (date == null)
                return null;
            return new Eldelin.Msg.Common.DateTime(date);
        }

        /// <summary>
        /// Only Person and Group have message equivalents; null or any other value gives null.
        /// </summary>
        public static Eldelin.Msg.Metadata.PerformerType? ToMetadataMessage(this PerformerType? type)
        {
            if (!type.HasValue)
                return null;

            switch (type.Value)
            {
                case PerformerType.Person: return Eldelin.Msg.Metadata.PerformerType.PERSON;
                case PerformerType.Group: return Eldelin.Msg.Metadata.PerformerType.GROUP;
                default: return null;
            }
        }

        /// <summary>
        /// A missing nullable value gives null; otherwise the non-nullable overload below decides.
        /// </summary>
        public static Eldelin.Msg.Common.YearRange ToMessage(this YearRangeValue? val)
        {
            if (!val.HasValue)
                return null;

            return val.Value.ToMessage();
        }

        /// <summary>
        /// A value whose Exists flag is false gives null; the start and end years are cast to int.
        /// </summary>
        public static Eldelin.Msg.Common.YearRange ToMessage(this YearRangeValue val)
        {
            if (!val.Exists)
                return null;

            return new Eldelin.Msg.Common.YearRange
            {
                StartYear = (int)val.StartYear,
                EndYear = (int)val.EndYear
            };
        }

        /// <summary>
        /// Resolves genre names through the library's genre mappings. A mapped name is replaced by
        /// the mapped genre, or dropped when the mapping yields null; an unmapped name stays as its
        /// library genre. unmapped_genres runs parallel to the input and holds the library name of
        /// every input genre, but only when at least one mapping applied; otherwise it is null.
        /// ["Rock", "Jazz"] with Rock mapped to null gives [Jazz] and a two-entry unmapped_genres.
        /// </summary>
        public static ShortList<LibraryGenre> CopyAndRemapGenreList(LibraryMutationEnv env, string[] genres, out string[] unmapped_genres)
        {
            if (genres.Length > 0)
            {
                var unmapped_genre_list = new List<LibraryGenre>();
                unmapped_genres = new string[genres.Length];

                var num_mapped = 0;
                for (int i = 0; i < genres.Length; i++)
                {
                    if(env.Library.GenreMappings.TryMapGenre(genres[i], out var mapped_genre_name))
                    {
                        ++num_mapped;

                        var unmapped_genre = env.Library.GetGenre(genres[i]);
                        unmapped_genres[i] = unmapped_genre.Name;
                        
                        if (mapped_genre_name != null)
                        {
                            var mapped_genre = env.Library.GetGenre(mapped_genre_name);
                            unmapped_genre_list.Add(mapped_genre);
                        }
                    }
                    else
                    {
                        var genre = env.Library.GetGenre(genres[i]);
                        unmapped_genre_list.Add(genre);
                        unmapped_genres[i] = genre.Name;
                    }
                }

                if (num_mapped == 0)
                {
                    unmapped_genres = null;
                }

                return unmapped_genre_list.ToShortList();    
            }

            unmapped_genres = null;
            return new ShortList<LibraryGenre>();
        }

        /// <summary>
        /// Resolves each name with env.Library.GetGenre, keeping input order and duplicates; an
        /// empty input gives an empty list.
        /// </summary>
        public static ShortList<LibraryGenre> CopyGenreList(LibraryMutationEnv env, string[] genres)
        {
            if (genres.Length > 0)
            {
                var ret = new LibraryGenre[genres.Length];
                for (int i = 0; i < genres.Length; i++)
                {
                    ret[i] = env.Library.GetGenre(genres[i]);
                }
                return new ShortList<LibraryGenre>(ret);
            }
            return new ShortList<LibraryGenre>();
        }

        /// <summary>
        /// Label counterpart, resolving names with GetLabel.
        /// </summary>
        public static ShortList<LibraryLabel> CopyLabelList(LibraryMutationEnv env, string[] labels)
        {
            if (labels.Length > 0)
            {
                var ret = new LibraryLabel[labels.Length];
                for (int i = 0; i < labels.Length; i++)
                {
                    ret[i] = env.Library.GetLabel(labels[i]);
                }
                return new ShortList<LibraryLabel>(ret);
            }

            return new ShortList<LibraryLabel>();
        }

        // pass in removed credits if you are rebuilding an entire credit list
        public static ShortList<LibraryCredit> CopyCreditList(LibraryMutationEnv env, ShortList<LibraryCredit> credits, ShortList<LibraryCredit>? removes = null)
        {
            // Each credit is looked up with TryGetCredit. Credits that yield null are skipped, as
            // are those found in removes; the survivors keep input order.
            if (credits.Count > 0)
            {
                var ret = new List<LibraryCredit>();
                foreach (var credit in credits)
                {
                    var libcredit = env.Library.TryGetCredit(credit, true);
                    if (libcredit != null)
                    {
                        if (removes == null || !removes.Value.Contains(libcredit.Value))
                            ret.Add(libcredit.Value);
                    }
                }
                return ret.ToShortList();
            }

            return new ShortList<LibraryCredit>();
        }

        // pass in removed credits if you are rebuilding an entire credit list
        public static ShortList<LibraryCredit> CopyCreditList(LibraryMutationEnv env, CreditData[] credits, ShortList<LibraryCredit>? removes = null)
        {
            // Same filtering for raw CreditData input.
            if (credits.Length > 0)
            {
                var ret = new List<LibraryCredit>();
                foreach (var credit in credits)
                {
                    var libcredit = env.Library.TryGetCredit(credit, true);
                    if (libcredit != null)
                    {
                        if (removes == null || !removes.Value.Contains(libcredit.Value))
                            ret.Add(libcredit.Value);
                    }
                }
                return ret.ToShortList();
            }
            return new ShortList<LibraryCredit>();
        }

        /// <summary>
        /// Starts from the base list and drops any base genre named in adds or removes, then
        /// appends all adds at the end. Base [A, B, C] with add [B] and remove [C] gives [A, B]. A
        /// genre both added and removed stays, because adds are appended without checking removes.
        /// </summary>
        public static ShortList<LibraryGenre> CopyGenreList(LibraryMutationEnv env, string[] genres, string[] addgenres, string[] removegenres)
        {
            var basegenres = CopyGenreList(env, genres);

            // With nothing to add or remove, a new ShortList built from the base list is returned.
            if (addgenres.Length == 0 && removegenres.Length == 0)
                return new ShortList<LibraryGenre>(basegenres);

            var addgenrelist = CopyGenreList(env, addgenres);
            var removegenrelist = CopyGenreList(env, removegenres);

            var ret = new List<LibraryGenre>();

            foreach (var g in basegenres)
            {
                if (!addgenrelist.Contains(g) && !removegenrelist.Contains(g))
                    ret.Add(g);
            }

            foreach (var g in addgenrelist)
            {
                ret.Add(g);
            }

            return new ShortList<LibraryGenre>(ret);
        }

        /// <summary>
        /// Label counterpart, with the same ordering rules.
        /// </summary>
        public static ShortList<LibraryLabel> CopyLabelList(LibraryMutationEnv env, string[] labels, string[] addlabels, string[] removelabels)
        {
            var baselabels = CopyLabelList(env, labels);

            if (addlabels.Length == 0 && removelabels.Length == 0)
                return new ShortList<LibraryLabel>(baselabels);

            var addlabelslist = CopyLabelList(env, addlabels);
            var removelabelslist = CopyLabelList(env, removelabels);

            var ret = new List<LibraryLabel>();

            foreach (var l in baselabels)
            {
                if (!addlabelslist.Contains(l) && !removelabelslist.Contains(l))
                    ret.Add(l);
            }

            foreach (var l in addlabelslist)
            {
                ret.Add(l);
            }

            return new ShortList<LibraryLabel>(ret);
        }

        /// <summary>
        /// Gathers the works of each performer in list that is not banned for the profile, sorts
        /// them and returns their playable tracks. Here the default uses only each work's best
        /// performance, while the works overload defaults to all performances.
        /// </summary>
        public static IList<LibraryTrack> GetPlaybackTracksForComposers(Sooid profileid, IEnumerable<LibraryPerformer> list, bool includeallperformances = false, bool onlyclassical = false)
        {
            var works = new List<LibraryWork>();
            foreach (var work in list)
            {
                if (!work.GetIsBanned(profileid.ToProfileGuid()))
                    works.AddRange(work.Works);
            }
            works.Sort();
            return GetPlaybackTracks(profileid, works, includeallperformances, onlyclassical);
        }

        /// <summary>
        /// Takes each unbanned performer's non-hidden main albums, sorts them and returns their
        /// tracks in album order.
        /// </summary>
        public static IList<LibraryTrack> GetPlaybackTracksRequireMainAlbums(Sooid profileid, IEnumerable<LibraryPerformer> list)
        {
            var albums = new List<LibraryAlbum>();
            foreach (var performer in list)
            {
                if (!performer.GetIsBanned(profileid.ToProfileGuid()))
                    albums.AddRange(performer.MainAlbums.Where(x => !x.IsHidden));
            }
            albums.Sort();
            return GetPlaybackTracks(profileid, albums);
        }

        /// <summary>
        /// Only the ban check applies here; unlike the other overloads, hidden tracks are kept.
        /// </summary>
        public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryTrack> etracks)
        {
            var tracks = new List<LibraryTrack>();
            foreach (var track in etracks)
            {
                if (!track.GetIsBanned(profileid.ToProfileGuid()))
                {
                    tracks.Add(track);
                }
            }
            return tracks;
        }

        /// <summary>
        /// Skips tracks that are banned for the profile or hidden, keeping performance order and
        /// then track order.
        /// </summary>
        public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryPerformance> performances)
        {
            var tracks = new List<LibraryTrack>();
            foreach (var performance in performances)
            {
                foreach (var track in performance.Tracks)
                {
                    if (!track.GetIsBanned(profileid.ToProfileGuid()) && !track.IsTrackHidden)
                    {
                        tracks.Add(track);
                    }
                }
            }
            return tracks;
        }

        /// <summary>
        /// Skips banned works. With includeallperformances every performance contributes; otherwise
        /// only BestPerformance does, and a work without one contributes nothing. Tracks must be
        /// neither banned nor hidden, and with onlyclassical their album must carry a genre named
        /// exactly Classical, with subgenres not consulted.
        /// </summary>
        public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryWork> works, bool includeallperformances = true, bool onlyclassical = false)
        {
            var tracks = new List<LibraryTrack>();
            foreach (var work in works)
            {
                if (!work.GetIsBanned(profileid.ToProfileGuid()))
                {
                    if (includeallperformances)
                    {
                        foreach (var performance in work.Performances)
                        {
                            foreach (var track in performance.Tracks)
                            {
                                if (!track.GetIsBanned(profileid.ToProfileGuid()) && !track.IsTrackHidden)
                                {
                                    if (onlyclassical)
                                    {
                                        if (!track.Album.Genres.Any(x => x.Name == "Classical"))
                                            continue;
                                    }
                                    tracks.Add(track);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (work.BestPerformance != null)
                        {
                            foreach (var track in work.BestPerformance.Tracks)
                            {
                                if (!track.GetIsBanned(profileid.ToProfileGuid()) && !track.IsTrackHidden)
                                {
                                    if (onlyclassical)
                                    {
                                        if (!track.Album.Genres.Any(x => x.Name == "Classical"))
                                            continue;
                                    }
                                    tracks.Add(track);
                                }
                            }
                        }
                    }
                }
            }
            return tracks;
        }

        /// <summary>
        /// Skips banned albums, then takes TracksInOrder minus banned or hidden tracks.
        /// </summary>
        public static IList<LibraryTrack> GetPlaybackTracks(Sooid profileid, IEnumerable<LibraryAlbum> albums)
        {
            var tracks = new List<LibraryTrack>();
            foreach (var album in albums)
            {
                if (!album.GetIsBanned(profileid.ToProfileGuid()))
                {
                    foreach (LibraryTrack track in album.TracksInOrder)
                    {
                        if (!track.GetIsBanned(profileid.ToProfileGuid()) && !track.IsTrackHidden)
                            tracks.Add(track);
                    }
                }
            }
            return tracks;
        }

        /// <summary>
        /// Return the metadata object id in the message.
        /// </summary>
        public static Sooid GetMetadataObjectId(IMessage msg)
        {
            // Tests the message against six metadata types in turn and returns the first matching
            // id; any other message, or null, gives Sooid.Empty.
            var performer = msg as Eldelin.Msg.Metadata.Performer;
            if (performer != null)
            {
                return performer.PerformerId;
            }

            var album = msg as Eldelin.Msg.Metadata.Album;
            if (album != null)
            {
                return album.AlbumId;
            }

            var work = msg as Eldelin.Msg.Metadata.Work;
            if (work != null)
            {
                return work.WorkId;
            }

            var performance = msg as Eldelin.Msg.Metadata.Performance;
            if (performance != null)
            {
                return performance.PerformanceId;
            }

            var track = msg as Eldelin.Msg.Metadata.Track;
            if (track != null)
            {
                return track.TrackId;
            }

            var lyrics = msg as Eldelin.Msg.Metadata.Lyrics;
            if (lyrics != null)
            {
                return lyrics.LyricsId;
            }

            return Sooid.Empty;
        }

        /// <summary>
        /// Null, or any format outside the six listed, gives false.
        /// </summary>
        public static bool IsLossless(this FileFormat? fileformat)
        {
            if (fileformat.HasValue)
            {
                switch (fileformat.Value)
                {
                    case FileFormat.DSD:
                    case FileFormat.WAVPACK:
                    case FileFormat.ALAC:
                    case FileFormat.WAV:
                    case FileFormat.AIFF:
                    case FileFormat.FLAC:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a label from the album format when format, sample rate, bit depth and channel
        /// count are all known; otherwise it falls back to the upper-cased content source name.
        /// </summary>
        static string GetAlbumFormatDisplayString(AlbumLite album)
        {
            if (album.AlbumFormat != null)
            {
                if (album.AlbumFormat.Format.HasValue && album.AlbumFormat.SampleRate.HasValue && album.AlbumFormat.BitsPerSample.HasValue && album.AlbumFormat.Channels.HasValue)
                {
                    var sr = album.AlbumFormat.SampleRate.Value;
                    var ch = album.AlbumFormat.Channels.Value;
                    var bits = album.AlbumFormat.BitsPerSample.Value;

                    var srstring = TinyFileFormat.SampleRateToString(sr);
                    // One channel shows as MONO and two show nothing; more channels show the
                    // channel layout or, without one, the count such as "6ch".
                    var chstring = (ch == 1) ? "MONO" : ((ch == 2) ? "" : (album.AlbumFormat.ChannelLayout ?? $"{ch}ch"));
                    var fileformatstring = album.AlbumFormat.Format.Value.ToString().ToUpperInvariant();
                    // Bit depth appears only for lossless formats and never for 1-bit audio. FLAC
                    // at 24 bits in stereo gives "FLAC <rate> 24bit", with Trim removing the space
                    // left by the empty stereo part; a lossy format gives "<FORMAT> <rate>" alone.
                    var formatstring = (bits == 1 || !album.AlbumFormat.Format.IsLossless()) ? $"{fileformatstring} {srstring} {chstring}".Trim() : $"{fileformatstring} {srstring} {bits}bit {chstring}".Trim();

                    // A known MQA sample rate appends ", MQA <rate>".
                    if (album.AlbumFormat.MQASampleRate is {} mqa_sr)
                        formatstring = formatstring + $", MQA {TinyFileFormat.SampleRateToString(mqa_sr)}";

                    return formatstring;
                }
            }

            return album.ContentSource.ToString().ToUpperInvariant(); // TIDAL
        }

        /// <summary>
        /// Describes a single catalogue album: one content source, one format label and no content
        /// locations. TrackCount is known only for MetadataAlbumLite and is 0 otherwise.
        /// </summary>
        public static AlternateAlbumVersion MakeAlternateAlbumVersion(AlbumLite album)
        {
            return new AlternateAlbumVersion
            {
                Album = album,
                ContentSources = new[] { album.ContentSource },
                Formats = new[] { GetAlbumFormatDisplayString(album) },
                ContentLocations = Array.Empty<ContentLocation>(),
                TrackCount = album is MetadataAlbumLite metadataAlbumLite ? metadataAlbumLite.TrackCount.GetValueOrDefault() : 0,
            };
        }

        /// <summary>
        /// Describes a local album from its tracks: distinct content sources, one format label per
        /// distinct track Format, distinct content locations, and the stored version when database
        /// data exists.
        /// </summary>
        public static AlternateAlbumVersion MakeAlternateAlbumVersion(Library library, LibraryAlbum album)
        {
            // The TryGetValue result is not checked; Version reads album_data through ?., so a
            // null album_data leaves Version null.
            library.Database.TryGetValue(album.AlbumId, out AlbumData album_data, true);

            return new AlternateAlbumVersion
            {
                Album = album,
                TrackCount = album.Tracks.Count,
                ContentSources = (from track in album.Tracks select track.ContentSource).Distinct().ToList(),
                Formats = album.Tracks.ToLookup(x => x.Format)
                           .Select(tracks =>
                           {
                               var format = tracks.Key;
                               var ff = TinyFileFormat.GetFileFormat(format);
                               // An average bitrate is computed only for the compressed formats
                               // listed; other groups get no kbps suffix.
                               var is_compressed = ff == MusicDb.FileFormat.AAC || ff == MusicDb.FileFormat.MP3 || ff == MusicDb.FileFormat.Ogg || ff == MusicDb.FileFormat.M4AAC;
                               var total_kbps = 0;
                               var total_counted = 0;
                               if (is_compressed)
                               {
                                   foreach (var track in tracks)
                                       if (track.BitRate != null)
                                       {
                                           total_kbps += track.BitRate.Value;
                                           total_counted++;
                                       }
                               }

                               LibraryAlbumFormat album_format = album.AlbumFormat;
                               // For streaming albums every format group gets the same album-level
                               // label, regardless of its own Format.
                               if(album_format.IsStreaming)
                                   return GetAlbumFormatDisplayString(album);

                               var format_string = TinyFileFormat.ToDisplayString(format, Zalsabex.Audio.StreamChannelLayout.Original);
                               // An MQA rate replaces the bitrate suffix rather than adding to it.
                               if (album.MQASampleRate != null)
                                   return format_string + $", MQA {TinyFileFormat.SampleRateToString(album.MQASampleRate.Value)}";

                               // Integer average over tracks that report a bitrate: 320 and 256
                               // give 288kbps. Tracks without a bitrate are left out of both
                               // totals.
                               return total_counted > 0 ? format_string + $", {total_kbps / total_counted}kbps" : format_string;
                           }).ToList(),
                ContentLocations = (from track in album.Tracks select _GetContentLocation(library, track)).Where(x => x != null).Distinct().ToList(),
                Version = album_data?.Version,
            };
        }

        /// <summary>
        /// Null when the library does not know the track's storage backend or the track has no
        /// clumping path; otherwise the backend id with the directory part of the path. The caller
        /// filters nulls before Distinct.
        /// </summary>
        private static ContentLocation _GetContentLocation(Library library, LibraryTrack track)
        {
            if (library.State.Storage.GetStorageBackendById(track.StorageBackendId) == null || track.ClumpingPath == null)
                return null;
            return new ContentLocation(track.StorageBackendId, LongPath.GetDirectoryName(track.ClumpingPath));
        }

        /// <summary>
        /// Collapses a start/end pair to one recorded date when the window is narrow. A start-only
        /// pair returns start, and an end before the start gives Empty. A span of about 800 days is
        /// within the 1095-day limit, so the start is returned; a span of 1200 days gives Empty.
        /// </summary>
        public static NullDateValue GetNarrowRecordedDate(NullDateValue start, NullDateValue end)
        {
            if (!start.HasValue && !end.HasValue)
                return NullDateValue.Empty;

            if (start.HasValue && !end.HasValue)
                return start;

            if (!start.HasValue && end.HasValue)
                return start;

            // so there is a start and end
            if (end < start)
                return NullDateValue.Empty;

            // 365 * 3 is the definition of narrow recording window, any longer then it will be considered 'unknown'
            if ((end.ToDateTime() - start.ToDateTime(true)) <= TimeSpan.FromDays(365 * 3))
                return start;

            return NullDateValue.Empty;
        }

        // Par for the course is if you have an incomplete structure or if you are explicitely in original languaegs then you don't need to localize.
        public static SortEnv DefaultLocalizationSortEnv = new SortEnv
        {
            LanguagePreferences = new[] { "*" }
        };

        /// <summary>
        /// Localization needs a library, at least one language preference and a lookup with at
        /// least one entry; any gap returns false.
        /// </summary>
        public static bool ShouldLocalize(SortEnv sortEnv, LocalizedTextLookup ltl)
        {
            if (sortEnv.Library == null || sortEnv.LanguagePreferences == null || sortEnv.LanguagePreferences.Count == 0)
                return false;

            if (ltl == null || ltl.List.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Copies message localized texts into API form, and null input gives null. When
        /// linkifiedText is set, each [[id|name]] link id is rewritten to the TinySooid long of new
        /// Sooid(link); that mapping never returns null, so every id link keeps its markup. Map
        /// starts empty.
        /// </summary>
        public static LocalizedTextLookup ConvertLocalizedTextToApi(IList<Eldelin.Msg.Metadata.LocalizedText> localizedText, string type, bool linkifiedText = false)
        {
            if (localizedText == null)
                return null;

            var localizedDict = localizedText.Select(x => new Eldelin.Broker.Api.LocalizedText
            {
                Languages = x.Languages,
                Text = !linkifiedText ? x.Text : LibraryUtils.TransformLinks(x.Text, link => TinySooid.Get(new Sooid(link)).ToString()),
                IsNative = x.IsNative,
                SortKey = x.SortKey,
            }).ToList();

            return new LocalizedTextLookup
            {
                List = localizedDict,
                Map = new Dictionary<string, string>(),
                Type = type,
            };
        }

        /// <summary>
        /// TextBlob-proxy counterpart, reading the lower-case fields.
        /// </summary>
        public static LocalizedTextLookup ConvertLocalizedTextToApi(IList<Zalsabex.ServiceProxies.MetadataService2.LocalizedText> localizedText, string type, bool linkifiedText = false)
        {
            if (localizedText == null)
                return null;

            var localizedDict = localizedText.Select(x => new Eldelin.Broker.Api.LocalizedText
            {
                Languages = x.languages,
                Text = !linkifiedText ? x.text : LibraryUtils.TransformLinks(x.text, link => TinySooid.Get(new Sooid(link)).ToString()),
                IsNative = x.isNative,
                SortKey = x.sortKey
            }).ToList();

            return new LocalizedTextLookup
            {
                List = localizedDict,
                Map = new Dictionary<string, string>(),
                Type = type,
            };
        }

        /// <summary>
        /// Lower-case analytics names per playlist type; unlisted types give null.
        /// </summary>
        public static string PlaylistTypeToAnalytics(this PlaylistType type)
        {
            switch(type)
            {
                case PlaylistType.User: return "user";
                case PlaylistType.Apple: return "itunes";
                case PlaylistType.Tidal: return "tidal";
                case PlaylistType.KKBOX: return "kkbox";
                case PlaylistType.Qobuz: return "qobuz";
                case PlaylistType.File: return "file";
                case PlaylistType.Smart: return "smart";
                case PlaylistType.ZalsabexEditorial: return "zalsabex_editorial";
                default: return null;
            }
        }
    }
}
