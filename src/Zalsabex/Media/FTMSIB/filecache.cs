using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Base;

namespace Zalsabex.Media.FTMSIB
{
    /// <summary>
    /// Represent of file on disk which block downloader can fill
    /// </summary>
    public class FileCache : IDisposable
    {
        /// <summary>
        /// Parameters
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// maximum bandwidth
            /// </summary>
            public uint bandwidth = 0;
            /// <summary>
            /// block size
            /// </summary>
            public uint blockSize = 32768;
            /// <summary>
            /// length in seconds
            /// </summary>
            public int lengthSeconds = -1;
        }

        /// <summary>
        /// Download status
        /// </summary>
        public enum DownloadStatus
        {
            /// <summary>
            /// download has not started yet
            /// </summary>
            DownloadNotStarted = 0,
            /// <summary>
            /// file length was retrieved
            /// </summary>
            FileLengthRetrieved,
            /// <summary>
            /// first block of file has been retrieved
            /// </summary>
            FirstBlockRetrieved,
            /// <summary>
            /// end of file has been reached while downloading blocks
            /// </summary>
            EndOfFileReached,
            /// <summary>
            /// all blocks of the file have been downloaded
            /// </summary>
            AllBlocksDownloaded,
            /// <summary>
            /// something hard to recover happened
            /// </summary>
            UnrecoverableError
        };

