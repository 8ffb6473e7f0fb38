namespace Zalsabex.Broker.Music;
using System;

public static class RandomExtensions
{
    /// <summary>
    /// Returns a random int biased towards the front of <c>[0, max)</c>: one uniform
    /// draw u gives <c>floor(u²·max)</c>, so lower indices are more likely than higher
    /// ones. At max = 0 returns 0.
    /// </summary>
    public static int NextLeanTowardsFront(this Random r, int max)
    {
        // Negative max is not caught here and gives a result of zero or below.
        if (max == 0) return 0;
        double uniform = r.NextDouble();
        // Worked example: u = 0.5 with max = 10 gives floor(2.5) = 2. NextDouble is below 1, so
        // the result stays below max.
        return (Int32)Math.Floor(uniform * uniform * max);
    }
} // class RandomExtensions
