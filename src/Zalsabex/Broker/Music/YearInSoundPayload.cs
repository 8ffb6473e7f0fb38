/*
 * Defines the Year In Sound row types and turns each into one JSON line built by string
 * concatenation, with every value passed through JSON.JsonEncode. A run's core row carries the
 * schema version, identity, platform and timezone fields, plus an inline array of its profiles.
 * Profile and play rows are standalone lines tagged with a kind. YearInSoundPayloadSerializer
 * dispatches on a row's runtime type to that row's own ToJsonLine, and writes timestamps in one
 * UTC format.
 */
namespace Zalsabex.Broker.Music {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Base;

    /// <summary>Profile row emitted after the core row for every profile included in a Year In Sound run.</summary>
    internal sealed class YearInSoundProfileRow : IYearInSoundRow {
        /// <summary>
        /// Kind is fixed per class; the chunk writer reads it to enforce core-row placement and to
        /// count rows per chunk.
        /// </summary>
        public String Kind { get { return "profile"; } }

        public Guid ProfileId { get; }

        public String Name { get; }

        public YearInSoundProfileRow(Guid profile_id, String name) {
            ProfileId = profile_id;
            Name = name;
        }

        /// <summary>
        /// Standalone form with a kind field, used when the profile is written as its own row.
        /// </summary>
        internal String ToJsonLine() {
            return "{" +
                   "\"kind\":\"" + Kind + "\"," +
                   "\"profile_id\":" + JSON.JsonEncode(ProfileId.ToString("D"), false) + "," +
                   "\"name\":" + JSON.JsonEncode(Name, false) +
                   "}";
        }

        /// <summary>
        /// Same fields without kind, for embedding in the core row's profiles array.
        /// </summary>
        internal String ToInlineJson() {
            return "{" +
                   "\"profile_id\":" + JSON.JsonEncode(ProfileId.ToString("D"), false) + "," +
                   "\"name\":" + JSON.JsonEncode(Name, false) +
                   "}";
        }
    }

    /// <summary>First row for a Year In Sound run.</summary>
    internal sealed class YearInSoundCoreRow : IYearInSoundRow {
        /// <summary>
        /// The chunk writer accepts this kind only as the first row and at most once per stream.
        /// </summary>
        public String Kind { get { return "core"; } }

        public Int32 SchemaVersion { get; }

        public String UserId { get; }

        public String BrokerId { get; }

        public String CoreVersion { get; }

        public String Platform { get; }

        public String Os { get; }

        public Double TzOffsetMinutes { get; }

        public String TzId { get; }

        public String TzSource { get; }

        public String ZalsabexOsZone { get; }

        public String CoreLocalZone { get; }

        public String UploadReason { get; }

        public IReadOnlyList<YearInSoundProfileRow> Profiles { get; }

        public String? ContentPreferences { get; }

        public YearInSoundCoreRow(
            String user_id,
            Guid broker_id,
            String core_version,
            String platform,
            String os,
            Double tz_offset_minutes,
            String tz_id,
            String tz_source,
            String roonos_zone,
            String core_local_zone,
            String upload_reason,
            IEnumerable<YearInSoundProfileRow> profiles,
            String? content_preferences = null) {
            // Only profiles is checked for null; the string arguments are stored as given.
            if (profiles == null) {
                throw new ArgumentNullException(nameof(profiles));
            }

            SchemaVersion = 1;
            UserId = user_id;
            // Stored in the hyphenated 8-4-4-4-12 digit form, so the broker id is a string both on
            // the row and in the JSON.
            BrokerId = broker_id.ToString("D");
            CoreVersion = core_version;
            Platform = platform;
            Os = os;
            // The server's integer-only contract is applied before the row is written.
            TzOffsetMinutes = Math.Round(tz_offset_minutes, MidpointRounding.AwayFromZero);
            TzId = tz_id;
            TzSource = tz_source;
            ZalsabexOsZone = roonos_zone;
            CoreLocalZone = core_local_zone;
            UploadReason = upload_reason;
            // ToList snapshots the profiles when the row is built, so later changes to the passed
            // sequence do not reach the JSON.
            Profiles = profiles.ToList();
            ContentPreferences = content_preferences;
        }

