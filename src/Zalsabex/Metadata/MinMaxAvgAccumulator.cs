/*
 * Tracks the minimum, maximum and running mean of long samples, with TimeSpans fed in as ticks.
 * ToString shows the values as milliseconds unless the raw form is asked for.
 */
using System;

namespace Zalsabex.Metadata;

public class MinMaxAvgAccumulator
{
    public long Minimum { get; private set; }
    public long Maximum { get; private set; }
    public long Average => (long)_average;
    public long SampleCount { get; private set; }
    private double _average = 0.0;

    public MinMaxAvgAccumulator()
    {
        // These extreme starting values let the first sample set both bounds.
        Minimum = long.MaxValue;
        Maximum = long.MinValue;
    }

    public void AddDataPoint(TimeSpan ts)
    {
        AddDataPoint(ts.Ticks);
    }

    public void AddDataPoint(long val)
    {
        if (val < Minimum)
        {
            Minimum = val;
        }

        if (val > Maximum)
        {
            Maximum = val;
        }

        // Rebuilds the mean from the old one: after two samples averaging 10, adding 40 gives
        // (2*10+40)/3 = 20.
        _average = ((SampleCount * _average + val) / (SampleCount + 1.0));
        SampleCount += 1;
    }

    public override string ToString()
    {
        return ToString(false);
    }

    public string ToString(bool raw)
    {
        if (SampleCount == 0)
        {
            // With no samples this text is returned, so the extreme starting values are never
            // printed.
            return "0 samples";
        }

        if (raw)
        {
            return $"{Minimum} / {Maximum} / {Math.Round(_average, 1)} ({SampleCount} samples)";
        }

        return
            $"{new TimeSpan(Minimum).TotalMilliseconds} / {new TimeSpan(Maximum).TotalMilliseconds} / {new TimeSpan(Average).TotalMilliseconds} ({SampleCount} samples)";
    }
}
