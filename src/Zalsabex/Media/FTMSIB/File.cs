using System;
using System.IO;
using System.Threading;
using Base;

namespace Zalsabex.Media.FTMSIB
{
    /// <summary>
    /// file implementation for streams
    /// </summary>
    public class File : IStreamingMediaFile, IDisposable
    {
        private const int _safetyTimeoutMs = -1;
        private int _fileId;
        private FileCache _cache;
        private volatile int _disposing = 0;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="fileId">cache file id</param>
        /// <param name="cache">file cache</param>
        public File(int fileId, FileCache cache)
        {
            _fileId = fileId;
            _cache = cache;
            _cache.IncRef(_fileId);
        }

        /// <summary>
        /// returns length of file; may block
        /// </summary>
        public long Length
        {
            get
            {
                return GetLength(-1);
            }
        }

        /// <summary>
        /// returns length of file; may block
        /// </summary>
        /// <param name="timeoutMs">timeout in milliseconds</param>
        /// <returns></returns>
        public long GetLength(int timeoutMs)
        {
            // When this command-line switch is set, the call waits until the file is disposed and
            // returns 0 without touching the cache.
            if (CommandLine.Get("ftmsib-block-length") != null)
            {
                while (!isDisposing)
                {
                    Thread.Sleep(100);
                }
                return 0;
            }

            // Polls in 250 ms steps so disposal and unrecoverable errors are noticed between
            // waits.
            if (timeoutMs < 0) // infinite
            {
                while (!isDisposing)
                {
                    long length = _cache.GetLength(250);
                    if (length >= 0)
                    {
                        return length;
                    }
                    if (_cache.downloadStatus == FileCache.DownloadStatus.UnrecoverableError)
                    {
                        throw new IOException("FTMSI-B: unrecoverable error");
                    }
                }
            }
            else
            {
                // The timeout is used up in 250 ms slices, so it is rounded up to a multiple of
                // 250 ms; a zero timeout skips the loop and throws right away.
                for (int waitMs = timeoutMs; !isDisposing && waitMs > 0; waitMs -= 250)
                {
                    long length = _cache.GetLength(250);
                    if (length >= 0)
                    {
                        return length;
                    }
                }
                if (isDisposing)
                {
                    return 0;
                }
                throw new IOException("FTMSI-B: timeout getting file length");
            }
            return 0;
        }
        /// <summary>
        /// read data from URI
        /// </summary>
        /// <param name="offset">offset to file to read</param>
        /// <param name="buf">buffer to hold the data read</param>
        /// <param name="bufOff">first byte in buffer that data read will be written</param>
        /// <param name="count">size of data to be read</param>
        /// <returns>number of bytes read in buf</returns>
        public int Read(long offset, byte[] buf, int bufOff, int count)
        {
            return Read(offset, buf, bufOff, count, -1);
        }

        /// <summary>
        /// read data from URI
        /// </summary>
        /// <param name="offset">offset to file to read</param>
        /// <param name="buf">buffer to hold the data read</param>
        /// <param name="bufOff">first byte in buffer that data read will be written</param>
        /// <param name="count">size of data to be read</param>
        /// <param name="blockTimeoutMs">time to wait for data while reading</param>
        /// <returns>number of bytes read in buf</returns>
        public int Read(long offset, byte[] buf, int bufOff, int count, int blockTimeoutMs)
        {
            if (CommandLine.Get("ftmsib-block-read") != null)
            {
                while (!isDisposing)
                {
                    Thread.Sleep(100);
                }
                return 0;
            }

            long length = GetLength(blockTimeoutMs);
            if (length < 0)
            {
                throw new IOException("FTMSI-B: error getting file length");
            }
            else if (length == 0 || isDisposing)
            {
                return 0;
            }

            // adjust read size to file size
            int bufferRead = 0;
            // A read past the end is cut to length - offset; e.g. length 100, offset 90, count 50
            // gives 10. Cast to int, so a single read must stay under 2 GiB.
            int restToRead = (int)((offset + count < length) ? count : length - offset);
            while (restToRead > bufferRead)
            {
                uint blockIndex;
                uint skipBytes;
                uint adjReadSize;
                // Each pass handles at most what is left of one block: offset 40000 with
                // 32768-byte blocks gives block 1, skip 7232 and up to 25536 bytes.
                _GetBlockData(offset + bufferRead, length, out blockIndex, out skipBytes, out adjReadSize);
                byte[] blockBuf;
                if (!_GetBlock(blockIndex, out blockBuf, blockTimeoutMs))
                {
                    if (isDisposing)
                    {
                        return 0;
                    }
                    if (_cache.downloadStatus == FileCache.DownloadStatus.UnrecoverableError)
                    {
                        throw new IOException("FTMSI-B: unrecoverable error");
                    }
                    Log.WriteError($"FTMSI-B File {_cache.ShortID} > Read {offset} {count} [{bufferRead}] --> GetBlock error ({blockIndex})");
                    throw new IOException("FTMSI-B: timeout reading data");
                }

                // left over in file block
                uint ltr = (uint)(restToRead - bufferRead);

                if (adjReadSize > ltr)
                {
                    adjReadSize = ltr;
                }

                Array.Copy(blockBuf, skipBytes, buf, bufOff + bufferRead, adjReadSize);

                bufferRead += (int)adjReadSize;
            }
            return bufferRead;
        }

        /// <summary>
        /// returns whether file has been disposed
        /// </summary>
        private bool isDisposing { get { return _disposing != 0; } }

        /// <summary>
        /// releases resources
        /// </summary>
        public void Dispose()
        {
            // The exchange makes DecRef run once even if Dispose is called again or from several
            // threads.
            if (Interlocked.Exchange(ref _disposing, 1) == 0)
            {
                _cache.DecRef(_fileId);
            }
        }

        private void _GetBlockData(long offset, long fileLength, out uint blockIndex, out uint skipBytes, out uint copyBytes)
        {
            uint blockSize = _cache.GetBlockSize();

            // An offset past the end yields zero bytes to copy, pointing at the block holding the
            // end of the file.
            if (offset > fileLength) // out of bounds
            {
                blockIndex = (uint)(fileLength / blockSize);
                skipBytes = 0;
                copyBytes = 0;
                return;
            }

            blockIndex = (uint)(offset / blockSize);
            skipBytes = (uint)(offset % blockSize);
            copyBytes = blockSize - skipBytes;
            if (offset + copyBytes > fileLength)
            {
                copyBytes = (uint)(fileLength - offset);
            }
        }

        private bool _GetBlock(uint blockIndex, out byte[] blockBuf, int timeoutMs = -1)
        {
            BlockFuture bf = _cache.RequestBlock(blockIndex);
            if (timeoutMs < 0) // negative means wait forever
            {
                int waitTimeoutMs = 250;
                // Waits until data arrives, the file is disposed, or the cache fails; the loop
                // body is empty because the condition does the polling.
                while (!bf.Wait(waitTimeoutMs) && !isDisposing && _cache.downloadStatus != FileCache.DownloadStatus.UnrecoverableError)
                {
                }
            }
            else
            {
                for (int waitMs = timeoutMs; !isDisposing && waitMs > 0; waitMs -= 250)
                {
                    if (bf.Wait(250))
                    {
                        break;
                    }
                }
            }

            blockBuf = null;
            // A future that was never filled (a timeout) leaves blockBuf null and the result
            // false.
            bool res = !isDisposing && bf.TryGet(out blockBuf) && blockBuf != null;

            // Always called, whether or not the block arrived, so the cache's pending-read count
            // stays balanced with RequestBlock.
            _cache.NotifyRequestComplete();

            return res;
        }
    }
}
