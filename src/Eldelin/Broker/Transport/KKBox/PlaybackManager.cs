/*
 * Turns KKBOX media ids into playable track media and stream info for the broker's playback layer.
 * Each asynchronous method posts its work onto the state's media thread, calls the KKBox service
 * from there, and posts the outcome back through the context that the media thread passed in, so
 * cb_result never runs on the service's reply thread. Track deserialization reads the local music
 * library instead of the service. Playback info joins the stream URL with loudness data from the
 * metadata cache when that data is present. Channels are not handled: no channel types are
 * declared, and DeserializeChannel throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eldelin.Broker.Api;
using Eldelin.Broker.KKBox;
using Eldelin.Broker.Transport;

using Zalsabex.Analytics;
using Base;
using Zalsabex.KKBox;

using ResultCallback = Base.ResultCallback;

namespace Eldelin.Broker.Transport.KKBox
{
    /// <summary>
    /// Playback handler for KKBOX tracks. It follows the same thread and callback rules as the Zenvenex
    /// handler.
    /// </summary>
    public class PlaybackManager : global::Eldelin.Broker.PlaybackManager
    {
        /// <summary>
        /// Shared broker state, used here for the media thread, the KKBox service, the music
        /// library, the metadata cache and alerts.
        /// </summary>
        internal readonly State _state;

        private readonly Dictionary<Sooid,DateTime> _starttimes = new Dictionary<Sooid,DateTime>();

        public PlaybackManager(State state)
        {
            _state = state;
        }

        public override byte[] TrackSooidTypes
        {
            // Only 207 is handled in DeserializeTrack; 205 and 206 raise InvalidOperationException
            // there.
            get { return new byte[] { 207, 205, 206 }; }
        }

        public override byte[] ChannelSooidTypes
        {
            // An empty list, so this handler claims no channel Sooid types. This matches
            // DeserializeChannel, which only throws.
            get { return new byte[] { }; }
        }

        public override TrackMedia DeserializeTrack(TrackMediaData media)
        {
            // Only type 207 is rebuilt. A library miss throws MediaNotFoundException.
            switch(TinySooid.GetType(media.TrackId))
            {
                case 207:
                    var kkbox_track = _state.Music.Library.GetTrackLite(media.TrackId);
                    if (kkbox_track==null)
                        throw new MediaNotFoundException();
                    return new TrackMedia(kkbox_track, media.PlaylistItemId);
            }
            throw new InvalidOperationException();
        }

        public override ChannelMedia DeserializeChannel(ChannelMediaData media)
        {
            // Reached for any channel data, because this handler takes no channel types.
            throw new NotSupportedException();
        }

        public override void CreateAlbum(Sooid profileid, long mediaid, bool favoritesonly, bool includehidden,
            ResultCallback<IList<TrackMedia>> cb_result)
        {
            // profileid, favoritesonly and includehidden are not read, so every track the service
            // returns for the album is used.
            _state.MediaThread.Post(cx =>
            {
                _state.KKBox.GetAlbumTrackLites(mediaid, result =>
                {
                    if (result.IsSuccess)
                    {
                        // Album tracks are built without a playlist item id, unlike CreateTrack,
                        // which passes its id through.
                        TrackMedia[] ret = result.Value.Select(x => new TrackMedia(x)).ToArray();
                        cx.Post(() => cb_result(ret));
                        return;
                    }
                    // Every failure status turns into NotFound.
                    cx.Post(() => cb_result(Status.NotFound));
                });
            });
        }

        public override void CreateTrack(Sooid profileid, long mediaid, long? playlistitemid, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _state.MediaThread.Post(cx =>
            {
                TrackLite track;
                // Uses the cached track when available, otherwise fetches it. Either path gives a
                // single-item list.
                if (_state.KKBox.TryGetExistingTrackLite(mediaid, out track))
                {
                    // The cached path still posts through cx instead of calling cb_result
                    // directly, so the callback arrives the same way as on the fetch path.
                    TrackMedia[] ret = new[] { new TrackMedia(track, playlistitemid) };
                    cx.Post(() => cb_result(ret));
                    return;
                }

                _state.KKBox.GetTrackLite(mediaid, result =>
                {
                    if (result.IsSuccess)
                    {
                        TrackMedia[] ret = new[] { new TrackMedia(result.Value, playlistitemid) };
                        cx.Post(() => cb_result(ret));
                        return;
                    }
                    // As with albums, any fetch failure is reported as NotFound, whatever the
                    // service's own status was.
                    cx.Post(() => cb_result(Status.NotFound));
                });
            });
        }

        public override void GetPlaybackInfo(Sooid zoneid, IPlayable media, long mediaid, ResultCallback<AudioPlaybackInfo> cb_result)
        {
            _state.MediaThread.Post(cx =>
            {
                _state.KKBox.GetPlaybackUrl(mediaid, result =>
                {
                    // The id is derived from mediaid before the success check, because both the
                    // info on success and the warning on failure use it.
                    var trackid = TinySooid.Get(mediaid);
                    if(result.IsSuccess)
                    {
                        // Built from the media id, the KKBOX location and the URL the service
                        // returned. Loudness fields are filled in below only when cached data
                        // exists.
                        var info = new AudioPlaybackInfo(mediaid, Locations.KKBox, result.Value, null, trackid);
                        Zalsabex.ServiceProxies.MetadataService2.Track raw_track;
                        // Loudness comes from the metadata cache only. On a miss, playback goes
                        // ahead without gain or peak.
                        Eldelin.Broker.Api.TrackLite track = _state.Metadata.GetCachedTrackLite(mediaid, out raw_track);
                        if (track != null)
                        {
                            // Gain is copied as it is. Linear peaks are converted to dB.
                            if (raw_track.trackGain != null)
                                info.TrackGainDb = raw_track.trackGain;
                            if (raw_track.trackPeak != null)
                                info.TrackPeakDb = TransportUtil.LinearGainToDbGain(raw_track.trackPeak.Value);
                            Zalsabex.ServiceProxies.MetadataService2.Album raw_album;
                            // The album lookup needs the cached track's album id.
                            if (_state.Metadata.GetCachedAlbumLite(track.Album.AlbumId, out raw_album) != null)
                            {
                                if (raw_album.albumGain != null)
                                    info.AlbumGainDb = raw_album.albumGain;
                                if (raw_album.albumPeak != null)
                                    info.AlbumPeakDb = TransportUtil.LinearGainToDbGain(raw_album.albumPeak.Value);
                            }
                        }
                        // Posted whether or not loudness data was found. Fields that were not set
                        // keep AudioPlaybackInfo's defaults.
                        cx.Post(() => cb_result(info));
                        return;
                    }
                    // Only a territory refusal alerts the user. Other failures are logged and
                    // returned with no alert.
                    if(result.Status==KKBoxStatus.NotAuthorizedForTerritory)
                    {
                        // The alert carries the requesting zone's id, so it is tied to that zone.
                        _state.Alert(new Alert(AlertType.Warning, "kkbox", "kkbox_not_in_territory", null, zoneid));
                    }
                    Debug.WriteWarning($"[kkbox/media] could not get playback info for {trackid}: {result}");
                    // The failure is rewrapped as a Result<AudioPlaybackInfo>, so the caller
                    // receives the failure in the type it expects.
                    cx.Post(() => cb_result(new Result<AudioPlaybackInfo>(result)));
                });
            });
        }

        private void _ReportNoPlaybackInfo(Sooid zoneid)
        {
            EventManager.Instance.Report(new Event { Type = "core.kkbox.account_error" });
            SentryHelper.AddBreadcrumb("KKBOX account error", "streaming", Crumb.Warning, "_ReportNoPlaybackInfo");
            _state.Alert(new Alert(AlertType.Warning, "KKBOX", "kkbox_account_error", null, zoneid));
        }

        public override bool NotifyCorruptMedia(Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            // Corrupt media raises no alert here. Returning false leaves the handling to the
            // caller.
            return false;
        }

        public override void NotifyMediaTooSlow(Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            // Unlike corrupt media, slow media always raises a warning alert for the zone.
            _state.Alert(new Alert(AlertType.Warning, "KKBOX", "kkbox_media_slow", null, zone.ZoneId));
        }

        /// <summary>
        /// No playback events are forwarded for KKBOX.
        /// </summary>
        public override void NotifyPlaybackStarted(Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
        }

        /// <summary>
        /// Playback end is ignored as well. The accounting seconds and the maximum position are not
        /// used.
        /// </summary>
        public override void NotifyPlaybackEnded(Zone zone, IPlayable media, Sooid? profileid,
            int accountingseconds, int accountingmaxpos, AudioPlaybackInfo info)
        {
        }
    }
}
