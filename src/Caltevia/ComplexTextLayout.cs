/*
 * Holds the output of laying out complex text: each line keeps its runs, its width and x offset in
 * 64ths, its whole-unit height and y offset, its baseline and its underline metrics. The result
 * bundles the lines with the region names, glyph, missing-glyph and underline counts, consumed and
 * available size, and clipping flags. Nearly everything is fixed at construction; only a line's
 * offsets can be changed afterwards.
 */
using System.Collections.Generic;
namespace Caltevia;

/// <summary>
/// A fully laid-out line of glyphs laid out in horizontal writing direction from left to right.
/// </summary>
public class ComplexTextLayoutLine
{
  public ComplexTextLayoutLine(IEnumerable<ComplexTextRun> runs, int width64ths, int height, int xOffset64ths, int yOffset, int baseline, int underlinePosition, int underlineThickness)
  {
    Runs = runs;
    Width64ths = width64ths;
    Height = height;
    XOffset64ths = xOffset64ths;
    YOffset = yOffset;
    // AlignedYOffset starts equal to YOffset but has a public setter, so alignment can move it
    // while YOffset keeps the unaligned position.
    AlignedYOffset = yOffset;
    Baseline = baseline;
    UnderlinePosition = underlinePosition;
    UnderlineThickness = underlineThickness;
  }

  /// <summary>
  /// Takes every metric from the run's shaping results, so Shape should run first; an unshaped run
  /// gives zeros. Width uses TotalXAdvance64ths, which includes ExtraXAdvance64ths: shaped 640 plus
  /// extra 64 gives a Width64ths of 704.
  /// </summary>
  public ComplexTextLayoutLine(ComplexTextRun run, int xOffset64ths, int yOffset)
  {
    Runs = [run];
    Width64ths = run.TotalXAdvance64ths;
    Height = run.ShapedFontHeight;
    XOffset64ths = xOffset64ths;
    YOffset = yOffset;
    AlignedYOffset = yOffset;
    Baseline = run.ShapedFontBaseline;
    UnderlinePosition = run.ShapedFontUnderlinePosition;
    UnderlineThickness = run.ShapedFontUnderlineThickness;
  }

  public IEnumerable<ComplexTextRun> Runs { get; }
  public int Width64ths { get; }
  public int Height { get; }
  /// <summary>
  /// XOffset64ths and YOffset can be reassigned only within the assembly, after the line is built.
  /// </summary>
  public int XOffset64ths { get; internal set; }
  public int YOffset { get; internal set; }
  public int AlignedYOffset { get; set; }
  public int Baseline { get; }
  public int UnderlinePosition { get; }
  public int UnderlineThickness { get; }
}

/// <summary>
/// The result of laying out complex text.
/// </summary>
public class ComplexTextLayoutResult
{
  public ComplexTextLayoutResult(IEnumerable<ComplexTextLayoutLine> lines, List<string> regions, int glyphCount, int missingGlyphCount, int underlineCount, int widthConsumed, int heightConsumed, int widthAvailable, int heightAvailable, bool horizontallyClipped, bool verticallyClipped)
  {
    Lines = lines;
    Regions = regions;
    GlyphCount = glyphCount;
    MissingGlyphCount = missingGlyphCount;
    UnderlineCount = underlineCount;
    WidthConsumed = widthConsumed;
    HeightConsumed = heightConsumed;
    WidthAvailable = widthAvailable;
    HeightAvailable = heightAvailable;
    HorizontallyClipped = horizontallyClipped;
    VerticallyClipped = verticallyClipped;
  }

  public IEnumerable<ComplexTextLayoutLine> Lines { get; }

  public List<string> Regions { get; }

  public int GlyphCount { get; }

  public int MissingGlyphCount { get; }

  public int UnderlineCount { get; }

  public int WidthConsumed { get; }

  public int HeightConsumed { get; }

  public int WidthAvailable { get; }

  public int HeightAvailable { get; }

  public bool HorizontallyClipped { get; }

  public bool VerticallyClipped { get; }
}
