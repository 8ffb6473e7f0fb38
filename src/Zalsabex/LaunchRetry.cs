using System;

namespace Zalsabex
{
    //the outcome of a single launch attempt
    //Launched means the target accepted the launch, Refused means it got far enough to deny it and a retry is worthwhile, and NoAnswer means it never produced one (the system dropped it) so a retry would only launch a second hidden copy
    public static class LaunchRetry
    {
        public enum Outcome { Launched, Refused, NoAnswer }

        /// <summary>
        /// With pauses of 0.25, 0.5, 1, 2 and then 4, 4, 4 seconds, the full budget waits 15.75
        /// seconds in total.
        /// </summary>
        private const int Attempts = 8; //covers the observed persistent failure about 6 seconds, with margin

        //run the attempt until it launches, the budget is exhausted, or it gives no answer
        //Refused retries with a doubling pause between attempts; Launched and NoAnswer both stop the loop immediately, since another try would not answer or would only stack a second hidden copy
        //this keeps the retry mechanism in one place; the per mechanism handler only speaks the outcome
        public static bool Run(Func<Outcome> attempt, Action<TimeSpan> sleep)
        {
            var pause = TimeSpan.FromSeconds(0.25);

            for (int n = 1; n <= Attempts; n++)
            {
                var outcome = attempt();
                // Both Launched and NoAnswer count as success, so true does not prove that the
                // target confirmed the launch.
                if (outcome != Outcome.Refused) return true;
                // There is no sleep after the final attempt, so a failure returns straight away.
                if (n < Attempts)
                {
                    sleep(pause);
                    // The pause doubles up to a ceiling of 4 seconds.
                    pause = TimeSpan.FromTicks(Math.Min(pause.Ticks * 2, TimeSpan.FromSeconds(4).Ticks));
                }
            }
            return false;
        }
    }
}
