using System;
using System.Collections.Generic;

namespace Eldelin.Storage
{
    /// <summary>
    /// Raised with the StorageClient the event concerns.
    /// </summary>
    public delegate void StorageClientEvent(StorageClient client);

    public delegate void StorageManagerStorageBackendDelegate(IStorageBackend backend);
    /// <summary>
    /// Null argument means no import backend is set.
    /// </summary>
    public delegate void StorageManagerImportBackendIdChangedDelegate(Guid? importbackendid);

    /// <summary>
    /// Receives the work item's arguments as IWorkArgs.
    /// </summary>
    public delegate void WorkDelegate(IWorkArgs args);

    /// <summary>Fired when a storage backend becomes available or unavailable.</summary>
    /// <param name="sender">Backend</param>
    /// <param name="isavailable">True if the backend is now available, otherwise false</param>
    /// <param name="reasonfornotavailable">If not available, message with the reason for why; null if available</param>
    public delegate void StorageBackendAvailabilityChangedDelegate(IStorageBackend sender, bool isavailable, string reasonfornotavailable);

    /// <summary>Fired when a storage backend changes its name.</summary>
    /// <param name="sender">Backend</param>
    /// <param name="name">Name</param>
    public delegate void StorageBackendDisplayNameChangedDelegate(IStorageBackend sender, string name);

    /// <summary>Fired when a storage backend scans for changes, or otherwise.</summary>
    public delegate void StorageBackendIsScanningDiskChangedDelegate(IStorageBackend sender, bool isscanningdisk, int? scanned_file_count);

    /// <summary> This delegate gets passed a group of files we're adding to the storage manager. </summary>
    public delegate bool StorageBackendScanDelegate(MediaFileGroup group);

    /// <summary>Fired when a mutable storage backend has updated its amount of free space.</summary>
    public delegate void StorageBackendFreeSpaceDelegate(IStorageBackend sender, int total_mb, int free_mb);

    /// <summary>Fired when an underlying backend has found new files.</summary>
    public delegate void StorageBackendMediaFilesAddedDelegate(IStorageBackend sender, LazyMediaFileGroup files);

    /// <summary>Fired when an underlying backend has found files to be removed.</summary>
    public delegate void StorageBackendMediaFilesRemovedDelegate(IStorageBackend sender, IEnumerable<System.Sooid> filekeys);

    /// <summary>Fired when an underlying backend has found modified files.</summary>
    public delegate void StorageBackendMediaFilesModifiedDelegate(IStorageBackend sender, MediaFileModificationGroup files);
}
