/*
 * Downloads a remote file as fixed-size blocks on one background thread, which turns queued block
 * indexes into multi-block requests for a BlockDownloaderSlot. The slot reports back through four
 * callbacks. File info sets the length and releases the thread and any GetLength waiters. Received
 * bytes mark blocks retrieved and hand them to the caller, while errors and the last chunk of a
 * request release its pending blocks and report completion by its first block index. Connection
 * stats retune the batch size and timeouts for later requests, and a maximum bandwidth of 0 pauses
 * request issuing.
 */
using Base;
using System;
using System.Net;
using System.Threading;
using System.Collections.Concurrent;

namespace Zalsabex.Media.FTMSIB {
    public class BlockDownloader : BlockDownloaderInterface {

        public BlockDownloader(Uri uri, string shortID, BlockDownloaderInterface.Parameters p, InterlockHelper interlockHelper, BlockReceivedCallBack blockRecvdCb, BlockRequestCompletedCallBack blockReqDoneCb, FileInfoCallBack fileInfoCb) {
            ServicePointManager.FindServicePoint(uri).ConnectionLimit=16; //limit connections per host
            _uri=uri;
            _shortID=shortID;
            _p=p;
            _interlockHelper=interlockHelper;
            _blockRecvdCb=blockRecvdCb;
            _blockReqDoneCb=blockReqDoneCb;
            _fileInfoCb=fileInfoCb;
            _blocksPerRequest=20;
            _bdsParams=new BlockDownloaderSlot.Parameters();
            _bdsParams.maxBandwidth=_p.maxBandwidth;
            _bdsParams.minBandwidth=_p.minBandwidth;
            _bdsParams.requestTimeoutMs=_p.requestTimeoutMs;
            _bdsParams.readTimeoutMs=_p.readTimeoutMs;

            // A limit of 0 leaves the event unset, so the download thread waits before issuing any
            // request.
            if(_p.maxBandwidth==0) _enableEv.Reset();
            else _enableEv.Set();

            _downloaderSlot= new BlockDownloaderSlot(uri, _shortID, _p.blockSize, _p.headTimeoutMs, _p.fetchHeadRetryCount,
                _BytesReceivedCallBack, _DownloadErrorCallBack, _FileInfoCallBack, _ConnectionStatsCallBack);

            // The thread starts the slot, waits for the file length, then turns queued block
            // indexes into requests until exit is signalled.
            _downloadThread = new System.Threading.Thread(_DownloadThreadProc);

            _downloadThread.Start();
        }

        public override double averageKbps {
            get {
                lock(_syncProp) return _averageKbps;
            }
        }
        /// <summary>
        /// Only sets flags; the download thread notices _exitRequested at its next 50 or 200 ms
        /// wait step.
        /// </summary>
        public override void SignalExitThread() {
            _downloaderSlot.SignalExitThread();
            _exitRequested=true;
        }
        public override void Dispose() {
            SignalExitThread();
            if(_downloadThread.IsAlive) {
                _downloadThread.Join();
                _downloaderSlot.Dispose();
            }
            Logger.Close(_uri);
        }
        public override Uri uri { get { return _uri; } }
        /// <summary>
        /// Runs under _sync; an unchanged value does nothing, 0 pauses the download loop at its
        /// next wait on _enableEv, and any change also calls the slot's InterruptThrottling.
        /// </summary>
        public override void SetBandwidthLimit(uint kbps) {
            _interlockHelper.Execute(_sync, () => {
                lock(_sync) {
                    if(_p.maxBandwidth!=kbps) {
                        _p.maxBandwidth=kbps;
                        _bdsParams.maxBandwidth=_p.maxBandwidth;
                        if(kbps==0) _enableEv.Reset();
                        else _enableEv.Set();
                        _downloaderSlot.InterruptThrottling();
                    }
                }
            });
        }

