/*
 * Lays out a vertical, virtualized list bound to a data source. Row widgets are created from a
 * template only for rows that cross the clip rectangle, and they are reused as the view scrolls.
 * The setters feed property objects that _Update cleans when dirty. _Update also moves the data
 * source's Changed handler and calls FixRowHeights, which precomputes each row's height and
 * running offset, snapped to device pixels, plus the total height that OnMeasure reports. OnLayout
 * walks those offsets, rebinds pooled rows to data indexes, draws separators in the gaps and hides
 * unused pooled rows. Selection clicks pass items through an optional selectionobject expression
 * before toggling or range-selecting them.
 */
using System;
using System.Collections.Generic;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// These two names match the variables this widget writes into _listscope in FixRowHeights and
	/// ConvertSelectionObject.
	/// </summary>
	[ZendazoObject("vlist", ScopeNoDepsVariables = new [] { "row_height_index", "selectionobject" })]
	public class VListWidget : RawContainer
	{
		// Only one row template is accepted; OnLayout instantiates it when more rows are visible
		// than the pool holds.
		[ZendazoChildObject("row", Count = ChildCount.One)]
		public void AddRowTemplate(Template<ListRowTemplateInstance> template)
		{
			_template = template;
		}

		// This scope receives row_height_index and selectionobject before the matching expressions
		// are re-evaluated.
		private IScope _listscope;
		private IDataSource _data;
		// Pool of realized rows, indexed by visible position and not by data index; the shown code
		// only grows it, and unused entries are hidden.
		List<VListChildProperties> _rows = new List<VListChildProperties>();
		private float _totalheight;
		// height is one row's height and accumulated_height is the offset of that row's bottom
		// edge from the content top, spacing included and padding excluded, both in dips.
		struct _RowHeightInfo { public float height; public float accumulated_height; }
		// Resized in FixRowHeights so it holds at least as many entries as the data has rows.
		_RowHeightInfo[] _rowheights = new _RowHeightInfo[16];
		// Grid-fitted height of the separator drawable; the gap between rows is the larger of this
		// and _spacing.
		private float _sepsize;
		private float _spacing;
		private string _separatorname;
		private StringZendazoProperty _separatorprop;
		private DoubleZendazoProperty _spacingprop;
		private DoubleZendazoProperty _rowheightprop;
		private DoubleZendazoProperty _eachrowheightprop;
		private ReferenceObjectZendazoProperty<object> _selectionobjectprop;
		private DataSourceZendazoProperty _dataprop;
		private Template<ListRowTemplateInstance> _template;

		[ZendazoConstructor]
		public VListWidget(Engine engine, LoadContext loadcontext, IScope scope) : base(engine, loadcontext, "list")
		{
			_listscope = scope;
		}

		protected override void _Dispose()
		{
			base._Dispose();
			Widget.ReleaseData(ref _data, evc_datachanged);

			_separatorprop.Dispose();
			_spacingprop.Dispose();
			_rowheightprop.Dispose();
			_eachrowheightprop.Dispose();
			_selectionobjectprop.Dispose();
			_dataprop.Dispose();
		}

		// Style values apply only while the explicit spacing or separator property is unset;
		// forcing rowheight dirty makes the next _Update rerun FixRowHeights.
		protected override void OnStylePropertyChanged()
		{
			base.OnStylePropertyChanged();
			if (!_spacingprop.IsSet)
			{
				var newspacing = Engine.GridFitClosest((float)Style.GetSpacing(_styleproperty.Value, State));
				if (newspacing != _spacing)
				{
					_spacing = newspacing;
					_rowheightprop.ForceDirty(this);
				}
			}
			if (!_separatorprop.IsSet)
			{
				var newsepname = Style.GetSeparator(_styleproperty.Value, State);
				if (_separatorname != newsepname)
				{
					_separatorname = newsepname;
					_UpdateSepNodes(Drawable.Parse(_loadcontext, newsepname));
					_rowheightprop.ForceDirty(this);
				}
			}
		}

		private void _UpdateSepNodes(Drawable sepdrawable)
		{
			var newsepsize = Engine.GridFitClosest(sepdrawable.IntrinsicSize.Height);

			if (_sepsize != newsepsize)
			{
				_sepsize = newsepsize;
			}

			// Children from index 1 onward get a separator node, so the first child never gets one
			// here.
			if (_children.Count > 1)
			{
				int i = 1;
				while (i < _children.Count)
				{
					var props = (VListChildProperties)_children.Items[i++].ChildProperties;
					props.sepnode = DrawNode.CreateHelper(this, sepdrawable, State, props.sepnode, Nodes.Self);
				}
			}
		}

		[ZendazoProperty("spacing", Type = typeof(double))]
		public object __spacingprop { set { _spacingprop.Set(this, value); } }

		[ZendazoProperty("separator", Type = typeof(string))]
		public object Separator { set { _separatorprop.Set(this, value); } }

		[ZendazoProperty("rowheight", Type = typeof(double))]
		public object _rowheighteq { set { _rowheightprop.Set(this, value); } }

		[ZendazoProperty("eachrowheight", Type = typeof(double))]
		public object _eachrowheighteq { set { _eachrowheightprop.Set(this, value); } }

		[ZendazoProperty("selectionobject")]
		public object _selectionobjecteq { set { _selectionobjectprop.Set(this, value); } }

		[ZendazoProperty("data")]
		public object _datasourceeq { set { _dataprop.Set(this, value); } }

		public IDataSource property_data { get { return _data; } }

		// A data change only marks the data property dirty; the handler rewiring and height
		// recomputation happen in the next _Update.
		private void evc_datachanged(IDataSource d)
		{
			_dataprop.ForceDirty(this);
		}

		protected override void _Update()
		{
			base._Update();
			bool needslayout = false;
			if (_dataprop.IfDirtyDoClean())
			{
				// The handler is detached from the old source first, so a replaced source no
				// longer dirties this widget.
				if (_data != null) _data.Changed -= evc_datachanged;
				if (_dataprop.Value == null) _data = null;
				else
				{
					_data = _dataprop.Value;
					if (_data != null) _data.Changed += evc_datachanged;
				}
				needslayout = true;
				RequestLayout();
			}
			if (_spacingprop.IfDirtyDoClean())
			{
				var newspacing = Engine.GridFitClosest((float)_spacingprop.Value);
				if (newspacing != _spacing)
				{
					_spacing = newspacing;
					needslayout = true;
				}
			}
			if (_separatorprop.IfDirtyDoClean())
			{
				var newsepname = _separatorprop.Value;
				if (_separatorname != newsepname)
				{
					_separatorname = newsepname;
					_UpdateSepNodes(Drawable.Parse(_loadcontext, newsepname));
					needslayout = true;
				}
			}

			_eachrowheightprop.ClearCache();
			// IfDirtyDoClean is called before the ||, so the property is cleaned even when
			// needslayout is already true.
			needslayout = _eachrowheightprop.IfDirtyDoClean() || needslayout;
			needslayout = _rowheightprop.IfDirtyDoClean() || needslayout;

			if (needslayout)
			{
				FixRowHeights();
				RequestLayout();
			}
		}

		// Works in device pixels and divides back to dips, so row edges land on whole pixels.
		// Example: scale 1.5, rowheight 20, spacing 3, separator 1 gives rheight 30 and devspacing
		// 5 (4.5 rounds away from zero). Row 0 ends at 30/1.5 = 20 dips and row 1 ends at
		// (30+5+30)/1.5 ≈ 43.33 dips.
		private void FixRowHeights()
		{
			int rowcount = _data == null ? 0 : _data.Count;

			// Shrinks the array when more than 500 entries are spare and grows it when it is too
			// small; both cases leave 16 spare entries.
			if ((_rowheights.Length - rowcount) > 500)
			{
				Array.Resize(ref _rowheights, rowcount + 16);
			}
			else if (_rowheights.Length < rowcount)
			{
				Array.Resize(ref _rowheights, rowcount + 16);
			}

			// after pixel snapping, spacing and separator size will be in device pixels. need to get back to dips
			var scalefactor = Engine.ScaleFactor;
			var devspacing = (int)Math.Round(Math.Max(_spacing, _sepsize) * scalefactor, MidpointRounding.AwayFromZero);

			if (_data != null)
			{
				int accheight = 0;
				int i = 0;

				if (_eachrowheightprop.IsSet)
				{
					while (i < rowcount)
					{
						// Each row's eachrowheight expression is evaluated with row_height_index
						// set to that row.
						_listscope.Set("row_height_index", i);
						_eachrowheightprop.ClearCache(); // get "value" to redo expression
						var rheight = (int)Math.Round((float)_eachrowheightprop.Value * scalefactor, MidpointRounding.AwayFromZero);
						accheight += rheight;
						if (i != 0) accheight += devspacing;
						_rowheights[i++] = new _RowHeightInfo { height = rheight / scalefactor, accumulated_height = accheight / scalefactor };
					}
				}
				else
				{
					var rheight = (int)Math.Round((float)_rowheightprop.Value * scalefactor, MidpointRounding.AwayFromZero);
					while (i < rowcount)
					{
						accheight += rheight;
						if (i != 0) accheight += devspacing;
						_rowheights[i++] = new _RowHeightInfo { height = rheight / scalefactor, accumulated_height = accheight / scalefactor };
					}
				}

			}

			// With no data or zero rows only the padding counts toward the total height.
			_totalheight = (_data == null || _data.Count == 0) ? 0.0f : _rowheights[_data.Count - 1].accumulated_height;
			_totalheight += GetPadding().TotalHeight;
		}

		void AddRow(IScope scope, Widget c)
		{
			// The name and the ctx index start as the pool position; OnLayout overwrites ctx.Index
			// and ctx.Data with the data row it shows.
			c._name2 = _rows.Count.ToString();
			var ctx = new VListRowItemCtx(_loadcontext.BrooContext, _rows.Count, this);
			var props = new VListChildProperties { widget = c, ctx = ctx, scope = scope };
			c.ChildProperties = props;
			AddChild(c);

			if (_separatorname != null)
			{
				props.sepnode = DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, _separatorname), State, props.sepnode, Nodes.Self);
			}

			_rows.Add(props);

			// Publishes the ctx to the row template's scope.
			scope.Set("ctx", ctx);
		}

		protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip)
		{
			// Width resolves against a fixed 10; height comes from the total computed in
			// FixRowHeights.
			SetMeasureSize(Mezz.Resolve(10, w, Engine), Mezz.Resolve(_totalheight, h, Engine));
		}

		// Which rows are realized depends on the clip, so scrolling must rerun OnLayout.
		public override bool NeedsRelayoutOnScroll { get { return true; } }

		protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			_flags |= 2048;

			// set positions of children
			var childposx = x;
			var childposy = y;
			var childz = z + BaseThickness + 1;
			var childw = w;

			// Same gap rule as FixRowHeights, here in dips.
			var spacing = Math.Max(_spacing, _sepsize);
			var padding = GetPadding();
			childposx += padding.Left;
			childposy += padding.Top;
			var rowcount = _data == null ? 0 : _data.Count;
			int i = 0;

			int activerows = 0;

			bool first = true;
			// Every data row advances childposy, but only rows that cross the clip get a widget.
			for (; i < rowcount; i++)
			{
				bool not_at_start_of_row = !first;
				if (first)
				{
					first = false;
				}
				else
				{
					childposy += spacing;
				}

				var childposy2 = childposy;
				var childposy3 = childposy2 + _rowheights[i].height;

				// A row is realized if it overlaps the range from clipy to clipy+cliph. Example:
				// clipy 100, cliph 50: a row spanning 90–110 is realized and one starting at 150
				// is not.
				if (childposy3 > clipy && childposy2 < (clipy + cliph))
				{
					VListChildProperties props;
					// activerows is the next pool slot; when the pool is exhausted a new template
					// instance is added and bound.
					if (activerows >= _rows.Count)
					{
						var instance = _template.Instantiate();
						AddRow(instance.Scope, instance.Widget);
						props = _rows[_rows.Count - 1];
						props.ctx.Index = i;
						props.ctx.Data = _data[i];
					}
					else
					{
						props = _rows[activerows];
						props.ctx.Index = i;
						props.ctx.Data = _data[i];
					}

					// Only data row 0 skips its separator; a row at the top of a scrolled view
					// still draws the separator above it.
					if (!not_at_start_of_row)
					{
						if (props.sepnode != null) props.sepnode.Hide();
					}
					else if (props.sepnode != null)
					{
						// The separator is centred in the gap. Example: spacing 6, separator 2
						// gives halign 2, so it is drawn 2 dips below the previous row's bottom.
						var pixelsceil = spacing;
						var halign = Engine.GridFitClosest((pixelsceil - _sepsize) / 2);
						if (halign < 0.0f) halign = 0.0f;

						props.sepnode.Show(Nodes.Self, x, childposy - spacing + halign, childw, _sepsize, BaseThickness);
					}
					props.widget.HideOverride = false;

					// The row is measured exactly at the list width and its precomputed height.
					Mezz.MeasureChild(props.widget, padding, LayoutSize.New(w, childposy3 - childposy2), Mezz.Exactly(w), 0.0f, Mezz.Exactly(childposy3 - childposy2), 0.0f, RectangleF.All);
					props.widget.Layout(childposx, childposy, childz, w - padding.TotalWidth, childposy3 - childposy2, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
					activerows++;
				}

				childposy = childposy3;
			}

			// Extra pooled rows are hidden rather than removed, so a later layout can reuse them.
			while (activerows < _rows.Count)
				_rows[activerows++].widget.HideOverride = true;

			ClearForceLayout();
		}

		// When the selectionobject expression is set, the item is written into the scope and the
		// expression's value replaces it; otherwise the item passes through unchanged.
		private object ConvertSelectionObject(object o)
		{
			if (_selectionobjectprop.IsSet)
			{
				_listscope.Set("selectionobject", o);
				_selectionobjectprop.ClearCache(); // get "value" to redo expression
				return _selectionobjectprop.Value;
			}
			return o;
		}

		// Toggles the clicked item and records it as the anchor for later range clicks.
		public void SelectionClick(Selection selection, object o, string type)
		{
			o = ConvertSelectionObject(o);
			selection.Toggle(o, type);
			selection.LastObject = o;
		}

		// Selects or deselects every item between the anchor (LastObject) and the clicked item, in
		// data order and with both ends included. Example: data a,b,c,d with anchor b and d
		// clicked while unselected: b is added and the ends are swapped, then c and d are added
		// and the scan stops at d.
		public void SelectionClickRange(Selection selection, object o, string type)
		{
			var cso = ConvertSelectionObject(o);
			var lastcso = selection.LastObject;
			// With no anchor, or a click on the anchor itself, this acts as a single toggle.
			if (lastcso == null || cso == lastcso)
			{
				selection.Toggle(cso, type);
				selection.LastObject = cso;
				return;
			}
			selection.LastObject = cso;

			// go through the list from start to end connecting the last selected object to the clicked on object
			var going = true;
			int i = 0;
			// Read before any changes: if the clicked item is already selected, the whole range is
			// removed; otherwise it is added.
			var criteria = selection.Contains(cso);
			while (i < _data.Count)
			{
				// Items are converted the same way as the clicked item, so == compares converted
				// objects.
				var item = ConvertSelectionObject(_data[i++]);
				if (going)
				{
					if (item == lastcso)
					{
						going = false;
						if (criteria)
						{
							selection.Remove(item);
						}
						else
						{
							selection.Add(item, type);
						}
						// now that it's stopped, swap the last to be the clicked item for the rest of the visit
						var temp = lastcso;
						lastcso = cso;
						cso = temp;
					}
					else if (item == cso) // clicked item is further along
					{
						going = false;
						// select the first
						if (criteria)
						{
							selection.Remove(item);
						}
						else
						{
							selection.Add(item, type);
						}
					}
					// dont deal with or examine any selecting business, keep going
				}
				else // select between first and second item (which are inclusively dealt with)
				{
					if (criteria)
					{
						selection.Remove(item);
					}
					else
					{
						selection.Add(item, type);
					}

					if (item == lastcso) // second item is the end
					{
						break;
					}
				}
			}
		}

	}
}
