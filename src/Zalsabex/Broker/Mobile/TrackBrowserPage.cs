/*
 * Builds the mobile track browser page in one of three request versions and returns it as a Page
 * whose single Builder runs asynchronously. Build picks the version, each BuildVn queries the
 * library for the profile's tracks, and the sort-key and filter-key helpers turn every track into
 * strings the mobile side receives as JSON fragments. Version 1 sends one flat item list carrying
 * all four sort keys per track. Versions 2 and 3 run four differently ordered queries in parallel
 * and send one fragment per ordering plus one shared filter fragment. Version 3 also narrows the
 * criteria from the request body and adds a query info fragment. Every query result is disposed
 * after its fragments are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public static class TrackBrowserPage
    {
        /// <summary>
        /// Dispatches on the requested version. Only BuildV3 uses body. Any version other than 1, 2
        /// or 3 (for example 0 or 4) throws InvalidOperationException.
        /// </summary>
        public static Page Build( Context cx, BrowseSettings settings, int version, JDictionary body )
        {
            if( version == 1 )
                return BuildV1(cx, settings);
            else if( version == 2 )
                return BuildV2(cx, settings);
            else if( version == 3 )
                return BuildV3(cx, settings, body);
            else
                throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Runs one query with a default TrackQueryOrdering and sends each track once, with all
        /// four sort keys attached, instead of one pre-split list per ordering.
        /// </summary>
        public static Page BuildV1( Context cx, BrowseSettings settings )
        {
            return new Page( "page.trackbrowser", new Builder[] { new Builder( async delegate()
                {
                    // Only the failure branch assigns this. The success path returns from inside
                    // the using block, so reaching the final return always yields an Abort.
                    PageItem? toAbort = null;
                    Log.WriteInfo("TrackQuery");
                    var criteria = new TrackQueryCriteria()
                    {
                        Ordering = new TrackQueryOrdering(),
                        IncludeHidden = settings.IncludeHiddenItems
                    };
                    // The cast throws InvalidCastException if cx.Api is not a Broker.Api.Broker.
                    // The same cast is repeated for every query below.
                    var query_r = await ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, criteria );
                    Log.WriteInfo("    result " + query_r.Status);
                    if( query_r.IsSuccess )
                    {
                        // The query is disposed when the block exits. Every track is copied into
                        // the JList before that, so nothing enumerates the query after disposal.
                        using( var query = query_r.Value )
                        {
                            var items = new JList();
                            // Each item holds the API form of the track id, the four composite
                            // sort keys and the three text filter keys, in that order.
                            foreach( var track in query )
                                items.Add( new JDictionary{
                                    {"trackId", track.TrackIdForMobile().TinySooidToApi() },
                                    {"sortKeys", new JDictionary{
                                        {"albumArtist", AlbumArtistSortKey(cx, settings, track) },
                                        {"albumTitle", AlbumTitleSortKey(cx, settings, track) } ,
                                        {"trackTitle", TrackTitleSortKey(cx, settings, track) } ,
                                        {"mostPlayed", MostPlayedSortKey(cx, settings, track) } ,
                                    } },
                                    {"textFilterKeys", new JList( TextFilterKeys(cx, settings, track) ) }
                                } );
                            return new Group( new[] { new Json( "page.trackbrowser.items", new JDictionary
                            {
                                { "items", items }
                            } ) } );
                        }
                    }
                    else
                    {
                        toAbort = new Abort();
                    }

                    return toAbort;
                } ) }, null );
        }


        /// <summary>
        /// Carries state between InsertValueMovieFragments calls. It is a struct and the extension
        /// takes it by ref, so the toFilterTracks assignment made inside each call persists in the
        /// caller's local.
        /// </summary>
        struct v2_temp
        {
            public IEnumerable<TrackLite>? toFilterTracks;
            public List<PageItem> fragments;
        }
        /// <summary>
        /// Produces one fragment per ordering (album artist, album title, track title, play count)
        /// plus a filter fragment keyed by track id.
        /// </summary>
        public static Page BuildV2( Context cx, BrowseSettings settings )
        {
            return new Page( "page.trackbrowser", new Builder[] { new Builder( async delegate()
                {
                    Log.WriteInfo("TrackQuery");
                    var v = new v2_temp();
                    v.fragments = new List<PageItem>();
                    v.toFilterTracks = null;
                    // These ordering preferences come from settings and are shared by all four
                    // queries. Only the Ordering kind differs per query.
                    var ordering = new TrackQueryOrdering
                    {
                        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
                        OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
                        AlbumDatePreference = settings.OrderAlbumsByDate
                    };
                    var criteria = new TrackQueryCriteria
                    {
                        Ordering = ordering,
                        IncludeHidden = settings.IncludeHiddenItems,
                        UiLanguage = settings.UiLanguage,
                        LanguagePreferences = settings.LocalizationLanguages
                    };

                    // These are declared outside the try so the finally block can dispose
                    // whichever queries succeeded.
                    Result<Query<TrackLite>>? albumArtistResult = null;
                    Result<Query<TrackLite>>? albumTitleResult = null;
                    Result<Query<TrackLite>>? trackTitleResult = null;
                    Result<Query<TrackLite>>? mostPlayedResult = null;

                    try {
                        // Each query works on its own clone of the criteria before its ordering
                        // kind is set.
                        var albumArtistCritera = criteria.Clone();
                        albumArtistCritera.Ordering.Ordering = TrackOrdering.AlbumPerformedBy;
                        var albumArtistTask = ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, albumArtistCritera );

                        var albumTitleCriteria = criteria.Clone();
                        albumTitleCriteria.Ordering.Ordering = TrackOrdering.AlbumTitle;
                        var albumTitleTask = ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, albumTitleCriteria );

                        var trackTitleCriteria = criteria.Clone();
                        trackTitleCriteria.Ordering.Ordering = TrackOrdering.TrackTitle;
                        var trackTitleTask = ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, trackTitleCriteria );

                        var mostPlayedCriteria = criteria.Clone();
                        mostPlayedCriteria.Ordering.Ordering = TrackOrdering.PlayCount;
                        var mostPlayedTask = ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, mostPlayedCriteria );

                        // All four queries run concurrently. Reading .Result afterwards does not
                        // block, because WhenAll has already completed every task.
                        await Task.WhenAll(new Task<Result<Query<TrackLite>>>[] { albumArtistTask, albumTitleTask, trackTitleTask, mostPlayedTask });
                        albumArtistResult = albumArtistTask.Result;
                        albumTitleResult = albumTitleTask.Result;
                        trackTitleResult = trackTitleTask.Result;
                        mostPlayedResult = mostPlayedTask.Result;


                        // Album Artist
                        if(albumArtistResult.IsSuccess)
                        {
                            var query = albumArtistResult.Value;
                            // The first successful ordering also supplies the track list used
                            // later for the filter fragment.
                            v.InsertValueMovieFragments(query, (track) => AlbumArtistSortKey( cx, settings, track), "page.trackbrowser.items.sorted.album_artist", IndexMode.Alpha);
                        }

                        // Album Title
                        if(albumTitleResult.IsSuccess)
                        {
                            var query = albumTitleResult.Value;
                            v.InsertValueMovieFragments(query, (track) => AlbumTitleSortKey( cx, settings, track), "page.trackbrowser.items.sorted.album_title", IndexMode.Alpha);
                        }

                        // Track Title
                        if(trackTitleResult.IsSuccess)
                        {
                            var query = trackTitleResult.Value;
                            v.InsertValueMovieFragments(query, (track) => TrackTitleSortKey( cx, settings, track), "page.trackbrowser.items.sorted.track_title", IndexMode.Alpha);
                        }

                        // Most Played
                        if(mostPlayedResult.IsSuccess)
                        {
                            var query = mostPlayedResult.Value;
                            // Play-count keys use IndexMode.None, while the three title and artist
                            // orderings use IndexMode.Alpha.
                            v.InsertValueMovieFragments(query, (track) => MostPlayedSortKey( cx, settings, track), "page.trackbrowser.items.sorted.most_played", IndexMode.None);
                        }


                        // Null here means none of the four queries succeeded, so the page aborts.
                        // If at least one succeeded, the group holds only the fragments for the
                        // orderings that did.
                        if( v.toFilterTracks != null )
                        {
                            JDictionary filterByAlbumIds = new JDictionary();
                            // The filter dictionary is keyed by the API form of the track id and
                            // maps to that track's three filter keys. A repeated id overwrites the
                            // earlier entry. It is built inside the try, before the finally
                            // disposes the query being enumerated.
                            foreach( var track in v.toFilterTracks )
                                filterByAlbumIds[ track.TrackIdForMobile().TinySooidToApi() ] = new JList( TextFilterKeys(cx, settings, track)  );
                            v.fragments.Add( new Json( "page.trackbrowser.items.filter", filterByAlbumIds ) );
                            return new Group( v.fragments );
                        }
                        else
                        {
                            return new Abort();
                        }
                    } finally {
                        // Dispose queries if they were successful
                        if(albumArtistResult != null && albumArtistResult.IsSuccess)
                            albumArtistResult.Value.Dispose();
                        if(albumTitleResult != null && albumTitleResult.IsSuccess)
                            albumTitleResult.Value.Dispose();
                        if(trackTitleResult != null && trackTitleResult.IsSuccess)
                            trackTitleResult.Value.Dispose();
                        if(mostPlayedResult != null && mostPlayedResult.IsSuccess)
                            mostPlayedResult.Value.Dispose();

                    }
                } ) }, null );
        }

        /// <summary>
        /// Same role as v2_temp, but for InsertKeyMovieFragments in BuildV3.
        /// </summary>
        struct v3_temp
        {
            public IEnumerable<TrackLite>? toFilterTracks;
            public List<PageItem> fragments;
        }
        /// <summary>
        /// Same flow as BuildV2, plus optional focus criteria from the request body and a fifth,
        /// concurrent query info request.
        /// </summary>
        public static Page BuildV3( Context cx, BrowseSettings settings, JDictionary body )
        {
            return new Page( "page.trackbrowser", new Builder[] { new Builder( async delegate()
                {
                    Log.WriteInfo("TrackQuery V3 with focus support");
                    var v = new v3_temp();
                    v.fragments = new List<PageItem>();
                    v.toFilterTracks = null;

                    var ordering = new TrackQueryOrdering
                    {
                        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
                        OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
                        AlbumDatePreference = settings.OrderAlbumsByDate
                    };
                    var baseCriteria = new TrackQueryCriteria
                    {
                        Ordering = ordering,
                        IncludeHidden = settings.IncludeHiddenItems,
                        UiLanguage = settings.UiLanguage,
                        LanguagePreferences = settings.LocalizationLanguages
                    };

                    // Extract focus criteria if present
                    if( body.ContainsKey( "focusCriteria" ) )
                    {
                        // A focusCriteria value that is not a JDictionary is ignored, and the
                        // query then runs unfocused.
                        var focusCriteriaJson = body[ "focusCriteria" ] as JDictionary;
                        if( focusCriteriaJson != null )
                        {
                            // This fills baseCriteria before any clone is taken, so the focus
                            // applies equally to all five requests below.
                            await TrackQueryCriteriaHelpers.PopulateFromDictionary(focusCriteriaJson, baseCriteria, cx);
                        }
                    }

                    Result<Query<TrackLite>>? albumArtistResult = null;
                    Result<Query<TrackLite>>? albumTitleResult = null;
                    Result<Query<TrackLite>>? trackTitleResult = null;
                    Result<Query<TrackLite>>? mostPlayedResult = null;
                    // This holds a different result type from the four track queries but is
                    // disposed the same way in the finally block.
                    Result<TrackQueryInfo>? trackQueryInfoResult = null;

                    try {
                        var albumArtistCriteria = baseCriteria.Clone();
                        albumArtistCriteria.Ordering.Ordering = TrackOrdering.AlbumPerformedBy;
                        var albumArtistTask = ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, albumArtistCriteria );

                        var albumTitleCriteria = baseCriteria.Clone();
                        albumTitleCriteria.Ordering.Ordering = TrackOrdering.AlbumTitle;
                        var albumTitleTask = ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, albumTitleCriteria );

                        var trackTitleCriteria = baseCriteria.Clone();
                        trackTitleCriteria.Ordering.Ordering = TrackOrdering.TrackTitle;
                        var trackTitleTask = ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, trackTitleCriteria );

                        var mostPlayedCriteria = baseCriteria.Clone();
                        mostPlayedCriteria.Ordering.Ordering = TrackOrdering.PlayCount;
                        var mostPlayedTask = ((Broker.Api.Broker)cx.Api).Library.TrackQuery( cx.Profile.ProfileId, mostPlayedCriteria );

                        var trackQueryInfoCriteria = baseCriteria.Clone();
                        // The info request gets a clone with no ordering kind set, since it
                        // returns a summary rather than ordered tracks.
                        var trackQueryInfoTask = ((Broker.Api.Broker)cx.Api).Library.GetTrackQueryInfo( cx.Profile.ProfileId, trackQueryInfoCriteria );

                        // A non-generic Task array is used here because the five tasks have two
                        // different result types.
                        await Task.WhenAll(new Task[] { albumArtistTask, albumTitleTask, trackTitleTask, mostPlayedTask, trackQueryInfoTask });
                        albumArtistResult = albumArtistTask.Result;
                        albumTitleResult = albumTitleTask.Result;
                        trackTitleResult = trackTitleTask.Result;
                        mostPlayedResult = mostPlayedTask.Result;
                        trackQueryInfoResult = trackQueryInfoTask.Result;



                        // Album Artist
                        if(albumArtistResult.IsSuccess)
                        {
                            var query = albumArtistResult.Value;
                            v.InsertKeyMovieFragments(query, (track) => AlbumArtistSortKey( cx, settings, track), "page.trackbrowser.items.sorted.album_artist", IndexMode.Alpha);
                        }

                        // Album Title
                        if(albumTitleResult.IsSuccess)
                        {
                            var query = albumTitleResult.Value;
                            v.InsertKeyMovieFragments(query, (track) => AlbumTitleSortKey( cx, settings, track), "page.trackbrowser.items.sorted.album_title", IndexMode.Alpha);
                        }

                        // Track Title
                        if(trackTitleResult.IsSuccess)
                        {
                            var query = trackTitleResult.Value;
                            v.InsertKeyMovieFragments(query, (track) => TrackTitleSortKey( cx, settings, track), "page.trackbrowser.items.sorted.track_title", IndexMode.Alpha);
                        }

                        // Most Played
                        if(mostPlayedResult.IsSuccess)
                        {
                            var query = mostPlayedResult.Value;
                            v.InsertKeyMovieFragments(query, (track) => MostPlayedSortKey( cx, settings, track), "page.trackbrowser.items.sorted.most_played", IndexMode.None);
                        }

                        // Track Query Info
                        if(trackQueryInfoResult.IsSuccess)
                        {
                            // The info fragment is optional. A failed info request drops only this
                            // fragment and does not abort the page.
                            var infoJson = trackQueryInfoResult.Value.ToJson(cx, settings);
                            v.fragments.Add( new Json( "page.trackbrowser.focus_query_info", infoJson ) );
                        }

                        // As in BuildV2, Abort is returned only when all four track queries
                        // failed, whatever the info request returned.
                        if( v.toFilterTracks != null )
                        {
                            JDictionary filterByTrackIds = new JDictionary();
                            foreach( var track in v.toFilterTracks )
                                filterByTrackIds[ track.TrackIdForMobile().TinySooidToApi() ] = new JList( TextFilterKeys(cx, settings, track)  );
                            v.fragments.Add( new Json( "page.trackbrowser.items.filter", filterByTrackIds ) );
                            return new Group( v.fragments );
                        }
                        else
                        {
                            return new Abort();
                        }
                    } finally {
                        // Dispose queries if they were successful
                        if(albumArtistResult != null && albumArtistResult.IsSuccess)
                            albumArtistResult.Value.Dispose();
                        if(albumTitleResult != null && albumTitleResult.IsSuccess)
                            albumTitleResult.Value.Dispose();
                        if(trackTitleResult != null && trackTitleResult.IsSuccess)
                            trackTitleResult.Value.Dispose();
                        if(mostPlayedResult != null && mostPlayedResult.IsSuccess)
                            mostPlayedResult.Value.Dispose();
                        // The info result is disposable too and is released alongside the four
                        // track queries.
                        if(trackQueryInfoResult != null && trackQueryInfoResult.IsSuccess)
                            trackQueryInfoResult.Value.Dispose();

                    }
                } ) }, null );
        }

        static Logger Log = new Logger( "mobile/page/trackbrowser", "roonmobiledebug", null, null, null, false );

        /// <summary>
        /// When the setting is on and the album is marked various artists, the album's title key
        /// replaces its performer key, so such albums sort by title among artists.
        /// </summary>
        static string? GetPerformedBySortKey( Context cx, BrowseSettings settings, AlbumLite album )
        {
                if (settings.OrderVariousArtistsAlbumsByAlbumTitle && album.IsVariousArtists )
                    return album.AlbumSortKeyForMobile(cx, settings);
                else
                    return album.AlbumPerformedBySortKeyForMobile(cx, settings);
        }
        /// <summary>
        /// Joins four parts with tabs: the performer-or-title key, the performed-by key, a
        /// disc/track number and the track id. For example, disc 2, track 5 gives 2*1000+5 = 2005.
        /// A null key part concatenates as an empty string.
        /// </summary>
        static string? FallbackSortKey( Context cx, BrowseSettings settings, TrackLite track )
        {
            var trackOrderingKey = (track.MediaNumber * 1000 + track.TrackNumber);
            var ret = GetPerformedBySortKey(cx, settings, track.Album) + "\t"
                    + track.Album.AlbumPerformedBySortKeyForMobile(cx, settings) + "\t"
                    + trackOrderingKey + "\t"
                    + track.TrackIdForMobile();
            return ret;
        }
        /// <summary>
        /// The play count becomes the text before the newline, for example 12 gives "12\n" followed
        /// by the fallback key. A count of 0 gives an empty prefix, so the key starts with '\n' and
        /// the track goes to the fallback list.
        /// </summary>
        static string? MostPlayedSortKey( Context cx, BrowseSettings settings, TrackLite track )
        {
            var play_count = track.PlayInfo[cx.Profile].PlayCount;
            return (play_count == 0 ? "" : play_count.ToString())
                  + "\n"
                  + FallbackSortKey(cx, settings, track);
        }
        /// <summary>
        /// The album title key comes before the newline. If that key is null or empty, the result
        /// starts with '\n' and the track lands in the fallback list.
        /// </summary>
        static string? AlbumTitleSortKey( Context cx, BrowseSettings settings, TrackLite track )
        {
            return track.Album.AlbumSortKeyForMobile(cx, settings)
                        + "\n"
                        + FallbackSortKey(cx, settings, track);
        }
        /// <summary>
        /// Uses the same performer-or-title choice as the first part of FallbackSortKey, placed
        /// before the newline as the primary key.
        /// </summary>
        static string? AlbumArtistSortKey( Context cx, BrowseSettings settings, TrackLite track )
        {
            return GetPerformedBySortKey(cx, settings, track.Album) + "\n"
                  + FallbackSortKey(cx, settings, track);
        }
        /// <summary>
        /// The track's own sort key is the primary part. As with the other key builders, an empty
        /// primary part routes the track to the fallback list.
        /// </summary>
        static string? TrackTitleSortKey( Context cx, BrowseSettings settings, TrackLite track )
        {
            return track.SortKey
                  + "\n"
                  + FallbackSortKey(cx, settings, track);
        }
        static string? GetAlbumFilterKey( Context cx, BrowseSettings settings, AlbumLite album )
        {
           return album.AlbumFilterKeyForMobile(cx, settings);
        }
        static string? GetAlbumPerformedByFilterKey( Context cx, BrowseSettings settings, AlbumLite album )
        {
            return album.AlbumPerformedByFilterKeyForMobile(cx, settings);
        }
        /// <summary>
        /// Always returns three keys, in this order: the album's filter key, the album's
        /// performed-by filter key and the track's filter key. Both versions 1 and 2/3 send them as
        /// a JList.
        /// </summary>
        static string[] TextFilterKeys( Context cx, BrowseSettings settings, TrackLite track )
        {
            return new string[] { GetAlbumFilterKey(cx, settings, track.Album), GetAlbumPerformedByFilterKey(cx, settings, track.Album), track.FilterKey };
        }

        /// <summary>
        /// Splits each track's composite key at the first '\n'. A key starting with '\n' goes to
        /// fallbackSort, and any other key goes to primarySort. Track order follows the query's own
        /// enumeration order, because nothing is re-sorted here.
        /// </summary>
        static void InsertValueMovieFragments( this ref v2_temp temp, IEnumerable<TrackLite> tracks, Func<TrackLite, string?> cb_sortkey, string fragmentType, IndexMode indexmode)
        {
            // Only the first call's tracks are kept, because each ordering returns the same track
            // set. That query must stay undisposed until the filter fragment is built.
            if(temp.toFilterTracks == null )
                temp.toFilterTracks = tracks;

            var primarySort = new List<(string, string, string)>();
            var fallbackSort = new List<(string, string, string)>();
            foreach(var track in tracks)
            {
                var trackId = track.TrackIdForMobile().TinySooidToApi();
                // The null-forgiving operator holds for every shown key builder, because C# string
                // concatenation never yields null.
                var sortKey = cb_sortkey(track)!;
                // Every key builder above inserts '\n', so IndexOf never returns -1 and the range
                // slice below stays valid.
                var filterPosition = sortKey.IndexOf('\n');
                if(filterPosition == 0)
                    fallbackSort.Add((trackId, sortKey[1..], sortKey));
                else
                    primarySort.Add((trackId, sortKey[..(filterPosition)], sortKey));
            }
            // The indexes are built over the full composite keys, primary tracks first. The
            // descending index reverses only the primary part and leaves the fallback part at the
            // end. For example, primary keys A, B and fallback key C give an ascending order of A,
            // B, C and a descending order of B, A, C.
            var temporaryObject = new JDictionary {
                { "primarySort", primarySort.Select(x => x.Item1).AsJList() },
                { "fallbackSort", fallbackSort.Select(x => x.Item1).AsJList() },
                { "ascendingIndex", IndexHelper.MakeIndex(primarySort.Select(x => x.Item3).Concat(fallbackSort.Select(x => x.Item3)), indexmode ) },
                { "descendingIndex", IndexHelper.MakeIndex( primarySort.Select( x => x.Item3 ).Reverse().Concat(fallbackSort.Select( x => x.Item3 )), indexmode ) }
            };
            // Each call appends exactly one fragment, so the fragment order matches the order of
            // successful orderings in the caller.
            temp.fragments.Add( new Json( fragmentType, temporaryObject ) );
        }

        /// <summary>
        /// Identical logic to InsertValueMovieFragments, but it operates on v3_temp for BuildV3. A
        /// change to the splitting or indexing has to be made in both methods.
        /// </summary>
        static void InsertKeyMovieFragments( this ref v3_temp temp, IEnumerable<TrackLite> tracks, Func<TrackLite, string?> cb_sortkey, string fragmentType, IndexMode indexmode)
        {
            // As in version 2, the first successful ordering's tracks feed the filter fragment,
            // which is built before the finally block disposes them.
            if(temp.toFilterTracks == null )
                temp.toFilterTracks = tracks;

            var primarySort = new List<(string, string, string)>();
            var fallbackSort = new List<(string, string, string)>();
            foreach(var track in tracks)
            {
                var trackId = track.TrackIdForMobile().TinySooidToApi();
                var sortKey = cb_sortkey(track)!;
                // The shown key builders always contain '\n', so this is never -1. Position 0
                // means an empty primary part, such as a zero play count.
                var filterPosition = sortKey.IndexOf('\n');
                if(filterPosition == 0)
                    fallbackSort.Add((trackId, sortKey[1..], sortKey));
                else
                    primarySort.Add((trackId, sortKey[..(filterPosition)], sortKey));
            }
            // The same primary and fallback id lists and the same two indexes as version 2. The
            // descending index still keeps fallback tracks last.
            var temporaryObject = new JDictionary {
                { "primarySort", primarySort.Select(x => x.Item1).AsJList() },
                { "fallbackSort", fallbackSort.Select(x => x.Item1).AsJList() },
                { "ascendingIndex", IndexHelper.MakeIndex(primarySort.Select(x => x.Item3).Concat(fallbackSort.Select(x => x.Item3)), indexmode ) },
                { "descendingIndex", IndexHelper.MakeIndex( primarySort.Select( x => x.Item3 ).Reverse().Concat(fallbackSort.Select( x => x.Item3 )), indexmode ) }
            };
            temp.fragments.Add( new Json( fragmentType, temporaryObject ) );
        }
    }


}
