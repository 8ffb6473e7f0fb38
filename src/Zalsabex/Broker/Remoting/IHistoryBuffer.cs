/*
 * Keeps written buffers by sequence number, reports the earliest still held, and replays from a
 * sequence.
 */
using System.Collections.Generic;

namespace Zalsabex.Broker.Remoting
{
	interface IHistoryBuffer
	{
		void Write(long seq, byte[] data, int len);
		long EarliestBufferedSeq { get; }
		IEnumerable<(byte[] buf, int len)> ResumeFrom(long seq);
	}
}
