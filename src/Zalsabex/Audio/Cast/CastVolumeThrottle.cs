namespace Zalsabex.Audio.Cast
{
    // Throttle for volume changes: at most one apply per interval; the trailing level rides with its
    // generation, so the deferred apply carries the single most recent request in the burst.
    public sealed class CastVolumeThrottle
    {
        private readonly long _intervalMs;
        private readonly System.Func<long> _nowMs;
        private readonly System.Action<int, long> _schedule;
        private readonly System.Action<double> _apply;
        private double _level;
        private long _lastAppliedMs;
        private bool _everApplied;
        private int _generation;

        public CastVolumeThrottle(
            long intervalMs,
            System.Func<long> nowMs,
            System.Action<int, long> schedule,
            System.Action<double> apply)
        {
            if (intervalMs < 1)
                throw new System.ArgumentOutOfRangeException(nameof(intervalMs));
            _intervalMs = intervalMs;
            _nowMs = nowMs ?? throw new System.ArgumentNullException(nameof(nowMs));
            _schedule = schedule ?? throw new System.ArgumentNullException(nameof(schedule));
            _apply = apply ?? throw new System.ArgumentNullException(nameof(apply));
        }

        // Caches the level, bumps the generation, and either applies immediately (window open)
        // or schedules the deferred apply.
        public void SetVolume(double level)
        {
            // The level is stored before the check, so a later deferred apply sends the newest
            // value, not the one scheduled with.
            _level = level;
            int generation = ++_generation;
            long now = _nowMs();
            // The first request always applies immediately, whatever the clock reads.
            if (!_everApplied || (now - _lastAppliedMs) >= _intervalMs)
            {
                Apply(now);
                return;
            }
            // Waits out the rest of the interval: interval 200, last apply at 1000, now 1050 gives
            // 150 ms.
            long delayMs = _intervalMs - (now - _lastAppliedMs);
            // Guards against a clock that steps so the remainder is zero or less.
            if (delayMs < 1)
                delayMs = 1;
            _schedule(generation, delayMs);
        }

        // Fires the pending trailing apply only if no newer request superseded it.
        public void OnElapsed(int generation)
        {
            // Any SetVolume or Cancel after scheduling changes _generation, so only the newest
            // timer applies.
            if (generation != _generation)
                return;
            Apply(_nowMs());
        }

        // Bumps the generation without caching a level, so any timer armed earlier reads stale when it fires.
        public void Cancel()
        {
            // Leaves _level and _lastAppliedMs alone; the next SetVolume still honours the
            // interval.
            _generation++;
        }

        private void Apply(long now)
        {
            _apply(_level);
            _lastAppliedMs = now;
            _everApplied = true;
        }
    }
}
