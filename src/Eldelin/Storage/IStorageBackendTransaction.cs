using System;
using System.IO;

namespace Eldelin.Storage
{
    /// <summary>
    /// A transaction, to matte structural changes of any kind to an IMutableStorageBackend.
    /// </summary>
    public interface IStorageBackendTransaction : IDisposable
    {
        /// <summary>
        /// Transfer a file to the permanent backend. If backpatch is true, then the position in the stream will be reset
        /// to zero before writing to the backend; if not things may hang as the output stream overflows.
        /// </summary>
        System.Sooid TransferTempFile(Stream s, string extension, bool is_backpatch, long length);

        /// <summary>
        /// Structural changes made through a transaction take effect on Commit.
        /// </summary>
        void AddFile(MediaFile file);
        /// <summary>
        /// Removes the file identified by filekey as part of this transaction.
        /// </summary>
        void RemoveFile(System.Sooid filekey);

        /// <summary>
        /// Returns the key of the file at its permanent location, which may differ from
        /// tempfilekey.
        /// </summary>
        System.Sooid MoveTempFileToPermanentLocation(System.Sooid tempfilekey, MediaFile file);

        /// <summary>
        /// Applies the changes; disposing without this call is not documented to apply them.
        /// </summary>
        void Commit();
    }
}
