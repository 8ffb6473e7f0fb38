/*
 * Serves a read-only storage backend from an in-memory collection dump rather than from disk. The
 * constructor indexes by file key the dump's tracks whose backend id matches this one, and reads
 * command-line options for tag logging, batch size and batch sleep. BeginChangeDetection compares
 * those tracks with the caller's existing files on a thread-pool thread, posting batches of added
 * files and then one set of removed keys back through the captured calling-thread context. The
 * lookup methods read the same dictionary synchronously, and _GetMediaFile converts a dump track
 * into a MediaFile. Deleting and forced scans are not supported.
 */
using Base;
using Zalsabex.Broker;
using Zalsabex;
using Zalsabex.Storage;
using Eldelin;
using Eldelin.Msg.Music;
using Eldelin.Msg.Music.Dump;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zalsabex.Storage
{
    public class DumpStorage : IStorageBackend, IDisposable
    {
        /// <summary>
        /// A dump type with no mapping makes _Convert throw InvalidOperationException, and a
        /// non-numeric batch option makes Convert.ToInt32 throw FormatException; either one fails
        /// construction.
        /// </summary>
        public DumpStorage(DumpStorageConfig config)
        {
            UniqueId = config.UniqueId;
            DisplayName = config.DisplayName;
            Type = _Convert(config.Type);

            // Null ignore lists from the config become empty lists, so callers can enumerate them
            // without null checks.
            IgnorePatterns = config.IgnorePatterns != null ? config.IgnorePatterns : new List<string>();
            IgnoreContains = config.IgnoreContains != null ? config.IgnoreContains : new List<string>();

            _tracks = new Dictionary<Sooid, Track>();

            foreach (var t in config.CollectionDump.Tracks)
            {
                if (t.StorageBackendId == UniqueId)
                {
                    // Tracks are keyed by file key, so a later track with the same key replaces an
                    // earlier one.
                    _tracks[t.MediaFile.FileKey] = t;
                }
            }

            // Any value enables tag logging in _GetMediaFile; only the option's presence is
            // tested.
            _dumptags = CommandLine.Get("dumptags") != null;

            if (CommandLine.Get("collectiondumpbatchsize") != null)
            {
                _batchsize = Convert.ToInt32(CommandLine.Get("collectiondumpbatchsize"));
            }

            if (CommandLine.Get("collectiondumpbatchsleep") != null)
            {
                _batchsleep = Convert.ToInt32(CommandLine.Get("collectiondumpbatchsleep"));
            }
        }

        public Guid UniqueId { get; private set; }
        public string DisplayName { get; private set; }
        public StorageBackendType Type { get; private set; }
        public List<string> IgnorePatterns { get; private set; }
        public List<string> IgnoreContains { get; private set; }

        public bool IsAvailable => true;
        public string ReasonForNotAvailable => null;
        public bool IsReadOnly => true;
        /// <summary>
        /// The empty accessors discard every handler, so this backend never raises availability
        /// changes.
        /// </summary>
        public event StorageBackendAvailabilityChangedDelegate AvailabilityChanged { add { } remove { } }
        public bool SupportsRealTimeWatching => true;
        public bool SupportsForceScan => false;
        public void ForceScan() { throw new NotSupportedException(); }
        string IStorageBackend.PathPrefixKey => "";

        /// <summary>
        /// Number of new tracks per cb_added call. It is compared with ==, so a value of 0 or less
        /// never completes a batch and every new track goes into the final batch instead.
        /// </summary>
        private int _batchsize = 100;

        /// <summary>
        /// Returns at once while the diff runs on the thread pool. With 250 new tracks and the
        /// default batch of 100, cb_added receives 100, 100 and then 50 files, followed by one
        /// cb_removed call if any keys are left over.
        /// </summary>
        public IEndChangeDetection BeginChangeDetection(IEnumerable<ExistingMediaFile> existing_files, StorageBackendMediaFilesAddedDelegate cb_added, StorageBackendMediaFilesRemovedDelegate cb_removed, StorageBackendMediaFilesModifiedDelegate cb_modified)
        {
            // Captured before queuing, so that every callback is posted to the thread that started
            // detection rather than running on the worker.
            var cx = CallingThread.Current;

            ThreadPool.QueueUserWorkItem(
                _ =>
                {
                    try
                    {
                        var forfilter = CommandLine.Get("collectiondumpfilter");
                        // For example, "rock, jazz,," becomes ["rock", "jazz"]: empty entries are
                        // dropped and each entry is trimmed. Without the option the array is null
                        // and every track passes.
                        var mustcontainfilter = forfilter != null ? forfilter.Split(_comma, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray() : null;

                        // Keys are removed from this set as matching tracks are found, so whatever
                        // is left at the end is reported as removed. A track that fails the filter
                        // is skipped before this check, so a key that only it matches stays in the
                        // set.
                        HashSet<Sooid> existing = new HashSet<Sooid>(existing_files.Select(f => f.Key));
                        List<Eldelin.Msg.Music.Dump.Track> needtoadd = new List<Eldelin.Msg.Music.Dump.Track>();

                        foreach (var tr in _tracks.Values)
                        {
                            if (!_DoesFilterPassTrack(mustcontainfilter, tr))
                            {
                                continue;
                            }

                            if (existing.Contains(tr.MediaFile.FileKey))
                            {
                                existing.Remove(tr.MediaFile.FileKey);
                            }
                            else
                            {
                                needtoadd.Add(tr);

                                if (needtoadd.Count == _batchsize)
                                {
                                    // Select is deferred over this list object, and the list is
                                    // replaced with a new one below instead of being cleared, so
                                    // later additions never change a batch that has already been
                                    // posted.
                                    LazyMediaFileGroup mfg = new LazyMediaFileGroup(new MediaFileGroup(needtoadd.Select(item => _GetMediaFile(item))));

                                    cx.Post(
                                        delegate
                                        {
                                            cb_added(this, mfg);
                                        }
                                    );

                                    needtoadd = new List<Eldelin.Msg.Music.Dump.Track>();

                                    // An optional pause between batches. The default of 0 skips
                                    // it.
                                    if (_batchsleep > 0)
                                    {
                                        Thread.Sleep(_batchsleep);
                                    }
                                }
                            }
                        }

                        // Sends the partial batch that is left when the track count is not a
                        // multiple of the batch size.
                        if (needtoadd.Count > 0)
                        {
                            LazyMediaFileGroup mfg = new LazyMediaFileGroup(new MediaFileGroup(needtoadd.Select(item => _GetMediaFile(item))));

                            cx.Post(
                                delegate
                                {
                                    cb_added(this, mfg);
                                }
                            );

                            needtoadd = new List<Eldelin.Msg.Music.Dump.Track>();
                        }

                        if (existing.Count > 0)
                        {
                            cx.Post(
                                delegate
                                {
                                    cb_removed(this, existing);
                                }
                            );
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure stops the diff, but batches already posted are still
                        // delivered, and cb_removed is not called.
                        Debug.WriteError("while loading collection dump: " + ex.ToString());
                    }
                }
            );

            // EndChangeDetection does nothing, because the worker has no state that could be
            // stopped.
            return new _EndChangeDetection();
        }

        /// <summary>
        /// Runs synchronously. A key missing from the dump throws KeyNotFoundException, which is
        /// logged and skipped, so the list can be shorter than the input while keeping the input
        /// order for the keys that were found.
        /// </summary>
        public void GetMediaFiles(IEnumerable<Sooid> filekeys, Base.Callback<IList<MediaFile>> cb_file)
        {
            var result = new List<MediaFile>();

            foreach (var key in filekeys)
            {
                try
                {
                    result.Add(_GetMediaFile(_tracks[key]));
                }
                catch (Exception ex)
                {
                    Debug.WriteError(ex.ToString());
                    continue;
                }
            }

            cb_file(result);
        }

        /// <summary>
        /// Display paths are the same as local paths for this backend.
        /// </summary>
        public void GetDisplayPathOrUrl(Sooid filekey, Base.Callback<string> cb_path)
        {
            GetLocalPath(filekey, cb_path);
        }

        public string GetDisplayPathOrUrlSync(Sooid filekey)
        {
            return GetLocalPathSync(filekey);
        }

        /// <summary>
        /// When the key is missing, the error is logged and cb_path receives null. An exception
        /// thrown by cb_path itself is caught in the same way, after which cb_path is called again
        /// with null.
        /// </summary>
        public void GetLocalPath(Sooid filekey, Base.Callback<string> cb_path)
        {
            try
            {
                cb_path(_tracks[filekey].MediaFile.UserVisiblePath);
            }
            catch (Exception ex)
            {
                Debug.WriteError(ex.ToString());
                cb_path.Invoke(null);
            }
        }

        /// <summary>
        /// Synchronous form of GetLocalPath; it returns null instead of throwing for an unknown
        /// key.
        /// </summary>
        public virtual string GetLocalPathSync(Sooid filekey)
        {
            try
            {
                return _tracks[filekey].MediaFile.UserVisiblePath;
            }
            catch (Exception ex)
            {
                Debug.WriteError(ex.ToString());
                return null;
            }
        }

        public bool IsScanningDisk => false;
        public int? ScannedFileCount => null;
        public event StorageBackendIsScanningDiskChangedDelegate IsScanningDiskChanged { add { } remove { } }

        /// <summary>
        /// No file can be deleted, so this always reports NotSupported with null data.
        /// </summary>
        public DeletePreviewStatus PreviewDelete(Sooid filekey, out IDictionary<string, string> data)
        {
            data = null;
            return DeletePreviewStatus.NotSupported;
        }

        /// <summary>
        /// An iterator that yields a single FailedNotSupported however many keys are passed, and
        /// only when it is enumerated.
        /// </summary>
        public IEnumerable<DeleteStatus> Delete(IEnumerable<Sooid> filekeys)
        {
            yield return DeleteStatus.FailedNotSupported;
        }

        public void Dispose()
        {
        }

        class _EndChangeDetection : IEndChangeDetection
        {
            public void EndChangeDetection()
            {
            }
        }

        /// <summary>
        /// A track passes if any normalized filter is a substring of any normalized tag value.
        /// These are all of the track's tags, including the imagefilekeys tags that _Convert later
        /// drops. A null or empty filter list lets every track through.
        /// </summary>
        private bool _DoesFilterPassTrack(string[] filters, Track track)
        {
            if (filters == null || filters.Length == 0)
            {
                return true;
            }

            foreach (var filter_orig in filters)
            {
                var filter = KeyNameHelper.DefaultFilterKey(filter_orig, false);

                foreach (var tag in track.MediaFile.Tags)
                {
                    if (KeyNameHelper.DefaultFilterKey(tag.Value, false).Contains(filter))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Public, because BeginChangeDetection and GetMediaFiles both use it for conversion.
        /// </summary>
        public MediaFile _GetMediaFile(Track tr)
        {
            var file = tr.MediaFile;

            Base.MultiDictionary<string, string> loosetags = _Convert(file.Tags);

            // Clears the signature on the stored dump track itself, so every later conversion of
            // the same track also sees null. Only signatures of exactly 20 bytes are kept.
            if (file.Signature != null && file.Signature.Length != 20)
            {
                file.Signature = null;
            }

            if (_dumptags)
            {
                // Logged at info level per file, with each tag value at trace level below it.
                Debug.WriteInfo("FILE: {0}", loosetags["originalpath"]);

                foreach ( var kvp in loosetags )
                {
                    foreach ( string t in kvp )
                    {
                        Debug.WriteTrace("  {0} :: {1}", kvp.Key, t );
                    }
                }
            }

            // When the dump has no clumping path, the user-visible path is used for both path
            // arguments.
            var path = file.ClumpingPath ?? file.UserVisiblePath;

            // The empty string and the two zeros are constant for every dump file. An unmapped
            // file type makes _Convert throw here, and GetMediaFiles then skips that key.
            return new MediaFile(
                file.FileKey,
                file.UserVisiblePath,
                path,
                String.Empty,
                0,
                0,
                file.Signature,
                file.Size,
                _Convert(file.Type),
                loosetags
                );
        }

        /// <summary>
        /// Maps each dump backend type to the enum member of the same name. An unmapped value is
        /// written to the console before InvalidOperationException is thrown.
        /// </summary>
        private Zalsabex.Storage.StorageBackendType _Convert(Eldelin.Msg.Music.Dump.StorageBackendType type)
        {
            switch (type)
            {
                case Eldelin.Msg.Music.Dump.StorageBackendType.Excluded:
                    return Zalsabex.Storage.StorageBackendType.Excluded;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Local:
                    return Zalsabex.Storage.StorageBackendType.Local;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Nas:
                    return Zalsabex.Storage.StorageBackendType.Nas;

                case Eldelin.Msg.Music.Dump.StorageBackendType.NtfsChangeJournal:
                    return Zalsabex.Storage.StorageBackendType.NtfsChangeJournal;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Upnp:
                    return Zalsabex.Storage.StorageBackendType.Upnp;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Airplay:
                    return Zalsabex.Storage.StorageBackendType.Airplay;

                case Eldelin.Msg.Music.Dump.StorageBackendType.WebService:
                    return Zalsabex.Storage.StorageBackendType.WebService;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Welratra:
                    return Zalsabex.Storage.StorageBackendType.Welratra;

                case Eldelin.Msg.Music.Dump.StorageBackendType.CloudDrive:
                    return Zalsabex.Storage.StorageBackendType.CloudDrive;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Spotify:
                    return Zalsabex.Storage.StorageBackendType.Spotify;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Qobuz:
                    return Zalsabex.Storage.StorageBackendType.Qobuz;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Volatile:
                    return Zalsabex.Storage.StorageBackendType.Volatile;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Lastfm:
                    return Zalsabex.Storage.StorageBackendType.Lastfm;

                case Eldelin.Msg.Music.Dump.StorageBackendType.Local2:
                    return Zalsabex.Storage.StorageBackendType.Local2;

                default:
                    Console.WriteLine(type.ToString());
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Most names carry over, but some are renamed, for example Mp3 to Audio_MP3 and Aif to
        /// Audio_Aiff. An unmapped value throws InvalidOperationException without any console
        /// output.
        /// </summary>
        private Zalsabex.Storage.MediaFileType _Convert(Eldelin.Msg.Music.Dump.MediaFileType type)
        {
            switch (type)
            {
                case Eldelin.Msg.Music.Dump.MediaFileType.Mov:
                    return Zalsabex.Storage.MediaFileType.Mov;

                case Eldelin.Msg.Music.Dump.MediaFileType.M4P:
                    return Zalsabex.Storage.MediaFileType.M4P;

                case Eldelin.Msg.Music.Dump.MediaFileType.M4A:
                    return Zalsabex.Storage.MediaFileType.M4A;

                case Eldelin.Msg.Music.Dump.MediaFileType.Mp4:
                    return Zalsabex.Storage.MediaFileType.Audio_MP4;

                case Eldelin.Msg.Music.Dump.MediaFileType.Mp3:
                    return Zalsabex.Storage.MediaFileType.Audio_MP3;

                case Eldelin.Msg.Music.Dump.MediaFileType.Flac:
                    return Zalsabex.Storage.MediaFileType.Audio_Flac;

                case Eldelin.Msg.Music.Dump.MediaFileType.Wav:
                    return Zalsabex.Storage.MediaFileType.Audio_Wav;

                case Eldelin.Msg.Music.Dump.MediaFileType.Aif:
                    return Zalsabex.Storage.MediaFileType.Audio_Aiff;

                case Eldelin.Msg.Music.Dump.MediaFileType.Alac:
                    return Zalsabex.Storage.MediaFileType.Alac;

                case Eldelin.Msg.Music.Dump.MediaFileType.AppleLossless:
                    return Zalsabex.Storage.MediaFileType.AppleLossless;

                case Eldelin.Msg.Music.Dump.MediaFileType.Ogg:
                    return Zalsabex.Storage.MediaFileType.Audio_Ogg;

                case Eldelin.Msg.Music.Dump.MediaFileType.Ape:
                    return Zalsabex.Storage.MediaFileType.Ape;

                case Eldelin.Msg.Music.Dump.MediaFileType.Vorbis:
                    return Zalsabex.Storage.MediaFileType.Vorbis;

                case Eldelin.Msg.Music.Dump.MediaFileType.Wma:
                    return Zalsabex.Storage.MediaFileType.Audio_Wma;

                case Eldelin.Msg.Music.Dump.MediaFileType.Shn:
                    return Zalsabex.Storage.MediaFileType.Shn;

                case Eldelin.Msg.Music.Dump.MediaFileType.Wv:
                    return Zalsabex.Storage.MediaFileType.Wv;

                case Eldelin.Msg.Music.Dump.MediaFileType.Tta:
                    return Zalsabex.Storage.MediaFileType.Tta;

                case Eldelin.Msg.Music.Dump.MediaFileType.Dsf:
                    return Zalsabex.Storage.MediaFileType.Audio_Dsf;

                default:
                    throw new InvalidOperationException();
            }
        }

        private Base.MultiDictionary<string, string> _Convert(IEnumerable<Eldelin.Msg.Music.Dump.Tag> tags)
        {
            Base.MultiDictionary<string, string> dict = new Base.MultiDictionary<string, string>();

            foreach (var nt in tags)
            {
                // Case-sensitive exact match, so only tags keyed exactly "imagefilekeys" are left
                // out of the MediaFile.
                if (nt.Key == "imagefilekeys")
                {
                    continue;
                }

                dict.Add(nt.Key, nt.Value);
            }

            return dict;
        }

        /// <summary>
        /// Filled only by the constructor, then read by the worker thread and by the lookup methods
        /// without any locking.
        /// </summary>
        private Dictionary<Sooid, Track> _tracks;
        private bool _dumptags;
        private int _batchsleep;

        /// <summary>
        /// Separator for the collectiondumpfilter option, split with empty entries removed.
        /// </summary>
        private static readonly char[] _comma = new char[] { ',' };
    }
}
