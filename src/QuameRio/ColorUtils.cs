using System;

/// <summary>
/// The sRGB transfer function: converts a gamma-encoded sRGB channel (0..1) to linear light, as
/// blending and gradients in linear space need it.
/// </summary>
public static class ColorUtils
{
	public static double SrgbToLinear(double c)
	{
		return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
	}

	public static float SrgbToLinearF(float c)
	{
		return (float)SrgbToLinear(c);
	}
}
