/*
 * Turns a library track id into a Phase-2 extraction result. Extract first takes a
 * Phase2TrackSnapshot from the track source, then resolves the snapshot's storage backend, then
 * asks that backend for a local path. Once a non-empty path arrives, a worker task reads the file
 * through IPhase2FileReader, and Phase2CensusAlbum.Stamp adds the album fields to any record.
 * Every outcome the extractor reaches, whether a record or a skip reason, is handed to the
 * caller's done callback through the injected post action. The public constructor binds that
 * action to the calling thread that is current when the extractor is built.
 */
using System;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Either a file record or a skip reason, never both. Callers test Record for null to tell
    /// success from skip, as Stamp does.
    /// </summary>
    internal readonly struct Phase2ExtractResult
    {
        public Zalsabex.Broker.Music.Phase2FileRecord Record { get; }

        public Zalsabex.Broker.Music.Phase2SkipReason? Skipped { get; }

        public Phase2ExtractResult(Zalsabex.Broker.Music.Phase2FileRecord record, Zalsabex.Broker.Music.Phase2SkipReason? skipped)
        {
            // Exactly one of the two must be set. A result carrying both or neither is a programming
            // error, not a third normal outcome.
            if ((record == null) == (skipped == null))
            {
                throw new ArgumentException("exactly one extraction result must be set");
            }
            Record = record;
            Skipped = skipped;
        }

        public static Zalsabex.Broker.Music.Phase2ExtractResult Success(Zalsabex.Broker.Music.Phase2FileRecord record)
        {
            return new Phase2ExtractResult(record, null);
        }

        public static Zalsabex.Broker.Music.Phase2ExtractResult Skip(Zalsabex.Broker.Music.Phase2SkipReason reason)
        {
            return new Phase2ExtractResult(null, reason);
        }
    }

    /// <summary>
    /// Catalog values are gathered once, before the path lookup. They are then carried unchanged
    /// into the worker-thread file read and the album stamp.
    /// </summary>
    internal readonly struct Phase2TrackSnapshot
    {
        public System.Guid StorageBackendId { get; }

        public long FileKey { get; }

        public long FileBytes { get; }

        public string Format { get; }

        public string Description { get; }

        public Zalsabex.Broker.Music.Phase2AlbumFields Album { get; }

        /// <summary>
        /// Overload without album context: Album defaults to Phase2AlbumFields.None.
        /// </summary>
        public Phase2TrackSnapshot(System.Guid storage_backend_id, long file_key, long file_bytes, string format, string description)
            : this(storage_backend_id, file_key, file_bytes, format, description, Phase2AlbumFields.None)
        {
        }

        public Phase2TrackSnapshot(System.Guid storage_backend_id, long file_key, long file_bytes, string format, string description, Zalsabex.Broker.Music.Phase2AlbumFields album)
        {
            StorageBackendId = storage_backend_id;
            FileKey = file_key;
            FileBytes = file_bytes;
            Format = format;
            Description = description;
            Album = album;
        }
    }

    /// <summary>
    /// Only this reader touches the file's bytes. Open and tag failures become skip reasons instead
    /// of exceptions, and a failed format read is tolerated.
    /// </summary>
    internal sealed class LibraryPhase2FileReader : Zalsabex.Broker.Music.IPhase2FileReader
    {
        // Open the file, read the format and tags, then close it before returning.
        public Zalsabex.Broker.Music.Phase2ExtractResult Read(string path, long fileBytes, string format, string trackdesc)
        {
            Zalsabex.Media.MediaFile file;
            // Opening is tried apart from the later steps. A non-success status, a null file or a
            // thrown exception all map to OpenFailed, and the file is never disposed here because
            // it was never obtained.
            try
            {
                var status = Zalsabex.Media.MediaFile.TryCreate(path, out file);
                if (status != Zalsabex.Media.Status.Success || file == null)
                {
                    Base.Log.WriteTrace("[phase2census] open failed for " + trackdesc + ": " + status.ToString());
                    return Phase2ExtractResult.Skip(Phase2SkipReason.OpenFailed);
                }
            }
            catch (Exception ex)
            {
                Base.Log.WriteException("[phase2census] opening " + trackdesc, ex);
                return Phase2ExtractResult.Skip(Phase2SkipReason.OpenFailed);
            }

            // This outer try also catches exceptions thrown while disposing the file at the end of
            // the using block. Those are reported as TagReadFailed, even if a record had already
            // been built.
            try
            {
                using (file)
                {
                    // Format is optional: on failure fileFormat stays null, which leaves
                    // SampleRate, BitsPerSample, Channels and DurationMs null in the record.
                    Zalsabex.Media.AudioFileInfo fileFormat = null;
                    try
                    {
                        if (Zalsabex.Media.ServiceManager.AudioExtractionService.GetFileFormat(path, file, out fileFormat) != Zalsabex.Media.Status.Success)
                        {
                            fileFormat = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Base.Log.WriteException("[phase2census] reading format for " + trackdesc, ex);
                        fileFormat = null;
                    }

                    Zalsabex.Media.Tags tags;
                    // Unlike the format, tags are required: a non-success status, null tags or an
                    // exception ends the read with TagReadFailed.
                    try
                    {
                        var tagStatus = Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(path, file, out tags);
                        if (tagStatus != Zalsabex.Media.Status.Success || tags == null)
                        {
                            Base.Log.WriteTrace("[phase2census] GetTags failed for " + trackdesc + ": " + tagStatus.ToString());
                            return Phase2ExtractResult.Skip(Phase2SkipReason.TagReadFailed);
                        }
                    }
                    catch (Exception ex)
                    {
                        Base.Log.WriteException("[phase2census] reading tags for " + trackdesc, ex);
                        return Phase2ExtractResult.Skip(Phase2SkipReason.TagReadFailed);
                    }

                    try
                    {
                        var signature = tags.FileSignature;
                        // A file signature is required for a record; without one the track is
                        // skipped, even if other signatures are present.
                        if (signature == null)
                        {
                            return Phase2ExtractResult.Skip(Phase2SkipReason.NoFileSignature);
                        }

                        // Duration is frames × 1000 / sample rate, truncated toward zero: 441000
                        // frames at 44100 Hz gives 10000 ms. The SampleRate > 0 check prevents
                        // division by zero, and a missing frame count leaves the duration null.
                        var durationMs = fileFormat != null && fileFormat.FrameCount != null && fileFormat.SampleRate > 0
                            ? (int)((fileFormat.FrameCount.Value * 1000.0) / (double)fileFormat.SampleRate)
                            : (int?)null;
                        // The album fields are left unset here; Stamp fills them afterwards from
                        // the snapshot.
                        return Phase2ExtractResult.Success(new Phase2FileRecord
                        {
                            FileSignature = signature,
                            FileBytes = fileBytes,
                            AudioSignature = tags.AudioSignature,
                            SignatureRegionBytes = tags.SignatureRegionLength,
                            PcmMd5 = tags.PcmMd5,
                            Format = format,
                            SampleRate = fileFormat?.SampleRate,
                            BitsPerSample = fileFormat?.BitsPerSample,
                            Channels = fileFormat?.Channels,
                            DurationMs = durationMs,
                            SignatureAlgorithmVersion = tags.SignatureAlgorithmVersion
                        });
                    }
                    catch (Exception ex)
                    {
                        Base.Log.WriteException("[phase2census] reading extracted values for " + trackdesc, ex);
                        return Phase2ExtractResult.Skip(Phase2SkipReason.TagReadFailed);
                    }
                }
            }
            catch (Exception ex)
            {
                Base.Log.WriteException("[phase2census] closing " + trackdesc, ex);
                return Phase2ExtractResult.Skip(Phase2SkipReason.TagReadFailed);
            }
        }
    }

    /// <summary>
    /// Adapts the Library to IPhase2TrackSource by looking up one track at a time.
    /// </summary>
    internal sealed class LibraryPhase2TrackSource : IPhase2TrackSource
    {
        private readonly Library _library;

        public LibraryPhase2TrackSource(Library library)
        {
            _library = library ?? throw new ArgumentNullException("library");
        }

        public bool TryGet(long trackId, out Phase2TrackSnapshot snapshot)
        {
            // GetTracks is given a single id, so at most the first match is used. No match returns
            // false, and Extract maps that to TrackGone.
            var track = System.Linq.Enumerable.FirstOrDefault(_library.GetTracks(new[] { trackId }));
            if (track == null)
            {
                snapshot = default;
                return false;
            }
            // A missing FileSize becomes 0 and a missing FileFormat becomes "unknown".
            // track.ToString() becomes the description used in log lines, and the album slice is
            // captured here, before any file access.
            snapshot = new Phase2TrackSnapshot(
                track.StorageBackendId,
                track.FileKey,
                ((Api.FolderItem)track).FileSize ?? 0,
                (track.FileFormat?.ToString()) ?? "unknown",
                track.ToString(),
                Phase2CensusAlbum.Capture(track));
            return true;
        }
    }

    /// <summary>
    /// Resolves backend ids through State.Storage and wraps each hit so the extractor sees only the
    /// GetLocalPath callback.
    /// </summary>
    internal sealed class StoragePhase2BackendSource : IPhase2BackendSource
    {
        private readonly State _state;

        public StoragePhase2BackendSource(State state)
        {
            _state = state ?? throw new ArgumentNullException("state");
        }

        public bool TryGet(System.Guid backendId, out IPhase2PathBackend backend)
        {
            var storageBackend = _state.Storage.GetStorageBackendById(backendId);
            // An unknown id yields a null backend and a false result.
            backend = storageBackend == null ? null : new StoragePhase2PathBackend(storageBackend);
            return backend != null;
        }

        private sealed class StoragePhase2PathBackend : IPhase2PathBackend
        {
            private readonly Zalsabex.Storage.IStorageBackend _backend;

            public StoragePhase2PathBackend(Zalsabex.Storage.IStorageBackend backend)
            {
                _backend = backend;
            }

            /// <summary>
            /// The long file key is converted with TinySooid.Get before the backend lookup.
            /// Whatever path the backend reports, including null, is passed straight to done.
            /// </summary>
            public void GetLocalPath(long fileKey, Action<string> done)
            {
                _backend.GetLocalPath(
                    TinySooid.Get(fileKey),
                    new Base.Callback<string>(path => { done(path); }));
            }
        }
    }

    /// <summary>
    /// Coordinates the steps: track, then backend, then path, then a background file read. Every
    /// result the extractor reaches goes back through _post.
    /// </summary>
    internal sealed class LibraryPhase2FileExtractor : IPhase2FileExtractor
    {
        private readonly IPhase2TrackSource _tracks;
        private readonly IPhase2BackendSource _backends;
        private readonly IPhase2FileReader _fileReader;
        // Marshals callback-completed work back to the caller.
        private readonly Action<Action> _post;

        /// <summary>
        /// Production wiring. Results are posted to the CallingThread current at construction, so
        /// the extractor must be created on the thread that should receive them.
        /// </summary>
        public LibraryPhase2FileExtractor(State state, Library library)
            : this(new LibraryPhase2TrackSource(library), new StoragePhase2BackendSource(state), new LibraryPhase2FileReader(), PostTo(Zalsabex.CallingThread.Current))
        {
        }

        /// <summary>
        /// Injection point. A null reader falls back to LibraryPhase2FileReader, while the other
        /// dependencies are required.
        /// </summary>
        internal LibraryPhase2FileExtractor(IPhase2TrackSource tracks, IPhase2BackendSource backends, IPhase2FileReader file_reader, Action<Action> post)
        {
            _fileReader = file_reader ?? new LibraryPhase2FileReader();
            _post = post ?? throw new ArgumentNullException("post");
            _tracks = tracks ?? throw new ArgumentNullException("tracks");
            _backends = backends ?? throw new ArgumentNullException("backends");
        }

        // Posts work to the given calling thread.
        private static Action<Action> PostTo(Zalsabex.CallingThread cx)
        {
            return work => cx.Post(work);
        }

        /// <summary>
        /// The track and backend lookups run synchronously on the caller's thread. Even their early
        /// skips are posted rather than invoked directly, so done always runs through _post.
        /// </summary>
        public void Extract(long trackId, Action<Phase2ExtractResult> done)
        {
            if (done == null) throw new ArgumentNullException("done");

            Phase2TrackSnapshot snapshot;
            try
            {
                // A missing track and a thrown lookup both become TrackGone.
                if (!_tracks.TryGet(trackId, out snapshot))
                {
                    _Post(done, Phase2ExtractResult.Skip(Phase2SkipReason.TrackGone));
                    return;
                }
            }
            catch (Exception ex)
            {
                Base.Log.WriteException("[phase2census] resolving track " + trackId.ToString(), ex);
                _Post(done, Phase2ExtractResult.Skip(Phase2SkipReason.TrackGone));
                return;
            }

            IPhase2PathBackend backend;
            try
            {
                // A null backend counts as NoBackend even if TryGet claimed success.
                if (!_backends.TryGet(snapshot.StorageBackendId, out backend) || backend == null)
                {
                    _Post(done, Phase2ExtractResult.Skip(Phase2SkipReason.NoBackend));
                    return;
                }
            }
            catch (Exception ex)
            {
                Base.Log.WriteException("[phase2census] resolving backend", ex);
                _Post(done, Phase2ExtractResult.Skip(Phase2SkipReason.NoBackend));
                return;
            }

            _ExtractOne(snapshot, backend, done);
        }

        /// <summary>
        /// Captures the result in a closure so the post action takes a plain Action.
        /// </summary>
        private void _Post(Action<Phase2ExtractResult> done, Phase2ExtractResult result)
        {
            _post(() => done(result));
        }

        /// <summary>
        /// Asynchronous tail of Extract. Completion may come from the path callback, the read
        /// continuation or the outer catch, possibly on different threads.
        /// </summary>
        private void _ExtractOne(Phase2TrackSnapshot snapshot, IPhase2PathBackend backend, Action<Phase2ExtractResult> cb_done)
        {
            // Ensures cb_done is posted at most once. For example, a backend might invoke the path
            // callback synchronously and then throw; the outer catch's NoLocalPath would then find
            // the flag already set and be dropped.
            int callbackPosted = 0;
            Action<Phase2ExtractResult> postDone = result =>
            {
                if (System.Threading.Interlocked.Exchange(ref callbackPosted, 1) != 0)
                {
                    return;
                }
                _post(() => cb_done(result));
            };

            try
            {
                // A backend that invokes the path callback more than once cannot start a second
                // read; repeat calls return at once.
                int pathCallbackHandled = 0;
                backend.GetLocalPath(snapshot.FileKey, path =>
                {
                    if (System.Threading.Interlocked.Exchange(ref pathCallbackHandled, 1) != 0)
                    {
                        return;
                    }
                    // A null or empty path is reported as NoLocalPath without scheduling any work.
                    if (string.IsNullOrEmpty(path))
                    {
                        postDone(Phase2ExtractResult.Skip(Phase2SkipReason.NoLocalPath));
                        return;
                    }
                    // File reads can block; run them on worker threads and post the result back.
                    try
                    {
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            try
                            {
                                // The read and the stamp run together on the worker thread. A skip
                                // result passes through Stamp unchanged.
                                return Phase2CensusAlbum.Stamp(_fileReader.Read(path, snapshot.FileBytes, snapshot.Format, snapshot.Description), snapshot.Album);
                            }
                            catch (Exception ex)
                            {
                                Base.Log.WriteException("[phase2census] extracting " + snapshot.Description, ex);
                                return Phase2ExtractResult.Skip(Phase2SkipReason.OpenFailed);
                            }
                        }).ContinueWith(t =>
                        {
                            // Because the task body catches its own exceptions, faults are
                            // unlikely here. Any fault or cancellation is still mapped to
                            // OpenFailed so that a result is always produced.
                            var result = t.IsCanceled || t.IsFaulted ? Phase2ExtractResult.Skip(Phase2SkipReason.OpenFailed) : t.Result;
                            postDone(result);
                        });
                    }
                    catch (Exception ex)
                    {
                        Base.Log.WriteException("[phase2census] scheduling " + snapshot.Description, ex);
                        postDone(Phase2ExtractResult.Skip(Phase2SkipReason.OpenFailed));
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown by GetLocalPath itself are reported as NoLocalPath, subject to
                // the once-only guard.
                Base.Log.WriteException("[phase2census] resolving local path", ex);
                postDone(Phase2ExtractResult.Skip(Phase2SkipReason.NoLocalPath));
            }
        }
    }
}
