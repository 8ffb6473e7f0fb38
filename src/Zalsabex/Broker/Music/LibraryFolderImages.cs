using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Audio;
using Zalsabex; // RetryBudget, CallingThreadWatchdog, MetadataBatchGate
using Zalsabex.Storage; // StorageManagerStorageBackendDelegate

using AuxFileImageType = Eldelin.Broker.Music.AuxFileImageType;
using AuxFileType = MusicDb.AuxFileType;
using LocalAlbum = MusicDb.LocalAlbum;
using LocalAuxFile = MusicDb.LocalAuxFile;

namespace Zalsabex.Broker.Music {
    /// <summary>
    /// Picks and imports each album's folder image: the largest roughly square
    /// front cover, else the largest other front cover (any image counts when
    /// the album has just one). Also imports the album's pending disc covers.
    /// </summary>
    public class LibraryFolderImages : IDisposable {
        readonly State _state;

        readonly Library _library;
        bool _isdisposed;
        DateTime _starttime;

        readonly HashSet<LibraryAlbum> _workq = new HashSet<LibraryAlbum>();

        bool _dirty;

        /// <summary>
        /// Per-album retry budget, consumed each time the watchdog abandons
        /// the album's pass.
        /// </summary>
        readonly RetryBudget<LibraryAlbum> _attempts =
            new RetryBudget<LibraryAlbum>(MaxImportAttempts);

        /// <summary>
        /// Disc covers that failed to import, by aux file id, so the pending
        /// probe stops flagging them and <see cref="_SpinQueue"/> doesn't
        /// busy-loop on albums that can't currently be imported.
        /// </summary>
        readonly HashSet<long> _faileddisccovers = new HashSet<long>();

        const int BatchWatchdogDelay = 5 * 60 * 1000;

        const int MaxImportAttempts = 3;

        internal const long MaxFolderImageBytes = 16777216L;

        /// <summary>
        /// Disc covers that couldn't be imported because their backend is
        /// unavailable, parked by album until that backend is added again, at
        /// which point they're re-queued.
        /// </summary>
        readonly Dictionary<Guid, HashSet<LibraryAlbum>> _offlinedisccovers =
            new Dictionary<Guid, HashSet<LibraryAlbum>>();

        /// <summary>
        /// Denominator = albums queued (charged when added to <see cref="_workq"/>,
        /// refunded when dropped ungracefully); numerator = albums whose folder-image selection finished,
        /// or that were given up on. Deleted albums are refunded rather than credited, so the
        /// counter can't fake "done" for a catalog that shrank after queueing.
        /// </summary>
        readonly ProgressPair _progress = new ProgressPair();
        readonly CallingThread _cx;

        readonly MetadataBatchGate _gate;

        /// <summary>
        /// The disc cover currently being imported, by aux file id, so the
        /// watchdog can write it off alongside the album whose pass stalled.
        /// </summary>
        long? _inflightdisccover;

        /// <summary>
        /// Bound on disc covers imported per pass.
        /// </summary>
        const int MaxDiscCoversPerPass = 4;

        public LibraryFolderImages(State state, Library library) {
            _state = state;
            _library = library;
            _cx = CallingThread.Current;
            _gate = new MetadataBatchGate(BatchWatchdogDelay, new CallingThreadWatchdog(_cx));

            _state.Storage.StorageBackendAdded += _OnStorageBackendAdded;

            // Holds off _SpinQueue for ten seconds by default; the one-shot timer below moves the
            // start up to about one second after construction.
            _starttime =  DateTime.Now + TimeSpan.FromSeconds(10);

            // Marks the queue dirty and spins once, so albums queued before the timer fires are
            // picked up without waiting for the next EndMutation.
            _cx.AddOneShotTimer(1000, delegate {
                _starttime = DateTime.Now;
                _dirty = true;
                _SpinQueue();
            });
        }

