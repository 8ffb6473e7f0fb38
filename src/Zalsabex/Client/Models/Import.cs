/*
 * Queues local files for import into a storage location and runs each group through the same
 * steps. It reads tags, checks for duplicates with the broker, uploads each file with a plain HTTP
 * PUT inside a remote transaction, and then commits. Entry points build an ImportFileGroup and
 * hand it to _Enqueue, which filters it through FileImportStatus and puts it on an ImportQueue.
 * The queue calls _RunGroup, which chains _TryGetMediaFiles, FindImportDuplicates and
 * _ImportFilesRemotely through callbacks. Any failure goes to _ReEnqueue, which applies
 * ImportRetryPolicy. Worker threads post status and progress changes back through cx.Post or
 * _root.Post, and each change raises Changed on both this class and FileImportStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Meltelio;
using Base;
using Base.IO;
using QuameRio;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Media;
using Zalsabex.Storage;
using Eldelin;
using MediaFile = Zalsabex.Storage.MediaFile;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Represents a file import operation
    /// </summary>
    public class Import
    {
        /// <summary>
        /// _DoPut splits the raw HTTP response on this blank line to separate the header block from
        /// the body.
        /// </summary>
        private static readonly String[] _headerbodyseparator = new String[]{"\r\n\r\n"};
        
        /// <summary>
        /// Used to take the status line, which is the first line of the response header block.
        /// </summary>
        private static readonly string[] _crlf = new [] { "\r\n" };
        
        /// <summary>
        /// Splits the status line into tokens. The second token is the status code, for example
        /// "200" in "HTTP/1.0 200 OK".
        /// </summary>
        private static readonly char[] _whitespace = new char[] { ' ', '\t' };

        private const int FileBatchSize = 50;

        protected readonly RootBase _root;

        protected readonly FileImportStatus _filestatus;

        /// <summary>
        /// Holds duplicates that were not suppressed, gathered across groups. _OnQueueDrained
        /// passes them to _cb_duplicates and then clears the list.
        /// </summary>
        private readonly ListDataSource<ImportFile> _duplicatefiles = new ListDataSource<ImportFile>();

        /// <summary>
        /// Built with _RunGroup as the per-group worker and _OnQueueDrained as the callback for
        /// when the queue is empty.
        /// </summary>
        private readonly ImportQueue<ImportFileGroup> _queue;

        /// <summary>
        /// Enqueue adds to Total and Complete adds to Completed. The counter is reset only once it
        /// is settled after the queue drains.
        /// </summary>
        private readonly ImportProgressCounter _progress = new ImportProgressCounter();

        /// <summary>
        /// Common prefix length of the last group that had duplicates. ImportDuplicates reuses it
        /// so re-imported duplicates cut the same prefix from their target paths, then sets it back
        /// to 0.
        /// </summary>
        private int _duplicateprefixlen;

        /// <summary>
        /// Null when idle, an empty string once a group starts running, and then the name of the
        /// file being uploaded.
        /// </summary>
        protected String _progress_filename;

        private Action<IList<ImportFile>> _cb_duplicates;

        /// <summary>
        /// Maps a group's common path prefix to the time used in its "imported at" folder name, so
        /// that later groups under the same prefix can share that folder.
        /// </summary>
        private Dictionary<string, DateTime> _recentimports = new Dictionary<string, DateTime>();

        /// <summary>
        /// Grace period in seconds, so 300 is five minutes measured from the stored time for a
        /// prefix.
        /// </summary>
        private int _maximportgroupsecs = 300;

        public Import(RootBase root)
        {
            _root = root;
            // Passes this so that every per-file status change also raises this object's Changed
            // event.
            _filestatus = new FileImportStatus(this);
            _queue = new ImportQueue<ImportFileGroup>(_RunGroup, _OnQueueDrained);
        }

        public FileImportStatus FileImportStatus => _filestatus;

        public FileImportProgress FileImportProgress
            => new FileImportProgress(_queue.InProgress, (Base.Status)_Error, _progress.Total, _progress.Completed, _progress_filename);

        /// <summary>
        /// Returns without calling done if the location is null or offline. Otherwise it starts one
        /// long-running pool task per directory and reports Success at once, before any walk has
        /// finished.
        /// </summary>
        public void ImportFromDirectories(List<String> dirs, int prefixlen, Location location, Action<String> done)
        {
            if (location == null)
            {
                Debug.WriteWarning("[import] no location provided");
                return;
            }

            if (!location.IsOnline)
            {
                Debug.WriteWarning("[import] chosen location is not available");
                return;
            }

            // Read once on the calling thread and passed to every walk, so all groups from one
            // call share the same machine name.
            var machinename = _root.LocalBroker.Settings.MachineName;

            foreach (String dir in dirs)
            {
                // Per-iteration copy that the pool lambda captures.
                var dir_ = dir;
                // Fire & forget
                CallingThread.Current.DoThreadPoolWorkLongRunning(cx => _WalkDirectory(cx, dir_, prefixlen, machinename, location));
            }

            done((string)Base.Status.Success);
        }

        /// <summary>
        /// Walks the tree depth-first and makes one group per directory from only that directory's
        /// own files. The grouping is posted back to cx so that status and queue are changed on the
        /// calling thread. An empty directory still posts an empty group, which _Enqueue drops. An
        /// exception is logged and ends only the walk of that directory.
        /// </summary>
        private void _WalkDirectory(CallingThread cx, String dir, int prefixlen, String machinename, Location location)
        {
            try
            {
                var files = Directory.GetFiles(dir);

                cx.Post(() =>
                {
                    foreach (var f in files)
                    {
                        _filestatus.Update(f, FileStatus.NotImporting);
                    }

                    _Enqueue(new ImportFileGroup(files.Select(x => new ImportFile(x)), location, prefixlen, machinename));
                });

                foreach (String subdir in Directory.GetDirectories(dir))
                {
                    _WalkDirectory(cx, subdir, prefixlen, machinename, location);
                }
            }
            catch (Exception e)
            {
                Debug.WriteWarning($"[import] Error walking directory '{dir}': {e.Message}");
            }
        }

        /// <summary>
        /// Same location checks as ImportFromDirectories, but runs synchronously and puts all given
        /// files into one group.
        /// </summary>
        public void ImportFromFiles(IList<String> files, int prefixlen, Location location, Action<String> done)
        {
            if (location == null)
            {
                Debug.WriteWarning("[import] no location provided");
                return;
            }

            if (!location.IsOnline)
            {
                Debug.WriteWarning("[import] chosen location is not available");
                return;
            }

            foreach (var file in files)
            {
                _filestatus.Update(file, FileStatus.NotImporting);
            }

            _Enqueue(new ImportFileGroup(files.Select(x => new ImportFile(x)), location, prefixlen, _root.LocalBroker.Settings.MachineName));
            done((string)Base.Status.Success);
        }

        /// <summary>
        /// Only one handler is kept, and a new call replaces it. It receives the duplicates
        /// collected so far each time the queue drains.
        /// </summary>
        public void SetDuplicatesHandler(Action<IList<ImportFile>> cb_duplicates)
        {
            _cb_duplicates = cb_duplicates;
        }

        public event Action<Import> Changed;

        /// <summary>
        /// FileImportStatus also calls this on every per-file update, so a single group raises many
        /// notifications.
        /// </summary>
        public void OnChanged()
        {
            if (Changed != null) Changed(this);
        }

        private void _Enqueue(ImportFileGroup group)
        {
            // Remove files that have already been queued for import or imported
            group.RemoveAll(importfile => !_filestatus.IsImportable(importfile.Path));

            // A group that ends up empty returns here without touching progress or raising
            // Changed.
            if (group.Count == 0)
            {
                Debug.WriteTrace("[import] nothing to import.");
                return;
            }

            foreach (var importfile in group)
            {
                _filestatus.Update(importfile.Path, FileStatus.Queued);
            }

            // Total grows by the filtered count only. For example, 10 files with 3 already queued
            // adds 7.
            _progress.Enqueue(group.Count);
            _queue.Enqueue(group);

            OnChanged();
        }

        /// <summary>
        /// The latched queue error if there is one, otherwise the Success status string.
        /// </summary>
        private string _Error => _queue.Error ?? (string)Base.Status.Success;

        private void _LatchError(Exception e)
        {
            // TransactionFailedException is passed to the classifier as the exception type it
            // should recognise.
            _queue.LatchError((string)ImportErrorStatus.Classify(e, typeof(TransactionFailedException)));
        }

        private void _LatchError(Base.Status status)
        {
            _queue.LatchError((string)ImportErrorStatus.RenderableStatus(status));
        }

        /// <summary>
        /// Counts one more retry and asks ImportRetryPolicy for a decision from the retry count,
        /// the group size and how many files are already marked Imported. The decision also adjusts
        /// the progress counter. On Abandon, every file is marked ImportFailed and the run ends as
        /// LocationUnavailable. Otherwise the group is retried after the policy's delay.
        /// </summary>
        private void _ReEnqueue(ImportQueue<ImportFileGroup>.Run run)
        {
            var group = run.Group;
            group.RetryCount++;
            var decision = ImportRetryPolicy.Decide(group.RetryCount, group.Count, group.Count(x => _filestatus.GetFileImportStatus(x.Path) == FileStatus.Imported));
            decision.ApplyTo(_progress);

            if (decision.Outcome == ImportRetryOutcome.Abandon)
            {
                // The retry limit in the log text is the literal 3, not a value taken from the
                // policy.
                Debug.WriteWarning("[import] max retries ({0}) exceeded for group, marking {1} files as failed", 3, group.Count);
                foreach (var importfile in group)
                {
                    _filestatus.Update(importfile.Path, FileStatus.ImportFailed);
                }
                _queue.Abandon(run, (string)ImportStatus.LocationUnavailable);
                OnChanged();
                return;
            }

            Debug.WriteTrace("[import] re-enqueueing group for retry {0}/{1} in {2}ms",
                group.RetryCount, 3, decision.DelayMs);

            // clear media file pointers and mark files as queued again so they get re-tried
            foreach (var importfile in group)
            {
                // Clearing MediaFile makes _TryGetMediaFiles read the tags again and compute a new
                // target path, because it only fills in files whose MediaFile is null.
                importfile.MediaFile = null;
                _filestatus.Update(importfile.Path, FileStatus.Queued);
            }
            // Delayed through the root's scheduler rather than by blocking, so other posted work
            // keeps running.
            _root.PostDelayed(decision.DelayMs, () => _queue.Retry(run));
            OnChanged();
        }

        private void _OnQueueDrained()
        {
            // Show duplicates the next time there's an opportunity
            if (_duplicatefiles.Count > 0 && _cb_duplicates != null)
            {
                _cb_duplicates(_duplicatefiles.ToArray());
                _duplicatefiles.Clear();
            }

            _progress_filename = null;
            // Resetting only when settled keeps the totals if further work is still outstanding,
            // for example a pending retry.
            if (_progress.IsSettled) _progress.Reset();
            OnChanged();
        }

        private void _RunGroup(ImportQueue<ImportFileGroup>.Run run)
        {
            var group = run.Group;

            // An empty string signals that a group is running before any file name is known.
            _progress_filename = string.Empty;
            OnChanged();

            _TryGetMediaFiles(group, () =>
            {
                bool changed = false;
                // Iterates over a copy because files are removed from group inside the loop.
                foreach (var f in group.ToArray())
                {
                    // _GetMediaFile returns null when tag extraction fails, and such files are
                    // dropped here as failed.
                    if (f.MediaFile == null)
                    {
                        // Failed to get tags
                        group.Remove(f);
                        Debug.WriteTrace("[import] failed to extract tags from " + f.Path);
                        _filestatus.Update(f.Path, FileStatus.ImportFailed);
                        _progress.Complete(1);
                        changed = true;
                    }
                }
                if (changed) OnChanged();

                // Sends only the files whose tags were read. The callback either completes the run
                // or re-enqueues it.
                _root.Broker.Library.FindImportDuplicates(group.Select(x => x.ToImportCandidate()), result =>
                {
                    if (result.IsSuccess)
                    {
                        Debug.WriteDebug("[import] of the {0} tracks imported, we found {1} duplicates (some may be three times or more, so the numbers won't add up nicely)", group.Count, result.Value.Count);

                        // Lookup from exact path to file, used to attach each DuplicateOf the
                        // broker reports by LocalFilePath.
                        var filetofile = new Dictionary<string, ImportFile>();

                        foreach (var file in group)
                        {
                            filetofile[file.Path] = file;
                        }

                        foreach (var status in result.Value)
                        {
                            filetofile[status.LocalFilePath].DuplicateOf = status.DuplicateOf;
                        }

                        // Whether a file counts as a duplicate is left to ImportFile.IsDuplicate
                        // after DuplicateOf has been set.
                        var duplicates = group.Where(x => x.IsDuplicate).ToArray();

                        if (duplicates.Length > 0)
                        {
                            foreach (var importfile in duplicates)
                            {
                                Debug.WriteDebug("[import] ignoring duplicate file: {0}", importfile.Path);
                                group.Remove(importfile);
                                // A suppressed duplicate is still skipped but is never passed to
                                // the duplicates handler.
                                if (importfile.SuppressDuplicate)
                                {
                                    Debug.WriteTrace("[import] suppressing duplicate " + importfile.Path);
                                }
                                else
                                {
                                    _duplicatefiles.Add(importfile);
                                }
                                _filestatus.Update(importfile.Path, FileStatus.SkippedDuplicate);
                            }
                            _progress.Complete(duplicates.Length);
                            // Saved so that ImportDuplicates can later build a group with the same
                            // prefix length.
                            _duplicateprefixlen = group.CommonPrefixLen;
                            OnChanged();
                        }

                        // If every file was a duplicate or failed, the run is completed here
                        // without opening a transaction.
                        if (group.Count != 0)
                        {
                            // The run completes through this callback, which the import path calls
                            // on every exit, success or failure.
                            _ImportFiles(run, () => _queue.Complete(run));
                        }
                        else
                        {
                            _queue.Complete(run);
                        }
                    }
                    else
                    {
                        Debug.WriteWarning("failed to find import duplicates: " + result.ToPrettyString());
                        // The run is not completed here. _ReEnqueue either schedules a retry or
                        // abandons it.
                        _LatchError(result.Status);
                        _ReEnqueue(run);
                    }
                });
            });
        }

        /// <summary>
        /// Looks for the base URL of the remote broker whose id matches the current broker.
        /// remoteurl stays null if no match is found.
        /// </summary>
        void _ImportFiles(ImportQueue<ImportFileGroup>.Run run, Action cb_done)
        {
            var group = run.Group;

            Debug.WriteInfo("[import] Performing actual import");
            if (group.Count == 0)
            {
                cb_done();
                return;
            }

            string remoteurl = null;
            foreach (var remote in _root.LocalBroker.DistributedBroker.AllRemoteBrokers)
            {
                if (remote.BrokerId == _root.Broker.BrokerId)
                {
                    remoteurl = remote.BaseUrl;
                    break;
                }
            }

            _ImportFilesRemotely(run, cb_done, _root.Broker.RemoteImport, remoteurl);
        }

        /// <summary>
        /// Opens a transaction with Begin, then moves to a long-running pool thread because each
        /// upload blocks on a socket. For each file it uploads the bytes with _PutMediaFile and
        /// registers the metadata with AddFile. The commit is posted back to cx. Every exit calls
        /// cb_done once, and failures also latch an error and call _ReEnqueue.
        /// </summary>
        void _ImportFilesRemotely(ImportQueue<ImportFileGroup>.Run run, Action cb_done, RemoteImport backend, string remoteurl)
        {
            var group = run.Group;

            backend.Begin(group.Location.LocationId, result =>
            {
                Zalsabex.CallingThread.Current.DoThreadPoolWorkLongRunning(cx =>
                {
                    // Stays Guid.Empty until Begin succeeds, so the Cancel in the catch block may
                    // receive an empty id.
                    var transactionid = Guid.Empty;

                    Debug.WriteInfo("[import] begin remote import");

                    try
                    {
                        if (result.IsFailure)
                        {
                            Debug.WriteError("[import] error: " + result.Status);
                            cx.Post(() =>
                            {
                                _LatchError(result.Status);
                                _ReEnqueue(run);
                                cb_done();
                            });
                            return;
                        }

                        transactionid = result.Value;

                        foreach (var importfile in group)
                        {
                            // Status and progress changes for a file are posted to the root rather
                            // than made on this worker thread.
                            _root.Post(() =>
                            {
                                Debug.WriteTrace(
                                    "[import] importing {0} with signature {1}",
                                    importfile.Path, BitConverter.ToString(importfile.MediaFile.Signature ?? Array.Empty<byte>()));

                                _progress_filename = Path.GetFileName(importfile.Path);
                                _filestatus.Update(importfile.Path, FileStatus.InProgress);
                                OnChanged();
                            });

                            // transfer streams the bytes to the upload endpoint under this
                            // transaction and returns the new id. addfile sends the serialised
                            // MediaFile to the backend.
                            Func<Stream, String, Sooid> transfer = (s, n) => _PutMediaFile(remoteurl, transactionid, s, n);
                            Action<MediaFile> addfile = f => backend.AddFile(transactionid, f.ToByteArray());
                            
                            // The first file that fails stops the loop and cancels the
                            // transaction. The whole group is then retried, including files that
                            // were already added.
                            if (!_AddFileToTransaction(transfer, addfile, importfile))
                            {
                                Debug.WriteError("[import] error could not add file to transaction");
                                backend.Cancel(transactionid);
                                cx.Post(() =>
                                {
                                    _ReEnqueue(run);
                                    cb_done();
                                });
                                return;
                            }
                        }

                        cx.Post(() =>
                        {
                            // Commit runs on cx after every file has been added. On failure the
                            // transaction is cancelled and the group goes to _ReEnqueue.
                            backend.Commit(transactionid, commitResult =>
                            {
                                if (commitResult.IsFailure)
                                {
                                    Debug.WriteError("[import] error: " + commitResult.Status);
                                    backend.Cancel(transactionid);
                                    _LatchError(commitResult.Status);
                                    _ReEnqueue(run);
                                }
                                // Called on success and on failure alike, so the queue always
                                // hears back from the run.
                                cb_done();
                            });
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.WriteError("[import] error: " + e);
                        backend.Cancel(transactionid);
                        cx.Post(() =>
                        {
                            _LatchError(e);
                            _ReEnqueue(run);
                            cb_done();
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Copies a file into the transaction set
        /// </summary>
        ///
        /// <param name="transfer">
        /// Callback to tranfer the file to the broker, mapping a path to an ID
        /// </param>
        /// <param name="addfile">
        /// Adds the media file to the transaction, local or remote
        /// </param>
        ///
        /// <returns>success</returns>
        protected bool _AddFileToTransaction(
            Func<Stream, String, Sooid> transfer,
            Action<MediaFile> addfile,
            ImportFile importfile)
        {
            // first the file
            MediaFile mf;
            // Opens the file with FileShare.Read | FileShare.Delete so other processes can keep
            // reading or deleting it during the upload. An empty id from transfer is turned into
            // an exception so it goes through the same latch-and-return-false path.
            try
            {
                using (var s = File.Open(importfile.Path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
                {
                    // Path.GetExtension keeps the leading dot, so "Song.MP3" is sent as ".mp3".
                    var meidaid = transfer(s, Path.GetExtension(importfile.Path).ToLowerInvariant());
                    if (meidaid == Sooid.Empty)
                    {
                        throw new InvalidOperationException();
                    }
                    // Copies the tag-derived metadata into a new MediaFile that carries the id
                    // returned by the upload.
                    mf = new MediaFile(meidaid, importfile.MediaFile);
                }
            }
            catch (Exception e)
            {
                _LatchError(e);
                Debug.WriteWarning("Error copying file '" + importfile.Path + "': " + e);
                return false;
            }

            MediaFile coverfile = null;

            // The classification picks one of three branches: audio with a possible embedded
            // cover, an image that needs its dimensions, or any other file added as is.
            var classification = ImportFileClassifier.Classify(mf.Type);

            if (classification == ImportFileHandling.AudioWithEmbeddedCover)
            {
                // Only files whose tags report a cover format get a separate cover upload. Any
                // cover step that fails is logged and the audio file is still added.
                var tags = new Tags(mf.Tags);

                // Upload the embedded cover art as a separate image file
                if (tags.CoverFormat != null)
                {
                    if ((coverfile = _GetMediaFileForEmbeddedImage(Sooid.Empty, importfile.Path, importfile.MediaFile.TargetPath, tags)) != null)
                    {
                        ByteBuffer data;
                        if (Zalsabex.Media.ServiceManager.TagExtractionService.GetCover(importfile.Path, out data) == Zalsabex.Media.Status.Success)
                        {
                            try
                            {
                                using (var ms = new MemoryStream(data.Data, 0, data.Length))
                                {
                                    var coverid = transfer(ms, StorageUtils.GetExtensionForImageFileType(coverfile.Type));
                                    if (coverid == Sooid.Empty)
                                    {
                                        throw new InvalidOperationException();
                                    }
                                    // We need to copy the 'path' settings from the cover
                                    // file to the newly created copy since it will be
                                    // a different SOOID
                                    coverfile = new MediaFile(coverid, coverfile);
                                }

                                // Keys are joined with '|'. An existing value "A" becomes "A|B"
                                // when cover key B is appended.
                                if (!mf.Tags.ContainsKey("imagefilekeys"))
                                {
                                    mf.Tags.Replace("imagefilekeys", Sooid.Encode(coverfile.Key));
                                }
                                else
                                {
                                    mf.Tags.Replace("imagefilekeys", mf.Tags.First("imagefilekeys") + "|" + Sooid.Encode(coverfile.Key));
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.WriteWarning("Error uploading image file '" + importfile.Path + "': " + e);
                            }
                        }
                    }
                }
                // We import the audio file to its final destination
                addfile(mf);
            }
            else if (classification == ImportFileHandling.ImageWithDimensions)
            {
                // An image file is its own cover. It is added in the dimension step below rather
                // than here.
                coverfile = mf;
            }
            else
            {
                // Any other type is added with no extra steps.
                addfile(mf);
            }

            // Determine dimensions for image files
            if (coverfile != null)
            {
                // Reads the start of importfile.Path, detects its format and size, and stores them
                // as tags. A failure is only logged, and coverfile is still added without those
                // tags.
                try
                {
                    // try to get image info
                    using (var fs = LongPathFile.Open(importfile.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // A 64 KiB (65,536-byte) buffer, cleared to zero so that bytes past the
                        // end of a shorter file read as zeros.
                        var data = ByteBuffer.Get(64 * 1024);
                        for (int i = 0; i < data.Length; i++)
                        {
                            data.Data[i] = 0;

                        }
                        // Reads the smaller of the file length and 64 KiB. A 10,000-byte file
                        // fills 10,000 bytes and leaves the rest zero.
                        fs.ReadExactly(data.Data, 0, (int)Math.Min(fs.Length, 64 * 1024));
                        int width, height, bpp;
                        var format = Meltelio.Utils.DetectFormat(data.Data, out width, out height, out bpp);
                        // The buffer is released before the tags are written, because only the
                        // detected values are used after this point.
                        data.Release();
                        if (format == Meltelio.ImageFormat.Unknown)
                        {
                            Debug.WriteWarning("unknown image format for: " + importfile.Path);
                        }
                        // An Unknown format is still stored, together with whatever width, height
                        // and bpp the detector returned.
                        coverfile.Tags.Replace("image_format", format.ToString());
                        coverfile.Tags.Replace("width", width.ToString());
                        coverfile.Tags.Replace("height", height.ToString());
                        coverfile.Tags.Replace("bpp", bpp.ToString());
                    }
                }
                catch (Exception)
                {
                    Debug.WriteWarning("Failed to get image info: " + importfile.Path);
                }

                addfile(coverfile);
            }

            // Posted to the root, so the file shows as Imported before the transaction commits.
            // _ReEnqueue later counts these Imported files.
            _root.Post(() =>
            {
                _progress.Complete(1);
                _filestatus.Update(importfile.Path, FileStatus.Imported);
                OnChanged();
            });
            return true;
        }

        /// <summary>
        /// Builds the upload URL by appending the path and query to rooturl. The stream must
        /// support Length, and the response body is decoded as a Sooid. If rooturl is null only a
        /// relative path is left, and the Uri constructor throws on it.
        /// </summary>
        static Sooid _PutMediaFile(string rooturl, Guid transactionid, Stream toreadfrom, String extension)
        {
            var url = new Uri(
                rooturl +
                string.Format(
                    "/import/upload?transaction_id={0}&extension={1}&is_backpatch=false&length={2}",
                    transactionid,
                    extension,
                    toreadfrom.Length));

            return Sooid.Decode(_DoPut(url, toreadfrom));
        }

        /// <summary>
        /// Sends a hand-written HTTP/1.0 PUT over a TcpClient with Content-Length and Connection:
        /// close. It shuts down the sending half so the server sees the end of the body, then reads
        /// until the server closes the connection. Any status other than 200 throws WebException
        /// with the full response text. Otherwise it returns the trimmed body.
        /// </summary>
        static string _DoPut(Uri uri, Stream toreadfrom)
        {
            // Passed by ref to Eldelin.Utils.CopyStream, which receives it as a ref argument.
            bool isbenchmarking = false;

            using (var client = new TcpClient(uri.Host, uri.Port))
            using (var stream = client.GetStream())
            {
                // The path and query go in through {0}, and the length is appended directly before
                // the blank line that ends the headers.
                var headers = string.Format("" +
                    "PUT {0} HTTP/1.0\r\n" +
                    "Connection: close\r\n" +
                    "Content-Length: " + toreadfrom.Length.ToString() + "\r\n\r\n",
                    uri.PathAndQuery);
                
                var headertext = Encoding.ASCII.GetBytes(headers);
                stream.Write(headertext, 0, headertext.Length);
                // Write Data
                Eldelin.Utils.CopyStream(toreadfrom, stream, ref isbenchmarking);

                client.Client.Shutdown(SocketShutdown.Send);

                using (var ms = new MemoryStream())
                {
                    Base.Utils.CopyStream(stream, ms);
                    var data = ms.ToArray();
                    var text = Encoding.ASCII.GetString(data);
                    // With RemoveEmptyEntries, a response with an empty body gives only one
                    // element, so reading pair[1] throws.
                    var pair = text.Split(_headerbodyseparator, StringSplitOptions.RemoveEmptyEntries);
                    var header = pair[0];
                    var body = pair[1];

                    // Takes the first line of the header block and its second whitespace-separated
                    // token, for example "200" from "HTTP/1.0 200 OK".
                    var status = header.Split(_crlf, StringSplitOptions.RemoveEmptyEntries)[0].Split(_whitespace, StringSplitOptions.RemoveEmptyEntries)[1];
                    if (status != "200")
                    {
                        throw new WebException("Media file PUT failed with: " + text);
                    }

                    return body.Trim();
                }
            }
        }

        /// <summary>
        /// Re-imports the duplicates the user accepted. It sets IgnoreDuplicate on each file,
        /// clears the pending list, and enqueues them with the saved prefix length, which is then
        /// set back to 0.
        /// </summary>
        public void ImportDuplicates(IList<ImportFile> files, Location location)
        {
            foreach (var file in files)
            {
                file.IgnoreDuplicate = true;
                _filestatus.Update(file.Path, FileStatus.NotImporting);
            }

            _duplicatefiles.Clear();
            _Enqueue(new ImportFileGroup(files, location, _duplicateprefixlen, _root.LocalBroker.Settings.MachineName));
            _duplicateprefixlen = 0;
        }

        /// <summary>
        /// Calls cb_done directly if every file already has a MediaFile. Otherwise it builds the
        /// missing ones on a pool thread and posts cb_done back in finally, so the callback runs
        /// even if building throws. Files still without a MediaFile are then failed by _RunGroup.
        /// </summary>
        private void _TryGetMediaFiles(ImportFileGroup group, Action cb_done)
        {
            if (group.All(importfile => importfile.MediaFile != null))
            {
                cb_done();
            }
            else
            {
                CallingThread.Current.DoThreadPoolWork(cx =>
                {
                    try
                    {
                        bool firstfile = true;
                        string prefix = string.Empty;
                        DateTime nowdatetime = DateTime.Now;
                        DateTime dictvaluedt = DateTime.Now;
                        bool prefixRecentlyImported = false;
                        bool importContinuationInProgress = false;

                        foreach (var importfile in group)
                        {
                            if (importfile.MediaFile == null)
                            {

                                // The first file that needs a MediaFile fixes the prefix, the
                                // current time and the continuation check once for the whole
                                // group.
                                if (firstfile)
                                {
                                    // Use a consistant moment in time for all targetpath names produced
                                    // within this task

                                    prefix = importfile.Path.Substring(0, group.CommonPrefixLen);
                                    nowdatetime = DateTime.Now;

                                    // prefix is the group's common path prefix. A previous import
                                    // under the same prefix gives its stored time in dictvaluedt.
                                    prefixRecentlyImported = _recentimports.TryGetValue(prefix, out dictvaluedt);
                                    // Example: a time stored at 10:00 and a group at 10:04 gives
                                    // 240 s, which is within 300, so this is a continuation. At
                                    // 10:06 it is 360 s, so it is not.
                                    importContinuationInProgress = prefixRecentlyImported && (nowdatetime.Subtract(dictvaluedt).TotalSeconds <= _maximportgroupsecs);

                                    firstfile = false;
                                }

                                // Skipping the common prefix makes for smaller target paths
                                var filenamepart = importfile.Path.Substring(group.CommonPrefixLen);

                                string targetpath;

                                // Only a continuation reuses the stored time. Both other branches
                                // stamp the folder with nowdatetime.
                                if (prefixRecentlyImported)
                                {
                                    // We want a date that stays the same over successive imports for at least a grace period of _maximportgroupsecs
                                    if (importContinuationInProgress)
                                    {
                                        // The path is the machine name, then "imported at" with
                                        // the local time in a yyyy-MM-ddTHH-mm pattern, a literal
                                        // UTC label and the zzz offset, then the path after the
                                        // prefix.
                                        targetpath = group.MachineName + "/imported at " + dictvaluedt.ToString("yyyy'-'MM'-'dd'T'HH'-'mm UTCzzz") + "/" + filenamepart;
                                    }
                                    else
                                    {
                                        targetpath = group.MachineName + "/imported at " + nowdatetime.ToString("yyyy'-'MM'-'dd'T'HH'-'mm UTCzzz") + "/" + filenamepart;
                                    }
                                }
                                else
                                {
                                    targetpath = group.MachineName + "/imported at " + nowdatetime.ToString("yyyy'-'MM'-'dd'T'HH'-'mm UTCzzz") + "/" + filenamepart;
                                }

                                // The time is stored only when starting a new folder, so the
                                // window counts from the first import. Groups at 0, 4 and 8
                                // minutes share a folder up to 4, and the group at 8 minutes (480
                                // s) starts a new one.
                                if (!importContinuationInProgress)
                                {
                                    // Note the new recent-import datetime for this prefix
                                    _recentimports[prefix] = nowdatetime;
                                }

                                Log.WriteDebug("[import base] targetpath: " + targetpath);

                                // Stays null if tag extraction fails, which marks the file as
                                // failed later.
                                importfile.MediaFile = _GetMediaFile(Sooid.Empty, importfile.Path, targetpath);
                            }
                        }
                    }
                    finally
                    {
                        cx.Post(() => cb_done());
                    }
                });
            }
        }

        /// <summary>
        /// For audio files it extracts tags and returns null if that fails. Images get originalpath
        /// and possibly imagetype frontcover. Any other file gets no tags. Length, modification
        /// ticks and signature are read from the file on disk, and targetpath is used for all three
        /// path arguments.
        /// </summary>
        private static MediaFile _GetMediaFile(Sooid filekey, string path, string targetpath)
        {
            var tags = new Tags();
            if (StorageUtils.IsAudioFile(path))
            {
                Zalsabex.Media.Status result = Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(path, out tags);
                if (result != Zalsabex.Media.Status.Success)
                {
                    StorageUtils.Logger.WriteDebug("Failed to extract tags from '" + path + "': " + result);
                    return null;
                }
                tags.Replace("originalpath", path);
            }
            else if (StorageUtils.IsValidImage(path))
            {
                tags.Replace("originalpath", path);
                if (StorageUtils.IsFrontCoverImage(path))
                {
                    tags.Replace("imagetype", "frontcover");
                }
            }
            else
            {
                var type = StorageUtils.GetFileType(path);
            }
            long length;
            long lastModifiedTicks;
            LongPathFileInfo.GetStatTicks(path, out length, out lastModifiedTicks);

            MediaFile result2 = new MediaFile(filekey, targetpath, targetpath, targetpath, length,
                    lastModifiedTicks, FileSignature.Get(path), new LongPathFileInfo(path).Length,
                    ImportFileClassifier.MediaTypeForImport(StorageUtils.GetFileType(path)), tags);
            return result2;
        }

        /// <summary>
        /// Builds a MediaFile for the cover embedded in an audio file. It maps the cover format to
        /// a MediaFileType and throws on any other format. Length and modification ticks come from
        /// the parent audio file, while the signature and size come from the track's cover tags.
        /// </summary>
        static MediaFile _GetMediaFileForEmbeddedImage(Sooid imagekey, string path, string targetpath, Tags tracktags)
        {
            MediaFileType type;
            switch(tracktags.CoverFormat)
            {
                case Zalsabex.Media.ImageFormat.Jpeg:
                    type = MediaFileType.Image_Jpeg;
                    break;

                case Zalsabex.Media.ImageFormat.Png:
                    type = MediaFileType.Image_Png;
                    break;

                case Zalsabex.Media.ImageFormat.Gif:
                    type = MediaFileType.Image_Gif;
                    break;

                case Zalsabex.Media.ImageFormat.Webp:
                    type = MediaFileType.Webp;
                    break;

                case Zalsabex.Media.ImageFormat.Bmp:
                    type = MediaFileType.Image_Bmp;
                    break;

                default:
                    throw new Exception("unknown image format");
            }

            var tags = new MultiDictionary<String, String>();
            tags.Replace("originalpath", path);
            if (StorageUtils.IsFrontCoverImage(path))
            {
                tags.Replace("imagetype", "frontcover");
            }

            long length;
            long lastModifiedTicks;
            LongPathFileInfo.GetStatTicks(path, out length, out lastModifiedTicks);

            // Target path is the path for the image, which is different from the parent file
            targetpath = Path.ChangeExtension(targetpath, StorageUtils.GetExtensionForImageFileType(type));

            var image = new MediaFile(imagekey, targetpath, targetpath, targetpath, length, lastModifiedTicks,
                                          tracktags.CoverSignature, tracktags.CoverSize.GetValueOrDefault(),
                                          type, tags);
            return image;
        }
    }

    /// <summary>
    /// Represents the per-file import status
    /// </summary>
    public sealed class FileImportStatus
    {
        /// <summary>
        /// Back-reference used by OnChanged so that every per-file change also raises
        /// Import.Changed.
        /// </summary>
        private readonly Import _import;

        /// <summary>
        /// Holds one FileStatus per path, and its IsImportable decides which files _Enqueue keeps.
        /// </summary>
        private readonly ImportFileStatusMap _filestatus = new ImportFileStatusMap();

        public FileImportStatus(Import import)
        {
            _import = import;
        }

        public event Action<FileImportStatus> Changed;

        /// <summary>
        /// Every call raises both this Changed event and Import.Changed, even when the status is
        /// unchanged.
        /// </summary>
        public void Update(String path, FileStatus status)
        {
            _filestatus.Set(path, status);
            OnChanged();
        }

        public void ClearImported()
        {
            _filestatus.ClearImported();
            OnChanged();
        }

        public FileStatus GetFileImportStatus(String path)
        {
            return _filestatus.Get(path);
        }

        public bool IsImportable(string path)
        {
            return _filestatus.IsImportable(path);
        }

        /// <summary>
        /// Same behaviour as <see cref="ClearImported"/>.
        /// </summary>
        public void method_clear_imported() => ClearImported();

        public void OnChanged()
        {
            // Raises this object's listeners first, then the owning import's listeners.
            if (Changed != null) Changed(this);
            _import.OnChanged();
        }
    }

    /// <summary>
    /// Represents the import queue progress
    /// </summary>
    public sealed class FileImportProgress
    {
        public FileImportProgress(bool inprogress, Base.Status status, int total, int completed, string filename)
        {
            InProgress = inprogress;
            // The status is stored as its string form, the same cast Import uses for latched
            // errors.
            Status = (string)status;
            Total = total;
            Completed = completed;
            FileName = filename;
        }

        public bool InProgress { get; set; }

        public string Status { get; set; }

        public int Total { get; set; }

        public int Completed { get; set; }

        public string FileName { get; set; }
    }
}
