/*
 * Runs an audio input provider's playback on a zone through two slots, play and queue, each
 * holding a track whose status goes back to the provider as feedback objects. Provider calls
 * (Play, Clear, UpdateTransportControls, End, UpdateTrackInfo) return tasks and run their bodies
 * through Post on the shared object's thread. Zone playback events arrive through OnZoneFeedback
 * and the session's OnToNext, OnLength, OnSeek and OnSuspended, which turn them into feedback,
 * promote the queued track or clear both slots. Disposing a track sends its closing feedback once
 * and then has the session empty the slot that holds it.
 */
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using TrackInfoMap = System.Collections.Generic.SortedDictionary<int, Zalsabex.Broker.Transport.AudioInputTrackInfo>;
using Eldelin.Broker;


namespace Zalsabex.Broker.Transport {

	/// <summary>
	/// One status report sent to the provider; equality makes a repeat of the last report
	/// detectable, so OnFeedback can drop it.
	/// </summary>
	public class AudioInputPlayFeedback
	{
		public AudioInputPlayFeedbackType Type { get; set; }
		public int? SeekPositionMs { get; set; }
		public JDictionary Info { get; set; }

		/// <summary>
		/// Info is compared through its one-line text, so two reports with separately built but
		/// identically printed Info objects hash and compare alike; a null Info hashes as an empty
		/// string.
		/// </summary>
		public override int GetHashCode() { return Type.GetHashCode() ^ SeekPositionMs.GetHashCode() ^ (Info?.ToOneLine() ?? "").GetHashCode(); }

		public override bool Equals(object o)
		{
			var fb = o as AudioInputPlayFeedback;
			if (fb == null) return false;
			return fb.Type == Type && fb.SeekPositionMs == SeekPositionMs && Info?.ToOneLine() == fb.Info?.ToOneLine();
		}

		public override string ToString()
		{
			return $"AudioInputPlayFeedback[Type={Type}, SeekPositionMs={SeekPositionMs}]";
		}
	}

	#region AudioInputTrack
	/// <summary>
	/// One provider track; its display data is read through Read, and changes fire Changed after
	/// WriteBarrier.
	/// </summary>
	public class AudioInputTrack : SharedObject<AudioInputTrack, TransportThread>, IPlayable, Broker.Api.AudioInputMedia
	{
		internal Logger Log;
		public string TrackId { get; }
		public AudioInputTrackType Type { get; }
		public string MediaUrl { get; }
		public int? MediaStartMs { get; }
		public int? MediaEndMs { get; }
		public int? SeekPositionMs { get; }
		public AudioInputTrackInfo Info { get; private set; }

		/// <summary>
		/// Track info that takes effect only once playback passes a position, keyed by that
		/// position in milliseconds and kept in ascending order.
		/// </summary>
		private readonly TrackInfoMap _future_trackinfo = new TrackInfoMap();

		private readonly AudioInputSession _session;
		private readonly Action<AudioInputPlayFeedback> _feedback;

		/// <summary>
		/// Set once a final feedback has gone out; afterwards every feedback is dropped with a
		/// warning.
		/// </summary>
		bool _did_final_feedback = false;
		/// <summary>
		/// Last feedback passed to the callback, used to suppress exact repeats.
		/// </summary>
		AudioInputPlayFeedback _last_feedback = null;
		/// <summary>
		/// Length reported by OnLength, used when no explicit end was given.
		/// </summary>
		int? _length_seconds = null;

		public AudioInputTrack(AudioInputSession session, string track_id, AudioInputTrackType type, string media_url, int? media_start_ms, int? media_end_ms, int? seek_position_ms, AudioInputTrackInfo info, Action<AudioInputPlayFeedback> feedback)
		{
			_session = session;
			// A null id gets a fresh 32-hex-digit id, so every track has a usable log prefix.
			TrackId = track_id ?? Guid.NewGuid().ToString("n");
			Log = _session.Log.WithPrefix("track:" + TrackId);
			Type = type;
			MediaUrl = media_url;
			MediaStartMs = media_start_ms;
			MediaEndMs = media_end_ms;
			SeekPositionMs = seek_position_ms;
			Info = info;
			_feedback = feedback;
		}

