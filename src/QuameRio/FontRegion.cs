using System.Drawing;

namespace QuameRio;

/// <summary>
/// Represents a named region in a text block.
/// </summary>
public class FontRegion {
	
	/// <summary>
	/// A name used to identify the region.
	/// </summary>
	public string Name {get;}

	/// <summary>
	/// The bitmap-pixel rectangles of the glyphs comprising the region.
	/// </summary>
	public List<RectangleF> HitBoxes {get;}

	public FontRegion(string name) {
		Name = name;
		// Starts empty, and the text layout is expected to fill in the boxes.
		HitBoxes = new List<RectangleF>();
	}
}
