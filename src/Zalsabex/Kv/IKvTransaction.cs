/*
 * Describes a disposable unit of work over a key space. It holds puts and deletes, reads by byte
 * key, and exposes its pending write and delete keys, size, operation count and elapsed time until
 * Commit.
 */
using System;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Kv
{
    public interface IKvTransaction : IDisposable
    {
        void Put(byte[] key, ByteBuffer val);
        void Delete(byte[] key);
        void Preload(params byte[] subprefixes);
        bool TryGetValue(byte[] key, out byte[] val);
        bool TryGetValue(byte[] key, out ByteBuffer val);
        IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedByUnordered(byte[] prefix);

        IEnumerable<byte[]> PendingDeleteKeys { get; }
        IEnumerable<byte[]> PendingWriteKeys { get; }
        int Size { get; }
        int OpCount { get; }
        double ElapsedMilliseconds { get; }

        /// <summary>
        /// The explicit public modifier on an interface member needs C# 8 or later; trace defaults
        /// to false.
        /// </summary>
        public void Commit(bool trace = false);
    }
}
