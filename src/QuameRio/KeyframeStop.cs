using System;

namespace QuameRio;

/// <summary>A loaded keyframe stop with its exact inherited transition pose.</summary>
public sealed class KeyframeStop
{
    internal KeyframeStop(double percentage, TransitionPose pose, string? outgoingEasing,
        Func<double, double>? outgoingEasingFunc, bool hasInvalidOutgoingEasing)
    {
        Percentage = percentage;
        Pose = pose;
        OutgoingEasing = outgoingEasing;
        OutgoingEasingFunc = outgoingEasingFunc;
        // True when an easing name was given but did not resolve; OutgoingEasingFunc is then null
        // and the fallback applies.
        HasInvalidOutgoingEasing = hasInvalidOutgoingEasing;
    }

    public double Percentage { get; private set; }

    internal TransitionPose Pose { get; private set; }

    /// <summary>The easing applied to the segment that starts at this stop.</summary>
    public string? OutgoingEasing { get; private set; }

    /// <summary>The outgoing easing resolved once at load; null when absent or invalid.</summary>
    internal Func<double, double>? OutgoingEasingFunc { get; private set; }

    internal bool HasInvalidOutgoingEasing { get; private set; }
}