        public void Dispose() {
            _isdisposed = true;
            _state.Storage.StorageBackendAdded -= _OnStorageBackendAdded;
            _gate.Dispose();
            _attempts.Clear();
            _offlinedisccovers.Clear();
        }

        void _OnStorageBackendAdded(IStorageBackend backend) {
            var id = backend.UniqueId;
            _cx.Post(delegate {
                HashSet<LibraryAlbum> parked;
                // Remove takes the parked set out of the map, so each backend's albums are
                // re-queued once per add, and the pending probe starts flagging their disc covers
                // again.
                if (_isdisposed || !_offlinedisccovers.Remove(id, out parked))
                    return;

                foreach (var album in parked)
                    AddAlbum(null, album);
                _SpinQueue();
            });
        }

        /// <summary>
        /// Image import is format-agnostic.
        /// </summary>
        public static bool SupportsFormat(LibraryAlbum album) {
            return true;
        }

        public void AddAlbum(LibraryMutationEnv env, LibraryAlbum album) {
            if (_isdisposed)
                return;
            // HashSet.Add returns false for an album that's already queued, so a duplicate add
            // never charges progress twice.
            if (_workq.Add(album))
                _progress.Charge();
            _dirty = true;
        }

        public void SetAlbumQueued(LibraryMutationEnv env, LibraryAlbum album, bool queued) {
            if (queued)
                AddAlbum(env, album);
            else
                RemoveAlbum(env, album);
        }

        public void RemoveAlbum(LibraryMutationEnv env, LibraryAlbum album) {
            if (_isdisposed)
                return;

            RemoveQueuedAlbum(album);
        }

        void RemoveQueuedAlbum(LibraryAlbum album)
        {
            // Only an album still in the queue is refunded; one already taken by _SpinQueue for an
            // in-flight pass is left to that pass's completion or to the watchdog.
            if (_workq.Remove(album)) {
                _progress.Refund();
                _attempts.Forget(album);
                // Refund lowers the denominator and Settle reports the pair, so removing a queued
                // album never leaves the counter short of done.
                _progress.Settle();
                _dirty = true;
            }
        }

        public void EndMutation() {
            if (_isdisposed)
                return;

            if (_dirty) {
                _dirty = false;
                _SpinQueue();
            }
        }

        bool _CanProceed {
            get {
                return true;
            }
        }

        void _SpinQueue() {
            if (_isdisposed)
                return;

            if (!_CanProceed)
                return;

            if (_workq.Count == 0)
                return;

            if (DateTime.Now < _starttime)
                return;

            if (_gate.Busy)
                return;

            LibraryAlbum album = null;

            // Skip past stale entries instead of parking on albums that can
            // never import. A dead entry is removed here so its charge is
            // refunded and settled.
            while (_workq.Count > 0) {
                // First() on a HashSet picks an arbitrary album, not the oldest; the order of work
                // isn't defined.
                var candidate = _workq.First();
                if (candidate.HasReferences) {
                    album = candidate;
                    break;
                }
                Eldelin.Debug.WriteTrace("[music/folderimages] dropping a stale queue entry for {0}", candidate);
                RemoveQueuedAlbum(candidate);
            }

            if (album == null)
                return;

            // The album leaves the queue before its pass starts, so an AddAlbum during the pass
            // queues it again for another pass rather than being absorbed.
            _workq.Remove(album);

            // The token ties every callback below to this pass; once the gate completes or the
            // watchdog abandons it, IsLive turns false and late callbacks are dropped as stale.
            var token = _gate.Begin(delegate { _AbandonAlbum(album); });

            // The folder image is chosen first and the disc covers imported after it; completion
            // is handled only when both chains have called back.
            _ImportBestFolderImage(album, token, delegate {
                _ImportDiscFolderCovers(album, token, delegate {
                // A pass the watchdog already abandoned fails TryComplete, so it's neither
                // credited nor has its retry budget reset a second time.
                if (!_gate.TryComplete(token)) {
                    Eldelin.Debug.WriteWarning("[music/folderimages] ignoring a stale completion for {0}", album);
                    return;
                }

                if (_isdisposed)
                    return;

                _attempts.Forget(album);
                _progress.Credit();
                _progress.Settle();

                // Posted rather than called directly, so the next album starts after this callback
                // chain unwinds instead of nesting deeper on the stack.
                _cx.Post(delegate {
                    _SpinQueue();
                });
                });
            });
        }

