/*
 * Easing curves, each a Tween whose GetPos maps a progress time, 0 at the start and 1 at the end,
 * to an eased position. Most classes take a TweenType in their constructor and choose a formula on
 * every call. In uses the base curve, Out mirrors it, and InOut joins a scaled In half to a scaled
 * Out half at 0.5. A type that a class does not handle throws. TweenCubicBezier instead solves a
 * cubic Bézier for the parameter whose x equals the time and returns that parameter's y.
 */
using System;

namespace QuameRio {
    /// <summary>
    /// A curve with fixed end points (0,0) and (1,1) and control points (x1,y1) and (x2,y2).
    /// </summary>
    internal sealed class TweenCubicBezier : Tween
    {
        private readonly double _x1;
        private readonly double _y1;
        private readonly double _x2;
        private readonly double _y2;

        internal TweenCubicBezier(double x1, double y1, double x2, double y2)
        {
            _x1 = x1;
            _y1 = y1;
            _x2 = x2;
            _y2 = y2;
        }

        public override double GetPos(double time)
        {
            // NaN and infinities are returned as given, and times outside 0..1 are clamped, so the
            // solver only sees x strictly between 0 and 1.
            if (!double.IsFinite(time))
                return time;
            if (time <= 0.0)
                return 0.0;
            if (time >= 1.0)
                return 1.0;

            var parameter = SolveParameter(time);
            return Bezier(parameter, _y1, _y2);
        }

        /// <summary>
        /// Finds t where Bezier(t, x1, x2) equals x within 1e-8. It uses Newton steps kept inside a
        /// bracket [low, high], then falls back to bisection. The bracket update assumes x rises
        /// with t. For example, with x1 = 0 and x2 = 1 the curve gives x(0.5) = 0.5, so x = 0.5
        /// returns t = 0.5 on the first check.
        /// </summary>
        private double SolveParameter(double x)
        {
            const int newtonIterations = 8;
            const int bisectionIterations = 32;
            const double epsilon = 1.0e-8;

            var low = 0.0;
            var high = 1.0;
            var parameter = x;

            for (var i = 0; i < newtonIterations; i++)
            {
                var error = Bezier(parameter, _x1, _x2) - x;
                if (Math.Abs(error) <= epsilon)
                    return parameter;
                if (error < 0.0)
                    low = parameter;
                else
                    high = parameter;

                var derivative = BezierDerivative(parameter, _x1, _x2);
                // A near-flat derivative yields NaN. Because NaN fails both comparisons on the
                // next line, the midpoint of the bracket is used instead.
                var candidate = Math.Abs(derivative) > epsilon ? parameter - (error / derivative) : double.NaN;
                parameter = candidate > low && candidate < high ? candidate : (low + high) * 0.5;
            }

            // If eight Newton steps do not converge, each of up to 32 passes halves the bracket.
            // The last parameter is returned even if the error is still above epsilon.
            for (var i = 0; i < bisectionIterations; i++)
            {
                var error = Bezier(parameter, _x1, _x2) - x;
                if (Math.Abs(error) <= epsilon)
                    return parameter;

                if (error < 0.0)
                    low = parameter;
                else
                    high = parameter;

                parameter = (low + high) * 0.5;
            }

            return parameter;
        }

        /// <summary>
        /// One coordinate of the curve. The start term is dropped because P0 is 0, and the end term
        /// is t³ because P3 is 1. For example, t = 0.5, p1 = 0, p2 = 1 gives 0.375 + 0.125 = 0.5.
        /// </summary>
        private static double Bezier(double t, double p1, double p2)
        {
            var inverse = 1.0 - t;
            return (3.0 * inverse * inverse * t * p1)
                 + (3.0 * inverse * t * t * p2)
                 + (t * t * t);
        }

        /// <summary>
        /// The derivative of Bezier with respect to t, used only as the Newton slope.
        /// </summary>
        private static double BezierDerivative(double t, double p1, double p2)
        {
            var inverse = 1.0 - t;
            return (3.0 * inverse * inverse * p1)
                 + (6.0 * inverse * t * (p2 - p1))
                 + (3.0 * t * t * (1.0 - p2));
        }
    }

