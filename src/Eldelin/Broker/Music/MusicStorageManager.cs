/*
 * Wraps each storage backend in a MusicStorageBackend and runs their queued import work one item
 * at a time, picking backends in round-robin order. Storage add and remove events are posted back
 * to the thread captured at construction. There they load or unload a wrapper, bump the live-set
 * sequence and spin the queue again. Each wrapper turns change-detection reports into work items
 * and raises WorkAdded, and a finished item clears the manager's current slot and spins again.
 * MediaFileGroupHelper sorts a file group by type and saves its referenced images before its
 * callback runs. Enable attaches the storage events, and Disable or Dispose releases the wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace Eldelin.Broker.Music
{
    internal class MusicStorageManager : IDisposable
    {
        /// <summary>
        /// Loaded wrappers. There is at most one per backend unique id, because _LoadStorageBackend
        /// rejects an id that is already present.
        /// </summary>
        private readonly List<MusicStorageBackend> _backends = new List<MusicStorageBackend>(1);
        /// <summary>
        /// Rotation order for scheduling. _SpinQueue moves each candidate from the front to the
        /// back as it is tried, so the next spin starts after the last backend tried.
        /// </summary>
        private readonly Queue<MusicStorageBackend> _round_robin = new Queue<MusicStorageBackend>();
        /// <summary>
        /// Captured on the constructing thread. Storage event handlers post their load and unload
        /// work to it.
        /// </summary>
        private readonly CallingThread _cx;
        private readonly Eldelin.Storage.StorageManager _storage;
        private readonly Library _library;
        private readonly ImageCollection _images;
        private readonly State _state;
        /// <summary>
        /// The wrapper whose work item is running. Null means no queued work is in progress, and
        /// _SpinQueue starts nothing while it is set.
        /// </summary>
        private MusicStorageBackend _current;

        /// <summary>
        /// Ids of loaded backends. Every add or remove also increments _live_set_seq, so a caller
        /// can tell the set changed by comparing LiveStorageBackendSetSeq values.
        /// </summary>
        private readonly HashSet<Guid> _live_storage_backend_ids = new HashSet<Guid>();
        /// <summary>
        /// Normalized path prefix per backend id. The entry is absent when the backend's prefix key
        /// is blank.
        /// </summary>
        private readonly Dictionary<Guid, string> _pathprefix = new Dictionary<Guid, string>();

        /// <summary>
        /// Read once in the constructor and fixed for the manager's lifetime.
        /// </summary>
        private readonly bool _bit_skip_undelete_check_value;
        private int _live_set_seq;

        public int LiveStorageBackendSetSeq
        {
            get { return _live_set_seq; }
        }

        public MusicStorageManager(State state, Eldelin.Storage.StorageManager storage, ImageCollection images, Library library)
        {
            _cx = CallingThread.Current;
            _state = state;
            _storage = storage;
            _library = library;
            _images = images;
            _bit_skip_undelete_check_value = Bits.Get("zalsabex.broker.core.skip_undelete_check").GetBool(true);
        }
        public bool IsAvailable(MusicStorageBackend backend) { return _backends.Contains(backend); }
        /// <summary>
        /// Asks every loaded wrapper to requeue the added-file work it held back.
        /// </summary>
        public void RetrySizeLimitItems()
        {
            foreach (MusicStorageBackend backend in _backends) {
                backend.RetrySizeLimitItems();
            }
        }
        public bool IsOnline(Guid backendid) { return _live_storage_backend_ids.Contains(backendid); }
        public IEnumerable<MusicStorageBackend> Backends { get { return _backends; } }

        public bool IsInProgress { get { return _current != null; } }

        /// <summary>
        /// Loading is deferred through Post rather than run inside the event handler, so it happens
        /// on the captured thread.
        /// </summary>
        private void ev_backend_added(Eldelin.Storage.IStorageBackend backend)
        {
            _cx.Post(() => _LoadStorageBackend(backend));
        }

        private void ev_backend_removed(Eldelin.Storage.IStorageBackend backend)
        {
            _cx.Post(() => _UnloadStorageBackend(backend));
        }

        /// <summary>
        /// Subscribes before loading the existing backends. If a backend is reported between the
        /// two steps, its posted load finds the id already in _backends and stops.
        /// </summary>
        public void Enable()
        {
            Debug.WriteInfo("[music/storage] enabling library");
            _storage.StorageBackendAdded += ev_backend_added;
            _storage.StorageBackendRemoved += ev_backend_removed;
            foreach (Eldelin.Storage.IStorageBackend backend in _storage.StorageBackends) {
                _LoadStorageBackend(backend);
            }
        }

        /// <summary>
        /// Marks each wrapper offline, bumping the sequence once per backend, and disposes it. Then
        /// it empties the rotation and clears _current so a later Enable starts from nothing.
        /// </summary>
        public void Disable()
        {
            Debug.WriteInfo("[music/storage] disabling library");
            _storage.StorageBackendAdded -= ev_backend_added;
            _storage.StorageBackendRemoved -= ev_backend_removed;
            foreach (MusicStorageBackend backend in _backends) {
                _live_storage_backend_ids.Remove(backend.UniqueId);
                _live_set_seq++;
                backend.Dispose();
            }
            _backends.Clear();
            _round_robin.Clear();
            _current = null;
        }

        /// <summary>
        /// Marks every wrapper offline, disposes it and empties the backend list.
        /// </summary>
        public void Dispose()
        {
            foreach (MusicStorageBackend backend in _backends) {
                _live_storage_backend_ids.Remove(backend.UniqueId);
                _live_set_seq++;
                backend.Dispose();
            }
            _backends.Clear();
        }

        /// <summary>
        /// Reads true whenever the skip bit is false. Only when the bit is true does it return the
        /// stored flag.
        /// </summary>
        public bool LibraryHasDeletedTracks { get { return !_bit_skip_undelete_check_value || _libraryhasdeletedtracks; } set { _libraryhasdeletedtracks = value; } }
        private bool _libraryhasdeletedtracks;

        /// <summary>
        /// Starts at most one work item. It takes the front backend, rotates it to the back and
        /// asks it for work, stopping on the first that accepts. It also stops when the first
        /// candidate comes round again, meaning a full lap found nothing. Example: with [A,B,C]
        /// where only B has work, A is rotated and refuses, giving [B,C,A]. B is then rotated and
        /// accepts, giving [C,A,B], so the next spin tries C first.
        /// </summary>
        private void _SpinQueue()
        {
            MusicStorageBackend firstbackend = null;
            while (true) {
                if (_current != null) { return; }
                if (_round_robin.Count == 0) { return; }
                MusicStorageBackend candidate = _round_robin.Dequeue();
                _round_robin.Enqueue(candidate);
                if (candidate == firstbackend) { return; }
                if (firstbackend == null) { firstbackend = candidate; }
                // The completion callback frees the slot and spins again, so the next backend's
                // work follows without any outside call.
                if (candidate.ProcessWork(() => { _current = null; _SpinQueue(); })) {
                    _current = candidate;
                    return;
                }
                _current = null;
            }
        }

        /// <summary>
        /// Rewrites library records for files already imported, outside the round-robin queue.
        /// First throws if no loaded wrapper holds this backend. Tracks and aux files are updated
        /// only after the helper has saved images, so the update step can find the image ids.
        /// </summary>
        public void UpdateMediaFiles(Eldelin.Storage.IStorageBackend backend, IList<Eldelin.Storage.MediaFile> group, bool reanalyze = true, bool reidentify = true)
        {
            MusicStorageBackend fakebackend = Backends.First(x => x.StorageBackend == backend);
            MediaFileGroupHelper helper = new MediaFileGroupHelper(fakebackend, group);
            helper.SaveImages(() => {
                foreach (Eldelin.Storage.MediaFile mf in helper.AudioFiles) {
                    FileKeyData fkdata;
                    // A file with no file-key record, or whose object cannot be loaded, is logged
                    // and skipped. The rest of the group carries on.
                    if (!_library.Database.TryGetValue(backend.UniqueId, mf.Key, out fkdata)) {
                        Log.WriteError("[music/storage] failed to load fkdata for {0} from {1}", mf.Key, backend.DisplayName);
                        continue;
                    }
                    MusicDb.LocalTrack localtrack;
                    if (!_library.Database.TryGetValue(TinySooid.Get(fkdata.ObjectId), out localtrack, true)) {
                        Log.WriteError("[music/storage] failed to load localtrack for {0} from {1}", mf.Key, backend.DisplayName);
                        continue;
                    }

                    localtrack = MusicStorageUtils.UpdateLocalTrack(helper, mf, localtrack, reanalyze);
                    // With reidentify on and the track not deleted, changed tags clear every
                    // metadata lookup field so that no earlier match stays on the track.
                    if (reidentify) {
                        if (localtrack.MetadataLookupStatus != MusicDb.MetadataLookupStatus.Deleted) {
                            MultiDictionary<string, string> existing_tags;
                            if (_library.Database.TryGetTags(localtrack.TrackId, out existing_tags))
                            {
                                if (MusicStorageUtils.TagsDiffer(existing_tags, mf.Tags)) {
                                    localtrack.MetadataTrackId = null;
                                    localtrack.MetadataLookupStatus = null;
                                    localtrack.MetadataLookupClumpId = null;
                                    localtrack.MetadataLookupStatusTimestamp = null;
                                    localtrack.MetadataUpdateTimestamp = null;
                                    localtrack.EffectiveComputeVersion = null;
                                }
                            }
                        }
                    }

                    // The new tags are stored whether or not they differed.
                    _library.Database.PutTags(localtrack.TrackId, mf.Tags);
                    _library.UpdateTrack(localtrack);
                }
                foreach (Eldelin.Storage.MediaFile mf in helper.AuxFiles) {
                    FileKeyData fkdata;
                    if (!_library.Database.TryGetValue(backend.UniqueId, mf.Key, out fkdata)) {
                        Log.WriteError("[music/storage] failed to load fkdata for {0} from {1}", mf.Key, backend.DisplayName);
                        continue;
                    }
                    MusicDb.LocalAuxFile localauxfile;
                    if (!_library.Database.TryGetValue(TinySooid.Get(fkdata.ObjectId), out localauxfile, true)) {
                        Log.WriteError("[music/storage] failed to load localauxfile for {0} from {1}", mf.Key, backend.DisplayName);
                        continue;
                    }

                    localauxfile = MusicStorageUtils.UpdateLocalAuxFile(helper, mf, localauxfile);
                    _library.UpdateAuxFile(localauxfile);
                }
            });
        }

        /// <summary>
        /// Duplicate ids are rejected before any state changes, so a backend loaded both from
        /// Enable and from a posted event is wrapped once.
        /// </summary>
        private void _LoadStorageBackend(Eldelin.Storage.IStorageBackend ibackend)
        {
            Debug.WriteInfo("[music/storage] Loading storage backend {0}", ibackend.DisplayName);
            if (_backends.Any(x => x.UniqueId == ibackend.UniqueId)) {
                Debug.WriteInfo("[music/storage] Backend {0} already exist, aborting", ibackend.DisplayName);
                return;   
            }
            _live_storage_backend_ids.Add(ibackend.UniqueId);
            _live_set_seq++;
            // A non-blank key is normalized and loses any trailing '/'. A blank key removes any
            // prefix left from an earlier load of the same id.
            if (!string.IsNullOrWhiteSpace(ibackend.PathPrefixKey)) {
                _pathprefix[ibackend.UniqueId] = KeyNameHelper.DefaultSortKey(ibackend.PathPrefixKey, true).TrimEnd('/');
            } else {
                _pathprefix.Remove(ibackend.UniqueId);
            }
            // Work the constructor queues raises no WorkAdded, because the handler is attached
            // only afterwards. The _SpinQueue call at the end picks that work up.
            MusicStorageBackend backend = new MusicStorageBackend(this, _state, ibackend, _images, _library);
            backend.WorkAdded += ev_workadded;
            _round_robin.Enqueue(backend);
            _backends.Add(backend);
            _SpinQueue();
        }
        /// <summary>
        /// Returns null when the backend has no prefix or is not loaded.
        /// </summary>
        public string GetPathPrefix(Guid storagebackendid)
        {
            string ret = null;
            _pathprefix.TryGetValue(storagebackendid, out ret);
            return ret;
        }
        /// <summary>
        /// An unknown backend id is ignored.
        /// </summary>
        public void FakeDelete(Guid storagebackendid, IEnumerable<Sooid> filekeys)
        {
            MusicStorageBackend backend = _backends.FirstOrDefault(x => x.UniqueId == storagebackendid);
            if (backend == null) { return; }
            backend.FakeDelete(filekeys);
        }

        private void ev_workadded(MusicStorageBackend backend)
        {
            _SpinQueue();
        }

        /// <summary>
        /// The disposed wrapper drops its own completion callbacks, so _current must be cleared
        /// here when it was this wrapper. Otherwise the manager would never start another item. The
        /// rotation is rebuilt without the wrapper and keeps the others' order.
        /// </summary>
        private void _UnloadStorageBackend(Eldelin.Storage.IStorageBackend ibackend)
        {
            Debug.WriteInfo("[music/storage] Unloading storage backend {0}", ibackend.DisplayName);
            MusicStorageBackend backend = _backends.FirstOrDefault(x => x.UniqueId == ibackend.UniqueId);
            if (backend == null) { return; }
            _live_storage_backend_ids.Remove(backend.UniqueId);
            _live_set_seq++;
            backend.WorkAdded -= ev_workadded;
            _backends.Remove(backend);
            backend.Dispose();
            MusicStorageBackend[] rebuilt = _round_robin.Where(x => x != backend).ToArray();
            _round_robin.Clear();
            foreach (MusicStorageBackend candidate in rebuilt) { _round_robin.Enqueue(candidate); }
            if (_current == backend) { _current = null; }
            _SpinQueue();
        }
    }

    internal class MusicStorageBackend : IDisposable
    {
        private readonly Eldelin.Storage.IStorageBackend _backend;
        private readonly Library _library;
        private readonly ImageCollection _images;
        private readonly MusicStorageManager _manager;

        /// <summary>
        /// Added and removed work. ProcessWork drains it before _mod_q.
        /// </summary>
        private readonly Queue<MusicStorageWork> _q = new Queue<MusicStorageWork>();
        /// <summary>
        /// Modification work, taken only when _q is empty.
        /// </summary>
        private readonly Queue<MusicStorageWork> _mod_q = new Queue<MusicStorageWork>();
        /// <summary>
        /// Added-file work held back. RetrySizeLimitItems moves it into the normal queues.
        /// </summary>
        private readonly Queue<MediaFilesAddedWork> _limit_q = new Queue<MediaFilesAddedWork>();

        private Eldelin.Storage.IEndChangeDetection _changedetection;
        private bool _isdisposed;
        /// <summary>
        /// The item handed out by ProcessWork. It stays set until that item's completion callback
        /// runs.
        /// </summary>
        private MusicStorageWork _current;
        private State _state;

        public override string ToString() { return string.Format("{0} ({1})", _backend.UniqueId, _backend.DisplayName); }

        public MusicStorageBackend(MusicStorageManager manager, State state, Eldelin.Storage.IStorageBackend backend, ImageCollection images, Library library)
        {
            _state = state;
            _backend = backend;
            _library = library;
            _images = images;
            _manager = manager;

            // Only non-deleted file keys are reported as already known, along with the playlist
            // and tag managers' files. Change detection can then report differences from that set.
            // ToList makes the sequence be built once.
            List<FileKeyData> filekeys = _library.Database.Load(backend.UniqueId).Where(x => !x.IsDeleted).ToList();
            _library.NotifyStorageOnline(this, filekeys);
            IEnumerable<Eldelin.Storage.ExistingMediaFile> files = filekeys.Select(x => new Eldelin.Storage.ExistingMediaFile(x.FileKey, x.CreationTime, x.ModificationTime));
            files = files.Concat(_library.PlaylistManager.GetExistingFiles(_backend.UniqueId));
            files = files.Concat(_library.TagManager.GetExistingFiles(_backend.UniqueId)).ToList();

            try {
                _changedetection = backend.BeginChangeDetection(
                    files,
                    (back, group) => ev_added(back, group),
                    (back, group) => ev_removed(back, group),
                    (back, group) => ev_modified(back, group));
            } catch (Eldelin.Storage.BackendUnavailableException) {
                // _changedetection stays null in this case, which Dispose checks for.
                Debug.WriteWarning("[music/storage]    Got BackendUnavailableException in BeginChangeDetection. Ignoring--backend should notify Unavailable soon");
            }
        }

        public MusicStorageManager Manager { get { return _manager; } }
        public Guid UniqueId { get { return _backend.UniqueId; } }
        public Library Library { get { return _library; } }
        public Eldelin.Storage.IStorageBackend StorageBackend { get { return _backend; } }
        public ImageCollection ImageCollection { get { return _images; } }
        public State State { get { return _state; } }

        public bool IsAvailable { get { return _manager.IsAvailable(this); } }

        public void RetrySizeLimitItems()
        {
            if (_limit_q.Count > 0) {
                Debug.WriteInfo("[music/storage] collection size dropped below the limit. Retrying limited items");
                // Each held item updates its import status and is requeued, raising WorkAdded. The
                // list is cleared after the loop because the loop enumerates it.
                foreach (MediaFilesAddedWork work in _limit_q) {
                    Library.Env.UpdateImportStatus(work.ItemsInStatus);
                    _Enqueue(work);
                }
                _limit_q.Clear();
            }
        }

        /// <summary>
        /// Marks tracks deleted on a clone of the loaded track. Keys without a record or track are
        /// skipped. An exception is logged and ends the remaining keys.
        /// </summary>
        public void FakeDelete(IEnumerable<Sooid> filekeys)
        {
            try {
                foreach (Sooid filekey in filekeys) {
                    FileKeyData fkdata;
                    MusicDb.LocalTrack track;
                    if (!Library.Database.TryGetValue(UniqueId, filekey, out fkdata)) continue;
                    if (!Library.Database.TryGetValue(TinySooid.Get(fkdata.ObjectId), out track, true)) continue;
                    track = (MusicDb.LocalTrack)track.Clone();
                    track.IsDeleted = true;
                    Library.UpdateTrack(track);
                }
            } catch (Exception e) {
                Log.WriteException("[music/storage] while processing fake dels", e);
            }
        }

        #region Library updates

        private void _Enqueue(MusicStorageWork work)
        {
            // Modifications go to the lower-priority queue, and every other kind of work goes to
            // _q.
            if (work is MediaFilesModifiedWork) {
                _mod_q.Enqueue(work);
            } else {
                _q.Enqueue(work);
            }
            if (WorkAdded != null) { WorkAdded(this); }
        }

        private void ev_removed(Eldelin.Storage.IStorageBackend backend, IEnumerable<Sooid> filekeys)
        {
            // Events that arrive after Dispose are dropped.
            if (_isdisposed) { return; }
            _Enqueue(new MediaFilesRemovedWork(this, filekeys));
        }

        private void ev_modified(Eldelin.Storage.IStorageBackend backend, Eldelin.Storage.MediaFileModificationGroup mods)
        {
            if (_isdisposed) { return; }
            Debug.WriteDebug("[music/storage] queueing {0} mods for {1}", mods.Count(), this);
            _Enqueue(new MediaFilesModifiedWork(this, mods));
        }

        private void ev_added(Eldelin.Storage.IStorageBackend backend, Eldelin.Storage.LazyMediaFileGroup lazygroup)
        {
            if (_isdisposed) { return; }
            _Enqueue(new MediaFilesAddedWork(this, lazygroup));
        }

        #endregion

        public event Action<MusicStorageBackend> WorkAdded;

        /// <summary>
        /// Returns false when disposed or idle, which makes _SpinQueue move to the next backend.
        /// The work runs from a Post, so ProcessWork returns before any completion. This lets the
        /// manager record this wrapper as current before cb_done can clear it, even when the work
        /// finishes synchronously.
        /// </summary>
        public bool ProcessWork(Action cb_done)
        {
            if (_isdisposed) { return false; }
            if (_q.Count == 0 && _mod_q.Count == 0) { return false; }
            if (_current != null) { throw new InvalidOperationException("tried to do work when work already in progress"); }
            MusicStorageWork work = _q.Count > 0 ? _q.Dequeue() : _mod_q.Dequeue();
            _current = work;
            CallingThread.Current.Post(() => {
                if (_isdisposed) { return; }
                _current.Do(() => {
                    if (_isdisposed) { return; }
                    // cb_done is skipped once disposed, so a cancelled item never reaches the
                    // manager.
                    if (_current != work && _current != null) { throw new InvalidOperationException("work changed out from under us"); }
                    _current = null;
                    cb_done();
                });
            });
            return true;
        }

        public void Dispose()
        {
            // Repeat calls do nothing. Otherwise it stops change detection, cancels the running
            // item, calls Abort on queued items that never started and reports the storage
            // offline.
            if (_isdisposed) { return; }
            _isdisposed = true;
            if (_changedetection != null) _changedetection.EndChangeDetection();
            if (_current != null) _current.Cancel();
            foreach (MusicStorageWork work in _q) { work.Abort(); }
            foreach (MusicStorageWork work in _mod_q) { work.Abort(); }
            _library.NotifyStorageOffline(this);
        }
    }

    internal abstract class MusicStorageWork
    {
        /// <summary>Do some expensive work to complete an initialized job. The callback is invoked on _cx but not necessarily within the context of this function (short work may be completed synchronously).</summary>
        public abstract void Do(Action cb_done);
        /// <summary>Cancel the work where possible. Any callback specified by Do should be completed.</summary>
        public abstract void Cancel();
        /// <summary>This method will be called on work items that never started on storage shutdown.</summary>
        public virtual void Abort() { }
    }

    /// <summary>
    /// Indexes a group by file key and classifies each file. It records which image URLs and file
    /// keys the audio tags refer to, so SaveImages can fetch each once.
    /// </summary>
    internal class MediaFileGroupHelper
    {
        private readonly MusicStorageBackend _backend;

        private readonly Dictionary<Sooid, Eldelin.Storage.MediaFile> _files = new Dictionary<Sooid, Eldelin.Storage.MediaFile>();
        private readonly Dictionary<Sooid, MusicTags> _filekey_to_tags = new Dictionary<Sooid, MusicTags>();
        private readonly Dictionary<string, long> _url_to_imageid = new Dictionary<string, long>();
        private readonly Dictionary<Sooid, long> _filekey_to_imageid = new Dictionary<Sooid, long>();
        /// <summary>
        /// Maps a content hash to a saved image id, so identical image bytes within the group are
        /// added only once.
        /// </summary>
        private readonly Dictionary<string, long> _hash_to_imageid = new Dictionary<string, long>();
        private readonly HashSet<string> _url_images = new HashSet<string>();
        private readonly HashSet<Sooid> _filekey_images = new HashSet<Sooid>();

        /// <summary>
        /// A file appears in every list whose type test it passes.
        /// </summary>
        private List<Eldelin.Storage.MediaFile> _audiofiles = new List<Eldelin.Storage.MediaFile>();
        private List<Eldelin.Storage.MediaFile> _playlistfiles = new List<Eldelin.Storage.MediaFile>();
        private List<Eldelin.Storage.MediaFile> _tagfiles = new List<Eldelin.Storage.MediaFile>();
        private List<Eldelin.Storage.MediaFile> _auxfiles = new List<Eldelin.Storage.MediaFile>();

        public IList<Eldelin.Storage.MediaFile> AudioFiles { get { return _audiofiles; } }
        public IList<Eldelin.Storage.MediaFile> PlaylistFiles { get { return _playlistfiles; } }
        public IList<Eldelin.Storage.MediaFile> TagFiles { get { return _tagfiles; } }
        public IList<Eldelin.Storage.MediaFile> AuxFiles { get { return _auxfiles; } }
        public Guid UniqueId { get { return _backend.StorageBackend.UniqueId; } }

        public MediaFileGroupHelper(MusicStorageBackend backend, IList<Eldelin.Storage.MediaFile> group)
        {
            _backend = backend;
            // A repeated key keeps the last file in the index, while the type lists keep every
            // entry.
            foreach (Eldelin.Storage.MediaFile mf in group) {
                _files[mf.Key] = mf;
            }
            foreach (Eldelin.Storage.MediaFile mf in group) {
                if (ImportUtils.IsAudioFileType(mf.Type)) { _audiofiles.Add(mf); }
                if (ImportUtils.IsPlaylistFileType(mf.Type)) { _playlistfiles.Add(mf); }
                if (ImportUtils.IsTagFileType(mf.Type)) { _tagfiles.Add(mf); }
                // Embedded images are kept out of the aux list.
                if (ImportUtils.IsAuxFileType(mf.Type) && !ImportUtils.IsEmbeddedImage(mf)) { _auxfiles.Add(mf); }
                // Every file is reported to the library, as either skipped or extracted.
                if (mf.Type == Eldelin.Storage.MediaFileType.SkippedFile) {
                    _backend.Library.NotifySkippedFile(_backend, mf);
                } else {
                    _backend.Library.NotifyExtractedFile(_backend, mf);
                }
            }
            // Tags are parsed for audio files only, so GetTags throws for any other key.
            foreach (Eldelin.Storage.MediaFile mf in _audiofiles) {
                MusicTags tags = new MusicTags(mf.Tags);
                _filekey_to_tags[mf.Key] = tags;
                // remember what we need to load
                _url_images.AddAll(tags.ImageUrls);
                _filekey_images.AddAll(tags.ImageFileKeys);
            }
        }

        public bool TryGetUrlImage(string url, out long imageid)
        {
            return _url_to_imageid.TryGetValue(url, out imageid);
        }

        public bool TryGetFileKeyImage(Sooid filekey, out long imageid)
        {
            return _filekey_to_imageid.TryGetValue(filekey, out imageid);
        }

        public MusicTags GetTags(Sooid key)
        {
            return _filekey_to_tags[key];
        }

        /// <summary>
        /// Runs in sequence: URL images, then file-key images, then cb_done.
        /// </summary>
        public void SaveImages(Action cb_done)
        {
            SaveUrlImages(_url_images, () => SaveFileKeyImages(_filekey_images, cb_done));
        }

        private async void SaveUrlImages(ICollection<string> url_images, Action cb_done)
        {
            // The count starts one above the URL total so cb_done waits for the loop to end.
            // Example: 2 URLs give 3; each URL's finish brings it to 1, and the final finish
            // reaches 0 and calls cb_done.
            int left = url_images.Count + 1;
            Action finish = () => { if (--left == 0) { cb_done(); } };
            foreach (string url in url_images) {
                Base.EasyHttp.Params param = new Base.EasyHttp.Params { Url = url };
                // Each request is awaited before the next begins, so URLs are fetched one after
                // another.
                using (Base.IHttpResult hres = await Base.EasyHttp.GetAsync(param))
                    if (hres.StatusCode == 200) {
                        Base.ByteBuffer bb = null;
                        try {
                            bb = await hres.GetByteBufferAsync();
                        } catch (Exception e) {
                            Log.WriteWarning("[music/storage] failed to fetch image url '" + url + "': " + e.Message);
                            finish();
                            continue;
                        }
                        SaveImage(bb, imageid => {
                            // A failed save (-1) leaves no mapping, so TryGetUrlImage returns
                            // false for that URL.
                            if (imageid >= 0) { _url_to_imageid[url] = imageid; }
                            bb.Release();
                            finish();
                        });
                    } else {
                        Log.WriteWarning("[music/storage] failed to fetch image url '{0}' ({1}): {2}", url, hres.StatusCode, await hres.GetStringAsync());
                        finish();
                    }
            }
            finish();
        }

        /// <summary>
        /// Processes keys one at a time, with each async step calling spin again. Keys not in this
        /// group, or not front covers, are skipped.
        /// </summary>
        private void SaveFileKeyImages(ICollection<Sooid> filekey_images, Action cb_done)
        {
            Queue<Sooid> q = new Queue<Sooid>(filekey_images);
            Action spin = null;
            spin = () => {
                if (q.Count == 0) { cb_done(); return; }
                Sooid filekey = q.Dequeue();
                Eldelin.Storage.MediaFile mf;
                if (!_files.TryGetValue(filekey, out mf)) { spin(); return; }
                if (!ImportUtils.IsFrontCoverImage(mf.Tags)) { spin(); return; }
                const string prefix = "sig_";
                // Keyed by the fixed prefix plus the Base64 file signature, separate from the
                // content-hash keys SaveImage writes.
                string hash = prefix + Convert.ToBase64String(mf.Signature);
                long imageid;
                if (_hash_to_imageid.TryGetValue(hash, out imageid)) {
                    _filekey_to_imageid[filekey] = imageid;
                    spin();
                    return;
                }
                ImportUtils.LoadImageData(_backend.StorageBackend, filekey, blob => {
                    if (blob != null) {
                        SaveImage(blob, imageid => {
                            if (imageid >= 0) {
                                _filekey_to_imageid[filekey] = imageid;
                            }
                            blob.Release();
                            spin();
                        });
                    } else {
                        // A null blob means no image data was loaded, so the key is skipped.
                        spin();
                    }
                });
            };
            spin();
        }

        /// <summary>
        /// Reuses the id of identical bytes already saved by this helper. Otherwise it adds the
        /// image and reports its id, or -1 on failure. The caller releases the blob after the
        /// callback.
        /// </summary>
        private void SaveImage(Base.ByteBuffer blob, Action<long> cb_done)
        {
            string hash = Convert.ToBase64String(Utils.SHA1(blob.Data, 0, blob.Length));
            long imageid;
            if (_hash_to_imageid.TryGetValue(hash, out imageid)) {
                cb_done(imageid);
                return;
            }
            _backend.ImageCollection.AddImage(blob, (Base.Result<Image> result) => {
                if (result.IsSuccess) {
                    _hash_to_imageid[hash] = result.Value.ImageId;
                    cb_done(result.Value.ImageId);
                } else {
                    cb_done(-1);
                }
            });
        }
    }
}
