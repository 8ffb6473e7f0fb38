/*
 * Declares the collaborators that year-in-sound code works through: an owner that runs work and
 * returns a task, a clock, an HTTP poster, a store for schedule and attempt state, library
 * readers, a source probe, an identity capture and a row builder. Rows come from two steps:
 * CreateCore takes a captured identity and an upload reason, then Select turns that core and
 * optional source state into a list of rows, each with a Kind.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    internal interface IYearInSoundOwner
    {
        /// <summary>
        /// Takes synchronous work and hands back its result as a task, so callers await the outcome
        /// instead of calling the work themselves.
        /// </summary>
        Task<T> Run<T>(Func<T> work);
    }

    internal interface IYearInSoundClock
    {
        DateTime UtcNow { get; }
        Task Delay(TimeSpan span);
    }

    internal interface IYearInSoundHttp
    {
        Phase2HttpResponse Post(string url, IDictionary<string, string> headers, byte[] body, string content_type);
    }

    internal interface IYearInSoundStore
    {
        DateTime? NextDueUtc { get; set; }
        DateTime? NextCheckinAfterUtc { get; set; }
        int UnsettledAttempts { get; set; }
        YearInSoundLastAttempt LastAttempt { get; set; }
        YearInSoundReceipt Receipt { get; set; }
    }

    internal interface IYearInSoundLibrary
    {
        YearInSoundTrackData GetTrack(long library_track_id);
        string ContentPreferences { get; }
        YearInSoundPlayFormat PlayFormat(Play play, Dictionary<long, TrackLite> cache);
        IEnumerable<YearInSoundAlbumData> Albums();
        IReadOnlyDictionary<string, int> AlbumCountsBySource();
        IEnumerable<YearInSoundFavoriteData> Favorites();
        IEnumerable<YearInSoundRatingData> Ratings();
        IEnumerable<YearInSoundSummaryTrack> SummaryTracks();
    }

    internal interface IYearInSoundSourceProbe
    {
        Task<YearInSoundSourceState> Read();
    }

    internal interface IYearInSoundIdentitySource
    {
        YearInSoundIdentity Capture();
    }

    internal interface IYearInSoundRowSource
    {
        YearInSoundCoreRow CreateCore(YearInSoundIdentity identity, string upload_reason);
        /// <summary>
        /// sources defaults to null, so Select can be called with the core row alone.
        /// </summary>
        IReadOnlyList<IYearInSoundRow> Select(YearInSoundCoreRow core, YearInSoundSourceState sources = null);
    }

    internal interface IYearInSoundRow
    {
        string Kind { get; }
    }
}
