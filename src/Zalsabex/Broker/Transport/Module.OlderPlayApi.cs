/*
 * Starts playback on a zone from a work, a single track, a swim (radio or shuffle) request, a
 * track list, history items or a play-next request. Most paths first fetch metadata asynchronously
 * through _state.Music. They then turn each request into TrackPlaybackSpec values, which
 * _PlayTracks resolves one by one through _GetTrackPlaybackInfo, reassembles in input order, caps
 * and passes to the zone. Results reach callers through cb_result; in PlaySwim and _PlayTracks
 * they are posted on the client context that RunWithClient supplies. While _measurement is set,
 * PlaySwim and _PlayTracks report Measurement instead of playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Base;

using Eldelin;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Music.Radio;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Transport
{
	public partial class Module : SharedObject<Module, TransportThread>, Api.Transport
	{
		#region SWIM API

		/// <summary>
		/// Looks up the work by its Sooid, then plays all of its tracks with Priority Clear and
		/// autoswim mode Work. Of the SwimParameters built here, only PlaylistId and Shuffle are
		/// passed on. When If_Zone takes its onFail branch, the caller gets Autoswim feedback and
		/// nothing plays.
		/// </summary>
		void Api.Transport.PlayWork( Api.Zone apizone, Sooid profileid, WorkBase workbase, Guid playlist_key, bool shuffle, ResultCallback<PlayFeedback> cb_result ) {

			_state.Music.GetWork( workbase.Sooid, new Guid(), null, true, res => {

				if( res.IsSuccess ) {
					
					var parameters = new Api.SwimParameters() {
						Works = new List<Api.WorkBase>(){ res.Value },
						LimitToSeed = playlist_key != new Guid(),
						Shuffle = shuffle,
						PlaylistId = playlist_key
					};
					
					If_Zone( apizone, profileid, autoswim: TransportAutoSwimMode.Work, onSuccess: (zone) => {
						// Each track of the work becomes a spec with no playlist item id. Mode
						// Work is neither Track nor Playlist, so _PlayTracks drops tracks banned
						// for this profile.
						_PlayTracks( apizone, profileid, new PlayParameters() {
							Priority = PlayPriority.Clear,
							PlaylistId = parameters.PlaylistId,
							Shuffle = parameters.Shuffle
						}, res.Value.Tracks.Apply( x => new TrackPlaybackSpec( x, null ) ).ToList(),
						TransportAutoSwimMode.Work,
						cb_result );
					}, onFail: ()=> {
						// When the zone check fails this reports Autoswim, with the same null check
						// used on the failure branch below.
						cb_result?.Invoke( new PlayFeedback() { Action = PlayAction.Autoswim });
					});
				} else {
					// A failed work lookup reaches the caller as a failed result converted with
					// res.Cast, not as a plain Autoswim feedback.
					cb_result?.Invoke( res.Cast( () => new PlayFeedback() { Action = PlayAction.Autoswim }) );
				}
			});
		}

		/// <summary>
		/// Same flow as PlayWork, but for a single looked-up track with autoswim mode Track. In
		/// that mode _PlayTracks skips the ban filter, so an explicitly chosen banned track still
		/// plays.
		/// </summary>
		void Api.Transport.PlayTrack( Api.Zone apizone, Sooid profileid, TrackBase trackbase, Guid playlist_key, bool shuffle, ResultCallback<PlayFeedback> cb_result ) {

			_state.Music.GetTrack( trackbase.Sooid, new Guid(), null, true, res => {

				if( res.IsSuccess ) {
					
					var parameters = new Api.SwimParameters() {
						Tracks = new List<Api.TrackBase>(){ res.Value },
						LimitToSeed = playlist_key != new Guid(),
						Shuffle = shuffle,
						PlaylistId = playlist_key
					};
					var spec = new TrackPlaybackSpec( res.Value, null );
					If_Zone( apizone, profileid, autoswim: TransportAutoSwimMode.Track, onSuccess: (zone) => {
						_PlayTracks( apizone, profileid, new PlayParameters() {
							Priority = PlayPriority.Clear,
							PlaylistId = parameters.PlaylistId,
							Shuffle = parameters.Shuffle
						}, new []{ spec },
						TransportAutoSwimMode.Track,
						cb_result );
					}, onFail: ()=> {
						cb_result?.Invoke( new PlayFeedback() { Action = PlayAction.Autoswim });
					});
				} else {
					// The lookup failure is wrapped unchanged into Result<PlayFeedback>, with no
					// Autoswim feedback.
					cb_result?.Invoke( new Result<PlayFeedback>( res ) );
				}
			});
		}

		/// <summary>
		/// Runs in this order: measurement check, multi-Sooid dispatch, analytics, swim parameter
		/// creation, marking the zone as loading, and session creation. The result then either
		/// plays as a live swim session or is expanded into a shuffled track list.
		/// </summary>
		void Api.Transport.PlaySwim( Api.Zone apizone, Sooid profileid, Api.SwimParameters apiparameters, ResultCallback<PlayFeedback> cb_result ) {
			RunWithClient( clientcx => {
				if( _measurement != null ) {
					// In measurement mode the zone's pending click play source is dropped before
					// Measurement is reported.
					DropClickPlaySource( apizone );
					if( cb_result != null ) {
						clientcx.Post( () => cb_result( new PlayFeedback() { Action = PlayAction.Measurement } ) );
					}
					return;
				} else if ((apiparameters.Sooids != null) && (apiparameters.Sooids.Count > 1)) {
					_PlaySwimSooid( apizone, profileid, apiparameters, cb_result );
					return;
				}

				// The label is "shuffle" when LimitToSeed is set and "radio" otherwise. The same
				// label becomes item_type in analyticsprops.
				ReportPlay( apizone, profileid, apiparameters.LimitToSeed ? "shuffle" : "radio" );

				// The click source is read once, before any asynchronous work. Comparing it with
				// "api" decides which swim play source is recorded.
				var clickPlaySource = AnalyticsContextManager.Instance?.TakeClickPlaySource( apizone.ZoneId );
				var swimPlaySource = GetSwimPlaySource( apiparameters.LimitToSeed, clickPlaySource == "api" );
				var analyticsprops = new Dictionary<string, string> { { "item_type", apiparameters.LimitToSeed ? "shuffle" : "radio" }, { "play_source", "zalsabex_radio" } };

				_state.Music.MakeSwimParameters( apiparameters, result => {
					if( result.IsSuccess ) {
						var swimparameters = result.Value;
						var zone = (Zone)apizone;
						// result.Value is the same object as swimparameters, so the flag is also
						// set on what zone.PlaySwim receives.
						result.Value.IsUserInitiated = true;
						zone.PreSwim();
						// The id returned here goes to ClearLoading in the finally block. That way
						// the loading mark is released whether the session callback succeeds,
						// fails or throws.
						var load_id = zone.Swim.SetLoading();
						_state.Music.CreateSwimSession( apizone.ZoneId, profileid, zone.Swim.PrepareSpec( swimparameters.Media ), null, result2 => {
							try {
								if( result2.IsSuccess ) {
									AnalyticsContextManager.Instance?.SetPlaySource( apizone.ZoneId, swimPlaySource );
									var session = result2.Value;
									// The session plays directly unless the request is limited to
									// the seed. The one exception is an MLRadioSession, which
									// plays directly even then. Example: LimitToSeed true with a
									// non-ML session takes the else branch and is played as a
									// shuffled track list.
									if( !apiparameters.LimitToSeed || (session is MLRadioSession) ) {
										zone.PlaySwim( profileid, swimparameters.Priority, swimparameters.Media, result2.Value, forceregeneration: false );
										if( cb_result != null ) {
											clientcx.Post( () => cb_result( new PlayFeedback() { Action = PlayAction.Swim } ) );
										}
									} else {
										// Shuffle mode is LimitToSeed. Shuffle the Seed full playlist items, and add them to /transport/play_tracks parameters and play.
										// First, Get all of the media items to play, shuffle and play.
										session.GetNextItems(5000, new long[]{ }, itemResult =>
										{
											if (itemResult.IsSuccess)
											{
												// Nested item lists are flattened into specs that
												// all carry the radio analytics properties. The
												// request for 5000 items matches the 5000-item cap
												// in _PlayTracks.
												var specsToPlay = itemResult.Value.SelectMany(x => x).Select(x => new TrackPlaybackSpec(x, null) { AnalyticsProps = analyticsprops }).ToList();
												PlayParameters playParameters = new PlayParameters() { Priority = PlayPriority.Clear, Shuffle = true }; // this should exactly mimic the previous play
												// A null autoswim mode means banned tracks are
												// filtered out. The wrapper posts the feedback
												// through this client context.
												_PlayTracks(apizone, profileid, playParameters, specsToPlay, null, cb_result == null ? null : new ResultCallback<PlayFeedback>(r => clientcx.Post(() => cb_result(r))));
												// The session is only a source of items here, so it
												// is disposed once they have been handed to
												// _PlayTracks.
												session.Dispose();
											}
											else if (cb_result != null)
											{
												clientcx.Post(() => cb_result(new PlayFeedback() { Action = PlayAction.Autoswim }));
											}
										});
									}
								} else {
									Eldelin.Debug.WriteWarning( "Failed to create swim session: {0}", result2 );
									if( cb_result != null ) {
										clientcx.Post( () => cb_result( new PlayFeedback() { Action = PlayAction.Autoswim } ) );
									}
									// After reporting Autoswim for a failed session, the zone is
									// stopped with _Stop(false).
									zone._Stop( false );
								}
							} finally {
								zone.Swim.ClearLoading( load_id );
							}
						}, playImmediate: true );
						return;
					}

					// Reached only when MakeSwimParameters fails, because the success branch
					// returns at the end.
					if( cb_result != null ) {
						clientcx.Post( () => cb_result( new Result<PlayFeedback>( result ) ) );
					}
				});
			});
		}

		void Api.Transport.PlayTracks( Api.Zone apizone, Sooid profileid, PlayParameters parameters, IEnumerable<TrackBase> tracks, ResultCallback<PlayFeedback> cb_result ) {
			// Each track becomes a spec with no playlist item id. A null autoswim mode means
			// _PlayTracks applies the ban filter.
			_PlayTracks( apizone, profileid, parameters, tracks.Select( x => new TrackPlaybackSpec( x, null ) ).ToList(), null, cb_result );
		}

		void Api.Transport.PlayHistory( Api.Zone apizone, Sooid profileid, PlayParameters parameters, IEnumerable<Music.Play.ItemSpecifier> items, ResultCallback<PlayFeedback> cb_result ) {
			// Each history item keeps its PlaylistItemId, so playback can refer back to the
			// original playlist entry.
			_PlayMedia( apizone, profileid, parameters, items.Select( x => new TrackPlaybackSpec( x.Track, x.PlaylistItemId ) ).ToList(), null, cb_result );
		}

		/// <summary>
		/// Starts one asynchronous lookup per spec and calls cb_result once, when the shared
		/// counter reaches zero. Failed lookups are logged and left out, so the list can be shorter
		/// than specs. Entries appear in completion order, not input order. With no specs the
		/// counter starts at zero and cb_result is never called; _PlayTracks passes exactly one
		/// spec each time.
		/// </summary>
		void _GetTrackPlaybackInfo( Sooid profileid, IEnumerable<TrackPlaybackSpec> specs, ResultCallback<IList<TrackPlaybackInfo>> cb_result ) {
			List<TrackPlaybackInfo> infos = new List<TrackPlaybackInfo>();
			var left = specs.Count();

			ResultCallback<TrackPlaybackInfo> finish = result => {
				if( result.IsSuccess ) {
					infos.Add( result.Value );
				}
				else {
					Eldelin.Debug.WriteWarning( "failed to get media: " + result );
				}
				if( --left == 0 ) {
					cb_result.Invoke( infos );
				}
			};

			foreach( var spec in specs ) {
				// Checks the spec's fields in this order: Work, Track, Album, PlaylistItem. The
				// first non-null one decides the lookup.
				if( spec.Work != null ) {
					ResultCallback<IList<Api.TrackLite>> cb_work = result => {
						if( result.IsSuccess ) {
							finish( new TrackPlaybackInfo() {
								Tracks = result.Value.Select( x => new TrackMediaInfo {
									Track = x
								} ).ToList()
							} );
						} else {
							finish( new Result<TrackPlaybackInfo>( result ) );
						}
					};

					// When WorkTracksForRestriction is set, it replaces the track list derived
					// from the work and its WorkTracks.
					if( spec.WorkTracksForRestriction != null ) {
						_state.Music.GetTracks( spec.WorkTracksForRestriction.ToList(), spec.WorkPerformer, null, true, cb_work );
					} else {
						_state.Music.GetTracks( _state.Music.GetTracksFromWork( spec.Work, spec.WorkTracks ), spec.WorkPerformer, null, true, cb_work );
					}
				}
				else if( spec.Track != null ) {
					_state.Music.GetTracks( spec.Track.Apply( x => x.Sooid ).ToList(), null, null, true, result => {
						if( result.IsSuccess ) {
							finish( new TrackPlaybackInfo() {
								Tracks = result.Value.Select( x => new TrackMediaInfo {
									Track = x
								} ).ToList()
							} );
						} else {
							finish( new Result<TrackPlaybackInfo>( result ) );
						}
					});
				}
				else if( spec.Album != null ) {
					// The album's tracks go through MakeTrackList, which is given the profile's
					// raw id.
					_state.Music.MakeTrackList( _state.Music.GetTracksFromAlbum(_state.Music.GetAlbum( spec.Album )), null, true, true, profileid.RawData, result => {
						if( result.IsSuccess ) {
							finish( new TrackPlaybackInfo() {
								Tracks = result.Value.Select( x => new TrackMediaInfo() {
									Track = x
								} ).ToList()
							} );
						} else {
							finish( new Result<TrackPlaybackInfo>( result ) );
						}
					} );
				}
				else if( spec.PlaylistItem != null ) {
					ResultCallback<IList<Music.PlaylistItem>> finish2 = result => {
						if( result.IsSuccess ) {
							finish( new TrackPlaybackInfo() {
								Tracks = result.Value.Select( x => new TrackMediaInfo {
									Track = x.Track,
									PlaylistItemId = x.PlaylistItemId
								} ).ToList()
							});
						} else {
							finish( new Result<TrackPlaybackInfo>( result ) );
						}
					};

					// If the playlist entry already lists tracks, those are used. Otherwise, when
					// a profile id exists, the tracks are fetched from the playlist service by
					// RoviId. Without a profile the request fails. Only the first returned entry
					// is checked, but the whole list is passed to finish2.
					_state.Music.GetPlaylistItems( new List<long>() { spec.PlaylistItem.Value }, sepres => {

						if( sepres.IsSuccess && sepres.Value.Count > 0 ) {
							if( sepres.Value[0].Tracks.Count > 0 ) {
								finish2( sepres.Value );
							} else if( profileid.HasValue ) {
								_state.Music.GetPlaylistServiceItems( sepres.Value[0].RoviId, profileid,
								pitemres => {
									if( pitemres.IsSuccess && pitemres.Value.Count > 0 ) {
										finish2( pitemres.Value );
									}
									else {
										finish2( new Result<IList<Music.PlaylistItem>>( pitemres ) );
									}
								} );
							} else {
								finish2( new Result<IList<Music.PlaylistItem>>( new BaseException( "Missing profile id when reading playlist tracks" ) ) );
							}
						} else {
							finish2( new Result<IList<Music.PlaylistItem>>( sepres ) );
						}
					} );
				}
				else {
					System.Diagnostics.Debug.Assert( false, "unhandled media type" );
				}
			}
		}

		#endregion

		/// <summary>
		/// Takes the zone's click source before switching to the client context. Each spec is
		/// resolved separately, and results are stored in a SortedDictionary keyed by input index.
		/// That way the queue follows spec order even when lookups complete out of order.
		/// </summary>
		private void _PlayTracks(Api.Zone apizone, Sooid profileid, PlayParameters parameters, IEnumerable<TrackPlaybackSpec> specs, TransportAutoSwimMode? autoswimmode, Base.ResultCallback<PlayFeedback> cb_result = null)
		{
			var clickPlaySource = AnalyticsContextManager.Instance?.TakeClickPlaySource( apizone.ZoneId );

			RunWithClient( clientcx => {
				if (_measurement != null)
				{
					if( cb_result != null ) {
						clientcx.Post(() => cb_result(new Api.PlayFeedback() { Action = Api.PlayAction.Measurement }));
					}
					return;
				}

				var zone = (Zone)apizone;

				var left = specs.Count();
				// An empty spec list stops the zone and reports Play with ItemCount 0 instead of
				// queueing anything.
				if (left == 0)
				{
					zone._Stop(false);
					if( cb_result != null ) {
						clientcx.Post(() => cb_result(new Api.PlayFeedback() { Action = Api.PlayAction.Play, ItemCount = 0, DidLimitItemCount = false, ItemCountLimit = 5000}));
					}
					return;
				}

				var did_limit = false;
				var ordereditems = new SortedDictionary<int, IEnumerable<TrackMedia>>();
				System.Action<int, IEnumerable<TrackMedia>, Dictionary<string, string>> consume_items = (int order, IEnumerable<TrackMedia> items, Dictionary<string, string> analyticsprops) =>
				{
					if (items != null)
					{
						ordereditems[order] = items;
					}

					if( --left == 0 ) {
						// Flattens the results in index order. Failed specs left no entry, so they
						// add nothing.
						var toplay = ordereditems.SelectMany( x => x.Value ).ToList();

						// counting all tracks matters in certain cases 
						var availcount = toplay.Where( x => x.Track.IsAvailable ).Count(); // Only running Count() over the TrackMedia group that will be consumed by the underlying _PlayTracks call, which is why Where(x => x.Track.IsAvailable) is the selection.

						// The cap counts performance groups, not tracks. Example: 6000 tracks in
						// 3000 groups of two exceeds 5000, but Take(5000) keeps all 3000 groups,
						// so all 6000 tracks play and did_limit is still set.
						if( toplay.Count > 5000 )
						{
							// RAAT-005 - Add checks to prevent overly long play queue mode changes at the start.
							var groupedItems = GroupTracksByPerformance( toplay );
							// Shuffling happens before truncation, so a shuffled request keeps a
							// random subset of performances rather than the first ones.
							if( parameters.Shuffle ) {
								groupedItems.Shuffle();
							}
							groupedItems = groupedItems.Take( 5000 ).ToList(); // Generate the list of grouped tracks up to the limit
							toplay = groupedItems.SelectMany(x => x).ToList(); // Reset the tracks to play once limited. This feels like a round trip that could be more optimal.
							did_limit = true;
						}

						zone = (Zone)apizone;
						if (!string.IsNullOrEmpty(parameters?.ClickSource))
						{
							// analyticsprops is the value passed in by the last call, so
							// attribution starts from the properties of whichever spec finished
							// last. That value is null if that spec failed.
							analyticsprops = AnalyticsContextManager.WithClickAttribution(analyticsprops, parameters.ClickSource, parameters.ClickElement, clickPlaySource);
						}
						if (ReplacesPlayback(parameters.Priority))
						{
							// External integration, such as Alexa, may have played a playlist by its UUID rather than the internal ID with a playlist source
							KeepClickAttributionAsFallback(apizone.ZoneId, clickPlaySource);
						}
						// The list handed over can still contain unavailable tracks.
						zone._PlayTracks( profileid, parameters, toplay, autoswimmode, analyticsprops );

						if( cb_result != null ) {
							// ItemCount counts only available tracks, so it can be lower than the
							// number of tracks queued.
							clientcx.Post(() => cb_result( new Api.PlayFeedback() { Action = Api.PlayAction.Play, ItemCount = toplay.Where(x => x.Track.IsAvailable).Count(), DidLimitItemCount = did_limit, ItemCountLimit = 5000 }));
						}
					}
				};
				int i = 0;
				foreach( var spec in specs ) {
					// Copying the index per iteration lets each callback store its result under
					// its own position.
					var index = i++;

					_GetTrackPlaybackInfo( profileid, new[] { spec }, result => {
						if( result.IsSuccess ) {
							var tracksToAdd = result.Value.SelectMany( x => x.Tracks ).ToList();
							// Banned tracks for this profile are removed in every mode except
							// Track and Playlist, including when the mode is null.
							if( autoswimmode != TransportAutoSwimMode.Track && autoswimmode != TransportAutoSwimMode.Playlist )
							{
								consume_items( index, tracksToAdd.Where( x => !x.Track.GetIsBanned( profileid.GuidData ) )
											.Select( x => new TrackMedia( x.Track, x.PlaylistItemId ) ), spec.AnalyticsProps );
							} else {
								consume_items( index, tracksToAdd.Select( x => new TrackMedia( x.Track, x.PlaylistItemId ) ) , spec.AnalyticsProps );
							}
						} else {
							Eldelin.Debug.WriteWarning( "failed to get track media: " + result );
							// A failed spec passes null, so it takes no slot but still counts
							// down. Without this the final consume would never run.
							consume_items( index, null, null );
						}
					} );
				}
			});
		}

		/// <summary>
		/// Looks up the track and resolves the zone by id, reporting Fail if the zone is unknown.
		/// The track is marked as able to start radio and queued AfterCurrent. Unlike the swim
		/// paths, cb_result is invoked directly rather than posted.
		/// </summary>
		void Api.Transport.PlayNext( Api.Zone apizone, Sooid profileid, Api.TrackBase track, ResultCallback<PlayFeedback> cb_result ) {
			_state.Music.GetTrack( track.Sooid, null, null, true, result => {
				if( result.IsSuccess ) {
					var zone = _state.Zones.GetZone( apizone.ZoneId );
					if( zone == null ) {
						Eldelin.Debug.WriteWarning( "Play fail because unknown zone" );
						cb_result?.Invoke( new PlayFeedback() { Action = PlayAction.Fail } );
					} else {
						result.Value.UserCanStartRadio = true;
						zone.PlayMedia( profileid, PlayPriority.AfterCurrent, new[] { new TrackMedia( result.Value, null ) }, null );
						cb_result?.Invoke( new PlayFeedback() { Action = PlayAction.Play } );
					}
				} else {
					Eldelin.Debug.WriteWarning( "Play fail because {0}", result );
					cb_result?.Invoke( new PlayFeedback() { Action = PlayAction.Fail } );
				}
			} );
		}
	}
}
