/*
 * Lays out a string, optionally marked up with bracketed format tags, into lines of shaped runs
 * that fit an available width and height. ProcessText turns the text into UTF-32 code points with
 * a per-code-point format map and splits it into bidi-processed paragraph runs. LayoutInternal
 * takes each paragraph's word runs, shapes them, packs them into lines, optionally splits long
 * words through BreakWordsWiderThan, justifies whitespace, and finally applies alignment offsets.
 * The result is cached. Setters that change the text input call ResetTextProcessing, and setters
 * that change only geometry call ClearCachedLayout. Realign moves cached lines into a new box
 * without wrapping them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Caltevia
{
	public class ComplexTextLayout
	{
		#region Constructor

		/// <summary>
		/// Starts with no line limit, wrapping on, the largest allowed box and leading spaces
		/// eaten; all derived arrays stay null until the first Layout call runs ProcessText.
		/// </summary>
		public ComplexTextLayout(Engine engine,
			ComplexTextFormat defaultFormat = null,
			HorizontalTextAlignment hAlign = HorizontalTextAlignment.Left,
			VerticalTextAlignment vAlign = VerticalTextAlignment.Top)
		{
			Engine = engine;
			_horizontalTextAlignment = hAlign;
			_verticalTextAlignment = vAlign;
			_maxLines = int.MaxValue;
			_wrapLines = true;
			_widthAvailable = MaxLayoutWidth;
			_heightAvailable = MaxLayoutHeight;
			_extraLineSpacing = 0;
			_secondLineIndent = 0;
			_ellipsifyIfClipped = false;
			_text = null;
			_defaultFormat = defaultFormat;
			_isFormatted = false;
			_utf32 = null;
			_utf32Visual = null;
			_formats = null;
			_logicalFormatMap = null;
			_visual2LogicalMap = null;
			_eatLeadingSpaces = true;
			_cachedLayoutResults = null;
		}

		#endregion Constructor

		#region Fields

		private const string TAG = "ComplexTextLayout";
		private string _text;
		private bool _allcaps;
		private string _language;
		private ComplexTextFormat _defaultFormat;
		private List<ComplexTextFormat> _formats;
		private bool _isFormatted;
		private bool _eatLeadingSpaces;
		private HorizontalTextAlignment _horizontalTextAlignment;
		public VerticalTextAlignment _verticalTextAlignment;
		private int _maxLines;
		private bool _wrapLines;
		private bool _breakLongWords;
		private int _widthAvailable;
		private int _heightAvailable;
		private float _extraLineSpacing;
		private float _secondLineIndent;
		private bool _ellipsifyIfClipped;
		/// <summary>
		/// Logical code points, one per surrogate pair or char, so the used length never exceeds
		/// _text.Length; slots past the last written index stay zero.
		/// </summary>
		private uint[] _utf32;
		private uint[] _utf32Visual;
		/// <summary>
		/// _regionsSet only guards against duplicates, while _regions keeps each region in the
		/// order it first appears (the default format's region comes first).
		/// </summary>
		private HashSet<string> _regionsSet;
		private List<string> _regions;
		/// <summary>
		/// Indexed by code-point position and filled for every stored code point, including the '*'
		/// placeholders that replacement glyphs occupy.
		/// </summary>
		private ComplexTextFormat[] _logicalFormatMap;
		private int[] _visual2LogicalMap;
		/// <summary>
		/// Returned as is by Layout, LayoutInternal and Realign until a setter or ClearCachedLayout
		/// nulls it.
		/// </summary>
		private ComplexTextLayoutResult _cachedLayoutResults;

		#endregion Fields

		#region Properties

		public Engine Engine { get; }
		public bool Debug { get; set; }

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				// Strings compare by value here, so assigning equal text keeps both the processed
				// text and the cached layout.
				if (_text == value)
				{
					return;
				}

				_text = value;
				ResetTextProcessing();
			}
		}

		public bool AllCaps
		{
			get { return _allcaps; }
			set
			{
				if (_allcaps == value)
				{
					return;
				}
				_allcaps = value;
				ResetTextProcessing();
			}
		}

		public string Language
		{
			get { return _language; }
			set
			{
				if (_language == value)
				{
					return;
				}
				_language = value;
				// The language reaches only the Shape calls and not ProcessText, so clearing the
				// cached layout is enough.
				_cachedLayoutResults = null;
			}
		}

		public ComplexTextFormat DefaultFormat
		{
			get
			{
				return _defaultFormat;
			}
			set
			{
				// The check is by reference, so assigning a different instance with equal settings
				// still reprocesses the text.
				if (ReferenceEquals(_defaultFormat, value))
				{
					return;
				}

				_defaultFormat = value;
				ResetTextProcessing();
			}
		}

		/// <summary>
		/// Null until ProcessText runs; it then holds the default format first and each format
		/// later pushed by a tag, but not formats that carry a replacement glyph.
		/// </summary>
		public List<ComplexTextFormat> Formats
		{
			get
			{
				return _formats;
			}
		}

		public bool IsFormatted
		{
			get
			{
				return _isFormatted;
			}
			set
			{
				if (_isFormatted == value)
				{
					return;
				}

				_isFormatted = value;
				ResetTextProcessing();
			}
		}

		public bool EatLeadingSpaces
		{
			get
			{
				return _eatLeadingSpaces;
			}
			set
			{
				if (_eatLeadingSpaces == value)
				{
					return;
				}

				_eatLeadingSpaces = value;
				ResetTextProcessing();
			}
		}

		public HorizontalTextAlignment HorizontalTextAlignment
		{
			get { return _horizontalTextAlignment; }
			set
			{
				if (_horizontalTextAlignment == value)
				{
					return;
				}
				_horizontalTextAlignment = value;
				ClearCachedLayout();
			}
		}

		public VerticalTextAlignment VerticalTextAlignment
		{
			get { return _verticalTextAlignment; }
			set
			{
				if (_verticalTextAlignment == value)
				{
					return;
				}
				_verticalTextAlignment = value;
				ClearCachedLayout();
			}
		}

		public int MaxLines
		{
			get { return _maxLines; }
			set
			{
				// Zero or a negative value means no line limit.
				if (value < 1)
				{
					value = int.MaxValue;
				}
				if (_maxLines == value)
				{
					return;
				}
				_maxLines = value;
				ClearCachedLayout();
			}
		}

		public bool WrapLines
		{
			get
			{
				return _wrapLines;
			}
			set
			{
				if (value == _wrapLines)
				{
					return;
				}

				_wrapLines = value;
				ClearCachedLayout();
			}
		}

		public bool BreakLongWords
		{
			get
			{
				return _breakLongWords;
			}
			set
			{
				if (value == _breakLongWords)
				{
					return;
				}

				_breakLongWords = value;
				ClearCachedLayout();
			}
		}

		/// <summary>
		/// Equals 2^25 − 1, so widthAvailable &lt;&lt; 6 gives at most 2147483584, which stays
		/// below int.MaxValue.
		/// </summary>
		public static int MaxLayoutWidth { get { return 33554431; } }

		public int WidthAvailable
		{
			get { return _widthAvailable; }
			set
			{
				value = Math.Min(value, MaxLayoutWidth);
				if (_widthAvailable == value)
				{
					return;
				}
				// After clamping, a value of zero or less falls back to the widest layout, not an
				// empty box.
				_widthAvailable = value > 0 ? value : MaxLayoutWidth;
				ClearCachedLayout();
			}
		}

		public static int MaxLayoutHeight { get { return int.MaxValue; } }

		public int HeightAvailable
		{
			get { return _heightAvailable; }
			set
			{
				if (_heightAvailable == value)
				{
					return;
				}
				_heightAvailable = value;
				ClearCachedLayout();
			}
		}

		/// <summary>
		/// Converted through Engine.ConvertToPixels and added before every line except the first.
		/// </summary>
		public float ExtraLineSpacing
		{
			get { return _extraLineSpacing; }
			set
			{
				if (_extraLineSpacing == value)
				{
					return;
				}
				_extraLineSpacing = value;
				ClearCachedLayout();
			}
		}

		public float SecondLineIndent
		{
			get { return _secondLineIndent; }
			set
			{
				if (_secondLineIndent == value)
				{
					return;
				}
				_secondLineIndent = value;
				ClearCachedLayout();
			}
		}

		public bool EllipsifyIfClipped
		{
			get { return _ellipsifyIfClipped; }
			set
			{
				if (_ellipsifyIfClipped == value)
				{
					return;
				}
				_ellipsifyIfClipped = value;
				ClearCachedLayout();
			}
		}

		/// <summary>
		/// Null until the first ProcessText; holds one run per paragraph, or a VerticalSpace run
		/// for each empty line.
		/// </summary>
		public List<ComplexTextRun> Paragraphs { get; private set; }

		#endregion Properties

		#region Internal Methods

		/// <summary>
		/// Nulling _utf32 is what lets ProcessText run again. The cache is dropped as well, because
		/// it was built from the old runs.
		/// </summary>
		private void ResetTextProcessing()
		{
			_utf32 = null;
			_utf32Visual = null;
			_formats = null;
			_regionsSet = null;
			_logicalFormatMap = null;
			_visual2LogicalMap = null;
			Paragraphs?.Clear();
			_cachedLayoutResults = null;
		}

		/// <summary>
		/// Keeps the processed paragraphs, so the next Layout call only shapes and wraps again.
		/// </summary>
		public void ClearCachedLayout()
		{
			_cachedLayoutResults = null;
		}

		/// <summary>
		/// Returns the number of 64ths added to the line. It does nothing and zeroes earlier extras
		/// unless alignment is Justify and the shortfall is nonzero and at most a fifth of the
		/// width. For example, a 100 px width (6400) allows at most 1280 extra 64ths, so lines less
		/// than about 80% full stay ragged.
		/// </summary>
		private int JustifyWhitespace(List<ComplexTextRun> whitespaceRuns, int justifyExtra, int widthAvailable)
		{
			if (HorizontalTextAlignment != HorizontalTextAlignment.Justify || justifyExtra == 0 || justifyExtra > widthAvailable / 5)
			{
				foreach (var r in whitespaceRuns)
				{
					r.ExtraXAdvance64ths = 0;
				}

				return 0;
			}

			// Justify
			var whitespaceRunCount = whitespaceRuns.Count;

			if (whitespaceRunCount > 0)
			{
				// The remainder goes one 64th apiece to the first runs. For example, 10 extra over
				// 4 runs gives 3, 3, 2, 2.
				var extra64thsPerRun = justifyExtra / whitespaceRunCount;
				var remain64ths = justifyExtra % whitespaceRunCount;
				for (int i = 0; i < whitespaceRunCount; i++)
				{
					whitespaceRuns[i].ExtraXAdvance64ths = extra64thsPerRun + (i < remain64ths ? 1 : 0);
				}
				return justifyExtra;
			}

			return 0;
		}

		/// <summary>
		/// Runs only when the text is non-empty and not yet processed. It fills _utf32,
		/// _logicalFormatMap, _formats and the region lists, and emits paragraph runs split at '\n'
		/// with trailing whitespace trimmed. It throws on a [/] that has no matching opening tag.
		/// </summary>
		private void ProcessText()
		{
			if (!string.IsNullOrEmpty(_text) && _utf32 == null)
			{
				List<ComplexTextRun> paragraphs = new List<ComplexTextRun>();
				int textLength = _text.Length;
				_utf32 = new uint[textLength];
				_utf32Visual = new uint[textLength];
				_formats = new List<ComplexTextFormat>() { _defaultFormat };
				_logicalFormatMap = new ComplexTextFormat[textLength];
				_visual2LogicalMap = new int[textLength];
				_regionsSet = new HashSet<string>();
				_regions = new List<string>();
				var initialRegion = _defaultFormat?.Region;
				if (!string.IsNullOrEmpty(initialRegion))
				{
					_regionsSet.Add(initialRegion);
					_regions.Add(initialRegion);
				}

				var formatBuffer = (StringBuilder)null;
				var formatStack = (Stack<ComplexTextFormat>)null;
				ComplexTextFormat currentFormat = _defaultFormat;

				bool formatEscaped = false;
				int paragraphStart = 0;
				int u32i = 0;
				int pendingWhiteSpaceCount = 0;
				bool eatLeadingSpaces = _eatLeadingSpaces;

				for (int i = 0; i < textLength; i++)
				{
					char c = _text[i];
					// Skips whitespace at the start of the text and after each '\n', but never the
					// newline itself and never the final character.
					if (eatLeadingSpaces)
					{
						while (i < textLength - 1 && c != '\n' && char.IsWhiteSpace(c))
						{
							c = _text[++i];
						}
						eatLeadingSpaces = false;
					}
					if (IsFormatted && !formatEscaped)
					{
						if (formatBuffer == null)
						{
							formatBuffer = new StringBuilder();
							formatStack = new Stack<ComplexTextFormat>();
							formatStack.Push(currentFormat);
						}
						// A backslash is not stored. It makes the next character bypass tag
						// parsing, so "\[" yields a literal '['.
						if (c == '\\')
						{
							formatEscaped = true;
							continue;
						}
						else if (c == '[')
						{
							// Collects the characters up to ']' as the tag text; the brackets
							// themselves never reach _utf32.
							while (++i < textLength)
							{
								c = _text[i];
								if (c == ']')
								{
									break;
								}

								if (i == textLength)
								{
									throw new Exception($"ComplexTextLayout: unterminated format string in text {_text}");
								}
								formatBuffer.Append(c);
							}
							var formatString = formatBuffer.ToString();
							formatBuffer.Clear();

							// "[/]" returns to the enclosing format. The bottom of the stack is
							// the starting format and can't be popped.
							if (formatString == "/")
							{
								if (formatStack.Count > 1)
								{
									formatStack.Pop();
									currentFormat = formatStack.Peek();
								}
								else
								{
									throw new Exception("Unmatched [/] in formatted string: " + _text);
								}
								continue;
							}

							var format = currentFormat.CopyAndApplyFormatString(formatString, _text);
							// A replacement glyph takes one '*' code point whose cluster index is
							// recorded on the glyph. It is not pushed, so the surrounding format
							// stays current, and it counts as non-whitespace for trimming.
							if (format.ReplacementGlyph != null)
							{
								format.ReplacementGlyph.Cluster = (uint)u32i;
								_logicalFormatMap[u32i] = format;
								_utf32[u32i++] = '*';
								pendingWhiteSpaceCount = 0;
								continue;
							}

							var formatRegion = format.Region;
							// Region strings are collected once each, in first-seen order.
							if (!string.IsNullOrEmpty(formatRegion) && !_regionsSet.Contains(formatRegion))
							{
								_regionsSet.Add(formatRegion);
								_regions.Add(formatRegion);
							}

							_formats.Add(format);
							formatStack.Push(format);
							currentFormat = format;
							continue;
						}
					}

					formatEscaped = false;
					// Carriage returns are dropped, so "\r\n" behaves like "\n".
					if (c == '\r')
					{
						continue;
					}
					if (c == '\n')
					{
						// Rewinding u32i discards the trailing whitespace, which the following
						// writes then overwrite. For example, "ab  \n" keeps only "ab" in the
						// paragraph.
						u32i -= pendingWhiteSpaceCount;
						if (u32i > paragraphStart)
						{
							// A run of text terminated with a new line.
							var paragraphRun = new ComplexTextRun(_utf32, _utf32Visual, paragraphStart, u32i - paragraphStart, _logicalFormatMap, _visual2LogicalMap);
							paragraphRun.ProcessBidi();
							paragraphs.Add(paragraphRun);
						}
						else
						{
							// An empty line.
							var spaceRun = new ComplexTextRun(_utf32, _utf32Visual, paragraphStart, 1, _logicalFormatMap, _visual2LogicalMap, 0,
								ComplexTextRun.RunType.VerticalSpace, 0, 0);
							spaceRun.ProcessBidi();
							paragraphs.Add(spaceRun);
						}
						// The '\n' itself is written at u32i by the code below, which is the
						// single code point an empty line's VerticalSpace run covers, so the next
						// paragraph starts one past it.
						paragraphStart = u32i + 1;
						pendingWhiteSpaceCount = 0;
						eatLeadingSpaces = _eatLeadingSpaces;
					}
					else if (char.IsWhiteSpace(c))
					{
						pendingWhiteSpaceCount++;
					}
					else
					{
						pendingWhiteSpaceCount = 0;
					}

					// Every stored code point, newlines included, records the format that is on
					// top of the stack.
					_logicalFormatMap[u32i] = currentFormat;
					// A surrogate pair becomes one code point, and i skips the low surrogate. This
					// is why the arrays sized by char count are always large enough.
					if (i < textLength - 1 && char.IsSurrogatePair(_text, i))
					{
						_utf32[u32i++] = (uint)char.ConvertToUtf32(_text, i++);
					}
					else
					{
						// Upper-casing applies only to single chars, not to code points built from
						// surrogate pairs.
						if (_allcaps)
						{
							c = char.ToUpper(c);
						}
						if (c == '‐') // hyphen
						{
							// Some fonts (Nunito based at least) don't have 0x2010, so convert to hyphen.
							c = '-';
						}
						_utf32[u32i++] = (uint)c;
					}
				}
				// The last paragraph has no '\n'. Its trailing whitespace is excluded through the
				// length argument rather than by rewinding u32i.
				if (u32i > paragraphStart)
				{
					var paragraphRun = new ComplexTextRun(_utf32, _utf32Visual, paragraphStart, u32i - paragraphStart - pendingWhiteSpaceCount, _logicalFormatMap, _visual2LogicalMap);
					paragraphRun.ProcessBidi();
					paragraphs.Add(paragraphRun);
				}

				Paragraphs = paragraphs;
			}
		}

		/// <summary>
		/// A lazy iterator. It yields runs unchanged, or splits Text runs wider than the line into
		/// pieces. Because it is lazy, roomLeft64ths is evaluated while LayoutInternal is consuming
		/// words, so it sees the current line. Beside other words, a word is split only after '/'
		/// or '-'. On a line of its own, it can also be cut between any two clusters.
		/// </summary>
		private IEnumerable<ComplexTextRun> BreakWordsWiderThan(IEnumerable<ComplexTextRun> runs, int width64ths, Func<int> roomLeft64ths,
			float displayScale, float fontScale, bool fontFallback)
		{
			int indent64ths = 0;
			int position = 0;
			foreach (var run in runs)
			{
				var word = position++;
				if (run.MaxBidiEmbeddingLevel > 0)
				{
					// BIDI cannot be broken this way, so emit the run as is.
					yield return run;
					continue;
				}
				// A leading whitespace run acts as an indent, so the word right after it (word ==
				// 1) gets that much less width.
				if (word == 0 && run.Type == ComplexTextRun.RunType.Whitespace) // first whitespace in a line / need to remember its width to position
				{
					run.Shape(displayScale, fontScale, fontFallback, _language, Debug);
					indent64ths = run.ShapedXAdvance64ths;
				}

				if (run.Type != ComplexTextRun.RunType.Text || run.Length < 2)            // not a pure text run or only one character.
				{
					yield return run;
					continue;
				}
				// Only the first word after the indent uses the reduced width; once a piece is
				// emitted, w returns to the full width.
				int w = word == 1 ? width64ths - indent64ths: width64ths;
				run.Shape(displayScale, fontScale, fontFallback, _language, Debug);
				if (run.ShapedXAdvance64ths <= w)
				{
					yield return run; // fits, so emit as is.
					continue;
				}

				// If the current line has less room than a full line, the first attempt tries to
				// fit a piece into that remaining room.
				var roomLeft = roomLeft64ths();
				var besideWords = roomLeft < w;
				var wraps64ths = besideWords ? roomLeft : w;

				//  Find out break possibilities.
				List<(int position, int roomLeftAfter64ths)> clusters = new List<(int, int)>();
				var sliceStart = run.Offset;
				var sum64ths = 0;
				// Each cluster entry stores its start position in the shared code-point arrays and
				// the advance accumulated before it. Those offsets are what is subtracted after
				// each cut.
				foreach (Glyph g in run.ShapedGlyphs)
				{
					var cluster = (int)g.Cluster;
					if (clusters.Count == 0 || clusters[clusters.Count - 1].position != cluster)
					{
						clusters.Add((cluster, sum64ths));
					}
					sum64ths += g.Advance64ths;
					// A cut needs at least two clusters. A single cluster wider than the line is
					// left whole.
					while (sum64ths > wraps64ths && clusters.Count > 1)        // Break apart if too long.
					{
						//  Go back to the last good break point
						ComplexTextRun piece = null;
						// LastBreak returns 0 for "none" because any real break index is at least
						// 2; without a break, the overflowing cluster becomes the cut and is left
						// out of the piece.
						var cut = LastBreak(run, clusters, clusters.Count - 1);
						var brokeByHyphen = cut > 0;            // did it break by a hyphen?
						if (!brokeByHyphen)
						{
							cut = clusters.Count - 1;
						}
						if (brokeByHyphen || !besideWords)
						{
							piece = Piece(run, sliceStart, clusters[cut].position - sliceStart);
							piece.Shape(displayScale, fontScale, fontFallback, _language, Debug);
							// Reshaping is needed because a slice's advance can differ from the
							// summed glyph advances. The loop backs off to earlier hyphen or slash
							// breaks. On a line of its own it can fall back to removing one
							// cluster at a time, but beside other words it gives up.
							while (piece != null && piece.ShapedXAdvance64ths > wraps64ths && cut > 1)
							{
								var backtrackFurther = brokeByHyphen ? LastBreak(run, clusters, cut - 1) : 0;
								if (backtrackFurther > 0)
								{
									cut = backtrackFurther;
								}
								else
								{
									if (besideWords)
									{
										piece = null;
										break;
									}
									else
									{
										brokeByHyphen = false;
										cut--;
									}
								}
								piece = Piece(run, sliceStart, clusters[cut].position - sliceStart);
								piece.Shape(displayScale, fontScale, fontFallback, _language, Debug);
							}
						}
						// Giving up on the current line retries the same overflow against the full
						// width, so the word starts on a new line.
						if (piece == null || (besideWords && piece.ShapedXAdvance64ths > wraps64ths))
						{
							besideWords = false;
							wraps64ths = w;
							continue;
						}

						besideWords = false;
						yield return piece;

						// Rebasing makes the remaining cluster offsets relative to the new slice.
						// For example, 1000-wide clusters at a 6400 limit emit six clusters
						// (6000), then keep the seventh cluster with offset 0 and sum 1000.
						sliceStart = clusters[cut].position;
						var dropped = clusters[cut].roomLeftAfter64ths;
						clusters = clusters.GetRange(cut, clusters.Count - cut).Select(c => (c.position, c.roomLeftAfter64ths - dropped)).ToList();
						sum64ths -= dropped;
						wraps64ths = w = width64ths;
					}
				}

				// Whatever is left after the last cut, or the whole run if no cut happened, is
				// emitted as the final piece.
				yield return Piece(run, sliceStart, run.Offset + run.Length - sliceStart);
			}
		}

		/// <summary>
		/// Scans backward from index from, down to index 2, for a cluster that directly follows '/'
		/// or '-'. The break leaves at least two clusters in the piece.
		/// </summary>
		static int LastBreak(ComplexTextRun run, List<(int position, int roomLeftAfter64ths)> clusters, int from)
		{
			for (int b = from; b > 1; b--)
			{
				var ch = run.Utf32Chars[clusters[b].position - 1];
				if (ch == '/' || ch == '-')
				{
					return b;
				}
			}
			return 0;
		}

		/// <summary>
		/// Builds a Text run over a slice of the parent's arrays and maps. It passes the parent's
		/// visual-to-logical value at start and start itself as the last two constructor arguments.
		/// </summary>
		static ComplexTextRun Piece(ComplexTextRun run, int start, int length)
		{
			return new ComplexTextRun(run.Utf32Chars, run.Utf32VisualChars, start, length,
								run.LogicalFormatMap, run.Visual2LogicalMap, 0, ComplexTextRun.RunType.Text, run.Visual2LogicalMap[start], start);
		}

		/// <summary>
		/// Returns the cached result when there is one; otherwise runs a layout without font
		/// fallback and retries with fallback if missing glyphs were reported.
		/// </summary>
		public ComplexTextLayoutResult Layout()
		{
			if (_cachedLayoutResults != null)
			{
				return _cachedLayoutResults;
			}

			var layout = LayoutInternal(false);
			if (layout.MissingGlyphCount > 0)
			{
				// Perhaps a fallback regular font will do
				if (_formats.Any(x => x.Font.HasFallback))
				{
					// The reset is required. It also drops the result that the first pass cached,
					// and without that LayoutInternal would return the same result again instead
					// of reshaping.
					ResetTextProcessing();
					layout = LayoutInternal(true);
				}
			}
			return layout;
		}

		/// <summary>
		/// Wraps paragraphs into lines until the height or MaxLines runs out, then applies
		/// alignment and caches the result. Widths are tracked in 64ths of a pixel, while heights
		/// and vertical offsets are in whole pixels.
		/// </summary>
		private ComplexTextLayoutResult LayoutInternal(bool useFontFallback)
		{
			if (_cachedLayoutResults != null)
			{
				return _cachedLayoutResults;
			}

			// Empty or null text yields a cached result with no lines that still reports the
			// available box.
			if (string.IsNullOrEmpty(_text))
			{
				_cachedLayoutResults = new ComplexTextLayoutResult(new ComplexTextLayoutLine[0], null, 0, 0, 0, 0, 0, _widthAvailable, _heightAvailable, false, false);
				return _cachedLayoutResults;
			}

			this.ProcessText();

			var layoutLines = new List<ComplexTextLayoutLine>();

			var displayScale = Engine.DisplayScale;
			var fontScale = Engine.FontScaleEffective;

			var widthAvailable64ths = _widthAvailable << 6;
			var heightConsumed = 0;
			var missingGlyphCount = 0;
			var replacementGlyphCount = 0;
			var underlineCount = 0;
			var wrappedOrClipped = false;
			var heightExceeded = false;
			var actualWidth = 0;
			var firstLine = true;
			// With Justify the reported width starts at the full width; otherwise it grows to the
			// widest line that was flushed.
			var alignmentWidth = _horizontalTextAlignment == HorizontalTextAlignment.Justify ? widthAvailable64ths: 0;
			var iExtraLineSpacing = Engine.ConvertToPixels(this.ExtraLineSpacing);

			foreach (var paragraph in Paragraphs)
			{
				var lineRuns = new List<ComplexTextRun>();
				var whitespaceRuns = new List<ComplexTextRun>();
				var lineWidth64ths = 0;
				var lineHeight = 0;
				var lineBaseline = 0;
				var lineUnderlinePosition = 0;
				var lineUnderlineThickness = 0;
				var lineGlyphCount = 0;
				var lineMissingGlyphs = 0;
				var lineUnderlineCount = 0;
				var pendingWhiteSpace64ths = 0;
				var needsSorting = false;
				ComplexTextRun whitespaceRun = null;     // space(s) before text, buffered between runs

				// An empty line offers the full width even when an indent whitespace run is
				// pending.
				int roomLeft64ths() => lineRuns.Count == 0 ? widthAvailable64ths : widthAvailable64ths - lineWidth64ths - pendingWhiteSpace64ths;

				// Long-word splitting only applies when wrapping, because without wrapping every
				// word is placed on the current line anyway.
				foreach (var word in _breakLongWords && _wrapLines ? BreakWordsWiderThan(paragraph.GetWordRuns(), widthAvailable64ths, roomLeft64ths, displayScale, fontScale, useFontFallback)
						: paragraph.GetWordRuns())
				{
					word.Shape(displayScale, fontScale, useFontFallback, _language, Debug);

					// Line metrics accumulate per word: the tallest height and baseline, the
					// thickest underline, and the lowest (minimum) underline position starting
					// from 0.
					lineHeight = System.Math.Max(lineHeight, word.ShapedFontHeight);
					lineBaseline = System.Math.Max(lineBaseline, word.ShapedFontBaseline);
					lineUnderlinePosition = System.Math.Min(lineUnderlinePosition, word.ShapedFontUnderlinePosition);
					lineUnderlineThickness = System.Math.Max(lineUnderlineThickness, word.ShapedFontUnderlineThickness);

					switch (word.Type)
					{
						case ComplexTextRun.RunType.Whitespace:
							whitespaceRun = word;       // emit just before the next text run, unless wrapping / overflow
							// Only the last pending whitespace run is kept. It is placed only if
							// the following text stays on the same line; at a wrap or at paragraph
							// end it is discarded.
							pendingWhiteSpace64ths = word.ShapedXAdvance64ths;
							break;

						case ComplexTextRun.RunType.VerticalSpace:
							// Flush run, start a new line with VerticalSpace as first item.
							if (heightConsumed + lineHeight <= _heightAvailable)
							{
								// An empty paragraph becomes its own line at the current height.
								// Reaching the height limit or MaxLines here stops the layout.
								layoutLines.Add(new ComplexTextLayoutLine(word, 0, heightConsumed));
								heightConsumed += lineHeight + iExtraLineSpacing;
								heightExceeded = heightConsumed >= _heightAvailable || !(layoutLines.Count < MaxLines);
							}
							else
							{
								heightExceeded = true;
							}
							break;

						case ComplexTextRun.RunType.Text:
							var runWidth64ths = pendingWhiteSpace64ths + word.ShapedXAdvance64ths;
							// A word too wide for an empty line is still placed there, so an
							// overlong word takes its own line instead of wrapping forever.
							if (!_wrapLines || (lineWidth64ths + runWidth64ths <= widthAvailable64ths || (lineRuns.Count == 0 && runWidth64ths > widthAvailable64ths)))
							{
								if (whitespaceRun != null)
								{
									lineRuns.Add(whitespaceRun);
									whitespaceRuns.Add(whitespaceRun);
									lineUnderlineCount += whitespaceRun.ShapedUnderlineCount;
									if (whitespaceRun.MaxBidiEmbeddingLevel > 0)
									{
										needsSorting = true;
									}
								}
								lineRuns.Add(word);
								lineWidth64ths += runWidth64ths;
								lineGlyphCount += word.ShapedGlyphCount;
								lineMissingGlyphs += word.ShapedMissingGlyphCount;
								lineUnderlineCount += word.ShapedUnderlineCount;
								if (word.MaxBidiEmbeddingLevel > 0)
								{
									needsSorting = true;
								}
							}
							else if (heightConsumed + lineHeight + (layoutLines.Count > 0 ? iExtraLineSpacing : 0) <= _heightAvailable)
							{
								// On a wrap, the finished line is justified, totalled and added
								// only if its height, plus the extra spacing when it isn't the
								// first line, still fits.
								lineWidth64ths += JustifyWhitespace(whitespaceRuns, widthAvailable64ths - lineWidth64ths, widthAvailable64ths);
								alignmentWidth = Math.Max(alignmentWidth, lineWidth64ths);
								missingGlyphCount += lineGlyphCount;
								replacementGlyphCount += lineMissingGlyphs;
								underlineCount += lineUnderlineCount;
								if (needsSorting)
								{
									// Runs are sorted by VisualOrder only when some run on the
									// line has a bidi embedding level above zero.
									lineRuns.Sort((x, y) => x.VisualOrder.CompareTo(y.VisualOrder));
								}
								// Flush run, start new line
								if (layoutLines.Count > 0)
								{
									heightConsumed += iExtraLineSpacing;
								}
								layoutLines.Add(new ComplexTextLayoutLine(lineRuns, lineWidth64ths, lineHeight, 0, heightConsumed, lineBaseline, lineUnderlinePosition, lineUnderlineThickness));
								if (lineWidth64ths > widthAvailable64ths)
								{
									wrappedOrClipped = true;
								}
								heightConsumed += lineHeight;
								// The word that didn't fit starts the next line with its own
								// metrics, and the whitespace before it is dropped. If no height
								// or line count is left, the word is discarded and the layout
								// stops.
								if ((heightConsumed < _heightAvailable) && layoutLines.Count < _maxLines)
								{
									whitespaceRuns.Clear();
									lineRuns = new List<ComplexTextRun>() { word };
									lineWidth64ths = word.ShapedXAdvance64ths;
									lineHeight = word.ShapedFontHeight;
									lineBaseline = word.ShapedFontBaseline;
									lineUnderlinePosition = word.ShapedFontUnderlinePosition;
									lineUnderlineThickness = word.ShapedFontUnderlineThickness;
									lineGlyphCount = word.ShapedGlyphCount;
									lineMissingGlyphs = word.ShapedMissingGlyphCount;
									lineUnderlineCount = word.ShapedUnderlineCount;
									needsSorting = word.MaxBidiEmbeddingLevel > 0;
									if (lineWidth64ths > widthAvailable64ths)
									{
										wrappedOrClipped = true;
									}
								}
								else
								{
									// line didn't fit in
									heightExceeded = true;
								}
							}
							else
							{
								// line didn't fit in, discard this run
								heightExceeded = true;
							}

							// Pending whitespace never carries past a text run, whether the run
							// was placed, wrapped or discarded.
							whitespaceRun = null;
							pendingWhiteSpace64ths = 0;
							break;
					}

					if (heightExceeded)
					{
						break;
					}

				}

				if (heightExceeded)
				{
					break;
				}

				// Flush run (if > 0).
				if (lineRuns.Count > 0)
				{
					// The paragraph's last line is checked against MaxLines only; it is justified
					// like any wrapped line.
					if (layoutLines.Count < MaxLines)
					{
						lineWidth64ths += JustifyWhitespace(whitespaceRuns, widthAvailable64ths - lineWidth64ths, widthAvailable64ths);
						alignmentWidth = Math.Max(alignmentWidth, lineWidth64ths);
						missingGlyphCount += lineGlyphCount;
						replacementGlyphCount += lineMissingGlyphs;
						underlineCount += lineUnderlineCount;
						if (needsSorting)
						{
							lineRuns.Sort((x, y) => x.VisualOrder.CompareTo(y.VisualOrder));
						}
						if (layoutLines.Count > 0)
						{
							heightConsumed += iExtraLineSpacing;
						}
						layoutLines.Add(new ComplexTextLayoutLine(lineRuns, lineWidth64ths, lineHeight, 0, heightConsumed,
							lineBaseline, lineUnderlinePosition, lineUnderlineThickness));
						heightConsumed += lineHeight;
						if (lineWidth64ths > widthAvailable64ths)
						{
							wrappedOrClipped = true;
						}
					}
					else
					{
						heightExceeded = true;
					}
				}
			}

			// Left and Justify with Top alignment keep the offsets as built. The vertical shift is
			// negative when the content is taller than the box.
			if (_horizontalTextAlignment == HorizontalTextAlignment.Right || _horizontalTextAlignment == HorizontalTextAlignment.Middle ||
				 _verticalTextAlignment == VerticalTextAlignment.Bottom || _verticalTextAlignment == VerticalTextAlignment.Middle)
			{
				int vShift = 0;
				switch (_verticalTextAlignment)
				{
					case VerticalTextAlignment.Middle:
						vShift = (_heightAvailable - heightConsumed) / 2;
						break;
					case VerticalTextAlignment.Bottom:
						vShift = _heightAvailable - heightConsumed;
						break;
				}
				foreach (var line in layoutLines)
				{
					switch (_horizontalTextAlignment)
					{
						case HorizontalTextAlignment.Right:
							// For example, with a width of 6400 and a 4000-wide line, Right gives
							// 2400 and Middle gives 1200. Lines wider than the box stay at 0.
							line.XOffset64ths = Math.Max(0, widthAvailable64ths - line.Width64ths);
							break;
						case HorizontalTextAlignment.Middle:
							line.XOffset64ths = Math.Max(0, (widthAvailable64ths - line.Width64ths) / 2);
							break;
					}
					if (vShift != 0)
					{
						line.AlignedYOffset = line.YOffset + vShift;
					}
				}
			}

			// The reported width is rounded up to whole pixels and capped at the box. For example,
			// 6401 64ths becomes (6401 + 63) >> 6 = 101.
			_cachedLayoutResults = new ComplexTextLayoutResult(layoutLines, this._regions, missingGlyphCount, replacementGlyphCount, underlineCount,
				Math.Min(alignmentWidth + 63 >> 6, _widthAvailable), heightConsumed, _widthAvailable, _heightAvailable, wrappedOrClipped, heightExceeded);
			return _cachedLayoutResults;
		}

		/// <summary>
		/// Realigns the cached lines for a w × h box without wrapping them again. It does not
		/// change WidthAvailable or HeightAvailable, and it changes the lines of the cached result
		/// in place, so earlier callers see the new offsets too.
		/// </summary>
		public ComplexTextLayoutResult Realign(int w, int h)
		{
			var freshLayout = false;
			if (_cachedLayoutResults == null)
			{
				Layout();
				freshLayout = true;
			}

			// A fresh layout made for this exact box is already aligned and needs no second pass.
			if (freshLayout && w == _widthAvailable && h == _heightAvailable)
			{
				return _cachedLayoutResults;
			}

			var width64ths = w << 6;
			var vShift = 0;
			switch (_verticalTextAlignment)
			{
				case VerticalTextAlignment.Middle:
					vShift = (h - _cachedLayoutResults.HeightConsumed) / 2;
					break;
				case VerticalTextAlignment.Bottom:
					vShift = h - _cachedLayoutResults.HeightConsumed;
					break;
			}

			foreach (var line in _cachedLayoutResults.Lines)
			{
				switch (_horizontalTextAlignment)
				{
					case HorizontalTextAlignment.Left:
					case HorizontalTextAlignment.Justify:
						// Left and Justify reset the offset to 0, undoing an earlier Right or
						// Middle realignment.
						line.XOffset64ths = 0;
						break;
					case HorizontalTextAlignment.Right:
						line.XOffset64ths = Math.Max(0, width64ths - line.Width64ths);
						break;
					case HorizontalTextAlignment.Middle:
						line.XOffset64ths = Math.Max(0, (width64ths - line.Width64ths) / 2);
						break;
				}
				// Written even when the shift is 0, so an earlier vertical shift is cleared.
				line.AlignedYOffset = line.YOffset + vShift;
			}
			// The same cached object is returned that Layout would return.
			return _cachedLayoutResults;

		}

		#endregion Internal Methods

	}
}
