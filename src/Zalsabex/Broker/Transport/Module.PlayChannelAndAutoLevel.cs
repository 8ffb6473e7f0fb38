/*
 * Starts playback of playlists, radio channels and items named by a Sooid, and hands audio to an
 * auto-level volume measurement. Most entry points queue their work with Post and later deliver
 * cb_result by posting it through the client context that the posted action receives. PlaySooid
 * works out which kind of item the id names, fetches it, and passes it to the matching typed Play
 * method. That method then reports the outcome. The channel path uses the playback manager to
 * create the channel stream before the zone plays it.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections;
using System.Runtime.CompilerServices;
using LevelDb;
using Eldelin;
using Zalsabex.Audio;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.Media;
using Base;
using Base;
using CalriRio;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;
using Eldelin;
using Zalsabex.BitsManagement;
using Zalsabex.Storage;
using PribeNia;
using MessagePack;
using Zalsabex.Broker.Api;
using Status = Base.Status;
using PlayFeedback = Zalsabex.Broker.Api.PlayFeedback;

namespace Zalsabex.Broker.Transport
{
    public partial class Module : SharedObject <Module, TransportThread>, Zalsabex.Broker.Api.Transport
    {
        /// <summary>
        /// Static, so this one event list is shared by every Module instance.
        /// </summary>
        private   static Event <Action <Zalsabex.Broker.Api.Transport> > ChangedEvent =
                  new Event <Action <Zalsabex.Broker.Api.Transport> > ();

        /// <summary>
        /// The table holds its PlayParameters keys weakly: an entry does not keep its parameters
        /// object alive, and the entry goes away once that object is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<Zalsabex.Broker.Api.PlayParameters, string> _heldClickAttribution = new ConditionalWeakTable<Zalsabex.Broker.Api.PlayParameters, string>();

        public void PlayPlaylist(Zalsabex.Broker.Api.Zone zone, System.Sooid profileid, Zalsabex.Broker.Api.PlayParameters parameters, Zalsabex.Broker.Api.Playlist playlist, Zalsabex.Broker.Api.PlaylistItem from_playlist_item, ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result = null)
        {
            // The attribution is read here, before the asynchronous item fetch, and the callback
            // below captures it so the later play receives it.
            var clickPlaySource = TakeClickAttribution(zone.ZoneId, parameters);

            // Only immediate (Now) plays go to the profile's recent list. ReportPlay below runs
            // for every priority.
            if (parameters.Priority == PlayPriority.Now)
            {
                _state.Music.Library.LibraryApi.ReportRecent(
                    profileid,
                    "play",
                    null, null, null,
                    null,
                    null,
                    null,
                    null,
                    playlist);
            }

            // The play is reported with an item count of 1 and the playlist itself, however many
            // tracks the playlist holds.
            ReportPlay(zone, profileid, "playlist", parameters, 1, null, null, null, null, null, playlist);

            // One dictionary instance is built here and shared by every TrackPlaybackSpec created
            // below.
            var analyticsprops = new Dictionary<string, string>{ { "item_type", "playlist" }, { "playlist_type", LibraryUtils.PlaylistTypeToAnalytics (playlist.Type) } };

            // from_playlist_item is passed to the fetch, so the items returned for playback can
            // depend on it.
            playlist.GetItemsForPlayback (from_playlist_item, new ResultCallback<IList<Zalsabex.Broker.Api.PlaylistItem> > (result => {
                if (result.IsSuccess) {
                    // Items without a Track are dropped, and each kept track keeps its
                    // PlaylistItemId. The Where/Select is lazy, so the filtering runs only when
                    // _PlayTracksTaken enumerates it.
                    _PlayTracksTaken (
                    zone,
                    profileid,
                    parameters,
                    result.Value.Where (x => x.Track != null).Select (x => new TrackPlaybackSpec (x.Track, x.PlaylistItemId) { AnalyticsProps = analyticsprops }),
                    TransportAutoSwimMode.Playlist,
                    clickPlaySource,
                    cb_result);
                }
                else {
                    // On a failed fetch a warning is written and cb_result reports that nothing was
                    // played.
                    Debug.WriteWarning ("Failed to get playlist items: " + result);
                    if (cb_result != null) cb_result (new PlayFeedback { Action = PlayAction.None });
                }
            }));
        }

        /// <summary>
        /// The zone is looked up by ZoneId inside the posted action, and an unknown zone reports
        /// PlayAction.None without creating a channel.
        /// </summary>
        public void PlayChannel(Zalsabex.Broker.Api.Zone apizone, System.Sooid profileid, Zalsabex.Broker.Api.Channel channel, Zalsabex.Broker.Api.ChannelStream stream, ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result = null)
        {
            Post (clientcx => {
                var zone = GetZone (apizone.ZoneId);
                if (zone == null) {
                    if (cb_result != null) {
                        clientcx.Post (() => {
                            cb_result (new PlayFeedback { Action = PlayAction.None });
                        });
                    }
                    return;
                }
                // A null stream means the channel's default stream: the channel media plays the
                // stream its id names first, and the channel id names the default. The
                // three-argument overload and PlaySooid rely on this default.
                var mediaid = TinySooid.Get (stream?.StreamId ?? channel.ChannelId);

                // Creating the channel is asynchronous. The zone plays the channel and the play is
                // reported only after it succeeds.
                _state.PlaybackManager.CreateChannel (profileid, mediaid, result => {
                    if (result.IsSuccess) {
                        // The play and its report always use a fresh Now-priority PlayParameters,
                        // because this overload takes no parameters from the caller.
                        var parameters = new Api.PlayParameters { Priority = PlayPriority.Now };
                        zone.PlayChannel (profileid, parameters, result.Value);
                        // The report uses the module's own zone object from GetZone, not the
                        // apizone passed in, with an item count of 1.
                        ReportPlay (zone, profileid, "channel", parameters, 1);

                        if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.PlayedChannel });
                            });
                        }
                    }
                    else {
                        // On failure the zone is stopped before the caller gets ChannelCannotPlay
                        // with ItemCount 0. This is the same action PlaySooid's channel branch
                        // reports when the channel cannot be fetched.
                        Debug.WriteWarning ("PlayChannel: fails to start music streaming for channel " + channel.ChannelId + ": " + result);
                        zone._Stop ();
                        if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.ChannelCannotPlay, ItemCount = 0 });
                            });
                        }
                    }
                });
            });
        }

        /// <summary>
        /// PlaySooid's channel branch calls this overload once the channel has been fetched.
        /// </summary>
        public void PlayChannel(Zalsabex.Broker.Api.Zone zone, System.Sooid profileid, Zalsabex.Broker.Api.Channel channel, ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result = null)
        {
            PlayChannel (zone, profileid, channel, null, cb_result);
        }
        /// <summary>
        /// Disposing does nothing but call Disable.
        /// </summary>
        public void Dispose()
        {
            Disable ();
        }

        /// <summary>
        /// Explicit interface implementation. It returns the same _device_db field as the public
        /// property below, typed as the API's DeviceDb.
        /// </summary>
        Zalsabex.Broker.Api.DeviceDb Zalsabex.Broker.Api.Transport.DeviceDb { get { return _device_db; } }
        public DeviceDb DeviceDb                               { get { return _device_db; } }

        /// <summary>
        /// Support depends only on whether the squeezebox component exists, and the check runs
        /// through Read.
        /// </summary>
        public bool SupportsSqueezeboxSniffer { get { return Read (self => self._squeezebox != null); } }
        public void StartSqueezeboxSniffer()
        {
            // The null check runs inside the posted action. When there is no squeezebox component,
            // the call does nothing and gives no error.
            Post (() => {
                if (_squeezebox != null) _squeezebox.StartSniffer();
            });
        }

        public bool SupportsOpenHeadphones { get { return _bit_supports_open_headphones.GetBool(true); } }

        /// <summary>
        /// Lazy iterator: a null track yields nothing. The album's main performers come first, then
        /// the performer of each Composer, Conductor or Performer credit, in credit order.
        /// Duplicates are not removed. For example, an album performer who is also credited as
        /// Conductor is yielded twice.
        /// </summary>
        internal static IEnumerable <Zalsabex.Broker.Api.PerformerLite> Performers (Zalsabex.Broker.Api.TrackLite tl)
        {
            if (tl == null) yield break;

            foreach (var p in tl.Album.MainPerformers) yield return p;
            foreach (var c in tl.Credits) {
                switch (c.Type) {
                    case Zalsabex.Broker.Api.CreditType.Composer:
                    case Zalsabex.Broker.Api.CreditType.Conductor:
                    case Zalsabex.Broker.Api.CreditType.Performer: yield return c.Performer; break;
                }
            }
        }

        /// <summary>
        /// cb_result is invoked without a null check, so callers must supply one.
        /// </summary>
        public void MeasureAutoLevelVolume (ByteBuffer wavdata, ResultCallback cb_result)
        {
            Post (async clientcx => {
                // With no measurement in progress, the caller gets a Status of
                // MeasurementNotInProgress and no audio is submitted.
                if (_measurement == null) {
                    clientcx.Post (() => { cb_result (new Status ("MeasurementNotInProgress")); });
                    return;
                }
                else {
                    Base.Log.WriteTrace ("[transport/radiance] [" + _measurement.Key + "] Submitting measurement");
                    // The posted action awaits the submission, and whatever Status it returns is
                    // passed unchanged to cb_result on the client context.
                    var result = await _measurement.Submit (wavdata);
                    clientcx.Post (() => { cb_result (result); });
                }
            });
        }

        #region     Zalsabex.Broker.Api.Transport implementation

        /// <summary>
        /// The id type is tested against each kind in turn, and the first match wins. Track, album,
        /// work, performer and performance ids are converted with TinySooid.Get before lookup.
        /// Playlist, mix and channel ids are passed as Sooid.
        /// </summary>
        public void PlaySooid(Zalsabex.Broker.Api.Zone zone, System.Sooid profileid, Zalsabex.Broker.Api.PlayParameters parameters, Zalsabex.Broker.Api.PlaySooidOptionalParameters opt, System.Sooid sooidtoplay, ResultCallback<Zalsabex.Broker.Api.PlayFeedback> cb_result = null)
        {
            Post (clientcx => {
                var type = sooidtoplay.Type;
                if (Zalsabex.Broker.Api.Utils.IsTrackId (type)) {
                    _state.ApiRoot.Library.GetTrackLite(TinySooid.Get (sooidtoplay), res => {
                        if (res.IsSuccess) {
                            // On success, cb_result is handed on to the typed Play method, which
                            // reports the result itself.
                            PlayTrack (zone, profileid, parameters, res.Value, cb_result);
                        }
                        else if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.None });
                            });
                        }
                    });
                }
                else if (Zalsabex.Broker.Api.Utils.IsAlbumId (type)) {
                    _state.ApiRoot.Library.GetAlbumLite (TinySooid.Get (sooidtoplay), res => {
                        if (res.IsSuccess) {
                            // Only the optional parameters that apply to albums are passed:
                            // AlbumFavoritesOnly and IncludeHidden.
                            PlayAlbum (zone, profileid, parameters, res.Value, opt.AlbumFavoritesOnly, opt.IncludeHidden, cb_result);
                        }
                        else if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.None });
                            });
                        }
                    });
                }
                else if (Zalsabex.Broker.Api.Utils.IsPlaylistId (type)) {
                    _state.ApiRoot.Library.Playlists.GetPlaylist (sooidtoplay, res => {
                        if (res.IsSuccess) {
                            // opt.FromPlaylistItem is passed on as the item PlayPlaylist starts
                            // the playlist's playback from.
                            PlayPlaylist (zone, profileid, parameters, res.Value, opt.FromPlaylistItem, cb_result);
                        }
                        else if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.None });
                            });
                        }
                    });
                }
                else if (Zalsabex.Broker.Api.Utils.IsMixId (type)) {
                    _state.ApiRoot.Library.GetMix (sooidtoplay, res => {
                        if (res.IsSuccess) {
                            // opt.MixFromIndex is passed on as the index of the mix to play from.
                            PlayMix (zone, profileid, parameters, res.Value, opt.MixFromIndex, cb_result);
                        }
                        else if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.None });
                            });
                        }
                    });
                }
                else if (Zalsabex.Broker.Api.Utils.IsWorkId (type)) {
                    _state.ApiRoot.Library.GetWorkLite (TinySooid.Get (sooidtoplay), res => {
                        if (res.IsSuccess) {
                            // Works take both IncludeHidden and PerformancesIncludeAll from opt.
                            PlayWork (zone, profileid, parameters, res.Value, opt.IncludeHidden, opt.PerformancesIncludeAll, cb_result);
                        }
                        else if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.None });
                            });
                        }
                    });
                }
                else if (Zalsabex.Broker.Api.Utils.IsPerformerId (type)) {
                    _state.ApiRoot.Library.GetPerformerLite (TinySooid.Get (sooidtoplay), res => {
                        if (res.IsSuccess) {
                            PlayPerformer (zone, profileid, parameters, res.Value, opt.IncludeHidden, cb_result);
                        }
                        else if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.None });
                            });
                        }
                    });
                }
                else if (Zalsabex.Broker.Api.Utils.IsPerformanceId (type)) {
                    // The performance is looked up synchronously from the music library rather
                    // than through an API callback.
                    var performance = _state.Music.Library.GetPerformanceById (TinySooid.Get (sooidtoplay));

                    // The performance is played only when the lookup finds it. This branch has no
                    // other path that calls cb_result.
                    if (performance != null)PlayPerformance (zone, profileid, parameters, performance, opt.IncludeHidden, cb_result);
                }
                else if (Zalsabex.Broker.Api.Utils.IsChannelId (type)) {
                    // A channel id goes through the three-argument PlayChannel, so the channel's
                    // default stream is played.
                    _state.ApiRoot.Radio.GetChannel (sooidtoplay, res => {
                        if (res.IsSuccess) {
                            PlayChannel (zone, profileid, res.Value, cb_result);
                        }
                        else if (cb_result != null) {
                            clientcx.Post (() => {
                                cb_result (new PlayFeedback { Action = PlayAction.ChannelCannotPlay, ItemCount = 0 });
                            });
                        }
                    });
                }
                else {
                    // Any other id type logs a warning and reports PlayAction.None.
                    Base.Log.WriteWarning($"PlaySooid: unknown sooid type {type} not supported");
                    if (cb_result != null) clientcx.Post (() => { cb_result (new PlayFeedback { Action = PlayAction.None }); });
                }
            });
        }

        #endregion /Zalsabex.Broker.Api.Transport implementation

    }
}
