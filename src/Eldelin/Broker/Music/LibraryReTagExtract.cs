/*
 * Finds and re-reads file tags for library tracks, one album batch at a time, on the thread that
 * created it. AddTrack places tracks into one of two queues. Tracks marked earlier through
 * MarkTracksImmediateForReTagExtract go to an immediate queue, which is served first and ignores
 * the background time window. All other tracks wait in the work queue. EndMutation publishes
 * progress counts and calls _SpinQueue. _SpinQueue takes one album's pending tracks, groups them
 * by storage backend, fetches their media files and passes them to the storage manager. Its
 * completion callback then updates the counters and posts the next _SpinQueue. A
 * ScheduledWorkTracker also drives _SpinQueue, and analytics events report starts, completion and
 * the window closing.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Broker.AudioAnalysis;
using Eldelin.Broker.Metadata;
using Zalsabex.Analytics;
using Zalsabex.Audio;
using Eldelin.Broker.Util;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Core.OrderedCache.Maps;
using Zalsabex.Core.OrderedCache.Sets;
using Zalsabex.Messaging;
using Zalsabex.Metadata.Messages;
using Zalsabex.Messages;

namespace Eldelin.Broker.Music
{
    public class LibraryReTagExtract : IDisposable
    {
        private readonly State _state;
        private readonly Library _library;
        /// <summary>
        /// This is the thread captured at construction; the timer and every follow-up _SpinQueue
        /// are posted back to it.
        /// </summary>
        private readonly CallingThread _cx;

        private bool _isdisposed;
        private DateTime _starttime;
        /// <summary>
        /// _totalitems and _completeditems are progress counters. They are reset to zero together
        /// once every queued track has completed.
        /// </summary>
        private int _totalitems;
        private int _completeditems;
        /// <summary>
        /// Set by AddTrack and RemoveTrack so that EndMutation publishes progress and spins the
        /// queue only after a real change.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Blocks a second batch from starting until the current batch's callback clears it.
        /// </summary>
        private bool _inprogress;
        private ScheduledWorkTracker _scheduler;
        private HashSet<LibraryTrack> _workq = new HashSet<LibraryTrack>();
        private HashSet<LibraryTrack> _immediateq = new HashSet<LibraryTrack>();
        /// <summary>
        /// Holds tracks marked as urgent before they reach AddTrack. AddTrack moves each matching
        /// track from here into _immediateq.
        /// </summary>
        private HashSet<LibraryTrack> _immediateSet = new HashSet<LibraryTrack>();

        public LibraryReTagExtract(State state, Library library)
        {
            _cx = CallingThread.Current;

            _state = state;
            _library = library;

            // Gives the tracker a check for whether scheduling is enabled, a pending count equal
            // to both queues combined, _SpinQueue as the work to run, and _OnWindowClosed.
            _scheduler = new ScheduledWorkTracker(_cx,
                                                  _state.BackgroundWork,
                                                  "retagextract",
                                                  () => _state.BackgroundWork.BackgroundWorkSchedulingEnabled,
                                                  () => _workq.Count + _immediateq.Count,
                                                  _SpinQueue,
                                                  null,
                                                  _OnWindowClosed);

            // Sets the start time ten seconds ahead so that _SpinQueue returns early until the
            // one-second timer below resets it to now and starts the queue.
            _starttime = DateTime.Now + TimeSpan.FromSeconds(10);

            _cx.AddOneShotTimer(1000, () =>
            {
                //this is uninitialized. fix that now that the library is initialized
                _starttime = DateTime.Now;
                _state.BackgroundWork.ReTagExtract.Initialized();
                _dirty = true;
                _SpinQueue();
            });
        }

        public void Dispose()
        {
            // Repeated calls do nothing. Once disposed, the public methods, _SpinQueue and any
            // pending callbacks return without acting.
            if (_isdisposed) return;
            _scheduler?.Dispose();
            _isdisposed = true;
        }

        private void _OnWindowClosed()
        {
            // Counts the tracks still queued in both queues. The event is reported only when that
            // count is above zero, and a reporting failure is logged rather than thrown.
            var dropped = _workq.Count + _immediateq.Count;
            if (dropped > 0)
            {
                try
                {
                    EventManager.Instance.Report(new Event
                    {
                        Type = "core.background_work.file_tag_extract.completed",
                        Properties =
                        {
                            { "mode", "scheduled" },
                            { "outcome", "window_closed" },
                            { "track_count_remaining", dropped },
                        }
                    });
                }
                catch (Exception ex) { Log.WriteWarning($"[retagextract] failed to report window closed analytics: {ex}"); }
            }
        }

        public static bool SupportsFormat(LibraryTrack track) => true;

        /// <summary>
        /// Only marks the tracks. They move to the immediate queue when they are later passed to
        /// AddTrack, and marking a track twice has no effect because the set ignores duplicates.
        /// </summary>
        public void MarkTracksImmediateForReTagExtract(IEnumerable<LibraryTrack> tracks)
        {
            foreach (var track in tracks)
            {
                _immediateSet.Add(track);
            }
        }

        public void AddTrack(LibraryMutationEnv env, LibraryTrack track)
        {
            if (_isdisposed) return;
            // Remove returns true only for a marked track, so the marking is used once and then
            // cleared.
            if (_immediateSet.Remove(track))
                _immediateq.Add(track);
            else
                _workq.Add(track);
            _totalitems++;
            _dirty = true;
        }

        public void RemoveTrack(LibraryMutationEnv env, LibraryTrack track)
        {
            if (_isdisposed) return;
            // If the track is found in _workq, the || stops there; either way the total drops by
            // one only when the track was actually queued.
            if (_workq.Remove(track) || _immediateq.Remove(track))
                _totalitems--;
            _dirty = true;
        }

        public void EndMutation()
        {
            if (_isdisposed) return;
            if (_dirty)
            {
                _dirty = false;
                // Progress is published once per mutation instead of once per added or removed
                // track.
                _state.BackgroundWork.ReTagExtract.Update(_totalitems, _completeditems);
                _SpinQueue();
            }
        }

        private bool _CanProceed
        {
            get
            {
                return true;
            }
        }

        private void _SpinQueue()
        {
            if (_isdisposed) return;
            // Checks run in this order: disposed, allowed to proceed, start time reached, no batch
            // already running.
            if (!_CanProceed)
            {
                if (_state.BackgroundWork.ReTagExtract.TotalItems != 0)
                    _state.BackgroundWork.ReTagExtract.Update(0, 0);

                return;
            }

            if (DateTime.Now < _starttime) return;

            if (_inprogress) return;

            if (_immediateq.Count > 0)
            {
                // HashSet has no defined order, so any marked track may be taken here. Its whole
                // album is then processed as one batch.
                var first = _immediateq.First();
                var tracks = first.Album.Tracks.Where(x => x.NeedsReTagExtract && x.HasReferences).ToList();

                // Removes the batch from both queues so that no track is processed twice.
                _immediateq.RemoveAll(tracks);
                _workq.RemoveAll(tracks);

                // If none of the album's tracks still needs re-tagging, the chosen track is
                // dropped and another attempt is posted, which moves on to the next track.
                if (tracks.Count == 0)
                {
                    _immediateq.Remove(first);
                    _cx.Post(() => _SpinQueue());
                    return;
                }

                Log.WriteInfo($"[retagextract] processing {tracks.Count} user-initiated tracks immediately");
                _inprogress = true;
                _ReTagExtract(tracks, () =>
                {
                    if (_isdisposed) return;
                    _cx.Post(() => _SpinQueue());
                    // When completed reaches total, for example 12 of 12, both counters reset to 0
                    // so the next run reports from a fresh start.
                    _completeditems += tracks.Count;
                    if (_completeditems == _totalitems)
                        _completeditems = _totalitems = 0;
                    _inprogress = false;
                    _state.BackgroundWork.ReTagExtract.Update(_totalitems, _completeditems);
                });
                return;
            }

            // The time window applies only to the ordinary work queue; immediate tracks have
            // already been handled above.
            if (_state.BackgroundWork.BackgroundWorkSchedulingEnabled && !_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
            {
                Log.WriteTrace("[retagextract] outside window, waiting");
                return;
            }


            // An empty work queue reports completion each time this point is reached, including
            // the spin posted after the last batch.
            if (_workq.Count == 0)
            {
                try
                {
                    var mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
                    EventManager.Instance.Report(new Event
                    {
                        Type = "core.background_work.file_tag_extract.completed",
                        Properties =
                        {
                            { "mode", mode },
                            { "outcome", "complete" },
                            { "track_count_remaining", 0 },
                        }
                    });
                }
                catch (Exception ex) { Log.WriteWarning($"[retagextract] failed to report completion analytics: {ex}"); }

                return;
            }

            var atrack = _workq.First();
            // Like the immediate path, this batches every track of the chosen track's album that
            // still needs re-tagging and has references.
            var wtracks = atrack.Album.Tracks.Where(x => x.NeedsReTagExtract && x.HasReferences).ToList();
            if (wtracks.Count == 0)
            {
                _workq.Remove(atrack);
                _cx.Post(() => _SpinQueue());
                return;
            }

            _workq.RemoveAll(wtracks);

            try
            {
                var mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
                // The count includes the batch just taken; for example, 5 tracks left in the queue
                // plus 3 in the batch gives 8.
                EventManager.Instance.Report(new Event
                {
                    Type = "core.background_work.file_tag_extract.started",
                    Properties =
                    {
                        { "mode", mode },
                        { "track_count_in_queue", _workq.Count + wtracks.Count },
                    }
                });
            }
            catch (Exception ex) { Log.WriteWarning($"[retagextract] failed to report started analytics: {ex}"); }

            _inprogress = true;
            _ReTagExtract(wtracks, () =>
            {
                if (_isdisposed) return;
                _cx.Post(() => _SpinQueue());
                _completeditems += wtracks.Count;
                if (_completeditems == _totalitems)
                    _completeditems = _totalitems = 0;
                _inprogress = false;
                _state.BackgroundWork.ReTagExtract.Update(_totalitems, _completeditems);
            });
        }

        private void _GetMediaFiles(Eldelin.Storage.IStorageBackend backend, IEnumerable<LibraryTrack> tracks, Action<IList<Eldelin.Storage.MediaFile>> cb_done)
        {
            foreach (var track in tracks)
            {
                Log.WriteTrace("[music/retagextract] extracting tags for " + track + " " + TinySooid.Get(track.FileKey));
            }
            // Keys tracks by their parsed file key. Two tracks with the same key would make
            // ToDictionary throw, which the caller's catch logs before completing the batch.
            var fk_track = tracks.ToDictionary(x => TinySooid.Get(x.FileKey));

            backend.GetMediaFiles(fk_track.Keys, files =>
            {
                foreach (var file in files)
                {
                    // Removes every returned file's key, so the tracks left in the dictionary are
                    // the ones with no file returned, and they are logged as failures.
                    fk_track.Remove(file.Key);
                }
                foreach (var track in fk_track.Values)
                {
                    Log.WriteWarning("[music/retagextract] tag extraction failed for " + track);
                }
                cb_done(files);
            });
        }

        private void _ReTagExtract(IList<LibraryTrack> librarytracks,
                                   Action cb_done)
        {
            try
            {
                // Counts down per backend group, and cb_done runs when the count reaches zero. For
                // example, with 3 tracks on backend A and 2 on a missing backend B, B finishes at
                // once leaving 3, and A's callback brings it to 0. An empty list would never call
                // cb_done, so callers pass only non-empty batches.
                var left = librarytracks.Count;
                var finish = new Action<int>((count) =>
                {
                    if (_isdisposed) return;
                    left -= count;
                    if (left == 0)
                        cb_done();
                });

                foreach (var storegroup in librarytracks.ToLookup(x => x.StorageBackendId))
                {
                    var grouptracks = storegroup.ToList();
                    var storbackendid = storegroup.Key;
                    var backend = _state.Storage.GetStorageBackendById(storbackendid);
                    // A backend that cannot be found still counts its tracks as finished, so the
                    // batch can complete.
                    if (backend == null)
                    {
                        finish(grouptracks.Count);
                        continue;
                    }

                    _GetMediaFiles(backend, grouptracks, files =>
                    {
                        if (_isdisposed) return;
                        if (files.Count > 0)
                        {
                            // The storage manager is called only when at least one file came back.
                            _library.StorageManager.UpdateMediaFiles(backend, files, false, false);
                        }
                        finish(grouptracks.Count);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("in retagextract", ex);
                // Still calls cb_done after an exception so that _inprogress is cleared and the
                // queue keeps moving.
                cb_done();
            }
        }
    }
}
