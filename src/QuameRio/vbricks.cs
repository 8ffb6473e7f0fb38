/*
 * Lays out a data source as a column-packed brick wall in which every cell has the same width but
 * its own height, and creates widgets only for cells that intersect the clip rectangle. _Update
 * turns property changes into a per-item height table through FixCellHeights. OnMeasure and
 * OnLayout then walk the same column-packing arithmetic over that table, and OnLayout binds pooled
 * template widgets to visible items through their ctx objects. The ctx objects route selection
 * clicks back to the widget, which maps items through the optional selectionobject expression.
 */
using System.Drawing;
using Zendazo;

namespace QuameRio;

/// <summary>
/// Record for one pooled cell: the template widget, the ctx bound into its scope, and that scope;
/// AddCell also stores it as the widget's ChildProperties.
/// </summary>
public class VBricksChildProperties
{
	public Widget widget;
	public VBricksCellItemCtx ctx;
	public IScope scope;
}

/// <summary>
/// Ctx object put into a cell's scope; layout sets Index and Data each time the cell is reused for
/// another item.
/// </summary>
public class VBricksCellItemCtx : ScriptObject
{
	BrooContext _sc;
	VBricksWidget _parent;
	int _idx;
	object _data;

	public VBricksCellItemCtx(BrooContext sc, int index, VBricksWidget parent)
	{
		_parent = parent;
		_sc = sc;
		_idx = index;
	}

	public VBricksWidget parent => _parent;

	public int index => _idx;

	public int Index
	{
		get => _idx;
		set
		{
			// Only a real change raises NotifyChanged, so rebinding a cell to the same index sends
			// no notification.
			if (_idx==value)
				return;
			_idx = value;
			_sc.NotifyChanged(this);
		}
	}

	public object data => _data;

	public object Data
	{
		get => _data;
		set
		{
			// The same reference or an equal primitive counts as unchanged and sends no
			// notification.
			if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value))
				return;
			_data = value;
			_sc.NotifyChanged(this);
		}
	}

	/// <summary>
	/// With Shift held this extends a range from the selection's last object to this item;
	/// otherwise it toggles only this item.
	/// </summary>
	public void selection_clicked(Selection selection, [Named("type", DefaultValue = null)] string type = null)
	{
		if (_parent.Engine.IsShiftPressed)
			_parent.SelectionClickRange(selection, _data, type);
		else
			_parent.SelectionClick(selection, _data, type);
	}
}

/// <summary>
/// Result of instantiating the cell template: the scope that receives the ctx variable, and the
/// single child widget.
/// </summary>
[ZendazoObject(ScopeVariables = new string[] { "ctx" },ScopingBehavior = ScopingBehavior.Scoped)]
public class VBricksCellTemplateInstance
{
	public Widget Widget;
	public IScope Scope;

	[ZendazoConstructor]
	public VBricksCellTemplateInstance(IScope scope)
	{
		Scope = scope;
	}

	[ZendazoChildObject(Count = ChildCount.One)]
	public void AddChild(Widget w)
	{
		Widget = w;
	}
}

[ZendazoObject("vbricks", ScopeNoDepsVariables = new string[] { "cell_height_index", "selectionobject" })]
public class VBricksWidget : RawContainer
{
	// Pool of cell widgets; layout reuses entry j for the j-th visible item, and entries are only
	// ever appended here.
	List<VBricksChildProperties> _cells = new List<VBricksChildProperties>();
	IScope _bricksscope;
	IDataSource _data;
	SizeF _cellspacing;
	SizeFZendazoProperty _cellspacingprop;
	int _cellwidth;
	IntZendazoProperty _cellwidthprop;
	IntZendazoProperty _eachcellheightprop;
	ReferenceObjectZendazoProperty<object> _selectionobjectprop;
	DataSourceZendazoProperty _dataprop;
	Template<VBricksCellTemplateInstance> _template;
	// Height of each data item by position, filled by FixCellHeights; it may be longer than the
	// item count.
	int[] _cellheights = new int[16];

	[ZendazoConstructor]
	public VBricksWidget(Engine engine, LoadContext loadcontext, IScope scope)
		: base(engine, loadcontext, "pagebricks")
	{
		_bricksscope = scope;
	}

	[ZendazoChildObject("cell", Count = ChildCount.One)]
	public void AddCellTemplate(Template<VBricksCellTemplateInstance> template)
	{
		_template = template;
	}

