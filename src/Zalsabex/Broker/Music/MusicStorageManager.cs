/*
 * Keeps one MusicStorageBackend wrapper for each storage backend the StorageManager reports, and
 * runs their work one backend at a time in turns. Backends arrive through Enable or through added
 * and removed events, which are posted back to the thread captured at construction. Each load or
 * unload updates the live id set, bumps a sequence number and then spins a round-robin queue. The
 * spin offers work to one candidate at a time and holds the one that accepts in _current until its
 * completion callback clears it, then moves on to the next. UpdateMediaFiles writes changed audio
 * and auxiliary file data for one backend back into the library database.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using MusicDb;
using Zalsabex.Storage;
using CalriRio;
using Zalsabex.BitsManagement;

using Bits = Zalsabex.BitsManagement.Bits;

namespace Zalsabex.Broker.Music
{
    internal class MusicStorageManager : IDisposable
    {
        /// <summary>
        /// Thread captured in the constructor; backend add and remove events are posted to it, so
        /// list and queue changes happen there.
        /// </summary>
        private readonly CallingThread _cx;
        private readonly StorageManager _storage;
        private readonly Library _library;
        /// <summary>
        /// Loaded wrappers in load order, at most one per UniqueId; lookups by id and by
        /// IStorageBackend scan this list.
        /// </summary>
        private readonly List<MusicStorageBackend> _backends = new List<MusicStorageBackend>(1);
        /// <summary>
        /// Rotation order for work: each spin moves a candidate from the front to the back, so the
        /// next spin starts after whichever backend ran last.
        /// </summary>
        private readonly Queue<MusicStorageBackend> _round_robin = new Queue<MusicStorageBackend>();
        private readonly ImageCollection _images;
        private readonly State _state;
        /// <summary>
        /// Backend whose ProcessWork accepted work and whose completion callback has not yet run;
        /// while it is non-null, spinning stops at once.
        /// </summary>
        private MusicStorageBackend _current;
        private readonly HashSet<Guid> _live_storage_backend_ids = new HashSet<Guid>();
        /// <summary>
        /// Per backend id, the sort key of its PathPrefixKey with trailing slashes trimmed; there
        /// is no entry when the backend has no prefix.
        /// </summary>
        private readonly Dictionary<Guid, string> _pathprefix = new Dictionary<Guid, string>();
        readonly bool _bit_skip_undelete_check_value;
        /// <summary>
        /// Incremented on every add to or removal from the live id set, so a caller can compare two
        /// LiveStorageBackendSetSeq readings to tell whether the set changed.
        /// </summary>
        int _live_set_seq;
        bool _libraryhasdeletedtracks;

        public int LiveStorageBackendSetSeq { get { return _live_set_seq; } }
        /// <summary>
        /// True while a backend is processing work it accepted in _SpinQueue.
        /// </summary>
        public bool IsInProgress { get { return _current != null; } }

        public MusicStorageManager(State state, StorageManager storage, ImageCollection images, Library library)
        {
            _cx = CallingThread.Current;
            _state = state;
            _storage = storage;
            _library = library;
            _images = images;
            // Read once here; later changes to this bit do not affect LibraryHasDeletedTracks.
            _bit_skip_undelete_check_value = Bits.Get("zalsabex.broker.core.skip_undelete_check").GetBool(true);
        }

        /// <summary>
        /// Membership in the loaded list, so this turns false once the backend is unloaded or
        /// Disable has run.
        /// </summary>
        public bool IsAvailable(MusicStorageBackend backend)
        {
            return _backends.Contains(backend);
        }

        public void RetrySizeLimitItems()
        {
            foreach (var b in _backends)
            {
                b.RetrySizeLimitItems();
            }
        }

        public bool IsOnline(Guid backendid)
        {
            return _live_storage_backend_ids.Contains(backendid);
        }

        public IEnumerable<MusicStorageBackend> Backends { get { return _backends; } }

        /// <summary>
        /// Posting defers the load to the captured thread instead of running it on the thread that
        /// raised the event.
        /// </summary>
        void ev_backend_added(IStorageBackend backend)
        {
            _cx.Post(() => _LoadStorageBackend(backend));
        }

        void ev_backend_removed(IStorageBackend backend)
        {
            _cx.Post(() => _UnloadStorageBackend(backend));
        }

        /// <summary>
        /// Subscribes before loading the current backends; a backend reported both by an event and
        /// by this loop is loaded once, because of the UniqueId check in _LoadStorageBackend.
        /// </summary>
        public void Enable()
        {
            Eldelin.Debug.WriteInfo("[music/storage] enabling library");

            _storage.StorageBackendAdded += ev_backend_added;
            _storage.StorageBackendRemoved += ev_backend_removed;
            foreach (var b in _storage.StorageBackends)
            {
                _LoadStorageBackend(b);
            }
        }

        /// <summary>
        /// Unhooks the events first so no new load or unload gets posted, then disposes every
        /// wrapper and empties the list, the queue and _current; the sequence advances once per
        /// backend.
        /// </summary>
        public void Disable()
        {
            Eldelin.Debug.WriteInfo("[music/storage] disabling library");

            _storage.StorageBackendAdded -= ev_backend_added;
            _storage.StorageBackendRemoved -= ev_backend_removed;
            foreach (var b in _backends)
            {
                _live_storage_backend_ids.Remove(b.UniqueId);
                _live_set_seq++;
                b.Dispose();
            }
            _backends.Clear();
            _round_robin.Clear();
            _current = null;
        }

        /// <summary>
        /// Removes each backend's id from the live set, advancing the sequence once per backend,
        /// then disposes it and empties the list.
        /// </summary>
        public void Dispose()
        {
            foreach (var b in _backends)
            {
                _live_storage_backend_ids.Remove(b.UniqueId);
                _live_set_seq++;
                b.Dispose();
            }
            _backends.Clear();
        }

        public bool LibraryHasDeletedTracks
        {
            // While the flag read at construction is false the getter reports true whatever was
            // set; only when it is true does the stored value come through.
            get { return _bit_skip_undelete_check_value ? _libraryhasdeletedtracks : true; }
            set { _libraryhasdeletedtracks = value; }
        }

        /// <summary>
        /// Offers work to queued backends in turn until one accepts or the queue has been rotated
        /// once. Trace with queue [A,B,C] and nothing busy: A moves to the back and becomes first;
        /// if A declines, B is tried, then C; meeting A again ends the loop. If B accepts, _current
        /// is B and the queue is [C,A,B], so when B's callback clears _current and spins again, C
        /// is offered work first.
        /// </summary>
        void _SpinQueue()
        {
            var first = default(MusicStorageBackend);

            while (true)
            {
                if (_current != null) // If a backend is busy, we are done spinning.
                    return;
                if (_round_robin.Count == 0) // No work queue, so we are done.
                    return;

                var candidate = _round_robin.Dequeue();
                _round_robin.Enqueue(candidate);

                if (candidate == first)
                    return; // We have reached the top of the queue.

                // Remember the first candidate of this pass; seeing it again means every queued
                // backend has been offered work.
                first = first ?? candidate;

                // After a backend accepts, this callback is what clears _current, and it restarts
                // the spin so the next backend gets a turn.
                if (candidate.ProcessWork(() =>
                {
                    _current = null;
                    _SpinQueue();
                }))
                {
                    _current = candidate;
                    return;
                }

                _current = null;
            }
        }

        /// <summary>
        /// First throws when no loaded wrapper wraps the given backend. Once the helper has saved
        /// images, each audio file is resolved from backend id and file key to its file key data,
        /// then by object id to its LocalTrack; a miss at either step is logged and skips only that
        /// file. Tags are stored and the track is saved whether or not reidentify is set.
        /// </summary>
        public void UpdateMediaFiles(IStorageBackend backend, IList<MediaFile> group, bool reanalyze = true, bool reidentify = true)
        {
            var backend_impl = Backends.First(x => x.StorageBackend == backend);
            var helper = new MediaFileGroupHelper(backend_impl, group);
            helper.SaveImages(() =>
            {
                foreach (var file in helper.AudioFiles)
                {
                    MusicDb.LocalTrack lt;
                    FileKeyData fkd;

                    if (!_library.Database.TryGetValue(backend.UniqueId, file.Key, out fkd))
                    {
                        Log.WriteError("[music/storage] failed to load fkdata for {0} from {1}", file.Key, backend.DisplayName);
                        continue;
                    }

                    if (!_library.Database.TryGetValue(TinySooid.Get(fkd.ObjectId), out lt, true))
                    {
                        Log.WriteError("[music/storage] failed to load localtrack for {0} from {1}", file.Key, backend.DisplayName);
                        continue;
                    }

                    lt = MusicStorageUtils.UpdateLocalTrack(helper, file, lt, reanalyze);

                    if (reidentify)
                    {
                        // Identification is reset only when the track was looked up before and its
                        // stored tags differ from the file's new tags; if no tags are stored yet,
                        // nothing is reset.
                        if (lt.MetadataLookupStatus != MusicDb.MetadataLookupStatus.Never)
                        {
                            MultiDictionary<string, string> tags;
                            if (_library.Database.TryGetTags(lt.TrackId, out tags) &&
                                MusicStorageUtils.TagsDiffer(tags, file.Tags))
                            {
                                Identification.ClearIdentificationLookupState(lt);
                                lt.EffectiveComputeVersion = null;
                            }
                        }
                    }
                    _library.Database.PutTags(lt.TrackId, file.Tags);
                    _library.UpdateTrack(lt);
                }

                // Auxiliary files use the same two-step lookup as audio files, with no tag or
                // identification handling.
                foreach (var file in helper.AuxFiles)
                {
                    MusicDb.LocalAuxFile laf;
                    FileKeyData fkd;

                    if (!_library.Database.TryGetValue(backend.UniqueId, file.Key, out fkd))
                    {
                        Log.WriteError("[music/storage] failed to load fkdata for {0} from {1}", file.Key, backend.DisplayName);
                        continue;
                    }
                    if (!_library.Database.TryGetValue(TinySooid.Get(fkd.ObjectId), out laf, true))
                    {
                        Log.WriteError("[music/storage] failed to load localauxfile for {0} from {1}", file.Key, backend.DisplayName);
                        continue;
                    }

                    laf = MusicStorageUtils.UpdateLocalAuxFile(helper, file, laf);
                    _library.UpdateAuxFile(laf);
                }
            });
        }

        /// <summary>
        /// A second load with the same UniqueId is ignored, so a repeated add for one id does not
        /// create a second wrapper.
        /// </summary>
        void _LoadStorageBackend(IStorageBackend ibackend)
        {
            Eldelin.Debug.WriteInfo("[music/storage] Loading storage backend {0}", ibackend.DisplayName);
            if (_backends.Any(x => x.UniqueId == ibackend.UniqueId))
            {
                Eldelin.Debug.WriteInfo("[music/storage] Backend {0} already exist, aborting", ibackend.DisplayName);
                return;
            }

            // The backend counts as online from here, before its wrapper exists; the sequence bump
            // lets readers notice the change.
            _live_storage_backend_ids.Add(ibackend.UniqueId);
            _live_set_seq++;

            // Derived again on every load, so a changed or cleared PathPrefixKey replaces any
            // earlier entry.
            if (!String.IsNullOrWhiteSpace(ibackend.PathPrefixKey))
                _pathprefix[ibackend.UniqueId] = KeyNameHelper.DefaultSortKey(ibackend.PathPrefixKey, true).TrimEnd('/');
            else
                _pathprefix.Remove(ibackend.UniqueId);

            var backend = new MusicStorageBackend(this, _state, ibackend, _images, _library);
            backend.WorkAdded += ev_workadded;
            _round_robin.Enqueue(backend);
            _backends.Add(backend);
            // The new backend sits at the back of the queue, so backends queued earlier are
            // offered work first.
            _SpinQueue();
        }

        /// <summary>
        /// Returns null for a backend with no prefix or an unknown id.
        /// </summary>
        public string GetPathPrefix(Guid storagebackendid)
        {
            string pathsortkey;
            _pathprefix.TryGetValue(storagebackendid, out pathsortkey);
            return pathsortkey;
        }

        /// <summary>
        /// Does nothing when no loaded backend has that id.
        /// </summary>
        public void FakeDelete(Guid storagebackendid, IEnumerable<Sooid> filekeys)
        {
            var backend = _backends.FirstOrDefault(x => x.UniqueId == storagebackendid);
            if (backend == null)
            {
                return;
            }
            backend.FakeDelete(filekeys);
        }

        void ev_workadded(MusicStorageBackend backend)
        {
            _SpinQueue();
        }

        /// <summary>
        /// Unknown ids are ignored. The wrapper is taken out of the id set, the list and the queue
        /// and disposed before the spin, so it is never offered work again.
        /// </summary>
        void _UnloadStorageBackend(IStorageBackend ibackend)
        {
            Eldelin.Debug.WriteInfo("[music/storage] Unloading storage backend {0}", ibackend.DisplayName);
            var backend = _backends.FirstOrDefault(x => x.UniqueId == ibackend.UniqueId);
            if (backend == null)
                return;

            _live_storage_backend_ids.Remove(backend.UniqueId);
            _live_set_seq++;

            backend.WorkAdded -= ev_workadded;
            _backends.Remove(backend);
            backend.Dispose();
            // Queue has no remove operation, so it is rebuilt from the other entries, keeping
            // their rotation order.
            var queue = _round_robin.Where(x => x != backend).ToArray();
            _round_robin.Clear();
            foreach (var b in queue)
            {
                _round_robin.Enqueue(b);
            }
            // If the removed backend was the busy one, clearing _current lets the spin below hand
            // work to another backend instead of waiting for a callback.
            if (_current == backend)
                _current = null;

            _SpinQueue();

        }
    }
}
