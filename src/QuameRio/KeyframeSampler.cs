/*
 * Maps a 0-1 progress onto a keyframe curve and moves that progress over time. KeyframeSampler
 * finds the stop segment that holds progress×100 and interpolates between its two stop poses.
 * Sample eases the segment by its outgoing easing, SampleLinear does not, and LinearProgress
 * converts a position from the eased axis to the linear one. KeyframeTimeline keeps one definition
 * with its progress and pose and advances them from millisecond timestamps. Start begins or
 * reverses a run, and the pose changes only when Start or Sample is called.
 */
using System;

namespace QuameRio;

/// <summary>Deterministic interpolation through one definition's 0-100 percentage stops.</summary>
internal static class KeyframeSampler
{
    /// <summary>Samples the curve using each segment's outgoing easing.</summary>
    internal static TransitionPose Sample(KeyframeDefinition definition, double progress, Func<double, double>? fallbackEasing = null)
    {
        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }
        if (!double.IsFinite(progress))
        {
            throw new ArgumentOutOfRangeException(nameof(progress), "Keyframe progress must be finite.");
        }
        var stops = definition.Stops;
        // Out-of-range progress is clamped, and both ends return the stop poses directly, so
        // neither easing nor rounding touches the first or last frame.
        progress = Math.Min(1, Math.Max(0, progress));
        if (progress == 0)
        {
            return stops[0].Pose;
        }

        if (progress == 1)
        {
            return stops[stops.Count - 1].Pose;
        }

        var percentage = progress * 100;
        // Stop 0 sits at 0 and progress is above 0 here, so the scan starts at stop 1. Example
        // with stops at 0, 40 and 100 and progress 0.7: percentage 70 passes stop 40 and falls
        // before 100. The segment progress is (70-40)/60 = 0.5, and with no easing set the
        // CubicOut default gives 0.875 of the way from the 40 pose to the 100 pose.
        for (var i = 1; i < stops.Count; i++)
        {
            var stop = stops[i];
            if (percentage == stop.Percentage)
            {
                return stop.Pose;
            }

            if (percentage < stop.Percentage)
            {
                var start = stops[i - 1];
                var segmentProgress = (percentage - start.Percentage) / (stop.Percentage - start.Percentage);
                // The easing comes from the segment's starting stop, not from the stop it runs
                // into.
                var easedSegment = ApplyEasing(start, segmentProgress, fallbackEasing);
                return TransitionPose.Interpolate(start.Pose, stop.Pose, easedSegment);
            }
        }

        return stops[stops.Count - 1].Pose;
    }

    /// <summary>Samples the curve with linear interpolation inside each segment.</summary>
    internal static TransitionPose SampleLinear(KeyframeDefinition definition, double progress)
    {
        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }
        if (!double.IsFinite(progress))
        {
            throw new ArgumentOutOfRangeException(nameof(progress), "Keyframe progress must be finite.");
        }
        var stops = definition.Stops;
        progress = Math.Min(1, Math.Max(0, progress));
        if (progress == 0)
        {
            return stops[0].Pose;
        }

        if (progress == 1)
        {
            return stops[stops.Count - 1].Pose;
        }

        var percentage = progress * 100;
        for (var i = 1; i < stops.Count; i++)
        {
            var stop = stops[i];
            // Uses <= in place of a separate equality test, so a percentage that lands exactly on
            // a stop counts as the end of the segment before it.
            if (percentage <= stop.Percentage)
            {
                var start = stops[i - 1];
                var segmentProgress = (percentage - start.Percentage) / (stop.Percentage - start.Percentage);
                return TransitionPose.Interpolate(start.Pose, stop.Pose, segmentProgress);
            }
        }

        return stops[stops.Count - 1].Pose;
    }

    /// <summary>The progress at which <see cref="SampleLinear"/> yields the pose that <see cref="Sample"/> yields at this progress.</summary>
    internal static double LinearProgress(KeyframeDefinition definition, double progress, Func<double, double>? fallbackEasing)
    {
        var stops = definition.Stops;
        progress = Math.Min(1, Math.Max(0, progress));
        // Both ends map to themselves, since each axis begins at stop 0 and ends at stop 100.
        if (progress == 0 || progress == 1)
        {
            return progress;
        }
        var percentage = progress * 100;
        for (var i = 1; i < stops.Count; i++)
        {
            var stop = stops[i];
            if (percentage <= stop.Percentage)
            {
                var start = stops[i - 1];
                var segmentProgress = (percentage - start.Percentage) / (stop.Percentage - start.Percentage);
                var easedSegment = ApplyEasing(start, segmentProgress, fallbackEasing);
                // Turns the eased segment position back into a percentage, then into 0-1. With
                // stops at 0, 40 and 100 and progress 0.7, eased 0.875 gives (40 + 60×0.875)/100 =
                // 0.925. SampleLinear at 0.925 then finds segment progress (92.5-40)/60 = 0.875,
                // the same pose up to rounding.
                return (start.Percentage + ((stop.Percentage - start.Percentage) * easedSegment)) / 100;
            }
        }

        return progress;
    }

    private static double ApplyEasing(KeyframeStop start, double progress, Func<double, double>? fallbackEasing)
    {
        // The stop's own easing from load comes first, then the caller's fallback, then CubicOut;
        // a stop whose easing name failed to resolve has no func and also falls through.
        var result = (start.OutgoingEasingFunc ?? fallbackEasing ?? TransitionTimeline.CubicOut)(progress);
        if (!double.IsFinite(result))
        {
            throw new InvalidOperationException("Keyframe easing must return a finite value.");
        }
        // Clamping keeps an overshooting easing from extrapolating past the segment's two poses.
        return Math.Min(1, Math.Max(0, result));
    }
}

