using System;

namespace QuameRio;

/// <summary>
/// The measure/transition coordinator: owns the extent tween and coalesces repeated measures
/// inside one layout pass. A host loop advances it, so this stays testable and
/// renderer-agnostic.
/// </summary>
public sealed class LayoutTransition
{
    readonly ILayoutTransitionHost _host;
    readonly Func<double, bool> _frame;
    LayoutTween _tween;
    bool _registered, _landed;
    bool _givenW, _givenH;
    float _w, _h;
    Func<double, double> _easing = t => t;
    /// <summary>
    /// MinValue guarantees the first measure is never taken as repeating a pass.
    /// </summary>
    long _measuredPass = long.MinValue;

    public LayoutTransition(ILayoutTransitionHost host)
    {
        _host = host;
        // The delegate is created once so RegisterFrame always receives the same instance.
        _frame = OnFrame;
    }

    /// <summary>True while the control still has flight running.</summary>
    public bool Running => _tween.Running;

    /// <summary>Eased frames drawn since the flight began.</summary>
    public int Frames { get; private set; }

    /// <summary>One measured size. Returns the size to LAY OUT right now - a running flight at its
    /// pixel-grid-fitted eased value, a settled one at its measured size.</summary>
    public (float Width, float Height) Measured(float width, float height,
        bool exactWidth, bool exactHeight, bool ownChange, int duration, Func<double, double> easing, bool canAnimate)
    {
        _easing = easing;
        _landed = false;
        long now = _host.FrameMilliseconds;
        // Compared before overwriting, so only a second measure in one pass counts as repeated.
        bool samePass = _host.LayoutPass == _measuredPass;
        _measuredPass = _host.LayoutPass;
        // A second measure inside the SAME pass: an exact axis quotes the target it already has
        // instead of a different snapshot.
        _givenW = samePass && exactWidth && _tween.Known;
        _givenH = samePass && exactHeight && _tween.Known;
        // The raw measurement is kept so a quoted axis still reports what was measured this time.
        _w = width;
        _h = height;
        bool wasRunning = _tween.Running;
        _tween.Measured(_givenW ? _tween.TargetWidth : width,
            _givenH ? _tween.TargetHeight : height, now, duration, easing,
            canAnimate: canAnimate && _host.Live && (wasRunning || ownChange), keepClock: wasRunning && !ownChange);
        if (_tween.Running && !wasRunning)
        {
            Frames = 0;
            // _registered stops a second frame callback while one is already registered.
            if (!_registered) { _registered = true; _host.RegisterFrame(_frame); }
        }
        return Size;
    }

    /// <summary>The size to LAY OUT right now - pixel-grid fit while flight runs, the settled
    /// measures otherwise (zero before the first).</summary>
    public (float Width, float Height) Size =>
        (_givenW ? _w : _tween.Running ? _host.GridFit(_tween.Width) : _tween.Width,
         _givenH ? _h : _tween.Running ? _host.GridFit(_tween.Height) : _tween.Height);

    /// <summary>Once per arrange: marks this pass measured and gives the size to lay out. True
    /// while flight runs or has landed since the last call.</summary>
    public bool TakeUnmeasured(out float width, out float height)
    {
        // Marking the pass makes a measure later in this same pass count as a repeat.
        _measuredPass = _host.LayoutPass;
        var size = Size;
        width = size.Width;
        height = size.Height;
        // _landed lets the arrange after the final frame lay out the settled size once more.
        bool pending = _tween.Running || _landed;
        _landed = false;
        return pending;
    }

    /// <summary>Back to "never measured": the control's next measure is a first measure, never a
    /// flight back from the size it had before.</summary>
    public void Forget()
    {
        _tween.Forget();
        _landed = false;
    }

    bool OnFrame(double timestamp)
    {
        // A torn-down host is gone; its clock counts for nothing.
        if (!_host.Live) Forget();
        if (!_tween.Running) { _registered = false; return false; }
        // Frame timestamps are in seconds; FrameClock.Ms puts them on the same millisecond clock
        // as _start.
        _landed = !_tween.Sample(FrameClock.Ms(timestamp), _easing);
        Frames++;
        // One relayout per eased frame.
        _host.RelayoutParent();
        // The relayout may have ended or restarted the flight.
        _registered = _tween.Running;
        return _registered;
    }
}

/// <summary>The host contract the transition needs.</summary>
public interface ILayoutTransitionHost
{
    /// <summary>Whether the transition's stage is still on screen: a torn-down host must not
    /// keep frame clocks or re-tweened sizes alive.</summary>
    bool Live { get; }
    /// <summary>The current frame time in milliseconds.</summary>
    long FrameMilliseconds { get; }
    /// <summary>The current layout pass - repeated-measure coalescing keys on it.</summary>
    long LayoutPass { get; }
    /// <summary>A size snapped to the whole pixels it spans at the current scale.</summary>
    float GridFit(float v);
    /// <summary>Lays out the parent again with the re-measured extent.</summary>
    void RelayoutParent();
    /// <summary>Asks the clock host to call <paramref name="frame"/> per frame until it returns
    /// false.</summary>
    void RegisterFrame(Func<double, bool> frame);
}
