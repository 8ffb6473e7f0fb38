/*
 * Downloads a file's blocks on one background thread, which takes block indices from a priority
 * queue. Each block is either attached to an active open-ended request expected to reach it soon,
 * or it starts a new request at that block or the one before. Incoming chunks return through
 * _BytesReceivedCallBack, which validates them, records new blocks in _retrieved and reports them
 * through the receive and completion callbacks. A bandwidth limit of zero pauses the thread
 * through _enableEv. _retrieved is shared with the callbacks under _sync, and averageKbps is
 * guarded by _syncProp.
 */
using System.Threading;
using System.Collections.Generic;
using System;

namespace Zalsabex.Media.FTMSIB {
    public class OEBlockDownloader : BlockDownloaderInterface {
        /// <summary>
        /// Set while downloading is allowed; reset when the bandwidth limit is zero, which parks
        /// the download thread.
        /// </summary>
        ManualResetEventSlim _enableEv = new ManualResetEventSlim(false);
        /// <summary>
        /// Incremented before each new request, so request ids start at 1.
        /// </summary>
        uint reqCount;
        /// <summary>
        /// Indices of blocks already delivered, so later copies are treated as duplicates.
        /// </summary>
        HashSet<uint>                 _retrieved = new HashSet<uint>();
        BlockDownloaderInterface.Parameters _p;
        FileInfoHelper                     _fileInfoHelper;
        InterlockHelper                    _interlockHelper;
        BlockReceivedCallBack              _blockRecvdCb;
        BlockRequestCompletedCallBack      _blockReqDoneCb;
        FileInfoCallBack                   _fileInfoCb;
        PriorityQueue<uint, uint>    _queue = new PriorityQueue<uint, uint>();
        Thread                            _downloadThread;
        volatile bool                     _exitRequested;
        double                            _averageKbps;
        List<OpenEndedRequest>        _activeRequests = new List<OpenEndedRequest>();
        Object                            _sync = new Object();
        Object                            _syncProp = new Object();
        
        public OEBlockDownloader(Uri uri, string shortID, BlockDownloaderInterface.Parameters p, InterlockHelper interlockHelper, BlockReceivedCallBack blockRecvdCb, BlockRequestCompletedCallBack blockReqDoneCb, FileInfoCallBack fileInfoCb) {
            _fileInfoHelper  = new FileInfoHelper(uri, shortID, p.blockSize, p.minBandwidth, p.maxBandwidth);
            _p               = p;
            _interlockHelper = interlockHelper;
            _blockRecvdCb    = blockRecvdCb;
            _blockReqDoneCb  = blockReqDoneCb;
            _fileInfoCb      = fileInfoCb;
            // The thread starts either way; with maxBandwidth zero it begins parked on the event.
            if(_p.maxBandwidth == 0) {
                _enableEv.Reset();
            }
            else {
                _enableEv.Set();
            }
            _downloadThread = new System.Threading.Thread(this._DownloadThreadProc);
            _downloadThread.Start();
        }
        
        public override double averageKbps {
            get { 
                lock (_syncProp) { 
                    return _averageKbps;
                }
            }
        }

        public override void SignalExitThread() {
            Base.Log.WriteDebug("FTMSI-B-OE " + _fileInfoHelper.shortID + " exit thread signalled");
            _exitRequested = true;
        }

        /// <summary>
        /// Setting the flag only takes effect at the thread's next check, after at most a 50 ms
        /// pause wait, a 200 ms queue wait or the block being handled, so Join can block that long.
        /// </summary>
        public override void Dispose() {
            SignalExitThread();
            if(_downloadThread.IsAlive)
                _downloadThread.Join();
            Logger.Close(_fileInfoHelper.uri);
        }

        public override Uri uri {
            get {
                return _fileInfoHelper.uri;
            }
        }

        public override void SetBandwidthLimit(uint kbps) {
            // The stored limit is at least 500, but zero still pauses: SetBandwidthLimit(0) stores
            // 500 and stops downloading, while 200 stores 500 and keeps running.
            _fileInfoHelper.maxBandwidth = Math.Max(kbps, 500);

            if(kbps == 0) {
                _enableEv.Reset();
            }
            else {
                _enableEv.Set();
            }
        }

        public override uint GetBlockSize(uint i, int timeoutMs = -1) {
            return _fileInfoHelper.GetBlockSize(i, timeoutMs);
        }
        public override uint GetBlockCount(int timeoutMs = -1) {
            return _fileInfoHelper.GetBlockCount(timeoutMs);
        }
        public override long GetLength(int timeoutMs = -1) {
            return _fileInfoHelper.GetLength(timeoutMs);
        }
        public override void RequestBlock(uint i, uint priority) {
            _queue.Enqueue(i, priority);
        }
        
        public override void SetInRetry(bool inRetry) {
            _fileInfoHelper.inRetry = inRetry;
        }
        
        public override void ClearQueue() {
            lock(_sync) {
                _queue.Clear();
            }
        }
        
