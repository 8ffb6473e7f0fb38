using Caltevia;

namespace QuameRio;

/// <summary>
/// The text format of the UI's labels. Beside the font and region codes it reads the markup's
/// own: [s:style] takes the font and colours of a style, [c:color] a colour (a name or #hex),
/// [i:icon] puts an icon inline. Names are looked up in the load context.
/// </summary>
public class ComplexZendazoTextFormat : ComplexTextFormat {
	readonly LoadContext _loadcontext;
	readonly bool _linear;

	/// <param name="linear">colours are given to the renderer in linear space</param>
	public ComplexZendazoTextFormat(LoadContext loadcontext, FontSource fontSource, Font font, uint color, bool linear, bool underline, bool hoverUnderline)
		: base(fontSource, font, color, underline, hoverUnderline) {
		_loadcontext = loadcontext;
		_linear = linear;
	}

	protected override void ApplyFormatString(string formatString) {
		if (string.IsNullOrEmpty(formatString)) return;
		string value = (formatString.Length > 2 && formatString[1] == ':') ? formatString[2..] : string.Empty;
		switch (formatString[0]) {
			case 's': {
				var lookup = Style.GetStyles(null, null, value, _loadcontext, false);
				var font = _loadcontext.Engine.GetFont(Style.GetFont(lookup, WidgetState.Empty))?.Font;
				if (font != null)
					Font = font;
				var color = Style.GetColor(lookup, WidgetState.Empty);
				if (color != null)
					Color = HoverColor = _loadcontext.ParseColor(color, true).ToOGL(_linear);
				var hovercolor = Style.GetColor(lookup, WidgetState.HoveredState);
				if (hovercolor != null)
					HoverColor = _loadcontext.ParseColor(hovercolor, true).ToOGL(_linear);
				break;
			}
			case 'c':
				Color = HoverColor = _loadcontext.ParseColor(value, true).ToOGL(_linear);
				break;
			case 'i': {
				var icon = _loadcontext.GetIcon(value);
				var advance = (int)System.Math.Round(icon.Size.Width * _loadcontext.Engine.FontEngine.DisplayScale * 64);
				ReplacementGlyph = new PlaceholderGlyph(new IconGlyph(icon, IconGlyph.IconAlignment.Centered, 0), advance);
				break;
			}
			default:
				base.ApplyFormatString(formatString);
				break;
		}
	}
}
