/*
 * Turns parsed JSON replies from a drops discovery service into typed model objects. Each response
 * Parse takes a Base.JDictionary, pulls one top-level list with GetOptList, casts it to Base.JList
 * and maps every element through the matching item Parse. Item parsers then read their fields
 * through the GetOpt extension calls, and some descend into nested playback, track, user or
 * segment objects. Where a `??` fallback is written, the code uses an alternative key or a
 * default. The models are plain public fields and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.ServiceProxies.DropsDiscovery
{
    public sealed class DropCount
    {
        public string TrackId;

        public string DropTrackId;

        public int Count;

        /// <summary>
        /// Tracks the reply gives no drop track id for are treated as not drops-capable.
        /// </summary>
        public bool IsDropsCapable => DropTrackId != null;

        /// <summary>
        /// A missing dropCount reads as 0.
        /// </summary>
        public static DropCount Parse( object o ) => new DropCount
        {
            TrackId = o.GetOptString( "trackId" ),
            DropTrackId = o.GetOptString( "dropTrackId" ),
            Count = o.GetOptInt( "dropCount" ) ?? 0
        };
    }

    public sealed class DropCountsResponse
    {
        /// <summary>
        /// Starts as an empty list so that a response built without Parse still has a non-null
        /// Tracks; Parse replaces the list.
        /// </summary>
        public IList<DropCount> Tracks = new List<DropCount>();

        /// <summary>
        /// A missing "tracks" list yields an empty list, never null.
        /// </summary>
        public static DropCountsResponse Parse( Base.JDictionary jd )
            => new DropCountsResponse
            {
                Tracks = ((Base.JList)jd.GetOptList( "tracks" ))?.Select( DropCount.Parse ).ToList()
                    ?? new List<DropCount>()
            };
    }

    public sealed class DropPlayback
    {
        public string Collection;

        public string MediaTrackId;

        /// <summary>
        /// A null argument gives a null result rather than an empty object, so any Playback field
        /// filled from this method may be null and needs a check before use.
        /// </summary>
        public static DropPlayback Parse( object o )
            => o == null
                ? null
                : new DropPlayback
                {
                    Collection = o.GetOptString( "collection" ),
                    MediaTrackId = o.GetOptString( "mediaTrackId" )
                };
    }

    /// <summary>
    /// Worked example: a drop object holding both "dropId" and "id" takes Id from "dropId", and one
    /// holding only "id" takes Id from "id"; MediaTrackId and ImageUrl choose between their two
    /// keys in the same way.
    /// </summary>
    public sealed class PopularDrop
    {
        public string Id;

        public string MediaTrackId;

        public string ZalsabexTrackId;

        public string ZalsabexRecordingId;

        public string Description;

        public string ImageUrl;

        public DropPlayback Playback;

        public string PlayerToken;

        /// <summary>
        /// Each field falls back to an alternative key name when the first is absent.
        /// </summary>
        public static PopularDrop Parse( object o ) => new PopularDrop
        {
            Id = o.GetOptString( "dropId" ) ?? o.GetOptString( "id" ),
            MediaTrackId = o.GetOptString( "trackId" ) ?? o.GetOptString("mediaTrackId"),
            ZalsabexTrackId = o.GetOptString( "zalsabexTrackId" ),
            ZalsabexRecordingId = o.GetOptString( "zalsabexRecordingId" ),
            Description = o.GetOptString( "description" ),
            ImageUrl = o.GetOptString( "previewImage" ) ?? o.GetOptString( "imageUrl" ),
            Playback = DropPlayback.Parse( o.GetOptObject( "playback" ) ),
            PlayerToken = o.GetOptString( "playerToken" )
        };
    }

    public sealed class PopularDropsResponse
    {
        public IList<PopularDrop> Drops = new List<PopularDrop>();

        /// <summary>
        /// Stays null when DropsUrlExpiry.ParseExpiry gives no value for the "urlsExpire" string.
        /// </summary>
        public DateTime? UrlsExpire;

        public static PopularDropsResponse Parse( Base.JDictionary jd )
        {
            // A null list from GetOptList passes through the cast, and `?.` followed by `??` then
            // replaces it with an empty Drops list.
            var r = new PopularDropsResponse
            {
                Drops = ((Base.JList)jd.GetOptList( "drops" ))?.Select( PopularDrop.Parse ).ToList()
                    ?? new List<PopularDrop>(),
                UrlsExpire = DropsUrlExpiry.ParseExpiry( jd.GetOptString( "urlsExpire" ) )
            };
            return r;
        }
    }

    public sealed class FeedDropSegment
    {
        public double TrackStartMs;

        public double TrackEndMs;

        /// <summary>
        /// Returns null unless both bounds are present, so Segments can hold null entries.
        /// </summary>
        public static FeedDropSegment Parse( object o )
        {
            var s = o.GetOptDouble( "trackStartMs" );
            var e = o.GetOptDouble( "trackEndMs" );
            // Worked example: {"trackStartMs": 1500} with no "trackEndMs" returns null, while
            // {"trackStartMs": 1500, "trackEndMs": 4200} returns a segment holding both values.
            return s == null || e == null ? null : new FeedDropSegment { TrackStartMs = s.Value, TrackEndMs = e.Value };
        }
    }

    public sealed class FeedDrop
    {
        public string Id;

        public string ZalsabexTrackId;

        public string ImageUrl;

        public DropPlayback Playback;

        public string AacAudioUrl;

        public string TrackTitle;

        public string AlbumTitle;

        public string AlbumReleaseDate;

        public string Username;

        public string AvatarUrl;

        public IList<FeedDropSegment> Segments;

        public double? CrossfadeMs;

        /// <summary>
        /// Nested objects are read through GetOpt calls even when absent; Segments stays null when
        /// there is no segments list.
        /// </summary>
        public static FeedDrop Parse( object o )
        {
            var track = o.GetOptObject( "track" );
            // Album is read from inside track, not from the drop object itself.
            var album = track.GetOptObject( "album" );
            var user = o.GetOptObject( "user" );
            var data = o.GetOptObject( "data" );
            // Segments and CrossfadeMs come from data.music, two levels below the drop object.
            var music = data.GetOptObject( "music" );

            var f = new FeedDrop
            {
                Id = o.GetOptString( "id" ),
                ZalsabexTrackId = o.GetOptString( "zalsabexTrackId" ),
                ImageUrl = o.GetOptString( "imageUrl" ),
                Playback = DropPlayback.Parse( o.GetOptObject( "playback" ) ),
                AacAudioUrl = o.GetOptString( "aacAudioUrl" ),
                TrackTitle = track.GetOptString( "title" ),
                AlbumTitle = album.GetOptString( "title" ),
                AlbumReleaseDate = album.GetOptString( "releaseDate" ),
                Username = user.GetOptString( "username" ),
                AvatarUrl = user.GetOptString( "avatarUrl" )
            };

            // Every element goes through FeedDropSegment.Parse, so the list keeps the reply's
            // length and order, and an element lacking either bound sits there as null.
            var segs = ((Base.JList)music.GetOptList( "segments" ))?.Select( FeedDropSegment.Parse ).ToList();
            f.Segments = segs;
            // Stays null when the key is absent, unlike DropCount.Count, which defaults to 0.
            f.CrossfadeMs = music.GetOptDouble( "crossfadeMs" );
            return f;
        }
    }

    public sealed class FeedResponse
    {
        /// <summary>
        /// Starts as an empty list; Parse swaps in the mapped drops, or a new empty list when
        /// "drops" is missing.
        /// </summary>
        public IList<FeedDrop> Drops = new List<FeedDrop>();

        public static FeedResponse Parse( Base.JDictionary jd )
            => new FeedResponse
            {
                Drops = ((Base.JList)jd.GetOptList( "drops" ))?.Select( FeedDrop.Parse ).ToList()
                    ?? new List<FeedDrop>()
            };
    }
}
