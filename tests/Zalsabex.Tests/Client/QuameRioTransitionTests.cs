using System;
using QuameRio;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class QuameRioTransitionTests
    {
        static void AssertRect(float x, float y, float w, float h, RectangleF r)
        {
            Assert.Equal(x, r.X, 3);
            Assert.Equal(y, r.Y, 3);
            Assert.Equal(w, r.Width, 3);
            Assert.Equal(h, r.Height, 3);
        }

        [Fact]
        public void PoseTransform_ScalesAboutTheOriginAndTranslatesLast()
        {
            var box = new RectangleF(10, 20, 100, 50);

            // Scale 2 about the box centre (the identity pose's origin) grows it evenly on all sides.
            var scaled = new TransitionPose(1, 0, 0, 2, 2, 0, 0, 0, 0, 0, 0.5, 0.5);
            var m = TransitionTransform.BuildPoseTransform(scaled, box.X, box.Y, box.Width, box.Height, 0);
            AssertRect(-40, -5, 200, 100, TransformedAabb.Of(box, m));

            // A quarter turn of a square about its centre leaves it in place, so only the
            // translation, applied after the turn, moves it.
            var square = new RectangleF(0, 0, 10, 10);
            var turned = new TransitionPose(1, 5, 0, 1, 1, 90, 0, 0, 0, 0, 0.5, 0.5);
            m = TransitionTransform.BuildPoseTransform(turned, square.X, square.Y, square.Width, square.Height, 0);
            AssertRect(5, 0, 10, 10, TransformedAabb.Of(square, m));

            // The identity pose with no layout angle is exactly the identity matrix.
            Assert.Equal(GlMatrix.Identity, TransitionTransform.BuildPoseTransform(TransitionPoses.Identity, 1, 2, 3, 4, 0));
        }

        [Fact]
        public void UniformCorrection_ScalesTheWiderAxisDownAboutTheGravityPivot()
        {
            var box = new RectangleF(0, 0, 100, 50);
            var m = TransitionTransform.BuildUniformCorrection(2, 1, box.X, box.Y, box.Width, box.Height, "left", GlMatrix.Identity);
            AssertRect(0, 0, 50, 50, TransformedAabb.Of(box, m));

            m = TransitionTransform.BuildUniformCorrection(2, 1, box.X, box.Y, box.Width, box.Height, null, GlMatrix.Identity);
            AssertRect(25, 0, 50, 50, TransformedAabb.Of(box, m));
        }

        [Fact]
        public void EasingNames_ResolveToTheirCurvesAndBadNamesThrowArgumentException()
        {
            Assert.Equal(0.875, Tween.Get("cubic_out").GetPos(0.5), 6);
            Assert.Equal(0.25, Tween.Get("quadratic_in").GetPos(0.5), 6);
            Assert.Equal(0.5, Tween.Get("linear").GetPos(0.5), 6);

            var bezier = Tween.Get("cubic_bezier(0.25, 0.1, 0.25, 1)");
            Assert.Equal(0, bezier.GetPos(0));
            Assert.Equal(1, bezier.GetPos(1));

            // Keyframes flag an easing as invalid only on ArgumentException.
            Assert.Throws<ArgumentException>(() => Tween.Get("wobble_out"));
            Assert.Throws<ArgumentException>(() => Tween.Get("cubic"));
            Assert.Throws<ArgumentException>(() => Tween.Get("cubic_bezier(1, 2)"));
            Assert.Throws<ArgumentException>(() => Tween.Get("cubic_bezier(1.5, 0, 0.5, 1)"));
            // The elastic curve has no in-out form; it is refused by name, not when sampled.
            Assert.Throws<ArgumentException>(() => Tween.Get("elastic_in_out"));
        }

        /// <summary>
        /// back_ease_in's second half starts where its first half ends, at 0.5, so the curve does
        /// not jump at half time.
        /// </summary>
        [Fact]
        public void BackEaseIn_MeetsItselfAtHalfTime()
        {
            var tween = Tween.Get("back_ease_in");
            Assert.Equal(0.5, tween.GetPos(0.5), 6);
            Assert.Equal(0.9375, tween.GetPos(0.75), 6);
            Assert.Equal(1, tween.GetPos(1), 6);
        }
    }
}