        /// <summary>
        /// call back handling file status change
        /// </summary>
        /// <param name="cache">cache being changed</param>
        /// <param name="status">new download status</param>
        /// <param name="accessTimeout">whether cache access time is in timeout</param>
        /// <param name="openFiles">number of open files on cache</param>
        public delegate void StatusChangeCallBack(FileCache cache, DownloadStatus status, bool accessTimeout, int openFiles);
        private StatusChangeCallBack _statusChangeCb;
        public string ShortID { get; set; }
        private DateTimeOffset _lastAccess = DateTimeOffset.UtcNow;
        private object _disposed = new object();
        private object _sync = new object();
        private object _syncProp = new object();
        private uint _zeroByteRetryCount = 0;
        /// <summary>
        /// Stops the zero-byte retry loop: on the third consecutive failure with nothing cached and
        /// the length known, the cache becomes UnrecoverableError instead of requesting again.
        /// </summary>
        private const uint MAX_ZERO_BYTE_RETRIES = 3;
        private Parameters _p;
        private string _fileCachePath;
        private BlockEncrypter _blockEncrypter;
        private ulong _blockEncrypterFile;
        private InterlockHelper _interlockHelper;
        private FileStream _fs;
        /// <summary>
        /// Count of File objects holding this cache; never goes below zero because DecRef clamps at
        /// 0. Block-chaining after a completed request happens only while it is above zero.
        /// </summary>
        private volatile int _openFiles;
        private BlockDownloaderInterface _blockDownloader;
        /// <summary>
        /// Indices of blocks already written (encrypted) to _fs at offset blockSize * index;
        /// guarded by _sync.
        /// </summary>
        private HashSet<uint> _blockCached = new HashSet<uint>();
        /// <summary>
        /// One shared future per block index still in flight; several readers of the same block
        /// wait on the same future, and it is removed once the block arrives.
        /// </summary>
        private Dictionary<uint, BlockFuture> _pendingRequests = new Dictionary<uint, BlockFuture>();
        private DownloadStatus _downloadStatus;
        private int _nextFileId = 1;
        private double _averageDownloadKbps = 0;
        private Dictionary<string, int> _filePriority = new Dictionary<string, int>();
        /// <summary>
        /// Index of the block most recently asked for by a reader; _ComputeBlockPriority measures
        /// distances from it.
        /// </summary>
        private volatile uint _lastRequestedBlock = 0;
        /// <summary>
        /// Readers currently waiting on a future; while above zero AccessTimeOut reports false, so
        /// an idle check never fires during a blocked read.
        /// </summary>
        private int _pendingReadRequests = 0;
        /// <summary>
        /// download last access time
        /// </summary>
        public DateTimeOffset LastAccess
        {
            get
            {
                lock (_syncProp)
                {
                    return _lastAccess;
                }
            }
        }
        /// <summary>
        /// download status
        /// </summary>
        public DownloadStatus downloadStatus
        {
            get
            {
                lock (_syncProp)
                {
                    return _downloadStatus;
                }
            }
            set
            {
                bool changed = false;
                int openFiles = 0;
                // The callback runs outside _syncProp, so a callback that reads properties taking
                // the same lock does not deadlock; it fires only on an actual change.
                lock (_syncProp)
                {
                    if (value != _downloadStatus)
                    {
                        _downloadStatus = value;
                        changed = true;
                    }
                    openFiles = _openFiles;
                }
                if (changed)
                {
                    _statusChangeCb?.Invoke(this, value, AccessTimeOut, openFiles);
                }
            }
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="uri">uri to be downloaded to cache</param>
        /// <param name="fileCachePath">path to file to create the cache</param>
        /// <param name="blockEncrypter">encrypter/decrypter of cached data</param>
        /// <param name="interlockHelper">helps us perform expensive operation while can't take lock</param>
        /// <param name="p">parameters</param>
        /// <param name="statusChangeCb">call for status changes</param>
        public FileCache(Uri uri, string fileCachePath, BlockEncrypter blockEncrypter, InterlockHelper interlockHelper, Parameters p, StatusChangeCallBack statusChangeCb)
        {
            if (uri.AbsoluteUri.Contains("qobuz"))
            {
                ShortID = "qo";
            }
            else if (uri.AbsoluteUri.Contains("tidal"))
            {
                ShortID = "ti";
            }
            else if (uri.AbsoluteUri.Contains("dropbox"))
            {
                ShortID = "db";
            }
            else if (uri.AbsoluteUri.Contains("kkbox"))
            {
                ShortID = "kk";
            }
            else
            {
                ShortID = "xx";
            }
            // The hash is formatted to 8 hex digits, so ShortID is the prefix followed by
            // something like "/1A2B3C4D". It serves only for log correlation and is not stable
            // across process runs.
            ShortID += $"/{uri.AbsoluteUri.GetHashCode():X8}";

            _blockEncrypter = blockEncrypter;
            _blockEncrypterFile = blockEncrypter.NewFile();
            _interlockHelper = interlockHelper;
            _lastAccess = DateTimeOffset.UtcNow;
            _p = p;
            _fileCachePath = fileCachePath;
            try
            {
                // FileShare.None keeps other openers off the cache file for as long as this cache
                // lives. The buffer holds ten blocks, e.g. 327680 bytes with the default 32768
                // block size.
                _fs = new FileStream(_fileCachePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, (int)_p.blockSize * 10);
            }
            catch (Exception)
            {
                Log.WriteCritical("FTMSI-B error creating file cache " + _fileCachePath);
                throw;
            }

            _statusChangeCb = statusChangeCb;

            BlockDownloaderInterface.Parameters bdiParam = new BlockDownloaderInterface.Parameters();
            bdiParam.blockSize = p.blockSize;
            // Bandwidth is applied afterwards through BandwidthLimit, not at construction.
            bdiParam.maxBandwidth = 0;
            lock (_sync)
            {
                if (StaticFlags.enabledOpenEndedRequests)
                {
                    _blockDownloader = new OEBlockDownloader(uri, ShortID, bdiParam, interlockHelper, _OnBlockReceived, _OnBlockRequestComplete, _OnFileInfo);
                }
                else
                {
                    _blockDownloader = new BlockDownloader(uri, ShortID, bdiParam, interlockHelper, _OnBlockReceived, _OnBlockRequestComplete, _OnFileInfo);
                }

                string uriForLog = LogRedaction.UrlForLog(uri.ToString());
                Log.WriteInfo($"FTMSI-B new FileCache {ShortID}\n>>> {_fileCachePath}\n>>> {uriForLog}");
            }

            // Starts the download at block 0 with the lowest priority; no future is wanted, only
            // the fetch.
            _DoRequest(0, uint.MaxValue);
        }

        /// <summary>
        /// block downloader uri
        /// </summary>
        public Uri uri { get { return _blockDownloader.uri; } }
        /// <summary>
        /// whether download is complete
        /// </summary>
        public bool DownloadComplete { get { return downloadStatus == DownloadStatus.AllBlocksDownloaded; } }
        /// <summary>
        /// download average bandwidth in k bits per second
        /// </summary>
        public double AverageDownloadKbps { get { return _averageDownloadKbps; } }
        /// <summary>
        /// return number of open download files
        /// </summary>
        public int OpenFiles { get { lock (_sync) { return _openFiles; } } }

        /// <summary>
        /// get the ID of a file in cache
        /// </summary>
        public int GetFileID()
        {
            lock (_sync)
            {
                int nfi = _nextFileId;
                _nextFileId = _nextFileId + 1;
                return nfi;
            }
        }
        /// <summary>
        /// notify file priority
        /// </summary>
        /// <param name="fileId">file id</param>
        /// <param name="domain">domain where we'll search for the file or validation key</param>
        /// <param name="p">file priority; higher numbers for higher priority</param>
        public void NotifyFilePriority(int fileId, string domain, int p)
        {
            lock (_syncProp)
            {
                _filePriority[domain] = p;
            }
        }
        /// <summary>
        /// returns whether a file with a domain is present in the cache
        /// </summary>
        /// <param name="domain">domain where to look at</param>
        /// <param name="fp">returned file priority in domain</param>
        public bool GetFilePriority(string domain, out int fp)
        {
            lock (_syncProp)
            {
                return _filePriority.TryGetValue(domain, out fp);
            }
        }
        /// <summary>
        /// whether cache access is in timeout
        /// </summary>
        public bool AccessTimeOut
        {
            get
            {
                lock (_syncProp)
                {
                    if (_pendingReadRequests > 0)
                    {
                        return false;
                    }
                    // Access counts as timed out once more than one second has passed since the
                    // last request or completion with no read pending.
                    long kAccessTimeOutMilliseconds = 1 * 1000;
                    TimeSpan sinceLastAccess = DateTimeOffset.UtcNow.Subtract(LastAccess);
                    return sinceLastAccess.TotalMilliseconds > kAccessTimeOutMilliseconds;
                }
            }
        }
        /// <summary>
        /// whether download is active
        /// </summary>
        public bool DownloadActive
        {
            get
            {
                return IsDownloadActive(downloadStatus);
            }
        }
        static internal bool IsDownloadActive(DownloadStatus s)
        {
            return s != DownloadStatus.UnrecoverableError && s != DownloadStatus.AllBlocksDownloaded;
        }
        /// <summary>
        /// special property to set and get the cache bandwidth
        /// </summary>
        public uint BandwidthLimit
        {
            get
            {
                return _p.bandwidth;
            }
            set
            {
                lock (_sync)
                {
                    _p.bandwidth = value;
                    _blockDownloader.SetBandwidthLimit(value);
                }
            }
        }
        /// <summary>
        /// increase ref count of cache
        /// </summary>
        /// <param name="fileId"></param>
        public void IncRef(int fileId)
        {
            int openFiles = 0;
            lock (_syncProp)
            {
                // The new count is captured under the lock so the callback reports the value
                // produced by this increment.
                openFiles = _openFiles = _openFiles + 1;
            }
            Logger.SwitchTooMuchTimeTraces(uri, openFiles > 0);
            _statusChangeCb?.Invoke(this, downloadStatus, AccessTimeOut, openFiles);
        }

        /// <summary>
        /// decrease ref count of cache; after all decrements cache backing file shall be deleted
        /// </summary>
        /// <param name="fileId">file id</param>
        public void DecRef(int fileId)
        {
            int openFiles = 0;
            lock (_syncProp)
            {
                // Clamped at zero so an extra DecRef cannot make the count negative.
                openFiles = _openFiles = _openFiles > 0 ? _openFiles - 1 : 0;
            }
            Log.WriteDebug($"FTMSI-B closed file for {ShortID}; open files:{_openFiles}");
            Logger.SwitchTooMuchTimeTraces(uri, openFiles > 0);
            _statusChangeCb?.Invoke(this, downloadStatus, AccessTimeOut, openFiles);
        }

        /// <summary>
        /// notifies blocks downloader to terminate ASAP; this is used to first make sure the bockdownloader are
        /// terminated before IsDisposable.Dispose is called, which would otherwise be waiting for them
        /// </summary>
        public void SignalDispose()
        {
            Logger.SwitchTooMuchTimeTraces(uri, true);
            _blockDownloader.SignalExitThread();
        }

        /// <summary>
        /// releases resources
        /// </summary>
        public void Dispose()
        {
            // Swapping _disposed to null makes disposal run once only, and _DoRequest and the
            // block callbacks check for null to ignore late work.
            if (Interlocked.Exchange(ref _disposed, null) != null)
            {
                _interlockHelper.Execute(_sync, _Dispose);
            }
        }
        private void _Dispose()
        {
            Uri uri = this.uri;
            // The downloader is disposed before taking _sync, because its callbacks take _sync
            // themselves and would otherwise wait on this thread.
            _blockDownloader.Dispose();
            lock (_sync)
            {
                try
                {
                    _fs.Close();
                    // The backing file is deleted on dispose, so cached blocks never outlive the
                    // cache object.
                    System.IO.File.Delete(_fileCachePath);
                }
                catch (Exception)
                {
                    Log.WriteError("FTMSI-B " + ShortID + " error closing and deleting file " + _fileCachePath);
                }
                _blockCached.Clear();
                _blockEncrypter = null;
                _statusChangeCb = null;
                _filePriority.Clear();
            }
            Logger.Close(uri);
        }
        /// <summary>
        /// returns block size
        /// </summary>
        public uint GetBlockSize()
        {
            return _p.blockSize;
        }
        /// <summary>
        /// returns block size for block at index; can be different from _p.blockSize at end of file
        /// </summary>
        /// <param name="i">block index</param>
        /// <param name="timeoutMs">timeout in ms; negative: default in derived class</param>
        public uint GetBlockSize(uint i, int timeoutMs = -1)
        {
            return _blockDownloader.GetBlockSize(i, timeoutMs);
        }
        /// <summary>
        /// return number of blocks in file; can block if file length is not yet known
        /// </summary>
        /// <param name="timeoutMs">timeout in ms; negative: default in derived class</param>
        public uint GetBlockCount(int timeoutMs = -1)
        {
            return _blockDownloader.GetBlockCount(timeoutMs);
        }
        /// <summary>
        /// return file length in bytes; can block if file length is not yet known
        /// </summary>
        /// <param name="timeoutMs">timeout in ms; negative: default in derived class</param>
        public long GetLength(int timeoutMs = -1)
        {
            return _blockDownloader.GetLength(timeoutMs);
        }
        /// <summary>
        /// request a block; fill cache
        /// </summary>
        /// <param name="i"></param>
        public BlockFuture RequestBlock(uint i)
        {
            lock (_syncProp)
            {
                _lastAccess = DateTimeOffset.UtcNow;
                _lastRequestedBlock = i;
            }
            BlockFuture bf;
            _DoRequest(i, 0, out bf);
            return bf;
        }
        /// <summary>
        /// notifies request complete
        /// </summary>
        public void NotifyRequestComplete()
        {
            lock (_syncProp)
            {
                // Clamped at zero so an unmatched completion cannot drive the count negative.
                _pendingReadRequests = _pendingReadRequests > 0 ? _pendingReadRequests - 1 : 0;
                _lastAccess = DateTimeOffset.UtcNow;
            }
        }
        private void _DoRequest(uint i, uint priority)
        {
            BlockFuture bf;
            _DoRequest(i, priority, false, out bf);
        }
        private void _DoRequest(uint i, uint priority, out BlockFuture bf)
        {
            _DoRequest(i, priority, true, out bf);
        }
        private void _DoRequest(uint i, uint priority, bool wantBlockFuture, out BlockFuture bf)
        {
            bf = null;
            lock (_sync)
            {
                if (_disposed == null)
                {
                    return;
                }

                // sometimes we get a request when most of the file has been downloaded; make sure we fix it
                if (wantBlockFuture && downloadStatus == DownloadStatus.EndOfFileReached)
                {
                    uint blockCount = _blockDownloader.GetBlockCount();
                    for (uint block = i + 1; block < blockCount; block++)
                    {
                        if (!_blockCached.Contains(block))
                        {
                            downloadStatus = DownloadStatus.FirstBlockRetrieved;
                            Log.WriteInfo($"FTMSI-B {ShortID} back to FirstBlockRetrieved dwstatus because of request for block {i} and missing block {block}");
                            break;
                        }
                    }
                }

                if (_blockCached.Contains(i))
                {
                    if (wantBlockFuture)
                    {
                        // The last block can be shorter than _p.blockSize, so its size comes from
                        // the downloader and the read never goes past the end of the file.
                        int bs = (int)GetBlockSize(i);
                        byte[] buf = new byte[bs];
                        try
                        {
                            // Block i always sits at offset blockSize * i, the same offset
                            // _OnBlockReceived writes to.
                            _fs.Seek((long)_p.blockSize * i, SeekOrigin.Begin);
                            _fs.ReadExactly(buf, 0, bs);
                        }
                        catch (Exception)
                        {
                            Log.WriteCritical($"FTMSI-B {ShortID} error reading block {i} ({bs} bytes) from file {_fileCachePath}");
                            throw;
                        }
                        _blockEncrypter.Decrypt(ref buf, _blockEncrypterFile, i);
                        bf = new BlockFuture(buf);

                        // hack: as we return a future block, a sleep(20) is added in the caller to avoid
                        //       saturating FTMSI
                        // unfortunately, in the case where we want the first block it might slow down
                        // start playback daemon; to avoid this situation we approximate what the delay
                        // would have been by following the expression below; 
                        // 2 times the number of ms it took to download the block with the maximum bandwidth
                        if (i == 0 && !DownloadComplete)
                        {
                            // With 32768 bytes at 2048 kbps, the sleep is 2 * 1000 * (256 / 2048)
                            // = 250 ms. Before any bandwidth figure exists it is 50 ms.
                            System.Threading.Thread.Sleep(_averageDownloadKbps == 0 ? 50 : 2 * (int)(1000 * ((bs * 8 / 1024.0) / _averageDownloadKbps)));
                        }
                    }
                    return;
                }

                BlockFuture pending;
                if (!_pendingRequests.TryGetValue(i, out pending))
                {
                    pending = new BlockFuture();
                    _pendingRequests[i] = pending;
                }
                if (wantBlockFuture)
                {
                    // Balanced by NotifyRequestComplete, which the reader calls after waiting on
                    // the future.
                    _pendingReadRequests++;
                    bf = pending;
                }
                // The downloader is asked again even when a future already exists, so a new
                // priority can reach it.
                _blockDownloader.RequestBlock(i, priority);
            }
        }

        private void _OnBlockReceived(uint i, byte[] buf)
        {
            lock (_sync)
            {
                if (_disposed == null)
                {
                    return;
                }

                BlockFuture pending;
                if (_pendingRequests.TryGetValue(i, out pending))
                {
                    // Waiters get the plain buffer before it is encrypted; the disk keeps only the
                    // encrypted copy.
                    pending.Set(buf);
                    _pendingRequests.Remove(i);
                }

                // fill cache
                try
                {
                    _fs.Seek((long)_p.blockSize * i, SeekOrigin.Begin);
                    // Only buf.Length bytes are written, so encryption is expected to keep the
                    // length unchanged.
                    _fs.Write(_blockEncrypter.Encrypt(buf, _blockEncrypterFile, i), 0, buf.Length);
                }
                catch (Exception)
                {
                    Log.WriteCritical($"FTMSI-B {ShortID} error writing block {i} ({buf.Length} bytes) to file {_fileCachePath}");
                    throw;
                }
                _blockCached.Add(i);
            }
        }
        private void _OnBlockRequestComplete(uint i, HttpRequestError error)
        {
            // Read outside the lock; the value only feeds the delay estimate applied when block 0
            // is served from the cache.
            _averageDownloadKbps = _blockDownloader.averageKbps;

            lock (_sync)
            {
                if (_disposed == null)
                {
                    return;
                }

                if (error == 0) // success
                {
                    // a successful request resets the zero-byte retry counter
                    _zeroByteRetryCount = 0;
                    _blockDownloader.SetInRetry(false);

                    if (i == 0)
                    {
                        downloadStatus = DownloadStatus.FirstBlockRetrieved;
                    }
                    if (_openFiles > 0)
                    {
                        bool requested = false;
                        uint blockCount = _blockDownloader.GetBlockCount();

                        // look for a missing block; open files first
                        uint cachedAfter = 0;
                        // Scans forward from the completed block and requests the first block that
                        // is neither cached nor in flight; cachedAfter counts what is already on
                        // disk beyond i.
                        for (uint block = i + 1; !requested && block < blockCount; block++)
                        {
                            if (_blockCached.Contains(block))
                            {
                                cachedAfter++;
                            }
                            else if (!_pendingRequests.ContainsKey(block))
                            {
                                _DoRequest(block, _ComputeBlockPriority(block));
                                requested = true;
                            }
                        }
                        DownloadStatus newStatus = downloadStatus;
                        // EndOfFileReached means every block after i is cached; blocks before i
                        // may still be missing.
                        if (!requested && cachedAfter == blockCount - (i + 1))
                        {
                            newStatus = DownloadStatus.EndOfFileReached;
                        }

                        // Only once nothing is left to fetch forward does it wrap around and fill
                        // gaps before i.
                        for (uint block = 0; !requested && block < i; block++)
                        {
                            if (!_blockCached.Contains(block) && !_pendingRequests.ContainsKey(block))
                            {
                                _DoRequest(block, _ComputeBlockPriority(block));
                                requested = true;
                            }
                        }

                        // When every block is on disk the downloader thread is told to exit and
                        // the status becomes final.
                        if (_blockCached.Count == _blockDownloader.GetBlockCount())
                        {
                            _blockDownloader.SignalExitThread();
                            newStatus = DownloadStatus.AllBlocksDownloaded;
                        }

                        downloadStatus = newStatus;
                    }
                }
                else if (error == HttpRequestError.UnrecoverableError)
                {
                    downloadStatus = DownloadStatus.UnrecoverableError;
                    Logger.LogUnrecoverableError(uri, ShortID);
                }
                else
                {
                    // no data on stream with HTTP 200: retry instead of blacklisting (up to MAX_ZERO_BYTE_RETRIES)
                    if (_blockCached.Count == 0 && _downloadStatus >= DownloadStatus.FileLengthRetrieved)
                    {
                        _zeroByteRetryCount++;
                        if (_zeroByteRetryCount >= MAX_ZERO_BYTE_RETRIES)
                        {
                            Log.WriteError($"FTMSI-B {ShortID} block {i}: stream received no data after {_zeroByteRetryCount} retries (error: {error})");
                            downloadStatus = DownloadStatus.UnrecoverableError;
                            Logger.LogUnrecoverableError(uri, ShortID);
                        }
                        else
                        {
                            Log.WriteWarning($"FTMSI-B {ShortID} block {i}: no data received, retry {_zeroByteRetryCount}/{MAX_ZERO_BYTE_RETRIES} (error: {error})");
                            _blockDownloader.SetInRetry(true);
                            _DoRequest(i, _ComputeBlockPriority(i));
                        }
                    }
                    else
                    {
                        _DoRequest(i, _ComputeBlockPriority(i));
                    }
                }
            }

            // Reads the fields without the lock and may report an unchanged status; this callback
            // runs after every completion, not only on a change.
            _statusChangeCb?.Invoke(this, _downloadStatus, AccessTimeOut, _openFiles);
        }

        private uint _OnFileInfo(long fileSize, string mimeType)
        {
            Log.WriteDebug($"FTMSI-B got length for {ShortID}; {fileSize / (1024.0 * 1024):F1} MBytes");
            uint res = 0;
            // Files over 1 GiB are only logged; they are still cached.
            if (fileSize > (1024 * 1024 * 1024))
            {
                Log.WriteWarning($"FTMSI-B large file {ShortID}; {fileSize / (1024.0 * 1024):F1} MBytes");
            }
            if (fileSize >= 0)
            {
                lock (_sync)
                {
                    if (_disposed == null)
                    {
                        return 0;
                    }
                    if (_p.lengthSeconds > 0)
                    {
                        // The needed rate in kbps plus 20% margin: a 30 MiB file (245760 kbit)
                        // lasting 240 s gives 1.2 * 245760 / 240 = 1228 kbps.
                        res = (uint)(1.2 * ((fileSize * 8.0) / 1024) / _p.lengthSeconds);
                    }
                    try
                    {
                        // Sizing the file up front lets blocks be written at any offset out of
                        // order.
                        _fs.SetLength(fileSize);
                    }
                    catch (Exception)
                    {
                        Log.WriteCritical($"FTMSI-B {ShortID} error setting file size ({fileSize} bytes), file {_fileCachePath}");
                        throw;
                    }
                }
                downloadStatus = DownloadStatus.FileLengthRetrieved;
            }
            return res;
        }

        // priorize in the following order: next block; 10 blocks forward; 10 blocks backward; blocks farther on the right;
        // blocks further on the left
        private uint _ComputeBlockPriority(uint i)
        {
            // A negative distance (a block before the last requested one) ends as uint.MaxValue,
            // the lowest priority. A larger value means lower priority.
            long distance = (long)i - (long)_lastRequestedBlock;
            lock (_sync)
            {
                foreach (uint pendingIndex in _pendingRequests.Keys)
                {
                    // A block just after some pending block takes its distance from that block if
                    // it is closer, so runs that continue in-flight requests are favoured.
                    if (i > pendingIndex && i - pendingIndex < distance)
                    {
                        distance = i - pendingIndex;
                    }
                }
            }
            return distance < 0 ? uint.MaxValue : (uint)distance;
        }
    }
}
