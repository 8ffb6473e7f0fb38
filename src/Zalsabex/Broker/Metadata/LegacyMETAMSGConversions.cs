/*
 * Converts lightweight metadata records for albums, tracks, performers, works and performances
 * into MetadataService2 objects, field by field. Each public Convert method builds one top-level
 * object and calls the private helpers for nested values: dates, album and track formats, credits,
 * performance dates and streaming rights. Missing nested records generally come out as null, while
 * a few fields fall back to defaults instead, such as a placeholder performer name, a credit type,
 * or a single main id when an id list is empty.
 */
using System;
using System.Linq;
using System.Linq;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.Broker.Metadata
{
    /// <summary>
    /// Maps legacy Eldelin metadata messages to MetadataService2 types. Ids become strings through
    /// ToString, and enums become their names.
    /// </summary>
    static class LegacyMETAMSGConversions
    {
        /// <summary>
        /// Dates become compact yyyyMMdd text. A null date or a year of 0 yields null, while month
        /// and day are not checked: year 1999, month 3, day 7 gives "19990307", and year 2001 with
        /// month and day 0 gives "20010000".
        /// </summary>
        static string ConvertNullDate(Eldelin.Msg.Common.DateTime dt)
        {
            if (dt == null)
                return null;
            if (dt.Year == 0)
                return null;
            return string.Format("{0:D4}{1:D2}{2:D2}", dt.Year, dt.Month, dt.Day);
        }
        static AlbumFormat ConvertAlbumFormat(Eldelin.Msg.Metadata.AlbumFormat format)
        {
            // A missing format stays null in the output rather than becoming an empty object.
            if (format == null)
                return null;
            return new AlbumFormat
                {
                    isMixed = format.IsMixed,
                    format = format.Format.ToString(),
                    sampleRate = format.SampleRate,
                    bitsPerSample = format.BitsPerSample,
                    channels = format.Channels,
                    mqaOriginalSampleRate = format.MQAOriginalSampleRate,
                };
        }
        static Credit ConvertCredit(Eldelin.Msg.Metadata.Credit credit)
        {
            // A credit without a type is sent as the text Unknown instead of null.
            return new Credit
                {
                    performerId = credit.PerformerId.ToString(),
                    type = (credit.Type.HasValue ? credit.Type.Value.ToString() : "Unknown"),
                    role = credit.Role,
                };
        }
        /// <summary>
        /// Each entry of Dates goes through ConvertNullDate, so unknown dates stay in the array as
        /// null elements and the array keeps its length.
        /// </summary>
        static PerformanceDates ConvertPerformanceDates(Eldelin.Msg.Metadata.PerformanceDates performance_dates)
        {
            if (performance_dates == null)
                return null;
            return new PerformanceDates
                {
                    type = performance_dates.Type.ToString(),
                    dates = performance_dates.Dates.Select(x => ConvertNullDate(x)).ToArray(),
                    startDate = ConvertNullDate(performance_dates.StartDate),
                    endDate = ConvertNullDate(performance_dates.EndDate),
                };
        }
        /// <summary>
        /// Same mapping as ConvertAlbumFormat, without the isMixed flag.
        /// </summary>
        static TrackFormat ConvertTrackFormat(Eldelin.Msg.Metadata.TrackFormat format)
        {
            if (format == null)
                return null;
            return new TrackFormat
                {
                    format = format.Format.ToString(),
                    sampleRate = format.SampleRate,
                    bitsPerSample = format.BitsPerSample,
                    channels = format.Channels,
                    mqaOriginalSampleRate = format.MQAOriginalSampleRate,
                };
        }
        /// <summary>
        /// Builds one service album from one record; the nested format and all dates come from the
        /// private helpers above.
        /// </summary>
        public static Album ConvertAlbum(Eldelin.Msg.Metadata.AlbumLite albumlite)
        {
            var a = new Album();
            a.albumId = albumlite.AlbumId.ToString();
            a.sourceAlbumIds = albumlite.SourceAlbumIds.Select(x => x.ToString()).ToArray();
            a.title = albumlite.Title;
            // A null performer name is replaced by the text Various Artists, so performedBy is
            // never null here.
            a.performedBy = albumlite.PerformedBy ?? "Various Artists";
            a.lastFirstPerformedBySortKey = albumlite.LastFirstPerformedBySortKey;
            // Main performer ids fall back in three steps: AllMainPerformerIds when non-empty,
            // else MainPerformerIds when non-empty, else a one-element array from MainPerformerId.
            // Example: with AllMainPerformerIds empty and MainPerformerIds [7, 9], the result is
            // ["7", "9"].
            a.mainPerformerIds = (albumlite.AllMainPerformerIds.Count > 0 ? albumlite.AllMainPerformerIds.Select(x => x.ToString()).ToArray() : (albumlite.MainPerformerIds.Count > 0 ? albumlite.MainPerformerIds.Select(x => x.ToString()).ToArray() : new[] { albumlite.MainPerformerId.ToString() }));
            a.originalReleaseDate = ConvertNullDate(albumlite.OriginalReleaseDate);
            a.recordingStartDate = ConvertNullDate(albumlite.RecordingStartDate);
            a.recordingEndDate = ConvertNullDate(albumlite.RecordingEndDate);
            a.labels = albumlite.Labels.ToArray();
            // Only whether any image exists is passed on, not the images themselves.
            a.hasCover = (albumlite.Images.Count > 0);
            a.containsExplicitContent = albumlite.ContainsExplicitContent;
            a.albumType = albumlite.Type.ToString();
            a.rating = albumlite.Rating;
            a.isPick = albumlite.IsPick;
            a.isLive = albumlite.IsLive;
            a.isCompilation = albumlite.IsCompilation;
            a.isBootleg = albumlite.IsBootleg;
            a.releaseDate = ConvertNullDate(albumlite.ReleaseDate);
            a.albumFormat = ConvertAlbumFormat(albumlite.AlbumFormat);
            a.trackCount = albumlite.TrackCount;
            a.popularity = albumlite.Popularity;
            a.weight = albumlite.Weight;
            return a;
        }
        public static StreamingRights ConvertStreamingRights(bool? isstreamable, Eldelin.Msg.Metadata.TidalTrackData data)
        {
            var a = data?.Copyright;
            if (a == null)
            {
                return null;
            }
            return new StreamingRights
                {
                    allowStreaming = isstreamable == false ? false : a.AllowStreaming,
                    streamingStartDate = a.StreamingStartDate?.ToUtcDateTime().ToString("o"),
                    streamingEndDate = a.StreamingEndDate?.ToUtcDateTime().ToString("o"),
                };
        }
        /// <summary>
        /// Builds one service track; nested performance dates, credits, streaming rights and format
        /// go through the private helpers.
        /// </summary>
        public static Track ConvertTrack(Eldelin.Msg.Metadata.TrackLite tracklite)
        {
            var a = new Track();
            a.trackId = tracklite.TrackId.ToString();
            a.sourceTrackIds = tracklite.SourceTrackIds.Select(x => x.ToString()).ToArray();
            a.albumId = tracklite.AlbumId.ToString();
            a.trackNumber = tracklite.TrackNumber;
            a.mediaNumber = tracklite.MediaNumber;
            a.mediaCount = tracklite.MediaCount;
            a.title = tracklite.Title;
            a.lengthSeconds = tracklite.LengthSeconds;
            a.isPick = tracklite.IsPick;
            a.containsExplicitContent = tracklite.ContainsExplicitContent;
            // A track with no performance id gets null here rather than an empty string.
            a.performanceId = tracklite.PerformanceId != null ? tracklite.PerformanceId.ToString() : null;
            a.performanceLocation = tracklite.PerformanceLocation;
            a.performanceDates = ConvertPerformanceDates(tracklite.PerformanceDates);
            a.partName = tracklite.PartName;
            a.sectionName = tracklite.SectionName;
            // Every credit is converted one by one through ConvertCredit, keeping the source
            // order.
            a.credits = tracklite.Credits.Select(x => ConvertCredit(x)).ToArray();
            a.hasLyrics = tracklite.HasLyrics;
            a.hasLRC = tracklite.HasLRC;
            a.streamingRights = ConvertStreamingRights(tracklite.IsStreamable, tracklite.TidalData);
            a.isLive = tracklite.IsLive;
            a.trackFormat = ConvertTrackFormat(tracklite.TrackFormat);
            a.trackGain = tracklite.TrackGain;
            a.trackPeak = tracklite.TrackPeak;
            a.popularity = tracklite.Popularity;
            a.weight = tracklite.Weight;

            return a;
        }
        /// <summary>
        /// Performer popularity and weight fill popularity and weight, while the composer
        /// popularity and weight are kept in separate fields.
        /// </summary>
        public static Performer ConvertPerformer(Eldelin.Msg.Metadata.PerformerLite performerlite)
        {
            return new Performer
                {
                    performerId = performerlite.PerformerId.ToString(),
                    sourcePerformerIds = performerlite.SourcePerformerIds.Select(x => x.ToString()).ToArray(),
                    name = performerlite.Name,
                    lastFirstName = performerlite.LastFirstName,
                    hasImage = (performerlite.Images.Count > 0),
                    isClassicalComposer = performerlite.IsClassicalComposer,
                    popularity = performerlite.PerformerPopularity,
                    weight = performerlite.PerformerWeight,
                    composerPopularity = performerlite.ComposerPopularity,
                    composerWeight = performerlite.ComposerWeight,
                    isNameOnly = performerlite.IsNameOnly,
                };
        }
        public static Work ConvertWork(Eldelin.Msg.Metadata.WorkLite worklite)
        {
            var a = new Work();
            a.workId = worklite.WorkId.ToString();
            a.sourceWorkIds = worklite.SourceWorkIds.Select(x => x.ToString()).ToArray();
            // Composer ids use the same fallback as album main performers: the list when it is
            // non-empty, otherwise a single element built from ComposerId.
            a.composerIds = worklite.ComposerIds.Count > 0 ? worklite.ComposerIds.Select(x => x.ToString()).ToArray() : new[] { worklite.ComposerId.ToString() };
            a.title = worklite.Title;
            a.period = worklite.Period;
            a.form = worklite.Form;
            a.mainClassificationNumber = worklite.MainClassificationNumber;
            a.secondaryClassificationNumber = worklite.SecondaryClassificationNumber;
            a.compositionStartDate = ConvertNullDate(worklite.CompositionStartDate);
            a.compositionEndDate = ConvertNullDate(worklite.CompositionEndDate);
            a.lengthSeconds = worklite.LengthSeconds;
            a.isGloballyInteresting = worklite.IsGloballyInteresting;
            a.sampleAlbumCoverIds = worklite.SampleAlbumCoverIds.Select(x => x.ToString()).ToArray();
            a.popularity = worklite.Popularity;
            a.weight = worklite.Weight;

            return a;
        }
        /// <summary>
        /// A performance refers to its work only through the work id string.
        /// </summary>
        public static Performance ConvertPerformance(Eldelin.Msg.Metadata.PerformanceLite performancelite)
        {
            return new Performance
                {
                    performanceId = performancelite.PerformanceId.ToString(),
                    sourcePerformanceIds = performancelite.SourcePerformanceIds.Select(x => x.ToString()).ToArray(),
                    workId = performancelite.WorkId.ToString(),
                    lengthSeconds = performancelite.LengthSeconds,
                    trackCount = performancelite.TrackCount,
                };
        }
    }
}