        void _DownloadThreadProc() {
            while(!_exitRequested) {
                uint count = 0;
                while(!_exitRequested && !_enableEv.Wait(50)) {
                    // 12000 waits of 50 ms is about ten minutes; the count is not reset during one
                    // pause, so after that every further wait logs again.
                    if(++count > 12000) {
                        Logger.LogBlockDownloaderTooMuchTimeLocked(_fileInfoHelper.uri, _fileInfoHelper.shortID);
                    }
                }
                // Prunes finished requests before each dispatch, so attach decisions never
                // consider removed requests.
                while(!_exitRequested && _enableEv.IsSet) {
                    _ManageActiveRequests();

                    uint block;
                    uint priority;
                    if(_queue.TryDequeue(out block, out priority)) {
                        _HandleBlockRequest(block, priority);
                        continue;
                    }
                    break; // no more work to do
                }
                if(!_exitRequested && _enableEv.IsSet) {
                    _queue.Wait(200);
                }
            }

            foreach(var r in _activeRequests) {
                r.Interrupt("exit");
            }
            _activeRequests.Clear();
        }
        
        /// <summary>
        /// Averages only requests reporting a non-negative speed: speeds 300, 500 and -1 give 400.
        /// </summary>
        void _ManageActiveRequests() {
            double avg = 0;
            int    cnt = 0;
            foreach(var r in _activeRequests) {
                var speed = r.DownloadSpeed;
                if(speed < 0) {
                    continue;
                }
                avg += speed;
                cnt ++;
            }
            if(cnt > 0) {
                lock (_syncProp) {
                    _averageKbps = avg / cnt;
                    if(_averageKbps < _fileInfoHelper.minBandwidth) {
                        Logger.LogPoorConnection(_fileInfoHelper.uri, _fileInfoHelper.shortID, _averageKbps, _fileInfoHelper.minBandwidth);
                    }
                }
            }
            
            _activeRequests.RemoveAll((r) => {
                if(!r.ShouldRemove) {
                    return false;
                }
                r.Interrupt("should remove");
                var unretrieved = 0;
                // A request removed without an error code is reported as timed out.
                var reason      = r.ErrorCode == HttpRequestError.None ? HttpRequestError.Timeout : r.ErrorCode;
                
                // Every assigned block not yet received is failed back through the completion
                // callback with the reason above; only if all were received is the request's first
                // block reported complete.
                foreach(var v in r.blocksNotified) {
                    bool retrieved;
                    lock(_sync) {
                        retrieved = _retrieved.Contains(v);
                    }
                    if(!retrieved) {
                        unretrieved ++;
                        _blockReqDoneCb(v, reason);
                        Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} interrupted req {r.RequestId}; missing block {v}");
                    }
                }
                
                if(unretrieved == 0) {
                    _blockReqDoneCb(r.RequestedBlock, HttpRequestError.None);
                }
                
                return true;
            });

            // _BytesReceivedCallBack reads this count when deciding whether a request should stop
            // early.
            _fileInfoHelper.activeRequestCount = _activeRequests.Count;
        }
        
