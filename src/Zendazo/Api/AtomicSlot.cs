using System;
using System.Threading;

namespace Zendazo.Api
{
    /// <summary>
    /// Lock-free one-value holder. <see cref="System.Threading.Volatile.Read{T}"/>
    /// supplies reader acquire semantics; CAS and exchange supply writer publication
    /// and the atomic swap used for destructive takes.
    /// </summary>
    public sealed class AtomicSlot<T> where T : class
    {
        private T _value;

        public T Read() => Volatile.Read(ref _value);

        /// <summary>
        /// Publishes only into an empty slot. Returns false and leaves the owner intact
        /// when another publisher won the race.
        /// </summary>
        public bool TryPublish(T value)
        {
            if (value is null) throw new ArgumentNullException(nameof(value));
            // CompareExchange against null means the first publisher keeps the slot; later ones
            // get false.
            return Interlocked.CompareExchange(ref _value, value, null) is null;
        }

        /// <summary>
        /// Removes the slot only when it still contains <paramref name="expected"/>.
        /// A stale detach therefore cannot clear a newer owner.
        /// </summary>
        public bool TryRemove(T expected)
        {
            // A null expected value returns false rather than matching an empty slot.
            if (expected is null) return false;
            return ReferenceEquals(Interlocked.CompareExchange(ref _value, null, expected), expected);
        }

        /// <summary>
        /// Atomically removes the current owner and returns it once. Concurrent
        /// callers observe either that owner or null, never the same owner twice.
        /// </summary>
        public T Take() => Interlocked.Exchange(ref _value, null);
    }
}
