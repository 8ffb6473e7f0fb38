/*
 * Turns decoded JSON replies from the KKBox service into typed models. Each model has a static
 * Parse that takes a decoded value and reads its keys. Ids are read with GetString, and the other
 * fields use the GetOpt readers. Nested objects are passed to the Parse of their own type: Track
 * leads to Album, then Artist, and Playlist leads to a PartialList<Track> and a User.
 * PartialList.Parse returns a function rather than a result, so any item parser can be wrapped and
 * handed on as a single Func<object, T>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.KKBox
{
    /// <summary>
    /// The result is delivered through the callback rather than returned.
    /// </summary>
    public interface IKKBoxTokenRefreshHelper
    {
        void RefreshToken(ResultCallback<string> cb_result);
    }

    /// <summary>
    /// Stream qualities, lowest first, so a higher quality compares greater.
    /// </summary>
    public enum SoundQuality
    {
        /// <summary>
        /// NONE is the enum's zero value, so a SoundQuality that was never assigned holds it.
        /// </summary>
        NONE,
        HIGH,
        CD,
        /// <summary>
        /// Comparisons between qualities rest on the implicit values 0 to 3, so reordering these
        /// members changes every comparison.
        /// </summary>
        LOSSLESS,
    }

    #region PartialList

    /// <summary>
    /// One page of a list reply: {"data": [...], "paging": {"offset", "limit", ...}, "summary": {"total"}}.
    /// The empty "{}" that stands for an empty list gives no items and a total of 0.
    /// </summary>
    public class PartialList<T>
    {
        /// <summary>
        /// After Parse this is never null: a missing list gives a new empty list.
        /// </summary>
        public IList<T> Items { get; set; }
        /// <summary>
        /// Taken from paging.offset, and 0 when the page has no paging object.
        /// </summary>
        public int Offset { get; set; }
        public int TotalCount { get; set; }
        /// <summary>
        /// Holds the whole reply o, not just the page, so a search reply keeps its other containers
        /// here too.
        /// </summary>
        public JDictionary OriginalJson { get; set; }

        /// <summary>
        /// itemskey names the list (default "data"); containerkey, when given, names the object
        /// that holds the page, as in {"tracks": {"data", "paging", "summary"}} of a search reply.
        /// </summary>
        public static Func<object, PartialList<T>> Parse(Func<object, T> parse_item, string itemskey = null, string containerkey = null) => o =>
        {
            // If containerkey names an object the reply lacks, page is null, and the result is no
            // items, offset 0 and a total of 0.
            var page = containerkey != null ? o.GetOptObject(containerkey) : o;
            // An explicit itemskey such as "subcategories" or "playlists" replaces the default
            // "data".
            var items = page?.GetOptList(itemskey ?? "data");
            var pl = new PartialList<T>
            {
                Items = items != null ? items.GetList<T>(parse_item) : new List<T>(),
                Offset = page?.GetOptObject("paging")?.GetOptInt("offset") ?? 0,
                OriginalJson = o.ToJDictionary(),
            };
            // A reply without a summary counts what it carries.
            pl.TotalCount = page?.GetOptObject("summary")?.GetOptInt("total") ?? pl.Items.Count;
            return pl;
        };
    }

    #endregion

    public class Image
    {
        public string Url { get; set; }
        /// <summary>
        /// Width and Height are nullable, so a missing size stays distinct from 0.
        /// </summary>
        public int? Width { get; set; }
        public int? Height { get; set; }

        public static Image Parse(object o) => new Image
        {
            Url = o.GetOptString("url"),
            Width = o.GetOptInt("width"),
            Height = o.GetOptInt("height"),
        };

        /// <summary>
        /// Whenever GetOptList yields null this returns a new empty list, so Images on every model
        /// built here is non-null.
        /// </summary>
        internal static IList<Image> ParseList(object o, string key) => o.GetOptList(key)?.GetList<Image>(Parse) ?? new List<Image>();
    }

    public class Artist
    {
        public string ArtistId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public IList<Image> Images { get; set; }

        public static Artist Parse(object o) => new Artist
        {
            ArtistId = o.GetString("id"),
            Name = o.GetOptString("name"),
            Url = o.GetOptString("url"),
            Images = Image.ParseList(o, "images"),
        };
    }

    public class Album
    {
        public string AlbumId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Nullable, so a reply without the flag can stay distinct from false.
        /// </summary>
        public bool? Explicitness { get; set; }
        /// <summary>
        /// Unlike Images there is no empty-list fallback here, so this can be null.
        /// </summary>
        public IList<string> AvailableTerritories { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public IList<Image> Images { get; set; }
        /// <summary>
        /// Parsed with Artist.Parse when present, and an id-less artist object goes through the
        /// same GetString read as a top-level one.
        /// </summary>
        public Artist Artist { get; set; }

        public static Album Parse(object o) => new Album
        {
            AlbumId = o.GetString("id"),
            Name = o.GetOptString("name"),
            Url = o.GetOptString("url"),
            Explicitness = o.GetOptBool("explicitness"),
            AvailableTerritories = o.GetOptList("available_territories")?.CoerceToStringList(),
            ReleaseDate = o.GetOptYYYYMMDDDateTime("release_date"),
            Images = Image.ParseList(o, "images"),
            Artist = o.GetOptObject("artist", Artist.Parse),
        };
    }

    public class Track
    {
        public string TrackId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public long? Duration { get; set; }
        public string Isrc { get; set; }
        public string Url { get; set; }
        public int? TrackNumber { get; set; }
        public bool? Explicitness { get; set; }
        public IList<string> AvailableTerritories { get; set; }
        /// <summary>
        /// Filled through Album.Parse, so a track can carry an album and that album's artist in one
        /// reply.
        /// </summary>
        public Album Album { get; set; }

        public static Track Parse(object o) => new Track
        {
            TrackId = o.GetString("id"),
            Name = o.GetOptString("name"),
            Duration = o.GetOptLong("duration"),
            Isrc = o.GetOptString("isrc"),
            Url = o.GetOptString("url"),
            TrackNumber = o.GetOptInt("track_number"),
            Explicitness = o.GetOptBool("explicitness"),
            AvailableTerritories = o.GetOptList("available_territories")?.CoerceToStringList(),
            Album = o.GetOptObject("album", Album.Parse),
        };
    }

    public class User
    {
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public IList<Image> Images { get; set; }

        public static User Parse(object o) => new User
        {
            UserId = o.GetString("id"),
            Name = o.GetOptString("name"),
            Description = o.GetOptString("description"),
            Url = o.GetOptString("url"),
            Images = Image.ParseList(o, "images"),
        };
    }

    public class Playlist
    {
        public string PlaylistId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public IList<Image> Images { get; set; }
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Null for the service's own (editorial) playlists.
        /// </summary>
        public User Owner { get; set; }
        /// <summary>
        /// Comes from the tracks page's TotalCount, or 0 when there is no tracks object. A tracks
        /// page with 3 items and no summary gives 3, because PartialList falls back to counting
        /// items.
        /// </summary>
        public int NumberOfTracks { get; set; }
        /// <summary>
        /// Null when the reply has no tracks object, while NumberOfTracks is 0 then.
        /// </summary>
        public PartialList<Track> Tracks { get; set; }
        public JDictionary OriginalJson { get; set; }

        public static Playlist Parse(object o)
        {
            // Parsed once up front because both NumberOfTracks and Tracks are filled from it.
            var tracks = o.GetOptObject("tracks", PartialList<Track>.Parse(Track.Parse));
            return new Playlist
            {
                PlaylistId = o.GetString("id"),
                Title = o.GetOptString("title"),
                Description = o.GetOptString("description"),
                Url = o.GetOptString("url"),
                Images = Image.ParseList(o, "images"),
                UpdatedAt = o.GetOptDateTime("updated_at"),
                Owner = o.GetOptObject("owner", User.Parse),
                NumberOfTracks = tracks?.TotalCount ?? 0,
                Tracks = tracks,
                OriginalJson = o.ToJDictionary(),
            };
        }

        /// <summary>
        /// Writable only by its owner; the service's own playlists (no owner) are read-only.
        /// </summary>
        public bool GetIsReadOnly(string userid)
        {
            // For example, Owner.UserId "u1" with userid "u1" gives false, and any other userid
            // gives true.
            return Owner == null || Owner.UserId != userid;
        }
    }

    public class Category
    {
        public string CategoryId { get; set; }
        public string Title { get; set; }
        public IList<Image> Images { get; set; }

        public static Category Parse(object o) => new Category
        {
            CategoryId = o.GetString("id"),
            Title = o.GetOptString("title"),
            Images = Image.ParseList(o, "images"),
        };
    }

    /// <summary>
    /// The base has no Parse of its own. Each subclass reads the shared id, name and images itself.
    /// </summary>
    public class Station
    {
        public string StationId { get; set; }
        public string Name { get; set; }
        public IList<Image> Images { get; set; }
    }

    public class GenreStation : Station
    {
        /// <summary>
        /// A plain string from the reply, not a parsed Category object.
        /// </summary>
        public string Category { get; set; }

        public static GenreStation Parse(object o) => new GenreStation
        {
            StationId = o.GetString("id"),
            Name = o.GetOptString("name"),
            Images = Image.ParseList(o, "images"),
            Category = o.GetOptString("category"),
        };
    }

    public class MoodStation : Station
    {
        public static MoodStation Parse(object o) => new MoodStation
        {
            StationId = o.GetString("id"),
            Name = o.GetOptString("name"),
            Images = Image.ParseList(o, "images"),
        };
    }

    /// <summary>
    /// The account host's tokeninfo reply. ToJson writes the keys Parse reads, so a stored copy
    /// parses back.
    /// </summary>
    public class TokenInfo
    {
        public string Subject { get; set; }
        public string Username { get; set; }
        public string Territory { get; set; }
        public string AccountStatus { get; set; }
        public IList<string> SubscriptionService { get; set; }
        /// <summary>
        /// Not nullable: a reply without "exp" gives DateTime.MinValue.
        /// </summary>
        public DateTime Expires { get; set; }

        /// <summary>
        /// A null input returns null instead of a TokenInfo with empty fields.
        /// </summary>
        public static TokenInfo Parse(object o) => o == null ? null : new TokenInfo
        {
            Subject = o.GetOptString("sub"),
            Username = o.GetOptString("username"),
            Territory = o.GetOptString("territory"),
            AccountStatus = o.GetOptString("account_status"),
            SubscriptionService = o.GetOptList("subscription_service")?.CoerceToStringList() ?? new List<string>(),
            Expires = o.GetOptEpochSecondsDateTime("exp") ?? DateTime.MinValue,
        };

        /// <summary>
        /// SpecifyKind relabels Expires as UTC without shifting its clock time, so a local-kind
        /// value is written as if it were UTC. SubscriptionService must be non-null here, which
        /// Parse ensures by substituting an empty list.
        /// </summary>
        public JDictionary ToJson() => new JDictionary
        {
            { "sub", Subject },
            { "username", Username },
            { "territory", Territory },
            { "account_status", AccountStatus },
            { "subscription_service", SubscriptionService.AsJList() },
            { "exp", new DateTimeOffset(DateTime.SpecifyKind(Expires, DateTimeKind.Utc)).ToUnixTimeSeconds() },
        };
    }

    /// <summary>
    /// The streaming reply: one URL per quality, {"streamables": [{"quality": "CD", "url": ...}]}.
    /// Qualities the enum does not name are skipped.
    /// </summary>
    public class TrackVariants
    {
        public string TrackId { get; set; }
        public IDictionary<SoundQuality, string> Streamables { get; set; }

        public static TrackVariants Parse(object o)
        {
            // Streamables starts empty, so a reply with no usable entries gives an empty
            // dictionary, not null.
            var ret = new TrackVariants { TrackId = o.GetOptString("track_id"), Streamables = new Dictionary<SoundQuality, string>() };
            // A missing streamables list gives zero iterations.
            foreach (var s in o.GetOptList("streamables") ?? new JList())
            {
                // The match ignores case, so "cd" maps to CD, and Enum.TryParse also accepts
                // numeric text. A quality that appears twice keeps the URL of its last entry,
                // because the indexer overwrites.
                if (Enum.TryParse<SoundQuality>(s.GetOptString("quality"), true, out var q))
                    ret.Streamables[q] = s.GetString("url");
            }
            return ret;
        }
    }

    /// <summary>
    /// The reply of device-authorize, device-deauthorize and canplay.
    /// </summary>
    public class DeviceAuthorizationResult
    {
        /// <summary>
        /// Read with GetOptString, so it is null when the reply carries no device_id, and
        /// OriginalJson then holds whatever the reply did contain.
        /// </summary>
        public string DeviceId { get; set; }
        public JDictionary OriginalJson { get; set; }

        public static DeviceAuthorizationResult Parse(object o) => new DeviceAuthorizationResult
        {
            DeviceId = o.GetOptString("device_id"),
            OriginalJson = o.ToJDictionary(),
        };
    }
}
