/*
 * Queues groups of local files for import into a library location, tracking each file's status and
 * the overall progress, and reports changes through the Changed event. Directory walks and file
 * lists become ImportFileGroup objects, which _Enqueue filters and queues. _SpinQueue then handles
 * one group at a time: it reads tags and builds target paths on a worker, asks the broker for
 * duplicates, sets duplicates aside for the duplicates handler, and uploads the rest inside a
 * remote import transaction. Each file is sent with a raw HTTP/1.0 PUT, and embedded cover art is
 * stored as its own media file. Queue and progress state change inside callbacks posted back with
 * cx.Post or _root.Post, and the queue stops advancing while _error holds a failure status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Media;
using Zalsabex.Storage;
using Eldelin;
using Eldelin.Client;
using Eldelin.Client.Models;
using Status = Base.Status;

namespace Eldelin.Client.Models
{
    /// <summary>
    /// Public entry points only validate input and enqueue work. File reads and uploads run as
    /// thread-pool work, and their results come back through posted callbacks.
    /// </summary>
    public class Import
    {
        /// <summary>
        /// Groups waiting to be processed; _SpinQueue dequeues one at a time.
        /// </summary>
        private readonly Queue<ImportFileGroup> _q = new Queue<ImportFileGroup>();
        /// <summary>
        /// Duplicates gathered across groups until the queue drains, then handed to _cb_duplicates
        /// together and cleared.
        /// </summary>
        private readonly ListDataSource<ImportFile> _duplicatefiles = new ListDataSource<ImportFile>();
        private const int FileBatchSize = 50;
        protected readonly RootBase _root;
        protected readonly FileImportStatus _filestatus;
        /// <summary>
        /// Common prefix length of the last group that had duplicates, so ImportDuplicates can
        /// rebuild that group the same way; reset to 0 afterwards.
        /// </summary>
        private int _duplicateprefixlen;
        /// <summary>
        /// True from the moment a group is dequeued until its completion callback runs, which keeps
        /// two groups from being processed at once.
        /// </summary>
        private bool _inprogress;
        /// <summary>
        /// Total counts files queued. Current counts files that failed, were skipped as duplicates,
        /// or had their upload started. OnChanged zeroes both once they are equal.
        /// </summary>
        protected int _progress_total;
        protected int _progress_current;
        protected string _progress_filename;
        /// <summary>
        /// Stays Success until a transfer, commit or copy fails; while it holds anything else,
        /// _SpinQueue returns without dequeuing.
        /// </summary>
        protected string _error = Status.Success;
        /// <summary>
        /// Maps a group's common path prefix to the time used in its "imported at" folder name, so
        /// repeat imports from the same prefix can share one folder.
        /// </summary>
        private Dictionary<string, DateTime> _recentimports = new Dictionary<string, DateTime>();
        private Action<IList<ImportFile>> _cb_duplicates;
        /// <summary>
        /// 300 seconds: the window in which a later import from the same prefix reuses the earlier
        /// folder time.
        /// </summary>
        private int _maximportgroupsecs = 5 * 60;

        public Import(RootBase root)
        {
            _root = root;
            _filestatus = new FileImportStatus(this);
        }

        public FileImportStatus FileImportStatus => _filestatus;

        /// <summary>
        /// Builds a new snapshot on every read, so callers see the values as they were at that
        /// moment.
        /// </summary>
        public FileImportProgress FileImportProgress => new FileImportProgress(
            _inprogress, _error, _progress_total, _progress_current, _progress_filename);

        /// <summary>
        /// A null or offline location logs a warning and returns without calling done. Otherwise
        /// one long-running worker is started per directory, and done gets Success right away,
        /// before any walk or import finishes.
        /// </summary>
        public void ImportFromDirectories(
            List<string> dirs, int prefixlen, Location? location, Action<string> done)
        {
            if (location is null) {
                Debug.WriteWarning("[import] no location provided");
                return;
            }
            if (!location.IsOnline) {
                Debug.WriteWarning("[import] chosen location is not available");
                return;
            }

            // Read once here and captured by each worker, so workers never touch settings
            // themselves.
            var machinename = _root.LocalBroker.Settings.MachineName;
            foreach (var dir in dirs) {
                CallingThread.Current.DoThreadPoolWorkLongRunning(
                    cx => _WalkDirectory(cx, dir, prefixlen, machinename, location));
            }
            done(Status.Success);
        }

        /// <summary>
        /// Recursive, depth-first walk on a worker thread. Each directory's own files become one
        /// group, so a tree with three folders yields three groups.
        /// </summary>
        private void _WalkDirectory(
            CallingThread cx, string dir, int prefixlen, string machinename, Location location)
        {
            string[] files;
            // A failure to list a directory skips that directory and everything below it. Sibling
            // directories are still walked, because the parent's loop calls each one separately.
            try {
                files = Directory.GetFiles(dir);
                // The status map and the queue are only changed on the posted thread. Marking the
                // files NotImporting first is what lets _Enqueue keep them, since it drops any
                // path with another status.
                cx.Post(() => {
                    foreach (var file in files) {
                        _filestatus.Update(file, FileStatus.NotImporting);
                    }
                    _Enqueue(new ImportFileGroup(files.Select(x => new ImportFile(x, null, false)),
                        location, prefixlen, machinename));
                });
                foreach (var subdir in Directory.GetDirectories(dir)) {
                    _WalkDirectory(cx, subdir, prefixlen, machinename, location);
                }
            }
            catch (Exception ex) {
                Debug.WriteWarning("[import] Error walking directory '" + dir + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Same location checks as ImportFromDirectories, but it runs on the caller's thread and
        /// builds a single group from the list.
        /// </summary>
        public void ImportFromFiles(
            IList<string> files, int prefixlen, Location? location, Action<string> done)
        {
            if (location is null) {
                Debug.WriteWarning("[import] no location provided");
                return;
            }
            if (!location.IsOnline) {
                Debug.WriteWarning("[import] chosen location is not available");
                return;
            }

            foreach (var file in files) {
                _filestatus.Update(file, FileStatus.NotImporting);
            }
            _Enqueue(new ImportFileGroup(files.Select(x => new ImportFile(x, null, false)),
                location, prefixlen, _root.LocalBroker.Settings.MachineName));
            done(Status.Success);
        }

        /// <summary>
        /// The handler gets the collected duplicates once, when the queue has fully drained.
        /// </summary>
        public void SetDuplicatesHandler(Action<IList<ImportFile>> cb_duplicates) => _cb_duplicates = cb_duplicates;

        public event Action<Import>? Changed;

        /// <summary>
        /// Once all queued work is counted, for example 10 of 10, both counters reset to 0, so the
        /// next batch starts from a fresh total.
        /// </summary>
        public void OnChanged()
        {
            if (_progress_current == _progress_total) {
                _progress_total = _progress_current = 0;
            }
            Changed?.Invoke(this);
        }

        /// <summary>
        /// Drops files whose status is anything but NotImporting, so a path already Queued or
        /// InProgress from an earlier group is not added twice. An empty result returns without
        /// notifying listeners.
        /// </summary>
        private void _Enqueue(ImportFileGroup group)
        {
            group.RemoveAll(importfile => _filestatus.GetFileImportStatus(importfile.Path) != FileStatus.NotImporting);
            if (group.Count == 0) {
                Debug.WriteTrace("[import] nothing to import.");
                return;
            }
            foreach (var importfile in group) {
                _filestatus.Update(importfile.Path, FileStatus.Queued);
            }
            _progress_total += group.Count;
            _q.Enqueue(group);
            // Starts this group at once if nothing is in progress; otherwise the group waits
            // behind the current one.
            _SpinQueue();
            OnChanged();
        }

        /// <summary>
        /// Every completion path below sets _inprogress to false and calls _SpinQueue again. This
        /// forms a loop that runs until the queue is empty or an error is recorded.
        /// </summary>
        private void _SpinQueue()
        {
            // If we're currently processing a group, or in an error state, then just do nothing.
            if (_inprogress || _error != Status.Success) {
                return;
            }
            // If we don't have anything left to do, then we're done, and we can exit.
            if (_q.Count == 0) {
                // Duplicates are reported only when no groups remain, so the handler sees all
                // duplicates from one run together.
                if (_duplicatefiles.Count > 0 && _cb_duplicates != null) {
                    _cb_duplicates(_duplicatefiles.ToArray());
                    _duplicatefiles.Clear();
                }
                _inprogress = false;
                _progress_filename = null;
                OnChanged();
                return;
            }
            // We've got stuff to do and nothing is currently in progress.  Let's tell people
            // we've started!
            if (!_inprogress) {
                _inprogress = true;
                _progress_filename = "";
                OnChanged();
            }
            // The group is taken off the queue before its async work starts. A failed upload puts
            // the whole group back through _Enqueue.
            var group = _q.Dequeue();
            var location = group.First().Directory;
            // Tag extraction may run on a worker; this continuation runs on the posting thread
            // once every file has a MediaFile or has failed.
            _TryGetMediaFiles(group, () => {
                var changedflag = false;
                // Iterates over a copy because files are removed from the group inside the loop.
                foreach (var importfile in group.ToArray()) {
                    if (importfile.MediaFile is null) {
                        group.Remove(importfile);
                        importfile.DeleteIfNeeded();
                        Debug.WriteTrace("[import] failed to extract tags from " + importfile.Path);
                        _filestatus.Update(importfile.Path, FileStatus.ImportFailed);
                        // Failed files count as finished so that progress can still reach the
                        // total.
                        _progress_current++;
                        changedflag = true;
                    }
                }
                if (changedflag) {
                    OnChanged();
                }

                // The broker returns one entry per detected duplicate, keyed by local path; each
                // entry's DuplicateOf is copied onto the matching ImportFile.
                _root.Broker.Library.FindImportDuplicates(group.Select(x => x.ToImportCandidate()), result => {
                    if (result.IsSuccess) {
                        Debug.WriteDebug("[import] of the {0} tracks imported, we found {1} duplicates (some may be three times or more, so the numbers won't add up nicely)", group.Count, result.Value.Count);

                        var path_mf_map = new Dictionary<string, ImportFile>();
                        foreach (var mf in group) {
                            path_mf_map[mf.Path] = mf;
                        }
                        foreach (var dupe in result.Value) {
                            path_mf_map[dupe.LocalFilePath].DuplicateOf = dupe.DuplicateOf;
                        }
                        // Files flagged as duplicates leave the group. Suppressed ones only have
                        // DeleteIfNeeded called; the others wait in _duplicatefiles for the
                        // handler.
                        var importdupes = group.Where(x => x.IsDuplicate).ToArray();
                        if (importdupes.Length != 0) {
                            foreach (var dupe in importdupes) {
                                Debug.WriteDebug("[import] ignoring duplicate file: {0}", dupe.Path);
                                group.Remove(dupe);
                                if (dupe.SuppressDuplicate) {
                                    Debug.WriteTrace("[import] suppressing duplicate " + dupe.Path);
                                    dupe.DeleteIfNeeded();
                                }
                                else {
                                    _duplicatefiles.Add(dupe);
                                }
                                _filestatus.Update(dupe.Path, FileStatus.SkippedDuplicate);
                            }
                            _progress_current += importdupes.Length;
                            // Saved so that ImportDuplicates can cut target paths at the same
                            // point if the user imports these duplicates anyway.
                            _duplicateprefixlen = group.CommonPrefixLen;
                            OnChanged();
                        }

                        // If every file turned out to be a duplicate, the upload step is skipped
                        // and the queue moves straight to the next group.
                        if (group.Count != 0) {
                            _ImportFiles(group, () => {
                                _inprogress = false;
                                _SpinQueue();
                            });
                        }
                        else {
                            _inprogress = false;
                            _SpinQueue();
                        }
                    }
                    else {
                        // If the lookup fails, the group is not imported and the queue moves on to
                        // the next group.
                        Debug.WriteWarning("failed to find import duplicates: " + PP.ToPrettyString(result));
                        _inprogress = false;
                        _SpinQueue();
                    }
                });
            });
        }

        /// <summary>
        /// Looks up the base URL of the remote broker whose id matches the current broker; if there
        /// is no match, url stays null. The upload then goes through the remote import backend.
        /// </summary>
        private void _ImportFiles(ImportFileGroup group, Action cb_done)
        {
            Debug.WriteInfo("[import] Performing actual import");
            if (group.Count == 0) {
                cb_done();
                return;
            }

            // Set only if a matching broker is found in the loop below.
            string? url = null;
            foreach (var broker in _root.LocalBroker.DistributedBroker.AllRemoteBrokers) {
                if (broker.BrokerId == _root.Broker.BrokerId) {
                    url = broker.BaseUrl;
                    break;
                }
            }

            _ImportFilesRemotely(group, cb_done, _root.Broker.RemoteImport, url);
        }

        /// <summary>
        /// Begin opens a transaction on the group's location. A worker then uploads the files one
        /// after another and posts the commit back. Any failure cancels the transaction and
        /// re-enqueues the whole group with statuses reset to NotImporting.
        /// </summary>
        private void _ImportFilesRemotely(ImportFileGroup group, Action cb_done, RemoteImport backend, string remoteurl)
        {
            backend.Begin(group.Location.LocationId, result => {
                CallingThread.Current.DoThreadPoolWorkLongRunning(cx => {
                    var transactionid = Guid.Empty;

                    Debug.WriteInfo("[import] begin remote import");

                    try {
                        if (result.IsFailure) {
                            Debug.WriteError("[import] error: " + result.Status);
                            cx.Post(() => cb_done());
                            return;
                        }

                        // The transaction id from Begin is used for every upload, for AddFile, and
                        // for Commit or Cancel.
                        transactionid = result.Value;
                        foreach (var importfile in group) {
                            // Posted before each transfer, so the progress bar and file name move
                            // forward when an upload starts, not when it ends.
                            _root.Post(new Action(() => {
                                _progress_current++;
                                Debug.WriteTrace("[import] importing {0} with signature {1}", importfile.Path, BitConverter.ToString(importfile.MediaFile!.Signature ?? Array.Empty<byte>()));
                                _progress_filename = Path.GetFileName(importfile.Path);
                                _filestatus.Update(importfile.Path, FileStatus.InProgress);
                                OnChanged();
                            }));

                            // The transfer delegate PUTs the bytes and returns their storage key.
                            // The addfile delegate sends the serialized MediaFile metadata to the
                            // backend.
                            var success = _AddFileToTransaction(
                                (s, n) => _PutMediaFile(remoteurl, transactionid, s, n),
                                f => backend.AddFile(transactionid, f.ToByteArray()),
                                importfile);

                            if (!success) {
                                Debug.WriteError("[import] error could not add file to transaction");
                                backend.Cancel(transactionid);
                                cx.Post(() => {
                                    // Keeps the first error. If _error is already set, it is not
                                    // overwritten with NotAvailable.
                                    if (_error == Status.Success) {
                                        _error = Status.NotAvailable;
                                    }
                                    // cb_done runs before the re-enqueue: _SpinQueue then sees
                                    // _error set and returns, so the re-queued group waits in _q
                                    // instead of restarting.
                                    cb_done();
                                    foreach (var mf in group) {
                                        _filestatus.Update(mf.Path, FileStatus.NotImporting);
                                    }
                                    _Enqueue(group);
                                });

                                return;
                            }
                        }

                        // Commit is issued from the posting thread, only after every file in the
                        // group has been added.
                        cx.Post(() => {
                            backend.Commit(transactionid, commitResult => {
                                if (commitResult.IsFailure) {
                                    Debug.WriteError("[import] error: " + commitResult.Status);
                                    backend.Cancel(transactionid);
                                    // A failed commit stores its status directly, which halts the
                                    // queue with the group re-queued.
                                    _error = commitResult.Status;
                                    foreach (var mf in group) {
                                        _filestatus.Update(mf.Path, FileStatus.NotImporting);
                                    }
                                    _Enqueue(group);
                                }

                                cb_done();
                            });
                        });
                    }
                    catch (Exception e) {
                        // Only three exception types are mapped to a status. Any other type leaves
                        // _error as it is, so the re-enqueued group can be picked up again by the
                        // next _SpinQueue pass.
                        Debug.WriteError("[import] error: " + e);
                        backend.Cancel(transactionid);

                        cx.Post(() => {
                            if (e is UnauthorizedAccessException) {
                                _error = Status.Unauthorized;
                            }
                            else if (e is IOException) {
                                _error = Status.QuotaExceeded;
                            }
                            else if (e is TransactionFailedException) {
                                _error = Status.NotAvailable;
                            }

                            cb_done();
                            foreach (var mf in group) {
                                _filestatus.Update(mf.Path, FileStatus.NotImporting);
                            }
                            _Enqueue(group);
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Same per-file loop, but against a local storage transaction, with a commit at the end.
        /// Exceptions are only logged, and cb_done is always posted from the finally block.
        /// </summary>
        private void _ImportFilesLocally(ImportFileGroup group, Action cb_done, IMutableStorageBackend backend)
        {
            CallingThread.Current.DoThreadPoolWorkLongRunning(cx => {
                try {
                    using (var tx = backend.BeginTransaction()) {
                        foreach (var importfile in group) {
                            _root.Post(new Action(() => {
                                _progress_current++;
                                Debug.WriteTrace("[import] importing {0} with signature {1}", importfile.Path, BitConverter.ToString(importfile.MediaFile!.Signature ?? Array.Empty<byte>()));
                                _progress_filename = Path.GetFileName(importfile.Path);
                                _filestatus.Update(importfile.Path, FileStatus.InProgress);
                                OnChanged();
                            }));

                            _AddFileToTransaction(
                                (s, n) => tx.TransferTempFile(s, n, false, s.Length),
                                f => tx.AddFile(f),
                                importfile);
                        }

                        tx.Commit();
                    }
                }
                catch (Exception e) {
                    Debug.WriteError("[import] error: " + e);
                }
                finally {
                    cx.Post(() => cb_done());
                }
            });
        }

        /// <summary>
        /// Copies the file through transfer and treats Sooid.Empty as a failure. Audio files get
        /// their embedded cover stored as a separate image file, and image files get format and
        /// size tags. It returns false only when the main copy fails; cover or image-info errors
        /// are logged and the import goes on.
        /// </summary>
        protected bool _AddFileToTransaction(
            Func<Stream, String, Sooid> transfer, Action<MediaFile> addfile, ImportFile importfile)
        {
            try {
                MediaFile mediafile;
                try {
                    using (var input = File.Open(
                        importfile.Path, FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.Read)) {
                        var key = transfer(input, Path.GetExtension(importfile.Path).ToLowerInvariant());
                        if (key == Sooid.Empty) {
                            throw new InvalidOperationException();
                        }
                        mediafile = new MediaFile(key, importfile.MediaFile!);
                    }
                }
                catch (Exception e) {
                    // Only the inner exception's type is examined. For example, an IOException
                    // wrapped by the transfer becomes QuotaExceeded, while a top-level
                    // WebException from _DoPut leaves _error unchanged.
                    if (e.InnerException is UnauthorizedAccessException) {
                        _error = Status.Unauthorized;
                    }
                    else if (e.InnerException is IOException) {
                        _error = Status.QuotaExceeded;
                    }
                    else if (e.InnerException is TransactionFailedException) {
                        _error = Status.NotAvailable;
                    }
                    Debug.WriteWarning("Error copying file '" + importfile.Path + "': " + e);
                    return false;
                }

                MediaFile? imagefile = null;

                if (mediafile.IsAudio) {
                    var track = new Tags(mediafile.Tags);
                    if (track.CoverFormat != null) {
                        // An unsupported cover format throws inside _GetMediaFileForEmbeddedImage.
                        // That exception is not caught here; it leaves this method after the
                        // finally runs.
                        if ((imagefile = _GetMediaFileForEmbeddedImage(Sooid.Empty, importfile.Path, importfile.MediaFile.TargetPath, track))
                            != null) {
                            ByteBuffer buf;
                            if (ServiceManager.TagExtractionService.GetCover(importfile.Path, out buf) == Zalsabex.Media.Status.Success) {
                                try {
                                    using (var stream = new MemoryStream(buf.Data, 0, buf.Length)) {
                                        var imagekey = transfer(stream, StorageUtils.GetExtensionForImageFileType(imagefile.Type));

                                        if (imagekey == Sooid.Empty) {
                                            throw new InvalidOperationException();
                                        }

                                        imagefile = new MediaFile(imagekey, imagefile);
                                    }

                                    // Cover keys are joined with "|": an existing value "k1"
                                    // becomes "k1|k2".
                                    if (!mediafile.Tags.ContainsKey("imagefilekeys")) {
                                        mediafile.Tags.Replace("imagefilekeys", Sooid.Encode(imagefile.Key));
                                    } else {
                                        mediafile.Tags.Replace("imagefilekeys", mediafile.Tags.First("imagefilekeys") + "|" + Sooid.Encode(imagefile.Key));
                                    }
                                }
                                catch (Exception imgException) {
                                    Debug.WriteWarning("Error uploading image file '" + importfile.Path + "': " + imgException);
                                }
                            }
                        }
                    }
                    // Added after the cover key is written into the tags, so the stored audio
                    // metadata includes the imagefilekeys link.
                    addfile(mediafile);
                }
                else if (mediafile.IsImage) {
                    imagefile = mediafile;
                }
                if (imagefile != null) {
                    try {
                        using (var f = Base.IO.LongPathFile.Open(importfile.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                            // The buffer is cleared first so that, for a file shorter than 64 KiB,
                            // the bytes past its end are zero rather than leftover contents.
                            var data = ByteBuffer.Get(65536);
                            for (var j = 0; j < data.Length; j++) {
                                data.Data[j] = 0;
                            }
                            f.Read(data.Data, 0, 65536);
                            var format = Meltelio.Utils.DetectFormat(
                                data.Data,
                                out int width, out int height, out int bitDepth);
                            data.Release();
                            if (format == Meltelio.ImageFormat.Unknown) {
                                Debug.WriteWarning("unknown image format for: " + importfile.Path);
                            }
                            imagefile.Tags.Replace("image_format", format.ToString());
                            imagefile.Tags.Replace("width", width.ToString());
                            imagefile.Tags.Replace("height", height.ToString());
                            imagefile.Tags.Replace("bpp", bitDepth.ToString());
                        }
                    }
                    catch (Exception) {
                        Debug.WriteWarning("Failed to get image info: " + importfile.Path);
                    }
                    addfile(imagefile);
                }

                // The Imported status is posted back, so listeners see it on the same thread as
                // the other status changes.
                _root.Post(new Action(() => {
                    _filestatus.Update(importfile.Path, FileStatus.Imported);
                    OnChanged();
                }));
                return true;
            }
            finally {
                // Runs on every exit, including a false return or an exception thrown from the
                // cover handling.
                importfile.DeleteIfNeeded();
            }
        }

        /// <summary>
        /// The query carries the transaction id, the lowercased extension and the stream length.
        /// The response body is decoded into the storage key.
        /// </summary>
        private static Sooid _PutMediaFile(string rooturl, Guid transactionid, Stream toreadfrom, string extension)
        {
            return Sooid.Decode(
                _DoPut(
                    new Uri(rooturl + $"/import/upload?transaction_id={transactionid}&extension={extension}&is_backpatch=false&length={toreadfrom.Length}"),
                    toreadfrom));
        }

        /// <summary>
        /// Speaks HTTP/1.0 over a raw TcpClient. Content-Length comes from Stream.Length, so the
        /// stream must know its length, as the FileStream and MemoryStream used here do.
        /// </summary>
        private static string _DoPut(Uri uri, Stream toreadfrom)
        {
            var cancel = false;
            using (var client = new TcpClient(uri.Host, uri.Port)) {
                using (var stream = client.GetStream()) {
                    var toSend = $"PUT {uri.PathAndQuery} HTTP/1.0\r\n" + "Connection: close\r\n" +
                        "Content-Length: " + toreadfrom.Length + "\r\n\r\n";
                    var toSendBuffer = Encoding.ASCII.GetBytes(toSend);
                    stream.Write(toSendBuffer, 0, toSendBuffer.Length);
                    Utils.CopyStream(toreadfrom, stream, ref cancel);
                    // Closing the send side tells the server the body is complete. The server then
                    // sends its response and closes, which ends the CopyTo below.
                    client.Client.Shutdown(SocketShutdown.Send);
                    using (var ms = new MemoryStream()) {
                        stream.CopyTo(ms);
                        var response = ms.ToArray();
                        var responseString = Encoding.ASCII.GetString(response);
                        // Headers are the text before the first blank line and the body is the
                        // part after it. The status code is the second token of the status line,
                        // so "HTTP/1.0 200 OK" gives "200".
                        var splitParts = responseString.Split(new string[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        var headers = splitParts[0];
                        var result = splitParts[1];
                        var statusCode = headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)[0].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1];
                        if (statusCode != "200")
                            throw new WebException("Media file PUT failed with: " + responseString);
                        return result.Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Sets IgnoreDuplicate on each file, resets its status so _Enqueue accepts it, and queues
        /// the files as one group. These files already have a MediaFile, so _TryGetMediaFiles
        /// leaves their target paths untouched.
        /// </summary>
        public void ImportDuplicates(IList<ImportFile> files, Location? location)
        {
            foreach (var file in files) {
                file.IgnoreDuplicate = true;
                _filestatus.Update(file.Path, FileStatus.NotImporting);
            }
            _duplicatefiles.Clear();
            _Enqueue(new ImportFileGroup(files, location, _duplicateprefixlen, _root.LocalBroker.Settings.MachineName));
            _duplicateprefixlen = 0;
        }

        /// <summary>
        /// Does nothing on a worker if every file already has a MediaFile. Otherwise each target
        /// path becomes the machine name, then "/imported at " plus a folder time, then the file
        /// path after the group's common prefix. For example, prefix "C:\Music\" and path
        /// "C:\Music\A\b.mp3" give the partial "A\b.mp3".
        /// </summary>
        private void _TryGetMediaFiles(ImportFileGroup group, Action cb_done)
        {
            if (group.All(importfile => importfile.MediaFile != null)) {
                cb_done();
                return;
            }
            CallingThread.Current.DoThreadPoolWork(cx => {
                try {
                    var filenamesetup = false;

                    String prefix = string.Empty;
                    var date = DateTime.Now;
                    var prevdate = DateTime.Now;
                    bool haspreviousimports = false;
                    var importwithinrecentime = false;

                    foreach (var importfile in group) {
                        if (importfile.MediaFile == null) {
                            // Prefix and folder time are worked out once per group, from the first
                            // file that still lacks a MediaFile.
                            if (!filenamesetup) {
                                prefix = importfile.Path.Substring(0, group.CommonPrefixLen);
                                date = DateTime.Now;
                                haspreviousimports = _recentimports.TryGetValue(prefix, out prevdate);
                                // A previous import at time t is reused if now is t+120s. At
                                // t+400s, past the 300-second window, the current time is used
                                // instead.
                                importwithinrecentime = haspreviousimports && date.Subtract(prevdate).TotalSeconds <= _maximportgroupsecs;
                                filenamesetup = true;
                            }

                            var partial = importfile.Path.Substring(group.CommonPrefixLen);
                            String targetpath;
                            if (haspreviousimports) {
                                if (importwithinrecentime) {
                                    // The format gives year-month-day, T, hour-minute joined by
                                    // hyphens, then the literal "UTC" followed by the local
                                    // offset.
                                    targetpath = group.MachineName + "/imported at " + prevdate.ToString("yyyy'-'MM'-'dd'T'HH'-'mm UTCzzz") + "/" + partial;
                                }
                                else {
                                    targetpath = group.MachineName + "/imported at " + date.ToString("yyyy'-'MM'-'dd'T'HH'-'mm UTCzzz") + "/" + partial;
                                }
                            }
                            else {
                                targetpath = group.MachineName + "/imported at " + date.ToString("yyyy'-'MM'-'dd'T'HH'-'mm UTCzzz") + "/" + partial;
                            }
                            // The record is updated only when a new folder time is chosen. A run
                            // of imports each within 5 minutes of the first therefore stays in the
                            // first one's folder.
                            if (!importwithinrecentime) {
                                _recentimports[prefix] = date;
                            }
                            Log.WriteDebug("[import base] targetpath: " + targetpath);
                            importfile.MediaFile = _GetMediaFile(Sooid.Empty, importfile.Path,
                                targetpath);
                        }
                    }
                }
                finally {
                    // Posted from the finally block, so the queue continues even if building
                    // target paths or reading tags throws.
                    cx.Post(() => cb_done());
                }
            });
        }

        /// <summary>
        /// Audio whose tags cannot be read returns null, and _SpinQueue marks that file
        /// ImportFailed. The MediaFile is built with the key passed in; _AddFileToTransaction later
        /// wraps it with the real storage key. The target path fills all three path fields.
        /// </summary>
        private static MediaFile? _GetMediaFile(Sooid filekey, string path, string targetpath)
        {
            var tags = new Tags();
            if (StorageUtils.IsAudioFile(path)) {
                var status = ServiceManager.TagExtractionService.GetTags(path, ref tags);
                if (status != Zalsabex.Media.Status.Success) {
                    StorageUtils.Logger.WriteDebug("Failed to extract tags from '" + path + "': " + status);
                    return null;
                }
                tags.Replace("originalpath", path);
            }
            else if (StorageUtils.IsValidImage(path)) {
                tags.Replace("originalpath", path);
                if (StorageUtils.IsFrontCoverImage(path)) {
                    tags.Replace("imagetype", "frontcover");
                }
            }
            else {
                StorageUtils.GetFileType(path);
            }

            long created, modified;
            Base.IO.LongPathFileInfo.GetStatTicks(path, out created, out modified);
            var mf = new MediaFile(
                filekey, targetpath, targetpath, targetpath, created, modified,
                Utils.GetFileSignature(path), new Base.IO.LongPathFileInfo(path).Length,
                StorageUtils.GetFileType(path), tags);
            return mf;
        }

        /// <summary>
        /// Maps the track's cover format to an image file type; any other format throws. Created
        /// and modified times come from the audio file, while signature and size come from the
        /// cover data recorded in the track tags.
        /// </summary>
        private static MediaFile _GetMediaFileForEmbeddedImage(Sooid imagekey, string path, string targetpath, Tags tracktags)
        {
            MediaFileType filetype;
            switch (tracktags.CoverFormat) {
                case ImageFormat.Png: filetype = MediaFileType.PngImage; break;
                case ImageFormat.Jpeg: filetype = MediaFileType.JpegImage; break;
                case ImageFormat.Bmp: filetype = MediaFileType.BmpImage; break;
                case ImageFormat.Gif: filetype = MediaFileType.GifImage; break;
                case ImageFormat.WindowsMedia: filetype = MediaFileType.WdpImage; break;
                default: throw new Exception("unknown image format");
            }

            var tags = new MultiDictionary<string, string>();
            tags.Replace("originalpath", path);
            if (StorageUtils.IsFrontCoverImage(path)) {
                tags.Replace("imagetype", "frontcover");
            }

            long created, modified;
            Base.IO.LongPathFileInfo.GetStatTicks(path, out created, out modified);

            // The cover takes the audio file's target path with the extension for its image type,
            // so it sits beside the track in the same folder.
            targetpath = Path.ChangeExtension(targetpath, StorageUtils.GetExtensionForImageFileType(filetype));

            var mf = new MediaFile(
                imagekey, targetpath, targetpath, targetpath, created, modified,
                tracktags.CoverSignature, tracktags.CoverSize.GetValueOrDefault(), filetype, tags);
            return mf;
        }
    }
}