		public override string ToString()
		{
			return $"Track[TrackId={TrackId}, Type={Type}, Url={MediaUrl}, Info={Info}]";
		}

		#region Zalsabex.Broker.Api.AudioInputMedia

		/// <summary>
		/// An explicit end wins and the start defaults to 0; integer division truncates, so start
		/// 1500 and end 62000 give 60500 / 1000 = 60 seconds. Without an end, the reported length
		/// is used, which may be null.
		/// </summary>
		int? LengthSeconds => MediaEndMs.HasValue ? (MediaEndMs.Value - MediaStartMs.GetValueOrDefault()) / 1000 : _length_seconds;

		string Zalsabex.Broker.Api.AudioInputMedia.DisplayName => Read(self => self._session.DisplayName);
		Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.AudioInputMedia.Icon => Read(self => ImageCollection.GetApiImageFromUrl(self._session.IconUrl));
		string Zalsabex.Broker.Api.AudioInputMedia.OneLine1 => Read(self => self.Info.OneLine1);
		string Zalsabex.Broker.Api.AudioInputMedia.TwoLine1 => Read(self => self.Info.TwoLine1);
		string Zalsabex.Broker.Api.AudioInputMedia.TwoLine2 => Read(self => self.Info.TwoLine2);
		string Zalsabex.Broker.Api.AudioInputMedia.ThreeLine1 => Read(self => self.Info.ThreeLine1);
		string Zalsabex.Broker.Api.AudioInputMedia.ThreeLine2 => Read(self => self.Info.ThreeLine2);
		string Zalsabex.Broker.Api.AudioInputMedia.ThreeLine3 => Read(self => self.Info.ThreeLine3);
		int? Zalsabex.Broker.Api.AudioInputMedia.LengthSeconds => Read(self => self.LengthSeconds);
		Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.AudioInputMedia.Image => Read(self => ImageCollection.GetApiImageFromUrl(self.Info.ImageUrl));
		public void OnLength(int? length_seconds) // Remote
		{
			WriteBarrier();
			_length_seconds = length_seconds;
			OnChanged();
		}
		/// <summary>
		/// Reports the new position, then applies every pending info whose position was passed.
		/// </summary>
		public void OnSeek(int seek_seconds) // Remote
		{
			WriteBarrier();
			OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.Time, SeekPositionMs = seek_seconds * 1000 });
			// ToList takes a snapshot because entries are removed while looping. Entries run in
			// ascending order, so the last one passed wins: with entries at 5000 and 20000,
			// seeking to 30 s applies both and leaves the 20000 info; seeking to 10 s applies only
			// 5000 and keeps 20000 pending.
			foreach (var kv in _future_trackinfo.ToList())
			{
				var track_position_ms = kv.Key;
				var info = kv.Value;
				// Strictly greater: seeking exactly onto an entry's position leaves it pending.
				if (seek_seconds * 1000 > track_position_ms)
				{
					Info = info;
					_future_trackinfo.Remove(track_position_ms);
				}
			}
			OnChanged();
		}

		/// <summary>
		/// Runs body on the object's thread and completes the task with true in a finally block, so
		/// the task completes even when body throws; the exception is not carried by the task.
		/// </summary>
		private Task<bool> Taskify(Action body)
		{
			CallingThread cx = CallingThread.Current;
			var tcs = new TaskCompletionSource<bool>();
			Post(delegate ()
			{
				try { body(); }
				finally { tcs.SetResult(true); }
			});
			return tcs.Task;
		}

		public Task UpdateTrackInfo(int? track_position_ms, AudioInputTrackInfo info)
		{
			return Taskify(delegate
			{
				_session.Dirty();
				WriteBarrier();
				// Compares against the seek position the track was created with, not the latest
				// seek. With SeekPositionMs 60000, info for 30000 applies now, and info for 90000
				// waits until OnSeek passes 90 s; a null position applies at once.
				if (track_position_ms == null || SeekPositionMs.GetValueOrDefault() > track_position_ms.Value)
					Info = info;
				else
					_future_trackinfo[track_position_ms.Value] = info;
				OnChanged();
			});
		}
		#endregion

		/// <summary>
		/// Maps a zone playback event to feedback or to a session action; an unlisted event value
		/// throws.
		/// </summary>
		internal void OnZoneFeedback(Zone.LL_PlayFeedback feedback, bool hard)
		{
			switch (feedback)
			{
				case Zone.LL_PlayFeedback.Playing:
					// A Playing event after OnSuspended is a resume, so it is reported as Unpaused
					// and the suspension flag is cleared.
					if (_session.IsSuspended)
					{
						OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.Unpaused });
						_session.IsSuspended = false;
					}
					else
						OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.Playing, Info = new JDictionary() {
							{ "length_ms", _length_seconds.HasValue ? (int?)(_length_seconds.Value * 1000) : null },
						} });
					break;
				case Zone.LL_PlayFeedback.OnToNext:
					_session.OnToNext();
					break;
				case Zone.LL_PlayFeedback.StoppedEndOfMediaNatural:
					_session.ClearAll(AudioInputTrackDisposeReason.EndedNaturally);
					break;
				case Zone.LL_PlayFeedback.StoppedEndOfMediaUnnatural:
					_session.ClearAll(AudioInputTrackDisposeReason.MediaError);
					break;
				case Zone.LL_PlayFeedback.StoppedLoggedOut:
					_session.ClearAll(AudioInputTrackDisposeReason.MediaError);
					break;
				case Zone.LL_PlayFeedback.Stopped:
					// While suspended, a stop is expected and must not end the tracks.
					if (!_session.IsSuspended)
						_session.ClearAll(AudioInputTrackDisposeReason.StoppedUser);
					break;
				case Zone.LL_PlayFeedback.Paused:
					OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.Paused });
					break;
				case Zone.LL_PlayFeedback.Unpaused:
					OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.Unpaused });
					break;
				case Zone.LL_PlayFeedback.StoppedLostEndpoint:
					_session.ClearAll(AudioInputTrackDisposeReason.ZoneLost);
					break;
				case Zone.LL_PlayFeedback.ResumeRequired:
					_session.ClearAll(AudioInputTrackDisposeReason.ZoneLost);
					break;
				default: throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Order matters: the final flag is latched before the repeat check, so a final feedback
		/// equal to the previous one still locks out later feedback.
		/// </summary>
		internal void OnFeedback(AudioInputPlayFeedback feedback)
		{
			if (_did_final_feedback) { Log.WriteWarning($"attempted to send feedback {feedback} after final feedback"); return; }

			if (feedback.Type.IsFinal())
				_did_final_feedback = true;

			if (feedback.Equals(_last_feedback))
				return;

			_last_feedback = feedback;

			_feedback(feedback);
		}

		/// <summary>
		/// Sends the closing feedback that matches the reason unless a final one was already sent,
		/// then lets the session drop this track from its slot. An unknown reason throws before the
		/// session is told.
		/// </summary>
		public void Dispose(AudioInputTrackDisposeReason reason, int? seekms = null)
		{
			if (!_did_final_feedback)
			{
				switch (reason)
				{
					case AudioInputTrackDisposeReason.StoppedUser: OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.StoppedUser }); break;
					case AudioInputTrackDisposeReason.EndedNaturally: OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.EndedNaturally }); break;
					case AudioInputTrackDisposeReason.OnToNext: OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.OnToNext }); break;
					case AudioInputTrackDisposeReason.ZoneLost: OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.ZoneLost }); break;
					case AudioInputTrackDisposeReason.MediaError: OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.MediaError }); break;
					case AudioInputTrackDisposeReason.Cleared: OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.Cleared }); break;
					default: throw new InvalidOperationException();
				}
			}
			_session.NotifyTrackDisposed(this);
		}

		Guid IPlayable.LocationId => Guid.Empty;

		long IPlayable.MediaId => -1;

		// Events

		#region Events
		static Event<Action<Zalsabex.Broker.Api.AudioInputMedia>> AudioInputMediaChangedEvent = new Event<Action<Zalsabex.Broker.Api.AudioInputMedia>>();
		/// <summary>
		/// Raised by OnChanged with this track whenever length, seek state or info changes.
		/// </summary>
		event Action<Zalsabex.Broker.Api.AudioInputMedia> Zalsabex.Broker.Api.AudioInputMedia.Changed
		{
			add { AddHandler(AudioInputMediaChangedEvent, value); }
			remove { RemoveHandler(AudioInputMediaChangedEvent, value); }
		}
		void OnChanged()
		{
			WriteBarrier();
			FireEvent(AudioInputMediaChangedEvent, h => h(this));
		}
		#endregion
	}
	#endregion

	#region AudioInputChannelPlayer
	/// <summary>
	/// Plays a track's media URL on a zone by resolving it through an internet channel URL
	/// processor; skipping is not supported.
	/// </summary>
	class AudioInputChannelPlayer : IChannelPlayer
	{
		AudioInputTrack _track;
		Zalsabex.Audio.InternetChannelUrlProcessor _proc;
		Zone _zone;
		bool _stopped = false;

		public void Play(Zone zone)
		{
			_zone = zone;
			_Play();
		}

		private Logger Log => _track.Log;

		public void NotifySeek(int seconds, int accountingseconds, int accountingmaxpos, IPlayable current)
		{
		}

		public void NotifyStartedPlayingMedia()
		{
		}

		public void NotifyFinishedPlayingMedia(Zone zone, bool error, int accountingseconds, IPlayable media)
		{
		}

		public bool IsRecovering => false;
		public bool CanSkip => false;

		public void Skip(Base.Callback<bool> cb_didskip)
		{
			throw new InvalidOperationException();
		}

		public void ProcessInfo(string name, string value)
		{
		}

		public AudioInputChannelPlayer(AudioInputTrack track)
		{
			_track = track;
			// The processor gets the track's single URL and int.MaxValue as its last argument.
			_proc = new Zalsabex.Audio.InternetChannelUrlProcessor(Zalsabex.ClientUserAgent.Instance, new[] { track.MediaUrl }, int.MaxValue);
		}

		private void _Play()
		{
			Log.WriteInfo("PLAY!!");
			_proc.GetNextStreamUrl(delegate (string url)
			{
				Log.WriteInfo("GOT " + LogRedaction.UrlForLog(url) + " stopped=" + _stopped);
				if (_stopped)
					return;
				if (url == null)
				{
					Log.WriteTrace("Channel Playback Ended");
					if (Ended != null)
						Ended(this);
				}
				else
				{
					Log.WriteTrace("Attempting to play channel URL: " + LogRedaction.UrlForLog(url));

					_zone.LL_Play(Sooid.Empty,
						new AudioPlaybackInfo(((IPlayable)_track).MediaId, ((IPlayable)_track).LocationId, "channel://" + UrlEncoding.Encode(url), null, null, null),
						_track,
						new Dictionary<string, string>() { { "item_type", "audio_input" } },
						null);
				}
			}, 0);
		}
		public void Stop()
		{
			_stopped = true;
		}
		public event Callback<IChannelPlayer> Ended;
	}
	#endregion

	#region AudioInputSession
	/// <summary>
	/// Holds a provider's play and queue tracks for one zone and raises Control and Ended events to
	/// the provider side.
	/// </summary>
	public class AudioInputSession : SharedObject<AudioInputSession, TransportThread>
	{
		internal Logger Log;
		public string SessionId { get; } = Guid.NewGuid().ToString("n");

		readonly Zone _zone;

		public string IconUrl { get; }
		public string DisplayName { get; }

		/// <summary>
		/// Track to play after the current one; OnToNext moves it into the play slot.
		/// </summary>
		AudioInputTrack _queue_slot;
		AudioInputTrack _play_slot;

		public bool IsPreviousAllowed { get; set; }
		public bool IsNextAllowed { get; set; }
		/// <summary>
		/// Set by OnSuspended while a play track exists; it turns the next Playing event into
		/// Unpaused and makes zone stops leave the tracks alone. ClearAll and Clear(play) reset it.
		/// </summary>
		public bool IsSuspended { get; set; }

		#region Events

		// Control

		#region Events
		static Event<Action<AudioInputSession, AudioInputTransportControl>> ControlEvent = new Event<Action<AudioInputSession, AudioInputTransportControl>>();
		public event Action<AudioInputSession, AudioInputTransportControl> Control
		{
			add { AddHandler(ControlEvent, value); }
			remove { RemoveHandler(ControlEvent, value); }
		}
		void OnControl(AudioInputTransportControl reason)
		{
			WriteBarrier();
			FireEvent(ControlEvent, h => h(this, reason));
		}
		#endregion

		// Ended

		#region Events
		static Event<Action<AudioInputSession, AudioInputSessionEndReason>> EndedEvent = new Event<Action<AudioInputSession, AudioInputSessionEndReason>>();
		public event Action<AudioInputSession, AudioInputSessionEndReason> Ended
		{
			add { AddHandler(EndedEvent, value); }
			remove { RemoveHandler(EndedEvent, value); }
		}
		void OnEnded(AudioInputSessionEndReason reason)
		{
			WriteBarrier();
			FireEvent(EndedEvent, h => h(this, reason));
		}
		#endregion

		#endregion

		#region Properties

		public AudioInputTrack PlaySlot => Read(self => self._play_slot);
		public AudioInputTrack QueueSlot => Read(self => self._queue_slot);

		#endregion

		#region Methods

		public AudioInputSession(Zone zone, string display_name, string icon_url, AudioInputTransportControls controls)
		{
			// The log prefix uses SessionId, so SessionId's initializer must run before this line,
			// which property initializers do.
			Log = zone.Log.WithPrefix("audioinput:" + SessionId);
			_zone = zone;
			DisplayName = display_name;
			IconUrl = icon_url;
			IsPreviousAllowed = controls?.IsPreviousAllowed ?? false;
			IsNextAllowed = controls?.IsNextAllowed ?? false;

			// The zone learns of the session at construction; End unregisters it.
			zone.RegisterAudioInputSession(this);
		}

		public override string ToString()
		{
			return $"AudioInputSession[SessionId={SessionId}, DisplayName={DisplayName}]";
		}

		// Internal TransportThread methods

		internal void Dirty()
		{
			WriteBarrier();
			_zone.Dirty();
		}

		/// <summary>
		/// Each Dispose empties its own slot through NotifyTrackDisposed, so both slots are null
		/// afterwards unless a Dispose throws.
		/// </summary>
		public void ClearAll(AudioInputTrackDisposeReason reason)
		{
			Dirty();
			IsSuspended = false;
			_play_slot?.Dispose(reason);
			_queue_slot?.Dispose(reason);
		}

		public void OnSuspended()
		{
			if (_play_slot != null)
			{
				_play_slot.OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.Paused });
				IsSuspended = true;
			}
		}

		/// <summary>
		/// The feedback sent by Dispose equals the OnToNext feedback just sent, so the repeat check
		/// drops it. Dispose also empties the play slot, and the queued track then moves up and is
		/// reported as Playing.
		/// </summary>
		public void OnToNext()
		{
			if (_play_slot == null)
				return;

			Dirty();

			_play_slot.OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.OnToNext });
			_play_slot.Dispose(AudioInputTrackDisposeReason.OnToNext);
			_play_slot = _queue_slot;
			_queue_slot = null;
			if (_play_slot != null)
				_play_slot.OnFeedback(new AudioInputPlayFeedback() { Type = AudioInputPlayFeedbackType.Playing });
		}

		/// <summary>
		/// next selects the queued track instead of the playing one; an empty slot ignores the
		/// value.
		/// </summary>
		public void OnLength(int? length_seconds, bool next = false)
		{
			Dirty();
			Log.WriteInfo($"OnLength length_seconds={length_seconds} next={next}");
			if (next)
				_queue_slot?.OnLength(length_seconds);
			else
				_play_slot?.OnLength(length_seconds);
		}

		public void OnSeek(int seek_seconds)
		{
			if (_play_slot == null)
				return;
			Dirty();
			_play_slot.OnSeek(seek_seconds);
		}

		/// <summary>
		/// Only empties a slot that still holds this very track, so disposing a track that was
		/// already replaced leaves the new occupant in place.
		/// </summary>
		internal void NotifyTrackDisposed(AudioInputTrack track)
		{
			if (track == _play_slot)
			{
				Dirty();
				_play_slot = null;
			}
			if (track == _queue_slot)
			{
				Dirty();
				_queue_slot = null;
			}
		}

		// Feedback processing

		internal void TransportControl(AudioInputTransportControl control)
		{
			Log.WriteInfo($"OnControl({control})");
			OnControl(control);
		}

		// Provider API

		#region Provider API

		private Task<bool> Taskify(Action body)
		{
			CallingThread cx = CallingThread.Current;
			var tcs = new TaskCompletionSource<bool>();
			Post(delegate ()
			{
				try { body(); }
				finally { tcs.SetResult(true); }
			});
			return tcs.Task;
		}

		public Task Play(string track_id,
			AudioInputTrackType type,
			AudioInputSlot slot,
			string media_url,
			int? media_start_ms,
			int? media_end_ms,
			int? seek_position_ms,
			AudioInputTrackInfo info,
			Action<AudioInputPlayFeedback> feedback)
		{
			// Captured on the caller's thread before posting, so feedback callbacks run back there
			// rather than on the transport thread.
			CallingThread cx = CallingThread.Current;
			return Taskify(delegate
			{
				Log.WriteInfo($"PLAY INTERNAL slot={slot}");
				// wrap feedback to dispatch on calling thread
				var feedback_orig = feedback;
				feedback = fb => cx.Post(() => { feedback_orig(fb); });

				var track = new AudioInputTrack(this, track_id, type, media_url, media_start_ms, media_end_ms, seek_position_ms, info, feedback);
				// The old track is disposed with Cleared before the new one takes the slot; only
				// the play slot asks the zone to start playback.
				if (slot == AudioInputSlot.Play)
				{
					Dirty();
					Log.WriteTrace($"replacing play slot with {track}");
					_play_slot?.Dispose(AudioInputTrackDisposeReason.Cleared);
					_play_slot = track;
					_zone.AudioInputSessionPlay(this);
				}
				else if (slot == AudioInputSlot.Queue)
				{
					Dirty();
					Log.WriteTrace($"replacing queue slot with {track}");
					_queue_slot?.Dispose(AudioInputTrackDisposeReason.Cleared);
					_queue_slot = track;
				}
				else
				{
					// The exception is raised inside the posted body, so the returned task still
					// completes.
					throw new FormatException($"unknown slot '{slot}'");
				}
			});
		}

		public Task UpdateTransportControls(AudioInputTransportControls controls)
		{
			return Taskify(delegate
			{
				Dirty();
				Log.WriteTrace($"updating transport controls to {controls}");
				if (controls.IsPreviousAllowed != IsPreviousAllowed || controls.IsNextAllowed != IsNextAllowed)
				{
					IsPreviousAllowed = controls.IsPreviousAllowed;
					IsNextAllowed = controls.IsNextAllowed;
				}
			});
		}

		/// <summary>
		/// With both flags left false, the call only marks the zone dirty.
		/// </summary>
		public Task Clear(bool play = false, bool queue = false)
		{
			return Taskify(delegate
			{
				Dirty();
				if (play)
				{
					Log.WriteTrace("cleared play slot");
					_play_slot?.Dispose(AudioInputTrackDisposeReason.Cleared);
					IsSuspended = false;
				}
				if (queue)
				{
					Log.WriteTrace("cleared queue slot");
					_queue_slot?.Dispose(AudioInputTrackDisposeReason.Cleared);
				}
			});
		}

		/// <summary>
		/// Only the first call takes effect; the zone drops the session before both tracks get
		/// Cleared feedback and Ended fires.
		/// </summary>
		public Task End(AudioInputSessionEndReason reason)
		{
			return Taskify(delegate
			{
				if (_is_ended)
					return;

				Log.WriteTrace($"ending: {reason}");

				_is_ended = true;

				_zone.UnregisterAudioInputSession(this);

				_play_slot?.Dispose(AudioInputTrackDisposeReason.Cleared);
				_queue_slot?.Dispose(AudioInputTrackDisposeReason.Cleared);

				OnEnded(reason);
			});
		}
		bool _is_ended;

		#endregion

		#endregion
	}
	#endregion

	public class AudioInputTransportControls
	{
		public bool IsPreviousAllowed { get; set; }
		public bool IsNextAllowed { get; set; }

		/// <summary>
		/// A missing key yields false for that flag.
		/// </summary>
		public static AudioInputTransportControls FromJson(object jd)
		{
			return new AudioInputTransportControls
			{
				IsPreviousAllowed = jd.GetOptBool("is_previous_allowed") ?? false,
				IsNextAllowed = jd.GetOptBool("is_next_allowed") ?? false,
			};
		}

		public override string ToString()
		{
			return $"AudioInputTransportControls[IsPreviousAllowed={IsPreviousAllowed}, IsNextAllowed={IsNextAllowed}]";
		}
	}

	public class AudioInputTrackInfo
	{
		public bool? IsSeekAllowed { get; set; }
		public bool? IsPauseAllowed { get; set; }
		public string ImageUrl { get; set; }

		public string OneLine1 { get; set; }
		public string TwoLine1 { get; set; }
		public string TwoLine2 { get; set; }
		public string ThreeLine1 { get; set; }
		public string ThreeLine2 { get; set; }
		public string ThreeLine3 { get; set; }

		public static AudioInputTrackInfo FromJson(object jd)
		{
			return new AudioInputTrackInfo
			{
				IsSeekAllowed = jd.GetOptBool("is_seek_allowed") ?? false,
				IsPauseAllowed = jd.GetOptBool("is_pause_allowed") ?? false,
				ImageUrl = jd.GetOptString("image_url"),

				OneLine1 = jd.GetObject("one_line").GetString("line1"),
				TwoLine1 = jd.GetObject("two_line").GetString("line1"),
				TwoLine2 = jd.GetObject("two_line").GetOptString("line2"),
				ThreeLine1 = jd.GetObject("three_line").GetString("line1"),
				ThreeLine2 = jd.GetObject("three_line").GetOptString("line2"),
				ThreeLine3 = jd.GetObject("three_line").GetOptString("line3"),
			};
		}

		public override string ToString()
		{
			return $"AudioInputTrackInfo[IsSeekAllowed={IsSeekAllowed}, IsPauseAllowed={IsPauseAllowed}, ImageUrl={ImageUrl}, OneLine1={OneLine1}]";
		}
	}
}
