/*
 * One glyph from a sized collection. Its metrics are filled in when the collection maps a
 * character, and rendering reloads it into its face's glyph slot, then copies or blends that
 * bitmap into caller buffers. PrepareRenderToBuffer must run before any RenderToBuffer method,
 * with no other glyph of the same face loaded in between, because those methods read the bitmap
 * straight from the face's slot.
 */
using System;
using FreeType;

namespace Caltevia
{
	internal class NotoGlyph : Glyph
	{
		internal NotoGlyphCollection GlyphCollection { get; set; }
		public uint Index { get; internal set; }
		public char Char { get; internal set; }

		public float Width { get; internal set; }
		public float Height { get; internal set; }
		public float Left { get; internal set; }
		public float Top { get; internal set; }
		public float Advance { get; internal set; }
		public int BitmapWidth { get; private set; }
		public int BitmapHeight { get; private set; }
		public int BitmapTop { get; private set; }
		public int BitmapLeft { get; private set; }
		public int BitmapStride { get; private set; }

		public bool IsPlaceholder => false;
		/// <summary>
		/// Pairs the collection's hash with the glyph index, so the same index at another size or
		/// synthesis setting gets its own entry.
		/// </summary>
		public (ulong, ulong) TextureCacheKey => ((ulong)GlyphCollection.GetHashCode(), Index);
		public uint Cluster { get; set; }
		/// <summary>
		/// Advance is whole pixels, so shifting by 6 gives 64ths: 15 becomes 960.
		/// </summary>
		public int Advance64ths => (int)Advance << 6;
		public int OffsetX64ths => 0;
		public int OffsetY => 0;
		public int SubPixelOffset64ths { get; set; }
		public object PlaceholderObject => null;
		public void RenderToCallbackBuffer(out int width, out int height, out int top, out int left, Func<int, int, int, nint> bufferAllocFunc) => throw new NotSupportedException();
		public unsafe void RenderAtlasBitmapToBufferRGBA(UInt32* buffer, int bufferSize) => throw new NotSupportedException();
		public void ClearInternalBuffer() { }

		/// <summary>
		/// Fills the slot bitmap and reports its size; the returned pointer is zero, so pixels come
		/// from the RenderToBuffer methods.
		/// </summary>
		public nint RenderToInternalBuffer(out int width, out int height, out int top, out int left)
		{
			PrepareRenderToBuffer();
			width = BitmapWidth; height = BitmapHeight; top = BitmapTop; left = BitmapLeft;
			return IntPtr.Zero;
		}

		public unsafe void PrepareRenderToBuffer()
		{
			var engine = this.GlyphCollection._nfface.Font.Engine;

			// Collections share one face, each with its own size object, so this size is activated
			// first to make the load use its point size.
			FT.FT_Activate_Size(GlyphCollection._sizeptr);

			if (GlyphCollection._synthbold)
			{
				FT.FT_Load_Glyph(GlyphCollection._nfface._face, this.Index, engine.ForBitmapDisplay ? NotoGlyphCollection.LoadTargetMono : NotoGlyphCollection.LoadTargetLight);
				FT.FT_GlyphSlot_Embolden((IntPtr)GlyphCollection._nfface._face->glyph);
			}
			else
			{
				FT.FT_Load_Glyph(GlyphCollection._nfface._face, this.Index, engine.ForBitmapDisplay ? NotoGlyphCollection.LoadTargetMono : NotoGlyphCollection.LoadTargetLight);
			}

			if (GlyphCollection._synthitalic)
				FT.FT_GlyphSlot_Oblique((IntPtr)GlyphCollection._nfface._face->glyph);

			// Rendering is antialiased here even when the load used the mono target for bitmap
			// displays.
			FT.FT_Render_Glyph((IntPtr)GlyphCollection._nfface._face->glyph, FT.FT_Render_Mode.FT_RENDER_MODE_LIGHT); // FT_RENDER_MODE_LIGHT is antialiased (FT_RENDER_MODE_MONO is non-aliased)
			this.BitmapWidth = GlyphCollection._nfface._face->glyph->bitmap.width;
			this.BitmapHeight = (int)GlyphCollection._nfface._face->glyph->bitmap.rows;
			this.BitmapTop = GlyphCollection._nfface._face->glyph->bitmap_top;
			this.BitmapLeft = GlyphCollection._nfface._face->glyph->bitmap_left;
			this.BitmapStride = GlyphCollection._nfface._face->glyph->bitmap.pitch;
		}

