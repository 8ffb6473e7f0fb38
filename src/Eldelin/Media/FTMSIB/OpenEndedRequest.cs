/*
 * Runs one HTTP GET from a block's offset to the end of the file on its own thread and passes each
 * complete block back through a callback. After each block it updates speed statistics. It then
 * sleeps long enough to keep to a bandwidth share that narrows as its priority number grows, so
 * requests serving urgent blocks keep more of the limit. The owning downloader polls ShouldRemove,
 * DownloadSpeed and GetExpectedTimeForBlock from another thread, adds blocks with
 * NotifyBlockAssigned, and stops the request with Interrupt. Interrupt cancels the token that is
 * checked throughout reading and sleeping. Any exception ends the thread with a Timeout code.
 */
using Base;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace Eldelin.Media.FTMSIB
{
  class OpenEndedRequest
  {
    private FileInfoHelper _fileInfoHelper;
    private readonly uint _reqId;
    /// <summary>
    /// Stopwatch milliseconds at which the response stream was obtained, -1 before that; speed is
    /// measured from this point.
    /// </summary>
    private long _respTimeStamp;
    private long _lastTimeStamp;
    private long _requestedOffset;
    private readonly uint _requestedFirstBlock;
    /// <summary>
    /// Index of the last block read. It starts one below the first requested block and is a long,
    /// so block 0 gives -1.
    /// </summary>
    private long _lastBlockRead;
    private uint _blocksRead;
    /// <summary>
    /// Blocks per second since the response. It is -1 until the first block, which makes
    /// DownloadSpeed negative.
    /// </summary>
    private double _blocksPerSecond;
    /// <summary>
    /// Block of the most urgent assignment, used to judge how far the stream has moved past what is
    /// wanted.
    /// </summary>
    private volatile uint _referenceBlock;
    /// <summary>
    /// Priority number of the latest assignment, raised by one per block read; lower numbers
    /// receive more bandwidth.
    /// </summary>
    private volatile uint _currentPriorityLevel;
    private BytesReceivedCallBack _bytesCb;
    private FileInfoCallBack _fileInfoCb;
    private bool _complete;
    private volatile bool _interrupted;
    private HttpRequestError _errorCode;
    /// <summary>
    /// Set after a 429 response on a "kk" id; it suspends the staleness check in ShouldRemove.
    /// </summary>
    private bool _kkbox_err;
    private Thread _requestThread;
    private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Blocks this request is expected to deliver; the downloader reads them when removing the
    /// request.
    /// </summary>
    public HashSet<uint> blocksNotified = new HashSet<uint>();

    public uint RequestedBlock { get { return _requestedFirstBlock; } }
    public HttpRequestError ErrorCode { get { return _errorCode; } }
    public long MillisecondsSinceLastUpdate { get { return _sw.ElapsedMilliseconds - _lastTimeStamp; } }
    /// <summary>
    /// Converts blocks per second to kbps: 5 blocks/s of 65536 bytes is 5 × 512 = 2560 kbps.
    /// </summary>
    public long DownloadSpeed { get { return (long)(_blocksPerSecond * _fileInfoHelper.blockSize * 8.0 / 1024.0); } }
    public uint RequestId { get { return _reqId; } }

    public delegate bool BytesReceivedCallBack(uint firstBlockRequested, long offset, byte[] buf);
    public delegate void FileInfoCallBack(long fileSize, string mimeType);

    private Stopwatch _sw = new Stopwatch();

    /// <summary>
    /// A p lower than the current level moves the reference block to i. In every case the level
    /// becomes p, so a less urgent later assignment raises it again.
    /// </summary>
    public void NotifyBlockAssigned(uint i, uint p)
    {
      if (_currentPriorityLevel > p)
      {
        _referenceBlock = i;
      }
      blocksNotified.Add(i);
      _currentPriorityLevel = p;
    }

    public OpenEndedRequest(uint reqId, FileInfoHelper fih, uint block, BytesReceivedCallBack bytesCb, FileInfoCallBack fileInfoCb)
    {
      _reqId = reqId;
      _fileInfoHelper = fih;
      _requestedFirstBlock = block;
      _requestedOffset = (long)block * fih.blockSize;
      _bytesCb = bytesCb;
      _fileInfoCb = fileInfoCb;
      blocksNotified.Add(block);
      _referenceBlock = block;
      _lastBlockRead = _requestedFirstBlock - 1L;
      _blocksPerSecond = -1.0;
      _respTimeStamp = -1;
      // The thread starts last, so every field above is set before _ThreadProc reads it.
      _requestThread = new Thread(_ThreadProc);
      _requestThread.Start();
    }

    /// <summary>
    /// Does nothing once the request is complete. Cancelling the token makes the next check in
    /// reading or sleeping throw, which _ThreadProc catches.
    /// </summary>
    public void Interrupt(string reason)
    {
      if (!_complete)
      {
        Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} interrupt requested; reason: {reason}");

        _interrupted = true;
        _cancellationTokenSource.Cancel();
      }
    }

    public bool ShouldRemove
    {
      // A request is stale when no block, and no start of reading, has happened within
      // UpdateTimeoutMs, measured from _lastTimeStamp.
      get { return _complete || _interrupted || ( !_kkbox_err && MillisecondsSinceLastUpdate > _fileInfoHelper.UpdateTimeoutMs); }
    }

    /// <summary>
    /// Returns seconds until this request reaches the block. It gives double.MaxValue when the
    /// block is before the start or the request is being removed, and 0 within 20 blocks of the
    /// start or behind the last read.
    /// </summary>
    public double GetExpectedTimeForBlock(uint block)
    {
      if (block < _requestedFirstBlock)
      {
        return double.MaxValue;
      }

      if (ShouldRemove)
      {
        return double.MaxValue;
      }

      if (block < _requestedFirstBlock + 20)
      {
        return 0.0;
      }

      if (block < _lastBlockRead)
      {
        return 0.0;
      }

      // Before any speed is measured, the midpoint of min and max bandwidth is converted to blocks
      // per second. For example, min 1000 and max 3000 kbps with 65536-byte blocks give 2000 / 512
      // = 3.906 blocks/s, so a block 100 ahead expects 25.6 s.
      double bws = _blocksPerSecond;
      if (bws <= 0.0)
      {
        bws = ((_fileInfoHelper.minBandwidth + _fileInfoHelper.maxBandwidth) / 2) / (_fileInfoHelper.blockSize * 8.0 / 1024.0);
      }

      return (block - _lastBlockRead) / bws;
    }

    private void _HandleBlockRead(long offset, CancellationToken ct)
    {
      _lastBlockRead = _fileInfoHelper.GetBlockFromOffset(offset);
      ++_blocksRead;
      if (_currentPriorityLevel < uint.MaxValue)
      {
        _currentPriorityLevel++;
      }
      var prevTs = _lastTimeStamp;
      _lastTimeStamp = _sw.ElapsedMilliseconds;
      // For example, 10 blocks read 2000 ms after the response give 5 blocks/s.
      _blocksPerSecond = _blocksRead * 1000.0 / (_lastTimeStamp - _respTimeStamp);
      var kbits = _fileInfoHelper.GetBlockSize(_fileInfoHelper.GetBlockFromOffset(offset)) * 8.0 / 1024.0;
      var thisTime = (_lastTimeStamp - prevTs) / 1000.0;
      double mxbw = _fileInfoHelper.maxBandwidth;

      // With other requests running, the cap loses 2% of the limit per priority level and bottoms
      // out at 2.5% of it from level 49 on. For example, a 4000 kbps limit at level 10 gives 3200.
      if (_fileInfoHelper.activeRequestCount > 1)
      {
        mxbw *= (50 - Math.Min(_currentPriorityLevel, 50)) / 50.0;
        mxbw = Math.Max(_fileInfoHelper.maxBandwidth * 0.025, mxbw);
        // The level reaches uint.MaxValue only through an assignment with that priority, since
        // increments stop there.
        if (_currentPriorityLevel == uint.MaxValue && _lastBlockRead > _referenceBlock + 20)
        {
          Interrupt("uninteresting");
        }
      }

      // An interrupt raised above, or by the owner, throws here before any sleep.
      ct.ThrowIfCancellationRequested();

      var delay = 0.01;
      if (thisTime == 0.0)
      {
        delay = 0.1;
      }
      else if (_errorCode == HttpRequestError.None || _errorCode == HttpRequestError.Timeout)
      {
        // delay equals kbits / mxbw minus the time this block took. A 512-kbit block at 1000 kbps
        // should take 0.512 s, so one that arrived after 0.2 s waits 0.312 s. Error codes other
        // than those handled here leave 0.01 s.
        delay = (kbits - thisTime * mxbw) / mxbw;
      }
      else if (_errorCode == HttpRequestError.ServerError)
      {
        delay = 0.3;
      }
      if (delay > 0.0)
      {
        if (StaticFlags.extraLoggingEnabled)
        {
          Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} throttling {(int)(delay * 1000.0)}ms to achieve bw {kbits / (thisTime + delay)} kbps");
        }

        var prevTime = (double)_sw.ElapsedMilliseconds;
        // Sleeps in slices of at most 100 ms and subtracts the measured time, so cancellation is
        // noticed within one slice.
        while (delay > 0.0)
        {
          ct.ThrowIfCancellationRequested();
          Thread.Sleep((int)Math.Min(100, delay * 1000.0));
          var now = (double)_sw.ElapsedMilliseconds;
          var elapsedMs = (now - prevTime) / 1000.0;
          delay -= elapsedMs;
          prevTime = now;
        }
      }
    }

    /// <summary>
    /// Discards data before the requested offset, then reads whole blocks and passes each one to
    /// the callback. A trailing partial block at the end of the stream is never passed on.
    /// </summary>
    private void _HandleStream(Stream reader, long startOffset, CancellationToken ct)
    {
      ct.ThrowIfCancellationRequested();

      _blocksRead = 0;
      // Resets the staleness clock used by ShouldRemove as reading begins.
      _lastTimeStamp = _sw.ElapsedMilliseconds;

      _errorCode = HttpRequestError.None;

      if (reader == null)
      {
        _errorCode = HttpRequestError.Timeout;
        return;
      }

      bool eof = false;
      long offset = 0;

      Log.WriteInfo($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} response took {_respTimeStamp}ms");


      // When the body starts earlier than asked, as a 200 response from byte 0 for a nonzero
      // offset does, bytes are read into a scratch buffer at their in-block position and discarded
      // until the requested offset.
      if (startOffset < _requestedOffset)
      {
        Log.WriteInfo($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} skipping {_requestedOffset - startOffset} bytes from stream to match requested offset");
        var skipBuf = new byte[_fileInfoHelper.blockSize];
        while (!eof && (offset < _requestedOffset - startOffset))
        {
          ct.ThrowIfCancellationRequested();
          var block = _fileInfoHelper.GetBlockFromOffset(startOffset + offset);
          var boff = (int)((startOffset + offset) % (long)_fileInfoHelper.blockSize);
          var bleft = (int)_fileInfoHelper.blockSize - boff;
          var r = reader.Read(skipBuf, boff, bleft);
          eof = r == 0;
          // Each completed skipped block still goes through _HandleBlockRead, so speed and pacing
          // count it.
          if (boff + r == _fileInfoHelper.blockSize)
          {
            _HandleBlockRead(startOffset + offset, ct);
            if (StaticFlags.extraLoggingEnabled)
            {
              if (block * (long)_fileInfoHelper.blockSize < startOffset)
              {
                Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} skipped uncomplete block {block}");
              }
              else
              {
                var chk = Logger.MD5Sum(skipBuf);
                Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} skipped block {block} checksum:{chk}");
              }
            }
          }

          offset += r;
        }

      }

      while (!eof)
      {
        ct.ThrowIfCancellationRequested();
        // Block size is looked up per block rather than assumed constant.
        var bsize = (int)_fileInfoHelper.GetBlockSize(_fileInfoHelper.GetBlockFromOffset(startOffset + offset));
        var buf = new byte[bsize];
        int cnt = 0;
        while (!eof && cnt < bsize)
        {
          var got = reader.Read(buf, cnt, bsize - cnt);
          cnt += got;
          eof = got == 0;
          ct.ThrowIfCancellationRequested();
        }

        if (cnt == bsize)
        {
          // A true result interrupts the request. _HandleBlockRead then updates its statistics and
          // throws at its cancellation check, which ends the thread with Timeout.
          if (_bytesCb(_requestedFirstBlock, startOffset + offset, buf))
          {
            Interrupt("bytesCb");
          }

          _HandleBlockRead(startOffset + offset, ct);
          offset += bsize;
        }
      }

      _complete = true;
    }


    /// <summary>
    /// Finds Content-Range by case-insensitive name and returns the parsed start offset, or -1 when
    /// the header is absent. A parse failure or hard error sets UnrecoverableError, which keeps
    /// _ThreadProc from reading the body.
    /// </summary>
    private long _ParseContentRange(System.Net.WebHeaderCollection headers)
    {
      var beginOffset = -1L;
      var parser = new ContentRangeParser();
      var foundContentRange = false;
      foreach (var headerKey in headers.Keys)
      {
        var lowerKey = ((string)headerKey).ToLower();
        if (lowerKey == "content-range")
        {
          var c = headers.Get((string)headerKey);
          // The parser receives the header rebuilt as a full "content-range: value" line.
          var head = lowerKey + ": " + c;
          var hardError = false;
          long bytes, totalLen;
          if (!parser.Parse(head, out beginOffset, out bytes, out totalLen, out hardError))
          {
            Log.WriteError($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} Content-Range Header error: {head}");
            _errorCode = HttpRequestError.UnrecoverableError;
            break;
          }

          foundContentRange = true;

          if (StaticFlags.extraLoggingEnabled | hardError)
          {
            var logMsg = $"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} request: off:{_requestedOffset} parsed content range:{foundContentRange} (off:{beginOffset} bytes:{bytes} total len:{totalLen} parse error:{hardError})";
            if (hardError)
            {
              Log.WriteError(logMsg);
            }
            else
            {
              Log.WriteDebug(logMsg);
            }
          }

          if (hardError)
          {
            _errorCode = HttpRequestError.UnrecoverableError;
          }
          break;
        }
      }

      return beginOffset;
    }

    private void _ThreadProc()
    {
      try
      {
        _sw.Start();
        _lastTimeStamp = _sw.ElapsedMilliseconds;

        Dictionary<string, string> headers = null;
        // Retries send Cache-Control: no-cache so caches revalidate rather than serve stored data.
        if (_fileInfoHelper.inRetry)
        {
          headers = new Dictionary<string, string>()
          {
            { "Cache-Control", "no-cache" }
          };
          Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} in retry with cache-bust");
        }

        var p = new EasyHttp.Params
        {
          Url = _fileInfoHelper.uri.AbsoluteUri,
          AllowGzipCompression = false,
          MinConnectionLimit = 16,
          Headers = headers
        };

        if (_requestedOffset > 0)
        {
          p.StartOffset = _requestedOffset;
        }
        
        // Returns before sending anything; _complete stays false on this path, so the request
        // leaves only through the staleness check.
        if(EldelinCommandLine.Get("ftmsib-oe-disable-requests") != null)
        {
          return;
        }

        // For "kk" ids the stall timeout is 11000 ms for the first request and 5000 ms for later
        // ones. It is stored in the shared helper, so it applies to every request for the file.
        if (_fileInfoHelper.shortID.StartsWith("kk", StringComparison.Ordinal))
        {
          if (_reqId > 1)
          {
            _fileInfoHelper.UpdateTimeoutMs = 5000;
          }
          else
          {
            _fileInfoHelper.UpdateTimeoutMs = 11000;
          }
        }

        // Blocks this thread until the response arrives; any exception from the call lands in the
        // catch below.
        using (var t = EasyHttp.GetAsync(p, _cancellationTokenSource.Token).Result)
        {
          var status = t.StatusCode;
          if (status == (int)HttpStatusCode.PartialContent || status == (int)HttpStatusCode.OK)
          {
            long startOffset = 0;
            if (status == (int)HttpStatusCode.PartialContent)
            {
              startOffset = _ParseContentRange(t.Headers);
            }

            // Only a body starting at byte 0 reports its content length as the file size.
            if (startOffset == 0 && !_interrupted)
            {
              _fileInfoCb(t.ContentLength, "");
            }

            if (_errorCode == HttpRequestError.None && !_interrupted)
            {
              var etags = t.Headers.GetValues("ETag");
              var etag = "";
              if (etags != null && etags.Length != 0)
              {
                etag = etags[0];
              }

              // The first ETag seen becomes the file's reference. A later response with a
              // different ETag is failed as Timeout, so blocks from changed content are never
              // read.
              if (_fileInfoHelper.eTag == "")
              {
                _fileInfoHelper.eTag = etag;
              }
              else if (_fileInfoHelper.eTag != etag)
              {
                _errorCode = HttpRequestError.Timeout;
                Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} eTag mismatch (current:'{etag}', prev:'{_fileInfoHelper.eTag}')");
              }

              if (_errorCode == HttpRequestError.None && !_interrupted)
              {
                var reader = t.GetStream();
                _respTimeStamp = _sw.ElapsedMilliseconds;

                if (StaticFlags.extraLoggingEnabled)
                {
                  Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} response headers:");
                  foreach (var headerKey in t.Headers.Keys)
                  {
                    Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} >>> {headerKey}: {t.Headers.Get((string)headerKey)}");
                  }
                }

                _HandleStream(reader, startOffset, _cancellationTokenSource.Token);
              }
            }
          }
          else
          {
            // A 429 on a "kk" id sleeps for Retry-After seconds and then ends as Timeout;
            // _kkbox_err keeps the staleness check from removing the request during the wait.
            if (_fileInfoHelper.shortID.StartsWith("kk", StringComparison.Ordinal) && status == (int)HttpStatusCode.TooManyRequests)
            {
              Log.WriteWarning($"shortid: {_fileInfoHelper.shortID}, statuscode: {status}, waiting to resend request");
              _kkbox_err = true;
              Thread.Sleep(int.Parse(t.Headers["Retry-After"]) * 1000);
              _errorCode = HttpRequestError.Timeout;
            }
            else
            {
              Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} error response: {status}");
              _errorCode = HttpRequestError.ServerError;
              // Client errors (400–499) are unrecoverable; other non-success statuses count as
              // server errors.
              if (status > 399 && status < 500)
              {
                _errorCode = HttpRequestError.UnrecoverableError;
              }
            }
          }
        }
      }
      catch
      {
        // Any failure, including the cancellation thrown by the token checks, is reported as
        // Timeout.
        _errorCode = HttpRequestError.Timeout;
      }

      // Marking completion after the catch lets ShouldRemove drop the request whichever way it
      // ended.
      _complete = true;

      Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} request ended -- first block: {_requestedFirstBlock} blocks read: {_blocksRead} download speed: {DownloadSpeed}kbps response time: {_respTimeStamp}ms");
    }


  }
}