/// <summary>
/// Drives progress along a keyframe definition between 0 ("from") and 1 ("to"), taking
/// durationMs for the full range, then holds the end it reached. Back-dated start times are
/// clamped to the last sample.
/// </summary>
internal sealed class KeyframeTimeline
{
    private KeyframeDefinition _definition;
    private TransitionPose _current;
    private double _progress;
    /// <summary>
    /// _fromProgress and _targetProgress bound the current run; elapsed time moves progress between
    /// them.
    /// </summary>
    private double _fromProgress;
    private double _targetProgress;
    private long _startMilliseconds;
    private long _lastSampleMilliseconds;
    /// <summary>
    /// A double because Start scales the requested duration by the distance still to cover.
    /// </summary>
    private double _durationMilliseconds;
    private Func<double, double>? _fallbackEasing;
    // True while progress runs on the linear axis of a trigger-driven exit; the exit's own
    // easing then shapes time instead of the stop easings.
    private bool _linearAxis;
    /// <summary>
    /// Set only while on the linear axis; it then eases elapsed time, and the per-stop easings are
    /// not used.
    /// </summary>
    private Func<double, double>? _timeEasing;

    internal KeyframeTimeline(KeyframeDefinition definition, bool atEnd = false, Func<double, double>? fallbackEasing = null)
    {
        _definition = definition ?? throw new ArgumentNullException(nameof(definition));
        _progress = atEnd ? 1 : 0;
        _fromProgress = _targetProgress = _progress;
        _fallbackEasing = fallbackEasing;
        // The pose is sampled at construction so Current is valid before the first Start.
        _current = KeyframeSampler.Sample(_definition, _progress, _fallbackEasing);
    }

    internal bool IsRunning { get; private set; }

    internal bool JustCompleted { get; private set; }

    internal KeyframeDefinition Definition => _definition;

    internal TransitionPose Current => _current;

    /// <summary>Current keyframe progress, 0 ("from") to 1 ("to").</summary>
    internal double Progress => _progress;

