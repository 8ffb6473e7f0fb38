/*
 * Connects one storage backend to the music library. The constructor loads the backend's stored
 * file keys, reports the storage online and starts change detection. Change detection's added,
 * removed and modified callbacks become work items, which a caller runs one at a time through
 * ProcessWork; added and removed work goes ahead of modifications. For mutable backends,
 * scan-state events and a ten-second one-shot timer decide when a pending folder-sync summary is
 * reported to analytics, and Dispose reports it as aborted. MediaFileGroupHelper sorts a file
 * group by type and resolves cover images to image ids, reusing ids for identical image bytes.
 */
using Base;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Zalsabex.Storage;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Zalsabex.Broker.Music {
    class MusicStorageBackend : IDisposable {

        public MusicStorageManager Manager { get { return _manager; } }
        public Guid UniqueId { get { return _backend.UniqueId; } } 
        public Library Library { get { return _library; } } 
        internal FolderSyncSummary FolderSync { get { return _folder_sync_summary; } }
        public IStorageBackend StorageBackend { get { return _backend; } }
        public ImageCollection ImageCollection { get { return _images; } }
        public State State { get { return _state; } }
        public bool IsAvailable { get { return _manager.IsAvailable(this); } }

        // ---------------------- private data

        readonly IStorageBackend       _backend;
        readonly Library               _library;
        readonly ImageCollection       _images;
        readonly MusicStorageManager   _manager;
        /// <summary>
        /// Captured at construction; scan-change handling and the flush timer are posted to this
        /// context, not to whichever thread raises the event.
        /// </summary>
        readonly CallingThread         _cx;
        readonly FolderSyncSummary     _folder_sync_summary;
        readonly StorageBackendIsScanningDiskChangedDelegate _scan_changed_handler;
        /// <summary>
        /// Added and removed work, plus items requeued by RetrySizeLimitItems; ProcessWork drains
        /// this before _mod_q.
        /// </summary>
        readonly Queue<MusicStorageWork> _q = new Queue<MusicStorageWork>();
        readonly Queue<MusicStorageWork> _mod_q = new Queue<MusicStorageWork>();
        /// <summary>
        /// Added work held back by a collection size limit until RetrySizeLimitItems requeues it.
        /// </summary>
        readonly Queue<MediaFilesAddedWork> _limit_q = new Queue<MediaFilesAddedWork>();

        System.Threading.Timer                 _flush_timer;
        IEndChangeDetection            _changedetection;
        bool                           _isdisposed;
        /// <summary>
        /// The single item in flight; ProcessWork throws if asked to start another while this is
        /// set.
        /// </summary>
        MusicStorageWork               _current;
        State                          _state;

        // ------------------------- constructor

        public MusicStorageBackend(MusicStorageManager manager, State state, IStorageBackend backend, ImageCollection images, Library library) {

            _state = state;
            _backend = backend;
            _library = library;
            _images = images;
            _manager = manager;
            _cx = CallingThread.Current;
            // Only mutable backends get a summary; with null here every scan, flush and report
            // path returns early.
            _folder_sync_summary = backend is IMutableStorageBackend ? new FolderSyncSummary() : null;
            if (_folder_sync_summary != null) {
                _scan_changed_handler = (sender, scanning, scanned) => {
                    // The time is read when the event fires, before posting, so a delay in the
                    // posted callback does not shift the recorded time.
                    long now_ms = Environment.TickCount64;
                    _cx.Post(() => _OnScanChanged(scanning, now_ms));
                };
                backend.IsScanningDiskChanged += _scan_changed_handler;
            }

            try {

                // Deleted entries are dropped; the same list is announced to the library and used
                // as the change-detection baseline.
                var keys = _library.Database.Load(backend.UniqueId).Where(x => !x.IsDeleted).ToList();
                _library.NotifyStorageOnline(this, keys);

                // The baseline joins track keys (a missing creation time becomes the default
                // value) with the files the playlist and tag managers know, so changes are judged
                // against all of them.
                List<ExistingMediaFile> existing = new List<ExistingMediaFile>(
                    keys.Select(x => new ExistingMediaFile(x.FileKey, x.CreationTime.GetValueOrDefault(), x.ModificationTime))
                    .Concat(_library.PlaylistManager.GetExistingFiles(_backend.UniqueId))
                    .Concat(_library.TagManager.GetExistingFiles(_backend.UniqueId)));

                try {
                    _changedetection = backend.BeginChangeDetection(existing, ev_added, ev_removed, ev_modified);
                } catch (BackendUnavailableException) {
                    // _changedetection then stays null, which Dispose checks before ending
                    // detection.
                    Debug.WriteWarning("[music/storage]    Got BackendUnavailableException in BeginChangeDetection. Ignoring--backend should notify Unavailable soon");
                }

            } catch {
                // The object is never returned on failure, so Dispose cannot unhook the handler;
                // it is removed here before rethrowing.
                if (_scan_changed_handler != null)
                    backend.IsScanningDiskChanged -= _scan_changed_handler;
                throw;
            }
        }

        public override string ToString() {
            return $"{_backend.UniqueId} ({_backend.DisplayName})";
        }

        // ------------------------ audio retry when drop below limit

        public void RetrySizeLimitItems() {
            // Each held item has its import status reset and goes into _q, because it is not
            // modification work; WorkAdded fires once per item, then the holding queue is emptied.
            if (_limit_q.Count > 0) {
                Debug.WriteInfo("[music/storage] collection size dropped below the limit. Retrying limited items");
                foreach (MediaFilesAddedWork item in _limit_q) {
                    Library.Env.UpdateImportStatus(item.ItemsInStatus,null,null,null);
                    _Enqueue(item);
                }
                _limit_q.Clear();
            }
        }

        // ------------------------ faking deletes
        public void FakeDelete(IEnumerable<Sooid> filekeys) {
            // Keys with no file data for this backend, or no matching track, are skipped. The
            // deleted flag is set on a clone, which is then passed to UpdateTrack. One exception
            // stops the loop and is logged, and keys already processed stay marked.
            try {
                foreach (var key in filekeys) {
                    FileKeyData data;
                    if (Library.Database.TryGetValue(UniqueId, key, out data)) {
                        MusicDb.LocalTrack track;
                        if (Library.Database.TryGetValue(TinySooid.Get(data.ObjectId), out track, true)) {
                            track = (MusicDb.LocalTrack) track.Clone();
                            track.IsDeleted = true;
                            Library.UpdateTrack(track, null,null);
                        }
                    }
                }
            } catch (Exception ex) {
                Log.WriteException("[music/storage] while processing fake dels", ex);
            }
        }

        // ------------------------ background work

        private void _Enqueue(MusicStorageWork work) {
            // New work means the sync is not quiet, so a pending flush is dropped; it is re-armed
            // when work completes.
            _CancelFlushTimer();
            if (work is MediaFilesModifiedWork)
                _mod_q.Enqueue(work);
            else
                _q.Enqueue(work);
            if(WorkAdded != null)
                WorkAdded(this);
        }

        /// <summary>
        /// Change detection may still call back after Dispose, so late notifications are ignored.
        /// </summary>
        void ev_removed(IStorageBackend backend, IEnumerable<Sooid> filekeys) {
            if (_isdisposed)
                return;
            _Enqueue(new MediaFilesRemovedWork(this, filekeys));
        }

        void ev_modified(IStorageBackend backend, MediaFileModificationGroup mods) {
            if (_isdisposed)
                return;
            Debug.WriteDebug("[music/storage] queueing {0} mods for {1}", mods.Count, this);
            _Enqueue(new MediaFilesModifiedWork(this, mods));
        }

        void ev_added(IStorageBackend backend, LazyMediaFileGroup lazygroup) {
            if (_isdisposed)
                return;
            _Enqueue(new MediaFilesAddedWork(this, lazygroup));
        }

        public event Action<MusicStorageBackend> WorkAdded;

        /// <summary>
        /// Returns true only when an item was started; cb_done runs later, after that item's Do
        /// completes. Example: with one add in _q and two mods in _mod_q, successive calls made
        /// after each completion run the add and then both mods.
        /// </summary>
        public bool ProcessWork(Action cb_done) {
            if (_isdisposed)
                return false;
            if (_q.Count == 0 && _mod_q.Count == 0)
                return false;
            if (_current != null)
                throw new InvalidOperationException("tried to do work when work already in progress");
            var work = _q.Count > 0 ? _q.Dequeue() : _mod_q.Dequeue();
            _current = work;
            // Do is deferred through Post. If Dispose happens before it runs, the item is not
            // started and cb_done is never called.
            CallingThread.Current.Post(() => {
                if (_isdisposed)   // if we got disposed while queued ...
                    return;
                _current.Do(() => {
                    if(_isdisposed)
                        return;
                    if(!ReferenceEquals(_current,work) && _current != null)
                        throw new InvalidOperationException("work changed out from under us");
                    // _current is cleared before _ArmFlush, which refuses to arm while work is in
                    // flight, and before cb_done, so the caller can start the next item from it.
                    _current = null;
                    _ArmFlush();
                    cb_done();
                });
            });
            return true;
        }

        public void Dispose() {
            if (_isdisposed)
                return;
            // Set first so that queued posts, work completions and backend callbacks return
            // immediately.
            _isdisposed = true;
            if (_scan_changed_handler != null)
                _backend.IsScanningDiskChanged -= _scan_changed_handler;
            _CancelFlushTimer();
            // Uses the forced take, so whatever the summary still holds is reported as aborted.
            _ReportPending(LibrarySyncOutcome.Aborted);
            if(_changedetection != null)
                _changedetection.EndChangeDetection();
            // The in-flight item is cancelled and queued items are aborted; the queues themselves
            // are not emptied.
            if(_current != null)
                _current.Cancel();
            foreach (var work in _q)
                work.Abort();
            foreach(var mod in _mod_q)
                mod.Abort();
            _library.NotifyStorageOffline(this);
        }

        /// <summary>
        /// A scan start cancels any pending flush; a scan end tries to arm one.
        /// </summary>
        void _OnScanChanged(bool scanning, long nowMs) {
            if (_isdisposed || _folder_sync_summary == null) return;
            _folder_sync_summary.OnScanChanged(scanning, nowMs);
            if (scanning) {
                _CancelFlushTimer();
            } else {
                _ArmFlush();
            }
        }

        void _ArmFlush() {
            // The flush is armed only when there are changes to report, no work is in flight, and
            // the summary counts as quiet given whether either queue still holds work.
            if (_isdisposed || _folder_sync_summary == null
                    || !_folder_sync_summary.HasChanges || _current != null
                    || !_folder_sync_summary.IsQuiet(_q.Count > 0 || _mod_q.Count > 0)) {
                return;
            }
            _CancelFlushTimer();
            // Declared before the lambda so the callback can capture it and later prove it is
            // still the current timer.
            System.Threading.Timer timer = null;
            timer = _cx.AddOneShotTimer(TimeSpan.FromSeconds(10), () => _Flush(timer), "FolderSyncFlush");
            _flush_timer = timer;
        }

        void _Flush(System.Threading.Timer timer) {
            // A timer that was cancelled or replaced no longer matches _flush_timer, so its
            // callback does nothing. Example: timer A is armed, new work cancels it, timer B is
            // armed; a late firing of A is dropped.
            if (_isdisposed || !ReferenceEquals(_flush_timer, timer)) return;
            _flush_timer = null;
            // Conditions are rechecked because work may have arrived during the ten-second wait.
            if (_folder_sync_summary == null || _current != null
                    || !_folder_sync_summary.IsQuiet(_q.Count > 0 || _mod_q.Count > 0)) {
                return;
            }
            _ReportPending(LibrarySyncOutcome.Success);
        }

        void _ReportPending(LibrarySyncOutcome outcome) {
            if (_folder_sync_summary == null) return;
            // Aborted uses the forced take and other outcomes the normal one; nothing is reported
            // unless the take succeeds, and r is passed as the duration in milliseconds.
            if ((outcome == LibrarySyncOutcome.Aborted
                     ? _folder_sync_summary.TryTakeForced(out var s, out var r)
                     : _folder_sync_summary.TryTake(out s, out r))) {
                AnalyticsContextManager.Instance?.ReportLibrarySynced(
                    s, outcome, librarySource: "folder_sync", durationMs: r);
            }
        }

        void _CancelFlushTimer() {
            // The field is cleared first; CancelTimer is called even when no timer was armed, with
            // null.
            var t = _flush_timer;
            _flush_timer = null;
            CallingThread.CancelTimer(t);
        }

    }

    /// <summary>
    /// Do must call cb_done when finished. The backend calls Cancel on the in-flight item at
    /// disposal and Abort on queued items; Abort does nothing unless overridden.
    /// </summary>
    abstract class MusicStorageWork {

        public abstract void Do(Action cb_done);
        public abstract void Cancel();
        public virtual void Abort() { }
    }

    class MediaFileGroupHelper {
        public IList<MediaFile> AudioFiles { get { return _audiofiles; } }
        public IList<MediaFile> PlaylistFiles { get { return _playlistfiles; } }
        public IList<MediaFile> TagFiles { get { return _tagfiles; } }
        public IList<MediaFile> AuxFiles { get { return _auxfiles; } }

        public Guid UniqueId { get { return _backend.StorageBackend.UniqueId; } }

        // ----------------------------------

        readonly MusicStorageBackend                 _backend;
        /// <summary>
        /// Keyed by file key; a later file with the same key replaces the earlier one.
        /// </summary>
        readonly Dictionary<Sooid, MediaFile>        _files = new Dictionary<Sooid, MediaFile>();
        readonly Dictionary<Sooid, MusicTags>        _filekey_to_tags = new Dictionary<Sooid, MusicTags>();
        readonly Dictionary<string, long>            _url_to_imageid = new Dictionary<string, long>();
        readonly Dictionary<Sooid, long> _filekey_to_imageid = new Dictionary<Sooid, long>();
        readonly Dictionary<string, long>            _hash_to_imageid = new Dictionary<string, long>();
        readonly HashSet<string>                     _url_images = new HashSet<string>();
        readonly HashSet<Sooid> _filekey_images = new HashSet<Sooid>();

        List<MediaFile> _audiofiles = new List<MediaFile>();
        List<MediaFile> _playlistfiles = new List<MediaFile>();
        List<MediaFile> _tagfiles = new List<MediaFile>();
        List<MediaFile> _auxfiles = new List<MediaFile>();

        public MediaFileGroupHelper(MusicStorageBackend backend, IList<MediaFile> group) {

            _backend = backend;
            foreach (var key in group)
                _files[key.Key] = key;

            // The type checks are independent, so one file can appear in several lists; embedded
            // images are kept out of the aux list.
            foreach (var medium in group) {
                if (ImportUtils.IsAudioFileType(medium.Type))
                    _audiofiles.Add(medium);
                if (ImportUtils.IsPlaylistFileType(medium.Type))
                    _playlistfiles.Add(medium);
                if (ImportUtils.IsTagFileType(medium.Type))
                    _tagfiles.Add(medium);
                if (ImportUtils.IsAuxFileType(medium.Type) && !ImportUtils.IsEmbeddedImage(medium))
                    _auxfiles.Add(medium);
                // Unknown_File is reported as skipped and every other type as extracted.
                if (medium.Type == MediaFileType.Unknown_File)
                    _backend.Library.NotifySkippedFile(_backend, medium);
                else
                    _backend.Library.NotifyExtractedFile(_backend, medium);
            }

            // Tags are parsed for audio files only, and their image URLs and image file keys are
            // collected into sets, so each image is fetched once per group.
            foreach (var medium in _audiofiles) {
                var tags = new MusicTags(medium.Tags, null);
                _filekey_to_tags[medium.Key] = tags;
                _url_images.AddAll(tags.ImageUrls);
                _filekey_images.AddAll(tags.ImageFileKeys);
            }
        }

        // --------------------------

        public bool TryGetUrlImage(string url, out long imageid) {
            return _url_to_imageid.TryGetValue(url, out imageid);
        }

        public bool TryGetFileKeyImage(Sooid filekey, out long imageid) {
            return _filekey_to_imageid.TryGetValue(filekey, out imageid);
        }

        public MusicTags GetTags(Sooid key) {
            // The indexer throws for any key that is not an audio file in this group.
            return _filekey_to_tags[key];
        }

        // --------------------------

        public void SaveImages(Action cb_done) {
            // URL images are saved first, then file-key images, and cb_done runs after both.
            SaveUrlImages(_url_images, () => {
                SaveFileKeyImages(_filekey_images, cb_done);
            });
        }

        async void SaveUrlImages(HashSet<string> url_images, Action cb_done) {

            // Starting one above the URL count keeps cb_done from firing before the loop ends.
            // Example: two URLs give 3, two finishes bring it to 1, and the final finish reaches
            // 0. An empty set gives 1, and only the final finish runs.
            int left = url_images.Count + 1;
            Action finish = () => { if (--left == 0) cb_done(); };

            foreach (string url in url_images) {
                var p = new EasyHttp.Params { Url = url };
                // Requests run one at a time because each is awaited. A request that throws is
                // logged and counted as a failure, so cb_done still runs.
                try {
                using (var hres = await EasyHttp.GetAsync(p)) {
                    // Only status 200 is saved; any other status logs the response body and counts
                    // as done.
                    if (hres.StatusCode == 200) {
                        ByteBuffer bb;
                        try {
                            bb = await hres.GetByteBufferAsync();
                        } catch (Exception ex) {
                            Log.WriteWarning("[music/storage] failed to fetch image url '" + url + "': " + ex.Message);
                            finish();
                            continue;
                        }
                        SaveImage(bb, imageid => {
                            // A negative id means AddImage failed, and the URL stays uncached.
                            if (imageid >= 0)
                                _url_to_imageid[url] = imageid; // cache regardless of whether we added an image or returned an existing image
                            bb.Release();
                            finish();
                        });
                        // Skips the non-200 path; finish for this URL runs in the save callback
                        // instead.
                        continue;
                    }
                    Log.WriteWarning($"[music/storage] failed to fetch image url '{url}' ({hres.StatusCode}): {await hres.GetStringAsync()}");
                    finish();
                }
                } catch (Exception ex) {
                    Log.WriteWarning("[music/storage] failed to fetch image url '" + url + "': " + ex.Message);
                    finish();
                }
            }
            finish(); // for the +1 increment at the top
        }

        void SaveFileKeyImages(ICollection<Sooid> filekey_images, Action cb_done) {
            // Keys are handled one after another: each step calls spin again from its callback.
            // Keys not in this group, or not tagged as a front cover, are skipped.
            var q = new Queue<Sooid>(filekey_images);
            Action spin = null; spin = () => {
                if (q.Count == 0) {
                    cb_done();
                    return;
                }
                var filekey = q.Dequeue();
                MediaFile medium;
                if (!_files.TryGetValue(filekey, out medium)) {
                    spin();
                    return;
                }
                if (!ImportUtils.IsFrontCoverImage(medium.Tags)) {
                    spin();
                    return;
                }
                // embedded image in tags
                var hash = "sig_" + Convert.ToBase64String(medium.Signature);
                long imageid;
                if (_hash_to_imageid.TryGetValue(hash, out imageid)) {
                    _filekey_to_imageid[filekey] = imageid;
                    spin();
                    return;
                }
                // A null blob skips the key with no image id recorded.
                ImportUtils.LoadImageData(_backend.StorageBackend, filekey, blob => {
                    if (blob != null) {
                        SaveImage(blob, imageid => {
                            if (imageid >= 0)
                                _filekey_to_imageid[filekey] = imageid;
                            blob.Release();
                            spin();
                        });
                        return;
                    }
                    spin();
                });
            };
            spin();
        }

        void SaveImage(ByteBuffer blob, Action<long> cb_done) {
            // Only the first Length bytes are hashed, and the Base64 SHA-1 becomes the key, so
            // identical image bytes in a group share one image id without a second AddImage.
            byte[] hashbuf = SHA1.HashData(blob.Data.AsSpan(0, blob.Length));
            var hash = Convert.ToBase64String(hashbuf);
            long imageid;
            if (_hash_to_imageid.TryGetValue(hash, out imageid)) {
                cb_done(imageid);
                return;
            }
            _backend.ImageCollection.AddImage(blob, result => {
                if (result.IsSuccess) {
                    _hash_to_imageid[hash] = result.Value.ImageId;
                    cb_done(result.Value.ImageId);
                    return;
                }
                // Failure is reported as -1, which callers treat as no image.
                cb_done(-1);
            });
        }
    }

}
