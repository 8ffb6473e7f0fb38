using System;
using System.Net;
using System.Security.Cryptography;
using Eldelin;

namespace Zendazo.Api
{
    /// <summary>
    /// Pure credential-failure throttle policy for the LAN-exposed API (F5, F17, F18,
    /// F23). Owns no listener, socket, or response concern; the route composition root
    /// asks it whether a peer is in a back-off window and feeds it the outcomes of
    /// credential checks. Only credential FAILURES (401/403) count as abuse — sound
    /// traffic (200 SSE streams, malformed config.js requests, broken streams)
    /// legitimately reconnects often, including from a loopback Tauri WebView.
    ///
    /// The token comparison (ApiAuth) is constant time; this class answers the
    /// remaining question: how fast a LAN peer may even try. The composition root
    /// (HttpEditorApi) puts it before the typed parser and before dual-channel
    /// credential evaluation (F5), and answers a back-off window with 429 (F23).
    /// Off-loopback peers get no CORS response headers, so a cross-origin LAN page
    /// cannot read the 429 or anything else from a throttled peer (F17).
    ///
    /// The bucket table is bounded and fixed size: every remote peer maps into one of
    /// 1024 buckets by seeded FNV-1a over its canonical address, which a LAN peer
    /// cannot steer to a chosen slot because the hash seed is drawn from
    /// RandomNumberGenerator at construction. A collision can only share a budget with
    /// another LAN peer — never with loopback — so flooding the table can at worst
    /// lengthen another LAN peer's window, and loopback stays exempt no matter how
    /// hostile the flood.
    /// </summary>
    public sealed class AuthThrottlePolicy
    {
        public const int MaxFailures = 10;
        public const int WindowSeconds = 60;
        public const int BlockSeconds = 60;
        /// <summary>
        /// This must stay a power of two, because BucketFor masks with BucketCount - 1 instead of
        /// taking a modulo.
        /// </summary>
        public const int BucketCount = 1024;

        /// <summary>
        /// Sixty seconds is 600,000,000 ticks. It is cast to long before multiplying so the product
        /// cannot overflow int.
        /// </summary>
        private const long WindowTicks = (long)WindowSeconds * TimeSpan.TicksPerSecond;

        private readonly Func<DateTime> _now;
        private readonly uint _seed;
        private readonly object _lock = new object();
        private readonly Bucket[] _buckets = new Bucket[BucketCount];

        /// <param name="now">Clock source; DateTime.UtcNow when omitted.</param>
        public AuthThrottlePolicy(Func<DateTime> now = null)
        {
            _now = now ?? (() => DateTime.UtcNow);
            byte[] seedBytes = new byte[4];
            // The random seed makes bucket placement differ per instance, so a peer cannot
            // precompute which addresses collide.
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(seedBytes);
            _seed = BitConverter.ToUInt32(seedBytes, 0);
        }

        /// <summary>
        /// True while the peer is inside a back-off window. Loopback peers, unknown
        /// peers, and a peer whose window has expired all report false.
        /// Callers must put this before the typed parser and before dual-channel
        /// credential evaluation (F5).
        /// </summary>
        public bool IsBlocked(IPAddress peer)
        {
            string key = RemotePeerKey(peer);
            if (key == null) return false;
            lock (_lock)
            {
                // Strictly greater-than means the block ends at BlockedUntil itself. A never-used
                // bucket has default(DateTime), so it is never blocked.
                return _buckets[BucketFor(key)].BlockedUntil > _now();
            }
        }

        /// <summary>
        /// Whole seconds until the peer's window ends, rounded up so Retry-After never
        /// promises earlier than the block (F18). 0 for loopback, unknown, or unblocked
        /// peers.
        /// </summary>
        public int RetryAfterSeconds(IPAddress peer)
        {
            string key = RemotePeerKey(peer);
            if (key == null) return 0;
            lock (_lock)
            {
                TimeSpan remaining = _buckets[BucketFor(key)].BlockedUntil - _now();
                // Ceiling rounds 0.2 s remaining up to 1, so Retry-After is never shorter than the
                // real block.
                return remaining <= TimeSpan.Zero ? 0 : (int)Math.Ceiling(remaining.TotalSeconds);
            }
        }

