/*
 * Answers, under a lock, whether a key should trigger a warning: true only on a key's first
 * sighting.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.Broker.Distributed
{
    internal sealed class WarnOncePerKey<TKey>
    {
        private readonly int _cap;
        private readonly HashSet<TKey> _warned = new HashSet<TKey>();
        private readonly Lock _lock = new Lock();

        public WarnOncePerKey(int cap)
        {
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(cap);
            _cap = cap;
        }

        public bool ShouldWarn(TKey key)
        {
            lock (_lock)
            {
                // Once cap distinct keys are stored, every call returns false, which bounds
                // memory.
                if (_warned.Count >= _cap)
                    return false;
                return _warned.Add(key);
            }
        }
    }
}
