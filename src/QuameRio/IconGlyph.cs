using Icon = Meltelio.Icon;

namespace QuameRio;

/// <summary>
/// An icon placed inline in text (a placeholder glyph's object): where it sits against the
/// baseline, and an extra offset upward in engine units.
/// </summary>
public class IconGlyph {
	public enum IconAlignment {
		Above,
		Centered,
		Below,
	}

	public IconGlyph(Icon icon, IconAlignment alignment, float offset) {
		Icon = icon;
		Alignment = alignment;
		Offset = offset;
	}

	public Icon Icon { get; }
	public IconAlignment Alignment { get; }
	public float Offset { get; }
}