        void _AbandonAlbum(LibraryAlbum album) {
            if (_isdisposed)
                return;

            Eldelin.Debug.WriteWarning("[music/folderimages] watchdog: no completion for {0} within {1}ms; returning it to the queue", album, BatchWatchdogDelay);
            // The disc cover that was in flight when the pass stalled is marked failed, so the
            // next pass skips it instead of stalling on it again.
            if (_inflightdisccover is long inflight) {
                _faileddisccovers.Add(inflight);
                _inflightdisccover = null;
            }

            // Each abandoned pass consumes a round; once none is left the
            // album is given up on and its slot credited.
            if (!_attempts.TryConsume(album)) {
                // With the budget spent the album isn't queued again; crediting its slot lets
                // progress reach done. With MaxImportAttempts at 3, the album gets up to three
                // abandoned passes before this point.
                Eldelin.Debug.WriteWarning("[music/folderimages] giving up on {0} after {1} attempts; crediting its slot so the queue can drain", album, MaxImportAttempts);
                _progress.Credit();
                _progress.Settle();
                _cx.Post(delegate { _SpinQueue(); });
                return;
            }

            // If the album was queued again during the stalled pass it's already charged, so this
            // refund cancels the charge that re-adding would imply.
            if (!_workq.Add(album))
                _progress.Refund();

            _cx.Post(delegate { _SpinQueue(); });
        }

        public bool NeedsBetterFolderImage(LibraryAlbum album) {
            if (album.DiscFolderCovers.Any(_IsPendingDiscCover))
                return true;

            var auxfile = GetBestFolderImage(album);
            // With no candidate image, the album still needs a pass only if it has a folder image
            // that should be cleared.
            if (auxfile == null)
                return album.FolderImage != null;

            // The selected aux file has no resolved image id yet, so import it.
            if (auxfile.ImageProperties.Value.ImageId == null)
                return true;

            if (album.FolderImage == null)
                return true;
            if (album.FolderImage.ImageId != auxfile.ImageProperties.Value.ImageId.Value)
                return true;

            return false;
        }

        bool _IsPendingDiscCover(LibraryAuxFile af) {
            var props = af.ImageProperties.Value;
            // _faileddisccovers and _offlinedisccovers both clear the probe, so
            // an album whose covers are all unimportable for those reasons has
            // nothing left to queue for and can't busy-loop.
            return props.ImageId == null
                && !_faileddisccovers.Contains(af.AuxFileId)
                && !_offlinedisccovers.ContainsKey(af.LocationId);
        }

        internal static bool IsRoughlySquare(int width, int height) {
            // Relative difference against width, under 15%. For example 1000x900 gives 0.10 and is
            // square, while 1000x1200 gives 0.20 and isn't. A width of zero or less is never
            // square, which also avoids dividing by zero.
            return width > 0 &&
                Math.Abs((double)width - (double)height) / ((double)width) < 0.15;
        }

        LibraryAuxFile GetBestFolderImage(LibraryAlbum album) {
            // Counted before the size filter, so one small image next to an oversized one doesn't
            // count as the album's only image.
            var imagecount = album.AuxFiles.Where(x => x.Type == AuxFileType.Image).ToList().Count;
            var images = album.AuxFiles
                .Where(x => x.Type == AuxFileType.Image)
                .Where(x => x.FileSize <= MaxFolderImageBytes)
                .Select(x => new FolderImageCandidate<LibraryAuxFile>
                    (
                        Item:            x,
                        FrontCover:      x.ImageProperties!.Value.Type == AuxFileImageType.FrontCover,
                        Width:           x.ImageProperties!.Value.Width,
                        Height:          x.ImageProperties!.Value.Height,
                        InDiscOwnFolder: album.IsInDiscOwnFolder(x)
                    ))
                .ToList();

            return _PickFolderImage(imagecount, images);
        }

