namespace QuameRio {
	// Where a label places its text: a vertical and a horizontal text alignment in one name
	// (LabelBase.ParseAlignment reads the style's "alignment" value into it).
	public enum ContentAlignment {
		TopLeft,
		TopCenter,
		TopRight,
		TopJustify,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		MiddleJustify,
		BottomLeft,
		BottomCenter,
		BottomRight,
		BottomJustify,
	}
}
