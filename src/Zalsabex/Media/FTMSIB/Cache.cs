using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex.Logging;

namespace Zalsabex.Media.FTMSIB;

/// <summary>
/// Holds one FileCache per URL, keeps only the highest-priority entries of each domain alive, and
/// splits each domain's bandwidth budget among the files that are still downloading.
/// </summary>
public class Cache : IStreamingMediaCache, IDisposable
{
    // File caches get a good chance of reusing data if we keep them alive for longer
    // Currently there is an issue in handling multiple files at the same time, so
    //   the value is kept low.
    // To ensure proper bandwidth allocation, file caches are disposed as soon as possible after closing.
    // If the same files are reused, the blocks are still on disk.
    private const int FileCacheSize = 2;

    /// <summary>
    /// Block files live in a "bfc" subfolder of the directory given to the constructor, which wipes
    /// that directory first.
    /// </summary>
    private string _pagespath;

    // This lock object protects all of the member variables below.
    private readonly object _sync = new();

    // Set only after Dispose has been called.
    private bool _isDisposed;

    // Active file caches. Maps url to FileCache.
    private Dictionary<Uri, FileCache> _cache = new();

    // Maps url to download status. Maintained indepedently from FileCaches, because on Dispose it can happen that
    // first all FileCaches are removed, before we get notified about any changed status.
    // Item1: downloadstatus, Item2: accesstimeout, Item3:#openfiles to that cache
    private Dictionary<Uri, Tuple<FileCache.DownloadStatus, bool, int>> _status = new();

    // Collection of unique download domain names as registered by clients.
    private HashSet<string> _domains = new();

    // Available bandwidth allocation per domain (in kbits/s).
    private uint _bwLimitPerDomain = 51200; 

    /// <summary>
    /// Each new FileCache gets a fresh numbered pages file, so a URL reopened after eviction never
    /// shares a file with an entry being disposed.
    /// </summary>
    private uint _nextFileCacheId = 1;

    /// <summary>
    /// One encrypter is shared by all file caches; each file cache takes its own file number from
    /// it, so no two blocks share a pad.
    /// </summary>
    private BlockEncrypter _blockEncrypter;

    /// <summary>
    /// Runs disposals and status work outside the caller's lock context, so a callback raised
    /// inside a FileCache lock does not re-enter this class directly.
    /// </summary>
    private InterlockHelper _interlockHelper = new();

    public Cache(string cacheDBPath)
    {
        // The encrypter's key does not depend on the block size, so a per-file block size set later
        // needs nothing here.
        _blockEncrypter = new BlockEncrypter(new FileCache.Parameters().blockSize);

		// Wipe BFC contents
		if(Directory.Exists(cacheDBPath))
			Directory.Delete(cacheDBPath, true);

		// The whole cache directory is deleted recursively above, so nothing cached survives a
		// restart.
		_pagespath = Path.Combine(cacheDBPath, "bfc");
		Directory.CreateDirectory(_pagespath);
	}

    public IStreamingMediaFile Open(Uri uri, CacheHints? cachehints = null) => _Open(uri, cachehints);

    public IStreamingMediaFile Open(string url, CacheHints? cachehints = null) => _Open(new Uri(url), cachehints);

    public void RedirectUrl(string oldUrl, string newUrl) => Redirect(new Uri(oldUrl), new Uri(newUrl));


    /// <summary>
    /// Only live entries count: an evicted URL reports false even if its blocks are still on disk,
    /// and a malformed URL also gives false.
    /// </summary>
    public bool IsFullyCached(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return false;

        lock (_sync)
        {
            return _cache.TryGetValue(uri, out var fileCache) && fileCache.DownloadComplete;
        }
    }

