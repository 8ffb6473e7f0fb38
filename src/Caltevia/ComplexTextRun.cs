using Meltelio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Fribidi.FBD;
namespace Caltevia;

public class ComplexTextRun
{
  private IEnumerable<ComplexTextRun> _cachedWordRuns;
  private IEnumerable<Glyph> _cachedGlyphs;
  private float _cachedGlyphDisplayScale;
  private float _cachedGlyphFontScale;

  public ComplexTextRun(uint[] chars, uint[] visualChars, int offset, int length, ComplexTextFormat[] formatMap, int[] visual2LogicalMap, int maxBidiEmbeddingLevel = 0, RunType type = RunType.Text, int logicalOrder = 0, int visualOrder = 0)
  {
    Type = type;
    Utf32Chars = chars;
    Utf32VisualChars = visualChars;
    Offset = offset;
    Length = length;
    LogicalFormatMap = formatMap;
    Visual2LogicalMap = visual2LogicalMap;
    MaxBidiEmbeddingLevel = maxBidiEmbeddingLevel;
    LogicalOrder = logicalOrder;
    VisualOrder = visualOrder;
    ShapedFontBaseline = 0;
    ShapedFontHeight = 0;
    ShapedXAdvance64ths = 0;
    ExtraXAdvance64ths = 0;
    ShapedGlyphCount = 0;
    ShapedMissingGlyphCount = 0;
    ShapedUnderlineCount = 0;

    _cachedWordRuns = null;
    _cachedGlyphs = null;
    _cachedGlyphDisplayScale = 0;
    _cachedGlyphFontScale = 0;
  }

  public RunType Type { get; }
  public uint[] Utf32Chars { get; }
  public uint[] Utf32VisualChars { get; }

  public int Offset { get; }
  public int Length { get; }
  public ComplexTextFormat[] LogicalFormatMap { get; }
  public int[] Visual2LogicalMap { get; }
  public int LogicalOrder { get; }
  public int VisualOrder { get; }

  #region Bidi
  public int MaxBidiEmbeddingLevel { get; private set; }

  #endregion

  #region Shaping

  public int ShapedFontBaseline { get; private set; }
  public int ShapedFontHeight { get; private set; }
  public int ShapedFontUnderlinePosition { get; private set; }
  public int ShapedFontUnderlineThickness { get; private set; }
  public int ShapedXAdvance64ths { get; private set; }
  public int ExtraXAdvance64ths { get; set; } // For customized spaces, not replaceable by shaping
  public int TotalXAdvance64ths => ShapedXAdvance64ths + ExtraXAdvance64ths;
  public int ShapedGlyphCount { get; private set; }
  public int ShapedMissingGlyphCount { get; private set; }
  public int ShapedUnderlineCount { get; private set; }
  public IEnumerable<Glyph> ShapedGlyphs => _cachedGlyphs;
  #endregion

  /// <summary>
  /// Breakable spaces are ASCII space, tab through carriage return, and NEL; non-breaking spaces
  /// stay inside words.
  /// </summary>
  private static bool IsBreakableSpace(uint codepoint)
  {
    return codepoint switch
    {
      ' ' or
      >= 0x09 and <= 0x0d or
      0x85 => true,
      _ => false,
    };
  }

  private static bool IsIdeographic(uint codepoint)
  {
    return codepoint switch
    {
      0x3000 or // Ideographic space
      >= 0x2e80 and <= 0x2fff or // CJK and Kangxi Radicals
      >= 0x3040 and <= 0x309f or // Hiragana
      >= 0x30a0 and <= 0x30ff or // Katakana letters
      >= 0x3400 and <= 0x4db5 or // CJK Ext A
      >= 0x4e00 and <= 0x9fbb or // CJK Ideographs
      >= 0xf900 and <= 0xfad9 or // CJK Compatibility Ideographs
      >= 0xA000 and <= 0xA48F or // Yi Syllables Period
      >= 0xA490 and <= 0xA4CF or // Yi Radicals Period
      >= 0xfe62 and <= 0xfe66 or // Small Form Variants
      >= 0xFF10 and <= 0xFF19 or // Fullwidth digits
      >= 0x20000 and <= 0x2a6d6 or
      >= 0x2f800 and <= 0x2fa1d => true,
      _ => false,
    };
  }

  /// <summary>
  /// Kana voicing marks attach to the preceding kana so they never start a word run of their own.
  /// </summary>
  private static bool IsCombiningKanaMark(uint codepoint)
  {
    return codepoint == 0x3099 || codepoint == 0x309a;
  }

  public IEnumerable<ComplexTextRun> GetWordRuns()
  {
    return _cachedWordRuns ?? GenerateCachedWordRuns();
  }

