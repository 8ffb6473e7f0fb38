namespace Zalsabex.Audio.Cast
{
    // Sliding-window rate limit for inbound MOO DATA frames: at most maxPerWindow frames are admitted
    // within any windowMs span.
    public sealed class CastMooDataRateLimiter
    {
        private readonly int _maxPerWindow;
        private readonly long _windowMs;
        private readonly System.Func<long> _nowMs;
        private readonly System.Collections.Generic.Queue<long> _mints = new();

        public CastMooDataRateLimiter(int maxPerWindow, long windowMs, System.Func<long> nowMs)
        {
            if (maxPerWindow < 1)
                throw new System.ArgumentOutOfRangeException(nameof(maxPerWindow));
            if (windowMs < 1)
                throw new System.ArgumentOutOfRangeException(nameof(windowMs));
            _maxPerWindow = maxPerWindow;
            _windowMs = windowMs;
            _nowMs = nowMs ?? throw new System.ArgumentNullException(nameof(nowMs));
        }

        // True keeps the frame (budget consumed); false means over budget.
        public bool TryAcquire()
        {
            long now = _nowMs();
            _ExpireOldMints(now);
            if (_mints.Count >= _maxPerWindow)
                return false;
            _mints.Enqueue(now);
            return true;
        }

        // Milliseconds until the next mint expires and a caller would next be admitted, or null while admissible.
        public long? RetryDelayMs()
        {
            long now = _nowMs();
            _ExpireOldMints(now);
            if (_mints.Count < _maxPerWindow)
                return null;
            // Oldest admitted time plus window, minus now; with window 1000, oldest at 200 and now
            // 900, that is 300 ms.
            return _mints.Peek() + _windowMs - now;
        }

        private void _ExpireOldMints(long now)
        {
            // A mint exactly windowMs old counts as expired, so the window is half-open: admitted
            // at 0, window 1000, it frees at 1000.
            long cutoff = now - _windowMs;
            // Times enter in call order, so the head is always the oldest and the loop stops at
            // the first one still live.
            while (_mints.Count > 0 && _mints.Peek() <= cutoff)
                _mints.Dequeue();
        }
    }
}
