/*
 * Defines the rows of a year-in-sound upload and how each one writes itself as a single line of
 * JSON. Callers fill plain data classes for tracks and albums, and row classes wrap them. Each
 * ToJsonLine builds its object by string concatenation with Base.JSON.JsonEncode, in a fixed key
 * order. Numeric library ids go through a decode function, by default YearInSoundIds.Decode, which
 * can return null. The summary row writes grouped counts. YearInSoundSourceState holds per-source
 * album counts and online flags, checks whether a source is available and compares the counts of
 * two snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Id helpers shared by the row types; Id takes the decoder as a parameter so each row can use
    /// the one it was given.
    /// </summary>
    internal static class YearInSoundIds
    {
        public static string Decode(long id)
        {
            // A non-null result from TryGetNonEmpty is formatted with ToString; a null result
            // passes through as null.
            return TinySooid.TryGetNonEmpty(id)?.ToString();
        }

        public static string Id(Func<long, string> decode, long? id)
        {
            // A missing id skips the decoder entirely and yields null.
            return id.HasValue ? decode(id.Value) : null;
        }
    }

    internal static class YearInSoundLibraryJson
    {
        public static string Timestamp(DateTime? value)
        {
            // Null timestamps stay null; other values are formatted by
            // YearInSoundPayloadSerializer.UtcTimestamp.
            return value.HasValue ? YearInSoundPayloadSerializer.UtcTimestamp(value.Value) : null;
        }

        public static string Array(IEnumerable<string> values)
        {
            // Joins the individually encoded strings into a JSON array; a null sequence gives an
            // empty array, so rows can pass list properties straight in.
            return "[" + string.Join(",", (values ?? Enumerable.Empty<string>()).Select(x => Base.JSON.JsonEncode(x, false, false))) + "]";
        }

        public static DateTime AsUtc(DateTime value)
        {
            // Follows the same rule as the factory's conversion: Unspecified values are relabelled
            // as UTC, not shifted.
            return value.Kind != DateTimeKind.Unspecified ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }
    }

    /// <summary>
    /// Mutable fields of one library track; YearInSoundTrackRow reads them to produce a "track"
    /// line.
    /// </summary>
    internal sealed class YearInSoundTrackData
    {
        public long LibraryTrackId { get; set; }
        public long? LibraryAlbumId { get; set; }
        public bool IsIdentified { get; set; }
        public string ZalsabexTrackId { get; set; }
        public string ZalsabexAlbumId { get; set; }
        /// <summary>
        /// Defaults to an empty list, so a track built without performers still writes an empty
        /// array.
        /// </summary>
        public IReadOnlyList<string> ZalsabexPerformerIds { get; set; } = Array.Empty<string>();
        public int? LengthSeconds { get; set; }
        public string Source { get; set; }
        public string Codec { get; set; }
        public int? SampleRate { get; set; }
        public int? BitDepth { get; set; }
        public string FileFormat { get; set; }
        public string AlbumImageKey { get; set; }
        public int? TrackNumber { get; set; }
        public int? DiscNumber { get; set; }
        public string Title { get; set; }
        public string AlbumTitle { get; set; }
        public string Artist { get; set; }
        public string AlbumArtist { get; set; }
    }

    /// <summary>
    /// Mutable fields of one library album, read by YearInSoundAlbumRow to produce an "album" line.
    /// </summary>
    internal sealed class YearInSoundAlbumData
    {
        public long AlbumId { get; set; }
        public long? MetadataAlbumId { get; set; }
        public string ZalsabexAlbumId { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Optional; a null value is written as null through YearInSoundLibraryJson.Timestamp.
        /// </summary>
        public DateTime? AddedTs { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public int TrackCount { get; set; }
        public int? MediaCount { get; set; }
        public int? LengthSeconds { get; set; }
        public string ReleaseDate { get; set; }
        public string Label { get; set; }
        public IReadOnlyList<string> Genres { get; set; } = Array.Empty<string>();
        public IReadOnlyList<string> GenresWithAncestors { get; set; } = Array.Empty<string>();
        public string ImageKey { get; set; }
        public bool IsFavorite { get; set; }
    }

    internal sealed class YearInSoundFavoriteData
    {
        public Guid ProfileId { get; set; }
        public long MediaId { get; set; }
        public ProfileMediaState State { get; set; }
        public DateTime ChangedTs { get; set; }
    }

    internal sealed class YearInSoundRatingData
    {
        public Guid ProfileId { get; set; }
        public long MediaId { get; set; }
        public int? Rating { get; set; }
        public DateTime ChangedTs { get; set; }
    }

    /// <summary>
    /// Immutable per-track values; unlike the track data, LengthSeconds here is not nullable.
    /// </summary>
    internal readonly struct YearInSoundSummaryTrack
    {
        public string Source { get; }
        public string Codec { get; }
        public int? SampleRate { get; }
        public int? BitDepth { get; }
        public int LengthSeconds { get; }

        public YearInSoundSummaryTrack(string source, string codec, int? sample_rate, int? bit_depth, int length_seconds)
        {
            Source = source;
            Codec = codec;
            SampleRate = sample_rate;
            BitDepth = bit_depth;
            LengthSeconds = length_seconds;
        }
    }

    /// <summary>
    /// Row for one track; the decoder turns the numeric library ids into the strings written in the
    /// JSON.
    /// </summary>
    internal sealed class YearInSoundTrackRow : IYearInSoundRow
    {
        private readonly Func<long, string> _decode;

        public string Kind => "track";
        public YearInSoundTrackData Data { get; }

        public YearInSoundTrackRow(YearInSoundTrackData data, Func<long, string> decode = null)
        {
            Data = data ?? throw new ArgumentNullException("data");
            // A null decoder falls back to YearInSoundIds.Decode, so callers pass one only to
            // override how ids are formatted.
            _decode = decode ?? YearInSoundIds.Decode;
        }

        internal string ToJsonLine()
        {
            var data = Data;
            // Nullable fields such as length_seconds and sample_rate are always present as keys
            // and are encoded from their value or null; only the title block below is conditional.
            string json = "{\"kind\":\"track\"" +
                ",\"library_track_id\":" + Base.JSON.JsonEncode(YearInSoundIds.Id(_decode, data.LibraryTrackId), false, false) +
                ",\"library_album_id\":" + Base.JSON.JsonEncode(YearInSoundIds.Id(_decode, data.LibraryAlbumId), false, false) +
                ",\"identified\":" + Base.JSON.JsonEncode(data.IsIdentified, false, false) +
                ",\"zalsabex_track_id\":" + Base.JSON.JsonEncode(data.ZalsabexTrackId, false, false) +
                ",\"zalsabex_album_id\":" + Base.JSON.JsonEncode(data.ZalsabexAlbumId, false, false) +
                ",\"zalsabex_performer_ids\":" + YearInSoundLibraryJson.Array(data.ZalsabexPerformerIds) +
                ",\"length_seconds\":" + Base.JSON.JsonEncode(data.LengthSeconds, false, false) +
                ",\"source\":" + Base.JSON.JsonEncode(data.Source, false, false) +
                ",\"codec\":" + Base.JSON.JsonEncode(data.Codec, false, false) +
                ",\"sample_rate\":" + Base.JSON.JsonEncode(data.SampleRate, false, false) +
                ",\"bit_depth\":" + Base.JSON.JsonEncode(data.BitDepth, false, false) +
                ",\"file_format\":" + Base.JSON.JsonEncode(data.FileFormat, false, false) +
                ",\"album_image_key\":" + Base.JSON.JsonEncode(data.AlbumImageKey, false, false) +
                ",\"track_number\":" + Base.JSON.JsonEncode(data.TrackNumber, false, false) +
                ",\"disc_number\":" + Base.JSON.JsonEncode(data.DiscNumber, false, false);
            // Titles and artist names are written only for tracks that are not identified;
            // identified tracks carry just the Zalsabex ids.
            if (!data.IsIdentified)
            {
                json += ",\"title\":" + Base.JSON.JsonEncode(data.Title, false, false) +
                    ",\"album_title\":" + Base.JSON.JsonEncode(data.AlbumTitle, false, false) +
                    ",\"artist\":" + Base.JSON.JsonEncode(data.Artist, false, false) +
                    ",\"album_artist\":" + Base.JSON.JsonEncode(data.AlbumArtist, false, false);
            }
            // The closing brace is appended after the optional block, so the object is well formed
            // either way.
            return json + "}";
        }
    }

    /// <summary>
    /// Row for one album; a source_available of false adds an explicit flag, otherwise that key is
    /// left out.
    /// </summary>
    internal sealed class YearInSoundAlbumRow : IYearInSoundRow
    {
        private readonly Func<long, string> _decode;
        private readonly bool _source_available;

        public string Kind => "album";
        public long AlbumId { get; }
        public YearInSoundAlbumData Data { get; }

        public YearInSoundAlbumRow(
            YearInSoundAlbumData data,
            Func<long, string> decode = null,
            bool source_available = true)
        {
            Data = data ?? throw new ArgumentNullException("data");
            // AlbumId is copied from data at construction, so later changes to data.AlbumId do not
            // change the library_album_id that is written.
            AlbumId = data.AlbumId;
            _decode = decode ?? YearInSoundIds.Decode;
            _source_available = source_available;
        }

        internal string ToJsonLine()
        {
            var data = Data;
            // Unlike the track row, length_seconds is omitted entirely when null. Example:
            // LengthSeconds null with the source available gives a line with neither
            // length_seconds nor source_available.
            return "{\"kind\":\"album\"" +
                ",\"library_album_id\":" + Base.JSON.JsonEncode(YearInSoundIds.Id(_decode, AlbumId), false, false) +
                ",\"metadata_album_id\":" + Base.JSON.JsonEncode(YearInSoundIds.Id(_decode, data.MetadataAlbumId), false, false) +
                ",\"zalsabex_album_id\":" + Base.JSON.JsonEncode(data.ZalsabexAlbumId, false, false) +
                ",\"source\":" + Base.JSON.JsonEncode(data.Source, false, false) +
                ",\"added_ts\":" + Base.JSON.JsonEncode(YearInSoundLibraryJson.Timestamp(data.AddedTs), false, false) +
                ",\"title\":" + Base.JSON.JsonEncode(data.Title, false, false) +
                ",\"artist\":" + Base.JSON.JsonEncode(data.Artist, false, false) +
                ",\"track_count\":" + Base.JSON.JsonEncode(data.TrackCount, false, false) +
                (data.LengthSeconds.HasValue ? ",\"length_seconds\":" + Base.JSON.JsonEncode(data.LengthSeconds.Value, false, false) : "") +
                ",\"media_count\":" + Base.JSON.JsonEncode(data.MediaCount, false, false) +
                ",\"release_date\":" + Base.JSON.JsonEncode(data.ReleaseDate, false, false) +
                ",\"label\":" + Base.JSON.JsonEncode(data.Label, false, false) +
                ",\"genres\":" + YearInSoundLibraryJson.Array(data.Genres) +
                ",\"image_key\":" + Base.JSON.JsonEncode(data.ImageKey, false, false) +
                ",\"is_favorite\":" + Base.JSON.JsonEncode(data.IsFavorite, false, false) +
                (_source_available ? "" : ",\"source_available\":false") +
                "}";
        }
    }

    /// <summary>
    /// Row for a favorite state change; the item id is decoded like the library ids.
    /// </summary>
    internal sealed class YearInSoundFavoriteRow : IYearInSoundRow
    {
        private readonly Func<long, string> _decode;

        public string Kind => "favorite";
        public Guid ProfileId { get; }
        public string ItemType { get; }
        public long ItemId { get; }
        public string State { get; }
        public DateTime ChangedTs { get; }

        /// <summary>
        /// Item type and state arrive as strings, so the caller decides how they are spelled in the
        /// JSON.
        /// </summary>
        public YearInSoundFavoriteRow(Guid profile_id, string item_type, long item_id, string state, DateTime changed_ts, Func<long, string> decode = null)
        {
            _decode = decode ?? YearInSoundIds.Decode;
            ProfileId = profile_id;
            ItemType = item_type;
            ItemId = item_id;
            State = state;
            ChangedTs = changed_ts;
        }

        internal string ToJsonLine()
        {
            // The profile Guid is written in "D" form (hyphenated, no braces) and the change time
            // through UtcTimestamp.
            return "{\"kind\":\"favorite\",\"profile_id\":" +
                Base.JSON.JsonEncode(ProfileId.ToString("D"), false, false) +
                ",\"item_type\":" + Base.JSON.JsonEncode(ItemType, false, false) +
                ",\"item_id\":" + Base.JSON.JsonEncode(YearInSoundIds.Id(_decode, ItemId), false, false) +
                ",\"state\":" + Base.JSON.JsonEncode(State, false, false) +
                ",\"changed_ts\":" + Base.JSON.JsonEncode(YearInSoundPayloadSerializer.UtcTimestamp(ChangedTs), false, false) +
                "}";
        }
    }

    /// <summary>
    /// Row for a profile's rating of an album; a null Rating is passed to JsonEncode unchanged.
    /// </summary>
    internal sealed class YearInSoundRatingRow : IYearInSoundRow
    {
        private readonly Func<long, string> _decode;

        public string Kind => "rating";
        public Guid ProfileId { get; }
        public long AlbumId { get; }
        public int? Rating { get; }
        public DateTime ChangedTs { get; }

        public YearInSoundRatingRow(Guid profile_id, long album_id, int? rating, DateTime changed_ts, Func<long, string> decode = null)
        {
            _decode = decode ?? YearInSoundIds.Decode;
            ProfileId = profile_id;
            AlbumId = album_id;
            Rating = rating;
            ChangedTs = changed_ts;
        }

        internal string ToJsonLine()
        {
            return "{\"kind\":\"rating\",\"profile_id\":" +
                Base.JSON.JsonEncode(ProfileId.ToString("D"), false, false) +
                ",\"album_id\":" + Base.JSON.JsonEncode(YearInSoundIds.Id(_decode, AlbumId), false, false) +
                ",\"rating\":" + Base.JSON.JsonEncode(Rating, false, false) +
                ",\"changed_ts\":" + Base.JSON.JsonEncode(YearInSoundPayloadSerializer.UtcTimestamp(ChangedTs), false, false) +
                "}";
        }
    }

    /// <summary>
    /// One grouped counter; which fields matter depends on the list it sits in, and the summary row
    /// writes only those.
    /// </summary>
    internal sealed class YearInSoundCount
    {
        public string Source { get; }
        public string Codec { get; }
        public int? SampleRate { get; }
        public int? BitDepth { get; }
        public string Genre { get; }
        /// <summary>
        /// Holds a count, or a number of seconds when it sits in DurationSecondsBySource.
        /// </summary>
        public long Count { get; }

        public YearInSoundCount(string source, string codec, int? sample_rate, int? bit_depth, string genre, long count)
        {
            Source = source;
            Codec = codec;
            SampleRate = sample_rate;
            BitDepth = bit_depth;
            Genre = genre;
            Count = count;
        }
    }

    /// <summary>
    /// Aggregate row of five grouped lists; each list is written as an array of objects holding its
    /// key fields plus a count or seconds value.
    /// </summary>
    internal sealed class YearInSoundLibrarySummaryRow : IYearInSoundRow
    {
        public string Kind => "library_summary";
        /// <summary>
        /// Fixed at 1 and written as aggregate_version.
        /// </summary>
        public int AggregateVersion => 1;
        public IReadOnlyList<YearInSoundCount> AlbumsBySource { get; }
        public IReadOnlyList<YearInSoundCount> TracksBySource { get; }
        public IReadOnlyList<YearInSoundCount> TracksByFormat { get; }
        public IReadOnlyList<YearInSoundCount> AlbumsByGenre { get; }
        public IReadOnlyList<YearInSoundCount> DurationSecondsBySource { get; }

        public YearInSoundLibrarySummaryRow(
            IReadOnlyList<YearInSoundCount> albums_by_source,
            IReadOnlyList<YearInSoundCount> tracks_by_source,
            IReadOnlyList<YearInSoundCount> tracks_by_format,
            IReadOnlyList<YearInSoundCount> albums_by_genre,
            IReadOnlyList<YearInSoundCount> duration_seconds_by_source)
        {
            AlbumsBySource = albums_by_source;
            TracksBySource = tracks_by_source;
            TracksByFormat = tracks_by_format;
            AlbumsByGenre = albums_by_genre;
            DurationSecondsBySource = duration_seconds_by_source;
        }

        internal string ToJsonLine()
        {
            // Each list picks which YearInSoundCount fields form its key: source alone, source
            // plus the format fields, or genre; the duration list uses "seconds" as its value
            // name. Example: a TracksByFormat entry (local, flac, 44100, 16, 120) is written with
            // source, codec, sample_rate, bit_depth and count 120.
            return "{\"kind\":\"library_summary\",\"aggregate_version\":" + AggregateVersion.ToString() +
                ",\"albums_by_source\":" + _Group(AlbumsBySource, x => "\"source\":" + Base.JSON.JsonEncode(x.Source, false, false)) +
                ",\"tracks_by_source\":" + _Group(TracksBySource, x => "\"source\":" + Base.JSON.JsonEncode(x.Source, false, false)) +
                ",\"tracks_by_format\":" + _Group(TracksByFormat, x => "\"source\":" + Base.JSON.JsonEncode(x.Source, false, false) +
                    ",\"codec\":" + Base.JSON.JsonEncode(x.Codec, false, false) +
                    ",\"sample_rate\":" + Base.JSON.JsonEncode(x.SampleRate, false, false) +
                    ",\"bit_depth\":" + Base.JSON.JsonEncode(x.BitDepth, false, false)) +
                ",\"albums_by_genre\":" + _Group(AlbumsByGenre, x => "\"genre\":" + Base.JSON.JsonEncode(x.Genre, false, false)) +
                ",\"duration_seconds_by_source\":" + _Group(DurationSecondsBySource, x => "\"source\":" + Base.JSON.JsonEncode(x.Source, false, false), "seconds") +
                "}";
        }

        /// <summary>
        /// Count is formatted with the invariant culture so its digits are never localized. The
        /// lists must not be null: the constructor stores them unchecked and Select runs on them
        /// here.
        /// </summary>
        private static string _Group(IEnumerable<YearInSoundCount> counts, Func<YearInSoundCount, string> dimensions, string value_name = "count")
        {
            return "[" + string.Join(",", counts.Select(x => "{" + dimensions(x) + ",\"" + value_name + "\":" + x.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}")) + "]";
        }
    }

    /// <summary>
    /// Snapshot of per-source album counts and per-source online flags.
    /// </summary>
    internal sealed class YearInSoundSourceState
    {
        public IReadOnlyDictionary<string, int> AlbumCounts { get; }
        public IReadOnlyDictionary<string, bool> Online { get; }

        public YearInSoundSourceState(
            IReadOnlyDictionary<string, int> album_counts,
            IReadOnlyDictionary<string, bool> online)
        {
            // Both dictionaries are required; a null is rejected at construction.
            AlbumCounts = album_counts ?? throw new ArgumentNullException("album_counts");
            Online = online ?? throw new ArgumentNullException("online");
        }

        public bool IsAvailable(string source)
        {
            bool online;
            // A source is available only if it is named, present in Online and flagged true;
            // unknown sources are unavailable.
            return source != null && Online.TryGetValue(source, out online) && online;
        }

        public bool HasSameCounts(YearInSoundSourceState other)
        {
            // Compares the album counts only, not the Online flags: the key counts must be equal
            // and every key must match in value. Example: {local:10} against {local:10} is true,
            // while {local:11} or {local:10, x:0} gives false.
            return other != null &&
                AlbumCounts.Count == other.AlbumCounts.Count &&
                AlbumCounts.All(x => other.AlbumCounts.TryGetValue(x.Key, out int count) && count == x.Value);
        }
    }
}
