/*
 * Keeps every written frame under its sequence number so that a peer can be replayed everything
 * from a given sequence onward. Write stores a frame and then trims the oldest frames once the
 * byte total passes a limit, which depends on whether _protocol currently has a socket. Reading
 * EarliestBufferedSeq pauses that trimming for 30 seconds, so a replay can start from the sequence
 * it reported, and ResumeFrom yields the stored frames in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using Base;
using Eldelin.Broker;
using System.Linq;

using ConnectionId=System.Int32;

namespace Zalsabex.Broker.Remoting
{
	internal class InefficientHistoryBuffer : IHistoryBuffer
	{
		RemotingBaseProtocolV2 _protocol;

		/* This naive implementation keeps a mapping from seq to buffer,
		 * counting what's currently in the buffer to drop when we reach
		 * a maximum size. It's inefficient due to keeping every written
		 * frame around until it is dropped.
		 */
		int _historybuffer_data_size = 0;
		int MaxHistoryBufferSizeDisconnected = 32*1024*1024;
		int MaxHistoryBufferSizeConnected = 1024*1024;
		/// <summary>
		/// Sorted by seq, so the first key is the oldest frame and enumeration yields frames in
		/// send order; the int is how many bytes of the array belong to the frame.
		/// </summary>
		SortedDictionary<long, (byte[], int)> _historybuffer = new SortedDictionary<long, (byte[], int)>();
		DateTime _historybuffer_cleanup_banned_until = DateTime.UtcNow;

		public InefficientHistoryBuffer(RemotingBaseProtocolV2 protocol)
		{
			_protocol = protocol;
		}

		public void Write(long seq, byte[] data, int len)
		{
			_historybuffer[seq] = (data, len);
			_historybuffer_data_size += len;
			// The larger limit is 32 MiB, and this branch runs only while _socket is null; it ends
			// the logical connection and skips trimming, so the frames stay stored.
			if (_historybuffer_data_size > Math.Max(MaxHistoryBufferSizeDisconnected, MaxHistoryBufferSizeConnected) && _protocol._socket == null)
			{
				Log.WriteTrace("crossed the max history buffer size while disconnected. It's highly unlikely that anyone will be able to resume at this point, so killing the logical connection");
				_protocol.BreakConnection();
				return;
			}
			CleanupHistoryBuffer();
		}

		public long EarliestBufferedSeq
		{
			get {
				/* disable cleanup since the caller took a copy of EarliestBufferedSeq */
				_historybuffer_cleanup_banned_until = DateTime.UtcNow + TimeSpan.FromSeconds(30);
				if (_historybuffer.Count == 0)
				{
					// An empty buffer reports long.MaxValue, which is larger than any real seq.
					return long.MaxValue;
				}
				return _historybuffer.Keys.First();
			}
		}

		/// <summary>
		/// Lazily walks the live dictionary, so a caller should finish enumerating before further
		/// writes or trims change it.
		/// </summary>
		public IEnumerable<(byte[], int)> ResumeFrom(long seq)
		{
			foreach (var entry in _historybuffer)
			{
				if (entry.Key >= seq)
					yield return (entry.Value.Item1, entry.Value.Item2);
			}
		}

		void CleanupHistoryBuffer()
		{
			// Trimming starts only at 10% over the limit and then cuts to just under it. For
			// example, while connected with a 1 MiB limit, nothing happens until the total reaches
			// 1153434 bytes; then the oldest frames go until fewer than 1048576 bytes remain.
			var maxsize = _protocol._socket == null ? MaxHistoryBufferSizeDisconnected : MaxHistoryBufferSizeConnected;
			if (_historybuffer_data_size < maxsize*1.1)
				return;
			if (DateTime.UtcNow < _historybuffer_cleanup_banned_until)
				return;
			var oldsize = _historybuffer_data_size;
			var oldcount = _historybuffer.Count;
			/* ok, need to resize down */
			var todelete = new List<long>();
			// Keys are collected first and removed afterwards because a SortedDictionary can't be
			// changed while it is being enumerated; the frame whose removal brings the total under
			// the limit is removed too.
			foreach (var entry in _historybuffer)
			{
				todelete.Add(entry.Key);
				_historybuffer_data_size -= entry.Value.Item2;
				if (_historybuffer_data_size < maxsize)
					break;
			}
			foreach (var key in todelete)
			{
				_historybuffer.Remove(key);
			}
			var newsize = _historybuffer_data_size;
			var newcount = _historybuffer.Count;
			Log.WriteDebug($"cleaned up history buffer, {oldsize / 1024}KiB => {newsize / 1024}KiB, {oldcount}=>{newcount} items");
		}
	}
}
