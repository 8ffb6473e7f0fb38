/*
 * Lays out a data source as a uniform grid whose equally sized cells fill each row left to right
 * and wrap to a new row. Widgets are created only for cells that intersect the clip rectangle.
 * _Update snaps cellsize and cellspacing with Engine.GridFitDown and requests layout when they or
 * the data source change, and OnMeasure and OnLayout repeat the same row-wrapping walk. OnLayout
 * binds pooled template widgets to visible items through ctx objects, which route selection clicks
 * back to the widget.
 */
using Zendazo;

namespace QuameRio;

public class VGridChildProperties
{
	public Widget widget;
	public VGridCellItemCtx ctx;
	public IScope scope;
}

/// <summary>
/// Ctx for a pooled grid cell; OnLayout rebinds Index and Data, and each setter notifies only when
/// its value changes.
/// </summary>
public class VGridCellItemCtx : ScriptObject
{
	BrooContext _sc;
	VGridWidget _parent;
	int _idx;
	object _data;

	public VGridCellItemCtx(BrooContext sc, int index, VGridWidget parent)
	{
		_parent = parent;
		_sc = sc;
		_idx = index;
	}

	public VGridWidget parent => _parent;

	public int index => _idx;

	public int Index
	{
		get => _idx;
		set
		{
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
			if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value))
				return;
			_data = value;
			_sc.NotifyChanged(this);
		}
	}

	/// <summary>
	/// With Shift held this selects a range from the selection's last object to this item;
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
/// Template result holding the scope that receives ctx and the cell's single widget.
/// </summary>
[ZendazoObject(ScopeVariables = new string[] { "ctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
public class VGridCellTemplateInstance
{
	public Widget Widget;
	public IScope Scope;

	[ZendazoConstructor]
	public VGridCellTemplateInstance(IScope scope)
	{
		Scope = scope;
	}

	[ZendazoChildObject(Count = ChildCount.One)]
	public void AddChild(Widget w)
	{
		Widget = w;
	}
}

[ZendazoObject("vgrid", ScopeNoDepsVariables = new string[] { "selectionobject" })]
public class VGridWidget : RawContainer
{
	// Cell pool indexed by visible position within a layout pass; entries are only appended.
	List<VGridChildProperties> _cells = new List<VGridChildProperties>();
	IScope _gridscope;
	IDataSource _data;
	SizeF _cellspacing;
	SizeFZendazoProperty _cellspacingprop;
	SizeF _cellsize;
	SizeFZendazoProperty _cellsizeprop;
	ReferenceObjectZendazoProperty<object> _selectionobjectprop;
	DataSourceZendazoProperty _dataprop;
	Template<VGridCellTemplateInstance> _template;

	[ZendazoConstructor]
	public VGridWidget(Engine engine, LoadContext loadcontext, IScope scope)
		: base(engine, loadcontext, "pagegrid")
	{
		_gridscope = scope;
	}

	[ZendazoChildObject("cell", Count = ChildCount.One)]
	public void AddCellTemplate(Template<VGridCellTemplateInstance> template)
	{
		_template = template;
	}

	[ZendazoProperty("cellspacing", Type = typeof(SizeF))] public object __cellspacingprop { set => _cellspacingprop.Set(this, value); }
	[ZendazoProperty("cellsize", Type = typeof(SizeF))] public object _cellsizeeq { set => _cellsizeprop.Set(this, value); }
	[ZendazoProperty("selectionobject")] public object _selectionobjecteq { set => _selectionobjectprop.Set(this, value); }
	[ZendazoProperty("data", Required = true)] public object _datasourceeq { set => _dataprop.Set(this, value); }
	public IDataSource data => _data;
	// Marks the data property dirty so the next _Update rebinds the source and requests layout.
	void evc_datachanged(IDataSource d)
	{
		_dataprop.ForceDirty(this);
	}
	protected override void _Dispose()
	{
		base._Dispose();
		Widget.ReleaseData(ref _data, evc_datachanged);
		_cellspacingprop.Dispose();
		_cellsizeprop.Dispose();
		_selectionobjectprop.Dispose();
		_dataprop.Dispose();
	}
	protected override void _Update()
	{
		base._Update();
		// The handler is detached from the old source before the new one is attached.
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
			RequestLayout();
		}
		if (_cellspacingprop.IfDirtyDoClean())
		{
			// Snapped spacing and size request layout only when they differ from the stored
			// values.
			var nsp = new SizeF(Engine.GridFitDown(_cellspacingprop.Value.Width),
				Engine.GridFitDown(_cellspacingprop.Value.Height));
			if (nsp != _cellspacing)
			{
				_cellspacing = nsp;
				RequestLayout();
			}
		}
		if (_cellsizeprop.IfDirtyDoClean())
		{
			var ncs = new SizeF(Engine.GridFitDown(_cellsizeprop.Value.Width),
				Engine.GridFitDown(_cellsizeprop.Value.Height));
			if (ncs != _cellsize)
			{
				_cellsize = ncs;
				RequestLayout();
			}
		}
	}
	void AddCell(IScope scope, Widget c)
	{
		var ctx = new VGridCellItemCtx(_loadcontext.BrooContext, _cells.Count, this);
		var cp = new VGridChildProperties() { widget = c, ctx = ctx, scope = scope };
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
		// Example: span 300, no padding, 100-wide cells, spacing 10. After the second cell left is
		// 220, and 320 exceeds 300, so the third wraps to left 0, top 110: two cells per row.
		for (int i = 0; i < datac; ++i)
		{
			width = Math.Max(width, left + _cellsize.Width);
			height = Math.Max(height, top + _cellsize.Height);

			left = left + _cellsize.Width + _cellspacing.Width;

			if (left + _cellsize.Width > (w.Span - pad.Right))
			{
				left = pad.Left;
				top += _cellsize.Height + _cellspacing.Height;
			}
		}
		SetMeasureSize(Mezz.Resolve(width, w, Engine), Mezz.Resolve(height, h, Engine));
	}

	// Which cells exist depends on the clip rectangle, so scrolling must run layout again.
	public override bool NeedsRelayoutOnScroll => true;

	protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
	{
		base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
		_flags |= 2048;
		int c = z + BaseThickness + 1;

		var pad = GetPadding();

		float left = x + pad.Left;
		float top = y + pad.Top;
		int dc = _data == null ? 0 : _data.Count;
		int i = 0;
		int l = 0;
		for (; i < dc; ++i)
		{
			// rgt and btm hold the cell's left and top edges, lft and bottom its right and bottom
			// edges.
			float rgt = left;
			float lft = left + _cellsize.Width;
			float btm = top;
			float bottom = btm + _cellsize.Height;
			if (bottom > clipy && btm < clipy + cliph && lft > clipx && rgt < clipx + clipw)
			{
				VGridChildProperties cp;
				// l counts visible cells; the l-th one reuses pool entry l, and the template is
				// instantiated only when the pool runs out.
				if (l>=_cells.Count)
				{
					var ct = _template.Instantiate();
					AddCell(ct.Scope, ct.Widget);
					cp = _cells[_cells.Count - 1];
					cp.ctx.Index = i;
					cp.ctx.Data = _data[i];
				}
				else
				{
					cp = _cells[l];
					cp.ctx.Index = i;
					cp.ctx.Data = _data[i];
				}
				cp.widget.HideOverride = false;
				// Cells are measured and laid out at exactly the snapped cell size.
				Mezz.MeasureChild(cp.widget, pad, LayoutSize.New(_cellsize.Width, _cellsize.Height), Mezz.Exactly(_cellsize.Width), 0, Mezz.Exactly(_cellsize.Height), 0, RectangleF.All);
				cp.widget.Layout(left, top, c, _cellsize.Width, _cellsize.Height, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
				l++;
			}

			left = left + _cellsize.Width + _cellspacing.Width;

			// Same wrapping rule as OnMeasure, offset by the widget's x.
			if (left + _cellsize.Width > (x + w - pad.Right))
			{
				left = x + pad.Left;
				top += _cellsize.Height + _cellspacing.Height;
			}
		}

		// Pool entries beyond this pass's visible count are hidden, not removed.
		while (l < _cells.Count)
			_cells[l++].widget.HideOverride = true;

		ClearForceLayout();
	}

	// Without selectionobject the item is stored as is; with it, the expression is re-evaluated
	// with the item in scope.
	object ConvertSelectionObject(object o)
	{
		if (_selectionobjectprop.IsSet)
		{
			_gridscope.Set("selectionobject", o);
			_selectionobjectprop.ClearCache();
			return _selectionobjectprop.Value;
		}
		return o;
	}

	public void SelectionClick(Selection selection, object o, string type)
	{
		o = ConvertSelectionObject(o);
		selection.Toggle(o, type);
		selection.LastObject = o;
	}

	// Selects or deselects the range in data order between anchor and clicked item; the clicked
	// item's prior state decides which, and the anchor moves to it.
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
		bool oninit = selection.Contains(b);
		while (i < _data.Count)
		{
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
					// Swap so a names the end not yet reached, which stops the walk below.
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
				if (object.Equals(val, a))
					break;
			}
		}
	}
}