        /// <summary>
        /// Waits for the length and returns 0 on timeout; every index other than _lastBlock,
        /// including indexes past the end, gets the full block size, which _FinishRequest relies on
        /// when it walks a request's blocks.
        /// </summary>
        public override uint GetBlockSize(uint i, int timeoutMs = -1) {
            if(GetLength(timeoutMs)<0) return 0;
            return i!=_lastBlock ? _p.blockSize : _lastBlockSize;
        }
        public override uint GetBlockCount(int timeoutMs = -1) {
            if(GetLength(timeoutMs)<0) return 0;
            // With a length of 0, _lastBlock wraps to uint.MaxValue and this +1 wraps back to 0
            // blocks.
            return _lastBlock+1;
        }
        /// <summary>
        /// A negative timeout waits without limit; -1 means the length is not known yet or the wait
        /// threw one of the caught exceptions.
        /// </summary>
        public override long GetLength(int timeoutMs = -1) {
            bool ok=false;
            try {
                ok=_lengthSet.WaitOne(timeoutMs<0?-1:timeoutMs);
            }
            catch(ObjectDisposedException) {}
            catch(ArgumentOutOfRangeException) {}
            catch(System.Threading.AbandonedMutexException) {}
            catch(InvalidOperationException) {}
            return ok ? _length : -1;
        }

        /// <summary>
        /// Only queues the index; the download thread decides whether it still needs fetching and
        /// which following blocks go with it.
        /// </summary>
        public override void RequestBlock(uint i, uint priority) {
            _queue.Enqueue(i, priority);
        }
        public override void ClearQueue() {
            lock(_sync) _queue.Clear();
        }

        /// <summary>
        /// With 32 KiB blocks, 100000 bytes gives _lastBlock 3 and a last block of 1696 bytes,
        /// while 65536 bytes gives _lastBlock 1 and a full last block. _lengthSet is signalled only
        /// after both are set.
        /// </summary>
        private void _SetLength(long length) {
            _length=length;
            _lastBlock=(uint)(length/_p.blockSize+(length%_p.blockSize>0 ? 0 : -1));
            // A full block when the length divides evenly, because GetBlockSize(_lastBlock)
            // returns this value for the last block.
            _lastBlockSize=(uint)(length%_p.blockSize>0 || length==0 ? length%_p.blockSize : _p.blockSize);
            _lengthSet.Set();
        }

        /// <summary>
        /// A block's count is the number of outstanding requests covering it; the download loop
        /// skips pending blocks so a block is not requested twice at once.
        /// </summary>
        private bool _IsPending(uint i) {
            if(!_pending.TryGetValue(i, out uint count)) count=0;
            return count!=0;
        }
        private void _AddPending(uint i) {
            if(!_pending.TryGetValue(i, out uint count)) count=0;
            _pending[i]=count+1;
        }
        /// <summary>
        /// Floors at 0, because a block is released twice: once when its bytes arrive and again
        /// when its request finishes.
        /// </summary>
        private void _RemovePending(uint i) {
            if(!_pending.TryGetValue(i, out uint count)) count=0;
            _pending[i]=(uint)(count>0 ? count-1 : 0);
        }

        private void _DownloadThreadProc() {
            if(!_exitRequested) _downloaderSlot.Start();
            // The length wait polls every 50 ms so an exit request is noticed; after 300 polls,
            // about 15 s, each further poll logs.
            int logTooMuchTimeToGetFileLength=0;
            while(!_exitRequested) {
                if(_lengthSet.WaitOne(50)) break;
                if(++logTooMuchTimeToGetFileLength>300) Logger.LogTooMuchTimeToGetFileLength(uri, _shortID);
            }
            _highestRespTimeMs=_downloaderSlot.headRespTimeMs;
            // The first batch size comes from the HEAD response time, before any connection stats
            // exist.
            _blocksPerRequest=_p.getMinBlocksPerRequest(_downloaderSlot.headRespTimeMs);

            while(!_exitRequested) {

                int logTooMuchTimeLocked=0;
                while(true) {
                    if(_exitRequested) break;
                    // Waits here while the limit is 0; after 12000 polls, about 10 minutes, each
                    // further poll logs.
                    if(_enableEv.Wait(50)) break;
                    if(++logTooMuchTimeLocked>12000) Logger.LogBlockDownloaderTooMuchTimeLocked(uri, _shortID);
                }

                uint i;
                uint x;
                while(!_exitRequested && _queue.TryDequeue(out i, out x)) {

                    long reqStartOffset=-1;
                    long reqCount=0;
                    lock(_sync) {
                        // Widened to long before multiplying, so offsets past 4 GiB are exact.
                        reqStartOffset=(long)i*_p.blockSize;

                        // Collects a run of up to max(_blocksPerRequest, 5) consecutive blocks
                        // from i, stopping at the file end or the first block already retrieved or
                        // pending; if block i itself is one of those, reqCount stays 0 and nothing
                        // is sent. With a batch of 5, blocks 10 to 12 free and 13 pending give one
                        // request for 3 blocks.
                        for(uint j=0; j<Math.Max(_blocksPerRequest, 5) && i+j<=_lastBlock && !_retrieved.Contains(i+j) && !_IsPending(i+j); ++j) {
                            reqCount+=GetBlockSize(i+j);
                            _AddPending(i+j);
                        }
                    }

                    if(!_exitRequested && reqStartOffset>=0 && reqCount>0) {
                        // _bdsParams carries the timeouts and bandwidth limits tuned by
                        // _ConnectionStatsCallBack.
                        _downloaderSlot.Request(reqStartOffset, reqCount, _bdsParams);
                    }
                }
                int logTooMuchTimeWaitingForBlockRequests=0;
                // Once the queue is drained, waits in 200 ms steps for more indexes; the wait also
                // ends when the limit drops to 0, sending the loop back to the enable wait.
                while(!_exitRequested && _enableEv.IsSet && !_queue.Wait(200)) {
                    if(++logTooMuchTimeWaitingForBlockRequests>300) Logger.LogBlockDownloaderTooMuchTimeWaitingForBlockRequests(uri, _shortID);
                }

            }
        }

