/*
 * Extension methods that turn music library objects into the shapes used by feature views and a
 * browse service, and that gather people from album and track credits. The credit helpers share
 * one pattern: they read album credits, then each track's credits, and where a track has a
 * performance they add the composers of its work, either directly or as synthetic credits. Browse
 * conversions turn numeric source ids into strings through TinySooid. The LoadBrowser methods turn
 * callback-based metadata loads into tasks keyed by the requested sooids. Spec conversions copy
 * filter settings into browse service types, mapping enums by name and people lists to id arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using BROWSE = Zalsabex.ServiceProxies.BrowseService;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Stateless static class: every member is a static method, and none of them reads or writes
    /// shared fields.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// True when any bit of flags is set on the object, not only when all of them are. With
        /// flags A|B and DirtyFlags holding only B, the result is true. A zero flags value always
        /// gives false.
        /// </summary>
        public static bool IsDirty(this LibraryObject obj, DirtyFlag flags)
        {
            return (obj.DirtyFlags & flags) != 0;
        }
        /// <summary>
        /// Cuts s to at most n characters. A 10-character string with n of 4 becomes its first 4
        /// characters, and a 3-character string comes back unchanged. A string of exactly n
        /// characters goes through Substring and keeps all its text. s must not be null, because
        /// Length is read first.
        /// </summary>
        public static string Limit(this string s, int n)
        {
            if (s.Length < n)
                return s;
            return s.Substring(0, n);
        }
        /// <summary>
        /// Resolves the genre by name and pairs it with the image the genre gives for this library.
        /// The two overloads build the same FeaturedGenre and differ only in the parameter type
        /// they accept.
        /// </summary>
        public static FeaturedGenre GetFeaturedGenre(this Library library, GetDiscoverDataParameters p, string genre)
        {
            var g = library.GetGenre(genre);
            var image = g.GetImage(library);
            return new FeaturedGenre
            {
                Genre = g,
                Image = image,
            };
        }
        public static FeaturedGenre GetFeaturedGenre(this Library library, GetHomeDataParameters p, string genre)
        {
            var g = library.GetGenre(genre);
            var image = g.GetImage(library);
            return new FeaturedGenre
            {
                Genre = g,
                Image = image,
            };
        }
        /// <summary>
        /// Review text is included only when it exists. It is looked up in the library database by
        /// album id, stripped of links and cut to 400 characters by Limit. Review stays null when
        /// skipreview is set, when the lookup fails or when the stored data has no review.
        /// </summary>
        public static FeaturedAlbum GetFeaturedAlbum(this Library library, AlbumLite album, bool skipreview = false)
        {
            string review = null;
            var data = default(AlbumData);
            // skipreview is tested first, so the database lookup is not made at all when no review
            // is wanted.
            if (!skipreview && library.Database.TryGetValue(album.AlbumId, out data, true) && data.Review != null)
                review = data.Review.Text.StripLinks().Limit(400);
            return new FeaturedAlbum
            {
                Album = album,
                Review = review,
            };
        }
        public static FeaturedTrack GetFeaturedTrack(this Library library, TrackLite track)
        {
            return new FeaturedTrack
            {
                Track = track,
            };
        }
        /// <summary>
        /// Uses the same lookup as GetFeaturedAlbum, but fills two independent texts. Each text is
        /// stripped of links and cut to 400 characters only if it is present, so one can be null
        /// while the other is set.
        /// </summary>
        public static FeaturedPerformer GetFeaturedPerformer(this Library library, PerformerLite performer)
        {
            string biography = null;
            string classicalbiography = null;
            PerformerData data;
            if (library.Database.TryGetValue(performer.PerformerId, out data, true))
            {
                if (data.Biography != null)
                    biography = data.Biography.Text.StripLinks().Limit(400);
                if (data.ClassicalBiography != null)
                    classicalbiography = data.ClassicalBiography.Text.StripLinks().Limit(400);
            }
            return new FeaturedPerformer
            {
                Performer = performer,
                Biography = biography,
                ClassicalBiography = classicalbiography,
            };
        }
        public static FeaturedWork GetFeaturedWork(this Library library, WorkLite work)
        {
            return new FeaturedWork
            {
                Work = work,
            };
        }
        /// <summary>
        /// Takes the first non-null date in this order: original release, recording start,
        /// recording end, release. An album with only a ReleaseDate gets that date, and one with
        /// all four null gets null.
        /// </summary>
        public static NullDate DefaultDate(this AlbumLite album)
        {
            return album.OriginalReleaseDate ?? album.RecordingStartDate ?? album.RecordingEndDate ?? album.ReleaseDate;
        }
        /// <summary>
        /// Reads the raw tag multimap through MusicTags and copies the interpreted values into a
        /// FileMetadata. Track and media numbers taken from tags and from the filename are kept
        /// side by side and not merged.
        /// </summary>
        public static FileMetadata ToFileMetadata(this MultiDictionary<string, string> rawtags)
        {
            var musictags = new MusicTags(rawtags);
            return new FileMetadata
            {
                AlbumMainPerformer = musictags.AlbumArtist,
                TrackMainPerformer = musictags.Artist,
                AlbumTitle = musictags.Album,
                Title = musictags.Title,
                TrackNumber = musictags.TrackNumber,
                MediaNumber = musictags.MediaNumber,
                TrackNumberFromFilename = musictags.TrackNumberFromFilename,
                MediaNumberFromFilename = musictags.MediaNumberFromFilename,
                Date = musictags.ReleaseDate.ToNullDate(),
            };
        }

        /// <summary>
        /// Lazily yields each input genre followed by its chain of parents, emitting each distinct
        /// genre once. If Bebop and Swing both sit under Jazz, the output is Bebop, Jazz, Swing.
        /// Ancestors appear right after the first input genre that reaches them.
        /// </summary>
        public static IEnumerable<LibraryGenre> WithAncestry(this IEnumerable<LibraryGenre> genres)
        {
            var visited = new HashSet<LibraryGenre>();
            foreach (var g in genres)
            {
                // visited.Add returns false for a genre already emitted, whether as an earlier
                // input or as an ancestor, so it is not yielded a second time.
                if (visited.Add(g))
                    yield return g;
                var p = g.Parent;
                while (p != null)
                {
                    if (visited.Add(p))
                        yield return p;
                    p = p.Parent;
                }
            }
        }

        /// <summary>
        /// Collects people with production credits whose role name CreditUtil counts as notable,
        /// from album credits and then from each track's credits. Name-only performers are left
        /// out, and the set merges people who are credited both on the album and on tracks.
        /// </summary>
        public static HashSet<LibraryPerformer> GetProduction(this LibraryAlbum album)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var c in album.Credits)
                if (c.Type == CreditType.Production && Zalsabex.Metadata.Credits.CreditUtil.IsNotableProductionRole(c.Role.Name) && !c.Performer.IsNameOnly)
                    performers.Add(c.Performer);
            foreach (var track in album.Tracks)
            {
                foreach (var c in track.Credits)
                    if (c.Type == CreditType.Production && Zalsabex.Metadata.Credits.CreditUtil.IsNotableProductionRole(c.Role.Name) && !c.Performer.IsNameOnly)
                        performers.Add(c.Performer);
            }
            return performers;
        }

        /// <summary>
        /// Performance, conductor and ensemble credits count even for name-only performers. Only
        /// credits of undefined type must have a non-name-only performer to be included.
        /// </summary>
        public static HashSet<LibraryPerformer> GetPerformers(this LibraryAlbum album)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var c in album.Credits)
                if (c.Type == CreditType.Performance ||
                    c.Type == CreditType.Conductor ||
                    c.Type == CreditType.Ensemble ||
                    (c.Type == CreditType.Undefined && !c.Performer.IsNameOnly))
                    performers.Add(c.Performer);
            foreach (var t in album.Tracks)
            {
                foreach (var c in t.Credits)
                {
                    if (c.Type == CreditType.Performance ||
                        c.Type == CreditType.Conductor ||
                        c.Type == CreditType.Ensemble ||
                        (c.Type == CreditType.Undefined && !c.Performer.IsNameOnly))
                        performers.Add(c.Performer);
                }
            }
            return performers;
        }

        /// <summary>
        /// Conductor credits from the album and from each of its tracks, with name-only performers
        /// excluded.
        /// </summary>
        public static HashSet<LibraryPerformer> GetConductors(this LibraryAlbum album)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var c in album.Credits)
                if (c.Type == CreditType.Conductor && !c.Performer.IsNameOnly)
                    performers.Add(c.Performer);
            foreach (var track in album.Tracks)
            {
                foreach (var c in track.Credits)
                    if (c.Type == CreditType.Conductor && !c.Performer.IsNameOnly)
                        performers.Add(c.Performer);
            }
            return performers;
        }

        /// <summary>
        /// Composers come from composition credits on the album and its tracks, and also from the
        /// composers of each track's performed work. Both sources drop name-only entries.
        /// </summary>
        public static HashSet<LibraryPerformer> GetComposers(this LibraryAlbum album)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var c in album.Credits)
                if (c.Type == CreditType.Composition && !c.Performer.IsNameOnly)
                    performers.Add(c.Performer);
            foreach (var track in album.Tracks)
            {
                foreach (var c in track.Credits)
                    if (c.Type == CreditType.Composition && !c.Performer.IsNameOnly)
                        performers.Add(c.Performer);
                // A track with no performance adds only the composers named in its own credits.
                if (track.Performance != null)
                    foreach (var p in track.Performance.Work.Composers.Where(x => !x.IsNameOnly))
                        performers.Add(p);
            }
            return performers;
        }

        /// <summary>
        /// Track version of the album GetProduction; it reads only this track's credits.
        /// </summary>
        public static HashSet<LibraryPerformer> GetProduction(this LibraryTrack track)
        {
            var people = new HashSet<LibraryPerformer>();
            foreach (var c in track.Credits)
                if (c.Type == CreditType.Production && Zalsabex.Metadata.Credits.CreditUtil.IsNotableProductionRole(c.Role.Name) && !c.Performer.IsNameOnly)
                    people.Add(c.Performer);
            return people;
        }

        /// <summary>
        /// Uses the same credit rule as the album GetPerformers and also adds each main performer
        /// of the track's album.
        /// </summary>
        public static HashSet<LibraryPerformer> GetPerformers(this LibraryTrack track)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var c in track.Credits)
                if (c.Type == CreditType.Performance ||
                    c.Type == CreditType.Conductor ||
                    c.Type == CreditType.Ensemble ||
                    (c.Type == CreditType.Undefined && !c.Performer.IsNameOnly))
                    performers.Add(c.Performer);
            // Album main performers are added with no name-only check, so a track reports them
            // even when its own credits name nobody.
            foreach (var performer in track.Album.MainPerformers)
                performers.Add(performer);
            return performers;
        }

        public static HashSet<LibraryPerformer> GetConductors(this LibraryTrack track)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var c in track.Credits)
                if (c.Type == CreditType.Conductor && !c.Performer.IsNameOnly)
                    performers.Add(c.Performer);
            return performers;
        }

        /// <summary>
        /// Composition credits plus the non-name-only composers of the performed work, as in the
        /// album version.
        /// </summary>
        public static HashSet<LibraryPerformer> GetComposers(this LibraryTrack track)
        {
            var performers = new HashSet<LibraryPerformer>();
            foreach (var c in track.Credits)
                if (c.Type == CreditType.Composition && !c.Performer.IsNameOnly)
                    performers.Add(c.Performer);
            if (track.Performance != null)
                foreach (var p in track.Performance.Work.Composers.Where(x => !x.IsNameOnly))
                    performers.Add(p);
            return performers;
        }

        internal static TagItemKey ToTagItemKey(this MusicDb.TagItem item)
        {
            return new TagItemKey(item);
        }
        /// <summary>
        /// Every ToPersistentId and ToTinyPersistentId helper works only when the runtime object
        /// implements the matching IToPersistentId interface. For any other object it throws
        /// NotSupportedException instead of returning a default id.
        /// </summary>
        public static TinyPersistentAlbumId ToTinyPersistentId(this AlbumLite album)
        {
            var converter = album as IToPersistentId<PersistentAlbumId, TinyPersistentAlbumId>;
            if (converter != null)
                return converter.ToTinyPersistentId();
            throw new NotSupportedException();
        }
        public static PersistentAlbumId ToPersistentId(this AlbumLite album)
        {
            var converter = album as IToPersistentId<PersistentAlbumId, TinyPersistentAlbumId>;
            if (converter != null)
                return converter.ToPersistentId();
            throw new NotSupportedException();
        }
        public static TinyPersistentTrackId ToTinyPersistentId(this TrackLite track)
        {
            var converter = track as IToPersistentId<PersistentTrackId, TinyPersistentTrackId>;
            if (converter != null)
                return converter.ToTinyPersistentId();
            throw new NotSupportedException();
        }
        public static PersistentTrackId ToPersistentId(this TrackLite track)
        {
            var converter = track as IToPersistentId<PersistentTrackId, TinyPersistentTrackId>;
            if (converter != null)
                return converter.ToPersistentId();
            throw new NotSupportedException();
        }
        public static TinyPersistentWorkId ToTinyPersistentId(this WorkLite work)
        {
            var converter = work as IToPersistentId<PersistentWorkId, TinyPersistentWorkId>;
            if (converter != null)
                return converter.ToTinyPersistentId();
            throw new NotSupportedException();
        }
        public static PersistentWorkId ToPersistentId(this WorkLite work)
        {
            var converter = work as IToPersistentId<PersistentWorkId, TinyPersistentWorkId>;
            if (converter != null)
                return converter.ToPersistentId();
            throw new NotSupportedException();
        }
        public static TinyPersistentPerformerId ToTinyPersistentId(this PerformerLite performer)
        {
            var converter = performer as IToPersistentId<PersistentPerformerId, TinyPersistentPerformerId>;
            if (converter != null)
                return converter.ToTinyPersistentId();
            throw new NotSupportedException();
        }
        public static PersistentPerformerId ToPersistentId(this PerformerLite performer)
        {
            var converter = performer as IToPersistentId<PersistentPerformerId, TinyPersistentPerformerId>;
            if (converter != null)
                return converter.ToPersistentId();
            throw new NotSupportedException();
        }
        public static TinyPersistentPerformanceId ToTinyPersistentId(this PerformanceLite performance)
        {
            var converter = performance as IToPersistentId<PersistentPerformanceId, TinyPersistentPerformanceId>;
            if (converter != null)
                return converter.ToTinyPersistentId();
            throw new NotSupportedException();
        }
        public static PersistentPerformanceId ToPersistentId(this PerformanceLite performance)
        {
            var converter = performance as IToPersistentId<PersistentPerformanceId, TinyPersistentPerformanceId>;
            if (converter != null)
                return converter.ToPersistentId();
            throw new NotSupportedException();
        }

        /// <summary>
        /// Orders histogram pairs for output. Items in priorityitems come first, but only when mode
        /// is CriteriaMode.Match; then higher counts come before lower ones; then itemComparer
        /// decides, if one is given. With counts a=3, b=5, c=1, priority {c} and Match, the order
        /// is c, b, a. With any other mode it is b, a, c.
        /// </summary>
        public static DataList<HistogramItem<TItem>> Finish<TItem>(this IEnumerable<KeyValuePair<TItem, int>> items, CriteriaMode? mode = null, IEnumerable<TItem> priorityitems = null, IComparer<TItem> itemComparer = null)
        {
            // ToSet makes priority lookups cheap during sorting. A null argument leaves the set
            // null, which switches the priority key off.
            var priorityitems_set = priorityitems != null ? priorityitems.ToSet() : null;
            // OrderByDescending on a bool puts true before false. LINQ ordering is stable, so when
            // no comparer is given, equal counts keep their input order.
            var results = items.OrderByDescending(x => priorityitems_set != null && mode == CriteriaMode.Match ? priorityitems_set.Contains(x.Key) : false).ThenByDescending(x => x.Value);
            if (itemComparer != null)
                results = results.ThenBy(x => x.Key, itemComparer);
            // Each pair becomes a HistogramItem holding key and count, in the sorted order.
            return results.Select(x => new HistogramItem<TItem>(x.Key, x.Value)).ToDataList();
        }

        /// <summary>
        /// Picks up to four source ids of a track and renders each as a string: the first id of
        /// type 168, the first of type 202, the first of type 207, and one fallback id. The
        /// fallback slot takes the first id no earlier branch claimed, including a repeat of a type
        /// whose slot is already filled. Ids of types [168, 168, 202] give three strings, with the
        /// second 168 id in the fallback slot. The output follows SourceIds order, not slot order.
        /// </summary>
        static string[] GetTrackSooids(LibraryTrack track)
        {
            var sooids = new List<string>();

            var haslocalsooid = false;
            var hasupnpsooid = false;
            var hasplexsooid = false;
            var hasfallbacksooid = false;
            // Each flag marks its slot as filled, so a later id of the same type falls through to
            // the next branch.
            foreach (var sourceid in track.SourceIds)
            {
                if (!haslocalsooid && TinySooid.GetType(sourceid) == 168)
                {
                    sooids.Add(TinySooid.Get(sourceid).ToString());
                    haslocalsooid = true;
                }
                else if (!hasupnpsooid && TinySooid.GetType(sourceid) == 202)
                {
                    sooids.Add(TinySooid.Get(sourceid).ToString());
                    hasupnpsooid = true;
                }
                else if (!hasplexsooid && TinySooid.GetType(sourceid) == 207)
                {
                    sooids.Add(TinySooid.Get(sourceid).ToString());
                    hasplexsooid = true;
                }
                else if (!hasfallbacksooid)
                {
                    sooids.Add(TinySooid.Get(sourceid).ToString());
                    hasfallbacksooid = true;
                }

                // Scanning stops once all four slots are filled, because later ids could not add
                // anything.
                if (haslocalsooid && hasupnpsooid && hasplexsooid && hasfallbacksooid)
                    break;
            }
            return sooids.ToArray();
        }

        /// <summary>
        /// Album version of GetTrackSooids, with type codes 166, 200 and 205 and the same
        /// first-match and fallback rules. A non-empty SourceIds always yields at least one string,
        /// since the first id always lands in some slot.
        /// </summary>
        static string[] GetAlbumSooids(LibraryAlbum album)
        {
            var sooids = new List<string>();

            var haslocalsooid = false;
            var hasupnpsooid = false;
            var haswatchfolderssooid = false;
            var hasfallbacksooid = false;
            foreach (var sourceid in album.SourceIds)
            {
                if (!haslocalsooid && TinySooid.GetType(sourceid) == 166)
                {
                    sooids.Add(TinySooid.Get(sourceid).ToString());
                    haslocalsooid = true;
                }
                else if (!hasupnpsooid && TinySooid.GetType(sourceid) == 200)
                {
                    sooids.Add(TinySooid.Get(sourceid).ToString());
                    hasupnpsooid = true;
                }
                else if (!haswatchfolderssooid && TinySooid.GetType(sourceid) == 205)
                {
                    sooids.Add(TinySooid.Get(sourceid).ToString());
                    haswatchfolderssooid = true;
                }
                else if (!hasfallbacksooid)
                {
                    sooids.Add(TinySooid.Get(sourceid).ToString());
                    hasfallbacksooid = true;
                }

                if (haslocalsooid && hasupnpsooid && haswatchfolderssooid && hasfallbacksooid)
                    break;
            }
            return sooids.ToArray();
        }

    	/// <summary>
    	/// Emits only tracks with at least one source id, which also keeps GetTrackSooids from
    	/// returning an empty array. source is the lowercased name of the ContentSource value.
    	/// groupKey is null when no grouping function is given, and isCountable is true when no
    	/// predicate is given.
    	/// </summary>
    	public static BROWSE.LibraryItem[] ToBROWSELibraryItems(this IEnumerable<LibraryTrack> tracks, Func<LibraryTrack, string> grouping = null, Func<LibraryTrack, bool> iscountable = null)
    	{
    		return tracks
                .Where(x => x.SourceIds.Count > 0)
    			.Select(x => new BROWSE.LibraryItem
                {
    				libraryIds = GetTrackSooids(x),
    				source = x.ContentSource.ToString().ToLowerInvariant(),
                    quality = x.GetBrowserQuality(),
    				groupKey = grouping == null ? null : grouping(x),
    				isCompletePerformance = x.Performance?.IsComplete,
    				isCountable = iscountable == null || iscountable(x),
    			})
    			.ToArray();
    	}

    	/// <summary>
    	/// Albums send source, the first string from MediaSourceToStrings or null if it yields
    	/// none, and also the full list in sources. Unlike tracks, albums carry no completeness
    	/// flag.
    	/// </summary>
    	public static BROWSE.LibraryItem[] ToBROWSELibraryItems(this IEnumerable<LibraryAlbum> albums, Func<LibraryAlbum, string> grouping = null, Func<LibraryAlbum, bool> iscountable = null)
    	{
    		return albums
                .Where(x => x.SourceIds.Count > 0)
    			.Select(x => new BROWSE.LibraryItem
                {
    				libraryIds = GetAlbumSooids(x),
    				source = LibraryUtils.MediaSourceToStrings(x.ContentSource).FirstOrDefault(),
                    sources = LibraryUtils.MediaSourceToStrings(x.ContentSource),
    				quality = x.GetBrowserQuality(),
    				groupKey = grouping == null ? null : grouping(x),
    				isCountable = iscountable == null || iscountable(x),
    			})
    			.ToArray();
    	}

    	/// <summary>
    	/// Works carry a single libraryId built from their first source id rather than an array.
    	/// The Where clause guarantees that First finds an element.
    	/// </summary>
    	public static BROWSE.LibraryItem[] ToBROWSELibraryItems(this IEnumerable<LibraryWork> works, Func<LibraryWork, string> grouping = null, Func<LibraryWork, bool> iscountable = null)
    	{
    		return works
                .Where(x => x.SourceIds.Count > 0)
    			.Select(x => new BROWSE.LibraryItem
                {
    				libraryId = TinySooid.Get(x.SourceIds.First()).ToString(),
    				groupKey = grouping == null ? null : grouping(x),
    				isCountable = iscountable == null || iscountable(x),
    			})
    			.ToArray();
    	}

        /// <summary>
        /// Materialises the input once into a new list and sorts it with AlbumLiteQualityComparer.
        /// List.Sort is not stable, so albums the comparer treats as equal may come out in any
        /// order.
        /// </summary>
        public static IEnumerable<LibraryAlbum> InQualityOrder(this IEnumerable<LibraryAlbum> albums)
        {
            var list = albums.ToList();
            list.Sort(AlbumLiteQualityComparer.Instance);
            return list;
        }

        /// <summary>
        /// Adapts a callback-based bulk loader to a Task. On success it maps each source id of each
        /// loaded object to that object, then keeps only the requested sooids whose source id has a
        /// match. Sooids with no loaded object are absent from the dictionary, not mapped to null.
        /// On failure the loader's result is wrapped into the returned Result. The task completes
        /// only when cb_load calls back, and it must call back once, because a second SetResult
        /// throws.
        /// </summary>
        static Task<Result<IDictionary<Sooid, TValue>>> LoadBrowserItems<TValue>(Library library, IList<Sooid> sooids, Func<TValue, IEnumerable<long>> cb_getsourceids, Action<IEnumerable<Sooid>, ResultCallback<IList<TValue>>> cb_load)
        {
            var tcs = new TaskCompletionSource<Result<IDictionary<Sooid, TValue>>>();
            // The method returns the task immediately; the lambda runs whenever the loader reports
            // back.
            cb_load(sooids, result =>
            {
                if (result.IsSuccess)
                {
                    var dict = new Dictionary<Sooid, TValue>();
                    var sourceiddict = new Dictionary<long, TValue>();
                    foreach (var @object in result.Value)
                    {
                        foreach (var sourceid in cb_getsourceids(@object))
                            sourceiddict[sourceid] = @object;
                    }
                    // The loop runs over the requested sooids rather than the loaded objects, so
                    // the result is keyed by the caller's ids. A performer loaded with source ids
                    // 10 and 11 and requested by the sooid for 11 is stored under that sooid.
                    foreach (var sooid in sooids)
                    {
                        // TinySooid.Get turns the requested sooid back into the numeric source id
                        // that keys sourceiddict.
                        var sourceid = TinySooid.Get(sooid);
                        TValue @object;
                        if (sourceiddict.TryGetValue(sourceid, out @object))
                            dict[sooid] = @object;
                    }
                    tcs.SetResult(new Result<IDictionary<Sooid, TValue>>(dict));
                }
                else
                {
                    tcs.SetResult(new Result<IDictionary<Sooid, TValue>>(result));
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Each LoadBrowser method hands its lite loader the library's streaming context. Album and
        /// track loads also pass the library's content preferences string.
        /// </summary>
        public static Task<Result<IDictionary<Sooid, PerformerLite>>> LoadBrowserPerformers(this Library library, IList<Sooid> performersooids)
        {
            return LoadBrowserItems(library, performersooids, p => p.GetSourceIds(), (ids, cb) =>
            {
                library.State.Metadata.GetPerformerLites(ids, library.State.Metadata.StreamingContext, cb);
            });
        }
        public static Task<Result<IDictionary<Sooid, AlbumLite>>> LoadBrowserAlbums(this Library library, IList<Sooid> albumsooids)
        {
            return LoadBrowserItems(library, albumsooids, p => p.GetSourceIds(), (ids, cb) =>
            {
                library.State.Metadata.GetAlbumLites(ids, library.State.Metadata.StreamingContext, library.LibraryApi.ContentPreferencesString, cb);
            });
        }
        public static Task<Result<IDictionary<Sooid, TrackLite>>> LoadBrowserTracks(this Library library, IList<Sooid> tracksooids)
        {
            return LoadBrowserItems(library, tracksooids, p => p.GetSourceIds(), (ids, cb) =>
            {
                library.State.Metadata.GetTrackLites(ids, library.State.Metadata.StreamingContext, library.LibraryApi.ContentPreferencesString, cb);
            });
        }
        public static Task<Result<IDictionary<Sooid, WorkLite>>> LoadBrowserWorks(this Library library, IList<Sooid> worksooids)
        {
            return LoadBrowserItems(library, worksooids, p => p.GetSourceIds(), (ids, cb) =>
            {
                library.State.Metadata.GetWorkLites(ids, library.State.Metadata.StreamingContext, cb);
            });
        }

        /// <summary>
        /// Turns each performer's first source id into a sooid string. A performer with no source
        /// ids gets 0 from FirstOrDefault and is skipped. The HashSet drops duplicates, so the
        /// array can be shorter than the input and its order is not guaranteed.
        /// </summary>
        public static string[] ToBROWSE(this IList<PerformerLite> performers)
        {
            var sooids = new HashSet<string>();
            foreach (var performer in performers)
            {
                var sourceid = performer.GetSourceIds().FirstOrDefault();
                if (sourceid != 0)
                    sooids.Add(TinySooid.Get(sourceid).ToString());
            }
            return sooids.ToArray();
        }

        /// <summary>
        /// The same conversion for works: one id per work from its first source id, with zero
        /// skipped and duplicates removed.
        /// </summary>
        public static string[] ToBROWSE(this IList<WorkLite> works)
        {
            var sooids = new HashSet<string>();
            foreach (var work in works)
            {
                var sourceid = work.GetSourceIds().FirstOrDefault();
                if (sourceid != 0)
                    sooids.Add(TinySooid.Get(sourceid).ToString());
            }
            return sooids.ToArray();
        }

        /// <summary>
        /// Roles this performer holds anywhere on the album, limited to credits that
        /// FilterableCredits accepts. Synthetic composer credits from performed works count when
        /// the filter accepts them, and a role repeated across tracks appears once.
        /// </summary>
        public static HashSet<LibraryCreditRole> GetAllRoles(this LibraryAlbum album, LibraryPerformer performer)
        {
            return album.GetAllCredits().Where(x => x.Performer == performer && Zalsabex.Metadata.Credits.FilterableCredits.IsFilterableCredit(x.Type.ToString(), x.Role.Name)).Select(x => x.Role).ToSet();
        }
        /// <summary>
        /// Lazily yields the album's own credits, then for each track its credits followed by
        /// synthetic composer credits from its performed work.
        /// </summary>
        public static IEnumerable<LibraryCredit> GetAllCredits(this LibraryAlbum album)
        {
            foreach (var credit in album.Credits)
                yield return credit;
            foreach (var track in album.Tracks)
            {
                foreach (var credit in track.GetAllCredits())
                    yield return credit;
            }
        }
        /// <summary>
        /// Album credits are filtered to filterable credits before pred is tested, and so are the
        /// track credits in the second clause. The track pass that follows also adds
        /// work composers as synthetic credits.
        /// </summary>
        public static bool AnyCredit(this LibraryAlbum album, Func<LibraryCredit, bool> pred)
        {
            if (album.Credits.Where(x => Zalsabex.Metadata.Credits.FilterableCredits.IsFilterableCredit(x.Type.ToString(), x.Role.Name)).Any(x => pred(x))
                || album.Tracks.Any(track => track.Credits.Where(x => Zalsabex.Metadata.Credits.FilterableCredits.IsFilterableCredit(x.Type.ToString(), x.Role.Name)).Any(x => pred(x))))
                return true;
            if (album.Tracks.Any(x => x.AnyCredit(pred)))
                return true;
            return false;
        }
        /// <summary>
        /// Real track credits must pass the filterable check before pred sees them. The synthetic
        /// credits built for the work's composers reach pred without that check and include
        /// name-only composers.
        /// </summary>
        public static bool AnyCredit(this LibraryTrack track, Func<LibraryCredit, bool> pred)
        {
            if (track.Credits.Where(x => Zalsabex.Metadata.Credits.FilterableCredits.IsFilterableCredit(x.Type.ToString(), x.Role.Name)).Any(x => pred(x)))
                return true;
            if (track.Performance != null)
            {
                foreach (var composer in track.Performance.Work.Composers)
                    if (pred(new LibraryCredit(null, new LibraryCreditRole("Composer", CreditType.Composition), 0, composer, CreditType.Composition)))
                        return true;
            }
            return false;
        }
        public static HashSet<LibraryCreditRole> GetAllRoles(this LibraryTrack track, LibraryPerformer performer)
        {
            return track.GetAllCredits().Where(x => x.Performer == performer && Zalsabex.Metadata.Credits.FilterableCredits.IsFilterableCredit(x.Type.ToString(), x.Role.Name)).Select(x => x.Role).ToSet();
        }
        /// <summary>
        /// The synthetic composer credits are new objects on each enumeration, so two passes never
        /// hand back the same instances.
        /// </summary>
        public static IEnumerable<LibraryCredit> GetAllCredits(this LibraryTrack track)
        {
            foreach (var credit in track.Credits)
                yield return credit;
            if (track.Performance != null)
                foreach (var composer in track.Performance.Work.Composers)
                    yield return new LibraryCredit(null, new LibraryCreditRole("Composer", CreditType.Composition), 0, composer, CreditType.Composition);
        }
        /// <summary>
        /// The checks run in a fixed order, and the first match wins. One bit per sample means dsd;
        /// then any MQA sample rate means mqa; then a lossy file is lossy; then at most 48000 Hz
        /// and 16 bits is cd; anything else is high. 44100 Hz at 16 bits gives cd, 48000 Hz at 24
        /// bits gives high, and a lossy 16-bit file gives lossy.
        /// </summary>
        public static string GetBrowserQuality(this LibraryTrack track)
        {
            // BitsPerSample of 1 is tested first, so such a track is dsd whatever its MQA or
            // lossless values say.
            if (track.BitsPerSample == 1)
                return "dsd";
            if (track.MQASampleRate != null)
                return "mqa";
            if (!track.IsLossless)
                return "lossy";
            // Both limits must hold: 96000 Hz at 16 bits and 44100 Hz at 24 bits both fall through
            // to high.
            if (track.SampleRate <= 48000 && track.BitsPerSample <= 16)
                return "cd";
            return "high";
        }
        /// <summary>
        /// Applies the same ladder to the album's AlbumFormat.
        /// </summary>
        public static string GetBrowserQuality(this LibraryAlbum album)
        {
            var format = album.AlbumFormat;
            if (format.BitsPerSample == 1)
                return "dsd";
            if (format.MQASampleRate != null)
                return "mqa";
            if (!format.IsLossless)
                return "lossy";
            if (format.SampleRate <= 48000 && format.BitsPerSample <= 16)
                return "cd";
            return "high";
        }

        /// <summary>
        /// Grouping and ordering are converted by name through Utils.Parse, so each local member
        /// needs a member with the same name in the browse enum. Modes go out as lowercased enum
        /// names, sources lowercased, groups in camel case and genres by Name. People lists pass
        /// through ToBROWSE and become deduplicated sooid arrays without the entries that lack a
        /// source id.
        /// </summary>
        public static BROWSE.AlbumBrowserSpec ToBROWSE(this AlbumBrowserSpec spec)
        {
            var grouping = Utils.Parse<BROWSE.AlbumGrouping>(spec.Grouping.ToString());
            var order = Utils.Parse<BROWSE.AlbumOrdering>(spec.Ordering.ToString());
            var isascending = spec.OrderingIsAscending;
            return new BROWSE.AlbumBrowserSpec
            {
                Grouping = Utils.Parse<BROWSE.AlbumGrouping>(spec.Grouping.ToString()),
                Ordering = Utils.Parse<BROWSE.AlbumOrdering>(spec.Ordering.ToString()),
                OrderingIsAscending = spec.OrderingIsAscending,
                Filter = new BROWSE.AlbumFilterSpec
                {
                    TextFilter = spec.Filter.TextFilter,
                    RequireIsLive = spec.Filter.RequireIsLive,
                    ExcludeIsLive = spec.Filter.ExcludeIsLive,
                    RequireQualities = spec.Filter.RequireQualities.ToArray(),
                    ExcludeQualities = spec.Filter.ExcludeQualities.ToArray(),

                    RequireSources = spec.Filter.RequireSources.Select(x => x.ToString().ToLowerInvariant()).ToArray(),
                    ExcludeSources = spec.Filter.ExcludeSources.Select(x => x.ToString().ToLowerInvariant()).ToArray(),

                    RequireGroups = spec.Filter.RequireGroups.Select(x => x.PascalToCamelCase()).ToArray(),
                    ExcludeGroups = spec.Filter.ExcludeGroups.Select(x => x.PascalToCamelCase()).ToArray(),

                    GenresMode = spec.Filter.GenresMode.ToString().ToLowerInvariant(),
                    RequireGenres = spec.Filter.RequireGenres.Select(x => x.Name).ToArray(),
                    ExcludeGenres = spec.Filter.ExcludeGenres.Select(x => x.Name).ToArray(),
                    RolesMode = spec.Filter.RolesMode.ToString().ToLowerInvariant(),
                    RequireRoles = spec.Filter.RequireRoles.ToArray(),
                    ExcludeRoles = spec.Filter.ExcludeRoles.ToArray(),

                    ComposersMode = spec.Filter.ComposersMode.ToString().ToLowerInvariant(),
                    RequireComposerIds = spec.Filter.RequireComposers.ToBROWSE(),
                    ExcludeComposerIds = spec.Filter.ExcludeComposers.ToBROWSE(),
                    ConductorsMode = spec.Filter.ConductorsMode.ToString().ToLowerInvariant(),
                    RequireConductorIds = spec.Filter.RequireConductors.ToBROWSE(),
                    ExcludeConductorIds = spec.Filter.ExcludeConductors.ToBROWSE(),
                    ProducersMode = spec.Filter.ProducersMode.ToString().ToLowerInvariant(),
                    RequireProducerIds = spec.Filter.RequireProducers.ToBROWSE(),
                    ExcludeProducerIds = spec.Filter.ExcludeProducers.ToBROWSE(),
                    EnsemblesMode = spec.Filter.EnsemblesMode.ToString().ToLowerInvariant(),
                    RequireEnsembleIds = spec.Filter.RequireEnsembles.ToBROWSE(),
                    ExcludeEnsembleIds = spec.Filter.ExcludeEnsembles.ToBROWSE(),
                    PerformersMode = spec.Filter.PerformersMode.ToString().ToLowerInvariant(),
                    RequirePerformerIds = spec.Filter.RequirePerformers.ToBROWSE(),
                    ExcludePerformerIds = spec.Filter.ExcludePerformers.ToBROWSE(),

                    LabelsMode = spec.Filter.LabelsMode.ToString().ToLowerInvariant(),
                    RequireLabels = spec.Filter.RequireLabels.ToArray(),
                    ExcludeLabels = spec.Filter.ExcludeLabels.ToArray(),
                },
            };
        }
        /// <summary>
        /// Follows the album spec rules and also carries CatalogNumberingSystem. Its filter covers
        /// only text, periods, forms and instrumentations.
        /// </summary>
        public static BROWSE.WorkBrowserSpec ToBROWSE(this WorkBrowserSpec spec)
        {
            var grouping = Utils.Parse<BROWSE.WorkGrouping>(spec.Grouping.ToString());
            var order = Utils.Parse<BROWSE.WorkOrdering>(spec.Ordering.ToString());
            var isascending = spec.OrderingIsAscending;
            return new BROWSE.WorkBrowserSpec
            {
                Grouping = Utils.Parse<BROWSE.WorkGrouping>(spec.Grouping.ToString()),
                Ordering = Utils.Parse<BROWSE.WorkOrdering>(spec.Ordering.ToString()),
                OrderingIsAscending = spec.OrderingIsAscending,
                CatalogNumberingSystem = spec.CatalogNumberingSystem,
                Filter = new BROWSE.WorkFilterSpec
                {
                    TextFilter = spec.Filter.TextFilter,
                    PeriodsMode = spec.Filter.PeriodsMode.ToString().ToLowerInvariant(),
                    RequirePeriods = spec.Filter.RequirePeriods.ToArray(),
                    ExcludePeriods = spec.Filter.ExcludePeriods.ToArray(),
                    FormsMode = spec.Filter.FormsMode.ToString().ToLowerInvariant(),
                    RequireForms = spec.Filter.RequireForms.ToArray(),
                    ExcludeForms = spec.Filter.ExcludeForms.ToArray(),
                    InstrumentationsMode = spec.Filter.InstrumentationsMode.ToString().ToLowerInvariant(),
                    RequireInstrumentations = spec.Filter.RequireInstrumentations.ToArray(),
                    ExcludeInstrumentations = spec.Filter.ExcludeInstrumentations.ToArray(),
                },
            };
        }
        /// <summary>
        /// Combines the album filter fields except groups with the completeness and works filters
        /// and the period, form and instrumentation filters used for works.
        /// </summary>
        public static BROWSE.TrackBrowserSpec ToBROWSE(this TrackBrowserSpec spec)
        {
            var grouping = Utils.Parse<BROWSE.TrackGrouping>(spec.Grouping.ToString());
            var order = Utils.Parse<BROWSE.TrackOrdering>(spec.Ordering.ToString());
            var isascending = spec.OrderingIsAscending;
            return new BROWSE.TrackBrowserSpec
            {
                Grouping = Utils.Parse<BROWSE.TrackGrouping>(spec.Grouping.ToString()),
                Ordering = Utils.Parse<BROWSE.TrackOrdering>(spec.Ordering.ToString()),
                OrderingIsAscending = spec.OrderingIsAscending,
                Filter = new BROWSE.TrackFilterSpec
                {
                    TextFilter = spec.Filter.TextFilter,
                    RequireIsLive = spec.Filter.RequireIsLive,
                    ExcludeIsLive = spec.Filter.ExcludeIsLive,
                    RequireIsCompletePerformance = spec.Filter.RequireIsCompletePerformance,
                    ExcludeIsCompletePerformance = spec.Filter.ExcludeIsCompletePerformance,
                    RequireQualities = spec.Filter.RequireQualities.ToArray(),
                    ExcludeQualities = spec.Filter.ExcludeQualities.ToArray(),

                    RequireSources = spec.Filter.RequireSources.Select(x => x.ToString().ToLowerInvariant()).ToArray(),
                    ExcludeSources = spec.Filter.ExcludeSources.Select(x => x.ToString().ToLowerInvariant()).ToArray(),

                    GenresMode = spec.Filter.GenresMode.ToString().ToLowerInvariant(),
                    RequireGenres = spec.Filter.RequireGenres.Select(x => x.Name).ToArray(),
                    ExcludeGenres = spec.Filter.ExcludeGenres.Select(x => x.Name).ToArray(),
                    RolesMode = spec.Filter.RolesMode.ToString().ToLowerInvariant(),
                    RequireRoles = spec.Filter.RequireRoles.ToArray(),
                    ExcludeRoles = spec.Filter.ExcludeRoles.ToArray(),
                    ComposersMode = spec.Filter.ComposersMode.ToString().ToLowerInvariant(),
                    RequireComposerIds = spec.Filter.RequireComposers.ToBROWSE(),
                    ExcludeComposerIds = spec.Filter.ExcludeComposers.ToBROWSE(),
                    ConductorsMode = spec.Filter.ConductorsMode.ToString().ToLowerInvariant(),
                    RequireConductorIds = spec.Filter.RequireConductors.ToBROWSE(),
                    ExcludeConductorIds = spec.Filter.ExcludeConductors.ToBROWSE(),
                    ProducersMode = spec.Filter.ProducersMode.ToString().ToLowerInvariant(),
                    RequireProducerIds = spec.Filter.RequireProducers.ToBROWSE(),
                    ExcludeProducerIds = spec.Filter.ExcludeProducers.ToBROWSE(),
                    EnsemblesMode = spec.Filter.EnsemblesMode.ToString().ToLowerInvariant(),
                    RequireEnsembleIds = spec.Filter.RequireEnsembles.ToBROWSE(),
                    ExcludeEnsembleIds = spec.Filter.ExcludeEnsembles.ToBROWSE(),
                    PerformersMode = spec.Filter.PerformersMode.ToString().ToLowerInvariant(),
                    RequirePerformerIds = spec.Filter.RequirePerformers.ToBROWSE(),
                    ExcludePerformerIds = spec.Filter.ExcludePerformers.ToBROWSE(),

                    WorksMode = spec.Filter.WorksMode.ToString().ToLowerInvariant(),
                    RequireWorkIds = spec.Filter.RequireWorks.ToBROWSE(),
                    ExcludeWorkIds = spec.Filter.ExcludeWorks.ToBROWSE(),

                    LabelsMode = spec.Filter.LabelsMode.ToString().ToLowerInvariant(),
                    RequireLabels = spec.Filter.RequireLabels.ToArray(),
                    ExcludeLabels = spec.Filter.ExcludeLabels.ToArray(),

                    PeriodsMode = spec.Filter.PeriodsMode.ToString().ToLowerInvariant(),
                    RequirePeriods = spec.Filter.RequirePeriods.ToArray(),
                    ExcludePeriods = spec.Filter.ExcludePeriods.ToArray(),
                    FormsMode = spec.Filter.FormsMode.ToString().ToLowerInvariant(),
                    RequireForms = spec.Filter.RequireForms.ToArray(),
                    ExcludeForms = spec.Filter.ExcludeForms.ToArray(),
                    InstrumentationsMode = spec.Filter.InstrumentationsMode.ToString().ToLowerInvariant(),
                    RequireInstrumentations = spec.Filter.RequireInstrumentations.ToArray(),
                    ExcludeInstrumentations = spec.Filter.ExcludeInstrumentations.ToArray(),
                },
            };
        }

        /// <summary>
        /// Anything that is not a Folder counts as a file, tracks included.
        /// </summary>
        public static bool IsFolder(this FolderItem item) { return item is Folder; }
        public static bool IsTrack(this FolderItem item) { return item is TrackLite; }
        public static bool IsFile(this FolderItem item) { return !item.IsFolder(); }
        /// <summary>
        /// A non-track file is an item that is neither a Folder nor a TrackLite.
        /// </summary>
        public static bool IsNonTrackFile(this FolderItem item) { return !item.IsFolder() && !item.IsTrack(); }
        /// <summary>
        /// Each As helper sets its out value to null and returns false when the item is not of the
        /// requested type.
        /// </summary>
        public static bool AsFolder(this FolderItem item, out Folder folder) { folder = item as Folder; return folder != null; }
        public static bool AsTrack(this FolderItem item, out TrackLite track) { track = item as TrackLite; return track != null; }
        public static bool AsAuxFile(this FolderItem item, out AuxFile auxfile) { auxfile = item as AuxFile; return auxfile != null; }
        public static bool AsSkippedFile(this FolderItem item, out SkippedFileFolderItem skippedfile) { skippedfile = item as SkippedFileFolderItem; return skippedfile != null; }
    }
}
