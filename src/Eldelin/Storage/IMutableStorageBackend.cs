using System;

namespace Eldelin.Storage
{
    /// <summary>
    /// A backend which stores its content in media file objects that we can fiddle with.
    /// </summary>
    public interface IMutableStorageBackend : IStorageBackend, IDisposable
    {
        /// <summary>
        /// Begin a transaction which can make structural changes (i.e. added a file) to the backend.
        /// </summary>
        IStorageBackendTransaction BeginTransaction();

        /// <summary>
        /// Sizes in whole megabytes, matching the values passed to FreeSpaceChanged.
        /// </summary>
        int TotalSpaceMegabytes { get; }
        int FreeSpaceMegabytes { get; }
        /// <summary>
        /// Raised with the backend and its new total and free megabytes.
        /// </summary>
        event StorageBackendFreeSpaceDelegate FreeSpaceChanged;
    }
}
