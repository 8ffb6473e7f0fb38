/*
 * Runs a radio-style session that builds a seed list of library tracks from the criteria in a
 * media spec and hands them out in batches without repeating tracks. The constructor restores the
 * played, liked and disliked track-id sets from a persisted state message, may queue one preplay
 * track, and computes the seed list. Each ISwimSession call is posted to the shared object and
 * forwarded to an underscore-prefixed private method. Those methods change the sets, rebuild the
 * seed list when feedback changes it, and raise Persist with a fresh state snapshot. Item requests
 * drain the preplay queue first, then draw from a candidate pool filtered by CanPick, clearing the
 * played set when the pool runs dry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Messaging;

namespace Eldelin.Broker.Music.Radio
{
	/// <summary>
	/// Post, Read, WriteBarrier, FireEvent and the handler registration used below come from the
	/// SharedObject base.
	/// </summary>
	public class RadioShuffleSession : SharedObject<RadioShuffleSession, MediaThread>, ISwimSession, IDisposable
	{
		/// <summary>
		/// Debug bit that turns on the extra info logging in seed-pool building, CanPick and
		/// MakeItem.
		/// </summary>
		private static readonly Bit _rrd1305_bit = Bits.Get("zalsabex.broker.debug.rrd1305");
		/// <summary>
		/// Pre-incremented in each constructor to tag that session's logger, so the first session
		/// is tagged 1.
		/// </summary>
		private static long __sessionid;
		private readonly Logger Log;
		private readonly Library _library;
		private readonly System.Sooid _profileid;
		private readonly SwimMediaSpec _spec;
		private readonly System.Sooid _zoneid;
		private SwimDescription _description;
		private HashSet<long> _thumbsup;
		private HashSet<long> _thumbsdown;
		/// <summary>
		/// Track ids already handed out or reported as picked. CanPick rejects them, flushed ids
		/// are taken back out, and the whole set is cleared when the pool has nothing left.
		/// </summary>
		private HashSet<long> _alreadyswam;
		/// <summary>
		/// Persisted so that a restored session does not queue a preplay track a second time.
		/// </summary>
		private bool _did_preplay;
		/// <summary>
		/// Track ids served ahead of the candidate pool in _GetNextItems.
		/// </summary>
		private Queue<long> _preplay = new Queue<long>();
		private CandidatePool<TrackLite> _pool;
		/// <summary>
		/// Seed list built by _Compute. Criteria append independently, so a track matched by two
		/// criteria appears twice.
		/// </summary>
		private List<TrackLite> _limit_to_seed_tracks;

		public RadioShuffleSession(System.Sooid zoneid, Library library, System.Sooid profileid, IMessage state, SwimMediaSpec spec)
			: base()
		{
			Log = new Logger(null, @"radiodebug", $"zalsabex.broker.radiodebug", new[] { "radio", (++__sessionid).ToString() });
			Log.WriteTrace("create session");

			_profileid = profileid;
			_library = library;
			_spec = spec;
			_zoneid = zoneid;

			_description = RadioUtils.MakeDescription(library, spec);

			// Direct cast: a null state gives null and takes the fresh-session branch, while a
			// message of another type throws InvalidCastException.
			var swamstate = (TransportDb.SwimState)state;
			if (swamstate != null)
			{
				_alreadyswam = swamstate.AlreadySwamTrackIds.ToSet();
				_thumbsup = swamstate.ThumbsUpTrackIds.ToSet();
				_thumbsdown = swamstate.ThumbsDownTrackIds.ToSet();
				_did_preplay = swamstate.DidPreplay.GetValueOrDefault();
			}
			else
			{
				_alreadyswam = new HashSet<long>();
				_thumbsup = new HashSet<long>();
				_thumbsdown = new HashSet<long>();
				_did_preplay = false;
			}

			// The flag is set even when GetPreplayTrack returns null, so a failed lookup is not
			// retried and the flag is persisted as done.
			if (spec.PreplayTrackFromSeed && !_did_preplay)
			{
				_did_preplay = true;
				var preplay_track = RadioUtils.GetPreplayTrack(spec, library, profileid, null);
				if (preplay_track != null)
				{
					_preplay.Enqueue(preplay_track.TrackId);
				}
			}

			_Compute();
		}

		private void _Compute()
		{
			_limit_to_seed_tracks = _GetLimitToSeedTracks();
		}

		private List<TrackLite> _GetLimitToSeedTracks()
		{
			// Scan without banned tracks first; only when that finds nothing, scan again allowing
			// banned tracks.
			var primary = _GetLimitToSeedTracks(false);
			if (primary.Count > 0)
			{
				if (_rrd1305_bit.GetBool())
					Log.WriteInfo($"[RRD-1305] seed pool: {primary.Count} tracks with allowbanned=false");
				return primary;
			}
			if (_rrd1305_bit.GetBool())
				Log.WriteInfo("[RRD-1305] seed pool empty with allowbanned=false; falling back to allowbanned=true");
			// The fallback can also come back empty. _GetNextItems then returns only preplay
			// items.
			var fallback = _GetLimitToSeedTracks(true);
			if (_rrd1305_bit.GetBool())
				Log.WriteInfo($"[RRD-1305] seed pool: {fallback.Count} tracks with allowbanned=true fallback");
			return fallback;
		}

		/// <summary>
		/// Each non-empty criterion of the spec adds its tracks in turn, and nothing is
		/// deduplicated. A spec with no criteria yields an empty list.
		/// </summary>
		private List<TrackLite> _GetLimitToSeedTracks(bool allowbanned)
		{
			var tracks = new List<TrackLite>();
			if (_spec.PerformerIds.Count > 0)
			{
				var performers = new HashSet<LibraryPerformer>();
				foreach (var id in _spec.PerformerIds)
				{
					var performer = _library.GetPerformerById(id);
					if (RadioUtils.CanPlayPerformer(performer, _profileid, allowbanned))
					{
						performers.Add(performer);
					}
				}

				// Credit-album tracks are used only when the main and credit tracks of the chosen
				// performers come up empty.
				var performtracks = RadioUtils.GetMainAndCreditTracks(_library, performers, _profileid, allowbanned).ToList();
				if (performtracks.Count == 0)
				{
					var albumtracks = RadioUtils.GetCreditAlbumTracks(_library, performers, _profileid, allowbanned).ToList();
					tracks.AddRange(albumtracks);
				}
				else
				{
					tracks.AddRange(performtracks);
				}
			}
			if (_spec.ComposerIds.Count > 0)
			{
				var performers = new List<LibraryPerformer>();
				foreach (var id in _spec.ComposerIds)
				{
					var performer = _library.GetPerformerById(id);
					// Composers are kept on a null and HasReferences check alone; allowbanned only
					// reaches the later GetPlaybackTracks call.
					if (performer != null && performer.HasReferences)
					{
						performers.Add(performer);
					}
				}

				var works = new List<LibraryWork>();
				foreach (var performer in performers)
				{
					works.AddRange(performer.Works);
				}
				// Works are sorted with LibraryWork's default comparison before being turned into
				// tracks.
				works.Sort();

				var performtracks = RadioUtils.GetPlaybackTracks(_profileid, works, allowbanned);
				tracks.AddRange(performtracks);
			}

			if (_spec.AlbumCriteria != null)
			{
				var albums = new List<LibraryAlbum>();
				foreach (var album in _spec.PerformAlbumQuery(_library, _profileid))
				{
					if (album != null && album.HasReferences)
					{
						albums.Add(album);
					}
				}
				tracks.AddRange(RadioUtils.GetPlaybackTracks(_profileid, albums, allowbanned));
			}

			if (_spec.PerformerCriteria != null)
			{
				var performers = new HashSet<LibraryPerformer>();
				foreach (var performer in _spec.PerformPerformerQuery(_library, _profileid))
				{
					if (RadioUtils.CanPlayPerformer(performer, _profileid, allowbanned))
					{
						performers.Add(performer);
					}
				}
				tracks.AddRange(RadioUtils.GetMainAndCreditTracks(_library, performers, _profileid, allowbanned));
			}

			if (_spec.ComposerCriteria != null)
			{
				foreach (var performer in _spec.PerformComposerQuery(_library, _profileid))
				{
					if (performer != null && performer.HasReferences)
					{
						foreach (var work in performer.Works)
						{
							if (work != null && work.HasReferences)
							{
								foreach (var performance in work.Performances)
								{
									if (performance != null && performance.HasReferences)
									{
										foreach (var track in performance.Tracks)
										{
											if (RadioUtils.CanPlayTrack(track, _profileid, false, allowbanned))
											{
												tracks.Add(track);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			if (_spec.TrackCriteria != null)
			{
				foreach (var track in _spec.PerformTrackQuery(_library, _profileid))
				{
					if (RadioUtils.CanPlayTrack(track, _profileid, false, allowbanned))
					{
						tracks.Add(track);
					}
				}
			}

			if (_spec.WorkCriteria != null)
			{
				foreach (var work in _spec.PerformWorkQuery(_library, _profileid))
				{
					if (RadioUtils.CanPlayWork(work, _profileid, allowbanned))
					{
						// For a work query, only the tracks of the work's BestPerformance are
						// added.
						var performance = work.BestPerformance;
						if (performance != null && performance.HasReferences)
						{
							foreach (var track in performance.Tracks)
							{
								if (RadioUtils.CanPlayTrack(track, _profileid, false, allowbanned))
								{
									tracks.Add(track);
								}
							}
						}
					}
				}
			}

			if (_spec.Genres.Count > 0)
			{
				foreach (var name in _spec.Genres)
				{
					LibraryGenre genre;
					if (_library.TryGetGenre(name, out genre))
					{
						// A genre's albums take precedence; its performers are used only when it
						// has no albums.
						if (genre.HasAlbums)
						{
							var albums = new List<LibraryAlbum>();
							foreach (var album in genre.Albums)
							{
								if (album != null && album.HasReferences)
								{
									albums.Add(album);
								}
							}
							var newtracks = RadioUtils.GetPlaybackTracks(_profileid, albums, allowbanned);
							tracks.AddRange(newtracks);
						}
						else if (genre.HasPerformers)
						{
							foreach (var performer in genre.Performers)
							{
								// GetMainOrCreditAlbums takes no allowbanned argument, so the
								// banned setting applies only at GetPlaybackTracks.
								var albums = RadioUtils.GetMainOrCreditAlbums(_library, performer, _profileid);
								var newtracks = RadioUtils.GetPlaybackTracks(_profileid, albums, allowbanned);
								tracks.AddRange(newtracks);
							}
						}
					}
				}
			}

			if (_spec.Labels.Count > 0)
			{
				var labels = new HashSet<string>(_spec.Labels);
				var albums = new List<LibraryAlbum>();
				// Every library album is scanned, and an album is added once, at its first label
				// that is in the spec.
				foreach (var album in _library.Albums)
				{
					foreach (var label in album.Labels)
					{
						if (labels.Contains(label.Name))
						{
							albums.Add(album);
							break; // would be nice to have a continue outer label
						}
					}
				}
				var newtracks = RadioUtils.GetPlaybackTracks(_profileid, albums, allowbanned);
				tracks.AddRange(newtracks);
			}

			if (_spec.Tags.Count > 0)
			{
				foreach (var tagid in _spec.Tags)
				{
					var tag = _library.GetTag(tagid);
					if (tag != null)
					{
						tracks.AddRange(_GetTagSwimTracks(tag, allowbanned));
					}
				}
			}

			return tracks;
		}

		/// <remarks>MTAccess {ClientB}</remarks>
		private HashSet<TrackLite> _GetTagSwimTracks(LibraryTag tag, bool allowbanned)
		{
			// Tracks are accumulated into tmpset with duplicates disallowed, then copied into the
			// returned set.
			var set = new HashSet<TrackLite>();
			var tmpset = new HashSet<TrackLite>();
			var visited_tags = new HashSet<LibraryTag>();

			var swimparams = new TagAccumulateSwimParameters
			{
				Profile = _library.State.Accounts.GetProfile(_profileid),
				AllowDupes = false,
				AllowBanned = allowbanned,
			};

			tag.AccumulateSwimTracks(_library, swimparams, tmpset, visited_tags);
			foreach (var track in tmpset)
			{
				set.Add(track);
			}

			return set;
		}

		/// <summary>
		/// Checks run in order: already played, thumbed down, then (outside perfmode) not the first
		/// track of its performance, then CanPlayTrack. Only the last check's result is returned.
		/// </summary>
		private bool CanPick(TrackLite track, bool perfmode = false)
		{
			if (_alreadyswam.Contains(track.TrackId)) return false;
			if (_thumbsdown.Contains(track.TrackId)) return false;
			// MakeItem passes perfmode true so that the later tracks of a performance can join the
			// item.
			if (!perfmode)
			{
				var libtrack = track as LibraryTrack;
				if (libtrack != null && libtrack.Performance != null)
				{
					// skip non-primary (secondary) tracks that are part of a performance
					if (libtrack.Performance.Tracks.First != libtrack)
					{
						return false;
					}
				}
			}
			// Always asked with allowbanned false, whichever scan produced the seed list.
			bool ok = RadioUtils.CanPlayTrack(_library, track, _profileid, false, allowbanned: false);
			// Diagnostic: log banned or hidden tracks together with the pick decision.
			if (_rrd1305_bit.GetBool())
			{
				var libtrack = track as LibraryTrack;
				if (libtrack != null)
				{
					var guid = _profileid.ToProfileGuid();
					bool banned = libtrack.GetIsBanned(guid);
					bool hidden = libtrack.IsTrackHidden;
					if (banned || hidden)
						Log.WriteInfo($"[RRD-1305] CanPick({(perfmode ? "perfmode" : "primary")}) trackid={libtrack.TrackId} '{libtrack.Title}' banned={banned} hidden={hidden} ok={ok}");
				}
			}
			return ok;
		}

		/// <summary>
		/// A track that belongs to a performance expands to every track of that performance that
		/// passes CanPick, in performance order, and each is marked as played. If none passes, the
		/// item is empty but is still returned.
		/// </summary>
		private SwimSessionItem MakeItem(TrackLite track)
		{
			var item = new SwimSessionItem();
			var libtrack = track as LibraryTrack;
			if (libtrack != null && libtrack.Performance != null)
			{
				// A performance with no tracks falls back to a one-track item.
				if (libtrack.Performance.Tracks.Count > 0)
				{
					foreach (var el in libtrack.Performance.Tracks)
					{
						if (CanPick(el, perfmode: true))
						{
							item.Add(el);
							_alreadyswam.Add(el.TrackId);
						}
					}
				}
				else
				{
					item.Add(track);
					_alreadyswam.Add(track.TrackId);
				}
			}
			else
			{
				item.Add(track);
				_alreadyswam.Add(track.TrackId);
			}
			if (_rrd1305_bit.GetBool() && item.Count > 0)
			{
				// Diagnostic: report each track added to a seed item, with its banned flag, so we can see
				// whether a banned (is_banned=true) track actually survived into the radio's candidate pool.
				var guid = _profileid.ToProfileGuid();
				var sb = new System.Text.StringBuilder();
				sb.AppendFormat("[RRD-1305] MakeItem produced {0}-track item:", item.Count);
				int i = 0;
				foreach (var t in item)
				{
					var lt = t as LibraryTrack;
					if (lt != null)
					{
						sb.AppendFormat(" [#{0} trackid={1} '{2}' banned={3} hidden={4} available={5}]", i, lt.TrackId, lt.Title, lt.GetIsBanned(guid), lt.IsTrackHidden, lt.IsAvailable);
					}
					else
					{
						sb.AppendFormat(" [#{0} trackid={1} (not LibraryTrack)]", i, t.TrackId);
					}
					i++;
				}
				Log.WriteInfo(sb.ToString());
			}
			return item;
		}

		/// <remarks>MTAccess {ClientB}</remarks>
		private void _GetNextItems(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result)
		{
			var stopwatch = Stopwatch.StartNew();
			var items = new List<SwimSessionItem>();
			// Flushed ids become pickable again.
			foreach (long trackid in flushed_trackids)
			{
				_alreadyswam.Remove(trackid);
			}

			CandidatePool<TrackLite> pool = null;
			for (; items.Count < nitems; )
			{
				if (_preplay.Count > 0)
				{
					var trackid = _preplay.Dequeue();
					var track = _library.GetTrackById(trackid);
					if (track != null && CanPick(track, perfmode: false))
					{
						items.Add(MakeItem(track));
					}
				}
				else
				{
					if (pool == null)
					{
						// A new pool is built on the first pool pass of each call, so candidates
						// from an earlier call are not carried over.
						_pool = new CandidatePool<TrackLite>(_library.AllTracksCount);
						pool = _pool;
						pool.Clear();
						foreach (var track in _limit_to_seed_tracks.Where(x => CanPick(x, perfmode:false)))
						{
							pool.Add(track);
						}
					}

					// Once every seed track has been played, history is cleared and the station
					// starts over. If the pool is still empty, the items so far are returned
					// early, without _SaveState or the trace logging.
					if (pool.Count == 0)
					{
						_alreadyswam.Clear();
						pool.Clear();
						foreach (var track in _limit_to_seed_tracks.Where(x => CanPick(x, perfmode:false)))
						{
							pool.Add(track);
						}
						if (pool.Count == 0)
						{
							cb_result(items);
							return;
						}
					}

					var end = Math.Min(nitems - items.Count, pool.Count);
					for (; end > 0; --end)
					{
						TrackLite track;
						// A failed TryPick ends the batch, so fewer items than requested can come
						// back.
						if (!pool.TryPick(out track))
						{
							break;
						}
						// Removed so the same track cannot be picked twice within this call.
						pool.Remove(track);
						items.Add(MakeItem(track));
					}

					break;
				}
			}

			// Persists the played ids that MakeItem added during this call.
			_SaveState();
			Log.WriteTrace("done in {0}ms", stopwatch.ElapsedMilliseconds);

			Log.WriteTrace("get next items nitems={0} flushed_trackids={1}", nitems,
				string.Join(",", flushed_trackids.Select(x => x.ToString()))); // Linq

			foreach (var item in items)
			{
				// Items with more than one track come from a performance, so the performance and
				// work are logged.
				if (item.Count > 1)
				{
					Log.WriteTrace("  Performance of {0} - {1}", string.Join(" / ", item[0].Performance.Work.Composers.Select(x => x.Name)), item[0].Performance.Work.Title);
				}
				foreach (var track in item)
				{
					Log.WriteTrace("    Track {0} - {1}", track.Album.PerformedBy, track.Title);
				}
			}

			Log.WriteTrace("done in {0}ms", stopwatch.ElapsedMilliseconds);

			// Runs on the session's side; the public wrapper re-posts the result to the caller's
			// context.
			cb_result(items);
		}

		/// <remarks>MTAccess {ClientB}</remarks>
		private void _ThumbsDown(IList<long> trackids)
		{
			Log.WriteTrace("thumbs up {0} tracks ", string.Join(",", trackids.Select(x => x.ToString()))); // Linq

			// Make sure we have at least one change or else skip changed notify and persist.
			bool changed = false;
			foreach (var trackid in trackids)
			{
				var track = _library.GetTrackLite(trackid);
				if (track != null)
				{
					Log.WriteTrace("    {0} - {1}", track.Album.PerformedBy, track.Title);
					changed |= _thumbsdown.Add(trackid);
				}
			}

			if (changed)
			{
				// Saves state, rebuilds the seed list, then refreshes the description before
				// raising Changed.
				_SaveState();
				// Feedback can change the results.
				_Compute();
				WriteBarrier(false);
				// These have to change when the inputs change.
				_description = RadioUtils.MakeDescription(_library, _spec);
				OnChanged();
			}
		}

		/// <remarks>MTAccess {ClientB}</remarks>
		private void _ThumbsUp(IList<long> trackids, bool value)
		{
			if (value == false)
			{
				return;
			}

			Log.WriteTrace("thumbs up {0} tracks ", string.Join(",", trackids.Select(x => x.ToString()))); // Linq

			// Make sure we have at least one change or else skip changed notify and persist.
			bool changed = false;
			foreach (var trackid in trackids)
			{
				var track = _library.GetTrackLite(trackid);
				if (track != null)
				{
					Log.WriteTrace("    {0} - {1}", track.Album.PerformedBy, track.Title);
					changed |= _thumbsup.Add(trackid);
				}
			}

			if (changed)
			{
				_SaveState();
				// Feedback can change the results.
				_Compute();
				WriteBarrier(false);
				// These have to change when the inputs change.
				_description = RadioUtils.MakeDescription(_library, _spec);
				OnChanged();
			}
		}

		/// <remarks>MTAccess {ClientB}</remarks>
		private void _NotifyPicked(IList<long> trackids)
		{
			Log.WriteTrace("notify picked {0} tracks", string.Join(",", trackids.Select(x => x.ToString()))); // Linq

			// we don't care who plays them, we just won't pick them ourselves:
			foreach (var trackid in trackids)
			{
				_alreadyswam.Add(trackid);
				var track = _library.GetTrackLite(trackid);
				if (track != null)
				{
					Log.WriteTrace("    {0} - {1}", track.Album.PerformedBy, track.Title);
				}
			}
			_SaveState();
		} 

		public void Dispose()
		{
			Log.WriteTrace("dispose session");
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the sets, queue, pool and seed list with
		/// this instance.
		/// </summary>
		protected override RadioShuffleSession Copy()
		{
			return (RadioShuffleSession)MemberwiseClone();
		}

		//
		// Implement ISwimSession
		//

		public string DebugId => null;
		bool ISwimSession.SupportsGetLog => false;
		void ISwimSession.GetLog(ResultCallback<string> cb_log)
		{
			// Reports NotSupported, which matches SupportsGetLog being false.
			cb_log(Status.NotSupported);
		}
		void ISwimSession.ThumbsUp(IList<long> trackids, bool value)
		{
			// Every mutating call goes through Post rather than running on the caller's thread.
			Post((clientcx) => _ThumbsUp(trackids, value));
		}
		void ISwimSession.ThumbsDown(IList<long> trackids)
		{
			Post((clientcx) => _ThumbsDown(trackids));
		}
		void ISwimSession.PickAnother(IList<long> trackids)
		{
			// Pick-another is treated as a thumbs down.
			Post((clientcx) => _ThumbsDown(trackids));
		}
		/// <remarks>MTAccess {ClientA}</remarks>
		void ISwimSession.GetNextItems(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result)
		{
			// The result is posted back through clientcx, so cb_result runs in the caller's
			// context.
			Post((clientcx) => _GetNextItems(nitems, flushed_trackids, result => clientcx.Post(() => cb_result(result))));
		}
		void ISwimSession.NotifyPicked(IList<long> trackids)
		{
			Post((clientcx) => _NotifyPicked(trackids));
		}

		/// <summary>
		/// The description is read through Read, not by touching the field directly.
		/// </summary>
		SwimDescription ISwimSession.Description => Read(self => self._description);

		internal void OnChanged()
		{
			FireEvent(ChangedEvent, (h) => h(this));
		}

		/// <summary>
		/// Static key, shared by all sessions, that Changed handlers are registered under.
		/// </summary>
		private static Event<Action<ISwimSession>> ChangedEvent = new Event<Action<ISwimSession>>();

		public event Action<ISwimSession> Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		/// <remarks>MTAccess {ClientB}</remarks>
		internal void _SaveState()
		{
			var state = new TransportDb.SwimState
			{
				AlreadySwamTrackIds = _alreadyswam.ToList(), // Linq
				ThumbsUpTrackIds = _thumbsup.ToList(), // Linq
				ThumbsDownTrackIds = _thumbsdown.ToList(), // Linq
				DidPreplay = _did_preplay,
			};
			FireEvent(PersistEvent, (h) => h(this, state));
		}

		private static Event<Action<ISwimSession, IMessage>> PersistEvent = new Event<Action<ISwimSession, IMessage>>();

		public string SwimType => null;
		public string SwimStatus => null;
		/// <summary>
		/// Feedback is not supported, and the Feedback method below does nothing.
		/// </summary>
		public bool SupportsFeedback => false;
		public void Feedback(IList<long> trackids, string feedback)
		{
		}

		public event Action<ISwimSession, IMessage> Persist
		{
			add { AddHandler(PersistEvent, value); }
			remove { RemoveHandler(PersistEvent, value); }
		}
	}
}
