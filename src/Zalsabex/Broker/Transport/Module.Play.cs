/*
 * Routes requests to play many kinds of source in a zone (performances, tracks, album, folder,
 * playlist, track, performer, composer and work queries, playlists, mixes and mix items) into the
 * shared _PlayTracks or _PlayTracksTaken path. Each public method sends a play analytics report
 * through ReportPlay, may record the source as recently played for the profile when the priority
 * is Now, and wraps each source in a TrackPlaybackSpec tagged with an item-type analytics
 * dictionary. It then passes the specs with a TransportAutoSwimMode chosen per source kind.
 * Playlists and mixes fetch their items asynchronously, and the multi-source methods gather the
 * results with a counter so playback starts once, after every fetch has reported back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
    public partial class Module
    {
        /// <summary>
        /// The performances sequence is enumerated several times: Count twice, First once, and
        /// again lazily by the Select when the specs are consumed. It should therefore yield the
        /// same items on each pass. includehidden is passed both to the analytics report and to
        /// every spec.
        /// </summary>
        public void PlayPerformances( Api.Zone zone,
                                  Sooid profileid,
                                  Api.PlayParameters parameters,
                                  IEnumerable<PerformanceBase> performances,
                                  bool includehidden,
                                  ResultCallback<PlayFeedback> cb_result = null )
        {
            // Only report recent for single tracks when at the beginning of playback
            if( performances.Count() == 1 && parameters.Priority == PlayPriority.Now )
                _state.Music.Library.LibraryApi.ReportRecent( profileid, ReportActions.Play, null, null, null, null, performances.First() );

            ReportPlay( zone, profileid, AnalyticsIds.Performance, parameters, performances.Count(), is_include_hidden: includehidden);

            // One dictionary instance is shared by every spec built below, so a change made to it
            // through one spec affects all of them.
            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Performance } };
            // Select is lazy, so new TrackPlaybackSpec objects are built each time the downstream
            // code enumerates specs.
            var specs = performances.Select(x => new TrackPlaybackSpec(x, includehidden){ AnalyticsProps = analyticsprops } );
            // Performances are played with the Work auto-swim mode, not a mode of their own.
            _PlayTracks( zone, profileid, parameters, specs, TransportAutoSwimMode.Work, cb_result );
        }
        /// <summary>
        /// Records each track in trackbases as a recent play for the profile. It takes either a
        /// direct path or a resolution through _GetTrackPlaybackInfo, depending on whether the
        /// inputs can be reported as they are.
        /// </summary>
        private void ReportRecent(Sooid profileid, IEnumerable<TrackBase> trackbases)
        {
            // Example: for [A, A, B] with A and B as TrackLite, Distinct leaves 2 items against an
            // input count of 3, so the else branch below resolves all three inputs. Distinct
            // relies on TrackLite's equality.
            List<TrackLite> tracks = trackbases.Select(x => x as TrackLite).Where(x => x != null).Distinct().ToList();
            // The counts match only when every item is a distinct TrackLite. Otherwise the full
            // set is resolved through playback info, so every track is reported as its own recent
            // entry.
            if (tracks.Count == trackbases.Count())
                tracks.ForEach(track => _state.Music.Library.LibraryApi.ReportRecent(profileid, ReportActions.Play, track: track));
            else
                _GetTrackPlaybackInfo(profileid, trackbases.Select(x => new TrackPlaybackSpec(x)), x => {
                                                                                                        // A failed lookup reports nothing and produces no
                                                                                                        // warning. Every track of every returned playback
                                                                                                        // info is reported separately.
                                                                                                        if (x.IsSuccess)
                                                                                                            foreach (var y in x.Value.SelectMany(z => z.Tracks))
                                                                                                                _state.Music.Library.LibraryApi.ReportRecent(profileid, ReportActions.Play, track: y.Track);
                                                                                                    });
        }
        /// <summary>
        /// Unlike PlayPerformances, recent is reported here for any number of tracks when the
        /// priority is Now, through the ReportRecent helper above.
        /// </summary>
        public void PlayTracks( Api.Zone zone,
                                Sooid profileid,
                                Api.PlayParameters parameters,
                                IEnumerable<TrackBase> tracks,
                                ResultCallback<PlayFeedback> cb_result = null )
        {
            if( parameters.Priority == PlayPriority.Now )
                ReportRecent(profileid, tracks);

            ReportPlay( zone, profileid, AnalyticsIds.Track, parameters, tracks.Count() );

            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Track } };
            var specs = tracks.Select(x => new TrackPlaybackSpec(x){ AnalyticsProps = analyticsprops } );
            _PlayTracks( zone, profileid, parameters, specs, TransportAutoSwimMode.Track, cb_result );
        }
        public void PlayAlbumQuery( Api.Zone zone,
                                    Sooid profileid,
                                    Api.PlayParameters parameters,
                                    AlbumQueryCriteria criteria,
                                    ResultCallback<PlayFeedback> cb_result = null )
        {
            // The count is null because only the query criteria, not the resulting items, are
            // known at this point.
            ReportPlay( zone, profileid, AnalyticsIds.Album, parameters, null );

            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Album } };
            var specs = new[]{new TrackPlaybackSpec(criteria){ AnalyticsProps = analyticsprops } };
            _PlayTracks(zone, profileid, parameters, specs, TransportAutoSwimMode.Album, cb_result);
        }
        public void PlayFolderItemQuery( Api.Zone zone,
                                         Sooid profileid,
                                         Api.PlayParameters parameters,
                                         Folder folder,
                                         FolderItemQueryCriteria criteria,
                                         ResultCallback<PlayFeedback> cb_result = null )
        {
            ReportPlay( zone, profileid, AnalyticsIds.FolderItem, parameters, null );

            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.FolderItem } };
            var specs = new[]{new TrackPlaybackSpec(folder, criteria){ AnalyticsProps = analyticsprops } };
            _PlayTracks( zone, profileid, parameters, specs, TransportAutoSwimMode.Track, cb_result );
        }
        public void PlayPlaylistItemQuery( Api.Zone zone,
                                           Sooid profileid,
                                           Api.PlayParameters parameters,
                                           Api.Playlist playlist,
                                           PlaylistItemQueryCriteria criteria,
                                           ResultCallback<PlayFeedback> cb_result = null )
        {
            // Only report recent for single playlist when at the beginning of playback
            if( parameters.Priority == PlayPriority.Now )
                _state.Music.Library.LibraryApi.ReportRecent( profileid, ReportActions.Play, null, null, null, null, null, null, null, playlist );

            ReportPlay( zone, profileid, AnalyticsIds.Playlist, parameters, null, playlist: playlist );

            // playlist must not be null, since its Type is read here to add the playlist-type
            // analytics property.
            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Playlist }, { ViewProps.PlaylistType, playlist.Type.PlaylistTypeToAnalytics() } };
            var specs = new[]{new TrackPlaybackSpec(playlist, criteria){ AnalyticsProps = analyticsprops } };
            _PlayTracks( zone, profileid, parameters, specs, TransportAutoSwimMode.Track, cb_result );
        }
        public void PlayTrackQuery( Api.Zone zone,
                                    Sooid profileid,
                                    Api.PlayParameters parameters,
                                    TrackQueryCriteria criteria,
                                    ResultCallback<PlayFeedback> cb_result = null )
        {
            ReportPlay( zone, profileid, AnalyticsIds.Track, parameters, null );

            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Track } };
            var specs = new[]{new TrackPlaybackSpec(criteria){ AnalyticsProps = analyticsprops } };
            _PlayTracks( zone, profileid, parameters, specs, TransportAutoSwimMode.Track, cb_result );
        }
        public void PlayPerformerQuery( Api.Zone zone,
                                    Sooid profileid,
                                    Api.PlayParameters parameters,
                                    PerformerQueryCriteria criteria,
                                    ResultCallback<PlayFeedback> cb_result = null )
        {
            ReportPlay( zone, profileid, AnalyticsIds.Performer, parameters, null );

            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Performer } };
            var specs = new[]{new TrackPlaybackSpec(criteria){ AnalyticsProps = analyticsprops } };
            _PlayTracks( zone, profileid, parameters, specs, TransportAutoSwimMode.Performer, cb_result );
        }
        public void PlayComposerQuery( Api.Zone zone,
                                    Sooid profileid,
                                    Api.PlayParameters parameters,
                                    PerformerQueryCriteria criteria,
                                    ResultCallback<PlayFeedback> cb_result = null )
        {
            ReportPlay( zone, profileid, AnalyticsIds.Composer, parameters, null );

            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Performer } };
            // Composer queries share the PerformerQueryCriteria type with performer queries. The
            // IsComposer flag on the spec, together with the Composer auto-swim mode, is what sets
            // them apart.
            var specs = new[]{new TrackPlaybackSpec(criteria){ IsComposer = true, AnalyticsProps = analyticsprops } };
            _PlayTracks( zone, profileid, parameters, specs, TransportAutoSwimMode.Composer, cb_result );
        }
        public void PlayWorkQuery( Api.Zone zone,
                                    Sooid profileid,
                                    Api.PlayParameters parameters,
                                    WorkQueryCriteria criteria,
                                    ResultCallback<PlayFeedback> cb_result = null )
        {
            ReportPlay( zone, profileid, AnalyticsIds.Work, parameters, null );

            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Work } };
            var specs = new[]{new TrackPlaybackSpec(criteria){ AnalyticsProps = analyticsprops } };
            _PlayTracks( zone, profileid, parameters, specs, TransportAutoSwimMode.Work, cb_result );
        }
        public void PlayPlaylists( Api.Zone zone,
                                   Sooid profileid,
                                   Api.PlayParameters parameters,
                                   IEnumerable<Api.Playlist> playlists,
                                   ResultCallback<PlayFeedback> cb_result = null )
        {
            // The click attribution is taken once, before any asynchronous fetch starts, and is
            // handed to _PlayTracksTaken when the gathered specs are finally played.
            var clickPlaySource = TakeClickAttribution(zone.ZoneId, parameters);

            // One analytics report is sent per playlist, each with a count of 1, before any
            // playlist items are fetched.
            foreach( var p in playlists )
                ReportPlay( zone, profileid, AnalyticsIds.Playlist, parameters, 1, playlist: p );

            // Only report recent for single playlist when at the beginning of playback
            if( playlists.Count() == 1 && parameters.Priority == PlayPriority.Now )
                _state.Music.Library.LibraryApi.ReportRecent( profileid, ReportActions.Play, null, null, null, null, null, null, null, playlists.First() );

            List<TrackPlaybackSpec> specs = new List<TrackPlaybackSpec>( );
            // The counter starts at 1 for the final finish call below. Each playlist adds 1 before
            // its fetch. Example with two playlists whose callbacks run synchronously: 1→2→1→2→1,
            // then the last call reaches 0 and playback starts once with both playlists' specs.
            // Starting from 0 would let the first synchronous callback reach 0 and play only the
            // first playlist.
            int left = 1;

            Action finish = () => {
                                  if( --left == 0 )
                                      _PlayTracksTaken( zone, profileid, parameters, specs, TransportAutoSwimMode.Playlist, clickPlaySource, cb_result );
                                  // finish is called by the main thread last to catch the situation where items in a playlist are already in memory
                                  // and finish gets called multiple times, e.g. this could actually get called more than once, second time with just one playlist
                              };

            // specs is filled in the order the fetch callbacks complete, which may differ from the
            // order of playlists when the fetches finish asynchronously.
            foreach( var playlist in playlists ) {
                left++;
                playlist.GetItemsForPlayback( null, result => {
                                                  // A failed fetch only logs a warning. finish is
                                                  // still called, so the other playlists still play.
                                                  if( result.IsSuccess ) {
                                                      Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Playlist }, {
                                                                                                                                               ViewProps.PlaylistType,
                                                                                                                                               playlist.Type.PlaylistTypeToAnalytics() } };
                                                      // Items without a Track are skipped. Each spec keeps
                                                      // the PlaylistItemId of the entry it came from.
                                                      specs.AddRange( result.Value.Where(x => x.Track != null).Select(x => new TrackPlaybackSpec(x.Track, x.PlaylistItemId){ AnalyticsProps = analyticsprops } ) );
                                                  } else
                                                      Debug.WriteWarning( "Failed to get playlist items: " + result);
                                                  finish();
                                              } );
            }
            // With an empty playlists sequence the counter goes from 1 to 0 here, and
            // _PlayTracksTaken is called with no specs.
            finish();
        }

        public void PlayMix( Api.Zone zone,
                             Sooid profileid,
                             Api.PlayParameters parameters,
                             Api.Mix mix,
                             int from_index,
                             ResultCallback<PlayFeedback> cb_result = null )
        {
            // As in PlayPlaylists, the attribution is taken before the asynchronous fetch and
            // passed to _PlayTracksTaken from inside the callback.
            var clickPlaySource = TakeClickAttribution(zone.ZoneId, parameters);
            // Only report recent for single mix when at the beginning of playback
            if( parameters.Priority == PlayPriority.Now )
                _state.Music.Library.LibraryApi.ReportRecent( profileid, ReportActions.Play, null, null, null, null, null, null, null, null, mix );

            // The analytics report is sent before the mix items are known, with a fixed count of 1
            // for the mix.
            ReportPlay( zone, profileid, AnalyticsIds.Mix, parameters, 1, mix: mix );

            // If the mix fetch fails, a warning is written and cb_result reports that nothing was
            // played.
            mix.GetItems( result => {
                              if( result.IsSuccess ) {
                                  // The warning does not stop playback. The loop below then adds
                                  // no tracks, and _PlayTracksTaken is called with an empty
                                  // sequence.
                                  if( from_index >= result.Value.Count )
                                      Debug.WriteWarning( $"PlayMix from_index {from_index} >= mix count {result.Value.Count}" );

                                  List<TrackLite> tracks = new List<TrackLite>( );
                                  // Example: a mix with 5 items and from_index 2 contributes the
                                  // tracks of items 2, 3 and 4, in order. Each item may hold
                                  // several tracks.
                                  for( int i = from_index; i < result.Value.Count; ++i )
                                      tracks.AddRange(result.Value[i].Tracks );
                                  Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Mix } };
                                  // Each spec carries only the TrackLite. Unlike playlist specs,
                                  // there is no per-item id.
                                  _PlayTracksTaken( zone, profileid, parameters, tracks.Select(x => new TrackPlaybackSpec(x){ AnalyticsProps = analyticsprops } ), TransportAutoSwimMode.Mix, clickPlaySource, cb_result );
                              } else {
                                  Debug.WriteWarning( "Failed to get mix items: " + result);
                                  // The callback is optional. When it is null, a failed fetch is
                                  // visible only through the warning.
                                  if( cb_result != null ) cb_result( new PlayFeedback( ) { Action = PlayAction.None } );
                              }
                          } );
        }

        public void PlayMixes( Api.Zone zone,
                               Sooid profileid,
                               Api.PlayParameters parameters,
                               IEnumerable<Api.Mix> mixes,
                               ResultCallback<PlayFeedback> cb_result = null)
        {
            // The attribution is taken before any mix fetch starts and is passed to
            // _PlayTracksTaken when all fetches have reported back.
            var clickPlaySource = TakeClickAttribution(zone.ZoneId, parameters);

            foreach( var m in mixes )
                ReportPlay( zone, profileid, AnalyticsIds.Mix, parameters, 1, mix: m );

            // Only report recent for single mix when at the beginning of playback
            if( mixes.Count() == 1 && parameters.Priority == PlayPriority.Now )
                _state.Music.Library.LibraryApi.ReportRecent( profileid, ReportActions.Play, null, null, null, null, null, null, null, null, mixes.First() );

            List<TrackPlaybackSpec> specs = new List<TrackPlaybackSpec>( );
            // Same counting scheme as PlayPlaylists: 1 for the final finish call plus 1 per mix.
            // Playback starts only when the count reaches 0, and an empty mixes sequence plays an
            // empty spec list.
            int left = 1;

            Action finish = () => {
                                  if( --left == 0 )
                                      _PlayTracksTaken( zone, profileid, parameters, specs, TransportAutoSwimMode.Mix, clickPlaySource, cb_result );
                                  // finish is called by the main thread last to catch the situation where items in a mix are already in memory
                                  // and finish gets called multiple times, e.g. this could actually get called more than once, second time with just one mix
                              };

            // Unlike PlayPlaylists, a single dictionary is built before the loop and shared by the
            // specs of all mixes.
            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Mix } };
            foreach( var mix in mixes ) {
                left++;
                mix.GetItems( result => {
                                  // Tracks from every item of the mix are flattened into specs, in
                                  // the order each callback completes. A failed mix is skipped
                                  // after a warning, and the remaining mixes still play.
                                  if( result.IsSuccess )
                                      specs.AddRange( result.Value.SelectMany(x => x.Tracks).Select(x => new TrackPlaybackSpec(x){ AnalyticsProps = analyticsprops } ) );
                                  else
                                      Debug.WriteWarning( "Failed to get mix items: " + result);
                                  // Called on both success and failure, so the count still drops
                                  // for a mix whose fetch failed.
                                  finish();
                              } );
            }
            finish();
        }
        public void PlayMixItems( Api.Zone zone,
                                  Sooid profileid,
                                  Api.PlayParameters parameters,
                                  IEnumerable<Api.MixItem> items,
                                  ResultCallback<PlayFeedback> cb_result = null )
        {
            // Only report recent when at the beginning of playback
            if( parameters.Priority == PlayPriority.Now )
                ReportRecent(profileid, items.SelectMany(x => x.Tracks));

            // The reported count is the number of mix items, not tracks. Two items of three tracks
            // each report 2 but queue 6 specs.
            ReportPlay( zone, profileid, AnalyticsIds.MixItem, parameters, items.Count() );

            Dictionary<string, string> analyticsprops = new Dictionary<string, string>( ) { { ViewProps.ItemType, AnalyticsIds.Mix } };
            // Specs are tagged with the Mix item type and played with the Mix auto-swim mode.
            _PlayTracks( zone, profileid, parameters, items.SelectMany(x => x.Tracks).Select(x => new TrackPlaybackSpec(x){ AnalyticsProps = analyticsprops } ), TransportAutoSwimMode.Mix, cb_result );
        }
    }
}
