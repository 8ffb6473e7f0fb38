using System;
using System.Globalization;

namespace QuameRio
{
    /// <summary>
    /// An easing curve: maps normalized time (0..1) to progress. The curves are in Tweens.cs;
    /// <see cref="Get"/> picks one by name, as the easing properties of transitions and keyframes name
    /// them: "linear", "&lt;curve&gt;_in", "&lt;curve&gt;_out", "&lt;curve&gt;_in_out" (curves quadratic, cubic,
    /// quartic, quintic, sinusoidal, exponential, circular, back, back_ease, elastic) or
    /// "cubic_bezier(x1,y1,x2,y2)".
    /// </summary>
    public abstract class Tween
    {
        public enum TweenType
        {
            In,
            Out,
            InOut,
        }

        public abstract double GetPos(double time);

        /// <summary>Throws ArgumentException for a name that is unknown or malformed.</summary>
        public static Tween Get(string name)
        {
            if (name == null)
                throw new ArgumentException("no easing name");
            var n = name.Trim().ToLowerInvariant();
            if (n == "linear")
                return new TweenLinear();
            if (n.StartsWith("cubic_bezier(") && n.EndsWith(")"))
                return CubicBezier(n.Substring("cubic_bezier(".Length, n.Length - "cubic_bezier(".Length - 1), name);

            TweenType type;
            string curve;
            if (n.EndsWith("_in_out")) { type = TweenType.InOut; curve = n.Substring(0, n.Length - "_in_out".Length); }
            else if (n.EndsWith("_out")) { type = TweenType.Out; curve = n.Substring(0, n.Length - "_out".Length); }
            else if (n.EndsWith("_in")) { type = TweenType.In; curve = n.Substring(0, n.Length - "_in".Length); }
            else throw new ArgumentException("unknown easing: " + name);

            switch (curve)
            {
                case "quadratic": return new TweenQuadratic(type);
                case "cubic": return new TweenCubic(type);
                case "quartic": return new TweenQuartic(type);
                case "quintic": return new TweenQuintic(type);
                case "sinusoidal": return new TweenSinusoidal(type);
                case "exponential": return new TweenExponential(type);
                case "circular": return new TweenCircular(type);
                case "back": return new TweenBack(type);
                case "back_ease": return new TweenBackEase(type);
                // The elastic curve has no in-out form.
                case "elastic" when type != TweenType.InOut: return new TweenElastic(type);
                default: throw new ArgumentException("unknown easing: " + name);
            }
        }

        static Tween CubicBezier(string args, string name)
        {
            var parts = args.Split(',');
            if (parts.Length != 4)
                throw new ArgumentException("cubic_bezier takes four numbers: " + name);
            var v = new double[4];
            for (int i = 0; i < 4; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]) || !double.IsFinite(v[i]))
                    throw new ArgumentException("malformed cubic_bezier: " + name);
            }
            // The x of each control point must stay in [0,1] for time to map to a single value.
            if (v[0] < 0 || v[0] > 1 || v[2] < 0 || v[2] > 1)
                throw new ArgumentException("cubic_bezier x outside [0,1]: " + name);
            return new TweenCubicBezier(v[0], v[1], v[2], v[3]);
        }
    }
}