        /// <summary>
        /// tz_id and content_preferences are left out entirely when null or empty, while the other
        /// strings are always written. The profiles array sits between core_local_zone and
        /// upload_reason.
        /// </summary>
        internal String ToJsonLine() {
            return "{" +
                   "\"kind\":\"core\"," +
                   "\"schema_version\":" + JSON.JsonEncode(SchemaVersion, false) + "," +
                   "\"user_id\":" + JSON.JsonEncode(UserId, false) + "," +
                   "\"broker_id\":" + JSON.JsonEncode(BrokerId, false) + "," +
                   "\"core_version\":" + JSON.JsonEncode(CoreVersion, false) + "," +
                   "\"platform\":" + JSON.JsonEncode(Platform, false) + "," +
                   "\"os\":" + JSON.JsonEncode(Os, false) + "," +
                   "\"tz_offset_minutes\":" + JSON.JsonEncode(TzOffsetMinutes, false) +
                   (String.IsNullOrEmpty(TzId) ? "" : ",\"tz_id\":" + JSON.JsonEncode(TzId, false)) + "," +
                   "\"tz_source\":" + JSON.JsonEncode(TzSource, false) + "," +
                   "\"roonos_zone\":" + JSON.JsonEncode(ZalsabexOsZone, false) + "," +
                   "\"core_local_zone\":" + JSON.JsonEncode(CoreLocalZone, false) + "," +
                   "\"profiles\":[" + String.Join(",", Profiles.Select(x => x.ToInlineJson())) + "]," +
                   "\"upload_reason\":" + JSON.JsonEncode(UploadReason, false) +
                   (String.IsNullOrEmpty(ContentPreferences) ? "" : ",\"content_preferences\":" + JSON.JsonEncode(ContentPreferences, false)) +
                   "}";
        }
    }

    internal sealed class YearInSoundPlayFormat {
        public String Source { get; }
        public String Codec { get; }
        public Int32? SampleRate { get; }
        public Int32? BitDepth { get; }
        public Int64? LibraryTrackId { get; }

        /// <summary>
        /// Every value is optional; null or empty ones are dropped when the fields are written.
        /// </summary>
        public YearInSoundPlayFormat(String source, String codec, Int32? sample_rate, Int32? bit_depth, Int64? library_track_id = null) {
            Source = source;
            Codec = codec;
            SampleRate = sample_rate;
            BitDepth = bit_depth;
            LibraryTrackId = library_track_id;
        }

        /// <summary>
        /// Each present field starts with its own comma, so the result can be appended straight
        /// after a play line's last field. When nothing is set, the result is empty and adds no
        /// fields. LibraryTrackId is not written here; the play row uses it only as a fallback id.
        /// </summary>
        internal String ToJsonFields() {
            return (String.IsNullOrEmpty(Source) ? "" : ",\"source\":" + JSON.JsonEncode(Source, false)) +
                   (String.IsNullOrEmpty(Codec) ? "" : ",\"codec\":" + JSON.JsonEncode(Codec, false)) +
                   (SampleRate.HasValue ? ",\"sample_rate\":" + JSON.JsonEncode(SampleRate, false) : "") +
                   (BitDepth.HasValue ? ",\"bit_depth\":" + JSON.JsonEncode(BitDepth, false) : "");
        }
    }

    /// <summary>Every play event in a run's play age range.</summary>
    internal sealed class YearInSoundPlayRow : IYearInSoundRow {
        /// <summary>
        /// Passed to YearInSoundIds.Id together with each numeric id when the line is written.
        /// </summary>
        readonly Func<Int64, String> _decode;
        /// <summary>
        /// May be null, in which case the line ends after is_from_mobile.
        /// </summary>
        readonly YearInSoundPlayFormat? _format;

        public String Kind { get { return "play"; } }

        public Guid ProfileId { get; }

        public Guid PlayBrokerId { get; }

        public Int64 PlayId { get; }

        public DateTime Time { get; }

        public DateTime UpdateTimestamp { get; }

        public Int32 PlayedSeconds { get; }

        public Int64? MetadataId { get; }

        public Int64? ContentId { get; }

        public Int64? LibraryTrackId { get; }

        public Int64? MediaId { get; }

        public Boolean? IsFromRadio { get; }

        public Boolean? IsFromMix { get; }

        public Boolean? IsFromMobile { get; }