        internal static T _PickFolderImage<T>(int imagecount, IReadOnlyList<FolderImageCandidate<T>> images) where T : class {
            var preferred = images
                .Where(x => !x.InDiscOwnFolder)
                .ToList();
            // Images outside per-disc folders win only when one of them is a front cover;
            // otherwise every image is eligible, disc-folder ones included.
            var eligible = preferred.Any(x => x.FrontCover)
                ? preferred
                : images;

            FolderImageCandidate<T>? bestsquare = null;
            FolderImageCandidate<T>? bestportrait = null;

            foreach (var it in eligible) {
                // Non-front-cover images count only when the album has at most one image.
                if (it.FrontCover || imagecount <= 1) {
                    // Area is computed in long so large dimensions can't overflow int. On equal
                    // areas the first candidate seen is kept.
                    var area = (long)it.Width * (long)it.Height;
                    if (IsRoughlySquare(it.Width, it.Height)) {
                        if (bestsquare == null ||
                            area > ((long)bestsquare.Value.Width * (long)bestsquare.Value.Height))
                            bestsquare = it;
                    } else {
                        if (bestportrait == null ||
                            area > ((long)bestportrait.Value.Width * (long)bestportrait.Value.Height))
                            bestportrait = it;
                    }
                }
            }

            // A square cover beats any non-square one, whatever the sizes.
            var chosen = bestsquare ?? bestportrait;
            return chosen == null ? null : chosen.Value.Item;
        }

        internal readonly record struct FolderImageCandidate<T>(
            T Item,
            bool FrontCover,
            int Width,
            int Height,
            bool InDiscOwnFolder);

        enum AuxImageImport {
            Imported,
            Unavailable,
            Failed,
            Stale,
        }

