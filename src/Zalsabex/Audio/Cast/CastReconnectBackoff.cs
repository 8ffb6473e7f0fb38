/*
 * Tracks connect failures per device and answers whether a retry may go ahead now, for a whole
 * device or one of its endpoints. RecordFailure updates a per-device failure count and timestamp,
 * then stores that endpoint's retry time derived from the count; IsRetryAllowed compares the clock
 * against the stored time. A null endpoint is stored under the empty string, so the
 * single-argument overloads share one slot. ForgetIfQuiescent drops a device's whole record once
 * failures have stopped.
 */
namespace Zalsabex.Audio.Cast
{
    // Per-device exponential backoff for connect retries.  Intervals double per consecutive failure up to
    // capMs; a failure arriving after a quiescent gap of resetAfterIdleMs restarts the sequence.
    public sealed class CastReconnectBackoff
    {
        /// <summary>
        /// The empty-string slot used for a null endpoint counts toward this limit.
        /// </summary>
        public const int KMaxEndpointsPerDevice = 8;

        private readonly long _baseDelayMs;
        private readonly long _capMs;
        private readonly long _resetAfterIdleMs;
        private readonly System.Func<long> _nowMs;
        private readonly System.Collections.Generic.Dictionary<string, Entry> _devices = new();

        private sealed class Entry
        {
            public int Count;
            public long LastFailureMs;

            // Endpoint-level retry scheduling; count and timestamp stay device-level.
            public readonly System.Collections.Generic.Dictionary<string, long> NextRetryByEndpoint = new();
        }

        public CastReconnectBackoff(long baseDelayMs, long capMs, long resetAfterIdleMs, System.Func<long> nowMs)
        {
            if (baseDelayMs < 1)
                throw new System.ArgumentOutOfRangeException(nameof(baseDelayMs));
            if (capMs < baseDelayMs)
                throw new System.ArgumentOutOfRangeException(nameof(capMs));
            if (resetAfterIdleMs < 1)
                throw new System.ArgumentOutOfRangeException(nameof(resetAfterIdleMs));
            _baseDelayMs = baseDelayMs;
            _capMs = capMs;
            _resetAfterIdleMs = resetAfterIdleMs;
            _nowMs = nowMs ?? throw new System.ArgumentNullException(nameof(nowMs));
        }

        public void RecordFailure(string deviceId)
        {
            RecordFailure(deviceId, endpoint: null);
        }

        public void RecordFailure(string deviceId, string? endpoint)
        {
            long now = _nowMs();
            if (!_devices.TryGetValue(deviceId, out Entry? entry))
            {
                entry = new();
                _devices[deviceId] = entry;
            }
            // A gap exactly equal to resetAfterIdleMs still continues the count. Example: base
            // 1000, cap 8000, reset 5000, failures at 0, 500, 1500 give counts 1, 2, 3 and retry
            // times 1000, 2500, 5500.
            bool inWindow = entry.Count > 0 && (now - entry.LastFailureMs) <= _resetAfterIdleMs;
            entry.Count = inWindow ? entry.Count + 1 : 1;
            entry.LastFailureMs = now;
            string normalizedEndpoint = endpoint ?? string.Empty;
            // The count is shared across endpoints, so a failure on one endpoint lengthens the
            // next delay stored for any other endpoint of the device.
            entry.NextRetryByEndpoint[normalizedEndpoint] = now + DelayFor(entry.Count);
            _EvictOldestEndpointsIfNeeded(entry);
        }

        public bool IsRetryAllowed(string deviceId)
        {
            return IsRetryAllowed(deviceId, endpoint: null);
        }

        public bool IsRetryAllowed(string deviceId, string? endpoint)
        {
            if (!_devices.TryGetValue(deviceId, out Entry? entry))
                return true;
            string normalizedEndpoint = endpoint ?? string.Empty;
            // An endpoint with no stored time, including one evicted for capacity, is allowed at
            // once.
            if (!entry.NextRetryByEndpoint.TryGetValue(normalizedEndpoint, out long retryAt))
                return true;
            return _nowMs() >= retryAt;
        }

        internal int EndpointCountForTest(string deviceId)
        {
            if (!_devices.TryGetValue(deviceId, out var entry))
                return 0;
            return entry.NextRetryByEndpoint.Count;
        }

        // Drops the endpoints with the earliest scheduled retry until the device is within capacity.
        private static void _EvictOldestEndpointsIfNeeded(Entry entry)
        {
            // Each insert adds at most one key, so this loop makes at most one pass; on equal
            // retry times the first found in enumeration order is removed.
            while (entry.NextRetryByEndpoint.Count > KMaxEndpointsPerDevice)
            {
                string? oldestEndpoint = null;
                long oldestRetryAt = long.MaxValue;
                foreach (var pair in entry.NextRetryByEndpoint)
                {
                    if (pair.Value < oldestRetryAt)
                    {
                        oldestRetryAt = pair.Value;
                        oldestEndpoint = pair.Key;
                    }
                }
                entry.NextRetryByEndpoint.Remove(oldestEndpoint!);
            }
        }

        // Deletes _devices[deviceId] if it has gone quiescent.
        public bool ForgetIfQuiescent(string deviceId)
        {
            if (!_devices.TryGetValue(deviceId, out Entry? entry))
                return false;
            // Removal needs a strictly longer gap, the same point at which RecordFailure would
            // restart the count at 1.
            if ((_nowMs() - entry.LastFailureMs) <= _resetAfterIdleMs)
                return false;
            _devices.Remove(deviceId);
            return true;
        }

        private long DelayFor(int count)
        {
            int exponent = count - 1;
            // Exponents of 31 or more return the cap directly; below that, a shift that goes
            // non-positive or past the cap is clamped. Example: base 1000, cap 30000, count 6
            // gives 1000 << 5 = 32000, clamped to 30000.
            if (exponent >= 31)
                return _capMs;
            long delay = _baseDelayMs << exponent;
            return (delay <= 0 || delay > _capMs) ? _capMs : delay;
        }
    }
}
