/*
 * Relays change notifications from a storage backend to the three callbacks a client registered.
 * Each callback runs through the CallingThread captured when the client was constructed, not on
 * the notifying thread. A null callback turns its Fire method into a no-op. Removals and
 * modifications are split into posts of at most 200 items, additions go out in one post, and
 * EndChangeDetection raises Removed.
 */
using System;
using System.Collections.Generic;
using Background;
using Eldelin.Media;
using Eldelin.Templates.Core.Background;

namespace Eldelin.Storage {
    public delegate void StorageClientEvent(StorageClient sender);

    public class StorageClient : IEndChangeDetection {
        private readonly CallingThread _cx;
        private readonly IStorageBackend _owner;
        private readonly StorageBackendMediaFilesAddedDelegate _cb_added;
        private readonly StorageBackendMediaFilesRemovedDelegate _cb_removed;
        private readonly StorageBackendMediaFilesModifiedDelegate _cb_modified;

        public event StorageClientEvent Removed;

        public StorageClient(IStorageBackend owner, IEnumerable<ExistingMediaFile> existing_files, StorageBackendMediaFilesAddedDelegate cb_added, StorageBackendMediaFilesRemovedDelegate cb_removed, StorageBackendMediaFilesModifiedDelegate cb_modified) {
            StorageUtils.Logger.WriteDebug("Starting change detection for client " + _clientnum);

            _cx = CallingThread.Current;
            _owner=owner;

            _cb_added = cb_added;
            _cb_removed = cb_removed;
            _cb_modified = cb_modified;
        }

        public void EndChangeDetection() {
            StorageUtils.Logger.WriteDebug("Ending change detection for client " + _clientnum);
            Removed(this);
        }

        public void FireMediaFilesAdded(LazyMediaFileGroup files) {
            if (_cb_added == null) {
                return;
            }

            _cx.Post(
                delegate {
                    _cb_added(_owner, files);
                });
        }

        public void FireMediaFilesRemoved(List<Sooid> filekeys) {
            if (_cb_removed == null) {
                return;
            }

            // Example: 450 keys give three posts of 200, 200 and 50. Each delegate captures its
            // own part, because the foreach variable is fresh on each iteration.
            foreach(List<Sooid> part in filekeys.Partition(200)) {
                StorageUtils.Logger.WriteDebug("FireMediaFilesRemoved: {0} files", part.Count);
                _cx.Post(
                    delegate {
                        _cb_removed(_owner, part);
                    });
            }
        }

        public void FireMediaFilesModified(MediaFileModificationGroup files) {
            if (_cb_modified == null) {
                return;
            }

            foreach (List<MediaFileModification> part in files.Partition(200)) {
                _cx.Post(
                    delegate {
                        _cb_modified(_owner, new MediaFileModificationGroup(part));
                    });
            }
        }

        #region private vars

        private static uint __n;
        /// <summary>
        /// Numbers clients from 1 in creation order for log messages. Field initializers run before
        /// the constructor body, so the number is already set when the constructor logs it.
        /// </summary>
        private uint _clientnum = ++__n;

        #endregion
    }
}
