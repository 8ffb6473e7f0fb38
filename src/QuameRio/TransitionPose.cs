using System;

namespace QuameRio;

/// <summary>
/// What a transition or keyframe animation applies to a widget's drawing: opacity, translation,
/// scale, rotations and skews in degrees, and the pivot as fractions of the widget's box.
/// </summary>
internal readonly struct TransitionPose : IEquatable<TransitionPose>
{
    internal TransitionPose(double opacity, double translateX, double translateY, double scaleX, double scaleY,
        double rotationDegrees, double skewXDegrees, double skewYDegrees, double rotateXDegrees, double rotateYDegrees,
        double originX, double originY)
    {
        Opacity = opacity;
        TranslateX = translateX;
        TranslateY = translateY;
        ScaleX = scaleX;
        ScaleY = scaleY;
        RotationDegrees = rotationDegrees;
        SkewXDegrees = skewXDegrees;
        SkewYDegrees = skewYDegrees;
        RotateXDegrees = rotateXDegrees;
        RotateYDegrees = rotateYDegrees;
        OriginX = originX;
        OriginY = originY;
    }

    internal double Opacity { get; }
    internal double TranslateX { get; }
    internal double TranslateY { get; }
    internal double ScaleX { get; }
    internal double ScaleY { get; }
    internal double RotationDegrees { get; }
    internal double SkewXDegrees { get; }
    internal double SkewYDegrees { get; }
    internal double RotateXDegrees { get; }
    internal double RotateYDegrees { get; }
    internal double OriginX { get; }
    internal double OriginY { get; }

    /// <summary>Each value taken linearly from <paramref name="from"/> (t = 0) to <paramref name="to"/> (t = 1).</summary>
    internal static TransitionPose Interpolate(TransitionPose from, TransitionPose to, double t)
    {
        static double Lerp(double a, double b, double t) => a + ((b - a) * t);
        return new TransitionPose(
            Lerp(from.Opacity, to.Opacity, t),
            Lerp(from.TranslateX, to.TranslateX, t),
            Lerp(from.TranslateY, to.TranslateY, t),
            Lerp(from.ScaleX, to.ScaleX, t),
            Lerp(from.ScaleY, to.ScaleY, t),
            Lerp(from.RotationDegrees, to.RotationDegrees, t),
            Lerp(from.SkewXDegrees, to.SkewXDegrees, t),
            Lerp(from.SkewYDegrees, to.SkewYDegrees, t),
            Lerp(from.RotateXDegrees, to.RotateXDegrees, t),
            Lerp(from.RotateYDegrees, to.RotateYDegrees, t),
            Lerp(from.OriginX, to.OriginX, t),
            Lerp(from.OriginY, to.OriginY, t));
    }

    public bool Equals(TransitionPose other) =>
        Opacity == other.Opacity && TranslateX == other.TranslateX && TranslateY == other.TranslateY
        && ScaleX == other.ScaleX && ScaleY == other.ScaleY && RotationDegrees == other.RotationDegrees
        && SkewXDegrees == other.SkewXDegrees && SkewYDegrees == other.SkewYDegrees
        && RotateXDegrees == other.RotateXDegrees && RotateYDegrees == other.RotateYDegrees
        && OriginX == other.OriginX && OriginY == other.OriginY;

    public override bool Equals(object obj) => obj is TransitionPose other && Equals(other);

    public static bool operator ==(TransitionPose a, TransitionPose b) => a.Equals(b);

    public static bool operator !=(TransitionPose a, TransitionPose b) => !a.Equals(b);

    public override int GetHashCode() =>
        HashCode.Combine(HashCode.Combine(Opacity, TranslateX, TranslateY, ScaleX, ScaleY, RotationDegrees),
            HashCode.Combine(SkewXDegrees, SkewYDegrees, RotateXDegrees, RotateYDegrees, OriginX, OriginY));
}

internal static class TransitionPoses
{
    /// <summary>Fully opaque, unmoved, unscaled and unturned, pivoting on the box's centre.</summary>
    internal static readonly TransitionPose Identity = new TransitionPose(1, 0, 0, 1, 1, 0, 0, 0, 0, 0, 0.5, 0.5);
}
