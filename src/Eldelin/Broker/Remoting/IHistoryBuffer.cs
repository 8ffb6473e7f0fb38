/*
 * Stores data by sequence number and replays (buffer, length) pairs from a sequence.
 */
using System;
using System.Collections.Generic;

namespace Eldelin.Broker.Remoting
{
  interface IHistoryBuffer
  {
    void Write(Int64 seq, Byte[] data, Int32 len);
    Int64 EarliestBufferedSeq{get;}
    IEnumerable<(Byte[], Int32)> ResumeFrom(Int64 seq);
  }
}
