/*
 * Helpers for percent change, for parsing digit runs into a list, and for building frame offsets
 * from track lengths.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Metadata;

public static class Utils
{
    public static double PercentDifference(double oldval, double newval)
    {
        // The change is relative to oldval: going from 200 to 150 gives 25, and an oldval of 0
        // gives infinity or NaN.
        return (Math.Abs(newval - oldval) / oldval) * 100.0;
    }

    public static IList<int> ParseToc(string s)
    {
        List<int> res = new();

        int v = 0;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];

            if (c >= '0' && c <= '9')
            {
                v = (10 * v) + (c - '0');
            }
            else
            {
                // Any non-digit ends a number, and zero values are dropped, so '1 0 150' gives [1,
                // 150].
                if (v != 0)
                {
                    res.Add(v);
                    v = 0;
                }
            }
        }

        if (v != 0)
        {
            res.Add(v);
        }

        return res;
    }

    public static IEnumerable<int> GenerateTocFromLengths(IEnumerable<int> track_lengths_in_seconds)
    {
        // Offsets start at 150 frames and advance by 75 per second, with one extra value marking
        // the end: lengths 2 and 3 give 150, 300 and 525.
        int offset = 150;

        foreach (int length in track_lengths_in_seconds)
        {
            yield return offset;
            offset += (length * 75);
        }

        yield return offset;
    }

    /// <summary>
    /// generate framecounts (at 75 fps) from time
    /// </summary>
    public static IEnumerable<int> GenerateTocFromMillisecondLengths(IEnumerable<int> track_lengths_in_ms)
    {
        int offset = 150;

        foreach (int length in track_lengths_in_ms)
        {
            yield return offset;
            // Integer division floors each track separately, so 1010 ms adds 75 frames and the
            // remainder never carries over.
            offset += (length * 75) / 1000;
        }

        yield return offset;
    }
}
