/*
 * Keeps a queue of library albums and fetches one cover image at a time for them, storing the
 * outcome in each album's user data. Library mutations add and remove albums through AddAlbum and
 * RemoveAlbum, and EndMutation applies them. EndMutation then recomputes progress and calls
 * _SpinQueue. _SpinQueue is the single dispatcher. It checks the enabled, started, backoff,
 * in-progress and time-window gates, then starts _LoadAdditionalImages for the next referenced
 * album. Each load ends by calling _SpinQueue again, which chains the work. Network errors put the
 * album back in the queue and set a growing retry delay, and a reachability change resets that
 * delay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Api;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    public class LibraryAdditionalImages : IDisposable
    {
        /// <summary>
        /// Backoff delays in milliseconds. From zero the delay goes 2000, 4000, 8000, 16000, 32000,
        /// 64000, then min(80000, 128000) gives 80000, where it stays.
        /// </summary>
        const int InitialNetDelay = 2000;
        const int MaxNetDelay = 80000;

        readonly State _state;
        readonly Library _library;
        readonly CallingThread _cx;

        bool _isdisposed;
        bool _started;
        /// <summary>
        /// Pending albums in arrival order; duplicates are not filtered, so an album added twice is
        /// queued twice.
        /// </summary>
        Queue<LibraryAlbum> _albumq = new Queue<LibraryAlbum>();
        /// <summary>
        /// Removals gathered during a mutation and applied to the queue only in EndMutation.
        /// </summary>
        HashSet<LibraryAlbum> _toremove_albums = new HashSet<LibraryAlbum>();
        /// <summary>
        /// Set while a download is running, so _SpinQueue never starts a second one concurrently.
        /// </summary>
        bool _inprogress;
        bool _enabled;
        /// <summary>
        /// Backoff deadline; until it passes, _SpinQueue does nothing. Cleared only by a
        /// reachability change.
        /// </summary>
        DateTime? _nextok;
        int _netdelay;
        int _totalitems;
        int _completeditems;
        bool _dirty;
        ScheduledWorkTracker _scheduler;

        /// <summary>
        /// Returns 0 or 1. It returns 0 when the user data marks the cover not found, when it
        /// already holds a cover id, or when the metadata has no images; otherwise it returns 1. A
        /// stored failure timestamp alone does not make it 0.
        /// </summary>
        public static int GetAlbumRemainingAdditionalImageCount(Album metadata)
        {
            MusicDb.MetadataAlbumUserData userdata = metadata.UserData as MusicDb.MetadataAlbumUserData;
            bool cannotgetcoverart = (userdata != null && userdata.CoverNotFound == true);
            long? covertupleshellid = (userdata != null) ? userdata.CoverId : null;
            bool itemalreadycontainesimage = (covertupleshellid != null);

            if (cannotgetcoverart || itemalreadycontainesimage)
                return 0;
            else if (metadata.Images.Count == 0)
                return 0;
            else
                return 1;
        }

        /// <summary>
        /// Captures the current calling thread for posts and timers. Work is enabled only when
        /// neither command-line switch is present and the config supports additional images.
        /// </summary>
        public LibraryAdditionalImages(State state, Library library)
        {
            _cx = CallingThread.Current;
            _state = state;
            _library = library;

            _enabled =
                (Zalsabex.CommandLine.Get("noadditionalimages") == null) &&
                (Zalsabex.CommandLine.Get("nobg") == null) &&
                state.Config.AdditionalImagesSupported;

            if (_enabled)
            {
                _state.BackgroundWork.AdditionalImageRetrieval.Changed += (_) =>
                {
                    _SpinQueue();
                };

                Debug.WriteInfo("[additionalimages] starting");

                // The tracker reads the queue length, uses _SpinQueue to resume work, and calls
                // _OnWindowClosed when the scheduled window ends.
                _scheduler = new ScheduledWorkTracker(
                    _cx,
                    _state.BackgroundWork,
                    "additionalimages",
                    () => _state.BackgroundWork.BackgroundWorkSchedulingEnabled,
                    () => _albumq.Count,
                    _SpinQueue,
                    null,
                    _OnWindowClosed
                );

                // Until this 1000 ms timer fires, _started is false and _SpinQueue returns at
                // once. Albums added earlier simply wait in the queue.
                _cx.AddOneShotTimer(1000, () =>
                {
                    _state.BackgroundWork.AdditionalImageRetrieval.Initialized();

                    _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
                    _started = true;
                    _SpinQueue();
                });
            }
        }

        /// <summary>
        /// Repeated calls do nothing. Clearing _enabled makes _SpinQueue a no-op and stops an
        /// in-flight load after its await.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;

            _state.NetworkReachability.ReachabilityChanged -= ev_reachability_changed;
            _scheduler?.Dispose();
            _isdisposed = true;
            _enabled = false;
        }

        /// <summary>
        /// Reports only when albums are still queued. Reporting errors are logged and never thrown.
        /// </summary>
        void _OnWindowClosed()
        {
            if (_albumq.Count > 0)
            {
                try
                {
                    Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                    {
                        Type = "core.background_work.image_retrieval.completed",
                        Properties =
                        {
                            { "mode", "scheduled" },
                            { "outcome", "window_closed" },
                            { "album_count_remaining", (PropertyValue)_albumq.Count }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Debug.WriteWarning($"[additionalimages] failed to report window closed analytics: {ex}");
                }
            }
        }

        /// <summary>
        /// Only queues the album. Progress is published and work is started later by EndMutation.
        /// </summary>
        public void AddAlbum(LibraryMutationEnv env, LibraryAlbum album)
        {
            if (!_enabled)
                return;

            ++_totalitems;

            _dirty = true;
            _albumq.Enqueue(album);
        }

        public void RemoveAlbum(LibraryMutationEnv env, LibraryAlbum album)
        {
            if (!_enabled)
                return;

            _dirty = true;
            _toremove_albums.Add(album);
        }

        /// <summary>
        /// Does nothing unless an add or remove happened since the last call.
        /// </summary>
        public void EndMutation()
        {
            if (!_enabled)
                return;

            if (_dirty)
            {
                if (_toremove_albums.Count > 0)
                {
                    // Rebuilds the queue without the removed albums and keeps the order of the
                    // rest.
                    _albumq = new Queue<LibraryAlbum>(_albumq.Where(x => !_toremove_albums.Contains(x)));
                    _toremove_albums.Clear();
                }

                // For example, with 3 completed, 5 still queued after removals, the total becomes
                // 8.
                _totalitems = _albumq.Count + _completeditems;

                _dirty = false;
                _UpdateProgress();
                _SpinQueue();
            }
        }

        /// <summary>
        /// The handler may run off the captured thread, so the reset is posted to it. The retry
        /// then waits 5000 ms.
        /// </summary>
        void ev_reachability_changed(NetworkReachability reachability)
        {
            _cx.Post(() =>
            {
                _netdelay = 0;
                _nextok = null;

                _cx.AddOneShotTimer(5000, _SpinQueue);
            });
        }

        void _UpdateProgress()
        {
            // When every counted item is done, both counters go back to 0, so the next batch
            // counts from zero. For example, 4 of 4 is reported as 0 of 0.
            if (_completeditems == _totalitems)
            {
                _completeditems = _totalitems = 0;
            }

            // The last argument tells whether a backoff deadline is set.
            _state.BackgroundWork.AdditionalImageRetrieval.Update(_totalitems, _completeditems, _nextok.HasValue);
        }

        /// <summary>
        /// These three early exits count the album as completed and post _SpinQueue instead of
        /// calling it. This lets the current _SpinQueue call return first.
        /// </summary>
        async void _LoadAdditionalImages(LibraryAlbum libraryalbum)
        {
            _inprogress = true;

            if (!libraryalbum.HasReferences || libraryalbum.AdditionalImagesRemaining == 0)
            {
                _completeditems++;
                _dirty = true;
                _inprogress = false;
                _cx.Post(_SpinQueue);
                return;
            }
            var metaalbumid = libraryalbum.AlbumId;

            AlbumData metaalbumdata;
            if (!_library.Database.TryGetValue(libraryalbum.AlbumId, out metaalbumdata, true) || metaalbumdata.Metadata == null)
            {
                _completeditems++;
                _dirty = true;
                _inprogress = false;
                _cx.Post(_SpinQueue);
                return;
            }
            if (GetAlbumRemainingAdditionalImageCount(metaalbumdata.Metadata) == 0)
            {
                _completeditems++;
                _dirty = true;
                _inprogress = false;
                _cx.Post(_SpinQueue);
                return;
            }

            var metaalbum = metaalbumdata.Metadata;

            Debug.WriteTrace("[additionalimages] downloading cover for {0} (libraryalbum={1}) (metaalbumid={2})", metaalbum.AlbumId, libraryalbum, TinySooid.Get(metaalbumdata.MetadataAlbumId));
            var sw = Stopwatch.StartNew();
            // After this await, the class may have been disposed, and the album record may have
            // changed.
            var r = await _library.Images.GetMetadataAlbumCoverStub(metaalbum.AlbumId);

            if (!_enabled)
                return;

            bool save_after = false;

            try
            {
                // Re-reads the stored album so the update starts from the current record. If it is
                // missing, the throw goes to the catch, and the finally still counts the album as
                // completed.
                if (!_library.Database.TryGetValue(metaalbum.AlbumId, out metaalbum, true))
                    throw new InvalidOperationException();

                // Creates user data when absent so the fields below can always be set.
                var userdata = metaalbum.UserData as MusicDb.MetadataAlbumUserData ?? new MusicDb.MetadataAlbumUserData();
                metaalbum.UserData = userdata;

                if (r.IsSuccess)
                {
                    Debug.WriteTrace("[additionalimages] downloaded cover for {0} in {1}ms", metaalbum.AlbumId, sw.ElapsedMilliseconds);
                    userdata.CoverId = r.Value.ImageId;
                    userdata.CoverFailureTimestamp = null;
                }
                else if (r.Status == Status.NotFound)
                {
                    Debug.WriteTrace("[additionalimages] notfound cover for {0} in {1}ms", metaalbum.AlbumId, sw.ElapsedMilliseconds);
                    // The not-found flag and the cleared failure timestamp record a definite
                    // not-found rather than a failure, unlike the other-error branch below.
                    userdata.CoverId = null;
                    // After this, GetAlbumRemainingAdditionalImageCount returns 0, so the album is
                    // not tried again.
                    userdata.CoverNotFound = true;
                    userdata.CoverFailureTimestamp = null;
                }
                else if (r.Status == Status.NetworkError)
                {
                    Debug.WriteWarning("[additionalimages] networkerror downloading album cover for {0}: {1}", metaalbum.AlbumId, r);
                    // User data is left untouched here. The album goes back in the queue in the
                    // finally instead of being counted as completed.
                    save_after = true;
                    // The delay doubles from its last value with a floor of 2000 and a cap of
                    // 80000 ms.
                    _netdelay = Math.Min(MaxNetDelay, Math.Max(InitialNetDelay, _netdelay * 2));
                    _nextok = DateTime.Now + TimeSpan.FromMilliseconds(_netdelay);
                    // The extra 100 ms makes sure the _nextok check in _SpinQueue has passed when
                    // the timer fires.
                    _cx.AddOneShotTimer(_netdelay + 100, _SpinQueue);
                }
                else
                {
                    Debug.WriteWarning("[additionalimages] othererror downloading album cover for {0}: {1}", metaalbum.AlbumId, r);
                    userdata.CoverId = null;
                    // The album still counts 1 remaining image, but it is marked completed for
                    // this pass.
                    userdata.CoverFailureTimestamp = RealTime.UtcNow.Ticks;
                }

                _library.UpdateAlbum(null, metaalbum, null);
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("[additionalimages] unexpected error downloading album cover for {0}: {1}", metaalbum?.AlbumId, ex);
            }
            finally
            {
                _inprogress = false;

                if (save_after)
                {
                    // A retried album goes to the back of the queue, after every other pending
                    // album.
                    _albumq.Enqueue(libraryalbum);
                }
                else
                {
                    _completeditems++;
                }
                _dirty = true;
                // Called directly, so the next album starts right away unless a gate in _SpinQueue
                // stops it.
                _SpinQueue();
            }
        }

        void _SpinQueue()
        {
            if (!_enabled)
                return;

            if (!_started)
                return;

            if (_nextok.HasValue && DateTime.Now < _nextok.Value)
            {
                return;
            }

            if (_inprogress)
                return;

            // Outside the user's window in scheduled mode, nothing is dequeued. The scheduler
            // calls _SpinQueue again later.
            if (_state.BackgroundWork.BackgroundWorkSchedulingEnabled && !_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
            {
                Debug.WriteTrace("[additionalimages] outside window, waiting");
                return;
            }

            // Albums without references are dequeued and dropped without being counted as
            // completed.
            while (_albumq.Count > 0)
            {
                var next = _albumq.Dequeue();
                if (next.HasReferences)
                {
                    try
                    {
                        var modeStr = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
                        
                        Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                        {
                            Type = "core.background_work.image_retrieval.started",
                            Properties =
                            {
                                { "mode", modeStr },
                                { "album_count_in_queue", (PropertyValue)(_albumq.Count + 1) }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteWarning($"[additionalimages] failed to report started analytics: {ex}");
                    }

                    // Starts at most one load per call. The load calls _SpinQueue again when it
                    // finishes.
                    _LoadAdditionalImages(next);
                    return;
                }
            }

            // Reached whenever the queue is empty, so completion is reported on every such call,
            // even if nothing was processed.
            try
            {
                var modeStr = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                {
                    Type = "core.background_work.image_retrieval.completed",
                    Properties =
                    {
                        { "mode", modeStr },
                        { "outcome", "complete" },
                        { "album_count_remaining", (PropertyValue)0 }
                    }
                });
            }
            catch (Exception ex)
            {
                Debug.WriteWarning($"[additionalimages] failed to report completion analytics: {ex}");
            }
        }
    }
}
