/*
 * Keeps the registered storage backends under one lock. A single backend can be marked as the
 * import backend by its id. Events are raised when backends are added or removed and when that id
 * changes. Dispose disposes every registered backend once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using Base;

namespace Eldelin.Storage
{
    public sealed class StorageManager : IDisposable
    {
        /// <summary>
        /// The finalizer calls Dispose and swallows any exception it throws.
        /// </summary>
        ~StorageManager()
        {
            try { Dispose(); }
            catch {}
        }

        private Object _lock = new Object();
        private Boolean _isdisposed = false;
        private List<IStorageBackend> _backends = new List<IStorageBackend>();

        private Guid? _importbackendid;
        public event StorageManagerStorageBackendDelegate StorageBackendAdded;
        public event StorageManagerStorageBackendDelegate StorageBackendRemoved;
        public event StorageManagerImportBackendIdChangedDelegate ImportBackendIdChanged;

        public Guid? ImportBackendId
        {
            get { lock (_lock) return _importbackendid; }
            // The compare and store happen under the lock and the event is raised outside it;
            // setting the current value again raises nothing.
            set
            {
                StorageManagerImportBackendIdChangedDelegate optional;
                lock (_lock) {
                    if (_importbackendid == value) return;
                    _importbackendid = value;
                }
                optional = ImportBackendIdChanged;
                if (optional != null) optional(value);
            }
        }

        /// <summary>
        /// Returns null when no id is set, when no backend has that id, or when the match is not an
        /// IMutableStorageBackend.
        /// </summary>
        public IMutableStorageBackend GetImportBackend()
        {
            if (!ImportBackendId.HasValue) return null;
            lock (_lock) {
                return _backends.FirstOrDefault(x => x.UniqueId == ImportBackendId.Value) as IMutableStorageBackend;
            }
        }

        public IEnumerable<IStorageBackend> StorageBackends
        {
            // Returns a copy, so callers can enumerate without the lock while backends are added
            // or removed.
            get { lock (_lock) return new List<IStorageBackend>(_backends); }
        }

        public void ManageStorageBackend(IStorageBackend backend)
        {
            lock (_lock) {
                // Registering the same backend twice throws, while unmanaging one that is not
                // registered is a no-op.
                if (_backends.Contains(backend)) throw new InvalidOperationException();
                _backends.Add(backend);
                // Handlers run while the lock is held.
                if (StorageBackendAdded != null) StorageBackendAdded(backend);
            }
        }

        public void UnmanageStorageBackend(IStorageBackend backend)
        {
            lock (_lock) {
                if (!_backends.Contains(backend)) return;
                _backends.Remove(backend);
                if (StorageBackendRemoved != null) StorageBackendRemoved(backend);
            }
        }

        public void Dispose()
        {
            lock (_lock) {
                if (_isdisposed) return;
                // The flag is set first, so any later Dispose call returns at once.
                _isdisposed = true;

                foreach (var backend in _backends) backend.Dispose();
                _backends = null;

                // The finalizer is suppressed once disposal has run, so it does not dispose the
                // backends a second time.
                GC.SuppressFinalize(this);
            }
        }

        public IStorageBackend GetStorageBackendById(Guid storagebackendid)
        {
            lock (_lock) {
                // Linear scan that returns the first backend with a matching id, or null when none
                // matches.
                foreach (var backend in _backends) {
                    if (backend.UniqueId == storagebackendid) return backend;
                }
                return null;
            }
        }
    }
}
