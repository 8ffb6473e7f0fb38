/*
 * All work that reaches the Zenvenex module is posted onto the media thread. Answers go back to
 * cb_result only through the posted context cx. The library serves stored ids, while the module
 * serves new lookups and stream addresses. Loudness is read from the metadata cache after a
 * successful address lookup. Failures are handled unevenly on purpose in the code: create failures
 * collapse to NotFound, while a failed address lookup or a corrupt-media notice also goes through
 * _ReportNoPlaybackInfo. That method records an analytics event and raises an account-error alert
 * for the zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Eldelin.Broker;
using ChannelMedia = Eldelin.Broker.ChannelMedia;
using ChannelMediaData = Eldelin.Broker.ChannelMediaData;

#nullable disable

namespace Zalsabex.Broker.Transport.Zenvenex
{
    /// <summary>
    /// Playback adapter for Zenvenex tracks; it turns ids into track media, resolves stream addresses
    /// with loudness data and forwards playback events to the Zenvenex module.
    /// </summary>
    public class PlaybackManager : Zalsabex.Broker.PlaybackManager
    {
        /// <summary>
        /// Shared access to the library, media thread, Zenvenex module, metadata cache and
        /// alerting; the constructor sets it once.
        /// </summary>
        internal readonly State _state;

        public PlaybackManager( State state )
        {
            _state = state;
        }

        /// <summary>
        /// A fresh array is built on each read. Only 221 passes DeserializeTrack; 219 and 220 end
        /// at its InvalidOperationException.
        /// </summary>
        public override byte[] TrackSooidTypes => new byte[]
        {
            221,
            219,
            220
        };

        public override byte[] ChannelSooidTypes => Array.Empty<byte>();

        public override TrackMedia DeserializeTrack( TrackMediaData media )
        {
            if ( TinySooid.GetType( media.TrackId ) == 221 )
            {
                TrackLite trackLite = _state.Music.Library.GetTrackLite( media.TrackId );
                // A library miss throws MediaNotFoundException instead of returning a TrackMedia
                // around a null track.
                if ( trackLite == null )
                {
                    throw new MediaNotFoundException();
                }

                return new TrackMedia( trackLite, media.PlaylistItemId );
            }

            throw new InvalidOperationException();
        }

        public override ChannelMedia DeserializeChannel( ChannelMediaData media )
        {
            throw new NotSupportedException();
        }

        public override void CreateAlbum(
            Sooid profileid,
            long mediaid,
            bool favoritesonly,
            bool includehidden,
            ResultCallback<IList<TrackMedia>> cb_result )
        {
            _state.MediaThread.Post( cx =>
            {
                _state.Zenvenex.GetAlbumTrackLites( mediaid, result =>
                {
                    if ( result.IsSuccess )
                    {
                        // Album tracks carry no playlist item id and keep the module's order.
                        // ToArray runs before the post, so cb_result receives a finished array.
                        TrackMedia[] ret = result.Value.Select( x => new TrackMedia(x) ).ToArray();
                        cx.Post( () => cb_result( ret ) );
                    }
                    else
                    {
                        // Any failure is reported as Status.NotFound, whatever the module's status
                        // was.
                        cx.Post( () => cb_result( Status.NotFound ) );
                    }
                } );
            } );
        }

        public override void CreateTrack(
            Sooid profileid,
            long mediaid,
            long? playlistitemid,
            ResultCallback<IList<TrackMedia>> cb_result )
        {
            _state.MediaThread.Post( cx =>
            {
                TrackLite existing;

                // A track the module already holds is answered without a request; only a miss
                // calls GetTrackLite. Both paths yield one element with playlistitemid, which may
                // be null.
                if ( _state.Zenvenex.TryGetExistingTrackLite( mediaid, out existing ) )
                {
                    TrackMedia[] ret = { new TrackMedia( existing, playlistitemid ) };
                    cx.Post( () => cb_result( ret ) );
                }
                else
                {
                    _state.Zenvenex.GetTrackLite( mediaid, 
                        result =>
                        {
                            if ( result.IsSuccess )
                            {
                                TrackMedia[] ret = { new TrackMedia( result.Value, playlistitemid ) };
                                cx.Post( () => cb_result( ret ) );
                            }
                            else
                            {
                                // As for albums, every lookup failure becomes NotFound.
                                cx.Post( () => cb_result( Status.NotFound ) );
                            }
                        } );
                }
            } );
        }

        public override void GetPlaybackInfo(
            Sooid zoneid,
            IPlayable media,
            long mediaid,
            ResultCallback<AudioPlaybackInfo> cb_result )
        {
            _state.MediaThread.Post( cx =>
            {
                _state.Zenvenex.GetPlaybackUrl( mediaid,
                    result =>
                    {
                        // This is taken before the branch so that the success path and the failure
                        // warning use the same id.
                        Sooid tid = TinySooid.Get( mediaid );
                        if ( result.IsSuccess )
                        {
                            AudioPlaybackInfo info = new AudioPlaybackInfo( mediaid, Locations.Zenvenex, result.Value, null, tid, null );

                            // track2 is read only when track is non-null, and each field is set
                            // only when it has a value. Gains are copied as they are; peaks go
                            // through LinearGainToDbGain.
                            var track = _state.Metadata.GetCachedTrackLite(mediaid, out var track2);
                            if ( track != null )
                            {
                                if ( track2.trackGain.HasValue ) info.TrackGainDb = track2.trackGain.Value;
                                if ( track2.trackPeak.HasValue ) info.TrackPeakDb = Zalsabex.Broker.Transport.TransportUtil.LinearGainToDbGain( track2.trackPeak.Value );

                                // Album figures depend on the track being cached, because its
                                // album id is the key.
                                var album = _state.Metadata.GetCachedAlbumLite(track.Album.AlbumId, out var album2);
                                if ( album != null )
                                {
                                    if ( album2.albumGain.HasValue ) info.AlbumGainDb = album2.albumGain.Value;
                                    if ( album2.albumPeak.HasValue ) info.AlbumPeakDb = Zalsabex.Broker.Transport.TransportUtil.LinearGainToDbGain( album2.albumPeak.Value );
                                }
                            }

                            cx.Post( () => cb_result( info ) );
                        }
                        else
                        {
                            Eldelin.Debug.WriteWarning( $"[zenvenex/media] could not get playback info for {tid}: {result}" );
                            // Every failed address lookup is reported as an account error,
                            // whatever result's status is. After that, the wrapped failure is
                            // posted to the caller.
                            _ReportNoPlaybackInfo( zoneid );
                            cx.Post( () => cb_result( new Result<AudioPlaybackInfo>( result ) ) );
                        }
                    } );
            } );
        }

        /// <summary>
        /// Three steps run in order: an analytics event, a log warning, and an error alert tied to
        /// zoneid. Each step runs on every call, with no check for repeats.
        /// </summary>
        private void _ReportNoPlaybackInfo( Sooid zoneid )
        {
            EventManager.Instance.Report( new Event { Type = "core.zenvenex.account_error" } );
            Eldelin.Debug.WriteWarning( "[zenvenex] account error" );

            _state.Alert( new Alert(AlertType.Error,
                "Zenvenex", "zenvenex_account_error",
                null,
                zoneid,
                false) );
        }

        public override bool NotifyCorruptMedia(
            Zone zone,
            IPlayable media,
            AudioPlaybackInfo info )
        {
            // Corrupt media is treated as an account problem and reported the same way as a failed
            // address lookup before true is returned.
            _ReportNoPlaybackInfo( zone.ZoneId );
            return true;
        }

        public override void NotifyMediaTooSlow(
            Zone zone,
            IPlayable media,
            AudioPlaybackInfo info )
        {
            // Each slow-media notice raises an error alert for the reporting zone.
            _state.Alert( new Alert(AlertType.Error,
                "Zenvenex", "zenvenex_media_slow",
                null,
                zone.ZoneId,
                false) );
        }

        /// <summary>
        /// Playback events go to the Zenvenex module, which does the listening reports.
        /// </summary>
        public override void NotifyPlaybackStarted(
            Zone zone,
            IPlayable media,
            Sooid? profileid,
            AudioPlaybackInfo info )
        {
            _state.Zenvenex.NotifyPlaybackStarted( zone, media, profileid, info );
        }

        public override void NotifyPlaybackEnded(
            Zone zone,
            IPlayable media,
            Sooid? profileid,
            int accountingseconds,
            int accountingmaxpos,
            AudioPlaybackInfo info )
        {
            // The accounting seconds and maximum position are forwarded unchanged; this class does
            // not read them.
            _state.Zenvenex.NotifyPlaybackEnded( zone, media, profileid, accountingseconds, accountingmaxpos, info );
        }

        public override void NotifyPlaybackSeek(
            Zone zone,
            IPlayable media,
            Sooid? profileid,
            int fromPosition,
            int toPosition,
            AudioPlaybackInfo info )
        {
            // Seek positions are forwarded as given, with no check of their order or range.
            _state.Zenvenex.NotifyPlaybackSeek( zone, media, profileid, fromPosition, toPosition, info );
        }
    }
}
