using System;
namespace Caltevia;

/// <summary>
/// A text format (color, font) for a certain complex text run.
/// </summary>
public class ComplexTextFormat
{
  /// <summary>
  /// Construct a new format for text
  /// </summary>
  /// <param name="fontSource">Where to get fonts</param>
  /// <param name="font">Font to use</param>
  /// <param name="color">Color to use in RGBA format</param>
  public ComplexTextFormat(FontSource fontSource, Font font, uint color = 0xffffffff, bool underline = false, bool hoverUnderline = false)
  {
    FontSource = fontSource;
    Font = font;
    Color = color;
    // Hover color starts equal to the normal color, so hovering changes nothing unless a subclass
    // sets it.
    HoverColor = color;
    Underline = underline;
    HoverUnderline = hoverUnderline;
    ReplacementGlyph = null;
  }

  /// <summary>
  /// Font source.
  /// </summary>
  public FontSource FontSource { get; }

  /// <summary>
  /// Font format to be used.
  /// </summary>
  public Font Font { get; protected set; }

  /// <summary>
  /// Initial Color (4 bytes, RGBA order).
  /// </summary>
  public uint Color { get; protected set; }

  /// <summary>
  /// Color on mouseover (4 bytes, RGBA order).
  /// </summary>
  public uint HoverColor { get; protected set; }

  /// <summary>
  /// Is underline-styled?
  /// </summary>
  public bool Underline { get; protected set; }

  /// <summary>
  /// Is underline style on mouseover?
  /// </summary>
  public bool HoverUnderline { get; protected set; }

  /// <summary>
  /// Region (for region-based color/mouseover styling)
  /// </summary>
  public string Region { get; protected set; }

  /// <summary>
  /// Replacement glyph (for embedded image/etc.)
  /// </summary>
  public Glyph ReplacementGlyph { get; protected set; }

  /// <summary>
  /// Helper
  /// </summary>
  protected virtual void ApplyFormatString(string formatString)
  {
    if (string.IsNullOrEmpty(formatString)) return;

    char firstChar = formatString[0];
    // A value needs at least "x:" plus one character; "f:" alone or "f" gives an empty value.
    string value = (formatString.Length > 2 && formatString[1] == ':') ? formatString[2..] : string.Empty;

    switch (firstChar)
    {
      // On a failed lookup the previous font stays in effect rather than becoming null.
      case 'f': // Font
        Font font = FontSource.GetFont(value);
        if (font != null)
        {
          Font = font;
        }
        else
        {
          Console.WriteLine("Unable to get font " + value + " from font source :(");
        }
        break;
      case 'r': // Region
        Region = value;
        break;
    }
  }

  /// <summary>
  /// Copies or clones the object and applies the given format string.
  /// </summary>
  public ComplexTextFormat CopyAndApplyFormatString(string formatString, string text)
  {
    // Shallow copy: the clone shares FontSource, Font and ReplacementGlyph references with this
    // format, so only reassigned properties diverge.
    ComplexTextFormat format = (ComplexTextFormat)MemberwiseClone();
    // Any exception from a format code is logged and the partially applied copy is still returned.
    try
    {
      format.ApplyFormatString(formatString);
    }
    catch (Exception ex)
    {

      Base.Log.WriteWarning($"Error applying format string: \"{ex.Message}\" for text \"{text}\", try proceeding");
    }
    return format;
  }

  public ComplexTextFormat CopyWithFontSize(float fontSize)
  {
    ComplexTextFormat format = (ComplexTextFormat)MemberwiseClone();
    // Only the size is overridden; Clone keeps the stroke when no stroke is passed.
    format.Font = Font.Clone(fontSize);
    return format;
  }

  public override string ToString()
  {
    return $"{Font.Name}, color: {Color:x8}, hovercolor: {HoverColor:x8}, underline: {Underline}, hoverunderline: {HoverUnderline}, region: {Region}";
  }
}
