/*
 * Shares one load task among callers and starts a new one through the supplied start delegate only
 * when needed: a failed or canceled load keeps being returned until the delay has passed since a
 * Get call first saw it fail.
 */
using System;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music
{
    internal sealed class LoadRetryBrake
    {
        public LoadRetryBrake(TimeSpan delay, Func<DateTime> now)
        {
            _delay = delay;
            _now = now ?? throw new ArgumentNullException("now");
        }

        /// <summary>Return the load in flight, or start a new one; a failed load is only restarted once the delay has passed.</summary>
        public Task Get(bool loaded, Func<Task> start)
        {
            if (start == null) throw new ArgumentNullException("start");

            if (_task != null)
            {
                if (!_task.IsCompleted || loaded)
                {
                    return _task;
                }
            }

            if (_task != null && (_task.IsFaulted || _task.IsCanceled))
            {
                var failedat = _failedat ??= _now();
                var remaining = _now() - failedat;
                // A negative span means the clock moved backwards, and the load restarts at once.
                // For example, with a 5 s delay and the failure first seen at t=0, a call at t=3 s
                // still returns the failed task, while a call at t=5 s starts a new load.
                if (remaining >= TimeSpan.Zero && remaining < _delay)
                {
                    return _task;
                }
            }

            _failedat = null;
            _task = start();
            return _task;
        }

        private readonly TimeSpan _delay;
        private readonly Func<DateTime> _now;
        private Task _task;
        private DateTime? _failedat;
    }
}
