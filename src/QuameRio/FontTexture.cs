using System;

namespace QuameRio;

/// <summary>
/// A square texture that glyph bitmaps are packed into, in lines: each line has one height and
/// fills from the left; lines stack from the top.
/// </summary>
public abstract class FontTexture : IDisposable {
	protected FontTexture(int size) {
		Size = size;
	}

	/// <summary>Width and height in pixels.</summary>
	public int Size { get; }

	public abstract uint Id { get; }

	readonly System.Collections.Generic.List<FontAllocationLine> _lines = new System.Collections.Generic.List<FontAllocationLine>();
	int _nexty;

	/// <summary>
	/// Room for a w x h glyph in a line at least h and at most h+2 high; false when no such line
	/// has room.
	/// </summary>
	public bool Allocate(int w, int h, out int x, out int y) {
		foreach (var line in _lines) {
			if (line.Height >= h && line.Height <= h + 2 && Allocate(line, w, out x, out y))
				return true;
		}
		x = y = 0;
		return false;
	}

	/// <summary>Starts a line of height h below the others; null when the texture is full.</summary>
	public FontAllocationLine NewLine(int h) {
		if (_nexty + h > Size)
			return null;
		var line = new FontAllocationLine { Y = _nexty, Width = 0, Height = h };
		_nexty += h;
		_lines.Add(line);
		return line;
	}

	/// <summary>Room for a glyph w wide at the end of line; false when the line is full.</summary>
	public bool Allocate(FontAllocationLine line, int w, out int x, out int y) {
		if (line.Width + w > Size) {
			x = y = 0;
			return false;
		}
		x = line.Width;
		y = line.Y;
		line.Width += w;
		return true;
	}

	/// <summary>Writes an 8-bit alpha bitmap of w x h at x, y.</summary>
	public abstract void Update(int x, int y, int w, int h, nint buf);

	public abstract void Dispose();
}

/// <summary>A font texture on the engine's device: one 8-bit (red) channel, read as alpha.</summary>
public class FontDeviceTexture : FontTexture {
	public const int TextureSize = 1024;

	readonly DeviceTexture _texture;

	public FontDeviceTexture(Engine e) : base(TextureSize) {
		_texture = e.DeviceTarget.GetAndBindTexture(OpenGL.Gl.GL_R8, OpenGL.Gl.GL_RED, TextureSize * TextureSize, false, TextureSize, TextureSize, false, false, false, null, true);
	}

	public override uint Id => _texture.Id;

	public override void Update(int x, int y, int w, int h, nint buf) {
		_texture.Update(x, y, w, h, buf, 1, 1);
	}

	public override void Dispose() {
		_texture.Dispose();
	}
}