        public YearInSoundPlayRow(Play play, Func<Int64, String>? decode = null, YearInSoundPlayFormat? format = null) {
            if (play == null) {
                throw new ArgumentNullException(nameof(play));
            }

            // Without a decoder, YearInSoundIds.Decode is used, so a row always has one.
            _decode = decode ?? YearInSoundIds.Decode;
            _format = format;
            ProfileId = play.ProfileId;
            PlayBrokerId = play.BrokerId;
            PlayId = play.PlayId;
            Time = play.Time;
            UpdateTimestamp = play.UpdateTimestamp;
            PlayedSeconds = play.Seconds;
            MetadataId = play.MetadataId;
            ContentId = play.ContentId;
            // The play's own library id wins; the format's id is used only when the play has none.
            LibraryTrackId = play.LibraryId ?? format?.LibraryTrackId;
            MediaId = play.MediaId;
            // IsFromRadio is filled from the play's IsFromSwim flag and written as is_from_radio.
            IsFromRadio = play.IsFromSwim;
            IsFromMix = play.IsFromMix;
            IsFromMobile = play.IsFromMobile;
        }

        /// <summary>
        /// play_id is written as an invariant-culture string rather than a number, and both times
        /// go through UtcTimestamp. The optional format fields come last, just before the closing
        /// brace.
        /// </summary>
        internal String ToJsonLine() {
            return "{" +
                   "\"kind\":\"" + Kind + "\"," +
                   "\"profile_id\":" + JSON.JsonEncode(ProfileId.ToString("D"), false) + "," +
                   "\"play_broker_id\":" + JSON.JsonEncode(PlayBrokerId.ToString("D"), false) + "," +
                   "\"play_id\":" + JSON.JsonEncode(PlayId.ToString(CultureInfo.InvariantCulture), false) + "," +
                   "\"time\":" + JSON.JsonEncode(YearInSoundPayloadSerializer.UtcTimestamp(Time), false) + "," +
                   "\"update_ts\":" + JSON.JsonEncode(YearInSoundPayloadSerializer.UtcTimestamp(UpdateTimestamp), false) + "," +
                   "\"played_seconds\":" + JSON.JsonEncode(PlayedSeconds, false) + "," +
                   "\"metadata_id\":" + JSON.JsonEncode(YearInSoundIds.Id(_decode, MetadataId), false) + "," +
                   "\"content_id\":" + JSON.JsonEncode(YearInSoundIds.Id(_decode, ContentId), false) + "," +
                   "\"library_track_id\":" + JSON.JsonEncode(YearInSoundIds.Id(_decode, LibraryTrackId), false) + "," +
                   "\"media_id\":" + JSON.JsonEncode(YearInSoundIds.Id(_decode, MediaId), false) + "," +
                   "\"is_from_radio\":" + JSON.JsonEncode(IsFromRadio, false) + "," +
                   "\"is_from_mix\":" + JSON.JsonEncode(IsFromMix, false) + "," +
                   "\"is_from_mobile\":" + JSON.JsonEncode(IsFromMobile, false) +
                   (_format == null ? "" : _format.ToJsonFields()) +
                   "}";
        }
    }

    internal static class YearInSoundPayloadSerializer {
        public static String ToJsonLine(IYearInSoundRow row) {
            if (row == null) {
                throw new ArgumentNullException(nameof(row));
            }

            // Dispatch is by runtime type, so each row type keeps its own field layout and key
            // order.
            if (row is YearInSoundCoreRow core) {
                return core.ToJsonLine();
            }

            if (row is YearInSoundProfileRow profile) {
                return profile.ToJsonLine();
            }

            if (row is YearInSoundPlayRow play) {
                return play.ToJsonLine();
            }

            if (row is YearInSoundTrackRow track) {
                return track.ToJsonLine();
            }

            if (row is YearInSoundAlbumRow album) {
                return album.ToJsonLine();
            }

            if (row is YearInSoundFavoriteRow favorite) {
                return favorite.ToJsonLine();
            }

            if (row is YearInSoundRatingRow rating) {
                return rating.ToJsonLine();
            }

            if (row is YearInSoundLibrarySummaryRow summary) {
                return summary.ToJsonLine();
            }

            // Any other IYearInSoundRow implementation is rejected here. Because the chunk writer
            // serializes every row through this method, such a row also fails the whole Write
            // call.
            throw new ArgumentException("unsupported Year In Sound row type", nameof(row));
        }

        /// <summary>
        /// Unspecified values are taken as UTC without shifting, Local values are converted, and
        /// UTC values stay unchanged. The output has seven fractional digits and a literal Z, so a
        /// UTC midnight ends in T00:00:00.0000000Z.
        /// </summary>
        internal static String UtcTimestamp(DateTime value) {
            var utc = value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value.ToUniversalTime();
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
        }
    }
}