		public unsafe void RenderToBufferA8(Byte* buffer, int stride, int availableWidth, int availableHeight)
		{
			Byte* src = (Byte*)GlyphCollection._nfface._face->glyph->bitmap.buffer;

			// Copies coverage bytes unchanged, clipped to the smaller of bitmap and available
			// area; the source steps by the slot's pitch, the target by stride.
			for (int y = 0; y < Math.Min(BitmapHeight, availableHeight); ++y)
			{
				Byte* s = src;
				Byte* t = buffer;

				for (int x = 0; x < Math.Min(BitmapWidth, availableWidth); ++x)
					*t++ = *s++;

				src += BitmapStride;
				buffer += stride;
			}
		}

		public unsafe void RenderToBufferRGBA(Byte* buffer, int stride, uint color, int skipX, int skipY, int availableWidth, int availableHeight, bool srgbBuffer = true)
		{
			// Color is read as ARGB packed in 32 bits; its alpha scales each coverage byte.
			Byte ca = (Byte)((color >> 24) & 0xff);
			Byte cr = (Byte)((color >> 16) & 0xff);
			Byte cg = (Byte)((color >> 8) & 0xff);
			Byte cb = (Byte)((color >> 0) & 0xff);

			// skipX and skipY drop leading columns and rows, so copying starts that far into the
			// glyph.
			Byte* src = (Byte*)GlyphCollection._nfface._face->glyph->bitmap.buffer + skipY * BitmapStride + skipX;

			for (int y = 0; y < Math.Min(BitmapHeight - skipY, availableHeight); ++y)
			{
				Byte* s = src;
				Byte* t = buffer;

				for (int x = 0; x < Math.Min(BitmapWidth - skipX, availableWidth); ++x)
				{
					// Coverage 128 with color alpha 255 gives a = 128; a zero result leaves the
					// pixel untouched.
					int a = (*s) * ca / 255;

					if (a != 0)
					{
						if (a == 255)
						{
							// replace color
							*(int*)t = (int)color;
						}
						else
						{
							// blend with alpha
							int ta = t[3] * (255 - a) / 255;
							// Target alpha is scaled by what the source leaves uncovered: a = 128
							// over an opaque pixel gives ta = 127 and aa = 255, so each channel
							// ends up about half color, half target.
							int aa = a + ta;
							
							Byte tr = t[0]; Byte tg = t[1]; Byte tb = t[2];
							
							t[0] = (Byte)(((cb * a / 255 + tr * ta / 255) * 255) / aa);
							t[1] = (Byte)(((cg * a / 255 + tg * ta / 255) * 255) / aa);
							t[2] = (Byte)(((cr * a / 255 + tb * ta / 255) * 255) / aa);
							t[3] = (Byte)(aa);
						}
					}
					
					t += 4;
					++s;
				}

				src += BitmapStride;
				buffer += stride;
			}
		}

		public unsafe void RenderToBufferRGB(Byte* buffer, int stride, uint color, int skipX, int skipY, int availableWidth, int availableHeight, bool srgbBuffer = true)
		{
			Byte ca = (Byte)((color >> 24) & 0xff);
			Byte cr = (Byte)((color >> 16) & 0xff);
			Byte cg = (Byte)((color >> 8) & 0xff);
			Byte cb = (Byte)((color >> 0) & 0xff);

			Byte* src = (Byte*)GlyphCollection._nfface._face->glyph->bitmap.buffer + skipY * BitmapStride + skipX;

			for (int y = 0; y < Math.Min(BitmapHeight - skipY, availableHeight); ++y)
			{
				Byte* s = src;
				Byte* t = buffer;

				for (int x = 0; x < Math.Min(BitmapWidth - skipX, availableWidth); ++x)
				{
					int a = (*s) * ca / 255;

					if (a != 0)
					{
						// blend with alpha
						int ta = 255 * (255 - a) / 255;
						int aa = a + ta;
						
						Byte tr = t[0]; Byte tg = t[1]; Byte tb = t[2];
						
						t[0] = (Byte)(((cb * a / 255 + tr * ta / 255) * 255) / aa);
						t[1] = (Byte)(((cg * a / 255 + tg * ta / 255) * 255) / aa);
						t[2] = (Byte)(((cr * a / 255 + tb * ta / 255) * 255) / aa);
					}
					
					t += 3;
					++s;
				}

				src += BitmapStride;
				buffer += stride;
			}
		}
	}
}