  /// <summary>
  /// Results are cached, so later changes to the character arrays or format map are not seen by
  /// GetWordRuns.
  /// </summary>
  private IEnumerable<ComplexTextRun> GenerateCachedWordRuns()
  {
    // Early escape for vertical space runs
    if (Type == RunType.VerticalSpace)
    {
      _cachedWordRuns = new ComplexTextRun[] { this };
      return _cachedWordRuns;
    }

    List<ComplexTextRun> newWordRuns = [];

    // Compute the inclusive intergral visual space counts between the logical endpoints of the visual run
    int[] visualSpaceCounts = null;
    if (MaxBidiEmbeddingLevel > 0) // optimization for non-bidi text
    {
      // Prefix sums over logical order: visualSpaceCounts[b+1] - visualSpaceCounts[a] is the
      // number of breakable spaces in logical positions a..b.
      visualSpaceCounts = new int[Length + 1];

      for (int i = 0; i < Length; ++i)
      {
        visualSpaceCounts[i + 1] = visualSpaceCounts[i] + (IsBreakableSpace(Utf32Chars[Offset + i]) ? 1 : 0);
      }
    }

    for (int i = Offset; i < Offset + Length; /* nada */)
    {
      int wordLength = 1;
      // Visual2LogicalMap holds indices into the whole string, so Offset is removed to index the
      // prefix array.
      int wordLogicalFrom = Visual2LogicalMap[i] - Offset; // subtract here since Visual2LogicalMap holds absolute offsets
      int wordLogicalTo = wordLogicalFrom;
      uint codepoint = Utf32VisualChars[i];
      bool isSpace = IsBreakableSpace(codepoint);
      bool wasIdeographic = IsIdeographic(codepoint);
      Glyph replacementGlyph = FormatForVisualIndex(i).ReplacementGlyph;
      RunType type = isSpace ? RunType.Whitespace : RunType.Text;

      // Keep adding to words as long as we are adding the same type of space + do not change replacement glyphs
      while (i + wordLength < Offset + Length && IsBreakableSpace(Utf32VisualChars[i + wordLength]) == isSpace && FormatForVisualIndex(i + wordLength).ReplacementGlyph == replacementGlyph)
      {
        if (visualSpaceCounts != null && !isSpace)
        {
          // Accumulate logical from/to indices to check if the run has now broken its logical continuity
          int newLogical = Visual2LogicalMap[i + wordLength] - Offset;
          int newFrom = Math.Min(wordLogicalFrom, newLogical);
          int newTo = Math.Max(wordLogicalTo, newLogical);

          // Uh-oh, logical continuity broken, new word run
          if (visualSpaceCounts[newTo + 1] - visualSpaceCounts[newFrom] != 0) break;

          wordLogicalFrom = newFrom;
          wordLogicalTo = newTo;
        }

        uint newCodepoint = Utf32VisualChars[i + wordLength];

        // Special case for combining kana marks
        if (IsCombiningKanaMark(newCodepoint))
        {
          ++wordLength;
          continue;
        }

        bool isIdeographic = IsIdeographic(newCodepoint);
        // Two ideographic codepoints adjacent to each other must be in separate word runs
        if (wasIdeographic && isIdeographic) break;

        wasIdeographic = isIdeographic;
        ++wordLength;
      }

      ComplexTextRun wordRun = new(Utf32Chars, Utf32VisualChars,
        i, wordLength, LogicalFormatMap, Visual2LogicalMap,
        MaxBidiEmbeddingLevel, type, Visual2LogicalMap[i], i);
      newWordRuns.Add(wordRun);
      i += wordLength;
    }

    if (MaxBidiEmbeddingLevel > 0) // optimization for non-bidi text
    {
      // Reconstruct a logical ordering instead of a visual ordering for consistency
      newWordRuns.Sort((x, y) => x.LogicalOrder.CompareTo(y.LogicalOrder));
    }

    _cachedWordRuns = newWordRuns;
    return _cachedWordRuns;
  }

  public ComplexTextFormat FormatForVisualIndex(int visualIndex)
  {
    return LogicalFormatMap[Visual2LogicalMap[visualIndex]];
  }

  /// <summary>
  /// Process the bidi formatting, using fribidi.
  /// </summary>
  public unsafe void ProcessBidi()
  {
    fixed (uint* pUtf32Ptr = Utf32Chars)
    fixed (uint* pUtf32VisualPtr = Utf32VisualChars)
    fixed (int* pVisual2LogicalMap = Visual2LogicalMap)
    {
      // Passed by ref; fribidi may replace it with the resolved paragraph direction, which is then
      // discarded.
      int baseDir = 110;
      // fribidi_log2vis returns the maximum embedding level plus one, so subtracting one gives 0
      // for pure left-to-right text, which later skips bidi work.
      MaxBidiEmbeddingLevel = fribidi_log2vis(pUtf32Ptr + Offset, Length,
        ref baseDir, pUtf32VisualPtr + Offset, null, pVisual2LogicalMap + Offset, null) - 1;

      // Adjust logical order map to be relative to the entire string
      if (Offset > 0)
      {
        for (int i = 0; i < Length; ++i)
        {
          *(pVisual2LogicalMap + (Offset + i)) += Offset;
        }
      }
    }
  }

