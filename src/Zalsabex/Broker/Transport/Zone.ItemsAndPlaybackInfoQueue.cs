/*
 * Zone operations for starting an audio-input session, grouping track media into queue items, and
 * reloading saved item records. It also holds helpers that sort low-level play feedback, a queue
 * that releases playback-info answers in request order, per-request media state, and a guard that
 * tracks whether a start is still in progress across endpoints. Loading work runs on the media
 * thread. Its results, and the item-id counter, are handled on the transport thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin.Broker;
using PlayFeedback = Zalsabex.Audio.PlayFeedback;
using ChannelMedia = Eldelin.Broker.ChannelMedia;

namespace Zalsabex.Broker.Transport
{
	public sealed partial class Zone : SharedObject<Zone, TransportThread>, Zalsabex.Broker.Api.Zone, IDisposable
	{
		/// <summary>
		/// Throws unless the session is registered and has a play slot. The seek position is
		/// counted in whole seconds, and the slot's position is in milliseconds.
		/// </summary>
		public void AudioInputSessionPlay(AudioInputSession session, int? restore_seek_pos = null)
		{
			if (!_audioinput_sessions.Contains(session))
			{
				throw new InvalidOperationException("cant make unreigstered session active");
			}
			if (session.PlaySlot == null)
			{
				throw new InvalidOperationException("cant make an audioinput session active without a play slot");
			}

			AnalyticsContextManager.Instance?.SetPlaySource(this.ZoneId, "api");

			Log.WriteInfo($"Make AudioInput Session Active: {session}");
			Dirty();
			// Starting the session that is already active does not deactivate it. A different
			// session is deactivated first.
			if (_audioinput_active_session != null && _audioinput_active_session != session)
			{
				Log.WriteTrace($"stopping playback because active session is changing from {_audioinput_active_session} to {session}");
				this.DeactivateAudioInputSession();
			}
			// The active session is set before source selection, so the callback can tell whether
			// another session took over in the meantime.
			_audioinput_active_session = session;
			// Integer division drops the remainder, so a slot at 2500 ms gives a seek position of
			// 2.
			_seekposition = restore_seek_pos ?? session.PlaySlot.SeekPositionMs / 1_000;
			if (_audioinput_active_session.PlaySlot.Type == AudioInputTrackType.Channel)
			{
				_zonemode = ZoneMode.Channel;
			}
			else
			{
				_zonemode = ZoneMode.Track;
			}
			_zonestate = ZoneState.Playing;
			_is_delay_play = false;
			this._SelectSource((result) =>
			{
				if (!result.IsSuccess)
				{
					return;
				}
				// Another call may have made a different session active while the source was being
				// selected. In that case this session's playback is not started.
				if (session != _audioinput_active_session)
				{
					Log.WriteWarning("session lost control while convenience switching");
					return;
				}
				// The restore value is in seconds and is turned into milliseconds, so 3 gives
				// InitialSeekMs 3000. Without it, the slot's own millisecond position is used.
				LL_Play(
					Sooid.Empty,
					session.PlaySlot!,
					new Dictionary<string, string>
					{
						{ "item_type", "audio_input" },
					},
					new OverridePlaybackParameters
					{
						InitialSeekMs = restore_seek_pos is not null ? restore_seek_pos*1_000 : session.PlaySlot.SeekPositionMs,
					},
					null
				);
			});
		}

		/// <summary>
		/// Ends every registered session with ZoneLost.
		/// </summary>
		private void AudioInputOnDispose()
		{
			foreach (var s in _audioinput_sessions)
			{
				s.End(AudioInputSessionEndReason.ZoneLost);
			}
		}

		public enum LL_PlayFeedback
		{
			Playing,
			OnToNext,
			StoppedEndOfMediaNatural,
			StoppedEndOfMediaUnnatural,
			StoppedLoggedOut,
			Stopped,
			Paused,
			Unpaused,
			StoppedLostEndpoint,
			ResumeRequired,
			StartingToNotifyClient,
			SuspendedFromMemoryPressure,
		}

		internal TransportChannel _MakeTransportChannel(Sooid profileid, ChannelMedia channelmedia)
		{
			var rec = new ChannelRecord(profileid, TinySooid.Get(channelmedia.Channel.ChannelId), channelmedia.ExtraData);
			return new TransportChannel(rec, channelmedia);
		}

		/// <summary>
		/// Skips unplayable or unavailable tracks. Runs of tracks that share one Performance and
		/// have distinct ids become one item. A new item starts when a track has no Performance,
		/// has a different one, repeats the previous id, or repeats an id already collected. For
		/// example, A(p1), B(p1), C(none), D(p2) gives the items [A,B], [C], [D].
		/// </summary>
		private List<TransportItem> _MakeTransportItems(Sooid profileid, IEnumerable<TrackMedia> eitems, TransportAutoSwimMode? autoswimmode, Dictionary<string, string> analyticsprops, Api.PlayParameters parameters)
		{
			var rval = new List<TransportItem>();

			PerformanceLite? perf = null;
			TrackLite? prev_track = null;
			var current = new List<TrackMedia>();

			foreach (var eitem in eitems)
			{
				var tracklite = eitem.Track;
				if (!tracklite.IsPlayable || !tracklite.IsAvailable) continue;

				// If track isn't part of the (multi-part) track we're collecting,
				// then generate a transport item for the tracks we've collected
				// and clear the collection

				var next_part = tracklite.Performance == null || ((tracklite.Performance != null && tracklite.Performance != perf) || (prev_track != null && tracklite.TrackId == prev_track.TrackId)) || current.Any(x => x.Track.TrackId == tracklite.TrackId);

				// perf is cleared on each kept track, so a track with no Performance makes the
				// next track start a new item. Skipped tracks leave perf and prev_track unchanged.
				perf = null;

				if (tracklite.Performance != null)
				{
					perf = tracklite.Performance;
				}

				if (next_part && current.Count > 0)
				{
					rval.Add(_MakeTransportItem(profileid, current, autoswimmode, analyticsprops, parameters));
					current.Clear();
				}

				current.Add(eitem);
				prev_track = tracklite;
			}

			// Flushes the last group, which the loop never closes itself.
			if (current.Count > 0)
			{
				rval.Add(_MakeTransportItem(profileid, current, autoswimmode, analyticsprops, parameters));
			}

			return rval;
		}

		/// <summary>
		/// For multi-track items, tracks banned for the profile are left out. If every track is
		/// banned, all of them are kept, so an item never ends up empty here.
		/// </summary>
		private TransportItem _MakeTransportItem(Sooid profileid, List<TrackMedia> items, TransportAutoSwimMode? autoswimmode, Dictionary<string, string> analyticsprops, Api.PlayParameters parameters)
		{
			var trackrecs = new List<TransportTrackRecord>();
			var tracks = new List<TransportTrack>();
			var available = items as IList<TrackMedia> ?? items;
			if (items.Count > 1)
			{
				var profileguid = profileid.ToProfileGuid();
				var unbanned = items.Where(x => !x.Track.GetIsBanned(profileguid)).ToList();
				if (unbanned.Count > 0)
					available = unbanned;
			}
			foreach (var track in available)
			{
				// Language preferences are stored as UTF-8 bytes of the comma-joined list, or null
				// when none are given. The same bytes are built again for each track.
				var languagePreferencesToCommit = parameters.LanguagePreferences != null
					? Encoding.UTF8.GetBytes(string.Join(",", parameters.LanguagePreferences)).ToArray()
					: null;

				var trackrec = new TransportTrackRecord(profileid, track.Track.TrackId, null, languagePreferencesToCommit);
				var transporttrack = new TransportTrack(trackrec, track);

				trackrecs.Add(trackrec);
				tracks.Add(transporttrack);
			}

			// The item takes a new id from the zone counter and a UTC creation time. The swim and
			// mix flags are read from the analytics properties.
			return new TransportItem(
				GetNextItemId(),
				new TransportItemRecord(
					trackrecs.ToArray(),
					DateTime.UtcNow,
					TransportUtil.IsFromSwim(analyticsprops),
					TransportUtil.IsFromMix(analyticsprops),
					-1,
					-1,
					0,
					false,
					autoswimmode
				),
				tracks.ToArray(),
				analyticsprops
			);
		}

		/// <summary>
		/// Returns the current value and then advances it, so ids handed out in a row are
		/// consecutive.
		/// </summary>
		internal long GetNextItemId()
		{
			return _next_item_id++;
		}

		/// <summary>
		/// Rebuilds items from saved records on the media thread, then returns to the transport
		/// thread to move the id counter and call back. If the zone has been disposed by then, the
		/// callback is skipped, but the counter still advances.
		/// </summary>
		internal void LoadItems(IEnumerable<Tuple<long, TransportItemRecord>> recs, Action<IEnumerable<TransportItem>> cb_result)
		{
			var items = new List<TransportItem>();

			// The sequence is materialized because it is enumerated twice, once on each thread,
			// and both passes must see the same records.
			recs = recs.ToArray();

			_state.MediaThread.Post(() =>
			{
				foreach (var rec in recs)
				{
					var itemrec = rec.Item2;

					var tracks = new List<TransportTrack>();

					foreach (var trackrec in itemrec.Tracks)
					{
						try
						{
							// A track that fails to deserialize is dropped. MediaNotFoundException
							// is ignored silently, and other errors are logged. An item with no
							// surviving tracks is dropped entirely.
							var eitem = this._state.PlaybackManager.DeserializeTrack(trackrec);
							var transporttrack = new TransportTrack(trackrec, eitem);
							tracks.Add(transporttrack);
						}
						catch (MediaNotFoundException)
						{ }
						catch (System.Exception e)
						{
							Eldelin.Debug.WriteWarning("[queue] failed to load trackid {0}: {1}", trackrec.TrackId, e);
						}
					}

					if (tracks.Count > 1)
					{
						// The ban check uses the first track's profile and, as in
						// _MakeTransportItem, keeps all tracks if all are banned.
						var profileguid = tracks[0].ProfileId.ToProfileGuid();
						var unbanned = tracks.Where(t => !t.Track.GetIsBanned(profileguid)).ToList();
						if (unbanned.Count > 0)
							tracks = unbanned;
					}

					if (tracks.Count > 0)
					{
						items.Add(new TransportItem(rec.Item1, itemrec, tracks.ToArray()));
					}
				}

				_state.TransportThread.Post(() =>
				{
					// The counter moves past each loaded id. Starting at 5 with ids 2 and 3, it
					// becomes 6 and then 7.
					foreach (var rec in recs)
						_next_item_id = Math.Max(_next_item_id, rec.Item1) + 1;

					if (IsDisposed)
					{
						return;
					}
					cb_result(items);
				});
			});
		}

		/// <summary>
		/// True only in channel mode while the player is recovering, and only for an unnatural end
		/// of media or a lost endpoint.
		/// </summary>
		internal static bool KeepsRecoveringChannelPlayer(LL_PlayFeedback feedback, bool channelMode, bool playerRecovering)
		{
			return channelMode
				&& playerRecovering
				&& (feedback == LL_PlayFeedback.StoppedEndOfMediaUnnatural
					|| feedback == LL_PlayFeedback.StoppedLostEndpoint);
		}

		public static bool SchedulesDeferredResume(LL_PlayFeedback feedback)
			=> feedback == LL_PlayFeedback.ResumeRequired;

		/// <summary>
		/// Numbers requests in order and runs answers in that same order. An unanswered entry at
		/// the front holds back later answered ones while its predicate still returns true.
		/// Otherwise it is dropped and reported through OnLost.
		/// </summary>
		internal sealed class PlaybackInfoQueue
		{
			public enum LostReason { Superseded, TimedOut, PredicateFailed }

			internal int Count => _pending.Count;

			internal int Add(Func<bool> stillwanted, Action<int, LostReason, Exception?> onlost)
			{
				// Sequence numbers start at 1, because the counter starts at 0 and is incremented
				// before use.
				_pending[++_seq] = new Pending
				{
					IsStillWanted = stillwanted,
					OnLost = onlost,
				};
				return _seq;
			}

			/// <summary>
			/// Returns false for an unknown or already removed number. An answer queued behind an
			/// unanswered earlier entry waits.
			/// </summary>
			internal bool Answer(int seq, Action deliver)
			{
				if (!_pending.TryGetValue(seq, out var pending))
					return false;
				pending.Deliver = deliver;
				Drain();
				return true;
			}

			/// <summary>
			/// Only unanswered entries can be abandoned. Draining afterwards lets answers queued
			/// behind this entry go out.
			/// </summary>
			internal bool Abandon(int seq)
			{
				if (!_pending.TryGetValue(seq, out var pending) || pending.Deliver != null)
					return false;
				_pending.Remove(seq);
				pending.OnLost(seq, LostReason.TimedOut, null);
				Drain();
				return true;
			}

			/// <summary>
			/// Example: entry 1 is unanswered and still wanted, and entry 2 is answered, so nothing
			/// runs. When Answer(1) arrives, entry 1 runs and then entry 2. A head entry with a
			/// null predicate keeps its place until it is answered or abandoned.
			/// </summary>
			private void Drain()
			{
				while (_pending.Count > 0)
				{
					var seq = _pending.Keys.First();
					var pending = _pending[seq];
					if (pending.Deliver == null)
					{
						if (KeepsItsPlace(pending, out var reason, out var error))
							return;
						_pending.Remove(seq);
						pending.OnLost(seq, reason, error);
						continue;
					}
					// The entry is removed before its delivery runs, so anything the callback does
					// to the queue no longer sees it.
					_pending.Remove(seq);
					pending.Deliver();
				}
			}

			// A predicate that throws is unverifiable — not a reason to deliver.
			private static bool KeepsItsPlace(Pending pending, out LostReason reason, out Exception? error)
			{
				reason = LostReason.Superseded;
				error = null;
				if (pending.IsStillWanted == null)
					return true;
				try
				{
					return pending.IsStillWanted();
				}
				catch (Exception e)
				{
					reason = LostReason.PredicateFailed;
					error = e;
					return false;
				}
			}

			/// <summary>
			/// A sorted map keeps the lowest sequence number first, and Drain relies on that.
			/// </summary>
			private readonly SortedDictionary<int, Pending> _pending = new SortedDictionary<int, Pending>();
			private int _seq;

			private sealed class Pending
			{
				internal Func<bool>? IsStillWanted;
				internal Action<int, LostReason, Exception?>? OnLost;
				internal Action? Deliver;
			}
		}

		/// <summary>
		/// Holds the media and settings for one low-level play request and passes its feedback on
		/// to subscribers.
		/// </summary>
		private class LL_Media
		{
			//	Transferred to this request:
			public readonly IPlayable Media;
			public AudioPlaybackInfo? PlaybackInfo;
			public readonly string TrackId;
			public readonly bool IsChannelMedia;

			//	Passed in along with Media, but only used for callback
			public readonly Sooid ProfileId = Sooid.Empty;

			//	Internal:
			public delegate void PlayFeedbackDelegate(string trackid, PlayFeedback pf);
			public readonly Dictionary<string, string>? AnalyticsProps;
			public readonly bool PreferAlbumGain;
			public readonly bool AllowVolumeLeveling;

			public event PlayFeedbackDelegate? PlayFeedback;

			public bool ListenAlreadyRecorded { get; private set; }
			/// <summary>
			/// Sets the flag only when Zone.ShouldMarkListenRecorded agrees. Nothing here clears
			/// it.
			/// </summary>
			public void MarkListenRecorded(IPlayable trackbeingreset, bool playLogged)
			{
				if (Zone.ShouldMarkListenRecorded(Media, trackbeingreset, playLogged))
					ListenAlreadyRecorded = true;
			}
			public bool IsFromSwim => TransportUtil.IsFromSwim(AnalyticsProps);
			public bool IsFromMix => TransportUtil.IsFromMix(AnalyticsProps);

			/// <summary>
			/// Only track media has a length. Other playables give null.
			/// </summary>
			public int? LengthSeconds
			{
				get
				{
					if (Media is IPlayableTrack)
					{
						return ((IPlayableTrack)Media).LengthSeconds;
					}
					else
					{
						return null;
					}
				}
			}

			public LL_Media(IPlayable media,
								AudioPlaybackInfo playbackinfo,
								string trackid,
								bool ischannelmedia,
								Sooid profileid,
								bool prefer_album_gain,
								bool allow_volume_leveling,
								Dictionary<string, string>? analyticsprops)
			{
				Media = media;
				PlaybackInfo = playbackinfo;
				TrackId = trackid;
				IsChannelMedia = ischannelmedia;
				ProfileId = profileid;
				PreferAlbumGain = prefer_album_gain;
				AllowVolumeLeveling = allow_volume_leveling;
				AnalyticsProps = analyticsprops;
			}

			public void OnPlayFeedback(string trackid, PlayFeedback pf)
			{
				if (PlayFeedback != null)
					PlayFeedback(trackid, pf);
			}
		}

		internal sealed class PlaybackStartGuard
		{
			// One answer per selected endpoint: the start completes after the last
			// success, and the first failure answers back.
			internal ResultCallback OnSourceSelecting(int endpoints, ResultCallback cb_result)
			{
				// Stays true after full success until play feedback arrives. A failure clears it.
				_starting = true;
				var left = endpoints;
				var answered = false;
				var results = new ResultCallback(result =>
				{
					if (answered)
						return;
					if (!result.IsSuccess)
					{
						answered = true;
						_starting = false;
						cb_result(result);
						return;
					}
					// With 3 endpoints, the third success sends Success. Any result that arrives
					// after the answer has been sent is ignored.
					if (--left <= 0)
					{
						answered = true;
						cb_result(Base.Status.Success);
					}
				});
				// With no endpoints, the returned callback has already answered NotAvailable and
				// cleared the starting state.
				if (endpoints <= 0)
					results(Base.Status.NotAvailable);
				return results;
			}

			internal static bool ActivatesDisplays(int endpoints)
			{
				return endpoints > 0;
			}

			internal void OnPlayFeedback(LL_PlayFeedback feedback)
			{
				// The start is still in progress only when the feedback asks for a deferred
				// resume. Any other feedback ends it.
				_starting = SchedulesDeferredResume(feedback);
			}

			internal void OnResumeFired()
			{
				_starting = false;
			}

			internal bool IsStarting => _starting;
			private bool _starting;
		}

		private static Event<Action<Zalsabex.Broker.Api.Zone>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Zone>>();
	}
}
