/*
 * Holds one file's download settings (address, short ID, block size, bandwidth limits, request and
 * retry flags) and derives its block layout from a length given once through SetLength. GetLength,
 * GetBlockCount and GetBlockSize wait on the same event until that length is set or the timeout
 * ends.
 */
using System;
using System.Threading;

namespace Zalsabex.Media.FTMSIB {
	public class FileInfoHelper {
		public string eTag="";
		public Uri uri;
		public string shortID;
		public uint blockSize;
		public uint minBandwidth;
		public volatile uint maxBandwidth;
		public volatile int activeRequestCount;
		public uint UpdateTimeoutMs=5000;
		public volatile bool inRetry;

		public FileInfoHelper(Uri uri_, string shortID_, uint blockSize_, uint minBandwidth_, uint maxBandwidth_) {
			uri=uri_;
			shortID=shortID_;
			blockSize=blockSize_;
			minBandwidth=minBandwidth_;
			maxBandwidth=maxBandwidth_;
		}
		public void SetLength(long length) {
			_length=length;
			// Same layout rule as the downloader: the last block index, and a full-size tail when
			// the length divides evenly.
			_lastBlock=(uint)(length/blockSize+(length%blockSize>0 ? 0 : -1));
			_lastBlockSize=(uint)(length%blockSize>0 ? length%blockSize : blockSize);
			// The manual-reset event stays set, so it releases every current waiter and each later
			// call returns at once.
			_lengthSet.Set();
		}

		public uint GetBlockFromOffset(long offset) {
			// Integer division truncates, so an offset inside a block maps to that block; for
			// example, 40 KiB at 32 KiB blocks gives block 1.
			return (uint)(offset/blockSize);
		}

		public uint GetBlockCount(int timeoutMs = -1) {
			// Returns 0 when the length wait times out or throws.
			if(GetLength(timeoutMs)<0) return 0;
			return _lastBlock+1;
		}

		public uint GetBlockSize(uint i, int timeoutMs = -1) {
			if(GetLength(timeoutMs)<0) return 0;
			return i!=_lastBlock ? blockSize : _lastBlockSize;
		}

		/// <summary>
		/// A negative timeout waits indefinitely; returns -1 on timeout or when the wait throws.
		/// </summary>
		public long GetLength(int timeoutMs = -1) {
			bool ok=false;
			try {
				ok=_lengthSet.WaitOne(timeoutMs<0?-1:timeoutMs);
			}
			catch(ObjectDisposedException) {}
			catch(ArgumentOutOfRangeException) {}
			catch(AbandonedMutexException) {}
			catch(InvalidOperationException) {}
			return ok ? _length : -1;
		}

		private long _length;
		private uint _lastBlock;
		private uint _lastBlockSize;
		private ManualResetEvent _lengthSet=new ManualResetEvent(false);
	}
}
