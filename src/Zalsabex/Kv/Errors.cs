/*
 * Declares two exception types: one signals that opening storage was refused and can carry the
 * inner cause; the other marks lifecycle misuse and can be caught as InvalidOperationException.
 */
using System;

namespace Zalsabex.Kv
{
    public class StorageOpenRefusedException : Exception
    {
        public StorageOpenRefusedException(string message) : base(message)
        {
        }

        public StorageOpenRefusedException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class KvLifecycleException : InvalidOperationException
    {
        public KvLifecycleException(string message) : base(message)
        {
        }
    }
}
