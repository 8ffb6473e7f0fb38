/*
 * Drives flick scrolling after release with closed-form simulations that map elapsed time to a
 * position and a velocity. Each frame, ProcessFramePhysics either stops the motion or starts a
 * subclass-chosen simulation from the sampled velocity. It then reads the position at the frame
 * time and drops the simulation once it reports done. Shifts and range changes during a run are
 * folded in through an accumulated offset and restarts, and a new movement discards the run.
 */
using System;
using Base;

namespace QuameRio;

public abstract class Flickable2FlutterBase : Flickable2
{
    protected const double KTolerance = 0.1;
    protected const double KMinVelocity = 1.0;

    /// <summary>
    /// Speed above which a fling counts as fast; subclasses can change it through
    /// GetFastFlingMinVelocity.
    /// </summary>
    protected const double KFastFlingMinVelocity = 50.0;

    protected virtual double GetFastFlingMinVelocity()
    {
        return KFastFlingMinVelocity;
    }

    protected abstract class FlutterPhysics
    {
        public abstract void Compute(double t, out double x, out double dx);
        public abstract bool IsDone(double t);
    }

    /// <summary>
    /// Stays still with zero velocity and reports done at once, so a frame that uses it stops
    /// immediately at the given position.
    /// </summary>
    protected class InertPhysics : FlutterPhysics
    {
        private double _position;

        public InertPhysics(double position)
        {
            _position = position;
        }

        public override void Compute(double t, out double x, out double dx)
        {
            x = _position;
            dx = 0;
        }

        public override bool IsDone(double t)
        {
            return true;
        }
    }

    /// <summary>
    /// An overdamped spring (mass 0.5, stiffness 100, damping ratio 1.1) pulling the position
    /// from p at velocity v to end.
    /// </summary>
    protected class SpringPhysics : FlutterPhysics
    {
        const double Mass = 0.5, Stiffness = 100.0, Ratio = 1.1;
        readonly double _end, _r1, _r2, _c1, _c2;

        public SpringPhysics(double position, double end, double velocity)
        {
            _end = end;
            // With these constants, damping is about 15.56 and cmk is about 42, which is positive.
            // This gives two real negative roots near -22.04 and -9.08, so the motion decays
            // without oscillating.
            var damping = Ratio * 2.0 * Math.Sqrt(Mass * Stiffness);
            var cmk = damping * damping - 4 * Mass * Stiffness;
            _r1 = (-damping - Math.Sqrt(cmk)) / (2.0 * Mass);
            _r2 = (-damping + Math.Sqrt(cmk)) / (2.0 * Mass);
            var distance = position - end;
            // These coefficients make x(0) equal position and dx(0) equal velocity: c1 + c2 is the
            // start distance, and c1*r1 + c2*r2 works out to velocity.
            _c2 = (velocity - _r1 * distance) / (_r2 - _r1);
            _c1 = distance - _c2;
        }

        public override void Compute(double t, out double x, out double dx)
        {
            x = _end + _c1 * Math.Exp(_r1 * t) + _c2 * Math.Exp(_r2 * t);
            dx = _c1 * _r1 * Math.Exp(_r1 * t) + _c2 * _r2 * Math.Exp(_r2 * t);
        }

        public override bool IsDone(double t)
        {
            Compute(t, out var x, out var dx);
            return Math.Abs(x - _end) < KTolerance && Math.Abs(dx) < KTolerance;
        }
    }

    protected abstract FlutterPhysics newPhysics(double p, double v);

    protected FlutterPhysics _physics;

    protected double _carriedVelocity;

    protected double _physicsSimulationStartTime;

    /// <summary>
    /// Offset added to simulated positions; OnShifted accumulates it, and the next rebuild folds it
    /// in.
    /// </summary>
    protected double _physicsShift;

    public Flickable2FlutterBase(Engine e, Widget w)
        : base(e, w)
    {
        _physics = null;
        _carriedVelocity = 0;
    }

    protected override double GetDragStartDistanceMotionThreshold()
    {
        return 0;
    }

    protected virtual double carriedMomentum(double existingVelocity)
    {
        return 0;
    }