        /// <summary>
        /// Throughput counts response plus read time: 327680 bytes over 200 ms + 800 ms gives 2560
        /// kbps. Both averages are exponential and seeded by their first sample; the response
        /// average moves only on samples with read time, and the highest response time rises only
        /// on samples that delivered bytes.
        /// </summary>
        private void _ConnectionStatsCallBack(long offset, long count, BlockDownloaderSlot.Parameters p, long respTimeMs, long readTimeMs, long bytesReceived, HttpRequestError errCode) {
            double kbps=(respTimeMs+readTimeMs)==0 ? 0 : bytesReceived*8/1024.0/((respTimeMs+readTimeMs)/1000.0);
            lock(_syncProp) {
                _highestRespTimeMs= bytesReceived>0 && _highestRespTimeMs<respTimeMs ? respTimeMs : _highestRespTimeMs;
                if(_averageRespTimeMs==0) _averageRespTimeMs=respTimeMs;
                else if(readTimeMs>0) _averageRespTimeMs+=(respTimeMs-_averageRespTimeMs)*_averageKbpsEMAK;
                if(_averageKbps==0) _averageKbps=kbps;
                else _averageKbps+=(kbps-_averageKbps)*_averageKbpsEMAK;
            }

            lock(_sync) {
                // Overwritten further down by the timeout based on the highest response time.
                _bdsParams.requestTimeoutMs=(int)(_averageRespTimeMs>0 ? _averageRespTimeMs : _p.requestTimeoutMs);
                _bdsParams.readTimeoutMs=_p.readTimeoutMs;

                uint minBlocksPerRequest=0;
                uint blocksPerRequestAtBandwidth=0;
                // With 32 KiB blocks this asks for 64 blocks per request, and the read timeout
                // ends at 9000 ms after the margin added below.
                if(respTimeMs>0 && readTimeMs>0 && bytesReceived==0) {
                    //work around cdn bug - request 2MB as one block
                    _blocksPerRequest=2 * 1024 * 1024 / _p.blockSize;
                    _bdsParams.readTimeoutMs=8000;
                    Log.WriteWarning($"FTMSI-B detected cdn issue; request {_blocksPerRequest} blocks");

                }else {
                    // With defaults, 32 KiB blocks, a 500 ms average and a 2560 kbps sample, the
                    // minimum is 30 blocks and the bandwidth count 2560 * 2.5 / 256 = 25; the loop
                    // then raises the read timeout to 4000 ms, giving 2560 * 4.5 / 256 = 45, and
                    // the batch is (30 + 45) / 2 = 37.
                    minBlocksPerRequest=_p.getMinBlocksPerRequest((int)_averageRespTimeMs);
                    blocksPerRequestAtBandwidth=minBlocksPerRequest;

                    if(kbps>0 && _averageRespTimeMs>0) {
                        blocksPerRequestAtBandwidth=(uint)(kbps * ((_bdsParams.readTimeoutMs+_averageRespTimeMs)/1000) / (8 * _p.blockSize / 1024));
                    }
                    // Tries read timeouts 2 and 3 s above the base; the minimum is recomputed from
                    // _p.readTimeoutMs, so only the bandwidth count grows. If kbps or the average
                    // is 0, the loop does not run and both counts equal the minimum.
                    for(int i=2; blocksPerRequestAtBandwidth<minBlocksPerRequest && i<4 && _averageRespTimeMs>0; ++i) {
                        _bdsParams.readTimeoutMs=_p.readTimeoutMs + i * 1000;
                        minBlocksPerRequest=_p.getMinBlocksPerRequest((int)_averageRespTimeMs);
                        blocksPerRequestAtBandwidth=(uint)(kbps * ((_bdsParams.readTimeoutMs+_averageRespTimeMs)/1000) / (8 * _p.blockSize / 1024));
                    }
                    _blocksPerRequest=(minBlocksPerRequest+blocksPerRequestAtBandwidth)/2;

                }
                // Tracks the slowest response that delivered data, plus 100 ms, never below 1 s.
                _bdsParams.requestTimeoutMs=(int)(_highestRespTimeMs+100);
                if(_bdsParams.requestTimeoutMs<1000) _bdsParams.requestTimeoutMs=1000;

                _bdsParams.readTimeoutMs+=1000; //onemore than all margins

                var x=$"FTMSI-B connstats {_shortID} off {offset} count {count} --> resp:{respTimeMs}ms (avg {_averageRespTimeMs}) read:{readTimeMs}ms bytes:{bytesReceived} ({100.0 * bytesReceived / count:F1}%) kbps: {kbps} (avg {_averageKbps:F1}), error:{errCode} --> bpr {_blocksPerRequest} [{minBlocksPerRequest},{blocksPerRequestAtBandwidth}] timeouts: resp {_bdsParams.requestTimeoutMs}ms read {_bdsParams.readTimeoutMs}ms";
                if(StaticFlags.extraLoggingEnabled) Log.WriteDebug(x);
                if(respTimeMs>1000 || kbps<_p.minBandwidth) {
                    // Fraction of the requested bytes that arrived.
                    double bitReceived=(double)bytesReceived/(double)count;
                    Logger.LogPoorConnection(_uri, _shortID, respTimeMs, bitReceived, kbps, (double)_p.minBandwidth);
                }
            }
        }

