/*
 * Adapts KKBox tracks to the broker's playback calls. It rebuilds track media from stored ids,
 * builds track lists for single tracks and albums, and finds a stream address with loudness
 * figures before playback. Each asynchronous method first posts its work onto the media thread and
 * calls the KKBox module there. It then hands the answer to cb_result through cx.Post, never
 * directly inside the module's callback. Loudness comes only from the metadata cache, so a cache
 * miss gives playback info without gain or peak values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.KKBox;
using System;
using Eldelin;
using Eldelin.Broker;
using ChannelMedia = Eldelin.Broker.ChannelMedia;
using ChannelMediaData = Eldelin.Broker.ChannelMediaData;

#nullable disable

namespace Zalsabex.Broker.Transport.KKBox
{
    public class PlaybackManager : Zalsabex.Broker.PlaybackManager
    {
        /// <summary>
        /// Gives access to the library, the media thread, the KKBox module, the metadata cache and
        /// alerting; the constructor sets it once.
        /// </summary>
        internal readonly State _state;

        private readonly Dictionary<Sooid, DateTime> _starttimes = new Dictionary<Sooid, DateTime>();

        public PlaybackManager( State state )
        {
            _state = state;
        }

        /// <summary>
        /// Each read builds a fresh array, so a caller that changes it cannot affect later reads.
        /// </summary>
        public override byte[] TrackSooidTypes => new byte[]
        {
            207,
            205,
            206
        };

        /// <summary>
        /// No channel id types are claimed, which matches DeserializeChannel always throwing.
        /// </summary>
        public override byte[] ChannelSooidTypes => Array.Empty<byte>();

        public override TrackMedia DeserializeTrack( TrackMediaData media )
        {
            // Only type 207 ids are looked up in the library; any other type, including the other
            // two in TrackSooidTypes, ends at the InvalidOperationException below.
            if ( TinySooid.GetType( media.TrackId ) == 207 )
            {
                TrackLite trackLite = _state.Music.Library.GetTrackLite( media.TrackId );
                // A library miss throws MediaNotFoundException, so no TrackMedia is ever built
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
                _state.KKBox.GetAlbumTrackLites( mediaid, result =>
                {
                    if ( result.IsSuccess )
                    {
                        // Each track is wrapped without a playlist item id, in the module's order.
                        // ToArray runs before posting, so cb_result gets a finished array and not
                        // a lazy query.
                        TrackMedia[] ret = result.Value.Select( x => new TrackMedia(x) ).ToArray();
                        cx.Post( () => cb_result( ret ) );
                    }
                    else
                    {
                        // Any failure becomes Status.NotFound; the module's own status is not
                        // passed on.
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

                // A track the module already holds is answered without a request. Both paths give
                // a one-element array carrying playlistitemid, which may be null.
                if ( _state.KKBox.TryGetExistingTrackLite( mediaid, out existing ) )
                {
                    TrackMedia[] ret = { new TrackMedia( existing, playlistitemid ) };
                    cx.Post( () => cb_result( ret ) );
                }
                else
                {
                    _state.KKBox.GetTrackLite( mediaid, 
                        result =>
                        {
                            if ( result.IsSuccess )
                            {
                                TrackMedia[] ret = { new TrackMedia( result.Value, playlistitemid ) };
                                cx.Post( () => cb_result( ret ) );
                            }
                            else
                            {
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
                _state.KKBox.GetPlaybackUrl( mediaid,
                    result =>
                    {
                        // This is computed before the branch so that the success path and the
                        // failure warning name the same id.
                        Sooid tid = TinySooid.Get( mediaid );
                        if ( result.IsSuccess )
                        {
                            AudioPlaybackInfo info = new AudioPlaybackInfo( mediaid, Locations.KKBox, result.Value, null, tid, null );

                            // track2 is read only when track is non-null, and each loudness field
                            // is copied only when it has a value. Gains are copied as they are,
                            // while peaks pass through LinearGainToDbGain.
                            var track = _state.Metadata.GetCachedTrackLite(mediaid, out var track2);
                            if ( track != null )
                            {
                                if ( track2.trackGain.HasValue ) info.TrackGainDb = track2.trackGain.Value;
                                if ( track2.trackPeak.HasValue ) info.TrackPeakDb = Zalsabex.Broker.Transport.TransportUtil.LinearGainToDbGain( track2.trackPeak.Value );

                                // The album is found by the cached track's album id, so album
                                // loudness can only appear when the track itself was cached.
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
                            // Only the territory status raises an alert, tied to the requesting
                            // zone; every failure is still logged and returned.
                            if ( result.Status == KKBoxStatus.NotAuthorizedForTerritory )
                            {
                                _state.Alert( new Alert(AlertType.Error,
                                    "kkbox", "kkbox_not_in_territory",
                                    null,
                                    zoneid,
                                    false) );
                            }
                            
                            Eldelin.Debug.WriteWarning( $"[kkbox/media] could not get playback info for {tid}: {result}" );
                            // The module's failed result is wrapped and posted, keeping its
                            // status, unlike the NotFound mapping in the create methods.
                            cx.Post( () => cb_result( new Result<AudioPlaybackInfo>( result ) ) );
                        }
                    } );
            } );
        }

        private void _ReportNoPlaybackInfo( Sooid zoneid )
        {
            EventManager.Instance.Report( new Event { Type = "core.kkbox.account_error" } );
            Eldelin.Debug.WriteWarning( "[kkbox] account error" );

            _state.Alert( new Alert(AlertType.Error,
                "KKBOX", "kkbox_account_error",
                null,
                zoneid,
                false) );
        }

        public override bool NotifyCorruptMedia(
            Zone zone,
            IPlayable media,
            AudioPlaybackInfo info )
        {
            // Returns false and raises no alert or event.
            return false;
        }

        public override void NotifyMediaTooSlow(
            Zone zone,
            IPlayable media,
            AudioPlaybackInfo info )
        {
            // Each slow-media notice raises an error alert for the reporting zone.
            _state.Alert( new Alert(AlertType.Error,
                "KKBOX", "kkbox_media_slow",
                null,
                zone.ZoneId,
                false) );
        }

        public override void NotifyPlaybackStarted(
            Zone zone,
            IPlayable media,
            Sooid? profileid,
            AudioPlaybackInfo info )
        {
        }

        public override void NotifyPlaybackEnded(
            Zone zone,
            IPlayable media,
            Sooid? profileid,
            int accountingseconds,
            int accountingmaxpos,
            AudioPlaybackInfo info )
        {
        }
    }
}
