/*
 * Keeps the set of storage backends and the id of the backend that receives imports, guarding both
 * with one lock. Adding a backend, removing one and changing the import id each raise an event;
 * the add and remove events fire while the lock is held, and the import-id event fires after it is
 * released. Dispose disposes every managed backend and drops the list, and the finalizer calls it
 * too.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Storage;

public class BackendUnavailableException : ApplicationException
{
    public BackendUnavailableException()
        : base("Operation is invalid because backend is not available.")
    {
        // empty
    }

    public BackendUnavailableException(string s)
        : base(s)
    {
        // empty
    }
}

public class TransactionFailedException : Exception
{
    public TransactionFailedException(string s)
        : base(s)
    {
        // empty
    }

    public TransactionFailedException(string s, Exception inner)
        : base(s, inner)
    {
        // empty
    }
}

/// <summary>
/// Derives from TransactionFailedException, so a handler for that type also catches this one.
/// </summary>
public class TransactionFailedNoFreeSpaceException : TransactionFailedException
{
    public TransactionFailedNoFreeSpaceException(string s)
        : base(s)
    {
        // empty
    }

    public TransactionFailedNoFreeSpaceException(string s, Exception inner)
        : base(s, inner)
    {
        // empty
    }
}

public sealed class StorageManager : IDisposable
{
    readonly object _lock = new object();
        
    bool                _isdisposed;
    List<IStorageBackend> _backends = new List<IStorageBackend>();
    Guid?               _importbackendid;

    public event StorageManagerStorageBackendDelegate StorageBackendAdded;
    public event StorageManagerStorageBackendDelegate StorageBackendRemoved;

    public event StorageManagerImportBackendIdChangedDelegate ImportBackendIdChanged;

    public StorageManager()
    {
        // empty
    }

    public Guid? ImportBackendId
    {
        get
        {
            lock (_lock)
            {
                return _importbackendid;
            }
        }
        set
        {
            StorageManagerImportBackendIdChangedDelegate changedHandler;
            lock (_lock)
            {
                // An unchanged value returns early, so ImportBackendIdChanged fires only on a real
                // change.
                if (_importbackendid == value)
                    return;

                _importbackendid = value;
            }

            changedHandler = ImportBackendIdChanged;
            changedHandler?.Invoke(value);
        }
    }

    public IMutableStorageBackend GetImportBackend()
    {
        if (ImportBackendId == null) return null;

        lock (_lock)
        {
            // The as cast gives null when the matching backend is not mutable, the same result as
            // no match at all.
            return _backends.FirstOrDefault(x => x.UniqueId == ImportBackendId.Value) as IMutableStorageBackend;
        }
    }

    public IEnumerable<IStorageBackend> StorageBackends
    {
        get
        {
            lock (_lock)
            {
                // Returns a copy so callers can enumerate it without holding the lock while
                // backends are added or removed.
                return new List<IStorageBackend>(_backends);
            }
        }
    }

    public void ManageStorageBackend(IStorageBackend backend)
    {
        lock (_lock)
        {
            // Adding the same backend twice is an error, while removing an unknown backend is
            // ignored.
            if (_backends.Contains(backend))
                throw new InvalidOperationException();
            
            _backends.Add(backend);
            
            if (this.StorageBackendAdded != null)
                this.StorageBackendAdded(backend);
        }
    }

    public void UnmanageStorageBackend(IStorageBackend backend)
    {
        lock (_lock)
        {
            if (!_backends.Contains(backend)) 
                return;            
            
            _backends.Remove(backend);

            if (this.StorageBackendRemoved != null)
                this.StorageBackendRemoved(backend);
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            if (_isdisposed)
                return;

            _isdisposed = true;
            
            foreach (var storagebackend in _backends)
                storagebackend.Dispose();
            // After this the list is null, so the other members that read it cannot be used once
            // the manager is disposed.
            _backends = null;
            
            // Once the manager is disposed explicitly, the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
    }

#pragma warning disable CA1806 // Do not ignore method results
#pragma warning disable CA1031 // Do not catch general exception types
    ~StorageManager()
    {
        try
        {
            // Any exception from disposing backends is swallowed, since an exception escaping a
            // finalizer would end the process.
            Dispose();
        } 
        catch 
        { 
            // pass 
        }
    }

    public IStorageBackend GetStorageBackendById(Guid storagebackendid)
    {
        lock (_lock)
        {
            // Linear search that returns the first backend with this id, or null when none
            // matches.
            foreach (var backend in _backends)
            {
                if (backend.UniqueId == storagebackendid)
                {
                    return backend;
                }
            }

            return null;
        }
    }
}
