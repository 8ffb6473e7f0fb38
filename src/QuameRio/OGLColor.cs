namespace QuameRio;

using Color     = System.Drawing.Color;
using ColorUtil = global::ColorUtils;

public static class OGLColor {

	/// <summary>
	/// The components from 0-255 as fractions 0-1, the form cairo's colour calls take.
	/// </summary>
	extension(Color c) {
		public double Rd => c.R/255.0;
		public double Gd => c.G/255.0;
		public double Bd => c.B/255.0;
		public double Ad => c.A/255.0;
	}

	/// <summary>
	/// Replaces the top byte of the packed value, so alpha must sit in bits 24-31; for example
	/// SetA(0x80112233,0xFF) gives 0xFF112233.
	/// </summary>
	public static uint SetA(uint c,byte a)
	=>	(uint)c&0x00FFFFFF | (uint)a<<24;


	public static byte GetA(uint c)
	=>	(byte)(c>>24);


	/// <summary>
	/// Takes the component from 0-255 down to 0-1 before the sRGB-to-linear conversion, so the
	/// result is a float rather than a byte.
	/// </summary>
	public static float GetLinearRf(this Color c)
	=>	ColorUtil.SrgbToLinearF(c.R/255f);
	public static float GetLinearGf(this Color c)
	=>	ColorUtil.SrgbToLinearF(c.G/255f);
	public static float GetLinearBf(this Color c)
	=>	ColorUtil.SrgbToLinearF(c.B/255f);



	/// <summary>
	/// Makes a linear RGB color in OGL format
	/// </summary>
	/// <returns>The color packed in OGL format.</returns>
	/// <param name="a">The alpha component.</param>
	/// <param name="r">The red component.</param>
	/// <param name="g">The green component.</param>
	/// <param name="b">The blue component.</param>
	public static uint OGLFromLinearArgb(byte a,byte r,byte g,byte b)
	=>	(uint)a<<24 | (uint)b<<16 | (uint)g<<8 | (uint)r;


	/// <summary>
	/// Converts a color to an OGL color.
	/// If linear is set, the sRGB components are converted
	/// to linear space first.
	/// </summary>
	/// <returns>The color packed in OGL format.</returns>
	/// <param name="c">The color to convert.</param>
	/// <param name="linear">If true converts the components to linear space</param>
	public static uint ToOGL(this Color c,bool linear)
	=>	linear ? OGLFromLinearArgb(c.A,(byte)Math.Round(255*ColorUtil.SrgbToLinearF(c.R/255f)),
		                                (byte)Math.Round(255*ColorUtil.SrgbToLinearF(c.G/255f)),
		                                (byte)Math.Round(255*ColorUtil.SrgbToLinearF(c.B/255f)))
	:	         (uint)c.A<<24 | (uint)c.B<<16 | (uint)c.G<<8 | (uint)c.R;

	/// <summary>
	/// Puts red in bits 16-23 and blue in bits 0-7, the reverse of ToOGL, so the shader reads the
	/// channels in the opposite order. The linear branch therefore hands B to the r slot of
	/// OGLFromLinearArgb.
	/// </summary>
	public static uint ToOGLShader(this Color c,bool linear)
	=>	linear ? OGLFromLinearArgb(c.A,(byte)Math.Round(255*ColorUtil.SrgbToLinearF(c.B/255f)),
		                                (byte)Math.Round(255*ColorUtil.SrgbToLinearF(c.G/255f)),
		                                (byte)Math.Round(255*ColorUtil.SrgbToLinearF(c.R/255f)))
	:	         (uint)c.A<<24 | (uint)c.R<<16 | (uint)c.G<<8 | (uint)c.B;
}
