/*
 * Turns play requests for works, performances, albums, performers, composers, playlist items and
 * swims into playback on a zone, and records analytics for each request. The public methods report
 * the play event (and for a single item played now, a recent entry), wrap their items in
 * TrackPlaybackSpec objects and hand them to _PlayTracks. _PlayTracks takes the pending click
 * attribution on the caller's thread, then posts to the transport thread. There,
 * _GetTrackPlaybackInfo resolves every spec to tracks through the music module or the playback
 * manager, and the flattened tracks go to the zone's own _PlayTracks. Swims take a separate route
 * through _PlaySwimSooid. Click attribution is shared static state: a per-zone pending play source
 * in AnalyticsContextManager, plus a held-attribution map keyed by the parameters object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex.Analytics;
using PribeNia;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.Http;
using Zalsabex.Logging;
using Sooid = System.Sooid;
using Event = Zalsabex.Analytics.Event;
namespace Zalsabex.Broker.Transport
{
	public partial class Module : SharedObject<Module, TransportThread>, Api.Transport
	{
		/// <summary>
		/// Plays one work by wrapping it in a one-element array, so it takes PlayWorks' reporting
		/// and queueing path unchanged.
		/// </summary>
		public void PlayWork(Api.Zone zone, Sooid profileid, Api.PlayParameters parameters, Api.WorkBase work, bool includehidden, bool includeallperformances, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			this.PlayWorks(zone, profileid, parameters, new Api.WorkBase[]
			{
				work
			}, includehidden, includeallperformances, cb_result);
		}
		/// <summary>
		/// Plays one performance by wrapping it in a one-element array and passing it on to
		/// PlayPerformances.
		/// </summary>
		public void PlayPerformance(Api.Zone zone, Sooid profileid, Api.PlayParameters parameters, Api.PerformanceBase performance, bool includehidden, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			this.PlayPerformances(zone, profileid, parameters, new Api.PerformanceBase[]
			{
				performance
			}, includehidden, cb_result);
		}
		/// <summary>
		/// Starts a swim on the zone: the music module turns the API parameters into a swim spec and
		/// a session, and the zone plays the session. The play source is "api" when the extension API
		/// marked the click. A seed-limited swim whose session is not a radio session is played as a
		/// shuffled fixed queue of up to 5000 of its items instead.
		/// </summary>
		private void _PlaySwimSooid(Api.Zone apizone, Sooid profileid, Api.SwimParameters apiparameters, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			Post(delegate(ClientContext clientctx)
			{
				// A zone that is not this module's Zone type cannot play a swim, so the request
				// ends with PlayAction.None.
				Zone zone = apizone as Zone;
				if (zone == null)
				{
					if (cb_result != null) cb_result(new Api.PlayFeedback { Action = Api.PlayAction.None });
					return;
				}
				bool limitToSeed = apiparameters.LimitToSeed;
				// Taking the click play source consumes the zone's pending value here, before any
				// asynchronous step, so no later play on the zone can pick it up.
				string clickPlaySource = AnalyticsContextManager.Instance?.TakeClickPlaySource(apizone.ZoneId);
				// For example, a click from the extension API with LimitToSeed false yields "api";
				// the same click with LimitToSeed true yields "zalsabex_radio".
				string swimPlaySource = Module.GetSwimPlaySource(limitToSeed, clickPlaySource == "api");
				this._state.Music.MakeSwimParameters(apiparameters, delegate(Result<global::Zalsabex.Broker.Music.SwimParameters> result)
				{
					if (!result.IsSuccess)
					{
						if (cb_result != null) cb_result(new Result<Api.PlayFeedback>(result));
						return;
					}
					var swimparameters = result.Value;
					// Marks the parameters as user-initiated before the session is created.
					swimparameters.IsUserInitiated = true;
					zone.PreSwim();
					// The loading id returned here is the one the finally block clears, so only
					// this request's loading mark is removed.
					int load_id = zone.Swim.SetLoading();
					this._state.Music.CreateSwimSession(apizone.ZoneId, profileid, zone.Swim.PrepareSpec(swimparameters.Media), null, delegate(Result<ISwimSession> result2)
					{
						try
						{
							// When session creation fails, the zone is stopped, because PreSwim
							// has already run for it.
							if (!result2.IsSuccess)
							{
								Eldelin.Debug.WriteWarning("Failed to create swim session: {0}", result2);
								if (cb_result != null) cb_result(new Api.PlayFeedback { Action = Api.PlayAction.None });
								zone._Stop(false);
								return;
							}
							AnalyticsContextManager.Instance?.SetPlaySource(apizone.ZoneId, swimPlaySource);
							ISwimSession session = result2.Value;
							// A seed-limited swim only starts as a live swim when its session is a
							// radio session; any other session is read once and played as a fixed
							// shuffled list.
							if (!limitToSeed || session is global::Zalsabex.Broker.Music.Radio.MLRadioSession)
							{
								zone.PlaySwim(profileid, swimparameters.Priority, swimparameters.Media, session);
								if (cb_result != null) cb_result(new Api.PlayFeedback { Action = Api.PlayAction.SwimStarted });
								return;
							}
							Dictionary<string, string> analyticsprops = new Dictionary<string, string>
							{
								{ "item_type", "shuffle" },
								{ "play_source", swimPlaySource }
							};
							// Asks the session for up to 5000 items; the session is disposed after
							// this callback, whether the call succeeded or not.
							session.GetNextItems(5000, new long[0], delegate(Result<IList<SwimSessionItem>> itemResult)
							{
								if (itemResult.IsSuccess)
								{
									// Each SwimSessionItem is enumerated and flattened, so one
									// item can give several specs; all specs share one analytics
									// dictionary tagged "shuffle" with the swim play source.
									List<TrackPlaybackSpec> specs = itemResult.Value.SelectMany(x => x).Select(x => new TrackPlaybackSpec(x, null) { AnalyticsProps = analyticsprops }).ToList();
									// The tracks replace current playback (Priority Now) with
									// shuffle on, and are auto-swim-free because the auto-swim
									// mode is null.
									this._PlayTracks(apizone, profileid, new Api.PlayParameters { Priority = Api.PlayPriority.Now, Shuffle = true }, specs, null, cb_result);
								}
								else if (cb_result != null)
								{
									cb_result(new Api.PlayFeedback { Action = Api.PlayAction.None });
								}
								session.Dispose();
							});
						}
						finally
						{
							// Runs as soon as this callback returns, which for the seed-limited
							// path can be before the GetNextItems callback has delivered its
							// tracks.
							zone.Swim.ClearLoading(load_id);
						}
					}, true);
				});
			});
		}

		/// <summary>
		/// A seed-limited swim is always credited as "zalsabex_radio"; only an unlimited swim
		/// started from the API is credited as "api".
		/// </summary>
		internal static string GetSwimPlaySource(bool limitToSeed, bool isApiPlay)
		{
			if (limitToSeed)
				return "zalsabex_radio";
			return isApiPlay ? "api" : "zalsabex_radio";
		}

		/// <summary>
		/// Returns the play source to credit for a click, or null when there is no analytics
		/// manager or the parameters carry no ClickSource.
		/// </summary>
		internal static string TakeClickAttribution(Sooid zoneId, Api.PlayParameters parameters)
		{
			var manager = AnalyticsContextManager.Instance;
			if (manager == null || string.IsNullOrEmpty(parameters?.ClickSource)) return null;

			string held;
			// A value held by HoldClickAttribution for these same parameters wins and is removed,
			// so it is returned only once.
			if (_heldClickAttribution.TryGetValue(parameters, out held))
			{
				_heldClickAttribution.Remove(parameters);
				return held;
			}

			// The zone's pending click source is consumed here even if the normalized ClickSource
			// later turns out null and nothing is returned.
			var taken = manager.TakeClickPlaySource(zoneId);
			var clickSource = AnalyticsContextManager.NormalizePlaySource(parameters.ClickSource);
			// Example: the pending source is "api" and ClickSource normalizes to a value, so "api"
			// is returned; with no pending source, the normalized ClickSource is returned instead.
			if (clickSource != null)
			{
				if (taken != null) return taken;
				return clickSource;
			}
			return null;
		}

		/// <summary>
		/// Takes the click attribution now and keeps it under the parameters object, so that a
		/// later TakeClickAttribution with the same parameters gets it back after the zone's
		/// pending value has been consumed.
		/// </summary>
		internal static void HoldClickAttribution(Sooid zoneId, Api.PlayParameters parameters)
		{
			var clickPlaySource = TakeClickAttribution(zoneId, parameters);
			if (clickPlaySource != null)
			{
				// A null result is not stored, so a later take falls back to the zone's pending
				// source.
				_heldClickAttribution.AddOrUpdate(parameters, clickPlaySource);
			}
		}

		/// <summary>
		/// Any priority other than Queue and Next counts as replacing what is playing, including
		/// priorities added to the enum later.
		/// </summary>
		internal static bool ReplacesPlayback(Api.PlayPriority priority)
		{
			return priority != Api.PlayPriority.Queue && priority != Api.PlayPriority.Next;
		}

		/// <summary>
		/// Writes the click play source as the zone's play source, so analytics without item-level
		/// attribution still credit the click.
		/// </summary>
		internal static void KeepClickAttributionAsFallback(Sooid zoneId, string clickPlaySource)
		{
			if (clickPlaySource == null) return;
			var manager = AnalyticsContextManager.Instance;
			if (manager == null) return;
			manager.SetPlaySource(zoneId, clickPlaySource);
		}

		/// <summary>
		/// Consumes and discards the zone's pending click source so that a play which did not
		/// happen is not credited to the next play on that zone.
		/// </summary>
		private static void DropClickPlaySource(Api.Zone zone)
		{
			if (zone == null) return;
			var manager = AnalyticsContextManager.Instance;
			if (manager == null) return;
			manager.TakeClickPlaySource(zone.ZoneId);
		}

		/// <summary>
		/// Checks measurement mode on the transport thread before reporting, so a rejected swim
		/// sends no play event.
		/// </summary>
		public void PlaySwim(Api.Zone apizone, Sooid profileid, Api.SwimParameters apiparameters, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			Post(delegate(ClientContext clientctx)
			{
				// While a measurement runs no swim starts; the pending click source is dropped so it
				// is not credited to a later play.
				if (this._measurement != null)
				{
					DropClickPlaySource(apizone);
					if (cb_result != null) cb_result(new Api.PlayFeedback { Action = Api.PlayAction.FailedInMeasurementMode });
					return;
				}
				// The play event is sent before the swim is attempted, so it is recorded even when
				// session creation later fails.
				this.ReportPlay(apizone, profileid, apiparameters.LimitToSeed ? "shuffle" : "radio", null, null);
				this._PlaySwimSooid(apizone, profileid, apiparameters, cb_result);
			});
		}

		/// <summary>
		/// Splits tracks into consecutive groups that each hold one performance, skipping tracks
		/// that are not both playable and available.
		/// </summary>
		private List<List<TrackMedia>> GroupTracksByPerformance(List<TrackMedia> eitems)
		{
			List<List<TrackMedia>> groups = new List<List<TrackMedia>>();
			PerformanceLite performance = null;
			TrackLite previousTrack = null;
			List<TrackMedia> currentList = new List<TrackMedia>();
			foreach (TrackMedia item in eitems)
			{
				TrackLite trackLite = item.Track;
				if (trackLite.IsPlayable && trackLite.IsAvailable)
				{
					// A new group starts when the track has no performance, its performance
					// differs (compared with !=) from the previous playable track's, it repeats
					// the previous track id, or its id is already in the current group.
					bool addNewList = (trackLite.Performance == null || (trackLite.Performance != null && trackLite.Performance != performance) || (previousTrack != null && trackLite.TrackId == previousTrack.TrackId) || currentList.Any((TrackMedia x) => x.Track.TrackId == trackLite.TrackId));
					// Example: A(p1), B(p1), C(p2), D(none), E(none) gives [A,B], [C], [D], [E],
					// since a track without a performance always starts its own group.
					performance = null;
					if (trackLite.Performance != null)
					{
						performance = trackLite.Performance;
					}
					// An empty current group is never added, so the first track never produces an
					// empty group.
					if (addNewList && currentList.Count > 0)
					{
						groups.Add(currentList);
						currentList = new List<TrackMedia>();
					}
					currentList.Add(item);
					previousTrack = trackLite;
				}
			}
			// The last group is added after the loop, because additions inside the loop happen
			// only when the next group starts.
			if (currentList.Count > 0)
			{
				groups.Add(currentList);
			}
			return groups;
		}
		/// <summary>
		/// The click attribution is taken on the calling thread before the work is posted, so it is
		/// bound to this request at call time.
		/// </summary>
		private void _PlayTracks(Api.Zone apizone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<TrackPlaybackSpec> specs, TransportAutoSwimMode? autoswimmode, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			_PlayTracksTaken(apizone, profileid, parameters, specs, autoswimmode, TakeClickAttribution(apizone.ZoneId, parameters), cb_result);
		}

		/// <summary>
		/// Expects clickPlaySource to be already taken by the caller; this method only uses it and
		/// never consumes the zone's pending value itself.
		/// </summary>
		private void _PlayTracksTaken(Api.Zone apizone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<TrackPlaybackSpec> specs, TransportAutoSwimMode? autoswimmode, string clickPlaySource, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			Post(delegate(ClientContext clientctx)
			{
				// Rejected zones or undefined priorities drop the pending click source, so the
				// failed play is not credited later.
				if (!Module._IsValidPriorityZone(apizone, parameters.Priority))
				{
					DropClickPlaySource(apizone);
					cb_result(new Api.PlayFeedback { Action = Api.PlayAction.None });
					return;
				}
				this._GetTrackPlaybackInfo(profileid, specs, delegate(Result<IList<TrackPlaybackInfo>> r)
				{
					List<TrackMedia> list = new List<TrackMedia>();
					// Flattens the per-spec results into one list and keeps each track's playlist
					// item id, which is null when the spec did not come from a playlist.
					foreach (TrackPlaybackInfo trackPlaybackInfo in r.Value)
					{
						if (trackPlaybackInfo.Tracks != null)
						{
							foreach (TrackMediaInfo trackMediaInfo in trackPlaybackInfo.Tracks)
							{
								list.Add(new TrackMedia(trackMediaInfo.Track, trackMediaInfo.PlaylistItemId));
							}
						}
					}
					// When no tracks resolve, the play is reported as no action and nothing is
					// queued.
					if (list.Count == 0)
					{
						if (cb_result != null) cb_result(new Api.PlayFeedback { Action = Api.PlayAction.None });
						return;
					}
					// The zone queues the tracks by priority; the click that led here is credited in
					// the analytics of the queued items.
					Dictionary<string, string> analyticsprops = specs.Select(x => x.AnalyticsProps).FirstOrDefault(x => x != null);
					// Click attribution is merged into the analytics only when the request carries
					// a ClickSource; otherwise the first spec's props are passed unchanged.
					if (!string.IsNullOrEmpty(parameters.ClickSource))
					{
						analyticsprops = AnalyticsContextManager.WithClickAttribution(analyticsprops, parameters.ClickSource, parameters.ClickElement, clickPlaySource);
					}
					// Queue and Next plays leave the zone's play source alone, so the currently
					// playing context keeps its attribution.
					if (Module.ReplacesPlayback(parameters.Priority))
					{
						Module.KeepClickAttributionAsFallback(apizone.ZoneId, clickPlaySource);
					}
					((Zone)apizone)._PlayTracks(profileid, parameters, list, autoswimmode, analyticsprops);
					// ItemCount is the number of resolved tracks, which can differ from the number
					// of specs requested.
					if (cb_result != null) cb_result(new Api.PlayFeedback { Action = Api.PlayAction.PlayedTracks, ItemCount = list.Count });
				});
			});
		}

		/// <summary>
		/// A zone can take a play when it is one of this module's zones and the priority is one the
		/// zone queues by.
		/// </summary>
		private static bool _IsValidPriorityZone(Api.Zone apizone, Api.PlayPriority priority)
		{
			// Enum.IsDefined rejects priorities cast from integers that have no named member, so
			// the zone never gets an unknown priority.
			return apizone is Zone && Enum.IsDefined(priority);
		}

		/// <summary>
		/// Resolves every spec to tracks and calls cb_result once, after the last spec has
		/// reported, with one TrackPlaybackInfo per spec in the order the results arrived.
		/// </summary>
		private void _GetTrackPlaybackInfo(Sooid profileid, IEnumerable<TrackPlaybackSpec> specs, ResultCallback<IList<TrackPlaybackInfo>> cb_result)
		{
			List<TrackPlaybackInfo> infos = new List<TrackPlaybackInfo>();
			// The counter starts at the spec count; specs is enumerated again below, so a deferred
			// LINQ query reruns its projection.
			int left = specs.Count<TrackPlaybackSpec>();
			// Each result decrements the counter, and reaching zero fires cb_result; fast-path
			// specs count down synchronously inside the loop.
			ResultCallback<TrackPlaybackInfo> finish = delegate(Result<TrackPlaybackInfo> info)
			{
				infos.Add(info.Value);
				left--;
				if (left == 0)
				{
					cb_result(infos);
				}
			};
			foreach (TrackPlaybackSpec trackPlaybackSpec in specs)
			{
				// A spec that already holds its track resolves immediately, with no lookup.
				if (trackPlaybackSpec.TrackFastPath != null)
				{
					finish(new TrackPlaybackInfo
					{
						Tracks = 
						{
							new TrackMediaInfo
							{
								Track = trackPlaybackSpec.TrackFastPath,
								PlaylistItemId = trackPlaybackSpec.PlaylistItemId
							}
						}
					});
				}
				else
				{
					// Criteria are checked in a fixed order (album, track, work, folder item,
					// playlist item, performer), and the first non-null one decides the lookup.
					if (trackPlaybackSpec.AlbumCriteria != null)
					{
						global::Zalsabex.Broker.Music.Module music = this._state.Music;
						Sooid sooid = profileid;
						AlbumQueryCriteria albumCriteria = trackPlaybackSpec.AlbumCriteria;
						music.GetAlbumFocusTracksForPlayback(sooid, albumCriteria, delegate(Result<IList<TrackLite>> r)
						{
							List<TrackMediaInfo> list = new List<TrackMediaInfo>();
							foreach (TrackLite trackLite in r.Value)
							{
								list.Add(new TrackMediaInfo
								{
									Track = trackLite
								});
							}
							finish(new TrackPlaybackInfo
							{
								Tracks = list
							});
						});
						continue;
					}
					if (trackPlaybackSpec.TrackCriteria != null)
					{
						global::Zalsabex.Broker.Music.Module music2 = this._state.Music;
						Sooid sooid2 = profileid;
						TrackQueryCriteria trackCriteria = trackPlaybackSpec.TrackCriteria;
						music2.GetTrackFocusTracksForPlayback(sooid2, trackCriteria, delegate(Result<IList<TrackLite>> r)
						{
							List<TrackMediaInfo> list = new List<TrackMediaInfo>();
							foreach (TrackLite trackLite in r.Value)
							{
								list.Add(new TrackMediaInfo
								{
									Track = trackLite
								});
							}
							finish(new TrackPlaybackInfo
							{
								Tracks = list
							});
						});
						continue;
					}
					if (trackPlaybackSpec.WorkCriteria != null)
					{
						global::Zalsabex.Broker.Music.Module music3 = this._state.Music;
						Sooid sooid3 = profileid;
						WorkQueryCriteria workCriteria = trackPlaybackSpec.WorkCriteria;
						music3.GetWorkFocusTracksForPlayback(sooid3, workCriteria, delegate(Result<IList<TrackLite>> r)
						{
							List<TrackMediaInfo> list = new List<TrackMediaInfo>();
							foreach (TrackLite trackLite in r.Value)
							{
								list.Add(new TrackMediaInfo
								{
									Track = trackLite
								});
							}
							finish(new TrackPlaybackInfo
							{
								Tracks = list
							});
						});
						continue;
					}
					if (trackPlaybackSpec.FolderItemCriteria != null)
					{
						global::Zalsabex.Broker.Music.Module music4 = this._state.Music;
						Sooid sooid4 = profileid;
						Folder folder = trackPlaybackSpec.Folder;
						FolderItemQueryCriteria folderItemCriteria = trackPlaybackSpec.FolderItemCriteria;
						music4.GetFolderItemFocusTracksForPlayback(sooid4, folder, folderItemCriteria, delegate(Result<IList<TrackLite>> r)
						{
							List<TrackMediaInfo> list = new List<TrackMediaInfo>();
							foreach (TrackLite trackLite in r.Value)
							{
								list.Add(new TrackMediaInfo
								{
									Track = trackLite
								});
							}
							finish(new TrackPlaybackInfo
							{
								Tracks = list
							});
						});
						continue;
					}
					if (trackPlaybackSpec.PlaylistItemCriteria != null)
					{
						// Each playlist item gives its track, and it also carries the playlist item id
						// that identifies this entry in the playlist.
						this._state.Music.GetPlaylistItemFocusTracksForPlayback(profileid, trackPlaybackSpec.Playlist, trackPlaybackSpec.PlaylistItemCriteria, delegate(Result<IList<global::Zalsabex.Broker.Music.PlaylistItem>> r)
						{
							List<TrackMediaInfo> list = new List<TrackMediaInfo>();
							foreach (global::Zalsabex.Broker.Music.PlaylistItem playlistItem in r.Value)
							{
								list.Add(new TrackMediaInfo
								{
									Track = playlistItem.Track,
									PlaylistItemId = playlistItem.PlaylistItemId
								});
							}
							finish(new TrackPlaybackInfo
							{
								Tracks = list
							});
						});
						continue;
					}
					if (trackPlaybackSpec.PerformerCriteria != null)
					{
						// A performer spec is treated as a composer when either the spec or its
						// criteria require it.
						if (trackPlaybackSpec.IsComposer || trackPlaybackSpec.PerformerCriteria.RequireIsComposer)
						{
							global::Zalsabex.Broker.Music.Module music5 = this._state.Music;
							Sooid sooid5 = profileid;
							PerformerQueryCriteria performerCriteria = trackPlaybackSpec.PerformerCriteria;
							music5.GetComposerFocusTracksForPlayback(sooid5, performerCriteria, delegate(Result<IList<TrackLite>> r)
							{
								List<TrackMediaInfo> list = new List<TrackMediaInfo>();
								foreach (TrackLite trackLite in r.Value)
								{
									list.Add(new TrackMediaInfo
									{
										Track = trackLite
									});
								}
								finish(new TrackPlaybackInfo
								{
									Tracks = list
								});
							});
						}
						else
						{
							global::Zalsabex.Broker.Music.Module music6 = this._state.Music;
							Sooid sooid6 = profileid;
							PerformerQueryCriteria performerCriteria = trackPlaybackSpec.PerformerCriteria;
							music6.GetPerformerFocusTracksForPlayback(sooid6, performerCriteria, delegate(Result<IList<TrackLite>> r)
							{
								List<TrackMediaInfo> list = new List<TrackMediaInfo>();
								foreach (TrackLite trackLite in r.Value)
								{
									list.Add(new TrackMediaInfo
									{
										Track = trackLite
									});
								}
								finish(new TrackPlaybackInfo
								{
									Tracks = list
								});
							});
						}
					}
					else
					{
						// With no criteria set, the spec must carry a MediaId; reading Value
						// throws when it is null.
						long value = trackPlaybackSpec.MediaId.Value;
						MediaSource? sourceHint = trackPlaybackSpec.SourceHint;
						// The id's TinySooid type tag picks the playback manager call; each call's
						// list result is adapted by _MakeCallback.
						if (Api.Utils.IsPerformerId(TinySooid.GetType(value)))
						{
							if (trackPlaybackSpec.IsComposer)
							{
								this._state.PlaybackManager.CreatePerformer(profileid, value, trackPlaybackSpec.IncludeHidden, this._MakeCallback(finish));
							}
							else
							{
								this._state.PlaybackManager.CreateComposer(profileid, value, trackPlaybackSpec.IncludeHidden, trackPlaybackSpec.IncludeAllPerformances, this._MakeCallback(finish));
							}
						}
						else if (Api.Utils.IsWorkId(TinySooid.GetType(value)))
						{
							this._state.PlaybackManager.CreateWork(profileid, value, trackPlaybackSpec.IncludeHidden, trackPlaybackSpec.IncludeAllPerformances, this._MakeCallback(finish));
						}
						else if (Api.Utils.IsPerformanceId(TinySooid.GetType(value)))
						{
							this._state.PlaybackManager.CreatePerformance(profileid, sourceHint, value, trackPlaybackSpec.IncludeHidden, this._MakeCallback(finish));
						}
						else if (Api.Utils.IsAlbumId(TinySooid.GetType(value)))
						{
							this._state.PlaybackManager.CreateAlbum(profileid, value, trackPlaybackSpec.FavoritesOnly, trackPlaybackSpec.IncludeHidden, this._MakeCallback(finish));
						}
						else if (Api.Utils.IsTrackId(TinySooid.GetType(value)))
						{
							this._state.PlaybackManager.CreateTrack(profileid, value, trackPlaybackSpec.PlaylistItemId, this._MakeCallback(finish));
						}
						else if (Api.Utils.IsPlaylistId(TinySooid.GetType(value)))
						{
							this._state.PlaybackManager.CreatePlaylist(profileid, value, this._MakeCallback(finish));
						}
						else
						{
							// Specs that match no branch are logged with their pretty-printed
							// contents.
							Eldelin.Debug.WriteWarning("I don't know what to do with spec: " + global::Zalsabex.PP.ToPrettyString(trackPlaybackSpec));
						}
					}
				}
			}
		}
		/// <summary>
		/// Adapts a list of TrackMedia into one TrackPlaybackInfo, so playback manager results feed
		/// the same counting callback as the music module lookups.
		/// </summary>
		private ResultCallback<IList<TrackMedia>> _MakeCallback(ResultCallback<TrackPlaybackInfo> cb_result)
		{
			return delegate(Result<IList<TrackMedia>> result)
			{
				TrackPlaybackInfo arg = new TrackPlaybackInfo();
				// On failure the info stays empty but is still delivered, so a failed lookup
				// counts down the same as a successful one and adds no tracks.
				if (result.IsSuccess)
				{
					foreach (TrackMedia trackMedia in result.Value)
					{
						arg.Tracks.Add(new TrackMediaInfo
						{
							Track = trackMedia.Track,
							PlaylistItemId = trackMedia.PlaylistItemId
						});
					}
				}
				cb_result(arg);
			};
		}
		/// <summary>
		/// Sends one "core.transport.zone.play" event built on the zone's analytics properties; the
		/// cast requires the zone to be this module's Zone.
		/// </summary>
		private void ReportPlay(Api.Zone zone, Sooid profileid, string item_type, Api.PlayParameters parameters, int? item_count, bool? is_favorites_only = null, bool? is_include_hidden = null, bool? is_include_all_performances = null, bool? is_browser = null, Api.Mix mix = null, Api.Playlist playlist = null)
		{
			// The optional extras below are added on top of the zone's own analytics properties.
			Dictionary<string, PropertyValue> analyticsZoneProperties = ((Zone)zone).GetAnalyticsZoneProperties(null);
			analyticsZoneProperties["profile_id"] = profileid.ToProfileGuid().ToString();
			Dictionary<string, PropertyValue> dictionary = analyticsZoneProperties;
			string key = "play_priority";
			// The priority is the lowercased enum name, for example "now" or "queue"; when
			// parameters are null the value is "Now".
			string playPriorityForAnalytics = (parameters != null) ? parameters.Priority.ToString().ToLowerInvariant() : null;
			dictionary[key] = playPriorityForAnalytics ?? "Now";
			analyticsZoneProperties["item_type"] = item_type;
			analyticsZoneProperties["click_source"] = parameters?.ClickSource;
			if (parameters != null && parameters.Shuffle)
			{
				analyticsZoneProperties["is_shuffle"] = parameters.Shuffle;
			}
			if (parameters != null && parameters.IsFromHere)
			{
				analyticsZoneProperties["is_from_here"] = parameters.IsFromHere;
			}
			// Item count, mix id and playlist type are written only when given, and the boolean
			// flags only when true, so absent or false values send no key.
			if (item_count != null)
			{
				Dictionary<string, PropertyValue> dictionary2 = analyticsZoneProperties;
				string key2 = "item_count";
				int? valueOrDefault = item_count;
				dictionary2[key2] = ((valueOrDefault != null) ? (PropertyValue)valueOrDefault.GetValueOrDefault() : null);
			}
			// A null flag reads as false here, so only an explicit true adds the property.
			if (is_favorites_only.GetValueOrDefault())
			{
				analyticsZoneProperties["is_favorites_only"] = true;
			}
			if (is_include_hidden.GetValueOrDefault())
			{
				analyticsZoneProperties["is_include_hidden"] = true;
			}
			if (is_include_all_performances.GetValueOrDefault())
			{
				analyticsZoneProperties["is_include_all_performances"] = true;
			}
			if (is_browser.GetValueOrDefault())
			{
				analyticsZoneProperties["is_browser"] = true;
			}
			if (mix != null)
			{
				analyticsZoneProperties["mix_id"] = mix.MixId.StringData;
			}
			if (playlist != null)
			{
				analyticsZoneProperties["playlist_type"] = LibraryUtils.PlaylistTypeToAnalytics(playlist.Type);
			}
			// Playlist ids and names are reported only for playlists of the Zalsabex type. Other
			// playlist types send only their type.
			if (playlist != null && playlist.Type == PlaylistType.Eldelin)
			{
				analyticsZoneProperties["zalsabex_playlist_id"] = playlist.PlaylistId.ToString();
				analyticsZoneProperties["zalsabex_playlist_name"] = playlist.Name;
			}
			EventManager.Instance.Report(new Event[]
			{
				new Event
				{
					Type = "core.transport.zone.play",
					Properties = analyticsZoneProperties
				}
			});
		}
		/// <summary>
		/// Playlist items pass straight through to PlayPlaylistItemBases.
		/// </summary>
		public void PlayPlaylistItems(Api.Zone zone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<Api.PlaylistItem> items, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			this.PlayPlaylistItemBases(zone, profileid, parameters, items, cb_result);
		}
		/// <summary>
		/// Plays playlist entries, keeping each entry's playlist item id so that duplicate tracks
		/// in a playlist stay distinct entries.
		/// </summary>
		public void PlayPlaylistItemBases(Api.Zone zone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<PlaylistItemBase> items, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			// The playlist for reporting comes from the first item only; an empty list gives no
			// playlist and no recent entry.
			Api.Playlist playlist = items.FirstOrDefault<PlaylistItemBase>()?.Playlist;
			// A recent entry is recorded only when the playlist replaces playback (Now) and a
			// playlist is known.
			if (parameters.Priority == Api.PlayPriority.Now && playlist != null)
			{
				this._state.Music.Library.LibraryApi.ReportRecent(profileid, "play", null, null, null, null, null, null, null, playlist, null, null, null, null, null, null, null, null, null, null, null, null, null);
			}
			this.ReportPlay(zone, profileid, "playlist", parameters, new int?(items.Count<PlaylistItemBase>()), null, null, null, null, null, playlist);
			// Each item becomes a spec with its track and PlaylistItemId, tagged with the playlist
			// type of that item's own playlist.
			this._PlayTracks(zone, profileid, parameters, (from x in items
			select new TrackPlaybackSpec(x.Track, new long?(x.PlaylistItemId))
			{
				AnalyticsProps = new Dictionary<string, string>
				{
					{
						"item_type",
						"playlist"
					},
					{
						"playlist_type",
						LibraryUtils.PlaylistTypeToAnalytics(x.Playlist.Type)
					}
				}
			}), new TransportAutoSwimMode?(TransportAutoSwimMode.Playlist), cb_result);
		}
		/// <summary>
		/// Queues albums; the favorites-only and include-hidden flags go both into the play event
		/// and into each album's spec.
		/// </summary>
		public void PlayAlbums(Api.Zone zone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<AlbumBase> albums, bool favoritesonly, bool includehidden, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			// A recent entry is recorded only for exactly one album played now; albums is
			// enumerated several times, here and below.
			if (albums.Count<AlbumBase>() == 1 && parameters.Priority == Api.PlayPriority.Now)
			{
				this._state.Music.Library.LibraryApi.ReportRecent(profileid, "play", null, albums.First<AlbumBase>(), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
			}
			this.ReportPlay(zone, profileid, "album", parameters, new int?(albums.Count<AlbumBase>()), new bool?(favoritesonly), new bool?(includehidden), null, null, null, null);
			Dictionary<string, string> analyticsprops = new Dictionary<string, string>
			{
				{
					"item_type",
					"album"
				}
			};
			// One spec per album is built; the spec list is a deferred query evaluated when
			// _PlayTracks and the track lookup enumerate it.
			IEnumerable<TrackPlaybackSpec> specs = from x in albums
			select new TrackPlaybackSpec(x, favoritesonly, includehidden)
			{
				AnalyticsProps = analyticsprops
			};
			this._PlayTracks(zone, profileid, parameters, specs, new TransportAutoSwimMode?(TransportAutoSwimMode.Album), cb_result);
		}
		/// <summary>
		/// Queues performers with the same reporting pattern; a recent entry is recorded only for a
		/// single performer played now.
		/// </summary>
		public void PlayPerformers(Api.Zone zone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<PerformerBase> performers, bool includehidden, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			if (performers.Count<PerformerBase>() == 1 && parameters.Priority == Api.PlayPriority.Now)
			{
				this._state.Music.Library.LibraryApi.ReportRecent(profileid, "play", null, null, null, performers.First<PerformerBase>(), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
			}
			this.ReportPlay(zone, profileid, "performer", parameters, new int?(performers.Count<PerformerBase>()), null, new bool?(includehidden), null, null, null, null);
			Dictionary<string, string> analyticsprops = new Dictionary<string, string>
			{
				{
					"item_type",
					"performer"
				}
			};
			IEnumerable<TrackPlaybackSpec> specs = from x in performers
			select new TrackPlaybackSpec(x, includehidden)
			{
				AnalyticsProps = analyticsprops
			};
			this._PlayTracks(zone, profileid, parameters, specs, new TransportAutoSwimMode?(TransportAutoSwimMode.Performer), cb_result);
		}
		/// <summary>
		/// Queues composers through performer specs marked IsComposer, and records a recent entry
		/// only for a single composer played now.
		/// </summary>
		public void PlayComposers(Api.Zone zone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<PerformerBase> composers, bool includehidden, bool includeallperformances, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			if (composers.Count<PerformerBase>() == 1 && parameters.Priority == Api.PlayPriority.Now)
			{
				this._state.Music.Library.LibraryApi.ReportRecent(profileid, "play", null, null, null, composers.First<PerformerBase>(), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
			}
			this.ReportPlay(zone, profileid, "composer", parameters, new int?(composers.Count<PerformerBase>()), null, new bool?(includehidden), new bool?(includeallperformances), null, null, null);
			Dictionary<string, string> analyticsprops = new Dictionary<string, string>
			{
				{
					"item_type",
					"performer"
				}
			};
			IEnumerable<TrackPlaybackSpec> specs = from x in composers
			select new TrackPlaybackSpec(x, includehidden)
			{
				// IsComposer sends each spec to the composer branch of _GetTrackPlaybackInfo, and
				// IncludeAllPerformances is passed along to the lookup.
				IsComposer = true,
				IncludeAllPerformances = includeallperformances,
				AnalyticsProps = analyticsprops
			};
			this._PlayTracks(zone, profileid, parameters, specs, new TransportAutoSwimMode?(TransportAutoSwimMode.Composer), cb_result);
		}
		/// <summary>
		/// Queues works, passing include-hidden and include-all-performances through to each spec,
		/// with a recent entry only for a single work played now.
		/// </summary>
		public void PlayWorks(Api.Zone zone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<WorkBase> works, bool includehidden, bool includeallperformances, ResultCallback<Api.PlayFeedback> cb_result = null)
		{
			if (works.Count<WorkBase>() == 1 && parameters.Priority == Api.PlayPriority.Now)
			{
				this._state.Music.Library.LibraryApi.ReportRecent(profileid, "play", null, null, null, null, null, works.First<WorkBase>(), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
			}
			this.ReportPlay(zone, profileid, "work", parameters, new int?(works.Count<WorkBase>()), null, new bool?(includehidden), new bool?(includeallperformances), null, null, null);
			Dictionary<string, string> analyticsprops = new Dictionary<string, string>
			{
				{
					"item_type",
					"work"
				}
			};
			IEnumerable<TrackPlaybackSpec> specs = from x in works
			select new TrackPlaybackSpec(x, includehidden)
			{
				IncludeAllPerformances = includeallperformances,
				AnalyticsProps = analyticsprops
			};
			this._PlayTracks(zone, profileid, parameters, specs, new TransportAutoSwimMode?(TransportAutoSwimMode.Work), cb_result);
		}
	}
}