    public class TweenLinear : Tween {
        /// <summary>
        /// The time is returned unchanged and is not clamped.
        /// </summary>
        public override double GetPos(double time) {
            return time;
        }
    }

    public class TweenQuadratic : Tween {
        public override double GetPos(double time) {
            switch (_type) {
                case TweenType.In:
                    return time * time;
                case TweenType.Out:
                    // Out mirrors In: at time 0.5 it gives -0.5 × -1.5 = 0.75, while In gives
                    // 0.25.
                    return -time * (time - 2);
                // At time 0.75, time becomes -0.25, so the result is -0.0625 × 2 + 1 = 0.875. Both
                // halves meet at 0.5 with value 0.5.
                case TweenType.InOut:
                    if (time < 0.5)
                        return time * time * 2;
                    time--;
                    return -time * time * 2 + 1;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenQuadratic(TweenType t) {
            _type = t;
        }
    }

    public class TweenCubic : Tween
    {
        public override double GetPos(double time) {
            switch (_type)
            {
                case TweenType.In:
                    return time * time * time;
                case TweenType.Out:
                    time--;
                    return time * time * time + 1;
                // The second half maps time into -1..0. For example, 0.75 becomes -0.5, which
                // cubes to -0.125, halves to -0.0625 and gives 0.9375 after adding 1.
                case TweenType.InOut:
                    if (time < 0.5) {
                        time *= 2;
                        return time * time * time / 2;
                    }
                    time--;
                    time *= 2;
                    return time * time * time / 2 + 1;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenCubic(TweenType t) {
            _type = t;
        }
    }

    public class TweenQuartic : Tween {
        public override double GetPos(double time) {
            switch (_type) {
                case TweenType.In:
                    return time * time * time * time;
                case TweenType.Out:
                    time--;
                    // The fourth power of the shifted time is never negative, so it is subtracted
                    // from 1. At time 0 this yields 1 - 1 = 0.
                    return 1 - time * time * time * time;
                case TweenType.InOut:
                    if (time < 0.5) {
                        time *= 2;
                        return time * time * time * time / 2;
                    }
                    time--;
                    time *= 2;
                    return -(time * time * time * time / 2) + 1;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenQuartic(TweenType t) {
            _type = t;
        }
    }

    public class TweenQuintic : Tween {
        public override double GetPos(double time) {
            switch (_type) {
                case TweenType.In:
                    return time * time * time * time * time;
                case TweenType.Out:
                    time--;
                    // The odd power keeps the sign, so adding 1 works directly. At time 0 the
                    // result is -1 + 1 = 0.
                    return time * time * time * time * time + 1;
                case TweenType.InOut:
                    if (time < 0.5) {
                        time *= 2;
                        return time * time * time * time * time / 2;
                    }
                    time--;
                    time *= 2;
                    return time * time * time * time * time / 2 + 1;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenQuintic(TweenType t) {
            _type = t;
        }
    }

    public class TweenSinusoidal : Tween {
        public override double GetPos(double time) {
            switch (_type) {
                case TweenType.In:
                    return 1 - Math.Cos(time * Math.PI / 2);
                case TweenType.Out:
                    return Math.Sin(time * Math.PI / 2);
                case TweenType.InOut:
                    // At 0.5, cos(π/2) is 0, giving exactly 0.5. At times 0 and 1 the result is 0
                    // and 1.
                    return .5 - Math.Cos(time * Math.PI) / 2;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenSinusoidal(TweenType t) {
            _type = t;
        }
    }

    public class TweenExponential : Tween {
        public override double GetPos(double time) {
            switch (_type) {
                case TweenType.In:
                    // Zero needs its own case because the formula alone gives 2^-10, about 0.001,
                    // not 0. Out handles 1 the same way.
                    if (time != 0) return Math.Pow(2, 10 * (time - 1));
                    return 0;
                case TweenType.Out:
                    if (time != 1) return -Math.Pow(2, -10 * time) + 1;
                    return 1;
                case TweenType.InOut:
                    // InOut keeps the same endpoint cases. Its halves meet at 0.5 with value 2^0 /
                    // 2 = 0.5.
                    if (time == 1) return 1;
                    if (time == 0) return 0;
                    if (time < 0.5) {
                        time *= 2;
                        time--;
                        return Math.Pow(2, 10 * time) / 2;
                    }
                    time *= 2;
                    time--;
                    return -Math.Pow(2, -10 * time) / 2 + 1;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenExponential(TweenType t) {
            _type = t;
        }
    }

    public class TweenCircular : Tween {
        public override double GetPos(double time) {
            switch (_type) {
                case TweenType.In:
                    // For times outside -1..1 the square-root argument is negative, so Math.Sqrt
                    // returns NaN.
                    return 1 - Math.Sqrt(1 - time * time);
                case TweenType.Out:
                    time--;
                    return Math.Sqrt(1 - time * time);
                case TweenType.InOut:
                    // At time 0.25, time becomes 0.5 and the result is 0.5 - sqrt(0.75) / 2 ≈
                    // 0.067.
                    if (time < 0.5) {
                        time *= 2;
                        return 0.5 - Math.Sqrt(1 - time * time) / 2;
                    }
                    time--;
                    time *= 2;
                    return 0.5 + Math.Sqrt(1 - time * time) / 2;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenCircular(TweenType t) {
            _type = t;
        }
    }

    public class TweenBack : Tween {
        public override double GetPos(double time) {
            switch (_type) {
                case TweenType.In:
                    // In goes below 0 early on: at 0.5 it gives 0.25 × (1.35079 - 1.70158) ≈
                    // -0.088. Out mirrors this and rises above 1, reaching about 1.088 at 0.5.
                    return time * time * (2.70158 * time - 1.70158);
                case TweenType.Out:
                    time--;
                    return time * time * (2.70158 * time + 1.70158) + 1;
                case TweenType.InOut:
                    if (time < 0.5) {
                        time *= 2;
                        return time * time * (2.70158 * time - 1.70158) / 2;
                    }
                    time--;
                    time *= 2;
                    return (time * time * (2.70158 * time + 1.70158) + 2) / 2;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenBack(TweenType t) {
            _type = t;
        }
    }

    public class TweenBackEase : Tween {
        public override double GetPos(double time) {
            // Only In and Out are handled, so InOut throws. In is made of two halves that meet at
            // 0.5 with value 0.5. Out maps 0 to 0 and 1 to 1: at 0, time becomes -2 and (4 × -0.5
            // + 2) / 2 = 0.
            switch (_type) {
                case TweenType.In:
                    if (time < 0.5) {
                        time *= 2;
                        return time * time * (1.5 * time - 0.5) / 2;
                    }
                    time--;
                    time *= 2;
                    return (time * time * time + 2) / 2;
                case TweenType.Out:
                    time--;
                    time *= 2;
                    return (time * time * (0.5 * time + 0.5) + 2) / 2;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenBackEase(TweenType t) {
            _type = t;
        }
    }

    public class TweenElastic : Tween
    {
        public override double GetPos(double time) {
            // InOut is not handled and throws. Out multiplies an oscillation by 2^(-10·time), so
            // the swing around 1 shrinks as time grows. In mirrors this with a factor that grows
            // toward the end.
            switch (_type) {
                case TweenType.In:
                    time--;
                    return Math.Sin((time - 0.075) * 20.943951023931955) *
                           -Math.Pow(2, 10 * time);
                case TweenType.Out:
                    return Math.Sin((time - 0.075) * 20.943951023931955) *
                           Math.Pow(2, -10 * time) + 1;
                default:
                    throw new Exception("what type of tween is this: " + _type);
            }
        }

        private TweenType _type;

        public TweenElastic(TweenType t) {
            _type = t;
        }
    }
}
