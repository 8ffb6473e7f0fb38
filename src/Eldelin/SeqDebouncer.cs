using System.Threading;

namespace Eldelin
{
    /// <summary>
    /// Thread-safe monotonic generation counter for "coalesce to
    /// latest" patterns: a producer mints a seq when it has work,
    /// and a consumer drops any work whose seq is no longer
    /// current by the time it gets to look.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Intended for value-delivery flows where intermediate
    /// results are worthless once a newer request exists —
    /// auto-search text-field churn, live autocomplete, "latest
    /// wins" RPCs, and similar. The caller owns the actual
    /// rendezvous (the seq is just an <see cref="System.Int32"/>);
    /// this class only guarantees that the counter itself is
    /// monotonic and that reads observe a fully formed value.
    /// </para>
    /// </remarks>
    public sealed class SeqDebouncer
    {
        private int _seq;

        /// <summary>
        /// Advance the counter and return the new value.
        /// <see cref="Interlocked.Increment(ref int)"/> gives
        /// back the post-increment value, which is exactly what
        /// the caller wants to stamp on its outbound work and
        /// hand back to <see cref="IsCurrent"/> later.
        /// </summary>
        public int Next() => Interlocked.Increment(ref _seq);

        /// <summary>
        /// True iff <paramref name="seq"/> still matches the
        /// counter, i.e. no producer has called
        /// <see cref="Next"/> since this value was minted.
        /// <see cref="Volatile.Read(ref int)"/> gives an acquire
        /// fence that prevents the comparison from being
        /// reordered above any preceding work and guarantees a
        /// shared-memory load (never a cached register).
        /// </summary>
        public bool IsCurrent(int seq) => seq == Volatile.Read(ref _seq);
    }
}
