/*
 * Keeps one FileCache per URI, each backed by a file under a fresh "bfc" folder, and hands out
 * File handles to it. Open creates or reuses the FileCache, records an optional domain ordinal as
 * its priority, then evicts files that fell behind. Each FileCache reports status through
 * _StatusChangeCallBack, which refreshes _status, recomputes how each domain's bandwidth budget is
 * split and, on end of file or full download, evicts too. _cache, _status and _domains are touched
 * under _sync, which Dispose nulls to run only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Threading;
using System.Timers;
using Base;

namespace Eldelin.Media.FTMSIB
{
    // Public interface: This is an IStreamingMediaCache
    //

    public class Cache : IStreamingMediaCache
    {
        /// <summary>
        /// Used as a window of ordinals: a file is kept, and can get bandwidth, only if its ordinal
        /// is above the domain's highest ordinal minus 2, so with a highest ordinal of 7 only 6 and
        /// 7 qualify.
        /// </summary>
        private const int FileCacheSize = 2; //caches of downloaded remote files: 2 seconds

        public Cache(string cacheDBPath)
        {
            // One encrypter is shared by every FileCache; each takes its own file number from it.
            _blockEncrypter          = new BlockEncrypter(new FileCache.Parameters().blockSize);

            // The recursive delete means no cache file from an earlier instance survives; the bfc
            // folder is then recreated empty.
            if (Directory.Exists(cacheDBPath))
                Directory.Delete(cacheDBPath, true);

            _pagespath            = Path.Combine(cacheDBPath, "bfc");
            Directory.CreateDirectory(_pagespath);
        }

        // IStreamingMediaCache interface:

        public IStreamingMediaFile Open(Uri uri, CacheHints cachehints = null)
        {
            return _Open(uri, cachehints);
        }

        public IStreamingMediaFile Open(string url, CacheHints cachehints = null)
        {
            return _Open(new Uri(url), cachehints);
        }

        public void RedirectUrl(string oldUrl, string newUrl)
        {
            Redirect(new Uri(oldUrl), new Uri(newUrl));
        }

        // Privates:

        private File _Open(Uri uri, CacheHints cachehints = null)
        {
            cachehints = cachehints ?? CacheHints.Default;

            lock (_sync)
            {
                // A FileCache is created only for a URI not yet in _cache, aliases from Redirect
                // included; later opens share it, so several File handles can point at one
                // download.
                if (!_cache.ContainsKey(uri))
                {
                    var fileCachePars = new FileCache.Parameters();

                    if (cachehints.LengthSeconds is int valueLengthSecs)
                        fileCachePars.lengthSeconds = valueLengthSecs; // this return 0 if internetradio (so use default)

                    // _nextFileCacheId only grows, so names 1.cache, 2.cache and so on are not
                    // reused within one instance, even after eviction.
                    var filecachepath = Path.Combine(_pagespath, $"{_nextFileCacheId++}.cache");
                    _cache[uri] = new FileCache(uri,
                                                filecachepath,
                                                _blockEncrypter,
                                                _interlockHelper,
                                                fileCachePars,
                                                _StatusChangeCallBack
                                                );
                }

                // GetFileID runs on every open, new or reused; its id goes into both the priority
                // notice and the returned File.
                var cacheFileID       = _cache[uri].GetFileID();

                var defaultPrioritySet = false;
                // A priority is recorded only when both Domain and Ordinal are set; the domain
                // joins _domains, which eviction and bandwidth allocation iterate, and this class
                // never removes it.
                if (cachehints.Domain is string valueDomain && cachehints.Ordinal is int valueOrdinal)
                {
                    Log.WriteDebug($"FTMSI-B Cache open file {_cache[uri].ShortID} domain: {valueDomain} ordinal:{valueOrdinal}");

                    defaultPrioritySet = true;
                    _domains.Add(valueDomain);
                    _cache[uri].NotifyFilePriority(cacheFileID, valueDomain, valueOrdinal);
                }

                if (!defaultPrioritySet)
                {
                    Log.WriteDebug("FTMSI-B Cache open file " + _cache[uri].ShortID + " domain: null ordinal:null");
                }

                var res = new File(cacheFileID, _cache[uri]);

                // Eviction runs while _sync is still held; _EnforceCacheSize takes _sync again,
                // which a C# lock allows on the same thread.
                _EnforceCacheSize();

                return res;
            }
        }

        private void Redirect(Uri oldUri, Uri newUri)
        {
            lock (_sync)
            {
                // ignore this call if the file is not in the cache
                if (!_cache.ContainsKey(oldUri))
                    return;

                // newUri becomes a second key for the same FileCache; eviction later removes every
                // key that maps to an evicted FileCache.
                _cache[newUri] = _cache[oldUri];

                Log.WriteDebug("FTMSI-B Cache redirect uri " + _cache[newUri].ShortID);
            }
        }

        public void Dispose()
        {
            // first check whether _sync is set to null. This works like an atomic flag to ensure that the body of this
            // method is only executed once.
            if (Interlocked.Exchange(ref _sync, null) is not null)
            {

                foreach (var fileCache in _cache.Values)
                    fileCache.Dispose();

                _cache.Clear();

                _interlockHelper.Dispose();
            }
        }
        /// <summary>
        /// For each domain it finds the highest ordinal among all files, then keeps a file if it
        /// has open files or its ordinal is within FileCacheSize of that maximum; a file kept by
        /// any domain survives. Example: ordinals 4, 6 and 7 with no open files keep 6 and 7 and
        /// evict 4.
        /// </summary>
        private void _EnforceCacheSize()
        {
            var filestokeep = new System.Collections.Generic.HashSet<Uri>();
            var allfiles    = new System.Collections.Generic.HashSet<Uri>();

            var cachechanged = false;

            lock (_sync)
            {
                // look for other files that should be kept because they need less than 2 seconds to catch up with the most advanced:
                foreach (var domain in _domains)
                {
                    // Starts at -1, so a negative ordinal never becomes the maximum and a domain
                    // with no ordinal set anywhere is skipped.
                    int cachefile_max = (-1);
                    foreach (var cache in _cache.Values)
                    {
                        // allfiles is filled only inside the domain loop, so with no domains at
                        // all nothing is evicted.
                        allfiles.Add(cache.uri);
                        if (cache.GetFilePriority(domain, out var p) && cachefile_max < p)
                            cachefile_max = p;
                    }

                    if (cachefile_max < 0)
                        continue;  // this domain does not appear in any file -> skip

                    foreach (var cache in _cache.Values)
                    {
                        // Open handles keep a file whatever its ordinal, but this is only checked
                        // for domains that have some ordinal set.
                        if (cache.OpenFiles > 0)
                            filestokeep.Add(cache.uri);
                        else if (cache.GetFilePriority(domain, out var p) && p > cachefile_max - FileCacheSize)
                            filestokeep.Add(cache.uri);
                    }
                }

                // now remove files that are too old:

                foreach (var cacheuri in allfiles)
                {
                    if (!filestokeep.Contains(cacheuri))
                    {
                        cachechanged = true;
                        Log.WriteInfo("FTMSI-B FileCache removed " + _cache[cacheuri].ShortID);

                        // Every alias of the evicted FileCache is removed as well; the key list is
                        // copied with ToList because _cache changes inside the loop.
                        var fc = _cache[cacheuri];
                        _cache.Remove(cacheuri);
                        foreach (var alias in _cache.Where(x => x.Value == fc).Select(x => x.Key).ToList())
                            _cache.Remove(alias);
                        // SignalDispose runs at once under the lock, while the full Dispose and
                        // its log line go to _interlockHelper with a null lock object.
                        fc.SignalDispose();

                        _interlockHelper.Execute(null, () =>
                                                         {
                                                             fc.Dispose();
                                                             Log.WriteInfo("FTMSI-B FileCache disposed " + fc.ShortID);
                                                         }
                                                );
                    }
                }
            }

            if (cachechanged)
                LogFileCacheStatus(true);
        }
        /// <summary>
        /// Stores the latest (status, access timeout, open files) for a cached URI and logs it when
        /// new or changed; a report for a URI no longer cached drops its entry. Unless the catch
        /// returns early, it then recomputes bandwidth, running eviction first on EndOfFileReached
        /// or AllBlocksDownloaded.
        /// </summary>
        private void _StatusChangeCallBackLock(FileCache cache, FileCache.DownloadStatus status, bool accessTimeout, int openFiles)
        {
            lock (_sync)
            {
                var changed = true;
                try
                {
                  if (_cache.ContainsKey(cache.uri))
                  {
                        FileCache.DownloadStatus dwstatus = default;
                        int dwopenfiles = 0;
                        bool dwaccesstimeout = false;
                        var present = _status.TryGetValue(cache.uri, out var ss);
                        if (present)
                        {
                            (dwstatus, dwaccesstimeout, dwopenfiles) = (ss.Item1, ss.Item2, ss.Item3);
                            // changed starts true so a first report is logged; for a known URI it
                            // is true only when one of the three values differs.
                            changed = dwstatus != status || dwaccesstimeout != accessTimeout || dwopenfiles != openFiles;
                        }

                        _status[cache.uri] = new Tuple<FileCache.DownloadStatus, bool, int>(status, accessTimeout, openFiles);

                        if (changed)
                        {
                            if (present)
                            {
                              Log.WriteDebug($"FTMSI-B {cache.ShortID} download status: {status} accessTimeout:{accessTimeout} openFiles:{openFiles} prev:({dwstatus},{dwaccesstimeout},{dwopenfiles})");
                            }
                            else
                            {
                              Log.WriteDebug($"FTMSI-B {cache.ShortID} download status: {status} accessTimeout:{accessTimeout} openFiles:{openFiles} prev:no");
                            }
                        }
                    }
                  else
                  {
                        _status.Remove(cache.uri);
                  }
                }
                catch (NullReferenceException) { return; /* when the uri is null for some reason */ }
            }

            // Completion can make a file evictable, so eviction comes before the bandwidth split;
            // both go through _interlockHelper with _sync.
            if (status == FileCache.DownloadStatus.EndOfFileReached || status == FileCache.DownloadStatus.AllBlocksDownloaded)
            {
                _interlockHelper.Execute(_sync,
                                            () =>
                                            {
                                                _EnforceCacheSize();
                                                _RecomputeBandwidthAllocation();
                                            });
            }
            else
            {
                _RecomputeBandwidthAllocation();
            }
        }

        /// <summary>
        /// This is the callback given to every FileCache in _Open; it routes the work through
        /// _interlockHelper.Execute with _sync instead of locking directly.
        /// </summary>
        private void _StatusChangeCallBack(FileCache cache, FileCache.DownloadStatus status, bool accessTimeout, int openFiles)
        {
            _interlockHelper.Execute(_sync, () => _StatusChangeCallBackLock(cache, status, accessTimeout, openFiles));
        }

        /// <summary>
        /// Writes one numbered line per cached FileCache with its status, open files, access
        /// timeout, ordinal in each domain and bandwidth limit; asTrace picks trace over info
        /// level.
        /// </summary>
        private void LogFileCacheStatus(bool asTrace = false)
        {
            lock (_sync)
            {
                int i = 1;
                // Cached Uris that have no entry in _status yet are skipped.
                foreach ((var cache, var status) in _cache.Values.Where(x => _status.ContainsKey(x.uri)).Select(x => (x, _status[x.uri])))
                {
                    (var dwstatus, var acctimeout, var openfiles) = status;
                    var filecacheactive = dwstatus != FileCache.DownloadStatus.UnrecoverableError
                                          && dwstatus != FileCache.DownloadStatus.AllBlocksDownloaded;
                    string prioritylog = "";
                    foreach (var domain in _domains)
                    {
                        if (cache.GetFilePriority(domain, out var p))
                            prioritylog += $" ('{domain}':{p})";
                    }
                    var msg = $"FTMSI-B {i} FileCache {cache.ShortID} dwStatus:{dwstatus} files:{openfiles} accessTimeOut:{acctimeout} priorities:{prioritylog} --> bw limit:{cache.BandwidthLimit}kbps";

                    if (asTrace)
                        Log.WriteTrace(msg);
                    else
                        Log.WriteInfo(msg);

                    i++;
                }
            }
        }

        /// <summary>
        /// Splits _bwLimitPerDomain among one domain's files by raising entries in bwtable, which
        /// all domains share. Candidates need a status, an open file, a status other than
        /// UnrecoverableError or AllBlocksDownloaded, and an ordinal here; seq holds one file per
        /// ordinal. Files are served from the lowest ordinal up, but only above maxprio minus
        /// FileCacheSize: with ordinals 3, 5 and 6, only 5 and 6 can get bandwidth.
        /// </summary>
        private void _RecomputeBandwidthAllocationStrategy(string domain, ref Dictionary<Uri, UInt32> bwtable)
        {
            var seq = new Dictionary<int, FileCache>();
            int minprio = Int32.MaxValue;
            int maxprio = -1;

            foreach (var cache in _cache.Values)
            {
                if (!_status.TryGetValue(cache.uri, out var st))
                    continue;
                var (dwstatus, accessTimeOut, openfiles) = st;
                var filecacheactive = dwstatus != FileCache.DownloadStatus.UnrecoverableError &&
                                      dwstatus != FileCache.DownloadStatus.AllBlocksDownloaded;
                if (openfiles > 0 & filecacheactive && cache.GetFilePriority(domain, out var p))
                {
                    if (p < minprio)
                        minprio = p;

                    if (p > maxprio)
                        maxprio = p;
                    seq[p] = cache;
                }
            }

            if (seq.Count == 0)
                return; // no files are being worked on or they are all released

            // give bandwidth to active files at priority order
            // if a file needs less than it is allocated, assign the unused bandwidth to the next one.

            var availbw = _bwLimitPerDomain;

            // The first file served normally takes all of availbw, which ends the loop. Example:
            // ordinals 5 and 6 both downloading, 5 gets 51200 kbps and 6 gets 0.
            while (availbw > 0 && seq.Count > 0)
            {
                // search the file with lowest priority
                minprio = Int32.MaxValue;
                foreach (var p in seq.Keys)
                {
                    if (p < minprio && p > maxprio-FileCacheSize)
                        minprio = p;
                }

                // MaxValue here means every remaining ordinal is outside the window, so lower
                // ordinals never receive bandwidth.
                if (minprio == Int32.MaxValue)
                    break;

                var cache = seq[minprio];
                var dwstatus = _status[cache.uri].Item1;
                var nextbw = availbw;
                var accessTimeOut = _status[cache.uri].Item2;

                // don't assign much priority to a file who is at end (probably to read TAG information in tail).
                // however, if it is the single upcoming file, assign all bandwidth to make it download quickly.
                if (dwstatus == FileCache.DownloadStatus.EndOfFileReached | accessTimeOut && seq.Count > 1)
                {
                    // Checks the next four ordinals; if any present has no access timeout, this
                    // file gets 0 and the whole budget passes on.
                    for (var prio = minprio+1; prio < minprio+5; prio++)
                    {
                        if (seq.TryGetValue(prio, out var fc))
                        {
                            if (!_status[fc.uri].Item2)
                            {
                                nextbw = 0;
                                break;
                            }
                        }
                    }

                    // Example: with 51200 kbps left and all following files in access timeout, a
                    // file at end of file gets 3200 kbps, leaving 48000 for the next ordinal.
                    if (nextbw != 0 && dwstatus == FileCache.DownloadStatus.EndOfFileReached)
                        nextbw = availbw/16; // 1/16-th of resources to a file that is almost done (reading TAG info)
                }

                // if the file cannot use the bandwidth allocation, don't assign the full bandwidth but the required amount
                // to ensure that the next file has timely bandwidth.

                if (nextbw > bwtable[cache.uri])
                {
                    // Entries only grow: a higher value set by an earlier domain is kept, and this
                    // domain's budget is not charged for it.
                    bwtable[cache.uri] = nextbw;
                    availbw -= nextbw;
                }

                seq.Remove(minprio);
            }
        }

        /// <summary>
        /// Rebuilds every limit from zero, lets each domain's strategy raise them, and writes and
        /// logs only those that differ from the FileCache's current BandwidthLimit.
        /// </summary>
        private void _RecomputeBandwidthAllocation()
        {
            // get a list of all caches in accessTimeOut status.
            // this function cannot be in the _sync lock body, as the lock occurs in the wait call-back function (which could have the same thorough as this function -> deadlock)
            var acctimeouts = new HashSet<string>();
            foreach (var cache in _cache.Values)
            {
                if (cache.AccessTimeOut)
                    acctimeouts.Add(cache.ShortID);
            }

            lock (_sync)
            {
                var bwtable = new Dictionary<Uri, UInt32>();

                foreach (var cache in _cache.Values)
                {
                    // Every cached URI gets a 0 entry first, since the strategy indexes bwtable
                    // directly and unallocated files must end at 0.
                    bwtable[cache.uri] = 0;
                    var accesstimeout = acctimeouts.Contains(cache.ShortID);
                    if (!_status.TryGetValue(cache.uri, out var st))
                        continue;
                    (var dwstatus, _, var openfiles) = st;
                    // Only the access-timeout flag is refreshed, matched by ShortID; status and
                    // open-file count stay from the last report.
                    _status[cache.uri] = new Tuple<FileCache.DownloadStatus, bool, int>(dwstatus, accesstimeout, openfiles);
                }

                // Keys are copied first because _status changes in the loop; this drops entries
                // left by evicted files.
                foreach (var uri in new List<Uri>(_status.Keys))
                {
                    if (!_cache.ContainsKey(uri))
                        _status.Remove(uri);
                }

                foreach (var domain in _domains)
                    _RecomputeBandwidthAllocationStrategy(domain, ref bwtable);

                // update cache if the allocation has changed
                var bwchanges = false;
                foreach (var cache in _cache.Values)
                {
                    var newbandwidth = bwtable[cache.uri];
                    if (cache.BandwidthLimit != newbandwidth)
                    {
                        bwchanges = true;
                        Log.WriteInfo($"FTMSI-B {cache.ShortID}: allocated bw changed from {cache.BandwidthLimit} to {newbandwidth} kbps");
                        cache.BandwidthLimit = newbandwidth;
                    }
                }

                if (bwchanges)
                    LogFileCacheStatus();
            }
        }

        // Data
        private string _pagespath;
        BlockEncrypter _blockEncrypter;
        /// <summary>
        /// Keys include Redirect aliases, so several URIs can map to one FileCache.
        /// </summary>
        Dictionary<Uri, FileCache> _cache  = new Dictionary<Uri, FileCache>();

        /// <summary>
        /// Per URI: last download status, access timeout and open-file count.
        /// </summary>
        Dictionary<Uri, Tuple<FileCache.DownloadStatus,bool, int>> _status = new Dictionary<Uri, Tuple<FileCache.DownloadStatus, bool, int>>();

        System.Collections.Generic.HashSet<string> _domains = new System.Collections.Generic.HashSet<string>();

        private object _sync = new object();
        private UInt32 _bwLimitPerDomain = 51200; // default bw limit per domain 50Mbps, 51200 kbps

        private uint _nextFileCacheId = 1;

        /// <summary>
        /// Used to run the status callback, eviction and FileCache disposal; it is disposed last in
        /// Dispose.
        /// </summary>
        private InterlockHelper _interlockHelper = new InterlockHelper();
    }
}
