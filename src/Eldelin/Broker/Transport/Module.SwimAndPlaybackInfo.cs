/*
 * Starts radio or shuffle playback and plays track lists for a zone, resolving track specs into
 * playable media asynchronously. _PlaySwimServer builds swim parameters and creates a swim
 * session; a shuffle request on a session that is not an MLRadioSession pulls one batch of items
 * and hands them to _PlayTracks, and any other session goes to zone.PlaySwim. _PlayTracks sends
 * each spec separately through _GetTrackPlaybackInfo, collects the answers by spec index, and
 * plays them once the last answer arrives. _GetTrackPlaybackInfo turns sooids, an album, a
 * playlist or a tag into TrackLite lists through FetchTracks. Feedback to the caller goes back
 * through clientcx.Post on the ClientContext supplied by _v.Post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Broker.Music;
using Eldelin.Concurrency;
using Api = Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport;

public partial class Module : SharedObject<Module, TransportThread>, Api.Transport
{
	/// <summary>
	/// Handles a swim request on _v; cb_result may be null, in which case outcomes are not
	/// reported.
	/// </summary>
	private void _PlaySwimServer(Api.Zone apizone, Sooid profileid, Api.SwimParameters apiparameters, ResultCallback<Api.PlayFeedback> cb_result)
	{
		void work(ClientContext clientcx)
		{
			// While _measurement is set, the request is refused with ResourceDenied and nothing
			// else runs.
			if (_measurement != null)
			{
				if (cb_result != null)
				{
					clientcx.Post(delegate
					{
						cb_result(new Api.PlayFeedback
						{
							Action = Api.PlayAction.ResourceDenied
						});
					});
				}
				return;
			}
			// Two or more seed sooids are handed to _PlaySwimSooid along with the caller's
			// cb_result; zero or one seed continues below.
			if (apiparameters.Sooids != null && apiparameters.Sooids.Count > 1)
			{
				_PlaySwimSooid(apizone, profileid, apiparameters, cb_result);
				return;
			}
			if (_rrd1305_bit.GetBool())
			{
				Debug.WriteInfo("[RRD-1305] PlaySwim entry: LimitToSeed={0} item_type={1} zoneid={2} profileid={3} sooids_count={4}", apiparameters.LimitToSeed, apiparameters.LimitToSeed ? "shuffle" : "radio", apizone.ZoneId, profileid, (apiparameters.Sooids?.Count ?? 0));
			}
			ReportPlay(apizone, profileid, apiparameters.LimitToSeed ? "shuffle" : "radio");
			// Every spec built on the shuffle path carries these analytics properties, so they
			// reach zone._PlayTracks.
			Dictionary<string, string> analyticsprops = new Dictionary<string, string> { { "item_type", apiparameters.LimitToSeed ? "shuffle" : "radio" } };
			_state.Music.MakeSwimParameters(apiparameters, delegate(Result<Music.SwimParameters> result)
			{
				if (result.IsSuccess)
				{
					Music.SwimParameters swimparameters = result.Value;
					Zone zone = (Zone)apizone;
					result.Value.IsUserInitiated = true;
					zone.PreSwim();
					// The load id is cleared in the finally block at the end of the session
					// callback on every path. On the shuffle path, that callback returns before
					// GetNextItems reports back.
					int load_id = zone.Swim.SetLoading();
					_state.Music.CreateSwimSession(apizone.ZoneId, profileid, zone.Swim.PrepareSpec(swimparameters.Media), null, delegate(Result<Music.ISwimSession> result2)
					{
						try
						{
							if (result2.IsSuccess)
							{
								Music.ISwimSession session = result2.Value;
								// LimitToSeed plays a fixed batch of tracks as a shuffled list
								// instead of a live session, except for MLRadioSession, which is
								// played as a swim even then.
								if (apiparameters.LimitToSeed && !(session is Music.Radio.MLRadioSession))
								{
									session.GetNextItems(PlayActionMaxTracks, Array.Empty<long>(), delegate(Result<IList<Music.SwimSessionItem>> result3)
									{
										if (result3.IsSuccess)
										{
											// Each SwimSessionItem is enumerated as TrackLite
											// values, and each track becomes its own
											// TrackPlaybackSpec. The wrapped callback posts the
											// feedback back to this client context.
											_PlayTracks(apizone, profileid, new Api.PlayParameters
											{
												Priority = Api.PlayPriority.Unspecified,
												Shuffle = true
											}, result3.Value.SelectMany((Music.SwimSessionItem x) => x).Select((Api.TrackLite x) => new TrackPlaybackSpec(x)
											{
												AnalyticsProps = analyticsprops
											}).ToList(), null, (!(cb_result == null)) ? new ResultCallback<Api.PlayFeedback>(delegate(Result<Api.PlayFeedback> r)
											{
												clientcx.Post(delegate
												{
													cb_result(r);
												});
											}) : null);
											// The session only supplied the batch, so it is
											// disposed once the tracks are handed to _PlayTracks.
											session.Dispose();
										}
										else if (cb_result != null)
										{
											clientcx.Post(delegate
											{
												cb_result(new Api.PlayFeedback
												{
													Action = Api.PlayAction.NoChange
												});
											});
										}
									});
								}
								else
								{
									zone.PlaySwim(profileid, swimparameters.Priority, swimparameters.Media, session, false);
									if (cb_result != null)
									{
										clientcx.Post(delegate
										{
											cb_result(new Api.PlayFeedback
											{
												Action = Api.PlayAction.Swim
											});
										});
									}
								}
							}
							else
							{
								// A failed session reports NoChange and stops the zone.
								Debug.WriteWarning("Failed to create swim session: {0}", result2);
								if (cb_result != null)
								{
									clientcx.Post(delegate
									{
										cb_result(new Api.PlayFeedback
										{
											Action = Api.PlayAction.NoChange
										});
									});
								}
								zone._Stop(false);
							}
						}
						finally
						{
							zone.Swim.ClearLoading(load_id);
						}
					}, true);
				}
				else if (cb_result != null)
				{
					clientcx.Post(delegate
					{
						// Forwards the failure from MakeSwimParameters as the feedback result.
						cb_result(new Result<Api.PlayFeedback>(result));
					});
				}
			});
		}
		_v.Post(work);
	}

	/// <summary>
	/// Resolves every spec to media and plays the combined list on the zone, capped at
	/// PlayActionMaxTracks performance groups. autoswimmode decides whether banned tracks are
	/// filtered out.
	/// </summary>
	private void _PlayTracks(Api.Zone apizone, Sooid profileid, Api.PlayParameters parameters, IEnumerable<TrackPlaybackSpec> specs, TransportAutoSwimMode? autoswimmode, ResultCallback<Api.PlayFeedback> cb_result = null)
	{
		_v.Post(delegate(ClientContext clientcx)
		{
			if (_measurement != null)
			{
				if (cb_result != null)
				{
					clientcx.Post(delegate
					{
						cb_result(new Api.PlayFeedback
						{
							Action = Api.PlayAction.ResourceDenied
						});
					});
				}
				return;
			}
			Zone zone = (Zone)apizone;
			// left counts the outstanding lookups; consume_items decrements it once per spec,
			// whether the lookup succeeded or failed.
			int left = specs.Count();
			// An empty spec list stops the zone and reports Play with ItemCount 0.
			if (left == 0)
			{
				zone._Stop(false);
				if (cb_result != null)
				{
					clientcx.Post(delegate
					{
						cb_result(new Api.PlayFeedback
						{
							Action = Api.PlayAction.Play,
							ItemCount = 0,
							DidLimitItemCount = false,
							ItemCountLimit = PlayActionMaxTracks
						});
					});
				}
				return;
			}
			bool did_limit = false;
			// Keyed by spec index, so the final order follows the input order whatever order the
			// callbacks finish in. For example, with three specs answering in order 2, 0, 1,
			// toplay still holds spec 0's tracks first.
			SortedDictionary<int, IEnumerable<TrackMedia>> ordereditems = new SortedDictionary<int, IEnumerable<TrackMedia>>();
			// Failed lookups pass null items and are skipped. Only the analyticsprops from
			// whichever call brings left to zero are passed on; in the example above, that is spec
			// 1's.
			Action<int, IEnumerable<TrackMedia>, Dictionary<string, string>> consume_items = delegate(int order, IEnumerable<TrackMedia> items, Dictionary<string, string> analyticsprops)
			{
				if (items != null)
				{
					ordereditems[order] = items;
				}
				left--;
				if (left == 0)
				{
					List<TrackMedia> toplay = ordereditems.SelectMany((KeyValuePair<int, IEnumerable<TrackMedia>> x) => x.Value).ToList();
					// Take counts whole groups, not tracks, so the list can still hold more than
					// PlayActionMaxTracks tracks when a group has several. Shuffling, when
					// requested, reorders groups before the cut.
					if (toplay.Count > PlayActionMaxTracks)
					{
						List<List<TrackMedia>> list = GroupTracksByPerformance(toplay);
						if (parameters.Shuffle)
						{
							list.Shuffle();
						}
						list = list.Take(PlayActionMaxTracks).ToList();
						toplay = list.SelectMany((List<TrackMedia> x) => x).ToList();
						did_limit = true;
					}
					zone = (Zone)apizone;
					zone._PlayTracks(profileid, parameters, toplay, autoswimmode, analyticsprops);
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Api.PlayFeedback
							{
								Action = Api.PlayAction.Play,
								ItemCount = toplay.Count((TrackMedia x) => x.Track.IsAvailable),
								DidLimitItemCount = did_limit,
								ItemCountLimit = PlayActionMaxTracks
							});
						});
					}
				}
			};
			int i = 0;
			foreach (TrackPlaybackSpec spec in specs)
			{
				// Copies the loop counter so each callback keeps its own slot in ordereditems.
				int index = i;
				// Each spec is looked up alone, so each result maps to exactly one index.
				_GetTrackPlaybackInfo(profileid, new TrackPlaybackSpec[1] { spec }, delegate(Result<IList<TrackPlaybackInfo>> result)
				{
					if (result.IsSuccess)
					{
						List<TrackMediaInfo> list2 = result.Value.SelectMany((TrackPlaybackInfo x) => x.Tracks).ToList();
						// True for any mode other than Track or Playlist, including null, and only
						// then are banned tracks dropped below.
						bool shuffle_tracks = autoswimmode != TransportAutoSwimMode.Track && autoswimmode != TransportAutoSwimMode.Playlist;
						List<TrackMediaInfo> list3;
						int num;
						int num2;
						int num3;
						// Only counts and logs ban and hidden flags; it does not change which
						// tracks are played.
						if (_rrd1305_bit.GetBool())
						{
							list3 = list2;
							num = list3.Count((TrackMediaInfo x) => x.Track is LibraryTrack libraryTrack && libraryTrack.GetIsBanned(profileid.ToProfileGuid()));
							num2 = list2.Count((TrackMediaInfo x) => x.Track is LibraryTrack libraryTrack2 && libraryTrack2.IsTrackHidden);
							num3 = list2.Count((TrackMediaInfo x) => x.Track is LibraryTrack libraryTrack3 && libraryTrack3.Album?.IsHidden == true);
							if (Rrd1305Gate.SpecHasSignal(num, num2, num3))
							{
								Debug.WriteInfo(Rrd1305Gate.FormatPlayTracksSpecSummary(index, autoswimmode, list2.Count, num, num2, num3, shuffle_tracks));
							}
							foreach (TrackMediaInfo item2 in list2)
							{
								if (item2.Track is LibraryTrack libraryTrack4)
								{
									bool ban_for_profile = libraryTrack4.GetIsBanned(profileid.ToProfileGuid());
									bool is_track_hidden = libraryTrack4.IsTrackHidden;
									bool is_album_hidden = libraryTrack4.Album?.IsHidden == true;
									if (Rrd1305Gate.TrackHasSignal(ban_for_profile, is_track_hidden, is_album_hidden))
									{
										// Falls back to "(unknown)" when the state, storage or
										// backend lookup yields null.
										string displayName = _state?.Storage?.GetStorageBackendById(((Api.FolderItem)item2.Track).ContentLocation!.LocationId)?.DisplayName ?? "(unknown)";
										Debug.WriteInfo(Rrd1305Gate.FormatPlayTracksCandidateLine(libraryTrack4.TrackId, libraryTrack4.Title, ban_for_profile, is_track_hidden, is_album_hidden, displayName, ((Api.FolderItem)item2.Track).ContentLocation));
									}
								}
							}
						}
						if (shuffle_tracks)
						{
							consume_items(index, from x in list2
								where !x.Track.GetIsBanned(profileid.GuidData)
								select new TrackMedia(x.Track, x.PlaylistItemId), spec.AnalyticsProps);
						}
						else
						{
							consume_items(index, from x in list2
								select new TrackMedia(x.Track, x.PlaylistItemId), spec.AnalyticsProps);
						}
					}
					else
					{
						Debug.WriteWarning("failed to get track media: " + result);
						// A failed spec contributes no tracks but still counts down left, so
						// playback starts with the remaining specs.
						consume_items(index, null, null);
					}
				});
				i++;
			}
		});
	}

	/// <summary>
	/// Each spec is resolved by the first non-null of Sooids, Album, Playlist or Tag. Failures are
	/// logged and dropped, and cb_result runs once after every spec has answered. With an empty
	/// list it is never called.
	/// </summary>
	private void _GetTrackPlaybackInfo(Sooid profileid, IList<TrackPlaybackSpec> specs, ResultCallback<IList<TrackPlaybackInfo>> cb_result)
	{
		// Filled in completion order, not spec order.
		List<TrackPlaybackInfo> infos = new List<TrackPlaybackInfo>(specs.Count);
		int left = specs.Count;
		void end()
		{
			cb_result(infos);
		}
		void finish(Result<TrackPlaybackInfo> result)
		{
			if (result.IsSuccess)
			{
				infos.Add(result.Value);
			}
			else
			{
				Debug.WriteWarning("failed to get media: " + result);
			}
			left--;
			if (left == 0)
			{
				end();
			}
		}
		foreach (TrackPlaybackSpec spec in specs)
		{
			// Wraps each fetched TrackLite in a TrackMediaInfo; a failed fetch is passed on as a
			// failed result.
			ResultCallback<IList<Api.TrackLite>> cb_result2 = delegate(Result<IList<Api.TrackLite>> result)
			{
				if (result.IsSuccess)
				{
					finish(new TrackPlaybackInfo
					{
						Tracks = result.Value.Select((Api.TrackLite x) => new TrackMediaInfo
						{
							Track = x
						}).ToList()
					});
				}
				else
				{
					finish(new Result<TrackPlaybackInfo>(result));
				}
			};
			if (spec.Sooids != null)
			{
				// All sooids go through AsLibrarySooid before fetching.
				_state.Music.FetchTracks(profileid, spec.Sooids.Select((Sooid x) => x.AsLibrarySooid), profileid.ToProfileGuid(), cb_result2);
			}
			else if (spec.Album != null)
			{
				_state.Music.GetAlbumBySooid(spec.Album, delegate(Result<AlbumPlus> result)
				{
					if (!result.IsSuccess)
					{
						// Copies the status fields so the album failure reaches finish with its
						// code and messages.
						cb_result2(new Result<IList<Api.TrackLite>>(result)
						{
							StatusCode = result.StatusCode,
							StatusMessage = result.StatusMessage,
							StatusDescription = result.StatusDescription
						});
					}
					else
					{
						// Fetches every track of every disc, in disc order.
						_state.Music.FetchTracks(profileid, result.Value.Discs.SelectMany(new Func<DiscPlus, IEnumerable<Sooid>>(((DiscPlus x) => x.Tracks))).Select((Sooid x) => x.AsLibrarySooid), profileid.ToProfileGuid(), cb_result2);
					}
				});
			}
			else if (spec.Playlist != null)
			{
				_state.Music.GetPlaylistBySooid(spec.Playlist, delegate(Result<PlaylistPlus> result)
				{
					if (!result.IsSuccess)
					{
						cb_result2(new Result<IList<Api.TrackLite>>(result)
						{
							StatusCode = result.StatusCode,
							StatusMessage = result.StatusMessage,
							StatusDescription = result.StatusDescription
						});
					}
					else
					{
						// Fetches the track behind each playlist item, in playlist order.
						_state.Music.FetchTracks(profileid, result.Value.Items.Select((PlaylistItem x) => x.Sooid.AsLibrarySooid), profileid.ToProfileGuid(), cb_result2);
					}
				});
			}
			else if (spec.Tag != null)
			{
				_state.Music.GetTag(spec.Tag, new ResultCallback<ITag>(delegate(Result<ITag> result)
				{
					if (!result.IsSuccess)
					{
						cb_result2(new Result<IList<Api.TrackLite>>(result)
						{
							StatusCode = result.StatusCode,
							StatusMessage = result.StatusMessage,
							StatusDescription = result.StatusDescription
						});
					}
					else
					{
						result.Value.GetScopeSooids(profileid, delegate(Result<Sooid.Block> result2)
						{
							if (!result2.IsSuccess)
							{
								cb_result2(new Result<IList<Api.TrackLite>>(result2)
								{
									StatusCode = result2.StatusCode,
									StatusMessage = result2.StatusMessage,
									StatusDescription = result2.StatusDescription
								});
							}
							else
							{
								// The tag's scope block can hold other kinds of sooid; only
								// TrackSooid entries are fetched.
								_state.Music.FetchTracks(profileid, from x in result2.Value
									where x is Sooid.TrackSooid
									select x.AsLibrarySooid, profileid.ToProfileGuid(), cb_result2);
							}
						});
					}
				}));
			}
			else
			{
				// A spec with none of the four sources set finishes as NotImplemented, which
				// finish logs and skips.
				finish(new Result<TrackPlaybackInfo>
				{
					StatusCode = (int)Result.StandardCodes.NotImplemented
				});
			}
		}
	}
}
