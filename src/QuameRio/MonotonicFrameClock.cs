namespace QuameRio;

/// <summary>
/// Keeps animation sample times monotonic when the platform's raw frame clock steps backwards.
/// The output is the raw source plus an offset; a raw sample that steps backwards rebases the
/// offset from the sampling wall clock so the emitted timeline stays monotonic. A missing raw
/// reading (zero or negative) falls back to the wall clock the same way.
/// </summary>
public sealed class MonotonicFrameClock
{
    private double _lastRaw = double.NaN;
    private double _lastWall;
    private double _offset;
    private double _last;
    private bool _rawMissing;

    /// <summary>Number of times the clock had to be rebased because the raw clock stepped backwards.</summary>
    public int Rebases { get; private set; }

    /// <summary>Returns the next sample, monotonically non-decreasing.</summary>
    /// <param name="raw">Elapsed media time from the platform clock, in milliseconds; zero or negative when absent.</param>
    /// <param name="wall">The sampling wall clock's elapsed time in milliseconds; must never decrease.</param>
    public double Next(double raw, double wall)
    {
        // NaN marks the first call. A missing raw clock seeds from the wall clock, so both sources
        // share one timeline.
        if (double.IsNaN(_lastRaw))
        {
            _lastRaw = raw > 0.0 ? raw : 0.0;
            _rawMissing = raw <= 0.0;
            _lastWall = wall;
            _last = raw > 0.0 ? raw : wall;
            _offset = _last - _lastRaw;
            return _last;
        }

        // _lastWall is updated on every call, so the wall delta always spans exactly one call.
        var wallDelta = wall - _lastWall;
        _lastWall = wall;
        if (raw <= 0.0)
        {
            _rawMissing = true;
            // Coast on the wall clock; clamp so the emitted timeline never steps backwards even
            // if the wall clock itself does (defensive against a faulty reference).
            _last += wallDelta > 0.0 ? wallDelta : 0.0;
            _offset = _last - _lastRaw;
            return _last;
        }
        // When raw resumes or goes back, the offset is rebased so output continues from _last plus
        // the wall time elapsed. Raw 900 after 1000, with _last 1000 and 16 ms of wall time, gives
        // offset 116 and output 1016.
        if (_rawMissing || raw < _lastRaw)
        {
            _offset = _last + (wallDelta > 0.0 ? wallDelta : 0.0) - raw;
            // Only a backward raw step counts as a rebase; a raw clock returning from missing does
            // not.
            if (raw < _lastRaw)
            {
                Rebases++;
            }
        }
        _rawMissing = false;
        _lastRaw = raw;
        var sample = raw + _offset;
        // Defensive: hold the previous value rather than rewinding.
        if (sample < _last)
        {
            sample = _last;
        }

        _last = sample;
        return sample;
    }
}
