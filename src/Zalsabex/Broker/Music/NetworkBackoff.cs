using System;

namespace Zalsabex.Broker.Music
{
    // A refresh batch that hit a network error is retried after a back-off: first
    // retry after two seconds, doubling out to eighty, reset when a batch succeeds.
    // Nothing here decides about the window - the timer just calls the retry.
    internal sealed class NetworkBackoff
    {
        // Two seconds out, up to eighty.
        public const int InitialDelayMs = 2000;
        public const int MaxDelayMs = 80000;

        /// <summary>A back-off that reads the clock and sets timers through the given delegates.</summary>
        public NetworkBackoff(Func<DateTime> now, Action<int, Action> settimer)
        {
            this._now = now ?? throw new ArgumentNullException("now");
            this._settimer = settimer ?? throw new ArgumentNullException("settimer");
        }

        /// <summary>Same, but it also reports stall changes to <paramref name="status"/>.</summary>
        public NetworkBackoff(Func<DateTime> now, Action<int, Action> settimer, IStallStatus status)
            : this(now, settimer)
        {
            this._status = status ?? throw new ArgumentNullException("status");
        }

        /// <summary>
        /// True while a wait is pending and it has not run its course.
        /// </summary>
        public bool IsWaiting { get { return _retryat.HasValue && _now() < _retryat.Value; } }

        /// <summary>The moment the pending wait ends, or nothing when there is no wait.</summary>
        public DateTime? RetryAt { get { return _retryat; } }

        /// <summary>
        /// True from the first network error until the back-off is next reset.
        /// </summary>
        public bool IsStalled { get { return _stalled; } }

        /// <summary>
        /// Note a network error and wait. The timer calls <paramref name="retry"/>
        /// once the delay has passed; each further error doubles the delay up to the maximum.
        /// </summary>
        public void OnNetworkError(Action retry)
        {
            if (retry == null) throw new ArgumentNullException("retry");

            // Worked example: the delay goes 0, then 2000, 4000, 8000 and so on up to 80000, where
            // it stays. Max gives the first error 2000 even though 0 doubled is 0.
            _delayms = Math.Min(MaxDelayMs, Math.Max(InitialDelayMs, _delayms * 2));

            // A further error before the timer fires overwrites _retryat, so the older timer sees
            // a mismatch and leaves the newer wait in place.
            var retryat = this._retryat = _now() + TimeSpan.FromMilliseconds(_delayms);

            // Only clear the wait if it is still ours; the retry runs either way.
            _settimer(_delayms + 100, () =>
            {
                if (this._retryat == retryat)
                    this._retryat = null;

                retry();
            });

            // This fires only on the first error of a stall, because _SetStalled ignores repeated
            // equal states.
            _SetStalled(true);
        }

        /// <summary>
        /// A batch worked, so the network is back: the next error starts again at
        /// the beginning of the ladder.
        /// </summary>
        public void Reset()
        {
            _delayms = 0;
            _retryat = null;
            _SetStalled(false);
        }

        private void _SetStalled(bool stalled)
        {
            // Listeners hear only real transitions, never repeated errors.
            if (_stalled == stalled) return;

            _stalled = stalled;
            _status?.OnStallChanged(this);
        }

        private readonly Func<DateTime> _now;
        private readonly Action<int, Action> _settimer;
        private readonly IStallStatus _status;

        private DateTime? _retryat;
        private int _delayms;
        private bool _stalled;

        public interface IStallStatus
        {
            void OnStallChanged(NetworkBackoff backoff);
        }
    }
}
