namespace QuameRio;

using Caltevia;

/// <summary>
/// Represents a font to be used when rendering text with Engine
/// </summary>
public class TextFont {

	public string Name     {get;}
	public string FontName {get;}
	public Font   Font     {get;}
	public float  Size     {get;}
	public float  Stroke   {get;}

	public TextFont(Engine e,string name, string fontname,float size,float stroke) {
		Name = name;
		FontName = fontname;
		Size = size;
		Stroke = stroke;
		_e = e;
		// Throws if the engine's font source is not a FontSource.
		Font = ((FontSource)e.FontSource).GetFont(fontname,size,stroke);
	}

	/// <summary>
	/// For logging. Omits Stroke, so fonts that differ only in stroke look the same.
	/// </summary>
	public override string ToString() => string.Format("TextFont: name:{0} sz:{1} fontname:{2}",Name,Size,FontName);

	private Engine _e;
}
