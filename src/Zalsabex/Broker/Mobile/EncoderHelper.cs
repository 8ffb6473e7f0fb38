/*
 * Runs an encoder's WorkerMethod on its own thread and passes its output to the download through a
 * locked queue. The worker enqueues byte blocks, then a null marker for end of stream.
 * GetDataPacket polls DequeueBlock, which merges adjacent blocks, and moves the download state to
 * End once the marker is consumed.
 */
using Eldelin.Broker.Mobile;
namespace Zalsabex.Broker.Mobile
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using Zalsabex.Audio;
    using Zalsabex.Http;
    using System.Threading;

    internal abstract class EncoderHelper : ETDPDownloadManager
    {
        /// <summary>
        /// Upper limit for merging queued blocks, 1 MiB; a single larger block is still returned
        /// whole.
        /// </summary>
        private const int MaxPacketDataSize = 1_048_576;

        private Queue<byte[]?> queue = new();
        private object queueLock = new();
        private Thread workerThread;
        protected bool encodingComplete;

        public EncoderHelper(
            long trackId,
            string filePath_,
            JDictionary formatDetails,
            Quality quality_,
            HttpTransaction tx) : base(trackId, filePath_, formatDetails, quality_, tx)
        {
            // The thread is created but not started; subclasses call Start once setup has
            // succeeded, and a Thread can be started only once.
            this.workerThread = new Thread(this.RunWorker);
        }

        /// <summary>
        /// Catches anything WorkerMethod lets escape, so a worker failure becomes a signalled error
        /// instead of an unhandled thread exception.
        /// </summary>
        private void RunWorker()
        {
            try
            {
                WorkerMethod();
            }
            catch (Exception e)
            {
                SignalTranscodeFailure(e);
            }

        }

        protected void SignalTranscodeFailure(Exception e)
        {
            SignalError(
                HttpStatusCode.InternalServerError,
                $"transcoding failed for {this.filePath}: {e}");
        }

        protected abstract void WorkerMethod();

        public void Start()
        {
            this.workerThread.Start();
        }

        public void EnqueueBlock(byte[]? block)
        {
            lock (this.queueLock)
            {
                this.queue.Enqueue(block);
                // Pulse wakes a consumer waiting inside DequeueBlock.
                Monitor.Pulse(this.queueLock);
            }
        }

        public byte[]? DequeueBlock(int timeoutMilliseconds)
        {
            byte[]? block;
            lock (this.queueLock)
            {
                // With an empty queue, a negative timeout returns at once; otherwise a single wait
                // is made. A timeout returns null just like end of stream, and callers tell the
                // two apart by encodingComplete.
                if (
                    (this.queue.Count == 0)
                    && (  (timeoutMilliseconds < 0)
                       || (!Monitor.Wait(this.queueLock, timeoutMilliseconds))
                       )
                    )
                {
                    return null;
                }

                block = this.queue.Dequeue();
                if (block == null)
                {
                    // indicates EOF
                    this.encodingComplete = true;
                    return null;
                }

                // Merges following blocks while the total stays within the limit. For example,
                // queued blocks of 600 KB and 500 KB come back separately, since 1.1 MB exceeds 1
                // MiB.
                while (this.queue.Count > 0)
                {
                    byte[]? next = this.queue.Peek();
                    if ((next == null) || ((block.Length + next.Length) > EncoderHelper.MaxPacketDataSize))
                    {
                        // note that we leave null markers in the queue, as
                        // that is what signifies the end of stream
                        break;
                    }

                    block = block.Concat(next).ToArray();
                    this.queue.Dequeue();
                }
            }

            return block;
        }

        protected override byte[]? GetDataPacket()
        {
            byte[]? block = null;
            // Polls in 500 ms steps, so state changes and cancellation are noticed even when no
            // data arrives.
            while ((block == null) && (this.state == ETDPDownloadManager.State.TrackData)
                                   && (!this.cancelRequested) && (!this.encodingComplete))
            {
                block = this.DequeueBlock(500);
            }

            // Once the end marker has been consumed, the state advances to End and this call
            // returns no packet.
            if (this.encodingComplete && this.state == ETDPDownloadManager.State.TrackData)
            {
                this.state = ETDPDownloadManager.State.End;
            }

            return block != null ? ETDPDownloadManager.GenerateDataPacket(block) : null;
        }
    }
}
