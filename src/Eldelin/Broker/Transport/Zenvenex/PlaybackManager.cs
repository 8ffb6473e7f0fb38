/*
 * Adapts the broker's playback interface to the service reached through _state.Zenvenex. Requests
 * to build track or album media, and to fetch a playback URL, run on _state.MediaThread, and each
 * outcome is posted back through the context cx handed to that work, so cb_result runs there and
 * not on the service callback's thread. Cached metadata from _state.Metadata adds gain and peak
 * values to playback info. A failed playback-info lookup and corrupt media both raise the same
 * account-error report for the zone, while start, end and seek notices go straight to the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eldelin.Broker.Api;
using Eldelin.Broker.Zenvenex;
using Eldelin.Broker.Transport;

using Zalsabex.Analytics;
using Base;
using Zalsabex.Zenvenex;

using ResultCallback = Base.ResultCallback;

using Debug=DalriVik.Debug;

namespace Eldelin.Broker.Transport.Zenvenex
{
    /// <summary>
    /// Playback handler for Zenvenex tracks. Heavy work runs on the media thread, and each result goes
    /// back through the context that posted it.
    /// </summary>
    public class PlaybackManager : global::Eldelin.Broker.PlaybackManager
    {
        /// <summary>
        /// Holds the media thread, service client, metadata cache, library and alert sink; it is
        /// set once in the constructor.
        /// </summary>
        internal readonly State _state;

        public PlaybackManager(State state)
        {
            _state = state;
        }

        public override byte[] TrackSooidTypes
        {
            // A new array is built on each read, so no caller can change what later callers see.
            get { return new byte[] { 221, 219, 220 }; }
        }

        public override byte[] ChannelSooidTypes
        {
            // No channel types are claimed, which matches DeserializeChannel always throwing.
            get { return new byte[] { }; }
        }

        public override TrackMedia DeserializeTrack(TrackMediaData media)
        {
            switch(TinySooid.GetType(media.TrackId))
            {
                case 221:
                    // Looks the track up in the local library and not the service, so this runs
                    // synchronously. A missing track becomes MediaNotFoundException, and any other
                    // type code falls through to InvalidOperationException.
                    var zenvenex_track = _state.Music.Library.GetTrackLite(media.TrackId);
                    if (zenvenex_track==null)
                        throw new MediaNotFoundException();
                    return new TrackMedia(zenvenex_track, media.PlaylistItemId);
            }
            throw new InvalidOperationException();
        }

        public override ChannelMedia DeserializeChannel(ChannelMediaData media)
        {
            throw new NotSupportedException();
        }

        public override void CreateAlbum(Sooid profileid, long mediaid, bool favoritesonly, bool includehidden,
            ResultCallback<IList<TrackMedia>> cb_result)
        {
            _state.MediaThread.Post(cx =>
            {
                // profileid, favoritesonly and includehidden are not consulted here. Any failure
                // is reported as Status.NotFound and not as the service's own result.
                _state.Zenvenex.GetAlbumTrackLites(mediaid, result =>
                {
                    if (result.IsSuccess)
                    {
                        TrackMedia[] ret = result.Value.Select(x => new TrackMedia(x)).ToArray();
                        cx.Post(() => cb_result(ret));
                        return;
                    }
                    cx.Post(() => cb_result(Status.NotFound));
                });
            });
        }

        public override void CreateTrack(Sooid profileid, long mediaid, long? playlistitemid, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _state.MediaThread.Post(cx =>
            {
                TrackLite track;
                // A cached track lite avoids a service round trip; GetTrackLite asks the service
                // only when the cache misses.
                if (_state.Zenvenex.TryGetExistingTrackLite(mediaid, out track))
                {
                    TrackMedia[] ret = new[] { new TrackMedia(track, playlistitemid) };
                    cx.Post(() => cb_result(ret));
                    return;
                }

                _state.Zenvenex.GetTrackLite(mediaid, result =>
                {
                    if (result.IsSuccess)
                    {
                        TrackMedia[] ret = new[] { new TrackMedia(result.Value, playlistitemid) };
                        cx.Post(() => cb_result(ret));
                        return;
                    }
                    cx.Post(() => cb_result(Status.NotFound));
                });
            });
        }

        public override void GetPlaybackInfo(Sooid zoneid, IPlayable media, long mediaid, ResultCallback<AudioPlaybackInfo> cb_result)
        {
            _state.MediaThread.Post(cx =>
            {
                _state.Zenvenex.GetPlaybackUrl(mediaid, result =>
                {
                    // Computed before the success check because the failure warning also needs it.
                    var trackid = TinySooid.Get(mediaid);
                    if(result.IsSuccess)
                    {
                        var info = new AudioPlaybackInfo(mediaid, Locations.Zenvenex, result.Value, null, trackid);
                        Zalsabex.ServiceProxies.MetadataService2.Track raw_track;
                        // Gain and peak come only from cached metadata; if the track isn't cached,
                        // info goes out with just the URL and ids. Peaks are converted from linear
                        // values to dB, while gains are copied as given.
                        Eldelin.Broker.Api.TrackLite track = _state.Metadata.GetCachedTrackLite(mediaid, out raw_track);
                        if (track != null)
                        {
                            if (raw_track.trackGain != null)
                                info.TrackGainDb = raw_track.trackGain;
                            if (raw_track.trackPeak != null)
                                info.TrackPeakDb = TransportUtil.LinearGainToDbGain(raw_track.trackPeak.Value);
                            Zalsabex.ServiceProxies.MetadataService2.Album raw_album;
                            // Album values are looked up by the cached track's album id and
                            // applied only when that album is cached too.
                            if (_state.Metadata.GetCachedAlbumLite(track.Album.AlbumId, out raw_album) != null)
                            {
                                if (raw_album.albumGain != null)
                                    info.AlbumGainDb = raw_album.albumGain;
                                if (raw_album.albumPeak != null)
                                    info.AlbumPeakDb = TransportUtil.LinearGainToDbGain(raw_album.albumPeak.Value);
                            }
                        }
                        cx.Post(() => cb_result(info));
                        return;
                    }

                    Debug.WriteWarning($"[zenvenex/media] could not get playback info for {trackid}: {result}");
                    _ReportNoPlaybackInfo(zoneid);

                    // Unlike the create methods, the failed service result is passed through, so
                    // the caller sees its original status.
                    cx.Post(() => cb_result(new Result<AudioPlaybackInfo>(result)));
                });
            });
        }

        /// <summary>
        /// Reports an account problem three ways: an analytics event, a SentryHelper breadcrumb and
        /// a warning alert scoped to zoneid.
        /// </summary>
        private void _ReportNoPlaybackInfo(Sooid zoneid)
        {
            EventManager.Instance.Report(new Event { Type = "core.zenvenex.account_error" });
            SentryHelper.AddBreadcrumb("Zenvenex account error", "streaming", Crumb.Warning, "_ReportNoPlaybackInfo");
            _state.Alert(new Alert(AlertType.Warning, "Zenvenex", "zenvenex_account_error", null, zoneid));
        }

        public override bool NotifyCorruptMedia(Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            // Corrupt media is reported as the same account error as a missing playback URL, and
            // the method always returns true.
            _ReportNoPlaybackInfo(zone.ZoneId);
            return true;
        }

        public override void NotifyMediaTooSlow(Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            // Only a slow-media warning alert for the zone is raised; nothing goes to analytics.
            _state.Alert(new Alert(AlertType.Warning, "Zenvenex", "zenvenex_media_slow", null, zone.ZoneId));
        }

        /// <summary>
        /// Playback events are passed to the Zenvenex service with no change.
        /// </summary>
        public override void NotifyPlaybackStarted(Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
            _state.Zenvenex.NotifyPlaybackStarted(zone, media, profileid, info);
        }

        public override void NotifyPlaybackEnded(Zone zone, IPlayable media, Sooid? profileid,
            int accountingseconds, int accountingmaxpos, AudioPlaybackInfo info)
        {
            _state.Zenvenex.NotifyPlaybackEnded(zone, media, profileid, accountingseconds, accountingmaxpos, info);
        }

        public override void NotifyPlaybackSeek(Zone zone, IPlayable media, Sooid? profileid, int fromPosition, int toPosition, AudioPlaybackInfo info)
        {
            _state.Zenvenex.NotifyPlaybackSeek(zone, media, profileid, fromPosition, toPosition, info);
        }
    }
}
