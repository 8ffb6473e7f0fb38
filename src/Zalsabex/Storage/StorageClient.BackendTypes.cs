/*
 * Tracks files on disk and defines the contracts that storage backends implement. FileNode holds a
 * path, stat times, a sequence number and a content signature; it reads times from disk and
 * derives the signature from extracted tags for audio files or from a file signature reader for
 * other files. Each update pings the owning FileSystemCache, if any, to reset its unload
 * countdown. The backend interfaces start change detection with add, remove and modify callbacks,
 * offer lookups in both callback and synchronous forms, and let mutable backends make changes
 * through a transaction that ends in Commit. Enums and delegates supply file types, backend kinds,
 * delete outcomes, scan triggers and event signatures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Base;
using Base.IO;
using Meltelio;
using Zalsabex.Media;
using Status = Zalsabex.Media.Status;

namespace Zalsabex.Storage
{
    public class FileNode
    {
        readonly FileSystemCache _owner;
        /// <summary>
        /// Can stay null even after computing, when no signature could be read; _computed_sig
        /// records whether an UpdateSignature overload has run.
        /// </summary>
        byte[] _sig;
        bool _computed_sig;

        public int Seq;
        /// <summary>
        /// Set by UpdateSignature() when tag extraction fails or throws; nothing in this class
        /// clears it again.
        /// </summary>
        public bool IsUnreadable;

        public string Path { get; private set; }
        public long CreationTime { get; set; }
        public long ModificationTime { get; set; }

        public byte[] Signature
        {
            get
            {
                // Guards against reading a signature that was never derived; Signature_NoLoad
                // gives the raw value without this check.
                if (!_computed_sig)
                    throw new InvalidOperationException("signature hasn't been computed yet");
                return _sig;
            }
        }

        public byte[] Signature_NoLoad
        {
            get { return _sig; }
        }

        /// <summary>
        /// With no owner there is no countdown to reset, and stat times are read from disk at once
        /// instead of being passed in.
        /// </summary>
        public FileNode(string path)
            : this(null, path, 0, 0, null, 0)
        {
            this.UpdateStatTimes();
        }

        public FileNode(FileSystemCache owner, string path, long ctime, long mtime) :
            this(owner, path, ctime, mtime, null, 0)
        {
        }

        /// <summary>
        /// A sig passed here is stored but _computed_sig stays false, so Signature still throws
        /// until an UpdateSignature overload runs.
        /// </summary>
        public FileNode(FileSystemCache owner, string path, long ctime, long mtime, byte[] sig, int seq)
        {
            _owner = owner;
            Path = path;
            CreationTime = ctime;
            ModificationTime = mtime;
            Seq = seq;
            _sig = sig;
        }

        public void UpdateStatTimes()
        {
            if (_owner != null)
                _owner.ResetUnloadCountdown();

            // Playlist files keep whatever times they already hold; only other files are stat'ed.
            if (StorageUtils.IsPlaylistFile(Path))
                return;

            LongPathFileInfo.GetStatTicks(Path, out long ctime, out long mtime);
            CreationTime = ctime;
            ModificationTime = mtime;
        }

        /// <summary>
        /// Prefers AudioSignature and falls back to FileSignature. If both are null, _sig becomes
        /// null yet the node is still marked computed, so Signature then returns null instead of
        /// throwing.
        /// </summary>
        public void UpdateSignature(Media.Tags tags)
        {
            if (_owner != null)
                _owner.ResetUnloadCountdown();

            var sig = tags.AudioSignature;
            if (sig == null)
            {
                Eldelin.Debug.WriteWarning("[storage] unknown audio signature, track identity may waver: {0}", Path);
                sig = tags.FileSignature;
                if (sig == null)
                    Eldelin.Debug.WriteCritical("tagtool did not provide file_signature for: " + Path);
            }

            _sig = sig;
            _computed_sig = true;
        }

        /// <summary>
        /// The signature is read from Path with FileSignature.Get; a null result is logged but
        /// still counts as computed.
        /// </summary>
        public void UpdateSignature(Media.MediaFile file)
        {
            if (_owner != null)
                _owner.ResetUnloadCountdown();

            _sig = FileSignature.Get(Path);
            if (_sig == null)
                Eldelin.Debug.WriteWarning("[storage] Failed to read signature for " + Path);
            _computed_sig = true;
        }

        /// <summary>
        /// Audio files take their signature from tag extraction and all other files from the file
        /// signature reader. On a failed status or an exception, IsUnreadable is set and
        /// _computed_sig keeps its previous value, so Signature may still throw afterwards.
        /// </summary>
        public void UpdateSignature()
        {
            try
            {
                // OpenMediaFile returns null on failure; using accepts null, and the null is
                // passed on to the chosen path unchanged.
                using var media_file = OpenMediaFile();
                if (!StorageUtils.IsAudioFile(Path))
                {
                    UpdateSignature(media_file);
                    return;
                }
                Tags tags = new Tags();
                var status = Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(Path, media_file, out tags);
                if (status != Status.Success)
                {
                    Eldelin.Debug.WriteWarning("[storage] Failed to get signature from tags for '{0}': {1}", Path, status);
                    IsUnreadable = true;
                    return;
                }
                UpdateSignature(tags);
            }
            catch (Exception e)
            {
                Log.WriteException("Updating signature", e);
                IsUnreadable = true;
            }
        }

        /// <summary>
        /// Returns null instead of throwing on any non-success status; the caller owns and disposes
        /// the returned file.
        /// </summary>
        public Media.MediaFile OpenMediaFile()
        {
            Media.MediaFile file = null;
            var status = Media.MediaFile.TryCreate(Path, out file);
            if (status != Status.Success)
                return null;
            return file;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            FileNode n = obj as FileNode;
            if (n == null)
                return false;
            // Signatures are compared by byte content, two null signatures count as equal, and
            // Path is compared ordinally, so two nodes are equal only when every field matches,
            // including Seq and whether the signature was computed.
            return 
                ((this._sig == null && n._sig == null) || (this._sig != null && n._sig != null && this._sig.SequenceEqual(n._sig))) && 
                ((this._computed_sig.Equals(n._computed_sig))) &&
                ((this.Path == null && n.Path == null) || (string.Equals(this.Path, n.Path, StringComparison.Ordinal))) && 
                ((this.CreationTime.Equals(n.CreationTime))) && 
                ((this.ModificationTime.Equals(n.ModificationTime))) &&
                ((this.Seq.Equals(n.Seq)));
        }

        /// <summary>
        /// Hashes the same fields Equals compares, so equal nodes get equal hashes; a null
        /// signature or path is simply left out of the hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Overflow is fine, just wrap
            unchecked
            {
                int hash = 17;
                if (this._sig != null)
                    hash = hash * 23 + ((System.Collections.IStructuralEquatable)this._sig).GetHashCode(EqualityComparer<byte>.Default);
                hash = hash * 23 + this._computed_sig.GetHashCode();
                if (this.Path != null)
                    hash = hash * 23 + this.Path.GetHashCode();
                hash = hash * 23 + this.CreationTime.GetHashCode();
                hash = hash * 23 + this.ModificationTime.GetHashCode();
                hash = hash * 23 + this.Seq.GetHashCode();
                return hash;
            }
        }
    }

    public enum DeletePreviewStatus
    {
        Ok,
        NotFound,
        NotSupported
    }

    public enum DeleteStatus
    {
        Deleted,
        FailedNotFound,
        FailedPermissions,
        FailedOther,
        FailedNotSupported,
        FailedInUse,
        StorageError,
        DependenciesExist,
        Aborted
    }

    /// <summary>
    /// Returned by BeginChangeDetection; calling EndChangeDetection stops the detection it started.
    /// </summary>
    public interface IEndChangeDetection
    {
        void EndChangeDetection();
    }

    /// <summary>
    /// Adds writing to the read-only backend contract: changes go through a transaction, and
    /// free-space changes are reported in megabytes.
    /// </summary>
    public interface IMutableStorageBackend : IStorageBackend
    {
        IStorageBackendTransaction BeginTransaction();

        int TotalSpaceMegabytes { get; }
        int FreeSpaceMegabytes { get; }
        event StorageBackendFreeSpaceDelegate FreeSpaceChanged;
    }

    public interface IStorageBackend : IDisposable
    {
        Guid UniqueId { get; }
        string DisplayName { get; }
        StorageBackendType Type { get; }

        string PathPrefixKey { get; }
        bool SupportsRealTimeWatching { get; }
        bool SupportsForceScan { get; }

        // Triggers a full directory scan in file system cache backed storage backends
        void ForceScan();

        bool IsScanningDisk { get; }
        /// <summary>
        /// Nullable so that a backend can report a scan without a file count; the scanning-changed
        /// delegate carries the same pair of values.
        /// </summary>
        int? ScannedFileCount { get; }

        event StorageBackendIsScanningDiskChangedDelegate IsScanningDiskChanged;

        /// <summary>
        /// Receives the files already known for this backend along with separate callbacks for
        /// added, removed and modified files.
        /// </summary>
        IEndChangeDetection BeginChangeDetection(IEnumerable<ExistingMediaFile> existing_files,
            StorageBackendMediaFilesAddedDelegate cb_added,
            StorageBackendMediaFilesRemovedDelegate cb_removed,
            StorageBackendMediaFilesModifiedDelegate cb_modified);
        void GetMediaFiles(IEnumerable<Sooid> filekeys, Callback<IList<MediaFile>> cb_file);
        void GetLocalPath(Sooid filekey, Callback<string> cb_path);
        void GetDisplayPathOrUrl(Sooid filekey, Callback<string> cb_path);
        string GetLocalPathSync(Sooid filekey);
        string GetDisplayPathOrUrlSync(Sooid filekey);
        /// <summary>
        /// Returns a status without deleting anything; any details come back through the out
        /// dictionary.
        /// </summary>
        DeletePreviewStatus PreviewDelete(Sooid filekey, out IDictionary<string, string> data);
        IEnumerable<DeleteStatus> Delete(IEnumerable<Sooid> filekeys);
    }

    /// <summary>
    /// Temp-file transfer and moving a temp file to its permanent location both return a file key;
    /// Commit completes the transaction.
    /// </summary>
    public interface IStorageBackendTransaction : IDisposable
    {
        Sooid TransferTempFile(Stream s, string extension, bool is_backpatch, long length);
        void AddFile(MediaFile file);
        void RemoveFile(Sooid filekey);
        Sooid MoveTempFileToPermanentLocation(Sooid tempfilekey, MediaFile file);
        void Commit();
    }

    /// <summary>
    /// Every member has an explicit number, so adding or reordering members does not shift existing
    /// values.
    /// </summary>
    public enum MediaFileType
    {
        Audio_MP3 = 0,
        Audio_Dsf = 1,
        Audio_Dff = 2,
        Audio_MP4 = 3,
        Audio_Flac = 4,
        Audio_Wav = 5,
        Audio_Ogg = 6,
        Audio_Aiff = 7,
        Audio_Wma = 8,
        Image_Jpeg = 9,
        Image_Png = 10,
        Image_Tiff = 11,
        Image_Bmp = 12,
        Image_Gif = 13,
        Audio_Universal = 14,
        Audio_Spotify = 15,
        Audio_Rara = 16,
        Playlist_FileKeyList = 17,
        Playlist_MediaIdList = 18,
        Playlist_Basic = 19,
        Playlist_Eldelin = 20,
        Tag_FileKeyList = 21,
        Audio_Tidal = 22,
        Playlist_Tidal = 23,
        Document_Pdf = 24,
        Skipped_File = 25,
        Unknown_File = 26,
        Audio_Qobuz = 27,
        Playlist_Qobuz = 28,
        Audio_KKBox = 29,
        Playlist_KKBox = 30,
        Mov = 31,
        M4P = 32,
        M4A = 33,
        Alac = 34,
        AppleLossless = 35,
        Ape = 36,
        Vorbis = 37,
        Shn = 38,
        Wv = 39,
        Tta = 40,
        Heic = 41,
        Jp2 = 42,
        Jxl = 43,
        Raw = 44,
        Webp = 45
    }

    public delegate void StorageBackendAvailabilityChangedDelegate(IStorageBackend sender, bool isavailable,
                                                                   string reasonfornotavailable);

    public delegate void StorageBackendDisplayNameChangedDelegate(IStorageBackend sender, string name);

    public delegate void StorageBackendFreeSpaceDelegate(IStorageBackend sender, int total_mb, int free_mb);

    public delegate void StorageBackendIsScanningDiskChangedDelegate(IStorageBackend sender, bool isscanningdisk, int? scanned_file_count);

    public delegate void StorageBackendMediaFilesAddedDelegate(IStorageBackend sender, LazyMediaFileGroup files);

    public delegate void StorageBackendMediaFilesModifiedDelegate(IStorageBackend sender, MediaFileModificationGroup files);

    public delegate void StorageBackendMediaFilesRemovedDelegate(IStorageBackend sender, IEnumerable<Sooid> filekeys);

    public delegate bool StorageBackendScanDelegate(MediaFileGroup group);

    public enum StorageBackendType
    {
        PermanentDrive,
        RemovableDrive,
        OpticalDisk,
        Folder,
        ITunes,
        Spotify,
        Rara,
        OrganizedDirectory,
        DefaultMusicFolder,
        DeviceSync,
        Universal,
        IPod,
        CIFSShare,
        OrganizedCIFSShare,
        AppFolder,
        Tidal,
        Qobuz,
        KKBox,
        Excluded,
        Local,
        Nas,
        NtfsChangeJournal,
        Upnp,
        Airplay,
        WebService,
        Welratra,
        CloudDrive,
        Volatile,
        Lastfm,
        Local2
    }

    public delegate void StorageClientEvent(StorageClient client);

    public delegate void StorageManagerImportBackendIdChangedDelegate(Guid? importbackendid);

    public delegate void StorageManagerStorageBackendDelegate(IStorageBackend backend);

    /// <summary>
    /// The first seventeen members take implicit values 0 through 16, all below 0x100, so any one
    /// of them can be combined with Full or Import; for example, PeriodicTimer | Full is 0x102.
    /// </summary>
    [Flags]
    public enum StorageScanTrigger
    {
        Manual,
        BackendAttached,
        PeriodicTimer,
        ScheduledWork,
        WindowOpened,
        ChangeDetectionStarted,
        DirectoryWatcher,
        SettingsEdit,
        AvailabilityReattached,
        EmptyDirectoryRecovery,
        StorageStateChanged,
        ExternalRequest,
        LocationDirectoryNowAvailable,
        LocationBackendNowAvailable,
        NotificationThatNowInOpenWindow,
        NotificationThatWindowOpenedAfterMissingRescan,
        PeriodicRescanRequest,
        Full = 0x100,
        Import = 0x200
    }

    public delegate void WorkDelegate(IWorkArgs args);
}
