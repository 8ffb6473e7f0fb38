using System;
using System.Collections.Generic;
using Caltevia;

namespace QuameRio;

/// <summary>
/// Where a glyph's bitmap is in a font texture: its texture, its UV rectangle there (0..0xffff)
/// and its size and offsets in pixels from the pen position (top is above the baseline).
/// </summary>
public sealed class GlyphTextureInfo {
	public FontTexture Texture;
	public int BitmapLeft;
	public int BitmapTop;
	public int BitmapWidth;
	public int BitmapHeight;
	public ushort U1;
	public ushort V1;
	public ushort U2;
	public ushort V2;
}

/// <summary>
/// Renders each glyph (at each sub-pixel offset) once into a font texture and remembers where.
/// </summary>
public sealed class GlyphTextureCache {
	readonly Engine _engine;
	readonly FontTextureManager _textures = new FontTextureManager();
	readonly Dictionary<((ulong, ulong), int), GlyphTextureInfo> _cache = new Dictionary<((ulong, ulong), int), GlyphTextureInfo>();

	public GlyphTextureCache(Engine engine) {
		_engine = engine;
	}

	/// <summary>
	/// The glyph's place in a font texture, rendering it there first if needed. A glyph without a
	/// bitmap (a space) gets an info of zero size and no texture.
	/// </summary>
	public unsafe GlyphTextureInfo GetCachedTextureInfo(Glyph glyph) {
		var key = (glyph.TextureCacheKey, glyph.SubPixelOffset64ths);
		if (_cache.TryGetValue(key, out var info))
			return info;
		info = new GlyphTextureInfo();
		glyph.RenderToInternalBuffer(out int w, out int h, out int top, out int left);
		try {
			info.BitmapLeft = left;
			info.BitmapTop = top;
			if (w > 0 && h > 0) {
				var bitmap = new byte[w * h];
				fixed (byte* p = bitmap) {
					glyph.RenderToBufferA8(p, w, w, h);
					_textures.AllocateGlyph(_engine, w, h, out var texture, out int x, out int y);
					texture.Update(x, y, w, h, (nint)p);
					info.Texture = texture;
					info.BitmapWidth = w;
					info.BitmapHeight = h;
					info.U1 = (ushort)(ushort.MaxValue * x / texture.Size);
					info.V1 = (ushort)(ushort.MaxValue * y / texture.Size);
					info.U2 = (ushort)(ushort.MaxValue * (x + w) / texture.Size);
					info.V2 = (ushort)(ushort.MaxValue * (y + h) / texture.Size);
				}
			}
		} finally {
			glyph.ClearInternalBuffer();
		}
		_cache[key] = info;
		return info;
	}
}
