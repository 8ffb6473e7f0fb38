using System;

namespace Zalsabex.Mobile;

/// <summary>
/// A zone's volume window in device units, derived from its device hard limits and
/// soft limit, with helpers to move between that window and a normalized 0..1 slider
/// position. The window's lower bound is the hard-limit minimum (the device floor), not
/// zero.
/// </summary>
public readonly struct ZoneVolumeRange
{
    private ZoneVolumeRange(double deviceMin, double deviceMax)
    {
        DeviceMin = deviceMin;
        DeviceMax = deviceMax;
    }

    /// <summary>Lower device bound (the hard-limit minimum).</summary>
    public double DeviceMin { get; }

    /// <summary>Upper device bound, the soft limit capped at the device's hard maximum.</summary>
    public double DeviceMax { get; }

    /// <summary>Width of the usable window in device units.</summary>
    public double Span => DeviceMax - DeviceMin;

    /// <summary>False when the window is empty.</summary>
    public bool HasUsableRange => Span > 0;

    /// <summary>
    /// Builds the window from device-reported limits. The soft limit caps the device hard
    /// maximum, and a soft limit below the hard minimum falls back to it.
    /// </summary>
    public static ZoneVolumeRange FromLimits(double softLimit, double hardLimitMax, double hardLimitMin)
    {
        double deviceMax = Math.Min(softLimit, hardLimitMax);
        // An inverted soft limit collapses the window to zero width at the hard minimum instead of
        // producing a negative span.
        if (deviceMax < hardLimitMin) deviceMax = hardLimitMin;
        return new ZoneVolumeRange(hardLimitMin, deviceMax);
    }

    /// <summary>Normalized 0..1 position of a device volume within the window, clamped.</summary>
    public double ToUnit(double deviceVolume)
    {
        // An empty window maps every volume to the bottom of the slider.
        if (!HasUsableRange) return 0;
        // For example, min 10 and max 60 put volume 35 at 0.5.
        return Math.Clamp((deviceVolume - DeviceMin) / Span, 0, 1);
    }

    /// <summary>Device volume for a 0..1 position within the window, clamped to its bounds.</summary>
    public double FromUnit(double unit)
    {
        if (!HasUsableRange) return DeviceMin;
        // The outer clamp guards against rounding past DeviceMax.
        return Math.Clamp(Math.Clamp(unit, 0, 1) * Span + DeviceMin, DeviceMin, DeviceMax);
    }

    /// <summary>A device-step size expressed as a slider-unit delta, clamped to one.</summary>
    public double StepAsUnit(double deviceStep)
    {
        // With no usable range one step covers the whole slider; for example, step 5 over a span
        // of 50 gives 0.1.
        return HasUsableRange ? Math.Clamp(deviceStep / Span, 0, 1) : 1;
    }
}
