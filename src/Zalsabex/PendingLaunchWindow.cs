using System;
using System.Threading;

namespace Zalsabex
{
    //remembers that this process is about to launch the given child, for a short window
    //the platform tools layer can not ask the supervisor whether a crash belongs to an orderly shutdown; orderly shutdown is decided around the launch path that knows, and this window lets that shutdown be ignored if the old child's crash notice arrives late
    public sealed class PendingLaunchWindow
    {
        private readonly TimeSpan _window;
        /// <summary>
        /// Zero means nothing is pending, so a timestamp of exactly tick 0 can never be stored as
        /// pending.
        /// </summary>
        private long _ticks;

        public PendingLaunchWindow(TimeSpan window)
        {
            _window = window;
        }

        //record that a launch is about to be attempted; safe to call on any thread, and safe to call more than once before the window expires (the last call wins)
        public void Requested(DateTime nowUtc)
        {
            Interlocked.Exchange(ref _ticks, nowUtc.Ticks);
        }

        //record the launch, then attempt it; forget again if the launch could not even be started, so a failed launch is not left masking a genuine crash
        public void Request(DateTime nowUtc, Action launch)
        {
            Requested(nowUtc);
            try
            {
                launch();
            }
            catch
            {
                Forget();
                throw;
            }
        }

        //drop the record, for example because the launch turned out to be local to this process and involved no other process at all
        public void Forget()
        {
            Interlocked.Exchange(ref _ticks, 0);
        }

        /// <summary>
        /// Expects UTC, because the stored ticks are read back as UTC. A clock that moves backwards
        /// gives a negative elapsed time, which still counts as pending.
        /// </summary>
        public bool IsPending(DateTime nowUtc)
        {
            long ticks = Interlocked.Read(ref _ticks);
            if (ticks == 0) return false;

            TimeSpan elapsed = nowUtc - new DateTime(ticks, DateTimeKind.Utc);
            return elapsed < _window;
        }
    }
}