    /// <summary>
    /// Samples the simulation at the previous loop time, with elapsed time clamped to zero or more.
    /// It restarts from that position plus the pending shift, keeping the same velocity, and then
    /// zeroes the shift because the shift is now part of the start position.
    /// </summary>
    protected virtual void rebuildPhysics(ref FlutterPhysics physics, ref double startTime)
    {
        double currentPhysicsTime = Math.Max(0, _animationLoopPrevTime - startTime);

        double newP;
        double newV;
        physics.Compute(currentPhysicsTime, out newP, out newV);

        WriteDebug("{0:X} Flutter create new physics p {1:0.00} v {2:0.00}", GetHashCode(), newP, newV);

        startTime = _animationLoopPrevTime;
        physics = newPhysics(newP + _physicsShift, newV);
        _physicsShift = 0;
    }

    protected override void OnShifted(double dp)
    {
        // Shifts that arrive while no simulation is running are not kept.
        if (_physics != null)
            _physicsShift += dp;
    }

    protected override void NotifyEvent(Event ev, UserInputType uit)
    {
        switch (ev)
        {
            case Event.RangeChanged:
                if (state == State.Physics && _physics != null)
                {
                    rebuildPhysics(ref _physics, ref _physicsSimulationStartTime);
                }
                break;
            // A new movement abandons any simulation. Wheel input leaves the carried velocity
            // unchanged; other input replaces it with carriedMomentum of the sampled velocity,
            // which is zero unless overridden.
            case Event.MovementStart:
                _physics = null;
                _physicsShift = 0;
                if (uit != UserInputType.MouseWheel)
                {
                    _carriedVelocity = carriedMomentum(_velocitySampleQueue.GetVelocity());
                    WriteDebug("{0:X} Flutter carriedVelocity {1:0.00}", GetHashCode(), _carriedVelocity);
                }
                break;
        }
    }

    protected double WidgetSize()
    {
        double s = 0;
        if (_scrollMode == ScrollMode.Horizontal)
            s = _widget.Size.Width;
        else if (_scrollMode == ScrollMode.Vertical)
            s = _widget.Size.Height;
        return s;
    }

    /// <summary>
    /// Reports zero when no simulation exists or when it is already done at the current frame time.
    /// </summary>
    public override double GetCurrentVelocity()
    {
        if (_physics == null)
            return 0;
        double currentPhysicsTime = _e.DeviceTarget.FrameTimestamp - _physicsSimulationStartTime;
        if (_physics.IsDone(currentPhysicsTime))
            return 0;
        double newP;
        double newV;
        _physics.Compute(currentPhysicsTime, out newP, out newV);
        return newV;
    }

    protected override double ProcessFramePhysics(double dt, double p0)
    {
        double p = p0;
        double v;
        double frameTimestamp = _e.DeviceTarget.FrameTimestamp;
        if (_physics == null)
        {
            v = _velocitySampleQueue.GetVelocity();
            // Raises small nonzero speeds to KMinVelocity and keeps their sign, so 0.3 becomes 1.0
            // and -0.3 becomes -1.0. A velocity of exactly 0 stays 0, because Math.Sign(0) is 0.
            v = Math.Sign(v) * Math.Max(Math.Abs(v), KMinVelocity);

            var fastFlingCondition = Math.Abs(v) > GetFastFlingMinVelocity();
            // When p lies outside the active range, a simulation starts at any speed.
            var edgeBounceCondition = p < _minpos.GetActive(_scrollMode) || p > _maxpos.GetActive(_scrollMode);

            if (!fastFlingCondition && !edgeBounceCondition)
            {
                state = State.Stopped;
                WriteDebug("{0:X} Stopped, speed not enough for a fling {1:0.00}", GetHashCode(), v);
            }
            else
            {
                if (fastFlingCondition)
                    FireFastFling(v);

                _physicsSimulationStartTime = frameTimestamp;
                _physics = newPhysics(p0, v);
                _physicsShift = 0;
            }
        }
        if (_physics != null)
        {
            double currentPhysicsTime = frameTimestamp - _physicsSimulationStartTime;
            _physics.Compute(currentPhysicsTime, out p, out v);
            // Added after Compute, so shifts made since the last rebuild move the reported
            // position.
            p += _physicsShift;
            if (_physics.IsDone(currentPhysicsTime))
            {
                WriteDebug("{0:X} Stopped, physics movement completed", GetHashCode());
                state = State.Stopped;
                OnPhysicsMovementIsStopped();
                _physics = null;
            }
        }
        return p;
    }
}
