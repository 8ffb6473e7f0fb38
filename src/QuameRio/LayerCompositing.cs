/*
 * Pure helpers for offscreen layers. They decide whether a drawn matrix needs its own layer, work
 * out the layer's device-pixel size and byte cost, check it against a fixed 64 MiB budget, decide
 * when to re-render it, and provide a hash-mixing step.
 */
using System;
using System.Drawing;
using Caltevia;

namespace QuameRio;

/// <summary>Sizing, budget and render-decision helpers for offscreen compositing layers.</summary>
public static class LayerCompositing
{
    public const long MemoryBudgetBytes = 64L * 1024 * 1024;
    public const int MaxDimension = 4096;
    public const float Padding = 2f;
    private const float Epsilon = 1e-5f;

    public static bool ShouldComposite(bool requested, GlMatrix drawn)
    {
        return requested && IsTransformed(drawn);
    }

    public static bool IsTransformed(GlMatrix m)
    {
        // Only these entries are compared, each with a 1e-5 tolerance; no other entry makes a
        // matrix count as transformed.
        return Math.Abs(m.m11 - 1f) > Epsilon
            || Math.Abs(m.m22 - 1f) > Epsilon
            || Math.Abs(m.m12) > Epsilon
            || Math.Abs(m.m21) > Epsilon
            || Math.Abs(m.m14) > Epsilon
            || Math.Abs(m.m24) > Epsilon
            || Math.Abs(m.m44 - 1f) > Epsilon;
    }

    /// <summary>The padded device-pixel size of a layer, clamped to 1..MaxDimension per axis.</summary>
    public static Size PixelSize(SizeF logical, float deviceScale)
    {
        // Padding is added on each side before scaling, and the result rounds up; 100×50 logical
        // at scale 2 becomes 208×108.
        var width = (int)Math.Ceiling((double)((logical.Width + (2 * Padding)) * deviceScale));
        var height = (int)Math.Ceiling((double)((logical.Height + (2 * Padding)) * deviceScale));
        return new Size(Math.Clamp(width, 1, MaxDimension), Math.Clamp(height, 1, MaxDimension));
    }

    public static int MipLevels(Size px)
    {
        var levels = 1;
        var extent = Math.Max(px.Width, px.Height);
        // Counts how many times the larger side halves down to 1; 208 halves 7 times, which gives
        // 8 levels.
        while (extent > 1)
        {
            extent >>= 1;
            levels++;
        }
        return levels;
    }

    /// <summary>RGBA bytes of a layer including its mip chain.</summary>
    public static long Bytes(Size px)
    {
        return (long)px.Width * px.Height * 4 * 4 / 3;
    }

    public static bool FitsBudget(long inUse, long add)
    {
        return inUse + add <= MemoryBudgetBytes;
    }

    public static bool NeedsRender(bool hasContent, bool contentChanged, bool placementChanged, bool animating)
    {
        // While animating, a placement change alone does not force a re-render.
        return !hasContent || contentChanged || (placementChanged && !animating);
    }

    public static ulong Mix(ulong h, ulong v)
    {
        h ^= v + 0x9E3779B97F4A7C15UL + (h << 6) + (h >> 2);
        return h;
    }
}
