/*
 * Lays out and draws a text widget from values that come from Zendazo properties or, where no
 * property is set, from the widget's style. _Update and OnStylePropertyChanged push those values
 * into one shared ComplexTextLayout. OnMeasure lays the text out to size the widget and can shrink
 * the font until the text fits. OnLayout then turns the laid-out glyphs into textured quads,
 * grouped into one render node per texture. It also builds drop shadows, edge fades and a separate
 * underline node, and rebuilds the hit boxes of named regions. The hover, cursor and click
 * handlers read those hit boxes through FindRegion, so region lookups only return results after a
 * layout pass has run.
 */
using System.Drawing;
using Caltevia;
using Base;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System;
using Zendazo.Runtime;
using Zendazo;

namespace QuameRio {
	/// <summary>
	/// State is kept twice: the property objects hold what markup or script set, and plain fields
	/// hold the effective values. OnStylePropertyChanged writes a field only when the matching
	/// property's IsSet is false, so a value that was set explicitly always wins over the style.
	/// </summary>
	public class LabelBase : Widget {
		/// <summary>
		/// A single layout object is shared by measuring and drawing. OnLayout calls Realign on it
		/// instead of laying the text out again, so it depends on OnMeasure having run a Layout
		/// with the current text and format.
		/// </summary>
		private ComplexTextLayout _ctl;		
		protected ContentAlignment _alignment = ContentAlignment.MiddleLeft;
		/// <summary>
		/// Created on first use and reused on later passes; it is detached from its parent on any
		/// pass that produces no underline geometry.
		/// </summary>
		private RenNode _underlineNode;

		/// <summary>
		/// The font name passed to GetFont. While it is null, UpdateDefaultTextFormat does nothing,
		/// the default format stays null, and OnMeasure reports zero content size.
		/// </summary>
		private string _font;

		private StringZendazoProperty _fontprop;
		private StringZendazoProperty _textprop;
		private StringZendazoProperty _languageprop;

		/// <summary>
		/// The colour name is kept next to the parsed colour so that ParseColor runs only when the
		/// name actually changes.
		/// </summary>
		private string _textcolorname;
		private Color _textcolor;
		private StringZendazoProperty _textcolorprop;

		private IntZendazoProperty _maxlinesprop;

		private IntZendazoProperty _extralinespacingprop;

		private bool _underline;
		private BoolZendazoProperty _underlineprop;
		
		private BoolZendazoProperty _formattedprop;
		private BoolZendazoProperty _hasregionsprop;
		private StringZendazoProperty _alignmentprop;
		protected bool _allcaps;
		private BoolZendazoProperty _allcapsprop;
		private BoolZendazoProperty _wrapprop;

		private string _dropshadowcolorname;
		private Color _dropshadowcolor;
		private StringZendazoProperty _dropshadowcolorprop;
		/// <summary>
		/// Drop shadow offset in display units. An empty point means no shadow is drawn; OnMeasure
		/// adds the grid-fitted offset to the padding so that the shadow gets room.
		/// </summary>
		private PointF _dropshadow;
		private PointFZendazoProperty _dropshadowprop;

		private bool _shrinkToFit;
		private BoolZendazoProperty _shrinkToFitProp;
		/// <summary>
		/// The shrink loop compares this against the font's Size and stops before shrinking any
		/// further once the size is at or below it.
		/// </summary>
		private float _shrinkToFitMinSize; 
		private DoubleZendazoProperty _shrinkToFitMinSizeProp;

		/// <summary>
		/// Vertical clipping found by the last measure. It is read through property_clipped_bottom,
		/// and a change calls _NotifyChanged.
		/// </summary>
		private bool _clippedbottom;
		/// <summary>
		/// Set at the end of every OnLayout from whether any glyph carried a region name; it
		/// switches hover, cursor and click handling into region mode.
		/// </summary>
		private bool _hasregions;
		protected bool _forceregions;

		/// <summary>
		/// Keyed by texture id, so glyphs that share a texture are batched into one render node. It
		/// is created lazily by the first OnLayout together with _regionDict.
		/// </summary>
		private Dictionary<uint, RenNode> _nodes;

		/// <summary>
		/// Cleared and refilled on each OnLayout, so its hit boxes always match the latest glyph
		/// positions.
		/// </summary>
		private Dictionary<string, FontRegion> _regionDict; // all regions
		private string _hoveredRegion; // null, or the name of the hovered region
		
		/// <summary>
		/// EnsureSelfNode runs before anything else because OnLayout later attaches glyph and
		/// underline nodes under Nodes.Self.
		/// </summary>
		public LabelBase(Engine engine, LoadContext loadcontext, string widgettype) : base(engine, loadcontext, widgettype) {
			EnsureSelfNode();

			// The default format starts out null and is only built once a font name is known;
			// wrapping stays off until a wrap property or style value turns it on.
			this._ctl = new ComplexTextLayout(this.Engine.FontEngine, null, HorizontalTextAlignment.Left, VerticalTextAlignment.Top);
			this._ctl.WrapLines = false;
			// Applies the field's initial MiddleLeft alignment to the layout's horizontal and
			// vertical alignment.
			SetAlignment(_alignment);

			this.property_regions = new ListDataSource<string>();

			// This subscription is removed in _Dispose; without that, the engine would keep
			// calling ScaleChanged on a disposed widget.
			engine.ScaleFactorChanged += ScaleChanged;
		}

		/// <summary>
		/// Glyph pixel sizes depend on the scale factor, so any cached layout becomes stale and
		/// must be rebuilt on the next measure.
		/// </summary>
		private void ScaleChanged() {
			this._ctl.ClearCachedLayout();
			Dirty();
		}

		public float ExtraLineSpacing {
			get {
				return _ctl.ExtraLineSpacing;
			}
		}

		/// <summary>
		/// Keeps leading spaces and lets long words break. Both switches only take effect on the
		/// layout's next Layout call.
		/// </summary>
		public void UseUserTextLayout() {
			this._ctl.EatLeadingSpaces = false;
			this._ctl.BreakLongWords = true;
		}

		/// <summary>
		/// Measures a single line by laying out "X" with the current default format in a throwaway
		/// layout, so the shared layout's text and size limits stay untouched.
		/// </summary>
		public float LineHeight {
			get {
				// this is pretty gnarly. we need a better low level api for computing line height
				if (_ctl.DefaultFormat == null) {
					return 0f;
				}
				ComplexTextLayout ctlTemp = new ComplexTextLayout(this.Engine.FontEngine, _ctl.DefaultFormat, HorizontalTextAlignment.Left, VerticalTextAlignment.Top) {
					Text = "X"
				};
				// HeightConsumed is in pixels and is converted to display units; the extra line
				// spacing is then added on top.
				return this.Engine.ConvertFromPixels(ctlTemp.Layout().HeightConsumed) + _ctl.ExtraLineSpacing;
			}
		}

