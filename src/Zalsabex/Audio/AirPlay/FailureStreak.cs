using System;
using System.Threading;
using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// Whether sending to the receiver keeps failing.  A sustained failure is
    /// logged once, not once per send.
    /// </summary>
    internal sealed class FailureStreak
    {
        /// <summary>
        /// 1 while a failure streak lasts, 0 otherwise.
        /// </summary>
        private int _failing;

        /// <summary>
        /// Whether this starts a failure streak.  The caller logs a warning only
        /// when it does, so a receiver that disconnects is warned about once a
        /// streak of sends rather than once a send.
        /// </summary>
        public bool Failed() => Interlocked.Exchange(ref _failing, 1) == 0;

        /// <summary>
        /// Whether this ends a failure streak, so the caller knows to log that it
        /// worked again.
        /// </summary>
        public bool Succeeded() => Volatile.Read(ref _failing) == 1 && Interlocked.Exchange(ref _failing, 0) == 1;

        /// <summary>
        /// Send once and translate any exception into this streak's warning: log
        /// when a send fails, and log again once sends succeed again.
        /// </summary>
        public void Send(Action send, Logger log, string what)
        {
            try
            {
                send();
                if (Succeeded())
                {
                    log.WriteInfo("sending {0} works again", what);
                }
            }
            catch (Exception ex)
            {
                if (Failed())
                {
                    log.WriteWarning("failed to send {0}: {1}", what, ex.Message);
                }
            }
        }
    }
}
