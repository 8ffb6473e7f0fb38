using Zalsabex.Audio;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Base;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Transport.Radio
{
    /// <summary>
    /// Retry policy per URL: one quick restart of the same URL, then the next URL. A stream that
    /// played steadily for SteadyPlay before failing is always restarted and gets its quick restart
    /// back.
    /// </summary>
    sealed class ChannelRecovery
    {
        internal enum RecoveryAction { RestartSameUrl, NextUrl }
        internal static readonly TimeSpan SteadyPlay = TimeSpan.FromSeconds(60);

        TimeSpan? _started;
        bool _quick_restart_left = true;

        public bool IsRecovering { get; private set; }

        // Arm the single fast restart for the current URL.
        public void NewUrl() { _quick_restart_left = true; _started = null; }

        // Started() supplies the SteadyPlay measurement
        public void Started(TimeSpan now) { _started = now; }

        /// <summary>
        /// Example: started at 10 s and failed at 80 s gives 70 s, at least 60 s, so the same URL
        /// restarts. Started at 10 s and failed at 30 s: the first such failure restarts and the
        /// next returns NextUrl. A failure with no Started since the last NewUrl or Failed counts
        /// as not steady.
        /// </summary>
        public RecoveryAction Failed(TimeSpan now)
        {
            // Elapsed-since-start is monotonic; Started is set iff \u22651 media event has arrived.
            // (now - _started) >= SteadyPlay means was steady
            bool was_steady = _started is TimeSpan t && now - t >= SteadyPlay;
            _started = null;
            IsRecovering = true;

            if (was_steady) { _quick_restart_left = true; return RecoveryAction.RestartSameUrl; }

            bool restart = _quick_restart_left;
            _quick_restart_left = false;
            return restart ? RecoveryAction.RestartSameUrl : RecoveryAction.NextUrl;
        }

        public void Recovered() { IsRecovering = false; }
    }

    class InternetChannelPlayer : IChannelPlayer
    {
        /// <summary>
        /// Static so every player measures with the same monotonic clock; only differences between
        /// its elapsed readings are used.
        /// </summary>
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly ChannelRecovery _recovery = new ChannelRecovery();

        readonly State _state;
        Zone _zone;
        bool _stopped;

        InternetChannelMedia _media;
        string _url;
        InternetChannelUrlProcessor _proc;
        Sooid _profileid;

        public InternetChannelPlayer(State state, InternetChannelMedia media, Sooid profileid)
        {
            _profileid = profileid;
            _media = media;
            _state = state;
            // URLs with the excluded scheme prefix are never handed to the processor.
            _proc = new InternetChannelUrlProcessor(ClientUserAgent.Instance, media.MediaUrls.Where(x => !x.StartsWith("tunein://", StringComparison.Ordinal)), int.MaxValue);
        }

        public void Play(Zone zone)
        {
            _zone = zone;
            _Play();
        }

        public void NotifySeek(int seconds, int accountingseconds, int accountingmaxpos, IPlayable current)
        {
            // no-op
        }

        /// <summary>
        /// Marks the start for the steady-play check on the current URL before the media records
        /// its own start.
        /// </summary>
        public void NotifyStartedPlayingMedia()
        {
            // get reasonable start channel playback time which ignore failed urls
            _recovery.Started(_clock.Elapsed);

            _media.NotifyStartedPlaying(_profileid, DateTime.UtcNow);
        }

        /// <summary>
        /// The restart path replays the URL captured at failure and skips NewUrl, so the quick
        /// restart stays spent and a second early failure moves on. The next-URL path goes through
        /// _Play, which re-arms it. The finish is forwarded to the media in every case, which also
        /// stops its metadata polling.
        /// </summary>
        public void NotifyFinishedPlayingMedia(Zone zone, bool error, int accountingseconds, IPlayable media)
        {
            if (error)
            {
                var restart_delayMs = Bits.Get("zalsabex.broker.core.liveradio_stream_restart_delay").GetInt(500);
                var currentUrl = _url;
                var action = _recovery.Failed(_clock.Elapsed);

                if (currentUrl == null || action == ChannelRecovery.RecoveryAction.NextUrl)
                {
                    Log.WriteTrace("NotifyFinishedPlayingMedia, Advancing to next URL after {0}ms delay", restart_delayMs);
                    // delay before switching url in case this was due to a subscriber failure while we were buffering - in which case playback has already stopped
                    CallingThread.Current.AddOneShotTimer(restart_delayMs, () =>
                    {
                        // If the zone has moved to another player, clear the recovering flag and
                        // stop without playing.
                        if (!_zone.LL_IsChannelPlayer(this)) { _recovery.Recovered(); return; }
                        _Play();
                    });
                }
                else
                {
                    Log.WriteTrace("NotifyFinishedPlayingMedia, Attempting to restart channel after {0}ms delay, url {1}", restart_delayMs, currentUrl);
                    CallingThread.Current.AddOneShotTimer(restart_delayMs, () =>
                    {
                        // Cleared before the zone check so the flag does not stay set when the
                        // zone has moved on.
                        _recovery.Recovered();
                        if (!_zone.LL_IsChannelPlayer(this)) return;
                        var media_sooid = TinySooid.Get(_media.MediaId);
                        _zone.LL_Play(_profileid, new AudioPlaybackInfo(_media.MediaId, Locations.Internet, MakeChannelUrl(currentUrl), null, media_sooid, null), _media, new Dictionary<string, string> { { "item_type", "channel" } });
                    });
                }
            }

            _media.NotifyFinishedPlaying(zone, _profileid, accountingseconds, error);
        }

        public bool IsRecovering { get { return _recovery.IsRecovering; } }

        public bool CanSkip { get { return false; } }
        /// <summary>
        /// CanSkip is false, so callers are expected not to call this.
        /// </summary>
        public void Skip(Callback<bool> cb_didskip)
        {
            throw new InvalidOperationException();
        }

        public void ProcessInfo(string name, string value)
        {
            // Other info names are ignored.
            if (name == "subtitle")
                _media.UpdateSubtitle(value);
        }

        /// <summary>
        /// Recovered runs on every callback, even when the player was stopped or replaced. A null
        /// URL means the processor has none left, which ends playback with a network alert.
        /// Otherwise the new URL re-arms the quick restart before it plays.
        /// </summary>
        private void _Play()
        {
            _proc.GetNextStreamUrl(url =>
            {
                _recovery.Recovered();
                if (_stopped || !_zone.LL_IsChannelPlayer(this))
                    return;

                if (url == null)
                {
                    _state.Alert(new Alert(AlertType.Error, "Radio", "radio_network_error", null, _zone.ZoneId));
                    Log.WriteTrace("Channel Playback Ended");
                    if (Ended != null) Ended(this);
                }
                else
                {
                    _url = url;
                    _recovery.NewUrl();
                    Log.WriteTrace("_Play, Attempting to play channel URL: " + _url);
                    var media_sooid = TinySooid.Get(_media.MediaId);
                    _zone.LL_Play(_profileid, new AudioPlaybackInfo(_media.MediaId, Locations.Internet, MakeChannelUrl(_url), null, media_sooid, null), _media, new Dictionary<string, string> { { "item_type", "channel" } });
                }
            }, 0);
        }

        static string MakeChannelUrl(string url)
        {
            return "channel://" + UrlEncoding.Encode(url);
        }
        /// <summary>
        /// Only blocks later URL callbacks in _Play; the same-URL restart timer checks the zone
        /// instead.
        /// </summary>
        public void Stop() { _stopped = true; }
        public event Callback<IChannelPlayer> Ended;
    }
}