		/// <summary>
		/// Each of these write-only setters hands the raw value to its property object. The change
		/// is only applied to the layout when _Update later finds that property dirty.
		/// </summary>
		[ZendazoProperty("font", Type = typeof(string))]
		public object __fontprop {
			set { this._fontprop.Set(this, value); }
		}

		[ZendazoProperty("text", Type = typeof(string))]
		public object __textprop {
			set { this._textprop.Set(this, value); }
		}

		/// <summary>
		/// Reading returns the stored property value, which can run ahead of the text actually in
		/// the layout until the next _Update.
		/// </summary>
		public string property_text {
			get { return this._textprop.Value; }
			set { this._textprop.Set(this, value); }
		}

		[ZendazoProperty("language", Type = typeof(string))]
		public object __languageprop {
			set { this._languageprop.Set(this, value); }
		}

		public string property_language {
			get { return this._languageprop.Value; }
			set { this._languageprop.Set(this, value); }
		}

		[ZendazoProperty("color", Type = typeof(string))]
		public object __textcolorprop {
			set { this._textcolorprop.Set(this, value); }
		}

		[ZendazoProperty("maxlines", Type = typeof(int))]
		public object __maxlinesprop {
			set { this._maxlinesprop.Set(this, value); }
		}

		[ZendazoProperty("extralinespacing", Type = typeof(int))]
		public object __extralinespacingprop {
			set { this._extralinespacingprop.Set(this, value); }
		}

		[ZendazoProperty("underline", Type = typeof(bool))]
		public object __underlineprop {
			set { this._underlineprop.Set(this, value); }
		}

		[ZendazoProperty("formatted", Type = typeof(bool))]
		public object __formattedprop {
			set { this._formattedprop.Set(this, value); }
		}

		[ZendazoProperty("hasregions", Type = typeof(bool))]
		public object __hasregionsprop {
			set { this._hasregionsprop.Set(this, value); }
		}

		[ZendazoProperty("alignment", Type = typeof(string))]
		public object __alignmentprop {
			set { this._alignmentprop.Set(this, value); }
		}

		[ZendazoProperty("allcaps", Type = typeof(bool))]
		public object __allcapsprop {
			set { this._allcapsprop.Set(this, value); }
		}

		[ZendazoProperty("wrap", Type = typeof(bool))]
		public object __wrapprop {
			set { this._wrapprop.Set(this, value); }
		}

		[ZendazoProperty("dropshadowcolor", Type = typeof(string))]
		public object __dropshadowcolorprop {
			set { this._dropshadowcolorprop.Set(this, value); }
		}

		[ZendazoProperty("dropshadow", Type = typeof(PointF))]
		public object __dropshadowprop {
			set { this._dropshadowprop.Set(this, value); }
		}

		[ZendazoProperty("shrink_text_to_fit", Type = typeof(bool))]
		public object __shrinkToFitProp {
			set { this._shrinkToFitProp.Set(this, value); }
		}

		[ZendazoProperty("shrink_text_min_size", Type = typeof(double))]
		public object __shrinkToFitMinSize {
			set { this._shrinkToFitMinSizeProp.Set(this, value); }
		}

		/// <summary>
		/// OnMeasure replaces this list only when the region names from the layout differ from its
		/// current contents, so a new list instance signals a real change.
		/// </summary>
		public ListDataSource<string> property_regions {
			get;
			private set;
		}

		/// <summary>
		/// Disposes every property object this class created and unhooks the scale event.
		/// </summary>
		protected override void _Dispose() {
			base._Dispose();

			this._fontprop.Dispose();
			this._textprop.Dispose();
			this._languageprop.Dispose();

			this._textcolorprop.Dispose();

			this._maxlinesprop.Dispose();

			this._extralinespacingprop.Dispose();

			this._underlineprop.Dispose();

			this._formattedprop.Dispose();

			this._hasregionsprop.Dispose();

			this._alignmentprop.Dispose();
			this._allcapsprop.Dispose();
			this._wrapprop.Dispose();

			this._dropshadowcolorprop.Dispose();
			this._dropshadowprop.Dispose();

			this._shrinkToFitProp.Dispose();
			this._shrinkToFitMinSizeProp.Dispose();

			this.Engine.ScaleFactorChanged -= ScaleChanged;
		}

		/// <summary>
		/// Rebuilds the default format from the current font name, text colour and underline flag.
		/// It must be called after any of the three changes, and it also undoes any font size that
		/// shrink-to-fit reduced.
		/// </summary>
		private void UpdateDefaultTextFormat() {
			if (_font != null) {
				var fontSource = _engine.FontSource;
				// The null-conditional gives a null font when GetFont finds nothing for the name.
				var font = _engine.GetFont(_font)?.Font;
				var color = _textcolor;
				var colorOGL = OGLColor.ToOGL(color, true);
				this._ctl.DefaultFormat = new ComplexZendazoTextFormat(this._loadcontext, fontSource, font, colorOGL, true, _underline, false);
			}
		}

