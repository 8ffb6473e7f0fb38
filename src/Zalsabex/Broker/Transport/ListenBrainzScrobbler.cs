/*
 * Decides whether a played track or channel item earns a ListenBrainz "now playing" notice or a
 * listen, and sends it. ScrobbleGates holds the pure checks: a token must be present, title and
 * artist must be present, and play-length thresholds must be met. The Notify methods build title,
 * artist and album from a track, or take them directly for channel media, pass them through those
 * gates and submit one request each. Enqueue takes a separate batched path: it stores
 * TrackScrobbleInfo snapshots in a static pending list, and a debounce timer hands that list to
 * Scrobble, which groups it by token, splits it into batches, paces requests by the last-seen rate
 * limit and re-queues failed batches. The pending list, debounce counter and rate-limit map are
 * static state shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.ListenBrainz;
using Zalsabex.BitsManagement;
using Eldelin;
using Eldelin.Broker;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Scrobble gate logic.  ListenBrainzScrobbler delegates here.
    /// </summary>
    public static class ScrobbleGates
    {
        /// <summary>
        /// A positive testing threshold replaces both the 30-second minimum length and the
        /// 240-second submit time. Integer halving decides the other path: for length 300, playing
        /// 150 passes because 150 &gt;= 300/2; for length 600, playing 240 passes through the fixed
        /// 240-second bar.
        /// </summary>
        public static bool ShouldScrobble(int lengthSeconds, int secondsPlayed)
        {
            int testing_threshold = Bits.Get("zalsabex.broker.plays.testing_threshold_seconds").GetInt(0);
            int min_listen_time = testing_threshold > 0 ? testing_threshold : 30;
            int listen_time_to_submit = testing_threshold > 0 ? testing_threshold : 240;
            // A track of 30 seconds or less never counts, however much of it was played.
            if (lengthSeconds <= min_listen_time)
                return false;
            return secondsPlayed >= listen_time_to_submit || secondsPlayed >= lengthSeconds / 2;
        }

        /// <summary>
        /// Without a known length, only the absolute bar applies and the minimum-length check is
        /// skipped. With no testing threshold, 239 seconds fails and 240 passes.
        /// </summary>
        public static bool ShouldScrobbleChannel(int? lengthSeconds, int secondsPlayed)
        {
            int testing_threshold = Bits.Get("zalsabex.broker.plays.testing_threshold_seconds").GetInt(0);
            int listen_time_to_submit = testing_threshold > 0 ? testing_threshold : 240;
            if (lengthSeconds.HasValue)
                return ShouldScrobble(lengthSeconds.Value, secondsPlayed);
            return secondsPlayed >= listen_time_to_submit;
        }

        /// <summary>
        /// Mirrors the exact decision tree of NotifyMediaDonePlaying up to where it
        /// calls _ScrobbleDonePlaying.  Returns true when the state machine would submit.
        /// </summary>
        public static bool WouldSubmitDonePlaying(int lengthSeconds, int secondsPlayed, string token, string title, string artist)
        {
            if (string.IsNullOrEmpty(token))
                return false;
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
                return false;
            return ShouldScrobble(lengthSeconds, secondsPlayed);
        }

        /// <summary>
        /// Mirrors the exact decision tree of NotifyChannelMediaDonePlaying up to where it
        /// calls _ScrobbleDonePlaying.  Returns true when the state machine would submit.
        /// </summary>
        public static bool WouldSubmitChannelDonePlaying(int? lengthSeconds, int secondsPlayed, string token, string title, string artist)
        {
            if (string.IsNullOrEmpty(token))
                return false;
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
                return false;
            return ShouldScrobbleChannel(lengthSeconds, secondsPlayed);
        }

        /// <summary>
        /// Returns true when Enqueue would queue the scrobble.
        /// </summary>
        public static bool WouldEnqueue(string token, string title, string artist)
        {
            return ClassifyEnqueue(token, title, artist) == ScrobbleEnqueueResult.Queued;
        }

        /// <summary>
        /// Classifies why Enqueue would return ScrobbleEnqueueResult.NoToken,
        /// ScrobbleEnqueueResult.NoMetadata, or ScrobbleEnqueueResult.Queued.
        /// </summary>
        public static ScrobbleEnqueueResult ClassifyEnqueue(string token, string title, string artist)
        {
            // The token is checked first, so a listen lacking both a token and metadata is
            // reported as NoToken.
            if (string.IsNullOrEmpty(token))
                return ScrobbleEnqueueResult.NoToken;
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
                return ScrobbleEnqueueResult.NoMetadata;
            return ScrobbleEnqueueResult.Queued;
        }
    }

    public static class ListenBrainzScrobbler
    {
        /// <summary>
        /// Returns null for a missing or empty lookup so callers can fall back with ?? to the plain
        /// name. Otherwise it picks the native localization and strips links from its text.
        /// </summary>
        internal static string GetNativeTextForScrobble(LocalizedTextLookup ltl)
        {
            if (ltl is null || ltl.List.Count == 0)
                return null;
            return LibraryUtils.StripLinks(LocalizationPicker.GetNativeLocalization(ltl)?.Text);
        }

        /// <summary>Extract Album Release.Id (mb sooid, type 62) from track's album source IDs.</summary>
        private static string ExtractReleaseMbid(TrackLite track)
        {
            // The first type-62 id that holds a GUID wins. Non-GUID ids of that type are skipped
            // and the scan goes on, and the result is null if none match.
            foreach (long id in track.Album.GetSourceIds())
            {
                if (TinySooid.GetType(id) == 62)
                {
                    Sooid so = TinySooid.Get(id);
                    if (so.IsGuid)
                        return so.GuidData.ToString();
                }
            }
            return null;
        }

        /// <summary>Extract Artist Id (mb type 94) from track's performers.</summary>
        private static List<string> ExtractArtistMbids(TrackLite track)
        {
            // Stays null unless some performer has a matching GUID id, and later code tests for
            // null before using the list.
            List<string> mbids = null;
            foreach (Credit credit in track.Credits.Where(x => x.Type == CreditType.Performer))
            {
                foreach (long id in credit.Performer.GetSourceIds())
                {
                    if (TinySooid.GetType(id) == 94)
                    {
                        Sooid so = TinySooid.Get(id);
                        if (so.IsGuid)
                        {
                            if (mbids is null) mbids = new List<string>();
                            mbids.Add(so.GuidData.ToString());
                            // Only the first GUID id per performer is taken. The outer loop then
                            // moves on to the next performer.
                            break;
                        }
                    }
                }
            }
            return mbids;
        }

        internal static string GetTrackLevelPerformersString(TrackLite t)
        {
            // Joins every performer credit with ", ", preferring the native localized name over
            // the plain one. With no performer credits the result is an empty string, which
            // callers replace with the album artist.
            return string.Join(", ", t.Credits.Where(x => x.Type == CreditType.Performer).Select(x => GetNativeTextForScrobble(x.Performer.LocalizedName) ?? x.Performer.Name));
        }

        /// <summary>
        /// No play-length check applies because playback has only begun. The submission is
        /// fire-and-forget, and anything other than a TransportTrack is ignored.
        /// </summary>
        public static void NotifyMediaStartedPlaying(State state, IPlayable media, Api.Profile profile)
        {
            if (!(media is TransportTrack))
                return;
            TrackLite track = (media as TransportTrack).Track;
            int length_seconds = track.LengthSeconds;
            string title = track.Title;
            string album_title = track.Album.Title;
            string album_artist = GetNativeTextForScrobble(track.Album.LocalizedPerformedBy) ?? track.Album.PerformedBy;
            // Various-artists albums credit the track-level performers. Every other album uses the
            // album artist.
            string artist = track.Album.IsVariousArtists ? GetTrackLevelPerformersString(track) : album_artist;
            if (string.IsNullOrEmpty(artist))
                artist = album_artist;
            string token = profile.ListenBrainzToken;
            if (string.IsNullOrEmpty(token))
                return;
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
                return;
            string release_mbid = ExtractReleaseMbid(track);
            List<string> artist_mbids = ExtractArtistMbids(track);
            // No recording MBID is passed, so only artist and release MBIDs can reach the service.
            _ScrobbleNowPlaying(token, title, artist, album_title, length_seconds, null, artist_mbids, release_mbid);
        }

        /// <summary>
        /// Returns the shared completed false task when the media is not a track or a gate fails.
        /// Otherwise it returns the submission's own success task.
        /// </summary>
        public static Task<bool> NotifyMediaDonePlaying(State state, IPlayable media, Api.Profile profile, int secondsplayed)
        {
            if (!(media is TransportTrack))
                return _not_submitted;
            TrackLite track = (media as TransportTrack).Track;
            int length_seconds = track.LengthSeconds;
            string title = track.Title;
            string album_title = track.Album.Title;
            string album_artist = GetNativeTextForScrobble(track.Album.LocalizedPerformedBy) ?? track.Album.PerformedBy;
            string artist = track.Album.IsVariousArtists ? GetTrackLevelPerformersString(track) : album_artist;
            if (string.IsNullOrEmpty(artist))
                artist = album_artist;
            string token = profile.ListenBrainzToken;
            if (!ScrobbleGates.WouldSubmitDonePlaying(length_seconds, secondsplayed, token, title, artist))
                return _not_submitted;
            // The listen is stamped with its start time in Unix seconds, found by subtracting the
            // seconds played from now. Playing 200 seconds stamps the listen 200 seconds before
            // the call.
            long ts = (long)(DateTime.UtcNow.AddSeconds(0 - secondsplayed) - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            string release_mbid = ExtractReleaseMbid(track);
            List<string> artist_mbids = ExtractArtistMbids(track);
            return _ScrobbleDonePlaying(token, title, artist, album_title, ts, length_seconds, null, artist_mbids, release_mbid);
        }

        /// <summary>
        /// The caller supplies the metadata directly, so no MBIDs are looked up or sent.
        /// </summary>
        public static void NotifyChannelMediaStartedPlaying(State state, string title, string artist, string album, int? lengthSeconds, Api.Profile profile)
        {
            string token = profile.ListenBrainzToken;
            if (string.IsNullOrEmpty(token))
                return;
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
                return;
            Debug.WriteDebug("ListenBrainz channel START: {0} - {1}", new object[] { artist, title });
            _ScrobbleNowPlaying(token, title, artist, album, lengthSeconds, null);
        }

        public static Task<bool> NotifyChannelMediaDonePlaying(State state, string title, string artist, string album, int? lengthSeconds, Api.Profile profile, int secondsplayed)
        {
            string token = profile.ListenBrainzToken;
            if (!ScrobbleGates.WouldSubmitChannelDonePlaying(lengthSeconds, secondsplayed, token, title, artist))
                return _not_submitted;
            Debug.WriteDebug("ListenBrainz channel DONE: {0} - {1}", new object[] { artist, title });
            long ts = (long)(DateTime.UtcNow.AddSeconds(0 - secondsplayed) - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            return _ScrobbleDonePlaying(token, title, artist, album, ts, lengthSeconds, null);
        }

        /// <summary>
        /// Async void, so callers cannot await it. Every exception is caught and logged here, so
        /// none escapes to the caller.
        /// </summary>
        static async void _ScrobbleNowPlaying(string usertoken, string title, string artist, string album, int? lengthseconds, string recordingMbid, List<string> artistMbids = null, string releaseMbid = null)
        {
            Debug.WriteDebug("ListenBrainz NOW PLAYING: {0} - {1}", new object[] { artist, title });
            try
            {
                var result = await new Zalsabex.ListenBrainz.WebServices(usertoken).SubmitPlayingNow(artist, title, album, recordingMbid, artistMbids, releaseMbid);
                if (!result.Success)
                    Debug.WriteWarning("ListenBrainz now-playing submission failed");
            }
            catch (Exception e)
            {
                Debug.WriteWarning("ListenBrainz couldn't post now-playing: " + e.ToString());
            }
        }

        /// <summary>
        /// Yields true only when the service reports success. Thrown exceptions are logged and
        /// turned into false.
        /// </summary>
        static async Task<bool> _ScrobbleDonePlaying(string usertoken, string title, string artist, string album, long timestampseconds, int? lengthseconds, string recordingMbid, List<string> artistMbids = null, string releaseMbid = null)
        {
            Debug.WriteDebug("ListenBrainz LISTEN: {0} - {1}", new object[] { artist, title });
            try
            {
                var result = await new Zalsabex.ListenBrainz.WebServices(usertoken).SubmitSingle(timestampseconds, artist, title, album, lengthseconds, recordingMbid, artistMbids, releaseMbid);
                if (!result.Success)
                    Debug.WriteWarning("ListenBrainz listen submission failed");
                return result.Success;
            }
            catch (Exception e)
            {
                Debug.WriteWarning("ListenBrainz couldn't post listen: " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// A single completed task is reused for every early return, so none of them allocates.
        /// </summary>
        static readonly Task<bool> _not_submitted = Task.FromResult(false);
        /// <summary>
        /// Enqueue fills this list and the debounce timer drains it. Scrobble puts failed batches
        /// back, and they wait for the next flush that a later Enqueue triggers.
        /// </summary>
        static List<TrackScrobbleInfo> _pending_scrobbles = new List<TrackScrobbleInfo>();
        const int MaxTracksPerScrobble = 50;
        static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// A missing token returns before the snapshot is built. Title and artist are then checked
        /// on the snapshot, after the artist fallback has been applied.
        /// </summary>
        public static ScrobbleEnqueueResult Enqueue((Api.Profile profile, TrackLite track, DateTime timestamp) scrobble)
        {
            if (string.IsNullOrEmpty(scrobble.profile.ListenBrainzToken))
                return ScrobbleEnqueueResult.NoToken;
            var track_scrobble_info = new TrackScrobbleInfo(scrobble.profile, scrobble.track, scrobble.timestamp);
            // Skip scrobbles with no artist or title metadata
            ScrobbleEnqueueResult classification = ScrobbleGates.ClassifyEnqueue(track_scrobble_info.ListenBrainzToken, track_scrobble_info.TrackTitle, track_scrobble_info.Artist);
            if (classification != ScrobbleEnqueueResult.Queued)
                return classification;
            _pending_scrobbles.Add(track_scrobble_info);
            OnScrobblesAdded();
            return ScrobbleEnqueueResult.Queued;
        }

        static void OnScrobblesAdded()
        {
            // Each call bumps the sequence, and a timer flushes only if no later call has happened
            // since it was set. For example, enqueues at t=0 and t=4 give one flush at t=14 that
            // sends both listens.
            int debounce_seq = ++_debounce_seq;
            // With the batcharcscrobbles switch, no timer is scheduled until at least 200 listens
            // are pending.
            if (CommandLine.Get("batcharcscrobbles") != null)
            {
                if (_pending_scrobbles.Count < 200)
                {
                    Log.WriteDebug($"listenbrainz batching: pending scrobbles count: {_pending_scrobbles.Count}");
                    return;
                }
            }
            CallingThread.Current.AddOneShotTimer(DebounceInterval, () =>
            {
                if (debounce_seq != _debounce_seq)
                    return;
                // A copy is handed over, so clearing the shared list right after does not touch
                // what Scrobble iterates.
                Scrobble(new List<TrackScrobbleInfo>(_pending_scrobbles));
                _pending_scrobbles.Clear();
            });
        }
        static int _debounce_seq = 0;

        /// <summary>
        /// Holds the values a batched listen needs, read from the profile and track when the listen
        /// is enqueued.
        /// </summary>
        private class TrackScrobbleInfo
        {
            public TrackScrobbleInfo(Api.Profile profile, TrackLite track, DateTime timestamp)
            {
                ListenBrainzToken = profile.ListenBrainzToken;
                TrackTitle = track.Title;
                // The given timestamp is used as-is, with no subtraction of seconds played, and
                // the cast drops fractional seconds.
                Timestamp = (long)(timestamp - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
                AlbumTitle = track.Album.Title;
                AlbumArtist = GetNativeTextForScrobble(track.Album.LocalizedPerformedBy) ?? track.Album.PerformedBy;
                string performers = track.Album.IsVariousArtists ? GetTrackLevelPerformersString(track) : AlbumArtist;
                if (string.IsNullOrEmpty(performers))
                    performers = AlbumArtist;
                Artist = performers;
                DurationSeconds = track.LengthSeconds;
                // Left null, so the recording_mbid field is never added for batched listens.
                RecordingMbid = null;
                ReleaseMbid = ExtractReleaseMbid(track);
                ArtistMbids = ExtractArtistMbids(track);
            }

            internal string ListenBrainzToken { get; }
            internal string TrackTitle { get; }
            internal long Timestamp { get; }
            internal string Artist { get; }
            internal string AlbumArtist { get; }
            internal string AlbumTitle { get; }
            internal int? DurationSeconds { get; }
            internal string RecordingMbid { get; }
            internal List<string> ArtistMbids { get; }
            internal string ReleaseMbid { get; }
        }

        /// <summary>
        /// Keeps the latest rate-limit info per token, stored from any batch response that carried
        /// it. It paces the next batch sent with the same token.
        /// </summary>
        static readonly Dictionary<string, RateLimitInfo> _rate_limit_state = new Dictionary<string, RateLimitInfo>();

        static async void Scrobble(List<TrackScrobbleInfo> scrobbles)
        {
            List<string> distinct_tokens = scrobbles.Select(x => x.ListenBrainzToken).Distinct().ToList();
            foreach (string token in distinct_tokens)
            {
                // Each token's listens are split into batches of up to MaxTracksPerScrobble.
                foreach (var batch in scrobbles.Where(x => x.ListenBrainzToken == token).ToList().Partition(MaxTracksPerScrobble))
                {
                    if (_rate_limit_state.TryGetValue(token, out var rate_limit))
                    {
                        // Fewer than 5 requests left waits for the reported reset, or 10 seconds
                        // if none was given. From 5 to 19 left pauses 500 ms, and 20 or more, or
                        // an unknown count, sends at once.
                        if (rate_limit.Remaining.HasValue && rate_limit.Remaining.Value < 5)
                        {
                            int wait = rate_limit.ResetInSeconds ?? 10;
                            Log.WriteWarning($"ListenBrainz rate limit low ({rate_limit.Remaining} remaining), backing off for {wait} seconds");
                            await Task.Delay(TimeSpan.FromSeconds(wait));
                        }
                        else if (rate_limit.Remaining.HasValue && rate_limit.Remaining.Value < 20)
                        {
                            await Task.Delay(TimeSpan.FromMilliseconds(500));
                        }
                    }
                    // Builds the listens array, where each entry holds listened_at plus
                    // track_metadata with artist, track, optional release name and
                    // additional_info.
                    JList listens = new JList();
                    foreach (TrackScrobbleInfo scrobble in batch)
                    {
                        var track_metadata = new JDictionary();
                        track_metadata["artist_name"] = scrobble.Artist;
                        track_metadata["track_name"] = scrobble.TrackTitle;
                        if (!string.IsNullOrEmpty(scrobble.AlbumTitle))
                            track_metadata["release_name"] = scrobble.AlbumTitle;

                        var additional_info = new JDictionary();
                        if (!string.IsNullOrEmpty(scrobble.RecordingMbid))
                            additional_info["recording_mbid"] = scrobble.RecordingMbid;
                        if (scrobble.ArtistMbids != null && scrobble.ArtistMbids.Count > 0)
                        {
                            JList artist_mbids = new JList();
                            foreach (string mb in scrobble.ArtistMbids)
                                artist_mbids.Add(mb);
                            additional_info["artist_mbids"] = artist_mbids;
                        }
                        if (!string.IsNullOrEmpty(scrobble.ReleaseMbid))
                            additional_info["release_mbid"] = scrobble.ReleaseMbid;
                        if (scrobble.DurationSeconds.HasValue)
                            additional_info["duration_ms"] = scrobble.DurationSeconds.Value * 1000;
                        additional_info["submission_client"] = "Zalsabex";
                        if (Debug.Version != null)
                            additional_info["submission_client_version"] = Debug.Version.DisplayValue;
                        if (additional_info.Count > 0)
                            track_metadata["additional_info"] = additional_info;

                        var listen = new JDictionary();
                        listen["listened_at"] = scrobble.Timestamp;
                        listen["track_metadata"] = track_metadata;
                        listens.Add(listen);
                    }
                    Log.WriteDebug($"ListenBrainz - Scrobbling {listens.Count} tracks");
                    SubmitResult result;
                    try
                    {
                        result = await new WebServices(token).SubmitBatch(listens);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteWarning("ListenBrainz couldn't post batch: " + e.ToString());
                        // Kept pending so the listens are sent with the next flush.
                        _pending_scrobbles.AddRange(batch);
                        continue;
                    }
                    // Rate-limit info is stored even when the submission failed, so it still paces
                    // the next batch.
                    if (result.RateLimit != null)
                        _rate_limit_state[token] = result.RateLimit;
                    if (!result.Success)
                    {
                        Debug.WriteWarning("ListenBrainz batch scrobble failed");
                        _pending_scrobbles.AddRange(batch);
                    }
                }
            }
        }
    }
}
