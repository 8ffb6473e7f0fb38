using System;

namespace QuameRio;

/// <summary>
/// Animation time in whole milliseconds. Milliseconds keep the arithmetic integral, so two
/// animations opened a frame apart agree afterwards instead of diverging by float error.
/// </summary>
public static class FrameClock
{
    /// <summary>A time in seconds as whole milliseconds.</summary>
    public static long Ms(double seconds) => (long)Math.Round(seconds * 1000);
}