        void _HandleBlockRequest(uint i, uint p) {
            bool retrieved = false;
            lock(_sync) {
                retrieved = _retrieved.Contains(i);
            }
            // Blocks already received are dropped without a request or callback.
            if(!retrieved) {

                var minExpectedTm   = double.MaxValue;
                OpenEndedRequest est        = null; 
                
                // Picks the request starting at or before the block with the smallest expected
                // time for it.
                foreach(var r in _activeRequests) {
                    var expTime = r.GetExpectedTimeForBlock(i);
                    if(r.RequestedBlock <= i && expTime < minExpectedTm) {
                        est         = r;
                        minExpectedTm = expTime;
                    }
                }
        
                // Since && binds tighter than ||, a new request starts when the best time exceeds
                // 60 and the priority is not uint.MaxValue, or when the block or priority is 0 and
                // the best time exceeds 1. Block 5 with priority 3 and best time 30 joins that
                // request; with priority 0 it gets a new one. With no active requests, a
                // uint.MaxValue priority for a nonzero block leaves est null, so nothing happens.
                if(minExpectedTm > 60 && p != uint.MaxValue || (i == 0 || p == 0) && minExpectedTm > 1) {
                    var first = i;
                    
                    if(i > 0 && !_retrieved.Contains(i-1))
                        first = i - 1; // we request one before because in at least Ogg Vorbis some data shows in the prev block
                        
                    reqCount ++;
                        
                    var rq = new OpenEndedRequest(
                        reqCount, _fileInfoHelper, first,
                        this._BytesReceivedCallBack, this._FileInfoCallBack
                    );

                    // The request starts at first, so an earlier-started request is told about the
                    // asked-for block separately.
                    if(i != first) {
                        rq.NotifyBlockAssigned(i, p);
                    }
                    
                    _activeRequests.Add(rq);     
                    _fileInfoHelper.activeRequestCount = _activeRequests.Count;      
                    
                    if(minExpectedTm == double.MaxValue) {
                        Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} created new req {reqCount} for block {i} p {p}; active requests {_activeRequests.Count}");
                    }
                    else {
                        Base.Log.WriteDebug($"FTMSI-B-OE {_fileInfoHelper.shortID} created new req {reqCount} for block {i} p {p} minExpectedTm {minExpectedTm}; active requests {_activeRequests.Count}");
                    }
                }
                else if(est != null) {
                    est.NotifyBlockAssigned(i, p);
                }
            }
        }
        
        bool _BytesReceivedCallBack(uint firstBlockRequested, long offset, byte[] buf) {
            
            // With blockSize 65536, offset 196608 maps to block 3; the return value tells the
            // request whether to stop.
            var block      = (uint)(offset / _p.blockSize);

            if(StaticFlags.extraLoggingEnabled) {
                var chksum = Logger.MD5Sum(buf);
                var alreadyRetrieved = _retrieved.Contains(block);
                var m      = $"FTMSI-B-OE {_fileInfoHelper.shortID} block {block}{(alreadyRetrieved ? " (dup) " : "")} off:{offset} size:{buf.Length} checkSum:{chksum}";
                
                if(alreadyRetrieved) {
                    Base.Log.WriteWarning(m);
                }
                else {
                    Base.Log.WriteDebug(m);
                }
            }

            bool earlyError = false;
            
            var err      = HttpRequestError.None;
            
            // Checks run in order: a misaligned offset is unrecoverable, a size differing from
            // GetBlockSize is a timeout, and a known total length of 0 or 1 is a timeout.
            if(offset%_p.blockSize != 0) {
                Base.Log.WriteError($"FTMSI-B-OE {_fileInfoHelper.shortID} http block request error, bad block alignment {block} off:{offset} size:{buf.Length}");
                err = HttpRequestError.UnrecoverableError;
                earlyError = true;
            }
            else if(buf.Length != GetBlockSize(block)) {
                Base.Log.WriteInfo($"FTMSI-B-OE {_fileInfoHelper.shortID} http block request error, wrong block size {block} off:{offset} size:{buf.Length}");
                err = HttpRequestError.Timeout; // may have been interrupted because active
                earlyError = true;
            }
            else {
                var totalLen = GetLength(0); /* zero ms timeout */
                // A negative length passes this check; only 0 or 1 fails.
                if(totalLen >= 0 && totalLen <= 1) {
                    // really big problem as block aligment should not be that small
                    Base.Log.WriteWarning($"FTMSI-B-OE {_fileInfoHelper.shortID} poisoned response, total length {totalLen} <= 1 byte; failing block {block} to trigger retry");
                    err = HttpRequestError.Timeout;
                    earlyError = true;
                }
            }
        
            var isDup      = false;
            var lookahead  = false;
            lock(_sync) {
                isDup = _retrieved.Contains(block);
                if(isDup) {
                    uint i;
                    // After a duplicate, scans up to the next 9 blocks: a duplicate block 10 with
                    // 11 to 13 retrieved and 14 missing sets lookahead.
                    for(i = block + 1; i < block + 10 && _retrieved.Contains(i); i ++) {
                        ;
                    }
                    lookahead = i < block + 10;
                }
            }
            
            // Failed chunks are never recorded or delivered, and a duplicate is delivered only
            // once.
            if(!earlyError) {
                var newOne = false; // there is still the possibility of missing a dup because this is checked outside the above lock
                if(!isDup) {
                    lock(_sync) {
                       _retrieved.Add(block);
                    }
                    newOne = true;
                }
                if(newOne) {
                    _blockRecvdCb(block, buf);
                }
            }
            
            // The completion callback runs for every chunk, and a duplicate is reported without
            // error even when its checks failed.
            _blockReqDoneCb (block, isDup ? HttpRequestError.None : err);
            
            // Stops early when no missing block lies just ahead or when other requests are active.
            var earlyTermination = !lookahead || _fileInfoHelper.activeRequestCount > 1;
            
            if(earlyError) {
                return true;
            }

            // A duplicate stops the request only more than 3 blocks past its first: first 4 and
            // duplicate 8 qualifies, since 8 > 7.
            return isDup && block > firstBlockRequested + 3 && earlyTermination;
        }

        void _FileInfoCallBack(long fileSize, string mimeType) {
            // A positive minimum bandwidth from the consumer replaces the value in both the
            // parameters and the helper.
            var minBandwidth = _fileInfoCb.Invoke(fileSize, mimeType);
        
            if (minBandwidth > 0){  
                _p.minBandwidth = minBandwidth;
                _fileInfoHelper.minBandwidth = minBandwidth;
                Base.Log.WriteDebug($"FTMSI-B-OE set min bandwidth for {_fileInfoHelper.shortID} to {minBandwidth} kbps");
            }
        
            // The length is recorded only after the callback and any bandwidth update.
            _fileInfoHelper.SetLength(fileSize);
        }
        
     }//OEBlockDownloader
}
