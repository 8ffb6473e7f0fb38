using System;
using System.Collections.Generic;
using Base;

namespace Eldelin.Storage
{
    /// <summary>
    /// A storage backend represents a storage system that we can get at data from.
    /// </summary>
    public interface IStorageBackend : IDisposable
    {
        /// <summary>
        /// Unique identifier for this backend.
        /// </summary>
        Guid UniqueId { get; }

        /// <summary>
        /// Name changes are reported through StorageBackendDisplayNameChangedDelegate.
        /// </summary>
        string DisplayName { get; }
        /// <summary>
        /// Tells callers which kind of source this is, such as a drive, share or streaming service.
        /// </summary>
        StorageBackendType Type { get; }

        /// <summary>
        /// Get the PathPrefixKey for this backend, if it has one. If not, return null.
        /// </summary>
        string PathPrefixKey { get; }

        /// <summary>
        /// True if the file system underneath this storage backend is watched in real time. In this case we might not need to ForceScan.
        /// </summary>
        bool SupportsRealTimeWatching { get; }

        /// <summary>
        /// Does this backend support being forced to rescan itself?
        /// </summary>
        bool SupportsForceScan { get; }

        /// <summary>
        /// Force this storage backend to rescan itself for changes. Backends which don't support this won't do anything. Keep an eye on SupportsForceScan.
        /// </summary>
        void ForceScan();

        /// <summary>
        /// Is this storage backend currently scanning for changes?
        /// </summary>
        bool IsScanningDisk { get; }
        /// <summary>
        /// Null when the backend gives no count; the same value is passed to IsScanningDiskChanged.
        /// </summary>
        int? ScannedFileCount { get; }
        /// <summary>
        /// Raised when scanning starts or stops, with the current scanned count.
        /// </summary>
        event StorageBackendIsScanningDiskChangedDelegate IsScanningDiskChanged;

        /// <summary>
        /// Start looking for changes in ths backend. cb_added/cb_removed/cb_modified will be called when changes are found. Be sure to call EndChangeDetection when you're done.
        /// </summary>
        IEndChangeDetection BeginChangeDetection(IEnumerable<ExistingMediaFile> existing_files, StorageBackendMediaFilesAddedDelegate cb_added, StorageBackendMediaFilesRemovedDelegate cb_removed, StorageBackendMediaFilesModifiedDelegate cb_modified);

        /// <summary>
        /// Results arrive asynchronously through cb_file as one list for the requested keys.
        /// </summary>
        void GetMediaFiles(IEnumerable<System.Sooid> filekeys, Callback<System.Collections.Generic.IList<MediaFile>> cb_file);

        /// <summary>
        /// Get a local path or url that can be used to access the media file for this media file key. This is async and will be used on the local machine.
        /// </summary>
        void GetLocalPath(System.Sooid filekey, Callback<string> cb_path);

        /// <summary>
        /// Get a display path or url that can be used to access the media file for this media file key. This is async, and can be used by other programs running on the local machine or elsewhere.
        /// </summary>
        void GetDisplayPathOrUrl(System.Sooid filekey, Callback<string> cb_path);

        /// <summary>
        /// For rare circumstances only. Use GetLocalPath instead.
        /// Get a local path or url that can be used to access the media file for this media file key. This is synchronous and can cause the whole program to hang for a while depending on the storage backend and media file key used.
        /// </summary>
        string GetLocalPathSync(System.Sooid filekey);

        /// <summary>
        /// For rare circumstances only. Use GetDisplayPathOrUrl instead.
        /// Get a display path or url that can be used to access the media file for this media file key. This is synchronous and can cause the whole program to hang for a while depending on the storage backend and media file key used.
        /// </summary>
        string GetDisplayPathOrUrlSync(System.Sooid filekey);

        /// <summary>
        /// Preview whether a file, the file, and related files, can be deleted from this backend.
        /// Parameters:
        ///     filekey to preview
        ///     data: Key-value list of related files (or folders), or empty when data cannot be determined
        /// Results:
        ///     status:
        ///         Ok: Can be deleted, if specified files are deleted too
        ///         NotFound: Filekey not found in backend
        ///         NotSupported: Delete is not supported by this backend
        /// </summary>
        DeletePreviewStatus PreviewDelete(System.Sooid filekey, out System.Collections.Generic.IDictionary<string, string> data);

        /// <summary>
        /// Deletes files and associated/related files from the backend.
        /// Parameters:
        ///     filekeys: file keys to delete (from PreviewDelete)
        /// Results:
        ///     status:
        ///         Deleted: Deleted from backend
        ///         FailedNotFound: Filekey not found in backend
        ///         FailedPermissions: Insufficient permissions to delete file
        ///         FailedOther: Other unspecified error
        ///         FailedNotSupported: Delete is not supported on this backend
        ///         FailedInUse: File in use by another application
        /// </summary>
        IEnumerable<DeleteStatus> Delete(IEnumerable<System.Sooid> filekeys);
    }
}
