/*
 * Fetches album covers in the background, one album at a time, for albums the library reports
 * through its mutation calls. Albums added during a mutation wait in a regular queue that is
 * filtered and counted in EndMutation, while albums passed to AddAlbumImmediate go to a priority
 * queue that _SpinQueue drains first. _SpinQueue starts one download through
 * _LoadAdditionalImages, which stores the outcome in the album's metadata user data, requeues on
 * network errors and then calls _SpinQueue again. Work pauses during network backoff, while a
 * download is in flight, outside the scheduled window, and before the one-second startup timer
 * fires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Eldelin;
using Debug = Eldelin.Debug;

namespace Zalsabex.Broker.Music
{
	public class LibraryAdditionalImages : IDisposable
	{
		private readonly State _state;
		private readonly Library _library;
		private readonly Zalsabex.CallingThread _cx;
		private bool _isdisposed;
		private bool _started;
		private bool _enabled;
		const int MaxPriorityRetries = 3;
		readonly NetworkBackoff _backoff;
		bool _dirty;
		ScheduledWorkTracker _scheduler;

		/// <summary>
		/// Returns 0 once a cover id is stored or the cover was marked not found, or when the
		/// metadata lists no images, and 1 otherwise. A recorded CoverFailureTimestamp does not
		/// make it return 0.
		/// </summary>
		public static int GetAlbumRemainingAdditionalImageCount(Eldelin.Msg.Metadata.Album metadata)
		{
			if ((metadata.UserData as MusicDb.MetadataAlbumUserData)?.CoverNotFound == true
				|| (metadata.UserData as MusicDb.MetadataAlbumUserData)?.CoverId != null)
				return 0;
			if (metadata.Images.Count == 0)
				return 0;
			return 1;
		}

		/// <summary>
		/// Allows only one download at a time: _SpinQueue returns while it is Busy, and
		/// _LoadAdditionalImages returns at once if TryEnter gives null.
		/// </summary>
		readonly InFlightLatch _inflight = new InFlightLatch();
		Queue<LibraryAlbum> _albumq = new Queue<LibraryAlbum>();
		Queue<LibraryAlbum> _priorityq = new Queue<LibraryAlbum>();
		/// <summary>
		/// Limits how often a user-initiated album that hits network errors goes back on the
		/// priority queue. Forget is called whenever an album finishes or is removed, so its budget
		/// starts fresh if it is requested again.
		/// </summary>
		readonly RetryBudget<LibraryAlbum> _priorityretries = new RetryBudget<LibraryAlbum>(MaxPriorityRetries);
		HashSet<LibraryAlbum> _toremove_albums = new HashSet<LibraryAlbum>();
		/// <summary>
		/// Charge adds pending work, Credit marks work done, and _UpdateProgress settles the pair
		/// before reporting Total and Completed.
		/// </summary>
		readonly ProgressPair _progress = new ProgressPair();

		public LibraryAdditionalImages(State state, Library library)
		{
			_cx = Zalsabex.CallingThread.Current;
			_backoff = new NetworkBackoff(
				() => DateTime.Now,
				(ms, fire) => _cx.AddOneShotTimer(ms, fire),
				state.BackgroundWork.AdditionalImageRetrieval);
			_state = state;
			_library = library;
			// When disabled, no handlers or scheduler are created and every public entry point
			// returns at once, so _started stays false and nothing is fetched.
			_enabled = Zalsabex.CommandLine.Get("noadditionalimages") == null &&
				Zalsabex.CommandLine.Get("nobg") == null &&
				_state.Config.AdditionalImagesSupported;
			if (_enabled)
			{
				_state.BackgroundWork.AdditionalImageRetrieval.Changed += ev_status_changed;

				Debug.WriteInfo("[additionalimages] starting");

				// The scheduler only sees the regular queue's length, because the priority queue
				// ignores the time window.
				_scheduler = new ScheduledWorkTracker(
					_cx,
					_state.BackgroundWork,
					"additionalimages",
					() => _state.BackgroundWork.BackgroundWorkSchedulingEnabled,
					() => _albumq.Count,
					_SpinQueue,
					null,
					_OnWindowClosed);

				// Until this timer fires, _started is false and _SpinQueue returns, so albums
				// added earlier only accumulate in the queues.
				_cx.AddOneShotTimer(1000, () =>
				{
					_state.BackgroundWork.AdditionalImageRetrieval.Initialized();

					_state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;

					_started = true;
					_SpinQueue();
				});
			}
		}

		public void Dispose()
		{
			if (_isdisposed)
				return;

			_state.NetworkReachability.ReachabilityChanged -= ev_reachability_changed;

			_state.BackgroundWork.AdditionalImageRetrieval.Changed -= ev_status_changed;
			_scheduler?.Dispose();

			_isdisposed = true;
			// Clearing _enabled also stops a download that is still awaiting, since the check
			// after the await returns without writing results.
			_enabled = false;

			_backoff.Reset();
			_priorityretries.Clear();
		}

		void _OnWindowClosed()
		{
			// Scheduled mode: if the window closed while work was still outstanding, emit a
			// partial report so the downstream pipeline knows how much remains.
			if (_albumq.Count > 0)
			{
				try
				{
					Zalsabex.Analytics.EventManager.Instance.Report(
						new Zalsabex.Analytics.Event
						{
							Type = "core.background_work.image_retrieval.completed",
							Properties =
							{
								{ "mode", "scheduled" },
								{ "outcome", "window_closed" },
								{ "album_count_remaining", _albumq.Count }
							}
						});
				}
				catch(Exception e)
				{
					Debug.WriteWarning($"[additionalimages] failed to report window closed analytics: {e}");
				}
			}
		}

		public void AddAlbum(LibraryMutationEnv env, LibraryAlbum album)
		{
			if (!_enabled) return;
			// The album is charged and queued but not started here; EndMutation recounts the
			// queues and spins them. Adding an album twice is not detected.
			_progress.Charge(1);
			_dirty = true;
			_albumq.Enqueue(album);
		}

		public void AddAlbumImmediate(LibraryAlbum album)
		{
			if (!_enabled) return;

			// Immediate mode bypasses the scheduling window: the user opened or played an
			// album, so its cover goes to the priority queue.
			_cx.Post(() =>
			{
				// Runs on the captured thread. If the album was already in the regular queue it
				// was charged there, so it is moved without a second charge, and the rebuild drops
				// every copy of it.
				if (_priorityq.Contains(album)) return;

				if (_albumq.Contains(album))
					_albumq = new Queue<LibraryAlbum>(_albumq.Where(x => x != album));
				else
					_progress.Charge(1);

				_priorityq.Enqueue(album);

				_UpdateProgress();
				_SpinQueue();
			});
		}

		public void RemoveAlbum(LibraryMutationEnv env, LibraryAlbum album)
		{
			if (!_enabled) return;
			_dirty = true;
			_toremove_albums.Add(album);
		}

		public void EndMutation()
		{
			if (!_enabled) return;

			if (_dirty)
			{
				if (_toremove_albums.Count > 0)
				{
					// Queue has no removal by value, so both queues are rebuilt without the
					// removed albums.
					_albumq = new Queue<LibraryAlbum>(_albumq.Where(x => !_toremove_albums.Contains(x)));
					_priorityq = new Queue<LibraryAlbum>(_priorityq.Where(x => !_toremove_albums.Contains(x)));
					foreach (LibraryAlbum removed in _toremove_albums)
						_priorityretries.Forget(removed);
					_toremove_albums.Clear();
				}
				// Sets outstanding work to the combined queue length, for example 3 regular plus 1
				// priority gives 4; an album being downloaded is in neither queue.
				_progress.SetOutstanding(_albumq.Count + _priorityq.Count);
				_dirty = false;
				_UpdateProgress();
				_SpinQueue();
			}
		}

		void ev_status_changed(Zalsabex.Broker.Api.BackgroundStatus a) { _SpinQueue(); }

		void ev_reachability_changed(Eldelin.NetworkReachability reachability)
		{
			_cx.Post(() =>
			{
				// 5 seconds gets us a little local smoothing out on the network status - if the wifi fluxes our
				// net might flip between good and bad rapidly - we want to wait and get a 'from here to here' 
				// state change

				_cx.AddOneShotTimer(5 * 1000, () =>
				{							
					_backoff.Reset();
					_SpinQueue();
				});
			});
		}

		void _UpdateProgress()
		{
			_progress.Settle();
			_state.BackgroundWork.AdditionalImageRetrieval.Update(_progress.Total, _progress.Completed);
		}

		// We now have two queues - priority which, when items are added they go to the back,
		// but are always consumed before the main albumq.

		async void _LoadAdditionalImages(LibraryAlbum libraryalbum, bool user_initiated = false)
		{
			using (var hold = _inflight.TryEnter())
			{
				if (hold == null)
					return;

				// Stale albums count as done so progress can still reach its total.
				if (!libraryalbum.HasReferences || libraryalbum.AdditionalImagesRemaining == 0)
				{
					// we can get here if stale references exist.
					// we also get here if it's a stale request vs. our current state
					// we should definitely try to process the rest of our queue at this point.
					_priorityretries.Forget(libraryalbum);
					_progress.Credit(1);
					_dirty = true;
					_cx.Post(() => _SpinQueue());
					return;
				}

				var albumid = libraryalbum.AlbumId;

				if (!_library.Database.TryGetValue(albumid, out AlbumData data, true) || data.Metadata == null || GetAlbumRemainingAdditionalImageCount(data.Metadata) == 0)
				{
					_priorityretries.Forget(libraryalbum);
					_progress.Credit(1);
					_dirty = true;
					_cx.Post(() => _SpinQueue());
					return;
				}

				var metaalbum = data.Metadata;

				Debug.WriteTrace("[additionalimages] downloading cover for {0} (libraryalbum={1}) (metaalbumid={2})", metaalbum.AlbumId, libraryalbum, TinySooid.Get(data.MetadataAlbumId));

				var sw = Stopwatch.StartNew();
				bool requeue = false;
				try
				{
					// Code after this await may run after Dispose; the _enabled check then returns
					// through the finally block, which credits the album as done.
					var download_result = await _library.Images.GetMetadataAlbumCoverStub(metaalbum.AlbumId);
					if (!_enabled)
						return;

					// The metadata is read again after the download. If it is gone, the exception
					// is logged by the catch below and the finally block credits the album without
					// requeuing it.
					if (!_library.Database.TryGetValue(metaalbum.AlbumId, out metaalbum, true))
					{
						throw new InvalidOperationException();
					}

					// Makes sure the metadata carries user data, so every outcome below has
					// somewhere to record its result.
					var userdata = metaalbum.UserData as MusicDb.MetadataAlbumUserData ?? new MusicDb.MetadataAlbumUserData();
					metaalbum.UserData = userdata;

					if (download_result.IsSuccess)
					{
						Debug.WriteTrace("[additionalimages] downloaded cover for {0} in {1}ms", metaalbum.AlbumId, sw.ElapsedMilliseconds);
						_backoff.Reset();
						userdata.CoverId = download_result.Value.ImageId;
						userdata.CoverFailureTimestamp = null;
					}
					else if (download_result.Status == Base.Status.NotFound)
					{
						Debug.WriteTrace("[additionalimages] notfound cover for {0} in {1}ms", metaalbum.AlbumId, sw.ElapsedMilliseconds);
						_backoff.Reset();
						userdata.CoverId = null;
						// With CoverNotFound set, GetAlbumRemainingAdditionalImageCount returns 0
						// and later passes skip this album.
						userdata.CoverNotFound = true;
						userdata.CoverFailureTimestamp = null;
					}
					else if (download_result.Status == Base.Status.NetworkError)
					{
						Debug.WriteWarning("[additionalimages] networkerror downloading album cover for {0}: {1}", metaalbum.AlbumId, download_result);
						// No cover fields change. The album is requeued in the finally block, and
						// _SpinQueue stays idle while the backoff is waiting until its callback
						// runs.
						requeue = true;
						_backoff.OnNetworkError(() => _SpinQueue());
					}
					else
					{
						Debug.WriteWarning("[additionalimages] othererror downloading album cover for {0}: {1}", metaalbum.AlbumId, download_result);
						_backoff.Reset();
						userdata.CoverId = null;
						// The album is not requeued. Only the failure time is stored, and the
						// count check above ignores it.
						userdata.CoverFailureTimestamp = Zalsabex.RealTime.UtcNow.Ticks;
					}

					// Saves the metadata for every outcome that did not throw, including a network
					// error.
					_library.UpdateAlbum(null, metaalbum);
				}
				catch (Exception e)
				{
					Debug.WriteWarning("[additionalimages] unexpected error downloading album cover for {0}: {1}", metaalbum?.AlbumId, e);
				}
				finally
				{
					if (requeue)
					{
						// User-initiated retries get a bounded priority budget (see _priorityretries);
						// once it is exhausted a persistently failing album stops camping at the head
						// of the shared priority queue and back-of-line requeues us like any other
						// outstanding work. Transient failures with budget left stay put.
						if (user_initiated)
						{
							if (_priorityretries.TryConsume(libraryalbum)) _priorityq.Enqueue(libraryalbum);
							else _albumq.Enqueue(libraryalbum);
						}
						else _albumq.Enqueue(libraryalbum);
					}
					else
					{
						_priorityretries.Forget(libraryalbum);
						_progress.Credit(1);
					}
					_dirty = true;
				}
			}

			// Reached only after the in-flight hold is released. The early returns above rely on
			// their posted spin instead.
			_SpinQueue();
		}

		/// <summary>
		/// Starts at most one download per call and returns right after starting it. Albums without
		/// references are dequeued and dropped without a progress credit.
		/// </summary>
		void _SpinQueue()
		{
			if (!_enabled) return;
			if (!_started) return;

			if ( _backoff.IsWaiting)
				return;

			if (_inflight.Busy)
				return;

			while (_priorityq.Count > 0)
			{
				var a = _priorityq.Dequeue();
				if (a.HasReferences)
				{
					try
					{
						Zalsabex.Analytics.EventManager.Instance.Report(
							new Zalsabex.Analytics.Event
							{
								Type = "core.background_work.image_retrieval.started",
								Properties =
								{
									{ "mode", "priority" },
									{ "album_count_in_queue", _priorityq.Count + 1 }
								}
							});
					}
					catch(Exception e)
					{
						Debug.WriteWarning($"[additionalimages] failed to report priority-started analytics: {e}");
					}

					_LoadAdditionalImages(a, user_initiated: true);
					return;
				}
			}

			// Use admin-controlled schedule settings to determine if we should download
			// additional images only during a given timeframe.
			if (_state.BackgroundWork.BackgroundWorkSchedulingEnabled &&
				!_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
			{
				Debug.WriteTrace("[additionalimages] outside window, waiting");
				return;
			}

			// Runs whenever both queues are empty, so each later status change or spin with
			// nothing queued reports completion again.
			if (_albumq.Count == 0)
			{
				try
				{
					var mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
					Zalsabex.Analytics.EventManager.Instance.Report(
						new Zalsabex.Analytics.Event
						{
							Type = "core.background_work.image_retrieval.completed",
							Properties =
							{
								{ "mode", mode },
								{ "outcome", "complete" },
								{ "album_count_remaining", 0 }
							}
						});
				}
				catch(Exception e)
				{
					Debug.WriteWarning($"[additionalimages] failed to report completion analytics: {e}");
				}
				return;
			}

			while (_albumq.Count > 0)
			{
				var a = _albumq.Dequeue();
				if (a.HasReferences)
				{
					try
					{
						var isScheduled = _state.BackgroundWork.BackgroundWorkSchedulingEnabled;
						var mode = isScheduled ? "scheduled" : "immediate";
						Zalsabex.Analytics.EventManager.Instance.Report(
							new Zalsabex.Analytics.Event
							{
								Type = "core.background_work.image_retrieval.started",
								Properties =
								{
									{ "mode",                mode },
									{ "album_count_in_queue", _albumq.Count + 1 }
								}
							});
					}
					catch(Exception e)
					{
						Debug.WriteWarning($"[additionalimages] failed to report started analytics: {e}");
					}

					_LoadAdditionalImages(a, false);
					return;
				}
			}
		}
	}
}