        /// <summary>
        /// Releases the pending mark of each block wholly covered by the request and returns its
        /// first block index, which names the request to the completion callback. For 3 full blocks
        /// from block 10, the running sizes 32768, 65536 and 98304 release blocks 10 to 12, and
        /// 131072 stops the walk.
        /// </summary>
        private uint _FinishRequest(long reqOffset, long reqCount) {//Call with _sync held
            uint i=(uint)(reqOffset/_p.blockSize);
            uint j=i;
            long n=GetBlockSize(j);
            while((uint)n<=reqCount) {
                _RemovePending(j++);
                n+=GetBlockSize(j);
            }

            return i;
        }

        /// <summary>
        /// The block index comes from the chunk's own offset; reqOffset and reqCount describe the
        /// whole request.
        /// </summary>
        private bool _BytesReceivedCallBack(long reqOffset, long reqCount, long offset, byte[] buf, bool lastBlockInRequest) {//Returns 'stopping'
            uint i=(uint)(offset/_p.blockSize);
            if(StaticFlags.extraLoggingEnabled) {
                var checkSum=Logger.MD5Sum(buf);
                bool dup=_retrieved.Contains(i);
                if(!dup) Log.WriteDebug($"FTMSI-B {_shortID} block {i}{(dup ? " (dup) " : "")} off:{offset} size:{buf.Length} checkSum:{checkSum} {(lastBlockInRequest ? " last" : "")}");
                if(dup) Log.WriteWarning($"FTMSI-B {_shortID} block {i}{(dup ? " (dup) " : "")} off:{offset} size:{buf.Length} checkSum:{checkSum} {(lastBlockInRequest ? " last" : "")}");
            }
            bool stopping=false;
            var errCode=HttpRequestError.None;
            // A misaligned chunk is reported as unrecoverable and a chunk of the wrong length as a
            // timeout; both return true so the slot stops.
            if(offset % _p.blockSize!=0) {
                Log.WriteError($"FTMSI-B {_shortID} http block request error, bad block alignment {i} off:{offset} size:{buf.Length}");
                errCode=HttpRequestError.UnrecoverableError;
                stopping=true;
            }else if(buf.Length!=GetBlockSize(i)) {
                Log.WriteInfo($"FTMSI-B {_shortID} http block request error, wrong block size {i} off:{offset} size:{buf.Length}");
                errCode=HttpRequestError.Timeout;
                stopping=true;
            }
            if(!stopping) {
                bool newBlock=false;
                lock(_sync) {
                    // Add returns false for a block already retrieved, so duplicates are neither
                    // released again nor passed on; the block callback runs after _sync is
                    // released.
                    if(_retrieved.Add(i)) {
                        _RemovePending(i);
                        newBlock=true;
                    }
                }
                if(newBlock) _blockRecvdCb(i, buf);
            }
            // The request completes on its last chunk or its first bad one, and its result is None
            // whenever its first block is retrieved, even if later blocks failed.
            if(lastBlockInRequest||stopping) {
                uint i0=0;
                lock(_sync) {
                    i0=_FinishRequest(reqOffset, reqCount);
                }
                _blockReqDoneCb(i0, _retrieved.Contains(i0) ? HttpRequestError.None : errCode);
            }
            return stopping;
        }

