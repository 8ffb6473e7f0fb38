/*
 * Imports a group of files into the storage backend looked up by id, adding them all in one
 * transaction on a long-running pool thread. Progress is posted to the root, failures set an error
 * status, and the completion callback is posted back through the calling context.
 */
using System.IO;
using Zalsabex.Broker.Modules.Core;
using Eldelin.Interface;
using Eldelin.Storage;
using System;
using Base;


namespace Eldelin.Client.Models {
public class ImportLocal: Import {
    public ImportLocal( RootBase root ):base(root) {}

    // Importing of files directly into the local storage backend
    protected override void _ImportFilesLocally( ImportFileGroup group, Action cb_done, Guid uniqueid )
    {
        IMutableStorageBackend backend = StorageManager.GetStorageBackendById(uniqueid) as IMutableStorageBackend;
        CallingThread.Current.DoThreadPoolWorkLongRunning(cx=>{
            try {
                using( IStorageBackendTransaction tx = backend.BeginTransaction() ) {
                    foreach( ImportFile importfile in group ) {
                        // Progress fields are changed only inside this post to the root, queued
                        // before each file is added, not directly from the worker thread.
                        _root.Post(()=> {
                            _progress_current++;
                            if( importfile.MediaFile.Signature != null ) {
                                Debug.WriteTrace( "[import] importing {0} with signature {1}", importfile.Path, Utils.ConvertToBase16( importfile.MediaFile.Signature ) );
                            } else {
                                Debug.WriteTrace( "[import] importing {0} with signature {1}", importfile.Path, null );
                            }
                            _progress_filename = Path.GetFileName( importfile.Path );
                            _filestatus.Update( importfile.Path, FileStatus.Importing );
                            OnChanged();
                        });
                        // The helper gets two delegates: one moves a temp file into the
                        // transaction with its full length, the other adds a file entry.
                        _AddFileToTransaction( (s,n) => tx.TransferTempFile(s, n, false, s.Length), f => tx.AddFile(f), importfile );
                    }
                    // Reached only when every file was added without throwing.
                    tx.Commit();
                }
            } catch( Exception x ) {
                // The status is chosen from the inner exception, or from the exception itself when
                // it was thrown directly rather than wrapped.
                Exception cause = x.InnerException ?? x;
                // Other exception types leave _error as it was, but all are logged.
                if( cause is System.UnauthorizedAccessException ) {
                    _error = Status.Unauthorized;
                } else if( cause is System.IO.IOException ) {
                    _error = Status.QuotaExceeded;
                } else if( cause is TransactionFailedException ) {
                    _error = Status.NotAvailable;
                }
                Debug.WriteError( "[import] error: " + x );
            } finally {
                // Being in finally, cb_done is posted on both success and failure.
                cx.Post( ()=>cb_done(), null, null );
            }
        });
    }

} // end of class ImportLocal
}
