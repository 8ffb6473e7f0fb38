/*
 * Keeps server-side import transactions on mutable storage backends, keyed by a Guid that is
 * handed to the client. Begin opens a backend transaction and stores it. AddFile and
 * TransferTempFile look the transaction up by that id to feed it files. Commit or Cancel remove it
 * from the table and hand the commit or disposal to a separate thread-pool context. Every access
 * to the table holds a lock on the table itself. Results reach the caller by posting back through
 * the client context given to each posted work item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using Eldelin;

namespace Zalsabex.Broker.Distributed
{
    [SharedObject(Global = true, CallingThread = typeof(MiscThread))]
    public class RemoteImport : SharedObject<RemoteImport, MiscThread>, global::Zalsabex.Broker.Api.RemoteImport
    {
        private readonly State _state;
        /// <summary>
        /// Runs commits and disposals apart from this object's own posted work, so a slow commit
        /// does not hold up later calls; it is started once in the constructor.
        /// </summary>
        private readonly ThreadPoolSynchronizationContext _import_cx = new ThreadPoolSynchronizationContext();
        /// <summary>
        /// Open transactions by the id returned from Begin, always accessed under a lock on this
        /// dictionary; an entry is removed before its transaction is committed or disposed.
        /// </summary>
        private readonly Dictionary<Guid, IStorageBackendTransaction> _transactions = new Dictionary<Guid, IStorageBackendTransaction>();

        public RemoteImport(State state)
        {
            _state = state;
            _import_cx.Start();
        }

        protected override RemoteImport Copy()
        {
            // MemberwiseClone is shallow, so a copy shares the same transaction table, import
            // context and state with the original.
            return (RemoteImport)MemberwiseClone();
        }

        internal Sooid TransferTempFile( Guid transaction_id, Stream s, string extension, bool is_backpatch, long length )
        {
            IStorageBackendTransaction tx;
            // The lock covers only the lookup; the transfer runs after it is released, and an id
            // never issued or already removed by Commit or Cancel throws ArgumentException.
            lock( _transactions )
            {
                if( !_transactions.TryGetValue( transaction_id, out tx ) )
                {
                    throw new ArgumentException( "unknown transaction" );
                }
            }

            return tx.TransferTempFile( s, extension, is_backpatch, length );
        }

        [SharedObjectMethod(CallingThread = true, ServerSide = true)]
        public void Begin(Guid location_id, ResultCallback<Guid> cb_result)
        {
            Post(clientcx =>
            {
                // The id is made up front but only stored and returned once a transaction is
                // actually opened.
                Guid transaction_id = Guid.NewGuid();

                Debug.WriteTrace( "[remoteimport] begin transaction {0}", transaction_id );
                // The as cast gives a backend that exists but is not mutable the same NotFound
                // result as an unknown location id.
                var backend = _state.Storage.GetStorageBackendById( location_id ) as IMutableStorageBackend;
                if( backend == null )
                {
                    Debug.WriteWarning( "[remoteimport] in begin: no import backend found" );
                    clientcx.Post( () => cb_result( Status.NotFound ) );
                    return;
                }

                IStorageBackendTransaction tx = backend.BeginTransaction();
                lock( _transactions )
                {
                    _transactions[transaction_id] = tx;
                }

                clientcx.Post(() => cb_result(transaction_id));
            });
        }

        [SharedObjectMethod(CallingThread = true, ServerSide = true)]
        public void AddFile(Guid transaction_id, byte[] serialized_storage_mediafile)
        {
            Post(clientcx =>
            {
                Debug.WriteTrace( "[remoteimport] adding file to transaction {0}", transaction_id );
                lock( _transactions )
                {
                    IStorageBackendTransaction tx;
                    if( _transactions.TryGetValue( transaction_id, out tx) )
                    {
                        MediaFile mediafile;
                        try
                        {
                            // A payload that fails to deserialize is logged and dropped; since
                            // AddFile has no callback, the caller gets no notice.
                            mediafile = new MediaFile( serialized_storage_mediafile );
                        }
                        catch( Exception ex )
                        {
                            Debug.WriteTrace( "[remoteimport] invalid serialized mediafile: " + ex.Message );
                            return;
                        }
                        Debug.WriteTrace( "[remoteimport] adding file, target path: {0}", mediafile.TargetPath );
                        // Runs while the table lock is held, so it cannot interleave with Commit
                        // or Cancel removing this transaction.
                        tx.AddFile( mediafile );
                    }
                    else
                    {
                        Debug.WriteWarning( "[remoteimport] in addfile: transaction {0} not found", transaction_id );
                    }
                }
            });
        }

        [SharedObjectMethod(CallingThread = true, ServerSide = true)]
        public void Commit(Guid transaction_id, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                Debug.WriteTrace( "[remoteimport] committing transaction {0}", transaction_id );
                lock( _transactions )
                {
                    IStorageBackendTransaction tx;
                    if( _transactions.TryGetValue( transaction_id, out tx ) )
                    {
                        // Removing the entry first makes any later AddFile, Cancel or
                        // TransferTempFile for this id see it as unknown, and a second Commit only
                        // logs a warning.
                        _transactions.Remove( transaction_id );
                        // The commit itself runs on the import context, outside the table lock and
                        // off this object's thread.
                        _import_cx.Post( _ =>
                        {
                            try
                            {
                                tx.Commit();
                                // The result goes back through this object and then on to the
                                // client context, so cb_result runs on the client's side.
                                Post( () => { clientcx.Post( delegate { cb_result( Status.Success ); } ); } );
                            }
                            catch( Exception ex )
                            {
                                Debug.WriteWarning( "[remoteimport] failed: " + ex );
                                Post( () => { clientcx.Post( delegate { cb_result( Status.UnexpectedError ); } ); } );
                            }
                            finally
                            {
                                // Disposal happens whether the commit succeeded or threw.
                                tx.Dispose();
                            }
                        }, null );
                    }
                    else
                    {
                        // An unknown id never reaches cb_result, so the caller is not answered.
                        Debug.WriteWarning( "[remoteimport] in commit: transaction {0} not found", transaction_id );
                    }
                }
            });
        }

        [SharedObjectMethod(CallingThread = true, ServerSide = true)]
        public void Cancel(Guid transaction_id)
        {
            Post(clientcx =>
            {
                Debug.WriteTrace( "[remoteimport] canceling transaction {0}", transaction_id );
                lock( _transactions )
                {
                    IStorageBackendTransaction tx;
                    if( _transactions.TryGetValue( transaction_id, out tx ) )
                    {
                        _transactions.Remove( transaction_id );
                        // The transaction is disposed without being committed, and no result is
                        // reported to the caller.
                        _import_cx.Post( _ => { tx.Dispose(); }, null );
                    }
                    else
                    {
                        Debug.WriteWarning( "[remoteimport] in cancel: transaction {0} not found", transaction_id );
                    }
                }
            });
        }
    }
}
