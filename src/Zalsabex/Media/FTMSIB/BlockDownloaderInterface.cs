/*
 * Holds the tuning values shared by block downloaders and the abstract operations they offer:
 * block size and count, file length, bandwidth limit, queued block requests and shutdown.
 */
using Base;
using System;

namespace Zalsabex.Media.FTMSIB {

    public abstract class BlockDownloaderInterface {
        public class Parameters {
            public uint blockSize = 1024 * 32; 
            public uint maxBlocksPerRequestMultiplier = 3;
            public uint minBandwidth = 3 * 1024;    // in kbps
            public uint maxBandwidth = 50 * 1024;   // in kbps
            public int readTimeoutMs = 2000;
            public int requestTimeoutMs = 5000;
            public int headTimeoutMs = 5000;
            public int fetchHeadRetryCount = 5;
            public uint getMinBlocksPerRequest(int respTimeMs, int readTimeoutMs_ = -1) {
                // A negative override falls back to readTimeoutMs.
                int f_readTimeoutMs = readTimeoutMs_ < 0 ? readTimeoutMs : readTimeoutMs_;
                // Blocks needed to carry minBandwidth over one response plus read window: with
                // defaults and a 500 ms response, 3072 * 2.5 / 256 = 30 blocks, and never fewer
                // than 1.
                uint blocksPerRequestAtMinBandwidth = (uint)(minBandwidth * (respTimeMs + f_readTimeoutMs) / 1000.0 / (8 * (blockSize / 1024.0)));
                return blocksPerRequestAtMinBandwidth >= 1 ? blocksPerRequestAtMinBandwidth : 1;
            }
        }
        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void SetInRetry(bool inRetry) { }
        public abstract void SignalExitThread();
        public abstract void Dispose();
        public abstract Uri uri { get; }
        public abstract void SetBandwidthLimit(uint kbps);
        public abstract uint GetBlockSize(uint i, int timeoutMs = -1);
        public abstract uint GetBlockCount(int timeoutMs = -1);
        public abstract long GetLength(int timeoutMs = -1);
        public abstract void RequestBlock(uint i, uint priority);
        public abstract void ClearQueue();
        public abstract double averageKbps { get; } // in kbps
    }

}
