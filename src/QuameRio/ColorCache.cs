/*
 * Holds one shared opaque white colour, built once when the class is first used.
 */
using Color = System.Drawing.Color;

namespace QuameRio;

static class ColorCache {
	public static readonly Color White = Color.FromArgb(255,255,255);
}
