using System;
using System.Collections.Generic;

namespace Zendazo.Api
{
    /// <summary>
    /// Turns a wheel-style request — "scroll N px in direction D over T ms" — into the list
    /// of per-frame wheel deltas. The burst is bounded at 500 frames (~8 s), and steps
    /// under 8 px are merged so each step still moves something.
    /// </summary>
    public static class GesturePlan
    {
        /// <summary>
        /// Frame length of about 60 Hz; with KMaxSteps this gives MaxDurationMs = 16.7 × 500 = 8350
        /// ms.
        /// </summary>
        private const double KFrameMs = 16.7;
        private const double KMinStepPx = 8.0;
        public const int KMaxSteps = 500;
        /// <summary>
        /// Exposed for callers to bound distance; Fling itself does not clamp distancePx.
        /// </summary>
        public const double KMaxDistancePx = 100_000;
        public static double MaxDurationMs => KFrameMs * KMaxSteps;

        /// <summary>
        /// Per-frame wheel deltas for a bounded fling, or null for an unknown direction. An
        /// empty list means the request moves nothing.
        /// </summary>
        public static IReadOnlyList<(float DeltaX, float DeltaY)> Fling(string direction, double distancePx, double durationMs)
        {
            float sx, sy;
            switch (direction)
            {
                // Wheel deltas are the negative of the direction: "down" gives negative Y, "left"
                // gives positive X.
                case "down": sx = 0f; sy = -1f; break;
                case "up": sx = 0f; sy = 1f; break;
                case "right": sx = -1f; sy = 0f; break;
                case "left": sx = 1f; sy = 0f; break;
                default: return null;
            }
            // Written as !(x > 0) so NaN, zero and negatives all fail together.
            if (double.IsNaN(distancePx) || double.IsInfinity(distancePx) || !(distancePx > 0) ||
                double.IsNaN(durationMs) || double.IsInfinity(durationMs) || !(durationMs > 0))
            {
                return Array.Empty<(float, float)>();
            }

            // Durations under one frame are raised to one frame, so a short request still yields a
            // step.
            durationMs = Math.Max(KFrameMs, durationMs);
            // Example: 100 ms / 16.7 rounds to 6 steps.
            var steps = (int)Math.Round(durationMs / KFrameMs);
            steps = Math.Max(1, steps);
            steps = Math.Min(steps, KMaxSteps);
            // steps >= 1 keeps the decrement from running to zero or negative.
            while (steps > 1 && distancePx / steps < KMinStepPx)
            {
                steps--;
            }

            // Every frame carries the same delta; the float cast may leave the frame sum slightly
            // off distancePx.
            var per = (float)(distancePx / steps);
            var frames = new List<(float, float)>(steps);
            for (var i = 0; i < steps; i++)
            {
                frames.Add((sx * per, sy * per));
            }
            return frames;
        }
    }
}
