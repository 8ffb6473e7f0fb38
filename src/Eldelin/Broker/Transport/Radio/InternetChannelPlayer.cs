/*
 * Plays one internet channel in a zone by trying its stream URLs in turn. _Play asks the URL
 * processor for the next URL and passes it to the zone's LL_Play; a null URL means none are left,
 * so an alert is raised and Ended fires. After an error the same URL is replayed once after a
 * delay, and the next error moves on to the next URL. Stop only sets a flag that pending callbacks
 * check.
 */
using Base;
using CalriRio;
using Zalsabex.Audio;
using Eldelin.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Broker.Transport.Radio;

internal class InternetChannelPlayer : IChannelPlayer {
    readonly State _state;
    Zone _zone;
    bool _stopped;
    InternetChannelMedia _media;
    string _url;
    InternetChannelUrlProcessor _proc;
    Sooid _profileid;
    /// <summary>
    /// The zone is kept because _Play and the delayed retries use it later.
    /// </summary>
    public void Play(Zone zone) {
        _zone = zone;
        _Play();
    }

    public void NotifySeek(int seconds, int accountingseconds, int accountingmaxpos, IPlayable current) {

    }

    public void NotifyStartedPlayingMedia() {
        _media.NotifyStartedPlaying(_profileid, DateTime.UtcNow);
    }

    public void NotifyFinishedPlayingMedia(Zone zone, bool error, int accountingseconds, IPlayable media) {
        if (error) {
            // The delay comes from a setting, 500 ms by default.
            var retry_delay_ms = Bits.Get("zalsabex.broker.core.liveradio_stream_restart_delay").GetInt(500);
            if (_url == null) {
                Log.WriteTrace("NotifyFinishedPlayingMedia, Advancing to next URL after {0}ms delay", retry_delay_ms);
                // _url is null once the current URL has had its one retry, so the next URL is
                // tried.
                CallingThread.Current.AddOneShotTimer(retry_delay_ms, () => {
                    _Play();
                });
            } else {
                Log.WriteTrace("NotifyFinishedPlayingMedia, Attempting to restart channel after {0}ms delay, url {1}", retry_delay_ms, _url);
                CallingThread.Current.AddOneShotTimer(retry_delay_ms, () => {
                    if (_stopped) {
                        return;
                    }
                    var sid = TinySooid.Get(_media.MediaId);
                    _zone.LL_Play(_profileid, new AudioPlaybackInfo(_media.MediaId, Locations.Internet, "channel://" + Utils.UrlEncode(_url), null, sid, null), _media, new Dictionary<string, string> { { "item_type", "channel" } });
                    // Clearing _url marks the retry as used, so a further error advances to the
                    // next URL.
                    _url = null;
                });
            }
        }
        // The media is told of every finish, error or not, which cancels its metadata polling.
        _media.NotifyFinishedPlaying(zone, _profileid, accountingseconds, error);
    }

    public bool CanSkip {
        get { return false; }
    }

    public void Skip(Callback<bool> cb_didskip) {
        throw new InvalidOperationException();
    }

    public void ProcessInfo(string name, string value) {
        if (name == "subtitle") {
            _media.UpdateSubtitle(value);
        }
    }

    public InternetChannelPlayer(State state, InternetChannelMedia media, Sooid profileid) {
        _profileid = profileid;
        _media = media;
        _state = state;
        _proc = new InternetChannelUrlProcessor(media.MediaUrls.Where(x => !x.StartsWith("tunein://", StringComparison.Ordinal)), int.MaxValue);
    }
    
    private void _Play() {
        _proc.GetNextStreamUrl(delegate (string url) {
            if (_stopped) {
                return;
            }
            if (url == null) {
                _state.Alert(new Alert(AlertType.Problem, "Radio", "radio_network_error", null, _zone.ZoneId));
                Log.WriteTrace("Channel Playback Ended");
                if (Ended != null) {
                    Ended(this);
                }
            } else {
                _url = url;
                Log.WriteTrace("_Play, Attempting to play channel URL: " + _url);
                var sid = TinySooid.Get(_media.MediaId);
                _zone.LL_Play(_profileid, new AudioPlaybackInfo(_media.MediaId, Locations.Internet, "channel://" + Utils.UrlEncode(_url), null, sid, null), _media, new() { { "item_type", "channel" } });
            }
        });

    }

    /// <summary>
    /// Only sets the flag; timer and URL callbacks still pending see it and return without playing.
    /// </summary>
    public void Stop() {
        _stopped = true;
    }

    public event Callback<IChannelPlayer> Ended;
}
