/*
 * Exposes double-based math functions that forward directly to System.Math, plus random-number
 * helpers. Only the two unseeded random methods share state, through the single _random field, so
 * their values come from one sequence per MathLibrary instance. constmethod_new_random instead
 * builds a separate generator from a caller-given seed and hands it back wrapped in MathRandom,
 * leaving _random untouched.
 */
using System;
using Zendazo;

namespace Zendazo.Lib
{
    public class MathLibrary
    {
        /// <summary>
        /// Created once per instance and shared by constmethod_random and constmethod_random_range,
        /// so calls to either advance the same sequence.
        /// </summary>
        private Random _random = new Random();

        public double constmethod_log(double d)
        {
            return Math.Log(d);
        }

        public double constmethod_pow(double d, double e)
        {
            return Math.Pow(d, e);
        }

        public double constmethod_log10(double d)
        {
            return Math.Log10(d);
        }

        public double constmethod_exp(double d)
        {
            return Math.Exp(d);
        }

        public double constmethod_logn(double d, double n)
        {
            // Logarithm of d in base n, e.g. logn(8, 2) gives 3.
            return Math.Log(d, n);
        }

        public double constmethod_floor(double d)
        {
            return Math.Floor(d);
        }

        public double constmethod_ceil(double d)
        {
            return Math.Ceiling(d);
        }

        public double constmethod_round(double d)
        {
            // Math.Round without a mode rounds midpoints to the nearest even number, so 2.5 gives
            // 2 and 3.5 gives 4.
            return Math.Round(d);
        }

        public double constmethod_sqrt(double d)
        {
            return Math.Sqrt(d);
        }

        public double constmethod_abs(double d)
        {
            return Math.Abs(d);
        }

        public double constmethod_max(double a, double b)
        {
            return Math.Max(a, b);
        }

        public double constmethod_min(double a, double b)
        {
            return Math.Min(a, b);
        }

        public double constmethod_clamp(double val, double min, double max)
        {
            // Math.Clamp throws ArgumentException when min is greater than max.
            return Math.Clamp(val, min, max);
        }

        public double constmethod_random()
        {
            return this._random.NextDouble();
        }

        public int constmethod_random_range(int i)
        {
            // Result lies in 0 to i-1; i of 0 returns 0 and a negative i throws
            // ArgumentOutOfRangeException.
            return this._random.Next(0, i);
        }

        public MathRandom constmethod_new_random(int seed)
        {
            // The same seed always gives a generator with the same sequence, independent of the
            // shared _random.
            return new MathRandom(new Random(seed));
        }

        public double property_pi
        {
            get
            {
                return System.Double.Pi;
            }
        }

        public double constmethod_sin(double d)
        {
            return Math.Sin(d);
        }

        public double constmethod_cos(double d)
        {
            return Math.Cos(d);
        }

        public double constmethod_tan(double d)
        {
            return Math.Tan(d);
        }

        public double constmethod_asin(double d)
        {
            return Math.Asin(d);
        }

        public double constmethod_acos(double d)
        {
            return Math.Acos(d);
        }

        public double constmethod_atan(double d)
        {
            return Math.Atan(d);
        }
    }
}
