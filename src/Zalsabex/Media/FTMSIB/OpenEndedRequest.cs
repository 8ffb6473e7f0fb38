/*
 * Downloads a file from a requested block to its end over one HTTP request, on a thread the
 * constructor starts. The reply's status, Content-Range, Content-Length and ETag are checked
 * first. The body is then cut into whole blocks, each handed to the bytes callback and then run
 * through a pacing step that sleeps to hold a bandwidth limit. That limit shrinks as the priority
 * level number grows; NotifyBlockAssigned sets the level from outside and every block read raises
 * it by one. Other threads watch the request through ShouldRemove, GetExpectedTimeForBlock and
 * DownloadSpeed, and can stop it with Interrupt.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Collections.Generic;

namespace Zalsabex.Media.FTMSIB {
    
    /// <summary>
    /// Each instance runs its request once, with no method to restart it; its outcome is read from
    /// ErrorCode and ShouldRemove once the thread has ended.
    /// </summary>
    class OpenEndedRequest {

        public uint RequestedBlock { get { return _requestedFirstBlock; } }

        /// <summary>
        /// Returning true interrupts the request after that block; the first argument tells the
        /// receiver which request the bytes came from.
        /// </summary>
        public delegate bool BytesReceivedCallBack(uint firstBlockRequested, long offset, byte[] buf);
        public delegate void FileInfoCallBack(long fileSize, string mimeType);

        FileInfoHelper _fileInfoHelper;
        uint           _reqId;
        long           _respTimeStamp;
        long           _lastTimeStamp;
        
        double         _paceMark;
        /// <summary>
        /// Caps how far the pace mark may lag behind the current time, so an idle stretch earns at
        /// most 0.1 s of burst credit.
        /// </summary>
        const double   MaxPaceCreditSeconds = 0.1;
        
        long           _requestedOffset;
        uint           _requestedFirstBlock;
        /// <summary>
        /// A long, so that the starting value of first block minus one can be -1 for a request that
        /// starts at block 0.
        /// </summary>
        long           _lastBlockRead; 
        uint           _blocksRead;
        double         _blocksPerSecond;
        volatile uint  _referenceBlock;
        /// <summary>
        /// Written by NotifyBlockAssigned from other threads and read on the request thread; a
        /// lower level means a higher priority and a larger bandwidth share.
        /// </summary>
        volatile uint  _currentPriorityLevel;
        BytesReceivedCallBack _bytesCb;
        FileInfoCallBack _fileInfoCb;
        
        bool           _complete;
        volatile bool  _interrupted;
        HttpRequestError _errorCode;
        /// <summary>
        /// Set after a 429 reply on the kk-prefixed path; it turns off the staleness test in
        /// ShouldRemove, because no block updates arrive while the thread sleeps out Retry-After.
        /// </summary>
        bool            _kkbox_err;
        
        System.Threading.Thread           _requestThread;
        System.Threading.CancellationTokenSource _cancellationTokenSource = new System.Threading.CancellationTokenSource();
        System.Diagnostics.Stopwatch      _sw = new System.Diagnostics.Stopwatch();
        
        public HashSet<uint> blocksNotified = new HashSet<uint>();
        
        public OpenEndedRequest(uint reqId, FileInfoHelper fih, uint block, BytesReceivedCallBack bytesCb, FileInfoCallBack fileInfoCb) {
            _reqId               = reqId;
            _fileInfoHelper      = fih;
            _requestedFirstBlock = block;
            // Offsets are block-aligned, so block 3 with a 65536-byte block size gives offset
            // 196608.
            _requestedOffset     = (long)block * fih.blockSize;
            _bytesCb             = bytesCb;
            _fileInfoCb          = fileInfoCb;
            blocksNotified.Add(block);
            _referenceBlock      = block;
            _lastBlockRead       = _requestedFirstBlock - 1L;
            // -1 marks that no speed has been measured yet.
            _blocksPerSecond     = -1;
            _respTimeStamp       = (long)-1;
            // The thread starts inside the constructor, so callbacks can run before the caller has
            // stored the new object.
            _requestThread       = new System.Threading.Thread(this._ThreadProc);
            _requestThread.Start();
        }

        public HttpRequestError ErrorCode { get { return _errorCode; } }

        public long MillisecondsSinceLastUpdate { get { return _sw.ElapsedMilliseconds - _lastTimeStamp; } }
        /// <summary>
        /// Converts blocks per second into kbit/s with 1024-bit kilobits: 2 blocks/s of 65536 bytes
        /// gives 2*65536*8/1024 = 1024 kbps.
        /// </summary>
        public long DownloadSpeed               { get { return (long)(_blocksPerSecond * _fileInfoHelper.blockSize * 8 / 1024); } }
        
        public uint RequestId { get { return _reqId; } }

        /// <summary>
        /// Only a smaller p than the current level moves the reference block to i, but the level is
        /// set to p in every case, so a larger p lowers the priority without moving the reference.
        /// </summary>
        public void NotifyBlockAssigned(uint i, uint p) {
            if(_currentPriorityLevel > p) {
                _referenceBlock = i;
            }
            blocksNotified.Add(i);
            _currentPriorityLevel = p;
        }

        public void Interrupt(string reason) {
            if(!_complete) {
                Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} interrupt requested; reason: {reason}");
                _interrupted = true;
                _cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// A request counts as dead once finished, interrupted, or silent for longer than the
        /// file's UpdateTimeoutMs since its last block.
        /// </summary>
        public bool ShouldRemove { get { return _complete || _interrupted || (!_kkbox_err && MillisecondsSinceLastUpdate > _fileInfoHelper.UpdateTimeoutMs); } }

        /// <summary>
        /// Gives the seconds until this request delivers the block; double.MaxValue means it never
        /// will.
        /// </summary>
        public double GetExpectedTimeForBlock(uint block) {
            if(block < _requestedFirstBlock) {
                return double.MaxValue;
            }
            if(ShouldRemove) {
                return double.MaxValue;
            }
            // The first 20 blocks of the request, and blocks before the last one read, are
            // reported as due at once.
            if(block < _requestedFirstBlock + 20) {
                return 0;
            }
            if(block < _lastBlockRead) {
                return 0;
            }

            var speed =  _blocksPerSecond;

            // Without a measured speed, the midpoint of the bandwidth bounds is turned into blocks
            // per second: bounds 512 and 1536 kbps with 512-kbit blocks give 2 blocks/s, so a
            // block 10 past the last read is due in 5 s.
            if(speed <= 0) {
                speed = ((_fileInfoHelper.minBandwidth + _fileInfoHelper.maxBandwidth) / 2) / (_fileInfoHelper.blockSize * 8.0 / 1024);
            }
            
            return (block - _lastBlockRead) / speed;
        }

        void _HandleBlockRead(long offset, System.Threading.CancellationToken ct) {

            // Records progress before any throttling, so the estimates and staleness test see the
            // block as soon as it is read.
            _lastBlockRead = _fileInfoHelper.GetBlockFromOffset(offset);

            _blocksRead ++;

            if(_currentPriorityLevel < uint.MaxValue) {
                _currentPriorityLevel ++;
            }
            
            _lastTimeStamp = _sw.ElapsedMilliseconds;
            // The speed is averaged from the response time onward: 10 blocks read 2000 ms after
            // the response give 5 blocks/s.
            _blocksPerSecond = (_blocksRead * 1000.0) / (double)(_lastTimeStamp - _respTimeStamp);
            
            var kbits          = (double) _fileInfoHelper.GetBlockSize(_fileInfoHelper.GetBlockFromOffset(offset)) * 8 / 1024;
            var bandwidthLimit = (double) _fileInfoHelper.maxBandwidth;

            // With one active request it keeps the full maximum; otherwise level 10 keeps 40/50 of
            // it, and level 50 or above is floored at 2.5% of the maximum.
            if(_fileInfoHelper.activeRequestCount > 1) {
                bandwidthLimit *= (50 - Math.Min(_currentPriorityLevel, 50)) / 50.0;
                bandwidthLimit  = Math.Max(_fileInfoHelper.maxBandwidth * 0.025, bandwidthLimit);

                // A request at the top level that has read more than 20 blocks past its reference
                // block stops itself.
                if(_currentPriorityLevel == uint.MaxValue && _lastBlockRead > _referenceBlock + 20) {
                    Interrupt("uninteresting");
                }
            }
            
            ct.ThrowIfCancellationRequested();
            
            var n = _sw.Elapsed.TotalSeconds;
            
            // Each block pushes the mark forward by its transfer time at the limit: a 512-kbit
            // block at 1024 kbps adds 0.5 s.
            _paceMark = Math.Max(_paceMark + kbits / bandwidthLimit, n - MaxPaceCreditSeconds);
            
            var delaySeconds = 0.01;

            // While the request is healthy the wait is whatever time the pace mark is ahead of
            // now; a server error gives a fixed 0.3 s, and other errors 0.01 s.
            if(_errorCode == HttpRequestError.None || _errorCode == HttpRequestError.Timeout) {
                delaySeconds = _paceMark - n;
            }
            else if (_errorCode == HttpRequestError.ServerError) {
                delaySeconds = 0.3;
            }
            
            if (delaySeconds > 0) {
                if(StaticFlags.extraLoggingEnabled) {
                    Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} throttling {(int)(delaySeconds * 1000)}ms to hold {bandwidthLimit} kbps");
                }

                var ts = _sw.Elapsed.TotalSeconds;

                // Sleeps in slices of at most 100 ms, checking for cancellation between them, and
                // subtracts the time that really passed, so an interrupt ends the wait within
                // about 100 ms.
                while(delaySeconds > 0) { 
                    ct.ThrowIfCancellationRequested();
                    var delayMilis = (int)(delaySeconds*1000);
                    System.Threading.Thread.Sleep(Math.Min(100, (delayMilis == 0) ? 1 : delayMilis));
                    var ts2 = _sw.Elapsed.TotalSeconds;
                    delaySeconds -= ts2-ts;
                    ts = ts2;
                }
            }
        }
        
        void _HandleStream(System.IO.Stream reader, long startOffset, System.Threading.CancellationToken ct) {

            // Counters, pace mark and error code are reset here, so pacing and speed are measured
            // from the start of the body.
            ct.ThrowIfCancellationRequested();
                        
            _blocksRead    = 0;
            _lastTimeStamp = _sw.ElapsedMilliseconds;
            _paceMark      = _sw.Elapsed.TotalSeconds;
            _errorCode     = HttpRequestError.None;

            // A missing stream is treated like a timeout.
            if(reader == null) {
                _errorCode = HttpRequestError.Timeout;
                return;
            }

            bool   streamEnded  = false;
            long   i            = 0;
            
            Base.Log.WriteInfo($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} response took {_respTimeStamp}ms");
            
            // The server may start before the requested offset; those bytes are read and thrown
            // away. Because the requested offset is block-aligned, reads that stop at each block's
            // end never pass it: from offset 100000 to 131072 with 65536-byte blocks, the reads
            // fill block 1 from 34464 and skip 31072 bytes.
            if(startOffset < _requestedOffset) {
                Base.Log.WriteInfo($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} skipping {_requestedOffset-startOffset} bytes from stream to match requested offset");
                
                var block = new byte[_fileInfoHelper.blockSize];
                
                while(!streamEnded && i < _requestedOffset - startOffset) {
                    ct.ThrowIfCancellationRequested();
                    var blockIndex = _fileInfoHelper.GetBlockFromOffset(startOffset+i);
                    var blockOff   = (int)((startOffset+i)%_fileInfoHelper.blockSize);
                    var count      = (int)_fileInfoHelper.blockSize - blockOff;
                    var rd         = reader.Read(block, blockOff, count);
                    streamEnded    = rd == 0;
                    // Each completed skipped block still goes through the pacing step, so skipping
                    // counts against the bandwidth budget.
                    if(blockOff+rd == _fileInfoHelper.blockSize) { // we just got the last block of that era
                        _HandleBlockRead(startOffset+i, ct); // We just want to go through the throttle to keep quotas, but avoid downloading squillion of blocks at once
                        if(StaticFlags.extraLoggingEnabled) {
                            if(blockIndex*_fileInfoHelper.blockSize < startOffset) {
                                Base.Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} skipped uncomplete block {blockIndex}");
                            }
                            else {
                                var chkSum = Logger.MD5Sum(block);
                                Base.Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} skipped block {blockIndex} checksum:{chkSum}");
                            }
                        }
                    }
                    i += rd;
                }
            }
            
            while(!streamEnded) {
                ct.ThrowIfCancellationRequested();

                // The size comes from the file's block table, so a short last block is read at its
                // own length.
                var totalBytesToRead = (int)_fileInfoHelper.GetBlockSize(_fileInfoHelper.GetBlockFromOffset(startOffset+i));
                var block = new byte[totalBytesToRead];
                
                var totalBytesRead = 0;
                
                while(!streamEnded && totalBytesRead < totalBytesToRead) {
                    var bytesRead = reader.Read(block, totalBytesRead, totalBytesToRead-totalBytesRead);
                    totalBytesRead += bytesRead;
                    streamEnded     = bytesRead == 0;
                    ct.ThrowIfCancellationRequested();
                }
                
                // A block cut short by the end of the stream is dropped rather than passed on, so
                // the callback only ever sees whole blocks.
                if(totalBytesRead == totalBytesToRead) { // avoid half-reading
                    if(_bytesCb.Invoke(_requestedFirstBlock, startOffset+i, block)) {
                        Interrupt("bytesCb");
                    }

                    _HandleBlockRead(startOffset+i, ct);
                    
                    i += totalBytesToRead;
                }
            }
            
            // Reached only when the stream ends normally; cancellation leaves by exception
            // instead.
            _complete = true;
        }

        long _ParseContentRange(WebHeaderCollection headers) {
            var parser   = new ContentRangeParser();
            var rangeSet = false;
            var offset   = (long)-1;
            
            // Header names are matched case-insensitively, and the line is rebuilt as
            // "content-range: value" for the parser; the first match decides.
            foreach(string k in headers.Keys) {
                var lower = k.ToLower();
                if(lower != "content-range") {
                    continue;
                }
                
                var v = headers.Get(k);
                
                var it = lower + ": " + v;

                var parseError = false;
                long bytes, totalLength;
                
                if(parser.Parse(it, out offset, out bytes, out totalLength, out parseError)) {
                    rangeSet = true;
                    if (StaticFlags.extraLoggingEnabled|parseError) {
                        var m = $"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} request: off:{_requestedOffset} parsed content range:{rangeSet} (off:{offset} bytes:{bytes} total len:{totalLength} parse error:{parseError})";

                        if(parseError) {
                            Base.Log.WriteError(m);
                        }
                        else {
                            Base.Log.WriteDebug(m);
                        }
                    }

                    if(parseError) {
                        _errorCode = HttpRequestError.UnrecoverableError;
                    }
                    
                    break;
                }
                else {
                    Base.Log.WriteError($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} Content-Range Header error: {it}");
                    _errorCode = HttpRequestError.UnrecoverableError;
                    break;
                }
            }
            // Returns -1 when no Content-Range header is present.
            return offset;
        }
        
        void _ThreadProc() {
            try {
                _sw.Start();
                _lastTimeStamp = _sw.ElapsedMilliseconds;

                Dictionary<string,string> p = null;

                // A retry adds a no-cache header so an intermediate cache does not serve the same
                // reply again.
                if(_fileInfoHelper.inRetry) {
                    p = new Dictionary<string, string>{
                        {"Cache-Control", "no-cache"}
                    };
                    Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} in retry with cache-bust");
                }

                var headers = new Base.EasyHttp.Params()
                {
                    Url                  = _fileInfoHelper.uri.AbsoluteUri,
                    AllowGzipCompression = false,
                    MinConnectionLimit   = 16,
                    Headers              = p
                };
                
                if(_requestedOffset > 0) {
                    headers.StartOffset = _requestedOffset;
                }

                // With this command-line switch the thread returns before any request, leaving the
                // object never complete.
                if(CommandLine.Get("ftmsib-oe-disable-requests") != null) {
                    return;
                }
                
                // kk-prefixed files get 11000 ms for the first request and 5000 ms for later ones
                // as their staleness limit.
                if(_fileInfoHelper.shortID.StartsWith("kk", StringComparison.Ordinal)) {
                    if(_reqId > 1) {
                        _fileInfoHelper.UpdateTimeoutMs =     5000;
                    }
                    else {
                        _fileInfoHelper.UpdateTimeoutMs = 11000;
                    }
                }
                
                // The thread blocks on the request; a cancellation or failure surfaces as an
                // exception and ends in the catch below.
                using(var httpResp = Base.EasyHttp.GetAsync(headers, _cancellationTokenSource.Token).Result) {
                    
                    var statusCode = httpResp.StatusCode;
                
                if(statusCode == 206 || statusCode == 200) {
                    // A 200 reply always starts at offset 0; a 206 reply gives the offset its
                    // Content-Range names.
                    var newFileOffset = statusCode == 206 ? _ParseContentRange(httpResp.Headers) : 0;

                    // Only a reply starting at offset 0 reports the file size, since only then
                    // does Content-Length cover the whole file; the MIME type is passed as empty.
                    if(newFileOffset == 0 && !_interrupted) {
                        if(httpResp.ContentLength < 0) {
                            _errorCode = HttpRequestError.UnrecoverableError;
                            Base.Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} no Content-Length, cannot block-download");
                        }
                        else {
                            _fileInfoCb.Invoke(
                                httpResp.ContentLength,
                                ""
                            );
                        }
                    }
                
                    if(_errorCode == HttpRequestError.None && !_interrupted) {
                        // resp headers field eTag may not exist, but always uppercase, whereas eTag could be etag or ETag
                        var newHeaders = httpResp.Headers;
                        var newEtags = newHeaders.GetValues("ETag");
                        var newEtag = "";
                        if(newEtags != null && newEtags.Length > 0) {
                            newEtag = newEtags[0];
                        }

                        // The first reply with a known eTag sets it for the file; a later reply
                        // with a different one ends this request as a timeout, so its bytes never
                        // mix with blocks of another version.
                        if(_fileInfoHelper.eTag == "") {
                            _fileInfoHelper.eTag = newEtag;
                        }
                        else if(_fileInfoHelper.eTag != newEtag) {
                            _errorCode = HttpRequestError.Timeout;
                            Base.Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} eTag mismatch (current:'{newEtag}', prev:'{_fileInfoHelper.eTag}')");
                        }

                        if (_errorCode == HttpRequestError.None && !_interrupted) {
                            var reader = httpResp.GetStream();
                            _respTimeStamp = _sw.ElapsedMilliseconds;
                            if(StaticFlags.extraLoggingEnabled) {
                                Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} response headers:");
                                foreach(var k in httpResp.Headers.Keys) {
                                    Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} >>> {k}: {Base.LogRedaction.HeaderValueForLog((string)k, httpResp.Headers.Get((string)k))}");
                                }
                            }
                            _HandleStream(reader, newFileOffset, _cancellationTokenSource.Token);
                        }
                    }
                } else if(_fileInfoHelper.shortID.StartsWith("kk", StringComparison.Ordinal) && statusCode == 429) {
                    Base.Log.WriteWarning($"shortid: {_fileInfoHelper.shortID}, statuscode: {statusCode}, waiting to resend request");
                    _kkbox_err = true;
                    // Retry-After is read as whole seconds and slept out on this thread before the
                    // request ends as a timeout.
                    System.Threading.Thread.Sleep(int.Parse(httpResp.Headers["Retry-After"])*1000);
                    _errorCode = HttpRequestError.Timeout;
                } else {
                    Base.Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} error response: {statusCode}");
                    _errorCode = HttpRequestError.ServerError;

                    // 4xx replies are unrecoverable; other non-success replies stay a server
                    // error.
                    if(statusCode >= 400 && statusCode < 500) {
                        _errorCode = HttpRequestError.UnrecoverableError;
                    }
                }
                
                }
            }
            catch {
                // Every exception, including cancellation after Interrupt, ends the request as a
                // timeout.
                _errorCode = HttpRequestError.Timeout;
            }

            // Set after both normal and failed ends, so ShouldRemove turns true once the thread
            // finishes.
            _complete = true;
            Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} rid:{_reqId} request ended -- first block: {_requestedFirstBlock} blocks read: {_blocksRead} download speed: {DownloadSpeed}kbps response time: {_respTimeStamp}ms");
        }
    }
}
