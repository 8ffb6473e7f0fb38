/*
 * Serves block requests for one HTTP file from a background thread that keeps a set of open-ended
 * range requests running. Callers queue block indexes with priorities. The thread dequeues each
 * one and either assigns it to the running request expected to reach it soonest or starts a new
 * request, and it prunes finished or stalled requests while averaging their speed. Requests pass
 * each full block to _BytesReceivedCallBack, which validates it, records it in the shared
 * retrieved set, forwards new data and tells the request whether to stop. A bandwidth limit of
 * zero pauses the thread until a nonzero limit is set.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Eldelin.Media.FTMSIB
{
  /// <summary> Download static file using http with open-ended http range for improved throughput </summary>
  public class OEBlockDownloader : BlockDownloaderInterface
  {
    /// <summary>
    /// Every request this class creates shares this helper, which carries file size, bandwidth
    /// limits, timeouts, ETag and the active request count.
    /// </summary>
    private FileInfoHelper _fileInfoHelper;
    private Parameters _p;
    private InterlockHelper _interlockHelper;
    private BlockReceivedCallBack _blockRecvdCb;
    private BlockRequestCompletedCallBack _blockReqDoneCb;
    private FileInfoCallBack _fileInfoCb;
    private Thread _downloadThread;
    /// <summary>
    /// Set while the bandwidth limit is nonzero; the download thread serves the queue only while it
    /// is set.
    /// </summary>
    private ManualResetEventSlim _enableEv = new ManualResetEventSlim(false);

    /// <summary>
    /// Indexes of blocks already delivered to _blockRecvdCb, read and written under _sync from both
    /// the download thread and the request threads.
    /// </summary>
    private HashSet<uint> _retrieved = new HashSet<uint>();
    private PriorityQueue<uint, uint> _queue = new PriorityQueue<uint, uint>();
    private object _sync = new object();
    private object _syncProp = new object();
    /// <summary>
    /// Incremented before each new request is built, so request ids start at 1.
    /// </summary>
    private uint reqCount;

    private volatile bool _exitRequested;
    /// <summary>
    /// Mean kbps of the active requests that report a speed, guarded by _syncProp.
    /// </summary>
    private double _averageKbps;

    /// <summary>
    /// Touched only by the download thread.
    /// </summary>
    private List<OpenEndedRequest> _activeRequests = new List<OpenEndedRequest>();


    public OEBlockDownloader(Uri uri, string shortID, Parameters p, InterlockHelper interlockHelper, BlockReceivedCallBack blockRecvdCb, BlockRequestCompletedCallBack blockReqDoneCb, FileInfoCallBack fileInfoCb)
    {
      _fileInfoHelper = new FileInfoHelper(uri, shortID, p.blockSize, p.minBandwidth, p.maxBandwidth);
      _p = p;
      _interlockHelper = interlockHelper;
      _blockRecvdCb = blockRecvdCb;
      _blockReqDoneCb = blockReqDoneCb;
      _fileInfoCb = fileInfoCb;
      // A zero limit starts the downloader paused.
      if (_p.maxBandwidth == 0)
      {
        _enableEv.Reset();
      }
      else
      {
        _enableEv.Set();
      }

      _downloadThread = new Thread(_DownloadThreadProc);
      _downloadThread.Start();
    }

    public override double averageKbps
    {
      get
      {
        lock (_syncProp)
        {
          return _averageKbps;
        }
      }
    }

    public override void SignalExitThread()
    {
      Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} exit thread signalled");
      _exitRequested = true;
    }

    public override void Dispose()
    {
      SignalExitThread();
      if (_downloadThread.IsAlive)
      {
        _downloadThread.Join();
      }

      Logger.Close(_fileInfoHelper.uri);
    }

    public override Uri uri { get { return _fileInfoHelper.uri; } }

    public override void SetBandwidthLimit(uint kbps)
    {
      // The stored limit never drops below 500 kbps, even when kbps is 0; a zero limit pauses the
      // download thread through _enableEv instead.
      _fileInfoHelper.maxBandwidth = Math.Max(kbps, 500);

      if (kbps == 0)
      {
        _enableEv.Reset();
      }
      else
      {
        _enableEv.Set();
      }
    }

    public override uint GetBlockSize(uint i, int timeoutMs = -1)
    {
      return _fileInfoHelper.GetBlockSize(i, timeoutMs);
    }

    public override uint GetBlockCount(int timeoutMs = -1)
    {
      return _fileInfoHelper.GetBlockCount(timeoutMs);
    }

    public override long GetLength(int timeoutMs = -1)
    {
      return _fileInfoHelper.GetLength(timeoutMs);
    }

    public override void RequestBlock(uint i, uint priority)
    {
      _queue.Enqueue(i, priority);
    }

    public override void SetInRetry(bool inRetry)
    {
      _fileInfoHelper.inRetry = inRetry;
    }

    public override void ClearQueue()
    {
      lock (_sync)
      {
        _queue.Clear();
      }
    }

    /// <summary>
    /// Loops through three phases: wait for a nonzero limit, drain the queue one block at a time
    /// with request upkeep before each, then wait up to 200 ms for new entries. On exit it
    /// interrupts every remaining request.
    /// </summary>
    private void _DownloadThreadProc()
    {
      while (!_exitRequested)
      {
        uint iter = 0;
        while (!_exitRequested && !_enableEv.Wait(50))
        {
          // At 50 ms per wait, 12,000 waits is about ten minutes paused; past that the warning is
          // logged on every further wait.
          if (++iter > 12 * 1000)
          {
            Logger.LogBlockDownloaderTooMuchTimeLocked(_fileInfoHelper.uri, _fileInfoHelper.shortID);
          }
        }

        while (!_exitRequested && _enableEv.IsSet)
        {
          // Pruning before each dequeue keeps dead requests out of the candidate search in
          // _HandleBlockRequest.
          _ManageActiveRequests();

          uint block;
          uint priority;
          if (!_queue.TryDequeue(out block, out priority))
          {
            break;
          }

          _HandleBlockRequest(block, priority);
        }

        if (!_exitRequested && _enableEv.IsSet)
        {
          // Wait for data in queue
          _queue.Wait(200);
        }
      }

      // Requests run on their own threads, so they are interrupted rather than joined.
      foreach (var r in _activeRequests)
      {
        r.Interrupt("exit");
      }

      _activeRequests.Clear();
    }

    /// <summary>
    /// Averages DownloadSpeed over requests reporting a nonnegative value; a request reports a
    /// negative speed until its first block. It then removes requests whose ShouldRemove is true
    /// and publishes the new count, which requests read when throttling.
    /// </summary>
    private void _ManageActiveRequests()
    {
      double bpsSum = 0.0;
      int bpsCount = 0;
      foreach (var r in _activeRequests)
      {
        var bps = r.DownloadSpeed;
        if (bps >= 0)
        {
          bpsSum += bps;
          ++bpsCount;
        }
      }

      if (bpsCount > 0)
      {
        lock (_syncProp)
        {
          _averageKbps = bpsSum / bpsCount;
          if (_averageKbps < _fileInfoHelper.minBandwidth)
          {
            Logger.LogPoorConnection(_fileInfoHelper.uri, _fileInfoHelper.shortID, _averageKbps, _fileInfoHelper.minBandwidth);
          }
        }
      }

      _activeRequests.RemoveAll(r =>
      {
        if (r.ShouldRemove)
        {
          r.Interrupt("should remove");
          var missing = 0;
          // A removed request with no recorded error fails its missing blocks as Timeout.
          var err = r.ErrorCode != HttpRequestError.None ? r.ErrorCode : HttpRequestError.Timeout;

          // Each assigned block still missing is failed back through _blockReqDoneCb. If none are
          // missing, the request's first block is reported done instead.
          foreach (var reqb in r.blocksNotified)
          {
            var fullfilled = false;
            lock (_sync)
            {
              fullfilled = _retrieved.Contains(reqb);
            }

            if (!fullfilled)
            {
              ++missing;
              _blockReqDoneCb.Invoke(reqb, err);
              Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} interrupted req {r.RequestId}; missing block {reqb}");
            }
          }

          if (missing == 0)
          {
            _blockReqDoneCb.Invoke(r.RequestedBlock, HttpRequestError.None);
          }

          return true;
        }

        return false;
      });

      _fileInfoHelper.activeRequestCount = _activeRequests.Count;
    }

    /// <summary>
    /// Among running requests that start at or before block i, the one with the lowest expected
    /// time for i is the reuse candidate.
    /// </summary>
    private void _HandleBlockRequest(uint i, uint p)
    {
      var fullfilled = false;
      lock (_sync)
      {
        fullfilled = _retrieved.Contains(i);
      }

      if (!fullfilled)
      {
        // Calculate which active request would be most ideal to be used for this block request
        // Based on the expected time of reception for particular block, inactive threads have time Infinity
        // Exception are high priority signaling requests
        double minExpectedTime = double.MaxValue;
        OpenEndedRequest bestReq = null;
        foreach (var r in _activeRequests)
        {
          var exp = r.GetExpectedTimeForBlock(i);
          if (r.RequestedBlock <= i && exp < minExpectedTime)
          {
            bestReq = r;
            minExpectedTime = exp;
          }
        }

        // Create new if could possibly be faster (if missing enough), or it's a high priority request
        if ((minExpectedTime > 60.0 && p != uint.MaxValue) || ((i == 0 || p == 0) && minExpectedTime > 1.0))
        {
          var begin = i;
          // If the preceding block is also missing, the request starts one block earlier. For
          // example, i = 5 with block 4 missing starts at 4, and 5 is assigned separately because
          // the constructor registers only the first block.
          if (i > 0 && !_retrieved.Contains(i - 1))
          {
            begin = i - 1;
          }

          ++reqCount;
          var request = new OpenEndedRequest(reqCount, _fileInfoHelper, begin, _BytesReceivedCallBack, _FileInfoCallBack);
          if (i != begin)
          {
            request.NotifyBlockAssigned(i, p);
          }

          _activeRequests.Add(request);
          _fileInfoHelper.activeRequestCount = _activeRequests.Count;
          if (minExpectedTime == double.MaxValue)
          {
            Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} created new req {reqCount} for block {i} p {p}; active requests {_activeRequests.Count}");
          }
          else
          {
            Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} created new req {reqCount} for block {i} p {p} minExpectedTm {minExpectedTime}; active requests {_activeRequests.Count}");
          }
        }
        else if (bestReq != null)
        {
          bestReq.NotifyBlockAssigned(i, p);
        }
      }
    }

    /// <summary>
    /// Takes one full block from a request stream, records and forwards it if it is new, reports
    /// the outcome through _blockReqDoneCb, and returns true when the calling request should stop.
    /// </summary>
    private bool _BytesReceivedCallBack(uint firstBlockRequested, long offset, byte[] buf)
    {
      // offset is an absolute file position; for example, offset 196608 with 65536-byte blocks is
      // block 3.
      var block = (uint)(offset / _p.blockSize);

      if (StaticFlags.extraLoggingEnabled)
      {
        var chk = Logger.MD5Sum(buf);
        var isDup = _retrieved.Contains(block);
        var retmsg = isDup ? " (dup) " : "";
        var msg = $"FTMSI-B-OE {_fileInfoHelper.shortID} block {block}{retmsg} off:{offset} size:{buf.Length} checkSum:{chk}";
        if (isDup)
        {
          Log.WriteWarning(msg);
        }
        else
        {
          Log.WriteDebug(msg);
        }
      }

      var badResponse = false;
      var errCode = HttpRequestError.None;
      // A misaligned block is unrecoverable, while a wrong-sized block is failed as Timeout.
      if (offset % _p.blockSize != 0)
      {
        Log.WriteError($"FTMSI-B-OE {_fileInfoHelper.shortID} http block request error, bad block alignment {block} off:{offset} size:{buf.Length}");
        errCode = HttpRequestError.UnrecoverableError;
        badResponse = true;
      }
      else if (buf.Length != GetBlockSize(block))
      {
        Log.WriteInfo($"FTMSI-B-OE {_fileInfoHelper.shortID} http block request error, wrong block size {block} off:{offset} size:{buf.Length}");
        errCode = HttpRequestError.Timeout;
        badResponse = true;
      }
      else
      {
        var len = GetLength(0);
        // A negative length passes this check; a known total of 0 or 1 byte fails the block as
        // Timeout.
        if (len >= 0 && len <= 1)
        {
          Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} poisoned response, total length {len} <= 1 byte; failing block {block} to trigger retry");
          errCode = HttpRequestError.Timeout;
          badResponse = true;
        }
      }

      var wasRetrieved = false;
      var retryHints = false;

      lock (_sync)
      {
        wasRetrieved = _retrieved.Contains(block);
        if (wasRetrieved)
        {
          // Do a quick insight if we should keep going if data is not needed urgently
          var i = block + 1;
          for (; i < block + 10 && _retrieved.Contains(i); ++i)
          {
          }

          retryHints = i < block + 10;
        }
      }

      if (!badResponse)
      {
        // Only the first arrival of a block reaches _blockRecvdCb; later copies are not forwarded.
        var isnew = false;
        if (!wasRetrieved)
        {
          lock (_sync)
          {
            _retrieved.Add(block);
          }

          isnew = true;
        }

        if (isnew)
        {
          _blockRecvdCb(block, buf);
        }
      }

      // A block already held is reported as success even when this copy was bad.
      _blockReqDoneCb(block, wasRetrieved ? HttpRequestError.None : errCode);
      // Nearby gaps keep a duplicate-receiving request alive only while it is the sole active
      // request.
      var retry = !retryHints || _fileInfoHelper.activeRequestCount > 1;

      // Stop on a bad block, or on a duplicate more than 3 blocks past the request's start when
      // retry holds. For example, a request from block 0 that receives held block 5 with a gap at
      // 8 keeps going only while it is the sole active request.
      return badResponse || ((wasRetrieved && block > firstBlockRequested + 3) && retry);
    }


    /// <summary>
    /// A positive value returned by the callback becomes the minimum bandwidth in both _p and the
    /// shared helper, before the length is recorded.
    /// </summary>
    private void _FileInfoCallBack(long fileSize, string mimeType)
    {
      var ing = _fileInfoCb(fileSize, mimeType);
      if (ing > 0)
      {
        _p.minBandwidth = ing;
        _fileInfoHelper.minBandwidth = ing;
        Log.WriteDebug($"FTMSI-B-OE set min bandwidth for {_fileInfoHelper.shortID} to {ing} kbps");
      }

      _fileInfoHelper.SetLength(fileSize);
    }
  }
}
