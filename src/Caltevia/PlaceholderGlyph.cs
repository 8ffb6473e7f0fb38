using System;
namespace Caltevia;

/// <summary>
/// A placeholder glyph that can be inserted inline with other glyphs.
/// </summary>
public class PlaceholderGlyph : Glyph
{
  /// <summary>
  /// The advance is taken as 64ths of a pixel, matching Advance64ths on shaped glyphs, so 640 is 10
  /// pixels.
  /// </summary>
  public PlaceholderGlyph(object obj, int advance)
  {
    PlaceholderObject = obj;
    Advance64ths = advance;
  }

  /// <summary>
  /// Placeholders are never rasterized; every render method below returns zero sizes and writes
  /// nothing to the buffer.
  /// </summary>
  public bool IsPlaceholder => true;

  // This isn't cached as a glyph texture
  public (ulong, ulong) TextureCacheKey => (0, 0);

  /// <summary>
  /// Settable so the caller can assign the source cluster index after placing the glyph in a run.
  /// </summary>
  public uint Cluster { get; set; }
  public int Advance64ths { get; }
  public int OffsetX64ths => 0;
  public int OffsetY => 0;
  public object PlaceholderObject { get; }
  #region Applied after layout
  /// <summary>
  /// Left at zero until layout assigns the fractional horizontal position.
  /// </summary>
  public int SubPixelOffset64ths { get; set; }
  #endregion

  // No Image API
  public void RenderToCallbackBuffer(out int width, out int height, out int top, out int left, Func<int, int, int, IntPtr> bufferAllocFunc)
  {
    width = 0;
    height = 0;
    top = 0;
    left = 0;
  }

  // No Image API
  public IntPtr RenderToInternalBuffer(out int width, out int height, out int top, out int left)
  {
    width = 0;
    height = 0;
    top = 0;
    left = 0;
    return IntPtr.Zero;
  }

  // No Image API
  public void ClearInternalBuffer()
  {
    return;
  }

  /// <summary>
  /// Render the glyph to the given buffer
  /// </summary>
  /// <param name="buffer">A buffer pointer to a buffer of 4 byte pixels</param>
  public unsafe void RenderAtlasBitmapToBufferRGBA(uint* buffer, int bufferSize)
  {
    return;
  }

  /// <summary>
  /// Render the glyph to the buffer as an alpha mask
  /// </summary>
  /// <param name="buffer">A buffer pointer to buffer where each glyph pixel is represented as 1, 2, or 4 bytes of grayscale alpha)</param>
  /// <param name="stride">Texture stride</param>
  /// <param name="availableWidth">Width of buffer in pixels (used for clipping)</param>
  /// <param name="availableHeight">Height of buffer in pixels (used for clipping)</param>
  public unsafe void RenderToBufferA8(byte* buffer, int stride, int availableWidth, int availableHeight)
  {
    return;
  }

  /// <summary>
  /// Render the glyph to the given buffer
  /// </summary>
  /// <param name="buffer">A buffer pointer to a buffer of 3 byte pixels</param>
  /// <param name="stride">Texture stride</param>
  /// <param name="color">Color in RGBA format</param>
  /// <param name="skipX">X pixel offset to start with</param>
  /// <param name="skipY">Y pixel offset to start with</param>
  /// <param name="availableWidth">Width of buffer in pixels (used for clipping)</param>
  /// <param name="availableHeight">Height of buffer in pixels (used for clipping)</param>
  /// <param name="srgbBuffer">Base pixel data is encoded as sRGB</param>
  public unsafe void RenderToBufferRGB(byte* buffer, int stride, uint color, int skipX, int skipY, int availableWidth, int availableHeight, bool srgbBuffer)
  {
    return;
  }

  /// <summary>
  /// Render the glyph to the given buffer
  /// </summary>
  /// <param name="buffer">A buffer pointer to a buffer of 4 byte pixels</param>
  /// <param name="stride">Texture stride</param>
  /// <param name="color">Color in RGBA format</param>
  /// <param name="skipX">X pixel offset to start with</param>
  /// <param name="skipY">Y pixel offset to start with</param>
  /// <param name="availableWidth">Width of buffer in pixels (used for clipping)</param>
  /// <param name="availableHeight">Height of buffer in pixels (used for clipping)</param>
  /// <param name="srgbBuffer">Base pixel data is encoded as sRGB</param>
  public unsafe void RenderToBufferRGBA(byte* buffer, int stride, uint color, int skipX, int skipY, int availableWidth, int availableHeight, bool srgbBuffer)
  {
    return;
  }
}
