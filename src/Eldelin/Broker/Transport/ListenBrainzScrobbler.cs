/*
 * Decides when a play counts as a listen and sends now-playing and listen submissions to
 * ListenBrainz, either for library tracks, for channel metadata, or through a batch queue. For
 * library tracks, the notify methods build artist strings. They then ask State.Music for source
 * track ids and submit from inside that callback, so a recording id can be attached. Submissions
 * use fire-and-forget async methods that catch and log every exception. Enqueue adds plays to a
 * static pending list and bumps a debounce counter. OnScrobblesAdded schedules a one-shot timer,
 * and only the latest timer drains the list into Scrobble. Scrobble groups plays by token, chunks
 * them, delays according to per-token rate limit state, and requeues failed chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Base;
using Eldelin;
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;
using Eldelin.ListenBrainz;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    ///     handles logic for listenbrainz scrobbling, such as determining whether a track should trigger a scrobble and handling the submission
    /// </summary>
    public static class ListenBrainzScrobbler
    {
        /// <summary>
        /// Chunk size passed to Partition when a token's pending scrobbles are split for
        /// SubmitBatch.
        /// </summary>
        const int MaxTracksPerScrobble = 50;

        /// <summary>
        /// Incremented on every enqueue. A timer flushes only if its captured value still equals
        /// this, so a burst of enqueues produces one flush ten seconds after the last one.
        /// </summary>
        static int _debounce_seq = 0;
        /// <summary>
        /// Holds scrobbles awaiting the next flush. The debounce timer empties it, and Scrobble
        /// refills it with chunks whose batch submission failed.
        /// </summary>
        static List<TrackScrobbleInfo> _pending_scrobbles = new List<TrackScrobbleInfo>();
        static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Keyed by token. Holds the last rate limit info a batch response returned for that token,
        /// and is read before each chunk to choose a delay. An entry is replaced only when a
        /// response carries rate limit info.
        /// </summary>
        static Dictionary<string, RateLimitInfo> _rate_limit_state = new Dictionary<string, RateLimitInfo>();

        /// <summary>
        /// Returns null for a missing or empty lookup so callers can fall back to the plain name
        /// with ??. Otherwise it takes the native localization's text and strips links from it.
        /// </summary>
        internal static string GetNativeTextForScrobble(LocalizedTextLookup ltl)
        {
            if (ltl == null || ltl.List.Count == 0)
            {
                return null;
            }

            string temp = LocalizationPicker.GetNativeLocalization(ltl)?.Text;

            return LibraryUtils.StripLinks(temp);
        }

        internal static string GetTrackLevelPerformersString(TrackLite t)
        {
            // Joins performer-type credits with ", ". Each credit uses the performer's native
            // localized name, or Name when that is null. With no performer credits the result is
            // an empty string, which the notify methods treat as missing.
            return string.Join(", ", t.Credits.Where(x => x.Type == CreditType.Performer).Select(x => ListenBrainzScrobbler.GetNativeTextForScrobble(x.Performer.LocalizedName) ?? x.Performer.Name));
        }

        /// <summary>
        /// A track must be longer than the minimum (30 s) to count. It then scrobbles once 240 s or
        /// at least half its length has been played. For a 300 s track, 150 s played gives true
        /// (150 is not below 300/2) and 149 gives false. A 600 s track counts at 240 s, and a 30 s
        /// track never counts.
        /// </summary>
        public static bool ShouldScrobble(int lengthSeconds, int secondsPlayed)
        {
            // A positive setting replaces both the 30 s minimum and the 240 s cutoff with the same
            // value; zero or an absent setting keeps the defaults.
            int testing_threshold_seconds = Bits.Get("zalsabex.broker.plays.testing_threshold_seconds").GetInt(0);

            int minimum_required_play_duration_diff = testing_threshold_seconds > 0 ? testing_threshold_seconds : 30;
            int play_duration_cutoff_diff = testing_threshold_seconds > 0 ? testing_threshold_seconds : 240;

            // if file is less and 30s then don't scrobble it
            if (lengthSeconds <= minimum_required_play_duration_diff)
            {
                return false;
            }

            // scrobble at 240 second mark or at half of length
            return (secondsPlayed >= play_duration_cutoff_diff || !(secondsPlayed < (lengthSeconds / 2)));
        }

        /// <summary>
        /// Channel streams may have no known length. With a length, the track rules apply; without
        /// one, only the cutoff (240 s or the testing threshold) matters.
        /// </summary>
        public static bool ShouldScrobbleChannel(int? lengthSeconds, int secondsPlayed)
        {
            int testing_threshold_seconds = Bits.Get("zalsabex.broker.plays.testing_threshold_seconds").GetInt(0);
            int play_duration_cutoff_diff = testing_threshold_seconds > 0 ? testing_threshold_seconds : 240;

            if (lengthSeconds.HasValue)
            {
                return ShouldScrobble(lengthSeconds.Value, secondsPlayed);
            }

            return secondsPlayed >= play_duration_cutoff_diff;
        }




        /// <summary>
        ///     call when media is about to start playing
        /// </summary>
        public static void NotifyMediaStartedPlaying(State state, IPlayable media, Profile profile)
        {
            // Only TransportTrack carries the track metadata used below; any other playable is
            // ignored.
            if (!(media is TransportTrack))
            {
                return;
            }

            var track_info = (media as TransportTrack).Track;

            // record playing
            int length = (int)track_info.LengthSeconds;
            string title = track_info.Title;
            string album = track_info.Album.Title;

            // The album artist prefers the native localized performed-by text and falls back to
            // the raw PerformedBy string.
            string albumArtistString = GetNativeTextForScrobble(track_info.Album.LocalizedPerformedBy) ?? track_info.Album.PerformedBy;
            // Various-artists albums use track-level performers. If that yields an empty string
            // because there are no performer credits, the album artist is used instead.
            string artistString = track_info.Album.IsVariousArtists ? GetTrackLevelPerformersString(track_info) : albumArtistString;
            if (string.IsNullOrEmpty(artistString))
            {
                artistString = albumArtistString;
            }

            var usertoken = profile.ListenBrainzToken;
            if (usertoken == null)
            {
                return;
            }

            // Look up an MB recording id from source-track ids when available
            state.Music.GetSourceTrackIds(track_info, new ResultCallback<IList<long>>(result =>
            {
                // Stays null unless a usable id is found; the submission is sent either way.
                string recordingMbid = null;

                if (result.IsSuccess)
                {
                    // find track GUIDs among the source id list (prefer external MB ids)
                    Sooid? mbGuid = result.Value.Where(x => TinySooid.GetType(x) == (int)SooidType.Guid).Select(x => (Sooid?)TinySooid.Get(x)).FirstOrDefault();
                    // The nullable cast makes FirstOrDefault return null when no source id has the
                    // Guid type, so this branch is skipped and no id is sent.
                    if (mbGuid.HasValue)
                    {
                        var s = mbGuid.Value;
                        // A Guid-typed id may hold either a Guid or a string. A string is used
                        // only if it parses as a Guid.
                        if (s.IsGuid)
                        {
                            recordingMbid = s.GuidData.ToString();
                        }
                        else if (s.IsString)
                        {
                            string raw = s.StringData;
                            if (Guid.TryParse(raw, out _))
                            {
                                recordingMbid = raw;
                            }
                        }
                    }
                }
                else if (result.Status != Status.NotFound)
                {
                    // NotFound is treated as an ordinary outcome and not logged. Other failures
                    // are logged, and the submission still goes out without an id.
                    Log.WriteWarning("[listenbrainz] failed to get source trackids: {0}", result);
                }

                // Called inside the callback, so it runs only after the id lookup completes.
                // Artist and release ids are always null here.
                _ScrobbleNowPlaying(usertoken, title, artistString, album, length, recordingMbid, null, null);
            }));
        }

        /// <summary>
        ///     call when media is 'done playing'
        /// </summary>
        public static void NotifyMediaDonePlaying(State state, IPlayable media, Profile profile, int secondsplayed)
        {
            if (!(media is TransportTrack))
            {
                return;
            }

            var track_info = (media as TransportTrack).Track;

            // record playing
            int length = (int)track_info.LengthSeconds;
            string title = track_info.Title;
            string album = track_info.Album.Title;
            string albumArtistString = GetNativeTextForScrobble(track_info.Album.LocalizedPerformedBy) ?? track_info.Album.PerformedBy;
            string artistString = track_info.Album.IsVariousArtists ? GetTrackLevelPerformersString(track_info) : albumArtistString;
            if (string.IsNullOrEmpty(artistString))
            {
                artistString = albumArtistString;
            }

            // The threshold check comes before the token check and the id lookup, so plays that
            // don't qualify trigger no lookup.
            if (!ShouldScrobble(length, secondsplayed))
            {
                return;
            }

            // get utc now-secondsplayed as unix timestamp
            var timestamptime = DateTime.UtcNow.AddSeconds(0 - secondsplayed);
            // The listen time is the estimated start of the play, in Unix seconds. For example, a
            // play that ends at 12:04:00 UTC after 240 s gives 12:00:00 UTC. Both values are taken
            // before the asynchronous lookup, so its delay does not shift the time.
            var timestamp = (long)(timestamptime - new DateTime(1970, 1, 1)).TotalSeconds;

            var usertoken = profile.ListenBrainzToken;
            if (usertoken == null)
            {
                return;
            }
            // Look up an MB recording id from source-track ids when available
            state.Music.GetSourceTrackIds(track_info, new ResultCallback<IList<long>>(result =>
            {
                string recordingMbid = null;

                if (result.IsSuccess)
                {
                    // find track GUIDs among the source id list (prefer external MB ids)
                    Sooid? mbGuid = result.Value.Where(x => TinySooid.GetType(x) == (int)SooidType.Guid).Select(x => (Sooid?)TinySooid.Get(x)).FirstOrDefault();
                    if (mbGuid.HasValue)
                    {
                        var s = mbGuid.Value;
                        if (s.IsGuid)
                        {
                            recordingMbid = s.GuidData.ToString();
                        }
                        else if (s.IsString)
                        {
                            string raw = s.StringData;
                            if (Guid.TryParse(raw, out _))
                            {
                                recordingMbid = raw;
                            }
                        }
                    }
                }
                else if (result.Status != Status.NotFound)
                {
                    Log.WriteWarning("[listenbrainz] failed to get source trackids: {0}", result);
                }

                // Sent as a single listen right away rather than through the batch queue.
                _ScrobbleDonePlaying(usertoken, title, artistString, album, timestamp, length, recordingMbid, null, null);
            }));
        }


        /// <summary>
        /// Channel metadata arrives as plain strings, so no recording id lookup is done.
        /// </summary>
        public static void NotifyChannelMediaStartedPlaying(State state, string title, string artist, string album, int? lengthSeconds, Profile profile)
        {
            string usertoken = profile.ListenBrainzToken;

            if (usertoken == null)
            {
                return;
            }

            // Both title and artist are required; album and length may be missing.
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
            {
                return;
            }

            Debug.WriteDebug(@"ListenBrainz channel START: {0} - {1}", artist, title);

            _ScrobbleNowPlaying(usertoken, title, artist, album, lengthSeconds, null, null, null);
        }

        /// <summary>
        /// Returns true once a listen submission has been started. The submission is not awaited,
        /// so true does not mean the server accepted it.
        /// </summary>
        public static bool NotifyChannelMediaDonePlaying(State state, string title, string artist, string album, int? lengthSeconds, Profile profile, int secondsplayed)
        {
            string usertoken = profile.ListenBrainzToken;

            if (usertoken == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
            {
                return false;
            }

            if (!ShouldScrobbleChannel(lengthSeconds, secondsplayed))
            {
                return false;
            }

            Debug.WriteDebug(@"ListenBrainz channel DONE: {0} - {1}", artist, title);

            // get utc now-secondsplayed as unix timestamp
            var timestamptime = DateTime.UtcNow.AddSeconds(0 - secondsplayed);
            var timestamp = (long)(timestamptime - new DateTime(1970, 1, 1)).TotalSeconds;

            _ScrobbleDonePlaying(usertoken, title, artist, album, timestamp, lengthSeconds, null, null, null);

            return true;
        }


        /// <summary>
        /// async void, so callers cannot await it. The try/catch keeps any exception from escaping
        /// to the caller's context.
        /// </summary>
        private static async void _ScrobbleNowPlaying(string usertoken, string title, string artist, string album, int? lengthseconds, string recordingMbid, List<string> artistMbids, string releaseMbid)
        {

            Debug.WriteDebug(@"ListenBrainz NOW PLAYING: {0} - {1}", artist, title);

            try
            {
                var wsobj = new WebServices(usertoken);

                // A non-success response is only logged; nothing is retried.
                var nowplaying_response = await wsobj.SubmitPlayingNow(artist, title, album, recordingMbid, artistMbids, releaseMbid);

                if (!nowplaying_response.Success)
                {
                    Debug.WriteWarning("ListenBrainz now-playing submission failed");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("ListenBrainz couldn't post now-playing: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same fire-and-forget pattern. A failed single listen is logged and dropped, while a
        /// failed batch chunk is requeued.
        /// </summary>
        private static async void _ScrobbleDonePlaying(string usertoken, string title, string artist, string album, long timestampseconds, int? lengthseconds, string recordingMbid, List<string> artistMbids, string releaseMbid)
        {
            Debug.WriteDebug(@"ListenBrainz LISTEN: {0} - {1}", artist, title);

            try
            {
                var wsobj = new WebServices(usertoken);

                var listen_result = await wsobj.SubmitSingle(timestampseconds, artist, title, album, lengthseconds, recordingMbid, artistMbids, releaseMbid);

                if (!listen_result.Success)
                {
                    Debug.WriteWarning("ListenBrainz listen submission failed");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("ListenBrainz couldn't post listen: " + ex.ToString());
            }
        }


        /// <summary>
        /// The tuple holds the profile, the track, and the time of the play. A null or empty token
        /// drops the scrobble before it is queued.
        /// </summary>
        public static void Enqueue((Profile, TrackLite, DateTime) scrobble)
        {
            if (string.IsNullOrEmpty(scrobble.Item1.ListenBrainzToken))
            {
                return;
            }

            _pending_scrobbles.Add(new TrackScrobbleInfo(scrobble.Item1, scrobble.Item2, scrobble.Item3));

            OnScrobblesAdded();
        }

        private static void OnScrobblesAdded()
        {
            // Captures this call's sequence number for the timer's check.
            int current_seq = ++ListenBrainzScrobbler._debounce_seq;

            // With the batcharcscrobbles command-line option, no timer is scheduled until 200 or
            // more scrobbles are pending. Past that point, each enqueue schedules a timer again.
            if (EldelinCommandLine.Get("batcharcscrobbles") != null && ListenBrainzScrobbler._pending_scrobbles.Count < 200)
            {
                Log.WriteDebug($"listenbrainz batching: pending scrobbles count: {ListenBrainzScrobbler._pending_scrobbles.Count}");
                return;
            }

            // The timer is registered on the thread that called Enqueue.
            var thread = CallingThread.Current;
            thread.AddOneShotTimer(DebounceInterval, () =>
            {
                // Any enqueue after this timer was set bumps the counter, so only the last timer
                // in a burst flushes.
                if (current_seq != ListenBrainzScrobbler._debounce_seq)
                {
                    return; // a newer batch arrived while this timer was running
                }

                // Copying and then clearing means scrobbles enqueued during the async submission
                // wait for a later flush. Chunks requeued on failure are also not resent in this
                // pass.
                var batch = new List<TrackScrobbleInfo>(ListenBrainzScrobbler._pending_scrobbles);
                ListenBrainzScrobbler._pending_scrobbles.Clear();

                ListenBrainzScrobbler.Scrobble(batch);
            });
        }

        /// <summary>
        /// Processes tokens one by one and chunks one by one, awaiting each request. An exception
        /// ends the method, so remaining chunks are neither sent nor requeued.
        /// </summary>
        private static async void Scrobble(List<TrackScrobbleInfo> scrobbles)
        {
            try
            {
            // all same token
            var tokens = scrobbles.Select(x => x.ListenBrainzToken).Distinct().ToList();

            foreach (var token in tokens)
            {
                foreach (var batch in scrobbles.Where(x => x.ListenBrainzToken == token).ToList().Partition(MaxTracksPerScrobble))
                {
                    // Uses the limit reported by this token's previous response. Below 5
                    // remaining, it waits ResetInSeconds, or 10 s if that is unknown. Below 20, it
                    // waits 500 ms. Otherwise there is no delay. For example, 3 remaining with a
                    // reset of 42 waits 42 s.
                    if (_rate_limit_state.TryGetValue(token, out var rateLimit))
                    {
                        if (rateLimit.Remaining.HasValue && rateLimit.Remaining.Value < 5)
                        {
                            // Critical: back off immediately until reset window
                            int waitSeconds = rateLimit.ResetInSeconds ?? 10;
                            Log.WriteWarning($"ListenBrainz rate limit low ({rateLimit.Remaining} remaining), backing off for {waitSeconds} seconds");
                            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(waitSeconds));
                        }
                        else if (rateLimit.Remaining.HasValue && rateLimit.Remaining.Value < 20)
                        {
                            // Warning: slow down slightly between requests
                            await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(500));
                        }
                    }

                    // Each entry carries listened_at and track_metadata.
                    var scrobbleArray = new Base.JList();

                    foreach (var item in batch)
                    {
                        Base.JDictionary trackMetadata = new Base.JDictionary();
                        trackMetadata["artist_name"] = item.Artist;
                        trackMetadata["track_name"] = item.TrackTitle;
                        // Optional fields are added only when they have a value.
                        if (!string.IsNullOrEmpty(item.AlbumTitle)) trackMetadata["release_name"] = item.AlbumTitle;

                        // additional_info per LB docs
                        Base.JDictionary additionalInfo = new Base.JDictionary();
                        if (!string.IsNullOrEmpty(item.RecordingMbid)) additionalInfo["recording_mbid"] = item.RecordingMbid;

                        if (item.ArtistMbids != null && item.ArtistMbids.Count > 0)
                        {
                            var lbArray = new Base.JList();
                            foreach (var mb in item.ArtistMbids)
                            {
                                lbArray.Add(mb);
                            }
                            additionalInfo["artist_mbids"] = lbArray;
                        }
                        
                        if (!string.IsNullOrEmpty(item.ReleaseMbid)) additionalInfo["release_mbid"] = item.ReleaseMbid;
                        // Seconds become milliseconds, so 215 s is sent as 215000.
                        if (item.DurationSeconds.HasValue) additionalInfo["duration_ms"] = item.DurationSeconds.Value * 1000;
                        additionalInfo["submission_client"] = @"Zalsabex";
                        additionalInfo["submission_client_version"] = @"Zalsabex";

                        if (additionalInfo.Count > 0)
                        {
                            trackMetadata["additional_info"] = additionalInfo;
                        }
                        
                        var entry = new Base.JDictionary();
                        // Unix seconds, computed when the play was enqueued.
                        entry["listened_at"] = item.Timestamp;
                        entry["track_metadata"] = trackMetadata;

                        scrobbleArray.Add(entry);
                    }

                    Log.WriteDebug($"ListenBrainz - Scrobbling {scrobbleArray.Count} tracks");

                    var webServices = new WebServices(token);
                    var response = await webServices.SubmitBatch(scrobbleArray);

                    // Update rate limit state from response
                    if (response.RateLimit != null)
                    {
                        // Stored before the success check, so even a failed response updates the
                        // delay for the next chunk.
                        ListenBrainzScrobbler._rate_limit_state[token] = response.RateLimit;
                    }

                    // A failed batch is logged and queued again, so it is sent with the next flush.
                    if (!response.Success)
                    {
                        Debug.WriteWarning(@"ListenBrainz batch scrobble failed");
                        // AddRange schedules no timer, so these wait until a later Enqueue sets
                        // one.
                        ListenBrainzScrobbler._pending_scrobbles.AddRange(batch);
                    }
                }
            }
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("ListenBrainz couldn't post batch: " + ex.ToString());
            }
        }

        /// <summary>
        /// Snapshot of one queued play, taken at enqueue time from the profile and the track.
        /// </summary>
        private class TrackScrobbleInfo
        {
            internal string ListenBrainzToken { get; }
            internal string TrackTitle { get; }
            internal long Timestamp { get; }

            internal string? Artist { get; }
            internal string? AlbumArtist { get; }
            internal string AlbumTitle { get; }
            internal int? DurationSeconds { get; }

            // optional MusicBrainz ids
            internal string? RecordingMbid { get; }
            internal List<string>? ArtistMbids { get; }
            internal string? ReleaseMbid { get; }

            public TrackScrobbleInfo(Profile profile, TrackLite track, DateTime timestamp)
            {
                ListenBrainzToken = profile.ListenBrainzToken;
                TrackTitle = track.Title;
                // DateTime subtraction ignores DateTimeKind, so this is Unix seconds only when the
                // caller passes a UTC time.
                Timestamp = (long)(timestamp - new DateTime(1970, 1, 1)).TotalSeconds;

                AlbumTitle = track.Album.Title;

                AlbumArtist = GetNativeTextForScrobble(track.Album.LocalizedPerformedBy) ?? track.Album.PerformedBy;
                // Here an empty various-artists performer string is kept as is, without the
                // album-artist fallback the notify methods apply.
                Artist = track.Album.IsVariousArtists ? ListenBrainzScrobbler.GetTrackLevelPerformersString(track) : AlbumArtist;

                // The cast drops any fractional seconds of the track length.
                DurationSeconds = (int)track.LengthSeconds;

                // no MB ids at this point
                RecordingMbid = null;
                ArtistMbids = null;
                ReleaseMbid = null;
            }
        }
    }
}