    /// <summary>
    /// Starts or retargets a transition; the duration is scaled by the remaining distance to
    /// the target end. A new definition starts from the end opposite the target.
    /// exitFromTrigger moves a backward exit onto the linear axis, where the fallback easing
    /// shapes time.
    /// </summary>
    internal bool Start(KeyframeDefinition definition, bool towardEnd, long nowMilliseconds, int durationMilliseconds, Func<double, double>? fallbackEasing = null, bool exitFromTrigger = false)
    {
        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }
        if (durationMilliseconds < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(durationMilliseconds), "Keyframe duration cannot be negative.");
        }
        if (nowMilliseconds < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nowMilliseconds), "Keyframe time cannot be negative.");
        }
        // Back-dated starts are clamped to the last sample.
        if (nowMilliseconds < _lastSampleMilliseconds)
        {
            nowMilliseconds = _lastSampleMilliseconds;
        }

        var target = towardEnd ? 1d : 0d;
        // Asking again for the run already in progress only samples up to now and returns false,
        // so the original start time and duration stay.
        if (ReferenceEquals(definition, _definition) && IsRunning && target == _targetProgress)
        {
            Sample(nowMilliseconds);
            return false;
        }

        if (!ReferenceEquals(definition, _definition))
        {
            _definition = definition;
            // A new definition jumps to the end opposite the target, so its whole range plays; the
            // previous pose is not carried over.
            _progress = towardEnd ? 0 : 1;
            _linearAxis = false;
            _current = KeyframeSampler.Sample(_definition, _progress, fallbackEasing);
            IsRunning = false;
        }
        else if (IsRunning)
        {
            // Sampling first freezes progress at the current time, so a reversal starts from the
            // pose on screen.
            Sample(nowMilliseconds);
        }
        JustCompleted = false;

        // The requested end is already reached, so the timeline stays idle, JustCompleted stays
        // false and the call returns false.
        if (_progress == target)
        {
            _fromProgress = _targetProgress = _progress;
            _linearAxis = false;
            IsRunning = false;
            return false;
        }

        if (exitFromTrigger && !towardEnd && !_linearAxis)
        {
            // Move onto the linear axis at the current pose.
            _progress = KeyframeSampler.LinearProgress(_definition, _progress, _fallbackEasing);
            _linearAxis = true;
        }
        _fromProgress = _progress;
        _targetProgress = target;
        _startMilliseconds = nowMilliseconds;
        _lastSampleMilliseconds = nowMilliseconds;
        // Example: 400 ms for the full range, reversing at progress 0.25 toward 0, gives 400 ×
        // 0.25 = 100 ms.
        _durationMilliseconds = durationMilliseconds * Math.Abs(_targetProgress - _fromProgress);
        _fallbackEasing = fallbackEasing;
        _timeEasing = _linearAxis ? (fallbackEasing ?? TransitionTimeline.CubicOut) : null;
        // A zero duration completes at once, so IsRunning is never true while the divisor in
        // Sample is zero.
        if (_durationMilliseconds == 0)
        {
            _progress = _targetProgress;
            _linearAxis = false;
            _current = KeyframeSampler.Sample(_definition, _progress, _fallbackEasing);
            IsRunning = false;
            JustCompleted = true;
            return true;
        }

        IsRunning = true;
        return true;
    }

    /// <summary>Abandons a running transition at the currently sampled pose.</summary>
    internal void Cancel()
    {
        // Progress and pose are left as they are, so a later Start on the same definition
        // continues from here.
        IsRunning = false;
        JustCompleted = false;
    }

    /// <summary>Collapses the timeline to a final pose without notifying completion.</summary>
    internal void SetCurrent(bool atEnd, Func<double, double>? fallbackEasing = null)
    {
        _progress = atEnd ? 1 : 0;
        _linearAxis = false;
        _fromProgress = _targetProgress = _progress;
        _fallbackEasing = fallbackEasing;
        _current = KeyframeSampler.Sample(_definition, _progress, _fallbackEasing);
        IsRunning = false;
        JustCompleted = false;
    }

    internal TransitionPose Sample(long nowMilliseconds)
    {
        if (nowMilliseconds < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nowMilliseconds), "Keyframe time cannot be negative.");
        }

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
        // Elapsed time over the scaled duration, capped at 1; sample times never go below the last
        // one, so progress never steps back.
        var elapsedFraction = Math.Min(1, (nowMilliseconds - _startMilliseconds) / _durationMilliseconds);
        var easedFraction = _timeEasing == null ? elapsedFraction : EaseInTime(elapsedFraction);
        _progress = _fromProgress + ((_targetProgress - _fromProgress) * easedFraction);
        _current = Pose(_progress);
        // On completion, progress snaps to the target and the pose is resampled on the eased axis.
        // Both axes agree at 0 and 1, so leaving the linear axis does not jump the pose.
        if (elapsedFraction == 1)
        {
            _progress = _targetProgress;
            _linearAxis = false;
            _current = KeyframeSampler.Sample(_definition, _progress, _fallbackEasing);
            IsRunning = false;
            JustCompleted = true;
        }

        return _current;
    }

    /// <summary>
    /// Picks the sampler that matches the axis _progress currently lives on.
    /// </summary>
    private TransitionPose Pose(double progress)
    {
        return _linearAxis
            ? KeyframeSampler.SampleLinear(_definition, progress)
            : KeyframeSampler.Sample(_definition, progress, _fallbackEasing);
    }

    private double EaseInTime(double elapsedFraction)
    {
        var result = _timeEasing!(elapsedFraction);
        if (!double.IsFinite(result))
        {
            throw new InvalidOperationException("Keyframe easing must return a finite value.");
        }
        return Math.Min(1, Math.Max(0, result));
    }
}
