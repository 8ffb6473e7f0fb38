/*
 * Gives fling physics: newPhysics builds a BouncingPhysics from the current position, velocity and
 * active min/max bounds. Inside the bounds the speed decays as Drag raised to the elapsed time. If
 * the projected stop point lies past a bound, the motion switches to a spring at the moment it
 * reaches that bound, starting with the capped arrival speed. A start already outside the bounds
 * uses the spring from the first instant. carriedMomentum turns an existing velocity into added
 * velocity by a power curve.
 */
using System;

namespace QuameRio;

/// <summary>
/// The iOS scroller (Flutter's bouncing scroll simulation): a fling slows down by friction and,
/// reaching an end, hands its speed to a spring that bounces back; repeated flings carry
/// momentum. Its touch thresholds are this rebuild's choice, as for the Android scroller.
/// </summary>
public class Flickable2IOS : Flickable2FlutterBase
{
    const double Drag = 0.135;
    const double MaxSpringTransferVelocity = 5000.0;

    public Flickable2IOS(Engine e, Widget w)
        : base(e, w)
    {
    }

    protected override double GetStopActionThreshold() => 18.0;

    protected override double GetUserActionThresholdTouch() => KFastFlingMinVelocity;

    protected override double carriedMomentum(double existingVelocity)
    {
        // The sign is kept and the magnitude capped at 40000; e.g. 1000 gives about
        // 0.000816·796000 ≈ 650.
        return Math.Sign(existingVelocity) * Math.Min(0.000816 * Math.Pow(Math.Abs(existingVelocity), 1.967), 40000.0);
    }

    /// <summary>Friction until an end is passed, then the spring back to that end.</summary>
    protected class BouncingPhysics : FlutterPhysics
    {
        readonly double _position, _velocity, _draglog;
        readonly double _springtime;
        readonly SpringPhysics _spring;

        public BouncingPhysics(double position, double velocity, double min, double max)
        {
            _position = position;
            // The 0.91 damping applies only to the friction path; the out-of-bounds springs get
            // the unscaled velocity.
            _velocity = velocity * 0.91;
            // ln(0.135) ≈ −2.0, a negative value, so −_velocity/_draglog has the sign of the
            // velocity and is the total distance friction travels: 910 units per time gives about
            // 454.
            _draglog = Math.Log(Drag);
            // PositiveInfinity keeps t > _springtime false, so pure friction runs when no bound is
            // crossed.
            _springtime = double.PositiveInfinity;
            if (position < min) {
                _spring = new SpringPhysics(position, min, velocity);
                // NegativeInfinity makes every t use the spring, and Compute then offsets the
                // spring time by 0.
                _springtime = double.NegativeInfinity;
            } else if (position > max) {
                _spring = new SpringPhysics(position, max, velocity);
                _springtime = double.NegativeInfinity;
            } else {
                var finalx = _position - _velocity / _draglog;
                if (velocity > 0 && finalx > max) {
                    // TimeAtX solves FrictionX(t) = max; the spring starts there at rest position
                    // max, with the speed friction has at that time.
                    _springtime = TimeAtX(max);
                    _spring = new SpringPhysics(max, max, Math.Min(FrictionDx(_springtime), MaxSpringTransferVelocity));
                } else if (velocity < 0 && finalx < min) {
                    _springtime = TimeAtX(min);
                    _spring = new SpringPhysics(min, min, Math.Max(FrictionDx(_springtime), -MaxSpringTransferVelocity));
                }
            }
        }

        /// <summary>
        /// Integral of FrictionDx from 0, so FrictionX(0) is the start position and the limit for
        /// large t is the stop point.
        /// </summary>
        double FrictionX(double t) => _position + _velocity * Math.Pow(Drag, t) / _draglog - _velocity / _draglog;

        double FrictionDx(double t) => _velocity * Math.Pow(Drag, t);

        double TimeAtX(double x) => Math.Log(_draglog * (x - _position) / _velocity + 1.0) / _draglog;

        public override void Compute(double t, out double x, out double dx)
        {
            // After the switch the spring runs on its own clock, starting at zero at the switch
            // time.
            if (_spring != null && t > _springtime) {
                var offset = double.IsInfinity(_springtime) ? 0 : _springtime;
                _spring.Compute(t - offset, out x, out dx);
                return;
            }
            x = FrictionX(t);
            dx = FrictionDx(t);
        }

        public override bool IsDone(double t)
        {
            if (_spring != null && t > _springtime)
                return _spring.IsDone(t - (double.IsInfinity(_springtime) ? 0 : _springtime));
            // Friction is finished when the speed drops below KTolerance.
            return Math.Abs(FrictionDx(t)) < KTolerance;
        }
    }

    protected override FlutterPhysics newPhysics(double p, double v)
    {
        return new BouncingPhysics(p, v, _minpos.GetActive(_scrollMode), _maxpos.GetActive(_scrollMode));
    }
}
