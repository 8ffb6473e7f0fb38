/*
 * tracks storage backend transactions for remote imports under a random Guid handed back to the
 * caller. Begin opens a transaction on a mutable backend and stores it, AddFile and
 * TransferTempFile feed it files, and Commit or Cancel take it out of the map and hand it to a
 * separate thread-pool context to commit or dispose. The public methods do their work through
 * Post, and results travel back through the caller's context clientcx. TransferTempFile runs
 * directly on the calling thread, so every access to the shared _transactions dictionary takes its
 * lock.
 */
using System;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Storage;
using Base;
using System.Collections.Generic;

namespace Eldelin.Broker.Distributed
{
    public class RemoteImport : SharedObject<RemoteImport, MiscThread>, Api.RemoteImport
    {
        private readonly State _state;
        /// <summary>
        /// separate context for commit and dispose work, so those calls don't run inside Post; it
        /// is started in the constructor.
        /// </summary>
        private readonly ThreadPoolSynchronizationContext _import_cx = new ThreadPoolSynchronizationContext();
        /// <summary>
        /// open transactions keyed by the id from Begin; Commit and Cancel remove an entry before
        /// its transaction is committed or disposed.
        /// </summary>
        private readonly Dictionary<Guid, IStorageBackendTransaction> _transactions = new Dictionary<Guid, IStorageBackendTransaction>();

        public RemoteImport(State state)
        {
            _state = state;
            _import_cx.Start();
        }

        protected override RemoteImport Copy()
        {
            // MemberwiseClone is shallow, so a copy shares _state, _import_cx and the same
            // _transactions dictionary with the original.
            return (RemoteImport)MemberwiseClone();
        }

        /// <summary>
        /// unlike the other members this runs synchronously on the caller's thread, and it throws
        /// ArgumentException for an id that was never begun or was already committed or canceled;
        /// only the lookup is locked, so the transfer itself runs outside the lock.
        /// </summary>
        internal Sooid TransferTempFile(Guid transaction_id, System.IO.Stream s, string extension, bool is_backpatch, long length)
        {
            IStorageBackendTransaction tx;
            lock (_transactions)
            {
                if (!_transactions.TryGetValue(transaction_id, out tx))
                    throw new ArgumentException("unknown transaction");
            }
            return tx.TransferTempFile(s, extension, is_backpatch, length);
        }

        public void Begin(Guid location_id, ResultCallback<Guid> cb_result)
        {
            Post(clientcx =>
            {
                // the id is made here, not by the backend, and is the only handle the caller gets
                // for the later calls.
                var transaction_id = Guid.NewGuid();
                Debug.WriteTrace("[remoteimport] begin transaction {0}", transaction_id);
                var backend = _state.Storage.GetStorageBackendById(location_id) as IMutableStorageBackend;
                // an unknown location id and a backend that isn't an IMutableStorageBackend both
                // end up here and report NotFound.
                if (backend == null)
                {
                    Debug.WriteWarning("[remoteimport] in begin: no import backend found");
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }
                var tx = backend.BeginTransaction();
                lock (_transactions)
                    _transactions[transaction_id] = tx;
                clientcx.Post(() => cb_result(transaction_id));
            });
        }

        public void AddFile(Guid transaction_id, byte[] serialized_storage_mediafile)
        {
            Post(clientcx =>
            {
                Debug.WriteTrace("[remoteimport] adding file to transaction {0}", transaction_id);
                lock (_transactions)
                {
                    IStorageBackendTransaction tx;
                    // AddFile has no callback, so an unknown id or bad serialized data is only
                    // logged and the file is dropped.
                    if (!_transactions.TryGetValue(transaction_id, out tx))
                        Debug.WriteWarning("[remoteimport] in addfile: transaction {0} not found", transaction_id);
                    else
                    {
                        MediaFile mf;
                        try
                        {
                            mf = new MediaFile(serialized_storage_mediafile);
                        }
                        catch (Exception e)
                        {
                            Debug.WriteTrace("[remoteimport] invalid serialized mediafile: " + e.Message);
                            return;
                        }
                        Debug.WriteTrace("[remoteimport] adding file, target path: {0}", mf.TargetPath);
                        tx.AddFile(mf);
                    }
                }
            });
        }

        public void Commit(Guid transaction_id, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                Debug.WriteTrace("[remoteimport] committing transaction {0}", transaction_id);
                IStorageBackendTransaction tx;
                lock (_transactions)
                {
                    // an unknown id returns without calling cb_result, so the caller gets no
                    // result at all.
                    if (!_transactions.TryGetValue(transaction_id, out tx))
                    {
                        Debug.WriteWarning("[remoteimport] in commit: transaction {0} not found", transaction_id);
                        return;
                    }
                    // removing before the commit starts means later AddFile, TransferTempFile,
                    // Commit or Cancel calls for this id treat it as unknown.
                    _transactions.Remove(transaction_id);
                    _import_cx.Post(_ =>
                        {
                            try
                            {
                                tx.Commit();
                                // the result goes back through Post and then clientcx, so the
                                // callback runs in the caller's context rather than on the import
                                // context.
                                Post(() => clientcx.Post(() => cb_result(Status.Success)));
                            }
                            catch (Exception e)
                            {
                                Debug.WriteWarning("[remoteimport] failed: " + e);
                                Post(() => clientcx.Post(() => cb_result(Status.UnexpectedError)));
                            }
                            // the transaction is disposed after either outcome, once the result
                            // has been posted.
                            tx.Dispose();
                        });
                }
            });
        }

        public void Cancel(Guid transaction_id)
        {
            Post(clientcx =>
            {
                Debug.WriteTrace("[remoteimport] canceling transaction {0}", transaction_id);
                IStorageBackendTransaction tx;
                lock (_transactions)
                {
                    if (!_transactions.TryGetValue(transaction_id, out tx))
                        Debug.WriteWarning("[remoteimport] in cancel: transaction {0} not found", transaction_id);
                    else
                    {
                        _transactions.Remove(transaction_id);
                        // a cancel is carried out by disposing without committing, and that
                        // dispose also runs on the import context rather than inside Post.
                        _import_cx.Post(_ => tx.Dispose());
                    }
                }
            });
        }
    }
}
