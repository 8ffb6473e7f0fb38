using System;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// The deck's now-playing clip, shaped to loop without a click: a faded-in intro, then a loop whose end is
    /// crossfaded with equal power into the clip's start, so the splice is hidden.
    /// </summary>
    public static class DropsClipWindow
    {
        public const int LoopCrossfadeMs = 50;

        /// <summary>
        /// The crossfade never takes more than 1/N of the clip.
        /// </summary>
        private const int MaxFadeShareDivisor = 3;

        /// <summary>
        /// The plan for a clip of the given length, or null for a sample rate that is not positive or a clip too
        /// short to loop.
        /// </summary>
        public static DropsClipPlan? Plan(long clipFrames, int sampleRate)
        {
            // Fewer than 3 frames leaves a fade of 0 and nothing to loop between.
            if (sampleRate <= 0 || clipFrames < 3)
            {
                return null;
            }
            // At 48000 Hz the fade is 2400 frames, but a 3000-frame clip caps it at 1000.
            var fade = Math.Min((long)LoopCrossfadeMs * sampleRate / 1000, clipFrames / MaxFadeShareDivisor);
            return new DropsClipPlan(clipFrames, (int)fade);
        }

        /// <summary>
        /// Frames to whole milliseconds, rounded down.
        /// </summary>
        public static long FramesToMs(long frames, int sampleRate)
        {
            // sampleRate must be positive; Plan rejects a rate of 0 before this is reached.
            return frames * 1000 / sampleRate;
        }

        /// <summary>
        /// The two ends' weights at frame i of a crossfade of n frames: a quarter-sine in and a quarter-cosine
        /// out, whose squares add to 1. Sampled at the frame's centre. n = 0 gives 1 in and 0 out.
        /// </summary>
        public static float FadeIn(int i, int n)
        {
            // Sampling at i + 0.5 keeps neither end at exactly 0 or 1, so no frame is silenced or
            // doubled.
            return n > 0 ? MathF.Sin(MathF.PI / 2 * (i + 0.5f) / n) : 1f;
        }

        public static float FadeOut(int i, int n)
        {
            return n > 0 ? MathF.Cos(MathF.PI / 2 * (i + 0.5f) / n) : 0f;
        }

        /// <summary>
        /// Splits the clip into the faded-in intro and the loop. The loop is the clip between the two fades,
        /// followed by the clip's tail crossfaded into its start.
        /// </summary>
        public static void Render(DropsClipPlan plan, int channels, ReadOnlySpan<float> clip,
            Span<float> intro, Span<float> loop)
        {
            var fade = plan.FadeFrames;
            // The middle part copied unchanged; the fade after it makes the loop LoopFrames long.
            var looped = plan.ClipFrames - 2 * fade;
            if (clip.Length < plan.ClipFrames * channels || intro.Length < fade * channels ||
                loop.Length < plan.LoopFrames * channels)
            {
                throw new ArgumentException("buffer too small for the clip plan");
            }
            for (var i = 0; i < fade; i++)
            {
                var gain = FadeIn(i, fade);
                for (var c = 0; c < channels; c++)
                {
                    intro[i * channels + c] = clip[i * channels + c] * gain;
                }
            }
            // The loop starts right after the intro, so intro then loop play the clip seamlessly.
            clip.Slice(fade * channels, (int)(looped * channels)).CopyTo(loop);
            var tail = plan.ClipFrames - fade;
            for (var i = 0; i < fade; i++)
            {
                var x = FadeIn(i, fade);
                var y = FadeOut(i, fade);
                for (var c = 0; c < channels; c++)
                {
                    // The tail fading out meets the clip's start fading in; the loop's end then
                    // leads into frame fade, which follows the start.
                    loop[(int)((looped + i) * channels + c)] = clip[(int)((tail + i) * channels + c)] * y +
                        clip[i * channels + c] * x;
                }
            }
        }

        /// <summary>
        /// The clip frame at a number of played frames: the intro once, then the loop round and round.
        /// </summary>
        public static long ClipPosition(DropsClipPlan plan, long playedFrames)
        {
            if (playedFrames < plan.FadeFrames)
            {
                return Math.Max(playedFrames, 0);
            }
            // LoopFrames is at least 2 for any plan Plan returns, so the modulo never divides by
            // zero.
            var rounds = (playedFrames - plan.FadeFrames) % plan.LoopFrames;
            return plan.FadeFrames + rounds;
        }
    }
}