        /// <summary>
        /// Reports the outcome to the continuation: unavailable and failed
        /// both come back with no image id, but only failed marks the cover as
        /// failed. <see cref="AuxImageImport.Stale"/> is a superseded batch's
        /// work landing late.
        /// </summary>
        void _ImportAuxImage(LibraryAuxFile auxfile, long token, Action<AuxImageImport, long?> done) {
            bool posted = false;
            bool handed = false;

            // Guarantees done runs at most once, even when an exception follows an outcome that
            // was already reported.
            void post_done(AuxImageImport outcome, long? imageid = default) {
                if (posted)
                    return;

                posted = true;
                done(outcome, imageid);
            }

            try {
                if (!_gate.IsLive(token)) {
                    post_done(AuxImageImport.Stale);
                    return;
                }

                var backend = _state.Storage.GetStorageBackendById(auxfile.LocationId);
                if (backend == null) {
                    post_done(AuxImageImport.Unavailable);
                    return;
                }

                // This callback isn't guaranteed to fire; the batch watchdog
                // backstops that case.
                ImportUtils.LoadImageData(
                    backend,
                    TinySooid.Get(auxfile.FileKey),
                    bb => {
                        bool loadhandled = false;
                        try {
                            if (!_gate.IsLive(token)) {
                                post_done(AuxImageImport.Stale);
                                return;
                            }

                            if (bb == null) {
                                Eldelin.Debug.WriteWarning("[music/folderimages] couldn't load image data for {0}", auxfile.RelativePath);
                                post_done(AuxImageImport.Failed);
                                return;
                            }

                            _state.Images.AddImage(
                                bb,
                                new ResultCallback<Image>(
                                    delegate(Result<Image> result) {
                                        bool addhandled = false;
                                        try {
                                            if (!_gate.IsLive(token)) {
                                                post_done(AuxImageImport.Stale);
                                                return;
                                            }

                                            if (!result.IsSuccess) {
                                                Eldelin.Debug.WriteWarning("[music/folderimages] couldn't import {0}: {1}", auxfile.RelativePath, result);
                                                post_done(AuxImageImport.Failed);
                                                return;
                                            }

                                            LocalAuxFile localaux;
                                            if (!_library.Database.TryGetValue(TinySooid.Get(auxfile.AuxFileId), out localaux, true)) {
                                                Eldelin.Debug.WriteWarning("[music/folderimages] no auxfile for {0} ({1})", auxfile.AuxFileId, TinySooid.Get(auxfile.AuxFileId));
                                                post_done(AuxImageImport.Failed);
                                                return;
                                            }

                                            // The database entry is cloned before it's changed, so
                                            // the stored object is altered only through
                                            // UpdateAuxFile.
                                            localaux = (LocalAuxFile)localaux.Clone();
                                            localaux.ImageProperties!.ImageId = result.Value.ImageId;
                                            _library.UpdateAuxFile(localaux);

                                            post_done(AuxImageImport.Imported, result.Value.ImageId);
                                            addhandled = true;
                                        } catch (Exception ex) {
                                            Eldelin.Debug.WriteError("[music/folderimages] addimage callback failed for {0}: {1}", auxfile.RelativePath, ex);
                                        } finally {
                                            // Any exit without an explicit outcome, including an
                                            // exception, reports Failed, so the caller always gets
                                            // one outcome.
                                            if (!addhandled)
                                                post_done(AuxImageImport.Failed);
                                        }
                                    }
                                )
                            );

                            loadhandled = true;
                        } catch (Exception ex) {
                            Eldelin.Debug.WriteError("[music/folderimages] loadimagedata callback failed for {0}: {1}", auxfile.RelativePath, ex);
                        } finally {
                            if (!loadhandled)
                                post_done(AuxImageImport.Failed);
                        }
                    });
                handed = true;
            } catch (Exception ex) {
                Eldelin.Debug.WriteError("[music/folderimages] image import failed for {0}: {1}", auxfile.RelativePath, ex);
            } finally {
                // post_done ignores a second call, so an outcome already
                // reported above isn't reported twice.
                if (!handed && !posted)
                    post_done(AuxImageImport.Failed);
            }
        }

