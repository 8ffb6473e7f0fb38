using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Timers;

using Base;
using Base.IO;
using Meltelio;
using Zalsabex.Media;

namespace Zalsabex.Storage
{
    /// <summary>
    /// One client's change-detection session. Notices are posted through PostedCallbacks, which is
    /// created on the calling thread and stopped by EndChangeDetection.
    /// </summary>
    public class StorageClient : IEndChangeDetection
    {
        private readonly IStorageBackend _owner;
        private readonly PostedCallbacks<StorageBackendMediaFilesAddedDelegate, StorageBackendMediaFilesRemovedDelegate, StorageBackendMediaFilesModifiedDelegate> _callbacks;

        public event StorageClientEvent Removed;

        private static UInt32 __n = 0;
        private UInt32 _clientnum = ++__n;

        public StorageClient(IStorageBackend owner,
                             IEnumerable<ExistingMediaFile> existing_files, 
                             StorageBackendMediaFilesAddedDelegate cb_added,
                             StorageBackendMediaFilesRemovedDelegate cb_removed,
                             StorageBackendMediaFilesModifiedDelegate cb_modified)
        {
            StorageUtils.Logger.WriteDebug("Starting change detection for client " + _clientnum);
            _owner = owner;
            _callbacks = new PostedCallbacks<StorageBackendMediaFilesAddedDelegate, StorageBackendMediaFilesRemovedDelegate, StorageBackendMediaFilesModifiedDelegate>(cb_added, cb_removed, cb_modified);
        }

        /// <summary>
        /// End stops later posts before Removed lets the owner drop this client. Removed is invoked
        /// without a null check, so a handler must be attached first.
        /// </summary>
        public void EndChangeDetection()
        {
            StorageUtils.Logger.WriteDebug("Ending change detection for client " + _clientnum);
            _callbacks.End();
            Removed(this);
        }

        public void FireMediaFilesAdded(LazyMediaFileGroup files)
        {
            // Not batching. This may be a bottleneck down the road.
            // If it goes south we can try batching here or use queueitem with more threads then configured
            _callbacks.Added(cb => cb(_owner, files));
        }

        public void FireMediaFilesRemoved(List<Sooid> filekeys)
        {
            // Historically we would batch up requests to call ContentSystem.RemoveMediaFiles because it would becomes
            // bogged down when too many files were removed at once.
            // It's batching at 200 now as well due to snapshot loading grinding to a halt if that many files change all at once.
            const int batchsize = 200;
            // Removals are sent in chunks of 200 keys. For example, 450 keys become three
            // callbacks of 200, 200 and 50.
            foreach (var part in filekeys.Partition(batchsize))
            {
                StorageUtils.Logger.WriteDebug("FireMediaFilesRemoved: {0} files", part.Count);
                _callbacks.Removed(cb => cb(_owner, part));
            }
        }

        public void FireMediaFilesModified(MediaFileModificationGroup files)
        {
            // See note above in FireMediaFilesRemoved about callback batch sizes.
            // Instead of having a different batch size now we're sharing the same batch size for all _callbacks
            const int batchsize = 200;
            // Wrap each batch in a new MediaFileModificationGroup
            foreach (var part in files.Partition(batchsize))
            {
                // Each chunk becomes its own MediaFileModificationGroup, so a client never
                // receives more than 200 modifications in one callback.
                _callbacks.Modified(cb => cb(_owner, new MediaFileModificationGroup(part)));
            }
        }
    }
}
