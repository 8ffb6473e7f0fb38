using System;

namespace QuameRio;

/// <summary>
/// The Android scroller: a fling slows down along Android's scroller curve (Flutter's clamping
/// scroll simulation) and stops at the ends; content dragged past an end springs back. Windows
/// uses it too. Its touch thresholds are this rebuild's choice: Flutter's touch slop and minimum
/// fling velocity.
/// </summary>
public class Flickable2Android : Flickable2FlutterBase
{
    const double Friction = 0.015;
    static readonly double DecelerationRate = Math.Log(0.78) / Math.Log(0.9);
    const double InitialVelocityPenetration = 3.065;

    /// <summary>
    /// windows: the Windows flavour, which scrolls the same way.
    /// </summary>
    public Flickable2Android(Engine e, Widget w, bool windows = false)
        : base(e, w)
    {
    }

    protected override double GetStopActionThreshold() => 18.0;

    protected override double GetUserActionThresholdTouch() => KFastFlingMinVelocity;

    /// <summary>
    /// Android's scroller curve from p at velocity v (units per second), held within the range.
    /// </summary>
    protected class ClampingPhysics : FlutterPhysics
    {
        readonly double _position, _velocity, _duration, _distance, _min, _max;

        public ClampingPhysics(double position, double velocity, double min, double max)
        {
            _position = position;
            _velocity = velocity;
            _min = min;
            _max = max;
            var scaledFriction = Friction * (0.84 * 61774.04968);
            var deceleration = Math.Log(0.35 * Math.Abs(velocity) / scaledFriction);
            _duration = Math.Exp(deceleration / (DecelerationRate - 1.0));
            _distance = Math.Abs(velocity * _duration / InitialVelocityPenetration);
        }

        public override void Compute(double time, out double x, out double dx)
        {
            var t = Math.Clamp(time / _duration, 0.0, 1.0);
            x = _position + _distance * ((1.2 * t * t * t) - (3.27 * t * t) + (InitialVelocityPenetration * t)) * Math.Sign(_velocity);
            dx = _distance * ((3.6 * t * t) - (6.54 * t) + InitialVelocityPenetration) * Math.Sign(_velocity) / _duration;
            if (x < _min || x > _max) {
                x = Math.Clamp(x, _min, _max);
                dx = 0;
            }
        }

        public override bool IsDone(double time)
        {
            if (time >= _duration)
                return true;
            Compute(time, out var x, out _);
            return x <= _min && _velocity < 0 || x >= _max && _velocity > 0;
        }
    }

    protected override FlutterPhysics newPhysics(double p, double v)
    {
        var min = _minpos.GetActive(_scrollMode);
        var max = _maxpos.GetActive(_scrollMode);
        if (p < min)
            return new SpringPhysics(p, min, v);
        if (p > max)
            return new SpringPhysics(p, max, v);
        if (Math.Abs(v) < KTolerance)
            return new InertPhysics(p);
        return new ClampingPhysics(p, v, min, max);
    }
}