        /// <summary>
        /// Imports the album's pending disc covers one after another, at most
        /// <see cref="MaxDiscCoversPerPass"/> per pass. A cover is skipped once
        /// it has an image id, has failed (so an unreadable cover can't
        /// busy-loop the queue), or lives on a backend that's unavailable —
        /// those are parked by album until that backend is added again.
        /// </summary>
        void _ImportDiscFolderCovers(LibraryAlbum album, long token, Action cb_done) {
            bool posted = false;
            // Every step must still fire cb_done, or the album's work-queue
            // slot never comes back and only the watchdog frees it.
            Action post_done = delegate {
                if (posted)
                    return;

                posted = true;
                cb_done();
            };

            // The pending list is taken once, at the start of the pass; covers beyond the first
            // four wait for a later pass.
            var todo = album.DiscFolderCovers
                .Where(_IsPendingDiscCover)
                .Take(MaxDiscCoversPerPass)
                .ToList();
            int imported = 0;

            void next(int i) {
                bool handed = false;
                try {
                    // Once the batch isn't live the chain stops without calling cb_done; the
                    // abandoned pass is owned by the watchdog or a stale completion.
                    if (!_gate.IsLive(token))
                        return;

                    if (i >= todo.Count) {
                        LocalAlbum localalbum;
                        // The album is rewritten only if at least one disc cover was imported in
                        // this pass, so an unchanged album isn't rewritten.
                        if (imported > 0 && _library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out localalbum, true))
                            _library.UpdateAlbum((LocalAlbum)localalbum.Clone(), null, null);

                        return;
                    }

                    var auxfile = todo[i];
                    // Recorded before the import starts, so the watchdog can write off this cover
                    // if the import never calls back.
                    _inflightdisccover = auxfile.AuxFileId;
                    _ImportAuxImage(auxfile, token, delegate(AuxImageImport outcome, long? _) {
                        bool counted = false;
                        try {
                            if (!_gate.IsLive(token))
                                return;

                            // Cleared only when the callback arrives while the batch is live, so a
                            // stale callback can't clear the marker of a newer pass.
                            _inflightdisccover = null;

                            switch (outcome) {
                                case AuxImageImport.Imported:
                                    imported++;
                                    break;

                                case AuxImageImport.Failed:
                                    _faileddisccovers.Add(auxfile.AuxFileId);
                                    break;

                                // The backend isn't available right now, which
                                // says nothing about the cover's own health.
                                // Park the album instead of marking the cover
                                // failed, so it's tried again when the backend
                                // is added.
                                case AuxImageImport.Unavailable: {
                                    HashSet<LibraryAlbum> parked;
                                    if (!_offlinedisccovers.TryGetValue(auxfile.LocationId, out parked))
                                        _offlinedisccovers[auxfile.LocationId] = parked = new HashSet<LibraryAlbum>();
                                    parked.Add(album);
                                    break;
                                }
                            }

                            counted = true;
                            next(i + 1);
                        } finally {
                            // If next throws, or the batch stopped being live, the chain still
                            // ends by reporting done.
                            if (!counted)
                                post_done();
                        }
                    });
                    handed = true;
                } catch (Exception ex) {
                    Eldelin.Debug.WriteError("[music/folderimages] disc cover import failed for {0}: {1}", album, ex);
                } finally {
                    if (!handed)
                        post_done();
                }
            }

            next(0);
        }

        void _ImportBestFolderImage(LibraryAlbum album, long token, Action cb_done) {
            bool posted = false;
            bool handed = false;

            void post_done() {
                if (posted)
                    return;

                posted = true;
                cb_done();
            }

            void set_image_id_and_finish(long? imageid) {
                try {
                    if (!_gate.IsLive(token)) {
                        Eldelin.Debug.WriteWarning("[music/folderimages] a folder image landed for {0} after its batch stopped being live; not writing it", album);
                        return;
                    }

                    // TryGetValue rather than the indexer: an album deleted
                    // since it was queued is simply skipped.
                    LocalAlbum localalbum;
                    if (!_library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out localalbum, true))
                        return;

                    Eldelin.Debug.WriteTrace("[music/folderimages] set best folderimage for {0} to {1}", album, imageid);
                    localalbum = (LocalAlbum)localalbum.Clone();
                    localalbum.BestFolderImageId = imageid;
                    _library.UpdateAlbum(localalbum, null, null);
                } finally {
                    post_done();
                }
            }

            try {
                var auxfile = GetBestFolderImage(album);
                if (auxfile == null) {
                    // With no candidate, BestFolderImageId is written as null, which clears any
                    // previous choice.
                    set_image_id_and_finish(null);
                    handed = true;
                    return;
                }

                if (auxfile.ImageProperties.Value.ImageId == null) {
                    _ImportAuxImage(auxfile, token, delegate(AuxImageImport outcome, long? imageid) {
                        try {
                            // For a failed, unavailable or stale import the folder image isn't
                            // written, so the album's previous best image id stays as it was.
                            if (_gate.IsLive(token) &&
                                outcome == AuxImageImport.Imported)
                                set_image_id_and_finish(imageid);
                        } finally {
                            post_done();
                        }
                    });
                    handed = true;
                } else {
                    // The image is already imported; its id is written without loading the file
                    // again.
                    set_image_id_and_finish(auxfile.ImageProperties.Value.ImageId.Value);
                }
            } catch (Exception ex) {
                Eldelin.Debug.WriteError("[music/folderimages] import failed for {0}: {1}", album, ex);
            } finally {
                if (!handed)
                    post_done();
            }
        }
    }
}
