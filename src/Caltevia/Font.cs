using System;
using System.Collections.Generic;
namespace Caltevia;

/// <summary>
/// A full physically realized font, with name, size, and stroke.
/// </summary>
public abstract class Font : IEquatable<Font>
{
  public Font(string name, float size, float stroke)
  {
    Name = name;
    Size = size;
    Stroke = stroke;
  }

  /// <summary>
  /// Get a clone of this font. `size` and `stroke` can be overwridden.
  /// </summary>
  public abstract Font Clone(float? size = null, float? stroke = null);

  /// <summary>
  /// Is this font a fallback that could be replaced?
  /// </summary>
  public bool HasFallback { get; protected set; }

  /// <summary>
  /// Shapes the given characters into glyphs.
  /// </summary>
  public abstract IEnumerable<Glyph> ShapeString(uint[] utf32Chars, int utf32UsedLength, int offset, int length, string language, bool useFallback, out int xAdvance64ths, out int fontBaseline, out int fontHeight, out int fontUnderlinePosition, out int fontUnderlineThickness, out int fontGlyphCount, out int fontMissingGlyphCount, bool debug = false);

  /// <summary>
  /// "Name" of the font (e.g. FiraSans)
  /// </summary>
  public string Name { get; }

  /// <summary>
  /// Size of the font
  /// </summary>
  public float Size { get; }

  /// <summary>
  /// Stroke of the font
  /// </summary>
  public float Stroke { get; }

  public override bool Equals(object obj)
  {
    return Equals(obj as Font);
  }

  public bool Equals(Font other)
  {
    // Equality and the hash use Name, Size and Stroke.
    if (other == null) return false;

    return Name == other.Name &&
           Size == other.Size &&
           Stroke == other.Stroke;
  }

  public override int GetHashCode()
  {
    // XOR of the three hashes; consistent with Equals because both use Name, Size and Stroke.
    return (Name?.GetHashCode() ?? 0) ^ Size.GetHashCode() ^ Stroke.GetHashCode();
  }

  public static bool operator ==(Font left, Font right)
  {
    // Reference-null check with "is" avoids recursing into this operator; null equals only null.
    if (left is null)
      if (right is null)
        return true;
      else
        return false;
    return left.Equals(right);
  }

  public static bool operator !=(Font left, Font right)
  {
    return !(left == right);
  }
}