        /// <summary>
        /// Record a 401/403 from <paramref name="peer"/>. Returns true when this
        /// failure starts a new back-off window (the sliding estimate reaching
        /// MaxFailures), false otherwise — including loopback (never throttled)
        /// and any failure landing inside an already-running window, which restarts
        /// that window. On the block edge the failure accounting resets, so the
        /// expiry edge gives the peer a fresh budget.
        /// </summary>
        public bool RecordFailure(IPAddress peer)
        {
            string key = RemotePeerKey(peer);
            if (key == null) return false;
            lock (_lock)
            {
                DateTime now = _now();
                int i = BucketFor(key);
                // The bucket must roll to the current window before the increment, or failures
                // would be counted into a stale slot.
                RollLocked(ref _buckets[i], now);
                _buckets[i].Failures++;
                // Example: 30 s into a window, with 4 failures now and 12 in the previous window,
                // the estimate is 4 + 12 × 0.5 = 10, which blocks.
                if (EstimateLocked(_buckets[i], now) < MaxFailures) return false;
                bool alreadyBlocked = _buckets[i].BlockedUntil > now;
                // A failure during a running block extends it to a full BlockSeconds from now, so
                // repeated failures keep the peer blocked.
                _buckets[i].BlockedUntil = now.AddSeconds(BlockSeconds);
                // Counts reset at the block edge, so the block itself is what limits the peer.
                // After expiry the peer starts from zero.
                _buckets[i].Failures = 0;
                _buckets[i].PreviousFailures = 0;
                return !alreadyBlocked;
            }
        }

        /// <summary>
        /// Record a non-401/403 outcome from <paramref name="peer"/> (200, 400, 413,
        /// 429, 500, …). A sound request clears the peer's entire failure history and
        /// its block, so a legitimate client never accrues toward a back-off.
        /// </summary>
        public void RecordSuccess(IPAddress peer)
        {
            string key = RemotePeerKey(peer);
            if (key == null) return;
            lock (_lock)
            {
                // Resetting the whole bucket also clears any other peer hashed to the same slot,
                // including that peer's block.
                _buckets[BucketFor(key)] = new Bucket();
            }
        }

        /// <summary>Count of buckets holding accounting or a back-off window (seam for the bound-coverage test).</summary>
        internal int ActiveBucketCount
        {
            get
            {
                lock (_lock)
                {
                    int n = 0;
                    foreach (var b in _buckets)
                    {
                        // A bucket with no failures and no block is still counted if an old
                        // BlockedUntil remains, because expiry does not clear the field.
                        if (b.Failures > 0 || b.PreviousFailures > 0
                            || b.BlockedUntil != default(DateTime)) n++;
                    }
                    return n;
                }
            }
        }

        // Canonical peer key, or null when the peer is out of scope: loopback is never
        // throttled, and a null remote end point keys nowhere (F5's missing-endpoint
        // posture — no budget, no bucket).
        private static string RemotePeerKey(IPAddress peer)
        {
            if (peer == null || peer.IsLoopback()) return null;
            if (peer.IsIPv4MappedToIPv6) peer = peer.MapToIPv4();
            return peer.ToString();
        }

        private int BucketFor(string key)
        {
            // Seeded FNV-1a 32-bit over the canonical key: evenly spreads distinct
            // peers while the seed keeps the mapping unpredictable to a LAN peer
            // picking an egress address.
            uint h = _seed ^ 2166136261u;
            // Each UTF-16 char is XORed in whole. Keys are address text, so every char is ASCII.
            for (int i = 0; i < key.Length; i++) { h ^= key[i]; h *= 16777619u; }
            // This keeps the low 10 bits, giving an index from 0 to 1023.
            return (int)(h & (BucketCount - 1));
        }

        // Fixed-window roll: moving to a new window keeps only the immediately prior
        // window's failures as weighted memory (a burst straddling a boundary cannot
        // count across more than two adjacent windows, and a non-contiguous gap
        // forgets everything).
        private static void RollLocked(ref Bucket b, DateTime now)
        {
            long slot = now.Ticks / WindowTicks;
            if (slot == b.Slot) return;
            // Only an adjacent prior slot carries over. A gap of two or more windows, or a fresh
            // bucket with Slot 0, keeps nothing.
            b.PreviousFailures = slot == b.Slot + 1L ? b.Failures : 0;
            b.Failures = 0;
            b.Slot = slot;
        }

        // Sliding estimate = current window's failures plus the prior window's failures
        // weighted by the share of it the sliding window still covers.
        private static double EstimateLocked(Bucket b, DateTime now)
        {
            // The fraction is the elapsed share of the current window, from 0 up to just under 1.
            // At a window's start the previous window counts nearly in full.
            double fraction = (now.Ticks % WindowTicks) / (double)WindowTicks;
            return b.Failures + b.PreviousFailures * (1.0 - fraction);
        }

        // One fixed slot per hashed peer key; bounded memory by construction regardless
        // of how many distinct egress addresses a LAN peer can present.
        private struct Bucket
        {
            public long Slot;             // fixed-window slot number
            public int Failures;          // failures in the current window
            public int PreviousFailures;  // failures in the immediately prior window, used as weighted memory
            public DateTime BlockedUntil; // UTC end of the current back-off window
        }
    }
}
