/*
 * Declares P/Invoke bindings into the macOS OpenGL framework's CGL functions, for reading a
 * context parameter and binding an IOSurface plane as a texture.
 */
using System.Runtime.InteropServices;

namespace QuameRio;

/// <summary>
/// P/Invoke surface over the OpenGL framework's CGL API.
/// </summary>
static class Cgl
{
	const string OpenGLLibrary = "/System/Library/Frameworks/OpenGL.framework/Versions/Current/OpenGL";

	/// <summary>
	/// Parameter name to pass as pname to CGLGetParameter.
	/// </summary>
	public const int kCGLCPHasDrawable = 314;

	[DllImport(OpenGLLibrary)]
	public static extern int CGLGetParameter(nint ctx, int pname, out int value);

	[DllImport(OpenGLLibrary)]
	public static extern int CGLTexImageIOSurface2D(nint ctx, int target, int internalFormat, int width, int height,
		int format, int type, nint ioSurface, uint plane);
}