	[ZendazoProperty("cellspacing", Type = typeof(Size))] public object __cellspacingprop { set => _cellspacingprop.Set(this, value); }
	[ZendazoProperty("cellwidth", Type = typeof(Size), Required = true)] public object _cellwidtheq { set => _cellwidthprop.Set(this, value); }
	[ZendazoProperty("eachcellheight", Type = typeof(Size), Required = true)] public object _eachcellheighteq { set => _eachcellheightprop.Set(this, value); }
	[ZendazoProperty("selectionobject")] public object _selectionobjecteq { set => _selectionobjectprop.Set(this, value); }
	[ZendazoProperty("data", Required = true)] public object _datasourceeq { set => _dataprop.Set(this, value); }
	public IDataSource data => _data;
	// A data change only marks eachcellheight dirty; the next _Update sees that, recomputes every
	// height and requests layout.
	void evc_datachanged(IDataSource d)
	{
		_eachcellheightprop.ForceDirty(this);
	}
	protected override void _Dispose()
	{
		base._Dispose();
		Widget.ReleaseData(ref _data, evc_datachanged);
		_cellspacingprop.Dispose();
		_cellwidthprop.Dispose();
		_eachcellheightprop.Dispose();
		_selectionobjectprop.Dispose();
		_dataprop.Dispose();
	}
	protected override void _Update()
	{
		base._Update();
		bool flag = false;
		// The change handler is moved from the old source to the new one, so only the current
		// source triggers evc_datachanged.
		if (_dataprop.IfDirtyDoClean())
		{
			if (_data != null)
				_data.Changed -= evc_datachanged;
			if (_dataprop.Value == null)
				_data = null;
			else
			{
				_data = _dataprop.Value;
				if (_data != null)
					_data.Changed += evc_datachanged;
			}
			flag = true;
			RequestLayout();
		}
		if (_cellspacingprop.IfDirtyDoClean())
		{
			var nsp = _cellspacingprop.Value;
			if (nsp != _cellspacing)
			{
				_cellspacing = nsp;
				flag = true;
			}
		}
		if (_cellwidthprop.IfDirtyDoClean())
		{
			var cw = _cellwidthprop.Value;
			if (cw != _cellwidth)
			{
				_cellwidth = cw;
				flag = true;
			}
		}
		// FixCellHeights leaves the cached value holding the result for the last index, so the
		// cache is cleared before the dirty check.
		_eachcellheightprop.ClearCache();
		if (_eachcellheightprop.IfDirtyDoClean())
			flag = true;
		if (flag)
		{
			FixCellHeights();
			RequestLayout();
		}
	}
	void FixCellHeights()
	{
		int capacity = _data == null ? 0 : _data.Count;
		// Example: 1000 items with a 16-slot table grows it to 1016; if the count later drops to
		// 100, 1016 - 100 = 916 exceeds 500, so it shrinks to 116.
		if (_cellheights.Length - capacity > 500)
			Array.Resize(ref _cellheights, capacity + 16);
		else if (_cellheights.Length < capacity)
			Array.Resize(ref _cellheights, capacity + 16);

		if (_data != null)
		{
			int i = 0;
			while (i < capacity)
			{
				// cell_height_index is listed in ScopeNoDepsVariables, so the cache is cleared and
				// Value is evaluated again for each index.
				_bricksscope.Set("cell_height_index", i);
				_eachcellheightprop.ClearCache();
				_cellheights[i++] = _eachcellheightprop.Value;
			}
		}
	}
	void AddCell(IScope scope, Widget c)
	{
		// The index given here is provisional; OnLayout overwrites Index and Data right after the
		// cell is added.
		var ctx = new VBricksCellItemCtx(_loadcontext.BrooContext, _cells.Count, this);
		var cp = new VBricksChildProperties() { widget = c, ctx = ctx, scope = scope };
		c.ChildProperties = cp;
		AddChild(c);
		_cells.Add(cp);
		scope.Set("ctx", ctx);
	}
	protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip)
	{
		var pad = GetPadding();

		int datac = _data == null ? 0 : _data.Count;

		float left = pad.Left;
		float top = pad.Top;
		float width = 0;
		float height = 0;
		int i = 0;
		// With no cell width nothing is placed, and the widget measures as empty.
		if (_cellwidth == 0)
		{
			SetMeasureSize(Mezz.Resolve(0, w, Engine), Mezz.Resolve(0, h, Engine));
			return;
		}

		// Column count is floor((available + spacing) / (cellwidth + spacing)), at least 1; span
		// 500, padding 10 and 10, spacing 10, width 110 give floor(490 / 120) = 4. Each slot holds
		// the current bottom of its column.
		var cols = new float[Math.Max(1, (int)Math.Floor((w.Span - pad.Left - pad.Right + _cellspacing.Width) / (_cellwidth + _cellspacing.Width)))];

		int c = 0;
		int f = 0;
		for (; i < datac; ++i)
		{
			int cellheight = _cellheights[i];
			// Items go round-robin across columns and f counts completed rows: first-row cells
			// start at the top padding, later cells one spacing below their column's bottom.
			if (f != 0)
				top  = cols[c] + _cellspacing.Height;

			cols[c] = top + cellheight;

			width = Math.Max(width, left + _cellwidth);
			height = Math.Max(height, top + cellheight);
			c++;
			if (c == cols.Length)
			{
				c = 0;
				f++;
			}
			left = left + _cellwidth + _cellspacing.Width;

			if (left + _cellwidth > (w.Span - pad.Right))
			{
				left = pad.Left;
			}

		}
		SetMeasureSize(Mezz.Resolve(width, w, Engine), Mezz.Resolve(height, h, Engine));
	}

	// Which cells get widgets depends on the clip rectangle, so every scroll needs a new layout
	// pass.
	public override bool NeedsRelayoutOnScroll => true;

	protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
	{
		base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
		_flags |= 2048;
		int c = z + BaseThickness + 1;

		var pad = GetPadding();

		int j = 0;
		if (_cellwidth != 0)
		{
			// Same column arithmetic as OnMeasure, but using the laid-out width w and absolute
			// column bottoms.
			var which_c_gets_i_col = new float[Math.Max(1, (int)Math.Floor((w - pad.Left - pad.Right + _cellspacing.Width) / (_cellwidth + _cellspacing.Width)))];
			int which_i_gets_r_col = 0;
			int f = 0;
			float left = x + pad.Left;
			int datac = _data == null ? 0 : _data.Count;

			for (int i = 0; i < datac; i++)
			{
				float cellheight = _cellheights[i];
				float top;
				if (f == 0)
					top = y + pad.Top;
				else
					top = which_c_gets_i_col[which_i_gets_r_col] + _cellspacing.Height;
				float btm = top + cellheight;
				// rgt holds the cell's left edge and lft its right edge.
				float rgt = left;
				float lft = rgt + _cellwidth;

				which_c_gets_i_col[which_i_gets_r_col] = btm;

				which_i_gets_r_col++;
				if (which_i_gets_r_col == which_c_gets_i_col.Length)
				{
					which_i_gets_r_col = 0;
					f++;
				}


				// Only cells overlapping the clip rectangle on both axes receive a widget.
				if (btm > clipy && top < clipy + cliph && lft > clipx && rgt < clipx + clipw)
				{
					VBricksChildProperties cp;
					// j counts visible cells; the template is instantiated only once the pool is
					// exhausted.
					if (j >= _cells.Count)
					{
						var ct = _template.Instantiate();
						AddCell(ct.Scope, ct.Widget);
						cp = _cells[_cells.Count - 1];
						cp.ctx.Index = i;
						cp.ctx.Data = _data[i];
					}
					else
					{
						cp = _cells[j];
						cp.ctx.Index = i;
						cp.ctx.Data = _data[i];
					}
					cp.widget.HideOverride = false;

					Mezz.MeasureChild(cp.widget, pad, LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill), Mezz.Exactly(_cellwidth), 0, Mezz.Exactly(cellheight), 0, RectangleF.All);

					cp.widget.Layout(
						left,
						top,
						c,
						_cellwidth,
						cellheight,
						scrolledx,
						scrolledy,
						clipx,
						clipy,
						clipw,
						cliph);

					j++;
				}

				left = left + _cellwidth + _cellspacing.Width;

				if (left + _cellwidth > (x + w - pad.Right))
				{
					left = x + pad.Left;
				}
			}
		}

		// Pool entries unused in this pass are hidden rather than removed, so a later scroll can
		// rebind them.
		while (j < _cells.Count)
			_cells[j++].widget.HideOverride = true;

		ClearForceLayout();
	}

	// With selectionobject set, the item is put in scope as selectionobject and the expression is
	// re-evaluated; otherwise the item itself is used.
	object ConvertSelectionObject(object o)
	{
		if (_selectionobjectprop.IsSet)
		{
			_bricksscope.Set("selectionobject", o);
			_selectionobjectprop.ClearCache();
			return _selectionobjectprop.Value;
		}
		return o;
	}

	// Toggles one item and makes it the anchor for a later range click.
	public void SelectionClick(Selection selection, object o, string type)
	{
		o = ConvertSelectionObject(o);
		selection.Toggle(o, type);
		selection.LastObject = o;
	}

	// With no anchor, or with the anchor clicked again, this acts as a plain toggle; otherwise the
	// anchor-to-click range in data order is added or removed as a whole.
	public void SelectionClickRange(Selection selection, object o, string type)
	{
		var b = ConvertSelectionObject(o);
		var a = selection.LastObject;

		if (a == null || object.Equals(b, a))
		{
			selection.Toggle(b, type);
			selection.LastObject = b;
			return;
		}
		selection.LastObject = b;

		bool lokingforfirst = true;
		int i = 0;
		// If the clicked item was already selected, every item in the range is removed; otherwise
		// every item is added.
		bool oninit = selection.Contains(b);
		while (i < _data.Count)
		{
			// Whichever of anchor a or clicked b is met first in data order opens the range.
			var val = ConvertSelectionObject(_data[i++]);
			if (lokingforfirst)
			{
				if (object.Equals(val, a))
				{
					lokingforfirst = false;
					if (oninit)
						selection.Remove(val);
					else
						selection.Add(val, type);
					// When the anchor comes first, a and b swap so a names the closing end.
					// Example: items p, q, r, s, anchor q, click s: q opens, a becomes s, then r
					// and s are added and the walk stops.
					var t = a;
					a = b;
					b = t;
				}
				else if (object.Equals(val, b))
				{
					lokingforfirst = false;
					if (oninit)
						selection.Remove(val);
					else
						selection.Add(val, type);
				}
			}
			else
			{
				if (oninit)
					selection.Remove(val);
				else
					selection.Add(val, type);
				// If the closing end never matches, the walk runs to the last item.
				if (object.Equals(val, a))
					break;
			}
		}
	}
}