		/// <summary>
		/// Maps the combined alignment onto the layout's two axes, with Center mapping to Middle. A
		/// value with no case leaves the layout unchanged but is still recorded.
		/// </summary>
		private void SetAlignment(ContentAlignment alignment) {
			switch (alignment) {
				case ContentAlignment.BottomCenter: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Middle;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Bottom;
					}
					break;
				case ContentAlignment.BottomJustify: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Justify;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Bottom;
					}
					break;
				case ContentAlignment.BottomLeft: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Left;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Bottom;
					}
					break;
				case ContentAlignment.BottomRight: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Right;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Bottom;
					}
					break;
				case ContentAlignment.MiddleCenter: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Middle;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Middle;
					}
					break;
				case ContentAlignment.MiddleJustify: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Justify;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Middle;
					}
					break;
				case ContentAlignment.MiddleLeft: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Left;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Middle;
					}
					break;
				case ContentAlignment.MiddleRight: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Right;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Middle;
					}
					break;
				case ContentAlignment.TopCenter: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Middle;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Top;
					}
					break;
				case ContentAlignment.TopJustify: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Justify;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Top;
					}
					break;
				case ContentAlignment.TopLeft: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Left;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Top;
					}
					break;
				case ContentAlignment.TopRight: {
						this._ctl.HorizontalTextAlignment = HorizontalTextAlignment.Right;
						this._ctl.VerticalTextAlignment = VerticalTextAlignment.Top;
					}
					break;
			}
			this._alignment = alignment;
		}

		/// <summary>
		/// Computes the widget size from the text laid out inside the constraint spans minus
		/// padding and shadow, optionally shrinking the font, and refreshes the region list and the
		/// clipped-bottom flag along the way.
		/// </summary>
		protected override void OnMeasure(Mezz mw, Mezz mh, RectangleF clip) {			
			var origpad = GetPadding();
			var engine = this.Engine;
			float padw = origpad.TotalWidth + engine.GridFitClosest(_dropshadow.X);
			float padh = origpad.TotalHeight + engine.GridFitClosest(_dropshadow.Y);

			SizeF measureResult;
			bool clippedChanged = false;

			// Rebuilding the format and spacing first makes every measure start from the full font
			// size, rather than from a size an earlier shrink loop left in the layout.
			if (_shrinkToFit) {
				this.UpdateDefaultTextFormat();
				this._ctl.ExtraLineSpacing = this._extralinespacingprop.IsSet ? this._extralinespacingprop.Value : Style.GetExtraLineSpacing(_styleproperty.Value, State);
			}
			// With no format or no text, the content size is zero and any earlier bottom clipping
			// is reported as cleared.
			if (this._ctl.DefaultFormat == null || string.IsNullOrEmpty(_ctl.Text)) {
				measureResult = new SizeF(0, 0);

				if (_clippedbottom) {
					_clippedbottom = false;
					clippedChanged = true;
				}
			} else {
				// An unbounded span becomes the layout's maximum; otherwise the span less padding
				// is converted to pixels. For example, a span of 200 with padw 10 gives 190
				// display units.
				this._ctl.WidthAvailable = mw.Span < float.MaxValue ? engine.ConvertToPixels(mw.Span - padw) : ComplexTextLayout.MaxLayoutWidth;
				this._ctl.HeightAvailable = mh.Span < float.MaxValue ? engine.ConvertToPixels(mh.Span - padh) : ComplexTextLayout.MaxLayoutHeight;
				var cmtlres = this._ctl.Layout();

				if (_shrinkToFit) {
					var orig = this._ctl.DefaultFormat;
					var font = orig.Font;
					var size = font.Size;
					var extraspacing = this._ctl.ExtraLineSpacing;
					// Both the size and the spacing scale by 0.9 for each step while the text is
					// clipped. The check runs before each step, so the last size can fall below
					// the minimum: 20 with a minimum of 12 goes 18, 16.2, 14.58, 13.12, 11.81.
					while (size > _shrinkToFitMinSize && (cmtlres.HorizontallyClipped || cmtlres.VerticallyClipped)) {
						size *= 0.9f;
						extraspacing *= 0.9f;
						this._ctl.DefaultFormat = orig.CopyWithFontSize(size);
						this._ctl.ExtraLineSpacing = extraspacing;
						cmtlres = this._ctl.Layout();
					}
				}

				var newregions = cmtlres.Regions;
				// Only a changed sequence replaces the list; a null region set becomes an empty
				// list.
				if (!property_regions.DataSequenceEqual(newregions)) {
					this.property_regions = newregions != null ? new ListDataSource<string>(newregions) : new ListDataSource<string>();
				}

				measureResult = new SizeF(engine.ConvertFromPixels(cmtlres.WidthConsumed), engine.ConvertFromPixels(cmtlres.HeightConsumed));

				// Only a change in vertical clipping triggers the notification below; horizontal
				// clipping is not tracked here.
				if (cmtlres.VerticallyClipped != _clippedbottom) {
					_clippedbottom = cmtlres.VerticallyClipped;
					clippedChanged = true;
				}
			}
			if (clippedChanged) {
				_NotifyChanged();
			}
			// Content size plus padding, floored at zero, is resolved against each constraint.
			SetMeasureSize(Mezz.Resolve(Math.Max(measureResult.Width + padw, 0), mw, this.Engine), Mezz.Resolve(Math.Max(measureResult.Height + padh, 0), mh, this.Engine));
		}

		/// <summary>
		/// Returns the node for a texture, creating it with that texture's blend flags the first
		/// time it is requested. The Z is refreshed on every call, and vertex space is allocated
		/// only when the node has none, with every allocation starting at zero used vertices.
		/// </summary>
		private RenNode GetRenNodeForTextureId(uint textureId, int maxVertexCount, bool premultiplied, bool alphaMaskOnly, int z) {
			RenNode renNode;
			if (!_nodes.TryGetValue(textureId, out renNode)) {
				renNode = new RenNode(this);
				_nodes.Add(textureId, renNode);

				renNode.Texture = textureId;
				renNode.TextureOpaque = false;
				renNode.Premultiplied = premultiplied;
				renNode.AlphaMaskOnly = alphaMaskOnly;
			}
			
			renNode.Z = z;

			if (renNode.VertexBufferAllocations == null) {
				renNode.AllocateVertexes(maxVertexCount);
				foreach (var vba in renNode.VertexBufferAllocations) {
					vba.VertexesUsed = 0;
				}
			} 

			return renNode;
		}

		/// <summary>
		/// Builds all render geometry from the current layout: glyph and icon quads per texture,
		/// shadow quads, fading at a clipped right edge, underline strips, and region hit boxes in
		/// display units.
		/// </summary>
		unsafe protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph) {
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			var engine = this.Engine;
			var glyphCache = engine.GlyphTextureCache;

			var padding = GetPadding();
			// Content is drawn BaseThickness above the widget's own Z.
			z += this.BaseThickness;

			if (_nodes == null) {
				_nodes = new Dictionary<uint, RenNode>();
				_regionDict = new Dictionary<string, FontRegion>();
			} else {
				// On later passes, existing nodes recycle their vertices and region boxes are
				// cleared, so nothing from the previous pass survives.
				foreach (var add in _nodes.Values) {
					add.RecycleVertexes();
				}
				_regionDict.Clear();
			}

			bool hasdropshadow = !_dropshadow.IsEmpty;
			int dropshadowx = 0;
			int dropshadowy = 0;
			uint colorshadow = 0;

			// From here on, x, y, w and h describe the content box inside the padding.
			x += padding.Left;
			y += padding.Top;
			w -= padding.TotalWidth;
			h -= padding.TotalHeight;

			int ix = this.Engine.ConvertToPixels(x);
			int iy = this.Engine.ConvertToPixels(y);

			// trim layout down to our space available (we have to do this because sometimes we layout twice, once for dropshadow
			// and one for the regular glyphs)
			var result = _ctl.Realign(this.Engine.ConvertToPixels(w) - dropshadowx, this.Engine.ConvertToPixels(h) - dropshadowy);

			// now do iteration
			var fontscale = this.Engine.FontEngine.DisplayScale;

			// Each glyph needs four vertices, so 25 glyphs reserve 100, and 200 when a shadow
			// doubles the count. This is the capacity used when a texture node first allocates.
			int maxVertexCount = result.GlyphCount * 4;

			if (hasdropshadow) {
				maxVertexCount *= 2; // Right now we only get one shadow. We could do two or three, like outlines for legibility.
				dropshadowx = this.Engine.ConvertToPixels(_dropshadow.X);
				dropshadowy = this.Engine.ConvertToPixels(_dropshadow.Y);
				colorshadow = OGLColor.ToOGL(_dropshadowcolor, true);
			}

			int minXTaken = int.MaxValue;
			int minYTaken = int.MaxValue;
			int maxXTaken = int.MinValue;
			int maxYTaken = int.MinValue;

			// Converts the shadow's x offset from pixels to 64ths: 2 px becomes 128.
			int shiftByFor64ths = dropshadowx << 6;

			// The right edge in display units that clipping and fading are measured against.
			float maxXPermitted = x + w;

			// underlines
			Underliner underliner = result.UnderlineCount > 0 ? new Underliner(this.Engine, z) : null;

			foreach (var line in result.Lines) {
				// The line start already includes the shadow offset, and the shadow quads below
				// add it once more on top of the text position.
				int adjustedX = line.XOffset64ths + shiftByFor64ths;
				int adjustedY = line.AlignedYOffset + dropshadowy;
				// A glyph starting past this point in 64ths is not drawn. The limit is the line
				// start plus the smaller of the layout's consumed width and the line's own width.
				int maxXPermittedFor64ths = adjustedX + Math.Min(result.WidthConsumed << 6, line.Width64ths);
				int baseline = line.Baseline;

				// we need this down here in case position is converted for the line below!
				float zerodPixels64thsY = y + (((float)adjustedY) / fontscale); // this includes the line offset already and gets set inside the below loops

				// Carries the last known format across glyphs and runs, so a glyph whose format
				// lookup fails falls back to it.
				ComplexTextFormat currentFormat = _ctl.DefaultFormat;

				foreach (var run in line.Runs) {
					switch (run.Type) {
						case ComplexTextRun.RunType.Text:
						case ComplexTextRun.RunType.BulletsAndNumbers: {
								// Bullet and number runs go through the same path for underlines
								// and regions, but only Text runs emit quads.
								ComplexTextFormat format = null;
								int glyphX = adjustedX;

								foreach (var glyph in run.ShapedGlyphs) {
									format = run.FormatForVisualIndex((int)glyph.Cluster);
									if (format == null) {
										Log.WriteError($"Glyph with null text format! {glyph}");
										format = currentFormat;
									}
									currentFormat = format;

									uint textureId = 0;

									int left = 0;
									int top = 0;
									int bitmapWidth = 0;
									int bitmapHeight = 0;
									ushort u1 = 0;
									ushort v1 = 0;
									ushort u2 = 0;
									ushort v2 = 0;
									bool premultiplied = false;
									bool alphaMaskOnly = true;

									int subPixelX = glyphX;

									// Placeholders other than icons contribute only their advance.
									// Icons take their texture and UVs from the icon itself and
									// are not treated as alpha masks.
									if (glyph.IsPlaceholder) {
										if (!(glyph.PlaceholderObject is IconGlyph)) {
											glyphX += glyph.Advance64ths;
											continue;
										}

										var iconglyph = (IconGlyph)glyph.PlaceholderObject;
										var icon = iconglyph.Icon;
										var tex = icon.Texture;
										// top is the distance above the baseline where the bitmap
										// starts: half the icon height for Centered, just the
										// offset for Below, and the full height plus the offset
										// otherwise.
										switch (iconglyph.Alignment) {
											case IconGlyph.IconAlignment.Centered: top = (int)Math.Round((icon.Size.Height / 2 + iconglyph.Offset) * fontscale, MidpointRounding.AwayFromZero); break;
											case IconGlyph.IconAlignment.Below: top = (int)Math.Round(iconglyph.Offset * fontscale, MidpointRounding.AwayFromZero); break;
											default: // Above
												top = (int)Math.Round((icon.Size.Height + iconglyph.Offset) * fontscale, MidpointRounding.AwayFromZero); break;
										}
										// center icon text
										left = (int)Math.Floor(((float)(glyph.Advance64ths / 64f - icon.Size.Width * fontscale)) / 2f);
										bitmapWidth = (int)Math.Round(icon.Size.Width * fontscale, MidpointRounding.AwayFromZero);
										bitmapHeight = (int)Math.Round(icon.Size.Height * fontscale, MidpointRounding.AwayFromZero);
										u1 = icon.U1;
										v1 = icon.V1;
										u2 = icon.U2;
										v2 = icon.V2;
										textureId = tex.Id;
										premultiplied = icon.Premultiplied;
										alphaMaskOnly = false;
									} else {
										// Adding 4 rounds to the nearest eighth of a pixel, and
										// the mask 56 keeps only the 64ths bits that are multiples
										// of 8. For example, 140 + 4 = 144 leaves 16, and 131 + 4
										// = 135 leaves 0.
										subPixelX += glyph.OffsetX64ths + 4;
										glyph.SubPixelOffset64ths = subPixelX & 56;
										// With no cached info, the bitmap size stays zero, so the
										// glyph draws nothing but still advances and can still add
										// a region hit box.
										var info = glyphCache.GetCachedTextureInfo(glyph);
										if (info != null) {
											var texture = info.Texture;

											left = info.BitmapLeft;
											top = info.BitmapTop;
											bitmapWidth = info.BitmapWidth;
											bitmapHeight = info.BitmapHeight;
											u1 = info.U1;
											v1 = info.V1;
											u2 = info.U2;
											v2 = info.V2;
											textureId = texture.Id;
										}
									}

									if (bitmapWidth > 0 && bitmapHeight > 0) {
										// Leaves the run's glyph loop at the first visible glyph
										// past the limit, which also skips that glyph's region box
										// and advance.
										if (subPixelX > maxXPermittedFor64ths) {
											break;
										}

										// Pixel rectangle of the bitmap. Its top is the line
										// offset plus the baseline minus the bitmap top, so iy
										// 100, adjustedY 0, baseline 14 and top 10 give 104.
										int screenLeft = ix + (subPixelX >> 6) + left;
										int screenRight = screenLeft + bitmapWidth;
										int screenTop = iy + adjustedY + baseline - top - glyph.OffsetY;
										int screenBottom = screenTop + bitmapHeight;

										// The union of all glyph rectangles drawn in this pass
										// becomes the hit-test bounds of every glyph node.
										if (screenLeft < minXTaken) {
											minXTaken = screenLeft;
										}
										if (screenTop < minYTaken) {
											minYTaken = screenTop;
										}
										if (screenRight > maxXTaken) {
											maxXTaken = screenRight;
										}
										if (screenBottom > maxYTaken) {
											maxYTaken = screenBottom;
										}

										float screenDispLeft = ((float)screenLeft) / fontscale;
										float screenDispTop = ((float)screenTop) / fontscale;
										float screenDispRight = ((float)screenRight) / fontscale;
										float screenDispBottom = ((float)screenBottom) / fontscale;

										// Glyphs in the hovered region use the format's hover
										// colour and hover underline instead of the normal ones.
										bool hovered = _hoveredRegion != null && _hoveredRegion == format.Region;
										bool formatUnderline = hovered ? format.HoverUnderline : format.Underline;
										uint leftColor = hovered ? format.HoverColor : format.Color;
										uint rightColor = leftColor;

										// underlines may need fading, so we may need to split the quad up into smaller
										// pieces, which in turn means we need to keep track of the quad's texture coords
										// so that we can split them too
										if (result.HorizontallyClipped) {
											// need to clip run, final glyph
											const float maxXBeforeClip = 32f;
											// Glyphs within 32 display units of the right edge
											// fade out, but only on a line wider than the
											// available width.
											float rightClip = maxXPermitted - maxXBeforeClip;
											if (line.Width64ths > _ctl.WidthAvailable << 6) {
												if (screenDispLeft > rightClip || screenDispRight > rightClip) {
													// check to ensure we're actually cutting something off
													if (screenDispRight > maxXPermitted) {
														// A glyph crossing the edge has its right UV scaled
														// by the fraction that remains visible, and its
														// right side is clamped to the edge.
														u2 = (ushort)(u1 + Math.Round((u2 - u1) * (maxXPermitted - screenDispLeft) / (screenDispRight - screenDispLeft), MidpointRounding.AwayFromZero));
														screenDispRight = maxXPermitted;
													}

													byte origAlpha = OGLColor.GetA(leftColor);
													// Alpha scales with the distance to the edge over
													// 32. With the edge at 200, a glyph from 180 to 190
													// and alpha 255, the left alpha is 159 and the right
													// is 79.
													byte leftAlpha = (byte)(origAlpha * Math.Min(1, Math.Max(0, maxXPermitted - screenDispLeft) / maxXBeforeClip));
													byte rightAlpha = (byte)(origAlpha * Math.Max(0, maxXPermitted - screenDispRight) / maxXBeforeClip);
													leftColor = OGLColor.SetA(leftColor, leftAlpha);
													rightColor = OGLColor.SetA(rightColor, rightAlpha);
												}
											}
										}

										// The left and right colours are passed along so that a
										// faded glyph gets a matching faded underline.
										if (formatUnderline) {
											underliner?.Add(screenDispLeft, screenDispRight, leftColor, rightColor, zerodPixels64thsY, line);
										}

										if (run.Type == ComplexTextRun.RunType.Text) {
											var renNode = this.GetRenNodeForTextureId(textureId, maxVertexCount, premultiplied, alphaMaskOnly, z);
											var vba = renNode.VertexBufferAllocations[renNode.VbaIndex];
											// if we're drop shadowing, we do one pass now for shadow and one pass later for the text
											if (hasdropshadow) {
												// Moves on to the next allocation when the current
												// one has no room for four more elements, and throws
												// once every allocation is used up.
												if (vba.ElementsUsed + 4 >= vba.ElementIndexRange.Item2) {
													renNode.VbaIndex++;
													if (renNode.VbaIndex >= renNode.VertexBufferAllocations.Length) {
														throw new Exception(Name + " Ran out of VBAs! This shouldn't happen");
													}
													vba = renNode.VertexBufferAllocations[renNode.VbaIndex];
												}
												Vertex* pV = vba.GetMappedPointer();
												int myVertexesUsed = vba.VertexesUsed;

												float shadowDispLeft = ((float)screenLeft + dropshadowx) / fontscale;
												float shadowDispTop = ((float)screenTop + dropshadowy) / fontscale;
												float shadowDispRight = ((float)screenRight + dropshadowx) / fontscale;
												float shadowDispBottom = ((float)screenBottom + dropshadowy) / fontscale;

												// The shadow quad is written before the text quad
												// into the same node, using the shadow colour, the
												// text's UVs and the shadow-shifted corners.
												pV[myVertexesUsed].x = shadowDispLeft; pV[myVertexesUsed].y = shadowDispTop; pV[myVertexesUsed].z = z; pV[myVertexesUsed].c = colorshadow;
												pV[myVertexesUsed].uTex0 = u1; pV[myVertexesUsed].vTex0 = v1;
												pV[myVertexesUsed + 1].x = shadowDispRight; pV[myVertexesUsed + 1].y = shadowDispTop; pV[myVertexesUsed + 1].z = z; pV[myVertexesUsed + 1].c = colorshadow;
												pV[myVertexesUsed + 1].uTex0 = u2; pV[myVertexesUsed + 1].vTex0 = v1;
												pV[myVertexesUsed + 2].x = shadowDispRight; pV[myVertexesUsed + 2].y = shadowDispBottom; pV[myVertexesUsed + 2].z = z; pV[myVertexesUsed + 2].c = colorshadow;
												pV[myVertexesUsed + 2].uTex0 = u2; pV[myVertexesUsed + 2].vTex0 = v2;
												pV[myVertexesUsed + 3].x = shadowDispLeft; pV[myVertexesUsed + 3].y = shadowDispBottom; pV[myVertexesUsed + 3].z = z; pV[myVertexesUsed + 3].c = colorshadow;
												pV[myVertexesUsed + 3].uTex0 = u1; pV[myVertexesUsed + 3].vTex0 = v2;

												vba.VertexesUsed = myVertexesUsed + 4;
											}

											if (vba.ElementsUsed + 4 >= vba.ElementIndexRange.Item2) {
												renNode.VbaIndex++;
												if (renNode.VbaIndex >= renNode.VertexBufferAllocations.Length) {
													throw new Exception(Name + " Ran out of VBAs! This shouldn't happen");
												}
												vba = renNode.VertexBufferAllocations[renNode.VbaIndex];
											}
											Vertex* pv = vba.GetMappedPointer();
											int vo = vba.VertexesUsed;

											// The corners are written in the order top-left,
											// top-right, bottom-right, bottom-left, and the UVs
											// follow the same order. The left corners get
											// leftColor and the right corners rightColor, which
											// draws the fade as a gradient.
											pv[vo].x = screenDispLeft; pv[vo].y = screenDispTop; pv[vo].z = z; pv[vo].c = leftColor;
											pv[vo].uTex0 = u1; pv[vo].vTex0 = v1;
											pv[vo + 1].x = screenDispRight; pv[vo + 1].y = screenDispTop; pv[vo + 1].z = z; pv[vo + 1].c = rightColor;
											pv[vo + 1].uTex0 = u2; pv[vo + 1].vTex0 = v1;
											pv[vo + 2].x = screenDispRight; pv[vo + 2].y = screenDispBottom; pv[vo + 2].z = z; pv[vo + 2].c = rightColor;
											pv[vo + 2].uTex0 = u2; pv[vo + 2].vTex0 = v2;
											pv[vo + 3].x = screenDispLeft; pv[vo + 3].y = screenDispBottom; pv[vo + 3].z = z; pv[vo + 3].c = leftColor;
											pv[vo + 3].uTex0 = u1; pv[vo + 3].vTex0 = v2;

											vba.VertexesUsed = vo + 4;
										}
									}
									// Every glyph that carries a region adds a box as wide as its
									// advance and as tall as the line, whether or not it drew
									// anything.
									if (!string.IsNullOrEmpty(format.Region)) {
										FontRegion region;
										if (!_regionDict.TryGetValue(format.Region, out region)) {
											region = new FontRegion(format.Region);
											_regionDict[format.Region] = region;
										}
										var hitBox = new RectangleF(x + (glyphX / 64f) / fontscale, zerodPixels64thsY, glyph.Advance64ths / 64f / fontscale, line.Height / fontscale);
										region.HitBoxes.Add(hitBox);
									}

									glyphX += glyph.Advance64ths;

									// Without wrapping, the run stops once the pen position passes
									// the permitted width.
									if (!_ctl.WrapLines && glyphX > maxXPermittedFor64ths) {
										break;
									}
								}

								// sometimes we render spaces to hit regions
								if (run.ExtraXAdvance64ths > 0) {
									// Trailing run space extends the hit area only of a region
									// that already has a box in this pass.
									if (!string.IsNullOrEmpty(format?.Region) && _regionDict.TryGetValue(format.Region, out FontRegion region)) {
										var hitBox = new RectangleF(x + (glyphX / 64f) / fontscale, zerodPixels64thsY, run.ExtraXAdvance64ths / 64f / fontscale, line.Height / fontscale);
										region.HitBoxes.Add(hitBox);
									}
								}
								adjustedX += run.TotalXAdvance64ths;
							} break;
						default: {
								adjustedX += run.TotalXAdvance64ths;
							} break;
					}
				}
				// Closes any open underline at the end of each line, so underline strips never
				// join across lines.
				underliner?.End(zerodPixels64thsY, line, underliner.Color, underliner.Color);
			}

			// Vertices are null when no underline segment was ever emitted, and in that case the
			// underline node is detached.
			if (underliner?.Vertexes != null) {
				if (_underlineNode == null) {
					_underlineNode = new RenNode(this);
				}
				this.Nodes.Self.Add(_underlineNode);
				_underlineNode.ColorOpaque = underliner.Opaque;
				_underlineNode.Z = z;
				var verts = underliner.Vertexes;				
				_underlineNode.AllocateVertexes(verts.Count);
				int lastIndex = 0;
				// Copies the vertices into the allocations in order, moving to the next allocation
				// when its VertexesUsed count is reached. This relies on AllocateVertexes having
				// set those counts to the capacities.
				foreach (Vertex vert in verts) {
					var vba = _underlineNode.VertexBufferAllocations[_underlineNode.VbaIndex];
					vba.GetMappedPointer()[lastIndex++] = vert;
					if (lastIndex == vba.VertexesUsed) {
						_underlineNode.VbaIndex++;
						lastIndex = 0;
					}
				}
				_underlineNode.MarkDirtyGeometry(true);
			} else {
				_underlineNode?.Parent?.Remove(_underlineNode);
			}


			RectangleF bounds = new RectangleF((float)minXTaken / fontscale, (float)minYTaken / fontscale, (float)(maxXTaken - minXTaken) / fontscale, (float)(maxYTaken - minYTaken) / fontscale);
			// Set bounds
			foreach (var kvp in _nodes.ToList()) {
				var renNode = kvp.Value;
				if (renNode.VertexBufferAllocations == null) {
					renNode.Parent?.Remove(renNode);
					_nodes.Remove(kvp.Key);
				} else {
					renNode.HitTestBounds = bounds;
					this.Nodes.Self.Add(renNode);
					renNode.MarkDirtyGeometry(true);
				}
			}

			_hasregions = _regionDict.Count > 0;
		}

		/// <summary>
		/// Reports a content depth of 1, which matches the single Z used for every quad this class
		/// emits.
		/// </summary>
		public override int ContentThickness {
			get { return 1; }
		}

		/// <summary>
		/// Applies dirty properties to the layout and the fields. Layout is requested on every
		/// update, whether or not anything changed.
		/// </summary>
		protected override void _Update() {
			base._Update();
			this.RequestLayout();

			if (this._allcapsprop.IfDirtyDoClean()) {
				var newval = this._allcapsprop.Value;
				this._allcaps = newval;
				this._ctl.AllCaps = newval;
			}

			// A language found from the text is applied first; the language property is checked
			// afterwards, so when both change in the same update the explicit language wins.
			if (this._textprop.IfDirtyDoClean()) {
				string text = this._textprop.Value;
				var language = LanguageTag.Get(text);
				if (language != null) {
					this._ctl.Language = language;
				}
				this._ctl.Text = text;
				// New text moves every glyph, so the hovered region name is dropped.
				RemoveHovers();
			}
			if (this._languageprop.IfDirtyDoClean()) {
				this._ctl.Language = _languageprop.Value;
			}
			if (this._fontprop.IfDirtyDoClean()) {
				this._font = this._fontprop.Value;
				this.UpdateDefaultTextFormat();
			}

			if (this._shrinkToFitProp.IfDirtyDoClean()) {
				this._shrinkToFit = this._shrinkToFitProp.Value;
			}
			if (this._shrinkToFitMinSizeProp.IfDirtyDoClean()) {
				this._shrinkToFitMinSize = (float)this._shrinkToFitMinSizeProp.Value;
			}

			if (this._maxlinesprop.IfDirtyDoClean()) {
				this._ctl.MaxLines = this._maxlinesprop.Value;
			}

			if (this._formattedprop.IfDirtyDoClean()) {
				this._ctl.IsFormatted = this._formattedprop.Value;
			}

			if (this._underlineprop.IfDirtyDoClean()) {
				this._underline = this._underlineprop.Value;
				this.UpdateDefaultTextFormat();
			}

			// Only clears the dirty flag, because OnClickArgs reads the value directly.
			this._hasregionsprop.IfDirtyDoClean();

			if (this._wrapprop.IfDirtyDoClean()) {
				this._ctl.WrapLines = this._wrapprop.Value;
			}

			if (this._dropshadowprop.IfDirtyDoClean()) {
				this._dropshadow = this._dropshadowprop.Value;
			}

			if (this._alignmentprop.IfDirtyDoClean()) {
				this.SetAlignment(this.ParseAlignment(this._alignmentprop.Value));
			}

			if (this._extralinespacingprop.IfDirtyDoClean()) {
				this._ctl.ExtraLineSpacing = this._extralinespacingprop.Value;
			}

			// The colour is parsed and the format rebuilt only when the name actually differs from
			// the one stored.
			if (this._textcolorprop.IfDirtyDoClean()) {
				var newval = this._textcolorprop.Value;
				if (newval != _textcolorname) {
					_textcolorname = newval;
					_textcolor = this._loadcontext.ParseColor(_textcolorname, true);
					this.UpdateDefaultTextFormat();
				}
			}

			if (this._dropshadowcolorprop.IfDirtyDoClean()) {
				var newval = this._dropshadowcolorprop.Value;
				if (newval != _dropshadowcolorname) {
					_dropshadowcolorname = newval;
					_dropshadowcolor = this._loadcontext.ParseColor(_dropshadowcolorname, true);
				}
			}

			this._ctl.Debug = this.Debug;
		}

		/// <summary>
		/// Matches without regard to case. Null maps to MiddleLeft and any other string throws, and
		/// that includes values that come from style.
		/// </summary>
		private ContentAlignment ParseAlignment(string val) {
			if (val == null) return ContentAlignment.MiddleLeft;
			switch (val.ToLower()) {
				case "topleft": return ContentAlignment.TopLeft;
				case "topright": return ContentAlignment.TopRight;
				case "topcenter": return ContentAlignment.TopCenter;
				case "middleleft": return ContentAlignment.MiddleLeft;
				case "middleright": return ContentAlignment.MiddleRight;
				case "middlecenter": return ContentAlignment.MiddleCenter;
				case "bottomleft": return ContentAlignment.BottomLeft;
				case "bottomright": return ContentAlignment.BottomRight;
				case "bottomcenter": return ContentAlignment.BottomCenter;
				case "topjustify": return ContentAlignment.TopJustify;
				case "middlejustify": return ContentAlignment.MiddleJustify;
				case "bottomjustify": return ContentAlignment.BottomJustify;
				default: throw new Exception("invalid content alignment: " + val);
			}
		}

		/// <summary>
		/// Drops the hover highlight once the widget loses sensitivity or hover.
		/// </summary>
		protected override void OnStateChanged() {
			base.OnStateChanged();
			if (!this.Sensitive || !this.Hovered) {
				this.RemoveHovers();
			}
		}

		/// <summary>
		/// Re-reads style values for the current state into every effective field whose property is
		/// not set, requesting layout only when a value actually changes.
		/// </summary>
		protected override void OnStylePropertyChanged() {
			base.OnStylePropertyChanged();
			WidgetState state = this.State;

			if (_hasregions) {
				state.Unset(WidgetState.Hover); // we have to do this to prevent exclusion of updating hovered regions if we had one before hovered was unset
			}

			if (!this._fontprop.IsSet) {
				string newval = Style.GetFont(_styleproperty.Value, state);
				if (newval != _font) {
					this._font = newval;
					this.UpdateDefaultTextFormat();
					this.RequestLayout();
				}
			}

			if (!this._textcolorprop.IsSet) {
				string newval = Style.GetColor(_styleproperty.Value, state);
				if (this._textcolorname != newval) {
					this._textcolorname = newval;
					this._textcolor = this._loadcontext.ParseColor(this._textcolorname, true);
					this.UpdateDefaultTextFormat();
					this.RequestLayout();
				}
			}

			if (!this._dropshadowcolorprop.IsSet) {
				string newval = Style.GetDropShadowColor(_styleproperty.Value, state);
				if (this._dropshadowcolorname != newval) {
					this._dropshadowcolorname = newval;
					this._dropshadowcolor = this._loadcontext.ParseColor(this._dropshadowcolorname, true);
					this.RequestLayout();
				}
			}

			if (!this._dropshadowprop.IsSet) {
				Point newval = Style.GetDropShadow(_styleproperty.Value, state);
				if (_dropshadow != newval) {
					_dropshadow = newval;
					this.RequestLayout();
				}
			}

			if (!this._alignmentprop.IsSet) {
				var newval = this.ParseAlignment(Style.GetAlignment(_styleproperty.Value, state));
				if (this._alignment != newval) {
					this.SetAlignment(newval);
					this.RequestLayout();
				}
			}

			if (!this._wrapprop.IsSet) {
				// A null style value means the style has no opinion, and the current wrap setting
				// is kept.
				bool? newval = Style.GetWrap(_styleproperty.Value, state);
				if (newval != null) {
					if (_ctl.WrapLines != newval) {
						this._ctl.WrapLines = newval.Value;
						this.RequestLayout();
					}
				}
			}

			if (!this._underlineprop.IsSet) {
				bool? newval = Style.GetUnderline(_styleproperty.Value, state);
				if (newval != null) {
					if (_underline != newval) {
						_underline = newval.Value;
						this.UpdateDefaultTextFormat();
						this.RequestLayout();
					}
				}
			}

			// Changing caps changes the glyphs, so any hovered region is cleared, just as it is
			// for new text.
			if (!this._allcapsprop.IsSet) {
				var newval = Style.GetAllCaps(_styleproperty.Value, state);
				if (_allcaps != newval) {
					_allcaps = newval;
					_ctl.AllCaps = newval;
					this.RemoveHovers();
					this.RequestLayout();
				}
			}

			if (!this._extralinespacingprop.IsSet) {
				var newval = Style.GetExtraLineSpacing(_styleproperty.Value, state);
				if (_ctl.ExtraLineSpacing != newval) {
					_ctl.ExtraLineSpacing = newval;
					this.RequestLayout();
				}
			}
		}

		/// <summary>
		/// Detaches the glyph nodes when the widget is not really visible; the next OnLayout
		/// attaches them again.
		/// </summary>
		protected override void OnVisibilityChanged() {
			base.OnVisibilityChanged();
			if (!this.ReallyVisible) {
				if (_nodes != null) {
					foreach (var renNode in _nodes.Values) {
						if (renNode.Parent != null) {
							renNode.Parent.Remove(renNode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Highlights the region under the pointer by storing its name and relaying out, because
		/// hover colours are applied in OnLayout. When the pointer is over no region, the highlight
		/// is cleared.
		/// </summary>
		public override void OnHover(MouseEnterEvent ev) {
			base.OnHover(ev);
			// is the hovered item a region?
			FontRegion newHoveredRegion = FindRegion(ev.Hits.GetHit(this));
			if (newHoveredRegion != null) {
				if (_hoveredRegion != newHoveredRegion.Name) { // null check happens here
					// hovering over a new region, the layout will need to build a new effects table
					_hoveredRegion = newHoveredRegion.Name;
					RequestLayout();
					Dirty();
				}
			} else {
				RemoveHovers();
			}
		}

		/// <summary>
		/// Requests layout only when a region was actually highlighted.
		/// </summary>
		private void RemoveHovers() {
			if (_hoveredRegion != null) {
				_hoveredRegion = null;
				RequestLayout();
			}
		}

		/// <summary>
		/// Reflects the last OnMeasure, so it can lag behind property changes until the next
		/// measure.
		/// </summary>
		public bool property_clipped_bottom {
			get {
				return _clippedbottom;
			}
		}

		public void method_show() {
			this.Visible = true;
		}

		public void method_hide() {
			this.Visible = false;
		}

		/// <summary>
		/// Insensitive widgets never take hover. In region mode, hover is kept while a region is
		/// highlighted and refused when the hit is over no region; otherwise hover is wanted only
		/// when some click action exists.
		/// </summary>
		public override bool NeedsHover(Hit hit) {
			if(!this.Sensitive) return false;
			if (_hasregions) {
				if (_hoveredRegion != null) {
					return true;
				}

				FontRegion region = this.FindRegion(hit);
				if (region == null) {
					return false;
				}
			}

			if (ClickAction != null) {
				return true;
			}
			if(ClickDownAction != null) {
				return true;
			}
			if(DoubleClickAction != null) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Insensitive widgets show the default cursor. In region mode, a hit off every region
		/// returns null; otherwise a click or double-click action gives the clickable cursor.
		/// </summary>
		public override CursorType? GetCursorState(HitList hits) {
			if (!this.Sensitive) return CursorType.Default;
			if (_hasregions) {
				if (this.FindRegion(hits.GetHit(this)) == null) {
					return null;
				}
			}

			if (ClickAction != null) {
				return CursorType.Clickable;
			}
			if (DoubleClickAction != null) {
				return CursorType.Clickable;
			}
			return null;
		}

		/// <summary>
		/// Returns the first region with any hit box containing a hit item's point, taking items in
		/// hit order. It returns null before the first layout or when there is no hit.
		/// </summary>
		protected FontRegion FindRegion(Hit hit) {
			if (hit != null && _regionDict != null) {
				foreach (var item in hit.Items) {
					float x;
					float y;
					// Display-geometry items are tested at the first vertex of their quad; other
					// items are tested at their offset plus this widget's Location.
					if (item.IsDisplayGeometry) {
						x = item.Quad[0].x;
						y = item.Quad[0].y;
					} else {
						x = item.X + Location.X;
						y = item.Y + Location.Y;
					}
					FontRegion match = _regionDict.Values.FirstOrDefault(fr => fr.HitBoxes.Any(hb => hb.Contains(x, y)));
					if (match != null) {
						return match;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the clicked region and publishes the click arguments as "args" in the scope, with
		/// coordinates relative to the widget's real location.
		/// </summary>
		protected override void OnClickArgs(Zendazo.IScope s, TouchDoneEvent ev) {
			// link check
			FontRegion clickregion = null;
			try {
				clickregion = this.FindRegion(ev.Hits.GetHit(this));
			} catch {
				// There is a bug where with the visualizer, it crashes. I haven't figured out if it's a race
				// condition with threads or something else, but it's not straightforward as doing a NULL or a deep copy.
			}
			// In region mode, a click outside every region clears Block unless regions are forced
			// by _forceregions or by the hasregions property.
			if (clickregion == null && _hasregions && !_forceregions && !_hasregionsprop.Value) {
				ev.Block = false;
			}

			GetRealLocation(out float realx, out float realy);
			// Coordinates are local to the widget: ev.X of 150 with realx of 100 gives x = 50.
			s.Set("args", new textclickeventargs(ev, this, ev.Shifted, ev.X - realx, ev.Y - realy, clickregion));
		}

		/// <summary>
		/// Click arguments that also carry the region name, which is null when the click was not on
		/// a region.
		/// </summary>
		public class textclickeventargs : clickeventargs {
			private FontRegion _region;

			public textclickeventargs(UIEvent ev, Widget self, bool shifted, float x, float y, FontRegion region) : base(ev, self, shifted, x, y) {
				_region = region;
			}
			public string property_region {
				get {
					if (_region != null) {
						return _region.Name;
					}
					return null;
				}
			}

			/// <summary>
			/// Always returns null.
			/// </summary>
			public object property_data {
				get {
					return null;
				}
			}
		}

		/// <summary>
		/// Collects underline strips as quads, merging neighbouring glyphs with the same colour
		/// into one strip and splitting a strip wherever the colour changes or a glyph fades. A
		/// Right below zero marks that no strip is open.
		/// </summary>
		private class Underliner {
			private int _z;
			private List<Vertex> _vertexes;

			public float Left { get; private set; }
			public float Right { get; private set; }
			public uint Color { get; private set; }
			/// <summary>
			/// Stays true only while every emitted strip has alpha 255 at both ends; the underline
			/// node uses it as its ColorOpaque.
			/// </summary>
			public bool Opaque { get; private set; }
			public List<Vertex> Vertexes { get { return this._vertexes; } }

			private Engine Engine { get; }

			public Underliner(Engine engine, int z) {
				this.Engine = engine;
				this.Left = 0f;
				this.Right = -1f;
				this.Color = 0;
				this.Opaque = true;
				_z = z;
			}

			/// <summary>
			/// Extends the open strip with one glyph's span, or starts a new strip if none is open.
			/// A glyph whose left colour differs from the strip's colour first closes the strip at
			/// that glyph's left edge.
			/// </summary>
			public void Add(float left, float right, uint leftColor, uint rightColor, float lineY, ComplexTextLayoutLine line) {
				if (this.Right < 0f) {
					this.Left = left;
					this.Color = rightColor;
				} else {
					if (leftColor != this.Color) {
						this.Right = left;
						this.End(lineY, line, this.Color, this.Color);
						this.Left = this.Right = left;
						this.Color = leftColor;
					}
				}
				// A faded glyph emits its own gradient strip and then opens a zero-width strip at
				// its right edge in the right colour, which later glyphs continue.
				if (leftColor != rightColor) {
					// can't change color in the middle of a line (think clipped red word) so end the line and start a new one
					this.Right = left;
					this.End(lineY, line, this.Color, leftColor);
					this.Left = left;
					this.Right = right;
					this.End(lineY, line, leftColor, rightColor);
					this.Left = right;
					this.Color = rightColor;
				}

				this.Right = right;
			}

			/// <summary>
			/// Emits a quad only for a positive width, then marks the strip closed in every case.
			/// </summary>
			public void End(float lineY, ComplexTextLayoutLine line, uint leftColor, uint rightColor) {
				if (this.Right > this.Left) {
					if (_vertexes == null) {
						_vertexes = new List<Vertex>();
					}
					var fontscale = this.Engine.FontEngine.DisplayScale;
					// Places the strip centred on the underline position below the baseline. lineY
					// 50, baseline 14, position 2, thickness 2 and scale 1 give a top of 61 and a
					// bottom of 63.
					var yoff = lineY + (line.Baseline - line.UnderlinePosition - line.UnderlineThickness / 2) / fontscale;
					var height = yoff + line.UnderlineThickness / fontscale;
					this.Opaque = this.Opaque && OGLColor.GetA(leftColor) == 255 && OGLColor.GetA(rightColor) == 255;

					this._vertexes.AddRange(new Vertex[] {
						new Vertex() { x = this.Left, y = yoff, z = _z, c = leftColor },
						new Vertex() { x = this.Right, y = yoff, z = _z, c = rightColor },
						new Vertex() { x = this.Right, y = height, z = _z, c = rightColor },
						new Vertex() { x = this.Left, y = height, z = _z, c = leftColor }
					});
				}
				this.Right = -1f;
			}
		}
	}
}
