using System;

namespace Zendazo.Api
{
    /// <summary>
    /// A deliberately tiny container: records one value from any thread and lets a
    /// consumer take it exactly once.
    /// </summary>
    public sealed class OneShotRecord<T> where T : class
    {
        private readonly AtomicSlot<T> _slot = new();

        public bool TryRecord(T value) => _slot.TryPublish(value);

        public T Consume() => _slot.Take();

        /// <summary>
        /// Runs the consumer-owned cleanup. A cancelled or failed cleanup leaves the
        /// value recorded for a later attempt; a completed one leaves it consumed.
        /// </summary>
        public bool ConsumeAndRetainOnFailure(Func<T, bool> consume)
        {
            if (consume == null) throw new ArgumentNullException(nameof(consume));
            // The value is taken out before consume runs, so a concurrent consumer cannot get it
            // twice.
            var value = Consume();
            if (value == null) return false;

            var completed = false;
            try
            {
                completed = consume(value);
                return completed;
            }
            finally
            {
                // Putting the value back can fail if another value was recorded in the meantime;
                // the old value is then dropped.
                if (!completed) TryRecord(value);
            }
        }
    }
}
