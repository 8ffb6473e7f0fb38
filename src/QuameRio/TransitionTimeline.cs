/*
 * Moves one pose toward a target over a fixed duration, driven by explicit millisecond timestamps.
 * Start records the from-pose, target, start time and easing. Sample interpolates the current pose
 * and marks completion. Start samples a running transition first, so retargeting begins from the
 * in-between pose.
 */
using System;

namespace QuameRio;

/// <summary>Deterministic zero-to-n transition state machine; visual values change only on sampling.</summary>
internal sealed class TransitionTimeline
{
    private TransitionPose _current;
    private TransitionPose _from;
    private TransitionPose _target;
    private long _startMilliseconds;
    private long _lastSampleMilliseconds;
    private int _durationMilliseconds;
    private Func<double, double> _easing = TransitionTimeline.CubicOut;

    internal TransitionTimeline(TransitionPose initial)
    {
        _current = initial;
        _from = initial;
        _target = initial;
    }

    internal bool IsRunning { get; private set; }

    internal bool JustCompleted { get; private set; }

    internal TransitionPose Current => _current;

    internal void SetCurrent(TransitionPose pose)
    {
        _current = pose;
        _from = pose;
        _target = pose;
        IsRunning = false;
        JustCompleted = false;
    }

    /// <summary>Starts an accumulating transition from the currently sampled pose.</summary>
    internal bool Start(TransitionPose target, long nowMilliseconds, int durationMilliseconds, Func<double, double>? easing = null)
    {
        if (durationMilliseconds < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(durationMilliseconds), "Transition duration cannot be negative.");
        }
        if (nowMilliseconds < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nowMilliseconds), "Transition time cannot be negative.");
        }
        // Back-dated triggers are clamped to the last sample, so the pre-existing pose
        // becomes the start of the effect.
        if (nowMilliseconds < _lastSampleMilliseconds)
        {
            nowMilliseconds = _lastSampleMilliseconds;
        }

        // Repeating the same target only samples up to now and returns false, so the original
        // start time is kept.
        if (IsRunning && target == _target)
        {
            Sample(nowMilliseconds);
            return false;
        }

        if (IsRunning)
        {
            Sample(nowMilliseconds);
        }
        JustCompleted = false;

        // Checked after the catch-up sample, so a target the pose has already reached does nothing
        // and returns false.
        if (target == _current)
        {
            _from = _target = _current;
            IsRunning = false;
            return false;
        }

        _from = _current;
        _target = target;
        _startMilliseconds = nowMilliseconds;
        _lastSampleMilliseconds = nowMilliseconds;
        _durationMilliseconds = durationMilliseconds;
        _easing = easing ?? TransitionTimeline.CubicOut;
        // A zero duration jumps to the target and reports completion at once, without ever
        // running.
        if (durationMilliseconds == 0)
        {
            _current = target;
            IsRunning = false;
            JustCompleted = true;
            return true;
        }

        IsRunning = true;
        return true;
    }

    internal TransitionPose Sample(long nowMilliseconds)
    {
        if (nowMilliseconds < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nowMilliseconds), "Transition time cannot be negative.");
        }

        // JustCompleted stays true only from the call that finished the transition until the next
        // Sample.
        JustCompleted = false;
        if (!IsRunning)
        {
            return _current;
        }

        if (nowMilliseconds < _lastSampleMilliseconds)
        {
            nowMilliseconds = _lastSampleMilliseconds;
        }
        _lastSampleMilliseconds = nowMilliseconds;

        // Example: started at 1000 ms for 200 ms, a sample at 1050 gives progress 0.25, which
        // CubicOut eases to about 0.578.
        var progress = Math.Min(1, Math.Max(0, (nowMilliseconds - _startMilliseconds) / (double)_durationMilliseconds));
        if (progress == 0)
        {
            // The exact ends skip easing, so the first frame is the from-pose and the last is the
            // target.
            return _current = _from;
        }
        if (progress == 1)
        {
            _current = _target;
            IsRunning = false;
            JustCompleted = true;
            return _current;
        }

        var easedProgress = _easing(progress);
        if (double.IsNaN(easedProgress) || double.IsInfinity(easedProgress))
        {
            throw new InvalidOperationException("Transition easing must return a finite value.");
        }
        // The eased value is clamped, so an overshooting easing stays between the two poses.
        return _current = TransitionPose.Interpolate(_from, _target, Math.Min(1, Math.Max(0, easedProgress)));
    }

    internal static double CubicOut(double progress)
    {
        if (double.IsNaN(progress) || double.IsInfinity(progress))
        {
            throw new ArgumentOutOfRangeException(nameof(progress), "Transition progress must be finite.");
        }
        progress = Math.Min(1, Math.Max(0, progress));
        // With t = progress - 1 the result is t³ + 1, which gives 0 at 0, 0.875 at 0.5 and 1 at 1:
        // fast at first, slowing toward the end.
        var t = progress - 1;
        return t * t * t + 1;
    }
}
