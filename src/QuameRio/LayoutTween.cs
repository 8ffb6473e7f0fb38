using System;

namespace QuameRio;

/// <summary>
/// A layout size chasing its measured target. A measured size that changes restarts from
/// wherever the visible size stands, so changes arriving mid-flight chain smoothly instead of
/// snapping.
/// <para>Forgets completely when the size stops being measured - a column hidden or a transition
/// torn down holds nothing for when it returns.</para>
/// </summary>
public struct LayoutTween
{
    float _fromW, _fromH, _toW, _toH;
    long _start;
    int _duration;
    bool _known;

    /// <summary>The size that stands until measured again or a later sample moves it.</summary>
    public float Width { get; private set; }
    public float Height { get; private set; }
    public bool Running { get; private set; }

    /// <summary>True once any measured size has been seen.</summary>
    public bool Known => _known;

    /// <summary>The size being eased toward - the most recent measurement.</summary>
    public float TargetWidth => _toW;
    public float TargetHeight => _toH;

    /// <summary>A freshly measured size: restarts toward it from the visible size, or snaps when
    /// there is nothing to animate from, animation isn't allowed, the duration isn't positive,
    /// the size isn't finite, or the size didn't move.</summary>
    /// <param name="keepClock">A running flight keeps its clock and only moves its target
    /// instead of restarting from wherever it stands.</param>
    public void Measured(float width, float height, long now, int duration,
        Func<double, double> easing, bool canAnimate, bool keepClock = false)
    {
        // Bring the visible size up to date before comparing against it.
        if (Running)
            Sample(now, easing);

        // Already easing to this exact measurement - leave the flight alone.
        if (_known && Running && width == _toW && height == _toH)
            return;

        // Moving only the target keeps the eased fraction continuous; from stays where the flight
        // began.
        if (keepClock && Running && canAnimate && float.IsFinite(width) && float.IsFinite(height))
        {
            _toW = width;
            _toH = height;
            return;
        }

        // Snap also covers NaN or infinite sizes, so Sample never interpolates toward a non-finite
        // target.
        if (!_known || !canAnimate || duration <= 0 || !float.IsFinite(width) || !float.IsFinite(height)
            || (width == Width && height == Height))
        { Snap(width, height); return; }

        // Restarting from the visible size makes a mid-flight change start where the eye already
        // is.
        _fromW = Width; _fromH = Height; _toW = width; _toH = height; _start = now;
        _duration = duration; Running = true;
    }

    /// <summary>One frame of flight. True while the flight is still running; false once it has
    /// landed on its target (or wasn't running).</summary>
    public bool Sample(long now, Func<double, double> easing)
    {
        if (!Running) return false;
        // _duration is positive whenever Running is true, because Measured only starts a flight
        // with duration above zero.
        double t = (double)(now - _start) / _duration;
        // Landing exactly on the target avoids an easing curve that ends slightly off 1.
        if (t >= 1)
        { Snap(_toW, _toH); return false; }
        // A sample at or before the start stands on the source size.
        double eased = t <= 0 ? 0 : easing(t);
        Width = (float)(_fromW + (_toW - _fromW) * eased);
        Height = (float)(_fromH + (_toH - _fromH) * eased);
        return true;
    }

    /// <summary>Ends any flight at this exact size - remembering it, so a same-size layout pass is
    /// a no-op rather than a restart.</summary>
    public void Snap(float width, float height)
    {
        // Setting from equal to to keeps a later keepClock retarget easing from this size.
        Width = _toW = _fromW = width; Height = _toH = _fromH = height;
        Running = false; _known = true;
    }

    /// <summary>Back to "never measured", so no stale extent animates when the control appears
    /// again.</summary>
    public void Forget()
    {
        // Width and Height are kept; only _known decides that the next measure snaps.
        Running = false;
        _known = false;
    }
}