  public void Shape(float displayScale, float fontScale, bool fontFallback, string language, bool debug = false)
  {
    // Early escape if we've already cached this format
    if (_cachedGlyphs != null && _cachedGlyphDisplayScale == displayScale &&
        _cachedGlyphFontScale == fontScale)
    {
      return;
    }

    // All glyphs of this run
    IEnumerable<Glyph> glyphs = null;
    // Total number of found glyphs
    int glyphCount = 0;
    // Total number of missing glyphs
    int missingGlyphCount = 0;
    // Total number of adjacent glyphs that should be underlined and should share underline coordinates
    int underlineCount = 0;
    // Total x advance
    int xAdvance64ths = 0;
    // Font Baseline
    int fontBaseline = 0;
    // Font Height
    int fontHeight = 0;
    // Font Underline Position
    int fontUnderlinePosition = 0;
    // Font Underline Thickness
    int fontUnderlineThickness = 0;

    for (int i = Offset; i < Offset + Length;)
    {
      int runLength = 1;

      IEnumerable<Glyph> runGlyphs;
      ComplexTextFormat prevFormat = FormatForVisualIndex(i);

      // A replacement glyph contributes its own advance and one glyph, but no baseline or height.
      if (prevFormat.ReplacementGlyph != null)
      {
        // Replacement glyphs remain a run on their own
        runGlyphs = [prevFormat.ReplacementGlyph];
        xAdvance64ths += prevFormat.ReplacementGlyph.Advance64ths;
        ++glyphCount;
      }
      else
      {
        // Assume that a run's underline setting is determined by the first codepoint
        bool underline = prevFormat.Underline || prevFormat.HoverUnderline;

        // Try to join together as many adjacent codepoints as possible with the same settings
        for (; i + runLength < Offset + Length; ++runLength)
        {
          ComplexTextFormat format = FormatForVisualIndex(i + runLength);

          // Font is compared with the overloaded ==, so only fonts with the same name, size and
          // stroke join one shaping call.
          if (format.Font != prevFormat.Font) break;
          if (format.Underline || format.HoverUnderline) underline = true;
        }

        // The whole visual buffer is passed with offset and length so the shaper can see
        // surrounding context.
        runGlyphs = prevFormat.Font.ShapeString(Utf32VisualChars, Utf32VisualChars.Length, i, runLength, language, fontFallback,
          out int runXAdvance64ths, out int runBaseline, out int runHeight, out int runUnderlinePosition, out int runUnderlineThickness, out int runGlyphCount, out int runMissingGlyphCount, debug);
        xAdvance64ths += runXAdvance64ths;
        fontBaseline = Math.Max(fontBaseline, runBaseline);
        fontHeight = Math.Max(fontHeight, runHeight);
        // Min keeps the lowest underline position, usually negative below the baseline, so one
        // underline clears every font in the run.
        fontUnderlinePosition = Math.Min(fontUnderlinePosition, runUnderlinePosition);
        fontUnderlineThickness = Math.Max(fontUnderlineThickness, runUnderlineThickness);
        glyphCount += runGlyphCount;
        missingGlyphCount += runMissingGlyphCount;

        // The whole run is underlined all-or-nothing, even if some of the constituent runs are not underlined.
        if (underline)
        {
          underlineCount += runGlyphCount;
        }
      }
      // Concat with the rest
      glyphs = glyphs != null ? glyphs.Concat(runGlyphs) : runGlyphs;
      i += runLength;
    }

    ShapedXAdvance64ths = xAdvance64ths;
    ShapedFontBaseline = fontBaseline;
    ShapedFontHeight = fontHeight;
    ShapedFontUnderlinePosition = fontUnderlinePosition;
    ShapedFontUnderlineThickness = fontUnderlineThickness;
    ShapedGlyphCount = glyphCount;
    ShapedMissingGlyphCount = missingGlyphCount;
    ShapedUnderlineCount = underlineCount;
    // Concatenated sequences are materialized once so later enumerations do not reshape or rebuild
    // the chain.
    _cachedGlyphs = glyphs as Glyph[];
    if (_cachedGlyphs == null) _cachedGlyphs = glyphs?.ToList() ?? new List<Glyph>();
    _cachedGlyphDisplayScale = displayScale;
  }

  public override string ToString()
  {
    // Four bytes per UTF-32 code unit; a run of 5 characters copies 20 bytes starting at byte
    // Offset*4.
    byte[] bytes = new byte[Length * 4];
    Buffer.BlockCopy(Utf32Chars, Offset * 4, bytes, 0, Length * 4);
    return Encoding.UTF32.GetString(bytes);
  }

  public string VisualString()
  {
    byte[] bytes = new byte[Length * 4];
    Buffer.BlockCopy(Utf32VisualChars, Offset * 4, bytes, 0, Length * 4);
    return Encoding.UTF32.GetString(bytes);
  }

  public enum RunType
  {
    Text,
    Whitespace,
    VerticalSpace,
    Format,
    /// <summary>List bullets and numbers, drawn like text.</summary>
    BulletsAndNumbers
  }
}
