/*
 * Builds matrices for drawing transitions. One is the pose matrix: a layout rotation about the box
 * centre, then the pose's scale, skew and rotations about its origin point, then its translation.
 * The other is a correction matrix that brings two unequal axis scales down to the smaller one
 * about a pivot chosen by gravity.
 */
using System;
using Caltevia;

namespace QuameRio;

internal static class TransitionTransform
{
    // Scale-uniformity correction: scales both axes down to the smaller scale around the
    // gravity pivot, with the pivot mapped through the explicit transform. Identity when
    // both scales are equal.
    internal static GlMatrix BuildUniformCorrection(double sx, double sy, float x, float y, float w, float h, string gravity, GlMatrix explicitTransform)
    {
        // Exact comparison, so nearly equal scales still build a matrix.
        if (sx == sy)
        {
            return GlMatrix.Identity;
        }

        var sm = Math.Min(sx, sy);
        // Gravity is matched by substring. "left" wins over "right" and "top" over "bottom", and
        // anything else, null included, uses the centre; "top right" puts the pivot at (x + w, y).
        var pivotX = x + (w * (gravity != null && gravity.Contains("left") ? 0f : gravity != null && gravity.Contains("right") ? 1f : 0.5f));
        var pivotY = y + (h * (gravity != null && gravity.Contains("top") ? 0f : gravity != null && gravity.Contains("bottom") ? 1f : 0.5f));
        var pivot = explicitTransform * new GlVector(pivotX, pivotY, 0f, 1f);
        var pivotScreenX = pivot.m1;
        var pivotScreenY = pivot.m2;
        // The per-axis factors are smaller/actual, so sx 2 and sy 1 give 0.5 and 1, which evens
        // both axes out at 1.
        return GlMatrix.NewTranslate(-pivotScreenX, -pivotScreenY, 0f)
            * GlMatrix.NewScale((float)(sm / sx), (float)(sm / sy), 1f)
            * GlMatrix.NewTranslate(pivotScreenX, pivotScreenY, 0f);
    }

    internal static GlMatrix BuildPoseTransform(TransitionPose pose, float x, float y, float w, float h, int angleDegrees)
    {
        // An identity pose needs only the layout rotation about the box centre, or nothing when
        // the angle is 0.
        if (pose.Equals(TransitionPoses.Identity))
        {
            if (angleDegrees == 0)
            {
                return GlMatrix.Identity;
            }

            var beforeRotate = GlMatrix.NewTranslate(-(x + (w / 2)), -(y + (h / 2)), 0);
            var afterRotate = GlMatrix.NewTranslate(x + (w / 2), y + (h / 2), 0);
            return beforeRotate * GlMatrix.NewRotateZ((float)((angleDegrees * Math.PI) / 180)) * afterRotate;
        }

        // Origin values are fractions of the box, so 0.5 and 0.5 place the origin at its centre.
        var originX = x + (w * (float)pose.OriginX);
        var originY = y + (h * (float)pose.OriginY);
        var beforeOrigin = GlMatrix.NewTranslate(-originX, -originY, 0);
        var afterOrigin = GlMatrix.NewTranslate(originX, originY, 0);
        var beforeLayout = GlMatrix.NewTranslate(-(x + (w / 2)), -(y + (h / 2)), 0);
        var afterLayout = GlMatrix.NewTranslate(x + (w / 2), y + (h / 2), 0);
        var layoutRotate = angleDegrees != 0
            ? GlMatrix.NewRotateZ((float)((angleDegrees * Math.PI) / 180))
            : GlMatrix.Identity;
        var zRotate = pose.RotationDegrees != 0
            ? GlMatrix.NewRotateZ((float)((pose.RotationDegrees * Math.PI) / 180))
            : GlMatrix.Identity;
        var xRotate = pose.RotateXDegrees != 0
            ? GlMatrix.NewRotateX((float)((pose.RotateXDegrees * Math.PI) / 180))
            : GlMatrix.Identity;
        var yRotate = pose.RotateYDegrees != 0
            ? GlMatrix.NewRotateY((float)((pose.RotateYDegrees * Math.PI) / 180))
            : GlMatrix.Identity;
        var skew = pose.SkewXDegrees != 0 || pose.SkewYDegrees != 0
            ? GlMatrix.NewSkew(
                (float)((pose.SkewXDegrees * Math.PI) / 180),
                (float)((pose.SkewYDegrees * Math.PI) / 180))
            : GlMatrix.Identity;
        var scale = pose.ScaleX != 1 || pose.ScaleY != 1
            ? GlMatrix.NewScale((float)pose.ScaleX, (float)pose.ScaleY, 1)
            : GlMatrix.Identity;
        var translate = pose.TranslateX != 0 || pose.TranslateY != 0
            ? GlMatrix.NewTranslate((float)pose.TranslateX, (float)pose.TranslateY, 0)
            : GlMatrix.Identity;

        // Scale, skew and the x, y and z rotations are multiplied and flattened first. That result
        // then goes about the origin, after the layout rotation and before the pose translation in
        // the product.
        var localPose = FlattenToPlane(scale * skew * xRotate * yRotate * zRotate);
        return beforeLayout * layoutRotate * afterLayout * beforeOrigin * localPose * afterOrigin * translate;
    }

    internal static GlMatrix FlattenToPlane(GlMatrix m)
    {
        // Clears the third row and column and sets m33 to 1, so z neither feeds nor receives the
        // other coordinates; the x and y rotations still leave their effect in the remaining
        // entries.
        m.m13 = 0;
        m.m23 = 0;
        m.m43 = 0;
        m.m31 = 0;
        m.m32 = 0;
        m.m33 = 1;
        m.m34 = 0;
        return m;
    }
}