    private File _Open(Uri uri, CacheHints? cachehints = null)
    {
        cachehints ??= CacheHints.Default;

        lock (_sync)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            // A missing entry gets a new FileCache; an existing one is shared, so two opens of one
            // URL read the same blocks.
            if (!_cache.TryGetValue(uri, out var cache))
            {
                FileCache.Parameters parms = new();

                int? lengthSeconds = cachehints.LengthSeconds;
                // Without a length hint the FileCache keeps its default lengthSeconds.
                if (lengthSeconds != null)
                {
                    parms.lengthSeconds = lengthSeconds.GetValueOrDefault();
                }

                string pagesfile = Path.Combine(_pagespath, $"{_nextFileCacheId++}.cache");
                cache = new FileCache(uri, pagesfile, _blockEncrypter, _interlockHelper, parms, _StatusChangeCallBack);
                _cache[uri] = cache;
            }

            int fileId = cache.GetFileID();

            bool hasDomainPriority = false;
            var domain = cachehints.Domain;
            // Priority applies only when both Domain and Ordinal are given; with either missing
            // the file takes the fixed 1/16 share described in _RecomputeBandwidthAllocation.
            if (domain != null)
            {
                int? ordinal = cachehints.Ordinal;
                if (ordinal != null)
                {
                    int cordinal = ordinal.GetValueOrDefault();
                    Log.WriteDebug($"FTMSI-B Cache open file {cache.ShortID} domain: {domain} ordinal:{cordinal}");

                    hasDomainPriority = true;
                    // Domains are only ever added, so a domain stays in every later eviction and
                    // bandwidth pass.
                    _domains.Add(domain);
                    cache.NotifyFilePriority(fileId, domain, cordinal);
                }
            }

            if (!hasDomainPriority)
            {
                Log.WriteDebug($"FTMSI-B Cache open file {cache.ShortID} domain: null ordinal:null");
            }

            File file = new File(fileId, cache);

            // Eviction runs after the new file is registered, so the entry just opened counts as
            // open and is kept.
            _EnforceCacheSize();

            return file;

        };
    }

    private void Redirect(Uri oldUri, Uri newUri)
    {
        lock (_sync)
        {
            if (!_cache.TryGetValue(oldUri, out var cache))
                return;
            // The old URL stays mapped too, so both URLs now point at one FileCache until it is
            // evicted.
            _cache[newUri] = cache;
            Log.WriteDebug($"FTMSI-B Cache redirect uri {cache.ShortID}");
        }
    }

    /// <summary>
    /// Caches are copied and the maps cleared under the lock, then disposed outside it, so a status
    /// callback arriving meanwhile finds _isDisposed set and returns.
    /// </summary>
    public void Dispose()
    {
        List<FileCache> toBeDisposed;

        lock (_sync)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            toBeDisposed = new(_cache.Values);
            _cache.Clear();
            _status.Clear();
        }

        foreach (var cache in toBeDisposed)
        {
            cache.Dispose();
        }

        // Disposed last, after every FileCache, so no queued work is left to touch a disposed
        // FileCache.
        _interlockHelper.Dispose();
    }

    /// <summary>
    /// Keeps every cache with open files, plus those whose ordinal lies within FileCacheSize below
    /// the highest ordinal of a domain. With FileCacheSize 2 and a highest ordinal of 10, ordinals
    /// 9 and 10 stay and 8 goes.
    /// </summary>
    private void _EnforceCacheSize()
    {
        // Find file caches to be kept open.
        var toKeep = new HashSet<Uri>();
        // Filled only inside the domain loop, so with no registered domains nothing is ever
        // evicted.
        var allUris = new HashSet<Uri>();

        bool reportStatus = false;

        lock (_sync)
        {
            // Highest priority per domain keeps the respective file cache open.
            foreach (string domain in _domains)
            {
                // -1 marks "no priority found", since ordinals below 0 are not expected.
                int maxOrdinal = -1;
                foreach (var cache in _cache.Values)
                {
                    allUris.Add(cache.uri);

                    if (cache.GetFilePriority(domain, out var ordinal))
                    {
                        if (maxOrdinal < ordinal)
                            maxOrdinal = ordinal;
                    }
                }
                
                // A domain without ordinal nums doesn't keep any file cache open.
                if (maxOrdinal < 0)
                    continue;

                foreach (var cache in _cache.Values)
                {
                    if (cache.OpenFiles > 0)
                    {
                        // If file is open, always keep it.
                        toKeep.Add(cache.uri);
                        continue;
                    }

                    // A closed cache survives if any one domain ranks it high enough; it must fall
                    // out of every domain to be evicted.
                    if (cache.GetFilePriority(domain, out int ordinal))
                    {
                        if (ordinal > maxOrdinal - FileCacheSize)
                            toKeep.Add(cache.uri);
                    }
                }
            }

            // Remove file caches that are candidates for removal.
            foreach (var uri in allUris)
            {
                if (!toKeep.Contains(uri))
                {
                    reportStatus = true;
                    Log.WriteInfo($"FTMSI-B FileCache removed {_cache[uri].ShortID}");
                    var fc = _cache[uri];
                    _cache.Remove(uri);
                    // Redirected URLs map to the same FileCache, so every key pointing at it goes.
                    foreach (var key in new List<Uri>(_cache.Keys))
                    {
                        if (_cache[key] == fc)
                            _cache.Remove(key);
                    }

                    // Marked for disposal at once while still locked; the actual Dispose is
                    // deferred so it does not run under _sync.
                    fc.SignalDispose();
                    _interlockHelper.Execute(default, () => {
                        fc.Dispose();
                        Log.WriteInfo($"FTMSI-B FileCache disposed {fc.ShortID}");
                    });
                }
            }
        }

        if (reportStatus)
        {
            LogFileCacheStatus(true);
        }
    }

    // This callback gets called from within a lock_sync, so can proceed safely.

    private void _StatusChangeCallBackLock(FileCache cache, FileCache.DownloadStatus status, bool accessTimeout, int openFiles)
    {
        // Runs through the interlock helper, so _sync is taken here without nesting inside the
        // FileCache's own lock.
        lock (_sync)
        {
            if (_isDisposed)
                return;

            bool doLog = true;
            try
            {
                // Status is kept only for URLs still in _cache; a callback from an evicted cache
                // removes its stale entry.
                if (_cache.ContainsKey(cache.uri))
                {
                    bool found = _status.TryGetValue(cache.uri, out var prev);

                    if (found)
                        doLog = prev.Item1 != status || prev.Item2 != accessTimeout || prev.Item3 != openFiles;

                    _status[cache.uri] = new Tuple<FileCache.DownloadStatus, bool, int>(status, accessTimeout, openFiles);

                    if (doLog)
                    {
                        if (found)
						{
                            Log.WriteDebug($"FTMSI-B {cache.ShortID} download status: {status} accessTimeout:{accessTimeout} openFiles:{openFiles} prev:({prev.Item1},{prev.Item2},{prev.Item3})");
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
            catch (NullReferenceException)
            {
                // This FileCache is already disposed of.
                return;
            }
        }

        // There are two events that can restrict the cache size back to the figure we want: comletion of download
        // to file, or cache becoming an LRU.
        if (status == FileCache.DownloadStatus.EndOfFileReached ||
            status == FileCache.DownloadStatus.AllBlocksDownloaded)
        {
            // Once file download is complete, down-size the cache to classic LRU. We don't want to discard data
            // for the open end until we know it is really unwanted; once the client finishes with the open end it
            // will get discarded eventually. In the case of tracks, we need the open end to stay around because
            // zalsabex will continue to access it as we start to stream the next track.
            _interlockHelper.Execute(_sync, () => {
                // Eviction happens first so bandwidth is split only among the caches that survive
                // it.
                _EnforceCacheSize();
                _RecomputeBandwidthAllocation();
            });
            return;
        }

        // Any other status change can still move bandwidth, so shares are recomputed every time.
        _RecomputeBandwidthAllocation();
    }

    /// <summary>
    /// Queues the work through the interlock helper instead of locking here, because the FileCache
    /// may be calling back while holding its own locks.
    /// </summary>
    private void _StatusChangeCallBack(FileCache cache, FileCache.DownloadStatus status, bool accessTimeout, int openFiles)
    {
        _interlockHelper.Execute(_sync, delegate {
		    _StatusChangeCallBackLock(cache, status, accessTimeout, openFiles);
        });
    }

	private void LogFileCacheStatus(bool asTrace = false) //file cache mess debugging
    {
		lock(_sync)
		{
			int id = 1;
			foreach(var cache in _cache.Values) 
			{
                // A cache has no status entry yet before its first callback; it is skipped.
                if (!_status.TryGetValue(cache.uri, out var val))
                    continue;
				FileCache.DownloadStatus dwstatus = val.Item1;
                bool accessTimeOut = val.Item2;
                int openFiles = val.Item3;

                string stPriorities = "";
                foreach (var domain in _domains)
                {
                    if (cache.GetFilePriority(domain, out var domOrdinal))
                    {
                        stPriorities += $" ('{domain}':{domOrdinal})";
                    }
                }

				string msg = $"FTMSI-B {id} FileCache {cache.ShortID} dwStatus:{dwstatus} files:{openFiles} accessTimeOut:{accessTimeOut} priorities:{stPriorities} --> bw limit:{cache.BandwidthLimit}kbps";

                if (asTrace)
                {
                    Log.WriteTrace(msg);
                }
                else
                {
                    Log.WriteInfo(msg);
                }

                ++id;
			}
		}
    }

	/// <summary>
	/// Grants each domain's budget to its open, actively downloading caches from the lowest ordinal
	/// upward. Only ordinals above maxOrdinal - 2 qualify, so just the top two queue positions get
	/// bandwidth. Each grant is subtracted from the remaining budget.
	/// </summary>
	private void _RecomputeBandwidthAllocationStrategy(string domain, ref Dictionary<Uri, uint> bwtable)
    {
        Dictionary<int, FileCache> domainCaches = new();    // All active file caches for domain by priority

        int minOrdinal = int.MaxValue;
        int maxOrdinal = -1;

        foreach (var cache in _cache.Values)
        {
            if (!_status.TryGetValue(cache.uri, out var val))
                continue;

            FileCache.DownloadStatus dwstatus = val.Item1;
            int openFiles = val.Item3;

			bool active = FileCache.IsDownloadActive(dwstatus);

            if (openFiles > 0 && active && cache.GetFilePriority(domain, out var ordinal))
            {
                if (ordinal < minOrdinal)
                {
                    minOrdinal = ordinal;
                }
                if (ordinal > maxOrdinal)
                {
                    maxOrdinal = ordinal;
                }
                // Keyed by ordinal, so if two caches share an ordinal in one domain the later one
                // replaces the earlier.
                domainCaches[ordinal] = cache;
            }
        }

        if (domainCaches.Count == 0)
        {
            return; // No active downloads in this domain
        }

        uint maxBandwidth = _bwLimitPerDomain;

        while (maxBandwidth > 0 && domainCaches.Count > 0)
        {
            minOrdinal = int.MaxValue;

            foreach (var ordkey in domainCaches.Keys)
            {
                if (ordkey < minOrdinal && ordkey > maxOrdinal - 2)
                {
                    minOrdinal = ordkey;
                }
            }

            if (minOrdinal == int.MaxValue)
            {
                break; // no more candidates
            }
            
            var cache = domainCaches[minOrdinal];
            var dwstatus = _status[cache.uri].Item1;
            var bw = maxBandwidth;  // full available bandwidth by default
			var accessTimeOut = _status[cache.uri].Item2;

            // In case we are checking the lowest priority, decrease the bw to a minumum of 1/16th of the maximum bw
            // if the data is processed already
            if ((dwstatus == FileCache.DownloadStatus.EndOfFileReached || accessTimeOut) && domainCaches.Count > 1)
            {
				// If there are higher priority caches that need no bandwidth adjustment, test for the possibility to reduce the bandwidth
				bool notInUse = false;
                for (int i = minOrdinal+1; i < minOrdinal+5; ++i)
				{
                    if (domainCaches.TryGetValue(i, out var hcache) && !_status[hcache.uri].Item2)
                    {
                        notInUse = true;
                        bw = 0;
						break;
					}
				}

                if (!notInUse && dwstatus == FileCache.DownloadStatus.EndOfFileReached)
                {
                    bw = maxBandwidth/16;
                }
			}

            // A cache may rank in several domains, and keeps the largest grant any one of them
            // gives it; only the granted amount is charged to this domain.
            if (bw > bwtable[cache.uri])
            {
                bwtable[cache.uri] = bw;
                maxBandwidth -= bw;
            }

            domainCaches.Remove(minOrdinal);
        }
    }

    private bool _HasDomainPriority(FileCache fc)
    {
        // If a file cache has any domain priority it is never bandwidth clamped. 
        foreach (var ordkey in _domains)
        {
            if (fc.GetFilePriority(ordkey, out var ordinal))
            {
                return true;
            }
        }
        return false;
    }

    // Policy to divide the total available bandwidth per domain over the active downloads
    private void _RecomputeBandwidthAllocation()
    {
        // AccessTimeOut is sampled before taking _sync, so the values may already be stale when
        // the table is rebuilt.
        var activeCaches = new HashSet<string>();
        foreach(var cache in _cache.Values)
        {
            if (cache.AccessTimeOut)
            {
                activeCaches.Add(cache.ShortID);
            }
        }
        
        lock (_sync)
        {
            Dictionary<Uri, uint> newbw = new();    // Scratch list of bw limits, to see if anything changed

            foreach (var cache in _cache.Values)
            {
                // Every cache starts at 0, so any cache that no rule grants bandwidth to is
                // stopped.
                newbw[cache.uri] = 0;
            }

            foreach (var cache in _cache.Values)
            {
                bool accessTimeOut = activeCaches.Contains(cache.ShortID);
                if (!_status.TryGetValue(cache.uri, out var status))
                    continue;
                var dwstatus = status.Item1;
                int openFiles = status.Item3;
                _status[cache.uri] = new Tuple<FileCache.DownloadStatus, bool, int>(dwstatus, accessTimeOut, openFiles);
            }

            // Remove inactive cache objects
            foreach (var uri in new List<Uri>(_status.Keys))
            {
                if (!_cache.ContainsKey(uri))
                {
                    _status.Remove(uri);
                }
            }

            foreach (string domain in _domains)
            {
                _RecomputeBandwidthAllocationStrategy(domain, ref newbw);
            }

            // All file caches that have no active high priority cache for the domain they are handling, must have low priority as well
            // Give the a minimal bandwidth, to make sure they are not starved
            foreach (var cache in _cache.Values)
            {
                // Caches with no priority in any domain get a fixed 1/16 of the per-domain limit
                // while open and active, whatever the other files use.
                if (!_HasDomainPriority(cache) && _status.TryGetValue(cache.uri, out var status))
                {
                    var dwstatus = status.Item1;
                    var bw = _bwLimitPerDomain / 16;

                    int openFiles = status.Item3;
 
                    if(openFiles > 0 && FileCache.IsDownloadActive(dwstatus))
                    {
                        newbw[cache.uri] = bw;
                    }
                }
            }

            // Check changes, apply
            bool mustLog = false;

            foreach (var cache in _cache.Values)
            {
                var newBw = newbw[cache.uri];
                // Only changed limits are applied and logged, to avoid needless updates to the
                // FileCache.
                if(cache.BandwidthLimit != newBw)
                {
                    mustLog = true;
                    Log.WriteInfo($"FTMSI-B {cache.ShortID}: allocated bw changed from {cache.BandwidthLimit} to {newBw} kbps");
                    cache.BandwidthLimit = newBw;
                }
            }

            if (mustLog)
            {
                LogFileCacheStatus(false);
            }
        }
    }
}
