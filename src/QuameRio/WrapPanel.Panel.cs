/*
 * Lays out child widgets left to right and wraps them into rows when the available width runs out.
 * The children are either declared explicitly or created from an item template, one for each entry
 * of a data source. Markup properties live in property holders and are applied in _Update, which
 * rebinds the data source, resyncs template items and requests layout when a value changes.
 * OnMeasure and OnLayout both build rows through _LayoutRows, which caps the row count at maxlines
 * and hides the overflow. Selection helpers can map data items through a selectionobject
 * expression before toggling them or selecting a range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Base;
using Zendazo;
using Meltelio;

namespace QuameRio
{

[ZendazoObject("wrappanel", OnLoaded="OnLoaded",
	ScopeNoDepsVariables = new string [] { "selectionobject", })]
public class WrapPanel : RawContainer
{
	// Exposes the number of counted children to bindings.
	public class DisplayProperties
	{
		WrapPanel _parent;

		int _count = 0;

		public DisplayProperties(WrapPanel parent)
		{
			_parent = parent;
		}

		public int Count
		{
			get { return _count; }
			set {
				// _LayoutRows sets Count on every pass, so equal values return early to avoid a
				// change notification on each layout.
				if (_count == value) return;
				_count = value;
				_parent.LoadContext.BrooContext.NotifyChanged(this);
			}
		}

		public int property_count { get { return _count; } }
	}

	Template<WrapPanelItemTemplateInstance> _template = null;
	// Set only by the widget-taking AddChild overload, and read by OnLoaded to reject mixing
	// explicit children with data or a template.
	bool _hasexplicitchildren = false;

	ReferenceObjectZendazoProperty<object> _selectionobjectprop;

	// Template instances in creation order, matching the leading entries of _children. _LayoutRows
	// and RefreshDataItems index both lists with the same position.
	List<WrapPanelItemTemplateInstance> _items = new List<WrapPanelItemTemplateInstance>();
	// Scope given at construction. ConvertSelectionObject writes the selectionobject variable into
	// it.
	IScope _listscope;

	IDataSource _data;
	DataSourceZendazoProperty _dataprop;

	// Both spacings are grid-fitted. _spacing is the gap between items in a row, and _vspacing is
	// the gap between rows.
	float _spacing = 0f;
	DoubleZendazoProperty _spacingprop;
	float _vspacing = 0f;
	DoubleZendazoProperty _vspacingprop;
	// Must be one of the nine position names that OnLayout accepts; any other value throws there.
	string _alignment = "middleleft";
	StringZendazoProperty _alignmentprop;
	// By default there is no line limit. _LayoutRows stops adding rows once this many exist.
	int _maxlines = int.MaxValue;
	IntZendazoProperty _maxlinesprop;

	protected override void _Dispose ()
	{
		base._Dispose();
		// Releases the bound data source together with its change handler, then disposes each
		// property holder.
		ReleaseData(ref _data, evc_datachanged);
		_selectionobjectprop.Dispose();
		_dataprop.Dispose();
		_spacingprop.Dispose();
		_vspacingprop.Dispose();
		_alignmentprop.Dispose();
		_maxlinesprop.Dispose();
	}

	public DisplayProperties property_display { get { return Display; } }
	public DisplayProperties Display { get; private set; }

	[ZendazoConstructor]
	public WrapPanel (Engine engine, LoadContext loadcontext, IScope scope) : base(engine, loadcontext, "wrappanel")
	{
		// Display has to exist before any layout pass, because _LayoutRows writes Display.Count.
		EnsureSelfNode();
		_listscope = scope;
		Display = new DisplayProperties(this);
	}

	[ZendazoProperty("selectionobject")]
	public object _selectionobjecteq { set { _selectionobjectprop.Set(this, value); } }

	[ZendazoProperty("data")]
	public object _datasourceeq { set { _dataprop.Set(this, value); } }
	public IDataSource property_data { get { return _data; } }
	// Handles the bound source's Changed event by resyncing template items with the data and then
	// requesting layout.
	void evc_datachanged(IDataSource d)
	{
		RefreshDataItems();
		RequestLayout();
	}

	[ZendazoChildObject("item", Count=ChildCount.One)]
	public void AddItemTemplate(Template<WrapPanelItemTemplateInstance> template)
	{
		// Only stored here; RefreshDataItems creates instances from it later.
		_template = template;
	}

	[ZendazoProperty("spacing", Type=typeof(double))]
	public object __spacingprop
	{
		set { _spacingprop.Set(this, value); }
	}

	[ZendazoProperty("vspacing", Type=typeof(double))]
	public object __vspacingprop
	{
		set { _vspacingprop.Set(this, value); }
	}

	[ZendazoProperty("alignment", Type=typeof(string))]
	public object __alignmentprop
	{
		set { _alignmentprop.Set(this, value); }
	}

	[ZendazoProperty("maxlines", Type=typeof(int))]
	public object __maxlinesprop
	{
		set { _maxlinesprop.Set(this, value); }
	}

	public void AddTemplateChild(WrapPanelItemTemplateInstance ti)
	{
		// Adds the instance's widget and its margin and size. It passes the new item count, which
		// is 1 for the first item, to a fresh ctx and exposes that ctx to the template scope as
		// ctx.
		AddChild(ti.Widget);
		WrapPanelChildProps.Consume(this, ti.Widget, ti.Margin, ti.Size);
		_items.Add(ti);
		ti.ctx = new WrapPanelItemCtx(_loadcontext.BrooContext, _items.Count, this);
		ti.Scope.Set("ctx", ti.ctx);
	}

	[ZendazoChildObject]
	public void AddChild(
		Widget c,
		[BrooChildProperty("margin", Type=typeof(Padding))] object margin,
		[BrooChildProperty("size", Type=typeof(NullSize))] object size)
	{
		// Explicit children are flagged so OnLoaded can reject them if data or a template is also
		// present.
		_hasexplicitchildren = true;
		AddChild(c);
		WrapPanelChildProps.Consume(this, c, margin, size);
		RequestLayout();
		Dirty();
	}

	public void OnLoaded()
	{
		// Runs after loading and checks the markup. Data and an item template must come together,
		// and neither may be combined with explicit children.
		if (_dataprop.IsSet && _template == null)
		{
			throw new Exception(
				string.Format(
					"wrappanel '{0}' has <data>, but no <item> template",
					Name));
		}
		if (!_dataprop.IsSet && _template != null)
		{
			throw new Exception(
				string.Format("wrappanel '{0}' has <item> template, but not <data>",
					Name));
		}
		if (_hasexplicitchildren)
		{
			if (_dataprop.IsSet || _template != null)
			{
				throw new Exception(string.Format("wrappanel '{0}' has child widgets, but also has a <item> template and/or <data>. You can only have item+data or children, but not both.", Name));
			}
		}
	}

	protected override void _Update ()
	{
		{
			int i = 0;
			// A changed margin or size in a child's properties needs both the child and this panel
			// to lay out again.
			while (i < _children.Count)
			{
				var c = _children.Items[i++];
				var cp = c.ChildProperties as WrapPanelChildProps;
				if (cp != null && cp.IfDirtyDoClean())
				{
					c.RequestLayout();
					RequestLayout();
				}
			}
		}

		base._Update();

		// Unhooks the old source's Changed handler before replacing it, so the old source can no
		// longer trigger refreshes, then hooks the new one.
		if (_dataprop.IfDirtyDoClean())
		{
			if (_data != null)
			{
				_data.Changed -= evc_datachanged;
			}
			if (_dataprop.Value == null)
			{
				_data = null;
			}
			else
			{
				_data = _dataprop.Value;
				if (_data != null)
				{
					_data.Changed += evc_datachanged;
				}
			}
			// Also runs when the value becomes null. In that case all item data is cleared and
			// every child is removed.
			RefreshDataItems();
			RequestLayout();
		}

		if (_spacingprop.IfDirtyDoClean())
		{
			// Spacing is snapped to the pixel grid before the comparison, so a new value that
			// rounds to the current one does not trigger layout.
			double spacing = Engine.GridFitClosest((float) _spacingprop.Value);
			if (spacing != _spacing)
			{
				this._spacing = (float) spacing;
				RequestLayout();
			}
		}
		if (_vspacingprop.IfDirtyDoClean())
		{
			double spacing = Engine.GridFitClosest((float) _vspacingprop.Value);
			if (spacing != _vspacing)
			{
				this._vspacing = (float) spacing;
				RequestLayout();
			}
		}
		if (_alignmentprop.IfDirtyDoClean())
		{
			// Only a real change in alignment triggers layout; whether the value is valid is
			// checked in OnLayout.
			string @new = _alignmentprop.Value;
			if (@new != _alignment)
			{
				_alignment = @new;
				RequestLayout();
			}
		}
		if (_maxlinesprop.IfDirtyDoClean())
		{
			int @new = _maxlinesprop.Value;
			if (@new != _maxlines)
			{
				_maxlines = @new;
				RequestLayout();
			}
		}
	}

	protected override void OnStylePropertyChanged()
	{
		base.OnStylePropertyChanged();
		// The style supplies spacing only while the markup property is unset, so an explicit
		// spacing always takes precedence over the style.
		if (!_spacingprop.IsSet)
		{
			float spacing = Engine.GridFitClosest(
				(float) Style.GetSpacing(_styleproperty.Value, State));
			if (spacing != _spacing)
			{
				this._spacing = (float) spacing;
				RequestLayout();
			}
		}
	}

	// Accumulates one wrapped row: the children's widths plus their horizontal margins, and the
	// tallest child including its vertical margins.
	public class Row : IEnumerable<Tuple<Widget,Padding>>
	{
		float _spacing;
		float _w;
		float _h;
		List<Tuple<Widget,Padding>> _l = new List<Tuple<Widget, Padding>>();

		public Row(float spacing)
		{
			_spacing = spacing;
		}

		public float Height { get { return _h; } }
		/// <summary>
		/// Spacing is counted only between items. Three 40-wide items with spacing 10 give 120 +
		/// 2*10 = 140, and an empty row gives max(0, -10) = 0.
		/// </summary>
		public float Width { get { return Math.Max(0f, _w + _spacing * (_l.Count - 1)); } }
		public int Count { get { return _l.Count; } }

		public void Add(Widget w, Padding childpadding)
		{
			_l.Add(Tuple.Create(w, childpadding));
			_w += w.MeasuredWidth + childpadding.TotalWidth;
			// Row height is the tallest measured child including its vertical margins.
			_h = Math.Max(_h, w.MeasuredHeight + childpadding.TotalHeight);
		}

		/// <summary>
		/// Both enumerators yield the stored (widget, margin) pairs in insertion order.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			foreach (var i in _l)
			{
				yield return i;
			}
		}
		IEnumerator<Tuple<Widget,Padding>> IEnumerable<Tuple<Widget,Padding>>.GetEnumerator()
		{
			foreach (var i in _l)
			{
				yield return i;
			}
		}
	}

	Padding _GetChildMargin(WrapPanelChildProps props)
	{
		// Without child properties there is no margin; otherwise the margin is grid-fitted at the
		// current scale factor.
		if (props == null)
		{
			return Padding.ZeroPadding;
		}
		return props.MarginProp.Value.GridFitClosest(Engine.ScaleFactor);
	}

	LayoutSize _GetChildSize(WrapPanelChildProps props)
	{
		if (props != null)
		{
			return props.SizeProp.Value.GridFitClosest(Engine.ScaleFactor);
		}
		// Without child properties the size is automatic on both axes.
		return LayoutSize.New(LayoutSize.Auto, LayoutSize.Auto);
	}

	protected override void OnMeasure (Mezz mw, Mezz mh, RectangleF clip)
	{
		// Measures the children through _LayoutRows. When the width is exact, it then remeasures
		// fill-sized children so they stretch across the row's leftover width and to the full row
		// height. Finally it resolves the panel size from the widest row and the summed row
		// heights.
		var fullp = GetPadding();
		float allh = 0f;
		float maxw;

		var rows = _LayoutRows(
			(c, cprops, therows, row, fullp)=> {
				// measure the child first with the full mezz we have so far
					var childsize = _GetChildSize(cprops);
					float childw = childsize.Width.Value;
					float childh = childsize.Height.Value;
					// Fill cannot be resolved before the child's row is known, so the first
					// measure treats it as automatic and stretching happens afterwards.
					if (childw == LayoutSize.Fill)
					{
						childw = LayoutSize.Auto;
					}
					if (childh == LayoutSize.Fill)
					{
						childh = LayoutSize.Auto;
					}
					// allh is the same variable that _LayoutRows fills through its out parameter,
					// so the lambda sees the running height of finished rows. The child gets
					// whatever height remains after those rows and the gaps between them.
					var fullhz = Mezz.AtMost(mh.Span - (allh + (_vspacing * (therows.Count - 1))));
					// With an exact width the child is measured at most that width, so it can take
					// less and leave room for siblings in the row.
					if (mw.Spec == MeasureSpec.Exactly)
					{
						Mezz.MeasureChild(c, fullp,
							new LayoutSize { Width = childw, Height = childh },
							Mezz.AtMost(mw.Span),
							0f, fullhz,
							0f, clip);
					}
					else
					{
						Mezz.MeasureChild(c, fullp,
							new LayoutSize { Width = childw, Height = childh },
							mw,
							0f, fullhz,
							0f, clip);
					}
			},
			mw.Span, out allh, out maxw);

		if (mw.Spec == MeasureSpec.Exactly)
		{
			// Here, we've laid out all the children, but we need to stretch
			// any that have a fill width across the extra space in their row,
			// and any that have a fill height to the full row height.
			for (int y = 0; y < rows.Count; y++)
			{
				var row = rows[y];

				// First, let's calculate how much horizontal *and* vertical stretching is needed
				// to fully stretch every child in the row that needs it.
				int fillhorzchildren = 0;
				bool rowneedsvertfill = false;
				foreach (var i in row)
				{
					var childprops = i.Item1.ChildProperties as WrapPanelChildProps;
					if (childprops != null)
					{
						if (childprops.SizeProp.Value.Width.Value == LayoutSize.Fill)
						{
							fillhorzchildren += 1;
						}
						if (childprops.SizeProp.Value.Height.Value == LayoutSize.Fill)
						{
							rowneedsvertfill = true;
						}
					}
				}

				// This is the width left over in the row. For example, width 300, padding 20 and a
				// 200-wide row leave 80, so each of two fill children grows by GridFitDown(40).
				float filleachhorz = mw.Span - fullp.TotalWidth - row.Width;
				if (filleachhorz != 0 || rowneedsvertfill)
				{
					foreach (var i in row)
					{
						var child = i.Item1;
						var childprops = child.ChildProperties as WrapPanelChildProps;
						var size = _GetChildSize(childprops);
						bool needsremeasure = false;

						float childh = child.MeasuredHeight;
						if (size.Height.Value == LayoutSize.Fill)
						{
							// Fill-height children take the row height, which is the tallest child
							// plus its margins.
							childh = row.Height;
							needsremeasure = true;
						}

						float childw = child.MeasuredWidth;
						if (size.Width.Value == LayoutSize.Fill)
						{
							childw = childw + Engine.GridFitDown(filleachhorz / fillhorzchildren);
							needsremeasure = true;
						}
						if (needsremeasure)
						{
							// Padding plus this child's own margin is the inset used for the exact
							// remeasure.
							var childmargin = fullp + _GetChildMargin(childprops);
							Mezz.MeasureChild(child, childmargin,
								size,
								Mezz.Exactly(childw),
								0f, Mezz.Exactly(childh),
								0f, clip);
						}
					}
				}
			}
		}

		// Adds padding to the widest row. Heights gain padding plus one vspacing per gap between
		// rows, so three rows add two gaps.
		maxw += fullp.TotalWidth;
		allh += fullp.TotalHeight + (_vspacing * (rows.Count - 1));
		SetMeasureSize(
			Mezz.Resolve(maxw, mw, Engine),
			Mezz.Resolve(allh, mh, Engine));
	}

	List<Row> _LayoutRows(
		Action<Widget, WrapPanelChildProps, List<Row>, Row, Padding> measurefunc,
		float w, out float allh, out float maxw)
	{
		// Walks the children in order, calls measurefunc on each visible one, and packs them into
		// rows while they fit in w. It returns the rows, with the summed row heights in allh and
		// the widest row in maxw. Along the way it sets item display indices, hides children
		// beyond maxlines through HideOverride, and updates Display.Count.
		var fullp = GetPadding();
		int ci = 0;
		allh = 0f;
		maxw = 0f;
		var rows = new List<Row>();
		var therow = new Row(_spacing);
		rows.Add(therow);
		int visiblechildren = 0;

		while (ci < _children.Count)
		{
			var child = _children.Items[ci];
			var childprops = child.ChildProperties as WrapPanelChildProps;

			if (_data == null)
			{
				// without a datasource, non-visible children
				// are skipped entirely
				if (!child.ReallyVisible)
				{
					ci += 1;
					continue;
				}
			}

			// Template items receive their index among counted children; with a data source,
			// invisible children are counted too.
			if (ci < _items.Count)
			{
				_items[ci].ctx.Display.Index = visiblechildren;
			}

			visiblechildren += 1;

			var childmargin = _GetChildMargin(childprops);
			var childmpad = fullp + childmargin;
			// Invisible children that are counted are added to the current row without being
			// measured or checked against the width.
			if (!child.ReallyVisible)
			{
				therow.Add(child, childmargin);
				ci += 1;
				continue;
			}

			if (measurefunc != null)
			{
				measurefunc(child, childprops, rows, therow, childmpad);
			}

			// The first child of a row is always taken, even when it is wider than w, so a row is
			// never left empty and the loop always advances.
			if (therow.Count == 0)
			{
				therow.Add(child, childmargin);
				maxw = Math.Max(maxw, therow.Width);
			}
			else
			{
				// This is the row width if the child joins. w includes padding, so padding is
				// added here. For example, with a 200 row, spacing 10, a 70 child and padding 20,
				// pw is 300, and w = 300 fits because of the 0.001 tolerance against float
				// rounding.
				float pw = therow.Width  + _spacing + child.MeasuredWidth + childmargin.TotalWidth + fullp.TotalWidth;
				if (w > pw - 0.001f)
				{
					therow.Add(child, childmargin);
					maxw = Math.Max(maxw, therow.Width);
				}
				else
				{
					// At the line limit the loop stops, and this child and all later ones are
					// hidden below.
					if (rows.Count >= _maxlines)
					{
						break;
					}
					allh += therow.Height;
					therow = new Row(_spacing);
					rows.Add(therow);
					// Steps back so the same child is retried as the first item of the new row.
					ci -= 1;
				}
			}
			// Reaching this line means the child was placed, so any hide left over from an earlier
			// pass is cleared.
			child.HideOverride = false;
			ci += 1;
		}

		while (ci < _children.Count)
		{
			// Children never reached are hidden rather than removed, so a later pass with more
			// room clears the hide again at the earlier step.
			_children.Items[ci++].HideOverride = true;
		}

		// add the height of the last row (which we couldn't
		// fit in the while() loop above).
		allh += rows[rows.Count - 1].Height;

		Display.Count = visiblechildren;

		return rows;
	}

	protected override void OnLayout (
		float ox, float oy, int oz, float w, float h,
		float scrolledx, float scrolledy,
		float clipx, float clipy,
		float clipw, float cliph)
	{
		base.OnLayout (ox, oy, oz, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

		// Rebuilds the rows from the current measured sizes, then places each visible child. The
		// start of the row block depends on the alignment, and each row's start depends on that
		// row's width.
		var fullp = GetPadding();
		int childoz = oz + BaseThickness + 1;

		List<Row> rows;
		float allh;
		{
			float _;
			// Passing null skips measuring, so the rows come from the sizes OnMeasure left on each
			// child.
			rows = _LayoutRows(null, w, out allh, out _);
		}
		// accumulate so we can align later
		allh += _vspacing * (rows.Count - 1);

		// Only the first word of the alignment picks the vertical start. Top starts below the
		// padding, middle centres the rows in h, and bottom ends them above the bottom padding.
		// For example, h 200 and allh 80 give oy + 60 for middle.
		float ssy = oy + fullp.Top;
		switch (_alignment)
		{
		case "topleft":
			ssy = oy + fullp.Top;
			break;
		case "topcenter":
			ssy = oy + fullp.Top;
			break;
		case "topright":
			ssy = oy + fullp.Top;
			break;
		case "middleleft":
			ssy = Engine.GridFitClosest(oy + h/2f - allh/2f);
			break;
		case "middlecenter":
			ssy = Engine.GridFitClosest(oy + h/2f - allh/2f);
			break;
		case "middleright":
			ssy = Engine.GridFitClosest(oy + h/2f - allh/2f);
			break;
		case "bottomleft":
			ssy = oy + h - fullp.Bottom - allh;
			break;
		case "bottomcenter":
			ssy = oy + h - fullp.Bottom - allh;
			break;
		case "bottomright":
			ssy = oy + h - fullp.Bottom - allh;
			break;
		default:
			throw new Exception("invalid alignment type for wrappanel: " + _alignment);
		}

		foreach (var row in rows)
		{
			float ssx;
			// The last word of the alignment picks the horizontal start, computed per row because
			// rows differ in width. Centred rows ignore the side padding.
			switch (_alignment)
			{
			case "topleft":
				ssx = ox + fullp.Left;
				break;
			case "middleleft":
				ssx = ox + fullp.Left;
				break;
			case "bottomleft":
				ssx = ox + fullp.Left;
				break;
			case "topcenter":
				ssx = Engine.GridFitClosest(ox + w/2 - row.Width/2);
				break;
			case "middlecenter":
				ssx = Engine.GridFitClosest(ox + w/2 - row.Width/2);
				break;
			case "bottomcenter":
				ssx = Engine.GridFitClosest(ox + w/2 - row.Width/2);
				break;
			case "topright":
				ssx = ox + w - fullp.Right - row.Width;
				break;
			case "middleright":
				ssx = ox + w - fullp.Right - row.Width;
				break;
			case "bottomright":
				ssx = ox + w - fullp.Right - row.Width;
				break;
			default:
				throw new Exception("invalid alignment type for wrappanel: " + _alignment);
			}

			foreach (var i in row)
			{
				var child = i.Item1;
				// Hidden children stay in the row but are skipped without advancing x.
				if (!child.ReallyVisible) continue;

				var childmargin = i.Item2.GridFitClosest(Engine.ScaleFactor);

				child.Layout(
					ssx + childmargin.Left, ssy + childmargin.Top,
					childoz,
					child.MeasuredWidth, child.MeasuredHeight,
					scrolledx, scrolledy,
					clipx, clipy, clipw, cliph);

				ssx += child.MeasuredWidth + childmargin.TotalWidth;
				ssx += _spacing;
			}
			// Each row advances y by its own height plus the vertical spacing.
			ssy += row.Height + _vspacing;
		}
	}

	protected override void OnChildVisibilityChanged (Widget child)
	{
		// A visibility change can move items between rows, so the whole panel lays out again.
		RequestLayout();
	}

	void RefreshDataItems()
	{
		// Syncs template items with the data. Existing items get the entry at ctx.Index, or null
		// when the index is past the end. New items are created for indices beyond the current
		// children, and surplus children are removed from the end. With no data source count stays
		// 0, so every child is removed.
		int i = 0;
		int count = 0;
		if (_data == null)
		{
			while (i < _items.Count)
			{
				_items[i++].ctx.Data = null;
			}
		}
		else
		{
			while (i < _items.Count)
			{
				WrapPanelItemTemplateInstance ti = _items[i++];
				// Both branches end the same way: an item within range gets its entry, and an item
				// past the end of shorter data has its data cleared.
				if (ti.ctx.Data != null)
				{
					if (ti.ctx.Index < _data.Count)
					{
						ti.ctx.Data = _data[ti.ctx.Index];
					}
					else
					{
						ti.ctx.Data = null;
					}
				}
				else
				{
					if (ti.ctx.Index < _data.Count)
					{
						ti.ctx.Data = _data[ti.ctx.Index];
					}
				}
			}
			count = _data.Count;

			// if we need more children, do that now
			while (i < count)
			{
				if (i >= _children.Count)
				{
					AddTemplateChild(_template.Instantiate());
					_items[_items.Count - 1].ctx.Index = i;
					_items[_items.Count - 1].ctx.Data = _data[i];
				}
				i += 1;
			}
		}

		// if we have too many children, remove some
		while (count < _children.Count)
		{
			var c = _children.Items[_children.Count - 1];
			RemoveChild(c);
			c.Dispose();
			_items.RemoveAt(_items.Count - 1);
		}
	}

	object ConvertSelectionObject(object o)
	{
		// The item is put into the scope as selectionobject and the cache is cleared before
		// reading, so the expression is evaluated for this item. Without the expression the item
		// is used as it is.
		if (_selectionobjectprop.IsSet)
		{
			_listscope.Set("selectionobject", o);
			_selectionobjectprop.ClearCache();
			return _selectionobjectprop.Value;
		}
		else
		{
			return o;
		}
	}

	public void SelectionClick(Selection selection, object o, string type)
	{
		// Toggles the converted item and records it as the anchor for later range clicks.
		o = ConvertSelectionObject(o);
		selection.Toggle(o, type);
		selection.LastObject = o;
	}

	public void SelectionClickRange(Selection selection, object o, string type)
	{
		// Selects or deselects everything between the anchor and the clicked item, in data order.
		// With no anchor, or when the clicked item is the anchor, it falls back to a single
		// toggle.
		var newobject = ConvertSelectionObject(o);
		var lastobject = selection.LastObject;

		if (lastobject == null || newobject == lastobject)
		{
			SelectionClick(selection, o, type);
			return;
		}

		selection.LastObject = newobject;
		int i = 0;
		bool removing = true;
		// Read before any change. If the clicked item was already selected the whole range is
		// removed; otherwise it is added.
		bool r = selection.Contains(newobject);
		while (i < _data.Count)
		{
			var d = ConvertSelectionObject(_data[i++]);
			// Entries are skipped until either endpoint turns up. The endpoints are matched by
			// reference equality, because d and the endpoints are typed as object.
			if (removing)
			{
				if (d == lastobject)
				{
					removing = false;
					if (r)
					{
						selection.Remove(d);
					}
					else
					{
						selection.Add(d, type);
					}
					// When the anchor comes first, swapping makes lastobject the far endpoint
					// where the loop has to stop.
					var tmp = lastobject;
					lastobject = newobject;
					newobject = tmp;
				}
				else if (d == newobject)
				{
					removing = false;
					if (r)
					{
						selection.Remove(d);
					}
					else
					{
						selection.Add(d, type);
					}
				}
			}
			else
			{
				if (r)
				{
					selection.Remove(d);
				}
				else
				{
					selection.Add(d, type);
				}
				// Both endpoints are included. For example, with A B C D, anchor B and a click on
				// D, all of B, C and D are changed before the break.
				if (d == lastobject) break;
			}
		}
	}
}

}
