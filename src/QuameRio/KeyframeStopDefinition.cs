/*
 * Holds the values read for one keyframe stop, all optional except percentage, and builds a full
 * pose from them. Resolve fills each unset property with the previous stop's value and checks each
 * set one. Opacity must lie in 0-1, scales must be positive, and every other value only has to be
 * finite.
 */
using System;
using Zendazo;

namespace QuameRio;

[ZendazoObject]
public sealed class KeyframeStopDefinition
{
    [ZendazoConstructor]
    public KeyframeStopDefinition()
    {
    }

    /// <summary>A 0-100 position on the keyframe axis; stops are strictly increasing.</summary>
    [ZendazoProperty("percentage", Required = true)]
    public double Percentage { get; set; }

    [ZendazoProperty("opacity")]
    public double? Opacity { get; set; }

    [ZendazoProperty("translate_x")]
    public double? TranslateX { get; set; }

    [ZendazoProperty("translate_y")]
    public double? TranslateY { get; set; }

    [ZendazoProperty("scale_x")]
    public double? ScaleX { get; set; }

    [ZendazoProperty("scale_y")]
    public double? ScaleY { get; set; }

    [ZendazoProperty("rotate")]
    public double? RotationDegrees { get; set; }

    [ZendazoProperty("skew_x")]
    public double? SkewXDegrees { get; set; }

    [ZendazoProperty("skew_y")]
    public double? SkewYDegrees { get; set; }

    [ZendazoProperty("rotate_x")]
    public double? RotateXDegrees { get; set; }

    [ZendazoProperty("rotate_y")]
    public double? RotateYDegrees { get; set; }

    [ZendazoProperty("origin_x")]
    public double? OriginX { get; set; }

    [ZendazoProperty("origin_y")]
    public double? OriginY { get; set; }

    /// <summary>
    /// Easing curve for the segment that starts at this stop and runs into the next
    /// (the last stop at 100 has no outgoing segment).
    /// </summary>
    [ZendazoProperty("easing")]
    public string? Easing { get; set; }

    /// <summary>
    /// OnLoaded calls this in stop order with the previous stop's resolved pose. Example: the first
    /// stop sets only opacity 0 and the last sets only translate_x 20. The last stop's pose then
    /// keeps opacity 0 and changes only the translation, and every other value comes from the
    /// identity pose.
    /// </summary>
    internal TransitionPose Resolve(TransitionPose previous)
    {
        var opacity = ResolveOpacity(Opacity, previous.Opacity);
        var translateX = ResolveFinite(TranslateX, previous.TranslateX, "translate_x");
        var translateY = ResolveFinite(TranslateY, previous.TranslateY, "translate_y");
        var scaleX = ResolveScale(ScaleX, previous.ScaleX, "scale_x");
        var scaleY = ResolveScale(ScaleY, previous.ScaleY, "scale_y");
        var rotation = ResolveFinite(RotationDegrees, previous.RotationDegrees, "rotate");
        var skewX = ResolveFinite(SkewXDegrees, previous.SkewXDegrees, "skew_x");
        var skewY = ResolveFinite(SkewYDegrees, previous.SkewYDegrees, "skew_y");
        var rotateX = ResolveFinite(RotateXDegrees, previous.RotateXDegrees, "rotate_x");
        var rotateY = ResolveFinite(RotateYDegrees, previous.RotateYDegrees, "rotate_y");
        var originX = ResolveFinite(OriginX, previous.OriginX, "origin_x");
        var originY = ResolveFinite(OriginY, previous.OriginY, "origin_y");
        return new TransitionPose(opacity, translateX, translateY, scaleX, scaleY, rotation, skewX, skewY, rotateX, rotateY, originX, originY);
    }

    private static double ResolveOpacity(double? value, double fallback)
    {
        // Null means unset, so the inherited value is returned without being checked.
        if (value == null)
        {
            return fallback;
        }
        // Both bounds are allowed: 0 and 1 pass, while NaN, infinities, -0.1 and 1.1 throw.
        if (!double.IsFinite(value.Value) || value.Value < 0 || value.Value > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(value), "Keyframe opacity must be finite and between 0 and 1.");
        }
        return value.Value;
    }

    private static double ResolveScale(double? value, double fallback, string name)
    {
        if (value == null)
        {
            return fallback;
        }
        // Zero and negative scales are rejected, so a stop cannot collapse or mirror an axis.
        if (!double.IsFinite(value.Value) || value.Value <= 0)
        {
            throw new ArgumentOutOfRangeException(name, "Keyframe scale must be finite and positive.");
        }
        return value.Value;
    }

    private static double ResolveFinite(double? value, double fallback, string name)
    {
        if (value == null)
        {
            return fallback;
        }
        // Only NaN and infinities are refused; any finite value passes, negative ones included.
        if (!double.IsFinite(value.Value))
        {
            throw new System.ArgumentOutOfRangeException(name, "Keyframe value must be finite.");
        }
        return value.Value;
    }
}
