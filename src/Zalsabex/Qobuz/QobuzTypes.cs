using System;
using System.Collections.Generic;
using System.Globalization;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Qobuz
{
    #region Enums

    /// <summary>
    /// Sent through EnumExtensions.ToApiString as the kebab-case of the member name, e.g.
    /// NewReleases as "new-releases".
    /// </summary>
    public enum FeaturedAlbumsType
    {
        NewReleases,
        Trending,
        PressAwards,
        Top,
        Qobuzissimes,
        IdealDiscography,
    }

    public enum FeaturedPlaylistsType
    {
        EditorPick,
    }

    public enum LibrarySource
    {
        Favorite,
        Purchase,
    }

    /// <summary>
    /// No caller names a quality; the lower-cased member name is what the service receives.
    /// </summary>
    public enum LibraryQuality
    {
    }

    public enum PlaylistFilterType
    {
        Own,
        Subscribed,
    }

    public enum FileIntent
    {
        Stream,
    }

    public enum CommentableType
    {
        Playlist,
        Track,
    }

    public enum FlagType
    {
        Abuse,
    }

    public enum FavoriteType
    {
        Track,
        Album,
    }

    /// <summary>
    /// Sent lower-cased as the album/get "extra" value; no caller names one.
    /// </summary>
    public enum ExtraAlbumData
    {
    }

    /// <summary>
    /// The service's format_id: 5 MP3 320 kbit/s, 6 FLAC 16 bit/44.1 kHz, 7 FLAC 24 bit up to
    /// 96 kHz, 27 FLAC 24 bit up to 192 kHz. The server module names them two ways.
    /// </summary>
    public enum FormatId
    {
        MP3 = 5,
        FlacCD = 6,
        HiresUHD96 = 7,
        HiresUHD192 = 27,
        FormatMP3_320 = MP3,
        FormatFLAC = FlacCD,
        FormatFLACHiRes = HiresUHD96,
        FormatFLACHiResLatest = HiresUHD192,
    }

    public enum BannerItemType
    {
        Other,
        External,
        Focus,
        Album,
        Artist,
        Playlist,
        Label,
        MagazineArticle,
    }

    #endregion

    #region PartialList

    /// <summary>
    /// One page of a list reply: {"offset", "limit", "total", "items"}.
    /// </summary>
    public class PartialList<T>
    {
        public IList<T> Items { get; set; }
        public int Offset { get; set; }
        public int TotalCount { get; set; }
        public JDictionary OriginalJson { get; set; }

        public static Func<object, PartialList<T>> Parse(Func<object, T> parse_item) => o =>
        {
            var pl = new PartialList<T>
            {
                Items = o.GetList<T>("items", parse_item),
                Offset = o.GetOptInt("offset") ?? 0,
                OriginalJson = o.ToJDictionary(),
            };
            // A reply without a total counts what it carries.
            pl.TotalCount = o.GetOptInt("total") ?? pl.Items.Count;
            return pl;
        };

        /// <summary>
        /// The page sits under key, as in {"albums": {"offset", "limit", "total", "items"}}.
        /// </summary>
        public static Func<object, PartialList<T>> Parse(Func<object, T> parse_item, string key) => o => Parse(parse_item)(o.GetObject(key));
    }

    #endregion

    #region StreamEvent

    /// <summary>
    /// One play reported through track/reportStreamingStart and track/reportStreamingEnd.
    /// </summary>
    public class StreamEvent
    {
        public string UserId { get; set; }
        public string CredentialId { get; set; }
        public string DeviceId { get; set; }
        public string TrackId { get; set; }
        public int Duration { get; set; } // seconds
        public FileIntent Intent { get; set; }
        public bool IsOnline { get; set; }
        public bool IsSample { get; set; }
        public bool IsLocal { get; set; }
        public DateTime StartTime { get; set; }

        public JDictionary ToJson()
        {
            return new()
            {
                ["user_id"] = UserId,
                ["credential_id"] = CredentialId,
                ["device_id"] = DeviceId,
                ["track_id"] = TrackId,
                ["date"] = QobuzUtils.ToUnixTimeSeconds(StartTime.ToUniversalTime()),
                ["duration"] = Duration,
                ["intent"] = Intent.ToApiString(),
                ["online"] = IsOnline,
                ["sample"] = IsSample,
                ["local"] = IsLocal,
            };
        }
    }

    #endregion

    #region QobuzUtils

    /// <summary>
    /// Readers for the service's ids, durations, sample rates and times.
    /// </summary>
    public static class QobuzUtils
    {
        /// <summary>
        /// Ids come as numbers or as text; both are returned as text.
        /// </summary>
        public static string GetId(object o, string key)
        {
            return o.GetObject(key).CoerceToString();
        }

        public static string GetOptId(object o, string key)
        {
            return o.GetOptObject(key)?.CoerceToString();
        }

        /// <summary>
        /// Whole seconds.
        /// </summary>
        public static int? GetDuration(object o, string key)
        {
            return o.GetObject(key).CoerceToInt();
        }

        public static int? GetOptDuration(object o, string key)
        {
            return o.GetOptInt(key);
        }

        /// <summary>
        /// The service writes sample rates in kHz ("44.1"); the result is in Hz (44100).
        /// </summary>
        public static int? GetSampleRate(string khz)
        {
            if (khz == null || !double.TryParse(khz, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                return null;
            return (int)(1000 * v);
        }

        public static int? GetBitDepth(string bits)
        {
            if (bits == null || !double.TryParse(bits, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                return null;
            return (int)v;
        }

        /// <summary>
        /// The service's times are Unix seconds.
        /// </summary>
        public static DateTime? GetOptUtcDateTimeQobuz(object o, string key)
        {
            return o.GetOptEpochSecondsDateTime(key);
        }

        public static long ToUnixTimeSeconds(DateTime utc)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToUnixTimeSeconds();
        }

        public static long? ToUnixTimeSeconds(this DateTime? utc)
        {
            return utc == null ? null : ToUnixTimeSeconds(utc.Value);
        }

        /// <summary>
        /// The items' text joined by separator, as list parameters are sent ("1,2,3").
        /// </summary>
        public static string Join<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }
    }

    #endregion
}
