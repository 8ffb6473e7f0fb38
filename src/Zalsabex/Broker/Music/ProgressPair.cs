using System;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// A refresh run's own progress, which is only about the changes going through ITS
    /// queue: a total charged as work goes in and refunded as work comes out, and a
    /// count of what has been processed.
    /// </summary>
    internal sealed class ProgressPair
    {
        public int Total { get; private set; }

        public int Completed { get; private set; }

        /// <summary>Charge n completions that are now known about.</summary>
        public void Charge(int n = 1)
        {
            if (n < 0) throw new ArgumentOutOfRangeException("n");
            Total += n;
        }

        /// <summary>Refund n completions that will never be processed.</summary>
        public void Refund(int n = 1)
        {
            if (n < 0) throw new ArgumentOutOfRangeException("n");
            Total -= n;
        }

        /// <summary>Charge (positive) or refund (negative) a delta.</summary>
        public void Adjust(int delta)
        {
            // Zero goes through Charge as a no-op; a negative delta is refunded by its magnitude.
            if (delta >= 0) Charge(delta);
            else Refund(-delta);
        }

        /// <summary>n completions have been processed.</summary>
        public void Credit(int n = 1)
        {
            if (n < 0) throw new ArgumentOutOfRangeException("n");
            Completed += n;
        }

        /// <summary>
        /// The outstanding work count, with what is already done added on so the
        /// completed count stays visible against the new total.
        /// </summary>
        public void SetOutstanding(int outstanding)
        {
            if (outstanding < 0) throw new ArgumentOutOfRangeException("outstanding");
            // Worked example: with 10 completed and 5 outstanding, Total becomes 15.
            Total = outstanding + Completed;
        }

        /// <summary>The work is gone and nothing was completed.</summary>
        public void Clear()
        {
            Total = Completed = 0;
        }

        /// <summary>
        /// Bring the pair to consistency: a negative total is clamped to zero, a
        /// completed count past the total pulls the total up to it, and when every
        /// counted item is complete both reset. Call after crediting or adjusting.
        /// </summary>
        public void Settle()
        {
            if (Total < 0) Total = 0;
            if (Completed > Total) Total = Completed;
            // Worked example: at 7/7 both reset to 0/0, so the next run starts from zero instead
            // of adding to old totals.
            if (Completed == Total) Total = Completed = 0;
        }
    }
}
