/*
 * Reports playback to Last.fm. A track start sends track.updateNowPlaying, and a finished track
 * sends track.scrobble once ScrobbleGates allows it. Both carry artist, album and duration fields
 * worked out from the track's album and credits. Enqueue takes another path: it collects scrobble
 * records in a static pending list, and a debounce timer later sends them in batches grouped by
 * session token. Every response goes through ResponseIsOk, and failures are only logged.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Eldelin.Broker;

namespace Zalsabex.Broker.Transport
{
    public static class LastFmScrobbler
    {
        /// <summary>
        /// Snapshot of one queued scrobble, with every value already formatted as a string for the
        /// indexed batch arguments that Scrobble builds.
        /// </summary>
        private class TrackScrobbleInfo
        {
            internal string ScrobblerToken { get; }
            internal string TrackTitle { get; }
            internal string Timestamp { get; }
            internal string Artist { get; }
            internal string AlbumArtist { get; }
            internal string AlbumTitle { get; }
            internal string DurationSeconds { get; }

            public TrackScrobbleInfo(Api.Profile profile, TrackLite track, DateTime timestamp)
            {
                ScrobblerToken = profile.ScrobblerToken;
                TrackTitle = track.Title;
                // Whole seconds since 1970-01-01; the cast truncates fractions. DateTime
                // subtraction ignores Kind, so the value is only right if the caller passes a UTC
                // time. For example, 1970-01-02 00:00 gives "86400".
                Timestamp = ((int) (timestamp - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString("0");
                AlbumTitle = track.Album.Title;
                // Prefers the native localization of the album performer and falls back to the
                // plain PerformedBy string.
                AlbumArtist = GetNativeTextForScrobble(track.Album.LocalizedPerformedBy)
                              ?? track.Album.PerformedBy;
                var artist = track.Album.IsVariousArtists
                    ? GetTrackLevelPerformersString(track)
                    : AlbumArtist;
                // A various-artists album with no Performer credits yields "" from the join, so
                // the album artist is used instead.
                if (string.IsNullOrEmpty(artist)) artist = AlbumArtist;
                Artist = artist;
                DurationSeconds = track.LengthSeconds.ToString("0");
            }

        }
        /// <summary>
        /// Upper bound on entries in one batched track.scrobble request. Scrobble uses it to
        /// partition each token's list.
        /// </summary>
        private const int MaxTracksPerScrobble = 50;
        
        /// <summary>
        /// Shared between Enqueue and the debounce timer callback. The callback copies the list,
        /// then clears it.
        /// </summary>
        private static List<TrackScrobbleInfo> _pending_scrobbles = new List<TrackScrobbleInfo>();
        private static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Bumped on every enqueue. A timer callback only sends if its captured value is still
        /// current, so only the last timer in a burst fires.
        /// </summary>
        private static int _debounce_seq;

        /// <summary>
        /// Finds the first &lt;lfm ...&gt; start tag in the reply. Only that tag's attributes are
        /// checked for the status.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex _lfm_open_tag =
            new System.Text.RegularExpressions.Regex(@"<lfm\b[^>]*>",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        /// <summary>
        /// The \1 backreference requires the closing quote to match the opening one, so status="ok"
        /// and status='ok' match.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex _lfm_status_ok =
            new System.Text.RegularExpressions.Regex(@"\bstatus\s*=\s*([""'])ok\1",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// A null reply counts as failure. For example, &lt;lfm status="ok"&gt; returns true and
        /// &lt;lfm status="failed"&gt; returns false. A status attribute elsewhere in the document
        /// is ignored.
        /// </summary>
        internal static bool ResponseIsOk(string xml)
        {
            if (xml == null)
            {
                return false;
            }
            var m = _lfm_open_tag.Match(xml);
            return m.Success && _lfm_status_ok.IsMatch(m.Value);
        }

        /// <summary>
        /// Returns null when there is no lookup or it has no entries, so callers can fall back to a
        /// plain name with ??.
        /// </summary>
        internal static string GetNativeTextForScrobble(LocalizedTextLookup ltl)
        {
            if (ltl == null || ltl.List.Count == 0)
                return null;
            return LibraryUtils.StripLinks(
                LocalizationPicker.GetNativeLocalization(ltl)?.Text);
        }

        /// <summary>
        /// Joins the native or plain names of Performer credits with ", ", for example "A, B". With
        /// no performer credits the result is an empty string, not null.
        /// </summary>
        internal static string GetTrackLevelPerformersString(TrackLite t)
        {
            return string.Join(", ", t.Credits.Where(x => x.Type == CreditType.Performer)
                                                .Select(x => GetNativeTextForScrobble(x.Performer.LocalizedName)
                                                             ?? x.Performer.Name));
        }

        /// <summary>
        /// Fire-and-forget now-playing update. Anything other than a TransportTrack is ignored, and
        /// nothing is sent without a token, a title and an artist. The artist is chosen the same
        /// way as in TrackScrobbleInfo.
        /// </summary>
        public static void NotifyMediaStartedPlaying(State state, IPlayable media, Api.Profile profile)
        {
            if (!(media is TransportTrack))
                return;
            var track = ((TransportTrack) media).Track;

            var t = track.LengthSeconds;
            var title = track.Title;
            var rawAlbumArtist = GetNativeTextForScrobble(track.Album.LocalizedPerformedBy)
                                 ?? track.Album.PerformedBy;
            var artist = track.Album.IsVariousArtists
                ? GetTrackLevelPerformersString(track)
                : rawAlbumArtist;
            if (string.IsNullOrEmpty(artist)) artist = rawAlbumArtist;

            var album = track.Album.Title;
            var token = profile.ScrobblerToken;
            if (string.IsNullOrEmpty(token))
                return;
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
                return;

            // Stays null, so no mbid argument is sent.
            string m = null;
            _ScrobbleNowPlaying(token, profile.ProfileId, title, artist, rawAlbumArtist, album, m, t);
        }


        /// <summary>
        /// One completed false task, reused for every case that submits nothing.
        /// </summary>
        private static readonly Task<bool> _not_submitted = Task.FromResult(false);

        /// <summary>
        /// Same artist logic as the start notification. ScrobbleGates decides eligibility from the
        /// length, the seconds played, the token, the title and the artist. The returned task
        /// reports whether Last.fm accepted the scrobble.
        /// </summary>
        public static Task<bool> NotifyMediaDonePlaying(State state, IPlayable media, Api.Profile profile, int secondsplayed)
        {
            if (!(media is TransportTrack))
                return _not_submitted;
            var track = ((TransportTrack) media).Track;

            var t = track.LengthSeconds;
            var title = track.Title;
            var rawAlbumArtist = GetNativeTextForScrobble(track.Album.LocalizedPerformedBy)
                                 ?? track.Album.PerformedBy;
            var artist = track.Album.IsVariousArtists
                ? GetTrackLevelPerformersString(track)
                : rawAlbumArtist;
            if (string.IsNullOrEmpty(artist)) artist = rawAlbumArtist;

            var album = track.Album.Title;

            var token = profile.ScrobblerToken;
            if (!ScrobbleGates.WouldSubmitDonePlaying(t, secondsplayed, token, title, artist))
                return _not_submitted;

            // The scrobble timestamp is the play start, not the end. For example, 200 seconds
            // played at 12:00:00 UTC gives the Unix time of 11:56:40.
            var timestamp = (int) (DateTime.UtcNow.AddSeconds(0 - secondsplayed) - new DateTime(1970, 1, 1, 0, 0, 0))
                .TotalSeconds;
            string m = null;
            return _ScrobbleDonePlaying(token, profile.ProfileId, title, artist, timestamp, rawAlbumArtist, album, m, t);
        }

        /// <summary>
        /// Channel plays supply their own strings, so no album artist or mbid is sent. Any null
        /// album or length is simply omitted.
        /// </summary>
        public static void NotifyChannelMediaStartedPlaying(State state, string title, string artist, string album, int? lengthSeconds,
            Api.Profile profile)
        {
            var token = profile.ScrobblerToken;
            if (string.IsNullOrEmpty(token))
                return;
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
                return;

            Eldelin.Debug.WriteDebug("Lastfm channel START: profile={0} {1} - {2}",
                profile.ProfileId, artist, title);
            _ScrobbleNowPlaying(token, profile.ProfileId, title, artist, null, album, null, lengthSeconds);
        }

        public static Task<bool> NotifyChannelMediaDonePlaying(State state, string title, string artist, string album, int? lengthSeconds,
            Api.Profile profile, int secondsplayed)
        {
            var token = profile.ScrobblerToken;
            if (!ScrobbleGates.WouldSubmitChannelDonePlaying(lengthSeconds, secondsplayed, token, title, artist))
                return _not_submitted;

            Eldelin.Debug.WriteDebug("Lastfm channel DONE: profile={0} {1} - {2}",
                profile.ProfileId, artist, title);
            var timestamp = (int) (DateTime.UtcNow.AddSeconds(0 - secondsplayed) - new DateTime(1970, 1, 1, 0, 0, 0))
                .TotalSeconds;
            return _ScrobbleDonePlaying(token, profile.ProfileId, title, artist, timestamp, null, album, null, lengthSeconds);
        }

        /// <summary>
        /// Async void, so callers cannot await or observe failure. Exceptions are caught and
        /// logged, and a null reply ends the call silently.
        /// </summary>
        private static async void _ScrobbleNowPlaying(string accesstoken, Sooid profileid, string title, string artist,
                                                      string albumartist, string album, string mbztrackid, int? lengthseconds)
        {
            Eldelin.Debug.WriteDebug("Lastfm START: profile={0} {1} - {2}", profileid, artist, title);
            try
            {
                var lfm = new Zalsabex.LastFm.WebServices();
                lfm.SessionKey = accesstoken;

                var args = new Dictionary<string, string>{{"track", title},{"artist", artist}};
                if (albumartist != null)
                    args["albumArtist"] = albumartist;
                if (album != null)
                    args["album"] = album;
                if (mbztrackid != null)
                    args["mbid"] = mbztrackid;
                if (lengthseconds != null)
                    args["duration"] = lengthseconds.Value.ToString("0");

                // Flattens the dictionary into alternating key and value entries. For example,
                // {track: X, artist: Y} becomes [track, X, artist, Y].
                var args_array = args.Aggregate(new List<string>(),
                                                (list, kvp) =>
                                                {
                                                    list.Add(kvp.Key);
                                                    list.Add(kvp.Value);
                                                    return list;
                                                },
                                                list => list.ToArray());
                var xml = await lfm.Request("track.updateNowPlaying", args_array, usepost: true);
                if (xml == null)
                    return;
                if (!ResponseIsOk(xml))
                    Eldelin.Debug.WriteWarning("Lastfm post failed: " + xml);
            }
            catch (Exception x)
            {
                Eldelin.Debug.WriteWarning("Lastfm couldn't post: " + x);
            }
        }

        /// <summary>
        /// Returns true only when the reply passes ResponseIsOk. A null reply or any exception
        /// yields false.
        /// </summary>
        private static async Task<bool> _ScrobbleDonePlaying(string accesstoken, Sooid profileid, string title, string artist, 
                                                     int timestampseconds, string albumartist, string album, string mbztrackid, 
                                                     int? lengthseconds)
        {
            Eldelin.Debug.WriteDebug("Lastfm DONE: profile={0} {1} - {2}", profileid, artist, title);
            try
            {
                var lfm = new Zalsabex.LastFm.WebServices();
                lfm.SessionKey = accesstoken;

                var args = new Dictionary<string, string>
                {
                    {"track", title},
                    {"artist", artist},
                    {"timestamp", timestampseconds.ToString("0")}
                };
                if (albumartist != null)
                    args["albumArtist"] = albumartist;
                if (album != null)
                    args["album"] = album;
                if (mbztrackid != null)
                    args["mbid"] = mbztrackid;
                if (lengthseconds != null)
                    args["duration"] = lengthseconds.Value.ToString("0");

                var args_array = args.Aggregate(new List<string>(),
                                                (list, kvp) =>
                                                {
                                                    list.Add(kvp.Key);
                                                    list.Add(kvp.Value);
                                                    return list;
                                                },
                                                list => list.ToArray());
                var xml = await lfm.Request("track.scrobble", args_array, usepost: true);
                if (xml == null)
                {
                    return false;
                }
                var ok = ResponseIsOk(xml);
                if (!ok)
                    Eldelin.Debug.WriteWarning("Lastfm post failed: " + xml);
                return ok;
            }
            catch (Exception x)
            {
                Eldelin.Debug.WriteWarning("Lastfm couldn't post: " + x);
                return false;
            }
        }

        /// <summary>
        /// The token check runs before building TrackScrobbleInfo. ClassifyEnqueue may still reject
        /// the entry, and only a Queued result adds it to the pending list and restarts the
        /// debounce.
        /// </summary>
        public static ScrobbleEnqueueResult Enqueue((Profile, TrackLite, DateTime) scrobble)
        {
            if (string.IsNullOrEmpty(scrobble.Item1.ScrobblerToken))
                return ScrobbleEnqueueResult.NoToken;

            var tinfo = new TrackScrobbleInfo(scrobble.Item1, scrobble.Item2, scrobble.Item3);
            var result = ScrobbleGates.ClassifyEnqueue(tinfo.ScrobblerToken, tinfo.TrackTitle, tinfo.Artist);
            if (result != ScrobbleEnqueueResult.Queued)
                return result;

            _pending_scrobbles.Add(tinfo);
            OnScrobblesAdded();
            return ScrobbleEnqueueResult.Queued;
        }

        private static void OnScrobblesAdded()
        {
            // The captured seq ties the timer below to this call. A later call bumps
            // _debounce_seq, which turns this timer's callback into a no-op.
            var seq = ++_debounce_seq;
            // When the batcharcscrobbles option is present, no timer is started until the pending
            // count reaches 200. The items just wait for a later enqueue.
            if (CommandLine.Get("batcharcscrobbles") != null && _pending_scrobbles.Count < 200)
            {
                Log.WriteDebug($"lastfm batching: pending scrobbles count: {_pending_scrobbles.Count}");
                return;
            }
            // Debounces sends: three enqueues 2 seconds apart produce one send 10 seconds after
            // the third.
            Zalsabex.CallingThread.Current.AddOneShotTimer(DebounceInterval, () =>
            {
                if (seq != _debounce_seq)
                    return;
                // A copy is passed because Scrobble iterates asynchronously. Clearing or new
                // additions to the shared list then cannot affect the batch being sent.
                Scrobble(new List<TrackScrobbleInfo>(_pending_scrobbles));
                _pending_scrobbles.Clear();
            });
        }

        /// <summary>
        /// Groups scrobbles by session token and splits each group into batches of at most
        /// MaxTracksPerScrobble. For example, 120 scrobbles with one token make three requests of
        /// 50, 50 and 20 entries, keyed track[0], artist[0] and so on. Exceptions are not caught
        /// here.
        /// </summary>
        private static async void Scrobble(List<TrackScrobbleInfo> scrobbles)
        {
            var tokens = scrobbles.Select(x => x.ScrobblerToken).Distinct().ToList();
            foreach (var token in tokens)
            {
                foreach (var batch in scrobbles.Where(x => x.ScrobblerToken == token)
                                               .ToList()
                                               .Partition(MaxTracksPerScrobble))
                {
                    var index = 0;
                    var args = new Dictionary<string, string>();
                    foreach (var tinfo in batch)
                    {
                        args.Add($"track[{index}]", tinfo.TrackTitle);
                        args.Add($"artist[{index}]", tinfo.Artist);
                        args.Add($"duration[{index}]", tinfo.DurationSeconds);
                        args.Add($"timestamp[{index}]", tinfo.Timestamp);
                        if (tinfo.AlbumArtist != null)
                            args.Add($"albumArtist[{index}]", tinfo.AlbumArtist);
                        if (tinfo.AlbumTitle != null)
                            args.Add($"album[{index}]", tinfo.AlbumTitle);
                        index++;
                    }

                    // Waits one second before each batch request, so consecutive requests are at
                    // least a second apart.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    Log.WriteDebug($"Lastfm - Scrobbling {index} tracks to last fm");

                    var lfm = new Zalsabex.LastFm.WebServices();
                    lfm.SessionKey = token;

                    var args_array = args.Aggregate(new List<string>(),
                        (list, kvp) =>
                        {
                            list.Add(kvp.Key);
                            list.Add(kvp.Value);
                            return list;
                        },
                        list => list.ToArray());
                    var xml = await lfm.Request("track.scrobble", args_array, usepost: true);
                    // A null reply returns from the whole method, so remaining batches and tokens
                    // are not sent.
                    if (xml == null)
                        return;
                    if (!ResponseIsOk(xml))
                        Eldelin.Debug.WriteWarning("Lastfm post failed: " + xml);
                }
            }
        }

    }


}