        private void _DownloadErrorCallBack(long reqOffset, long reqCount, long offset, long count, HttpRequestError error) {
            if(StaticFlags.extraLoggingEnabled) Log.WriteDebug($"FTMSI-B {_shortID} errorcb req: {reqOffset} {reqCount} resp: {offset} {count} {error}");
            uint i0=0;
            lock(_sync) {
                i0=_FinishRequest(reqOffset, reqCount);
                // Setting the length to 0 releases any thread waiting for it before the downloader
                // stops; other errors count as success if the request's first block was already
                // retrieved.
                if(error==HttpRequestError.UnrecoverableError) {
                    _SetLength(0);
                    SignalExitThread();
                }else {
                    if(_retrieved.Contains(i0)) error=HttpRequestError.None;
                }
            }
            _blockReqDoneCb(i0, error);
        }

        /// <summary>
        /// The caller's callback runs under _sync and may return a positive kbps that replaces the
        /// minimum bandwidth used for batch sizing. The length is set last, outside the lock, which
        /// releases the download thread.
        /// </summary>
        private void _FileInfoCallBack(long fileSize, string mimeType) {
            lock(_sync) {
                _mimeType=mimeType;
                var kbps=_fileInfoCb(fileSize, mimeType);
                if(kbps>0) {
                    _p.minBandwidth=kbps;
                    _bdsParams.minBandwidth=kbps;
                    Log.WriteDebug($"FTMSI-B set min bandwidth for {_shortID} to {kbps} kbps");
                }
            }

            _SetLength(fileSize);
        }


        private double _averageRespTimeMs;
        private double _averageKbps;
        private double _highestRespTimeMs;
        private const double _averageKbpsEMAK = 0.1; // 10 sample average
        private string _mimeType;
        private long _length;
        private uint _lastBlock;
        private uint _lastBlockSize;
        /// <summary>
        /// Signalled once the length is known and never reset.
        /// </summary>
        private ManualResetEvent _lengthSet=new ManualResetEvent(false);
        /// <summary>
        /// Set while the bandwidth limit is nonzero.
        /// </summary>
        private ManualResetEventSlim _enableEv=new ManualResetEventSlim(false);
        private System.Collections.Generic.HashSet<uint> _retrieved=new System.Collections.Generic.HashSet<uint>();
        private System.Collections.Generic.Dictionary<uint, uint> _pending=new System.Collections.Generic.Dictionary<uint, uint>();
        private PriorityQueue<uint, uint> _queue=new PriorityQueue<uint, uint>();
        /// <summary>
        /// Taken around changes to _queue, _pending, _retrieved, _bdsParams and the batch size;
        /// _syncProp covers only the throughput statistics.
        /// </summary>
        private object _sync=new object();
        private object _syncProp=new object();
        private Uri _uri;
        private string _shortID;
        private BlockDownloaderInterface.Parameters _p;
        private InterlockHelper _interlockHelper;
        private BlockDownloaderSlot.Parameters _bdsParams;
        private uint _blocksPerRequest;
        private BlockDownloaderSlot _downloaderSlot;
        private BlockReceivedCallBack _blockRecvdCb;
        private BlockRequestCompletedCallBack _blockReqDoneCb;
        private FileInfoCallBack _fileInfoCb;
        private Thread _downloadThread;
        private volatile bool _exitRequested;
    }
}
