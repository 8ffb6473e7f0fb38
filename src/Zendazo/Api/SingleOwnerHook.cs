using System;
using System.Threading;

namespace Zendazo.Api
{
    /// <summary>
    /// A tiny owner latch for process-wide hooks. It preserves the invariant that an
    /// old owner cannot clear a newer owner's callback during disposal or failure
    /// unwind.
    /// </summary>
    public sealed class SingleOwnerHook<T> where T : class
    {
        private T _owner;

        public T Owner => Volatile.Read(ref _owner);

        public bool IsHeldBy(T candidate)
            => !ReferenceEquals(candidate, null)
               && ReferenceEquals(Volatile.Read(ref _owner), candidate);

        public void Claim(T owner)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            // A single publishing store is the whole claim protocol; a new owner
            // simply replaces the old one.
            Volatile.Write(ref _owner, owner);
        }

        /// <summary>
        /// Release succeeds only for the current owner; a null owner never clears the hook.
        /// </summary>
        public bool Release(T owner)
        {
            if (owner == null) return false;
            return ReferenceEquals(
                Interlocked.CompareExchange(ref _owner, null, owner), owner);
        }
    }
}
