/*
 * Lays out the items of a data source as fixed-size cells in rows that scroll along one axis:
 * horizontal by default, vertical when the orientation property asks for it. Property setters only
 * store values or mark properties dirty, and _Update applies them later: a new data source, a new
 * scrollbar handle and any pending scroll offset. Flickable changes are snapped into _scrolloffset
 * and _overscroll; UpdatePosition then turns the offset into a first item index and a sub-row
 * offset. SetScrollPosition reuses the existing cell widgets by rotating the _cells list,
 * OnMeasure sizes cells and creates more from the template when needed, and OnLayout places them
 * and positions the scrollbar handle. The selection methods map items through the selectionobject
 * expression and toggle single items or ranges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Zendazo;
using Zalsabex.Logging;

namespace QuameRio
{
	/// <summary>
	/// ConvertSelectionObject writes the scope variable named here, then reads the selectionobject
	/// property back.
	/// </summary>
	[ZendazoObject("grid", ScopeNoDepsVariables = ["selectionobject"])]
	public class GridWidget : RawContainer
	{
		/// <summary>
		/// Handles scroll input and motion; its Changed event is the only path by which the grid's
		/// scroll offset gets updated.
		/// </summary>
		FlickableBase _flickable;
		internal FlickableBase ApiFlickable { get { return _flickable; } }
		/// <summary>
		/// Set to true by scrollindicator "always" and switched on hover. The handle is drawn only
		/// while it is true or the indicator is Always, and scrollbar touches are taken only while
		/// it is true.
		/// </summary>
		bool _sbhandleshown;

		/// <summary>
		/// Reused cell widgets in order of ctx.Index. Indices are consecutive and the first cell
		/// holds the first visible item, which is what SetScrollPosition keeps true as it rotates
		/// cells.
		/// </summary>
		readonly List<GridChildProperties> _cells = new();
		/// <summary>
		/// Number of cells across the wrapping side, that is, per row or column along the scroll
		/// axis.
		/// </summary>
		int _cellwrapcount = 1;

		float _cellspace = 0;
		/// <summary>
		/// Cell length along the wrapping side; _cellothersize gives the length along the scroll
		/// axis.
		/// </summary>
		float _cellsize = 0;
		IDataSource _data;
		ICenterPosition _centerposition;
		IScope _gridscope;
		/// <summary>
		/// A value of -1 makes the next _UpdateCenterPosition push the center even when it equals
		/// the last one.
		/// </summary>
		int _lastcenterposition = -1;
		Template<GridCellTemplateInstance> _template;
		string _handlename;
		DrawNode _handle;
		StringZendazoProperty _handleprop;
		ScrollIndicator _scrollindicator;
		bool _vertical;
		ReferenceObjectZendazoProperty<object> _selectionobjectprop;
		DataSourceZendazoProperty _dataprop;
		/// <summary>
		/// Scrolling starts on X only; the orientation setter switches it to Y.
		/// </summary>
		[ZendazoConstructor]
		public GridWidget(Engine engine, LoadContext loadcontext, IScope scope)
			: base(engine, loadcontext, "grid")
		{
			_gridscope = scope;

			_flickable = FlickableBuilder.New(engine, this);
			_flickable.EnableScrolling(true, false);

			_flickable.Changed += ev_flickable_changed;
			_flickable.FastFling += (a, b) => {
				RunFlingAction();
			};
		}

		/// <summary>
		/// Hands the data source and its change handler to Widget.ReleaseData and then disposes the
		/// property holders.
		/// </summary>
		protected override void _Dispose()
		{
			base._Dispose();
			Widget.ReleaseData(ref _data, evc_datachanged);
			_handleprop.Dispose();
			_selectionobjectprop.Dispose();
			_dataprop.Dispose();
		}

		[ZendazoChildObject("cell", Count = ChildCount.One)]
		public void AddCellTemplate(Template<GridCellTemplateInstance> template)
		{
			_template = template;
		}

		/// <summary>
		/// Creates a fresh scope for each run and does nothing when no fling action is set. It is
		/// called on fast flings, on scrollbar paging and while the handle is dragged.
		/// </summary>
		void RunFlingAction()
		{
			if (FlingAction != null)
			{
				var s = FlingAction.CreateScope();
				s.Run();
			}
		}

		public event ScrollableItemCountChangedHandler ScrollableViewItemCountChanged;
		float _scrollableviewitemcount = -1;
		/// <summary>
		/// Returns the widget's length along the scroll axis in pixels, read from Size on each
		/// call.
		/// </summary>
		public float ScrollableViewItemCount
		{
			get 
			{  return _GetScrollingSide(Size);}
		}

		void OnScrollableViewItemCountChanged()
		{
			float itemcount = _GetScrollingSide(Size);
			if (itemcount != _scrollableviewitemcount)
			{
				_scrollableviewitemcount = itemcount;
				if (ScrollableViewItemCountChanged != null)
					ScrollableViewItemCountChanged();
			}
		}

		/// <summary>
		/// The wrapping side is the cross axis: a horizontal grid wraps along its height and a
		/// vertical grid along its width. The scrolling side is the other axis.
		/// </summary>
		float _GetWrappingSide(SizeF sz)
		{
			if (!_vertical) return sz.Height;
			return sz.Width;
		}

		float _GetScrollingSide(SizeF sz)
		{
			if (!_vertical) return sz.Width;
			return sz.Height;
		}

		float _GetWrappingSide(Padding p)
		{
			if (!_vertical) return p.TotalHeight;
			return p.TotalWidth;
		}

		float _GetScrollingSide(Padding p)
		{
			if (!_vertical) return p.TotalWidth;
			return p.TotalHeight;
		}

		public event ScrollableItemCountChangedHandler ScrollableTotalItemCountChanged;
		/// <summary>
		/// Content length along the scroll axis in pixels. It stays -1 until the first OnLayout
		/// assigns it from GetContentScrollSize.
		/// </summary>
		float _scrollabletotalitemcount = -1;
		public float ScrollableTotalItemCount
		{
			get
			{ return _scrollabletotalitemcount; }
		}

		protected override bool NeedsHitTest { get { return true; } }

		/// <summary>
		/// Divides by the ratio when vertical and multiplies when horizontal, so the ratio is width
		/// over height either way. Example: with _cellsize 100 and ratio 2, a vertical cell is 50
		/// tall and a horizontal cell is 200 wide, before grid fitting.
		/// </summary>
		float _cellothersize { get { return Engine.GridFitClosest(_vertical ? _cellsize / _cellsizeratio :  _cellsize *_cellsizeratio); } }

		float _cellsizeratio = 1f;

		/// <summary>
		/// -1 selects the automatic column count in ComputeCellInfo; any other value is used as the
		/// wrap count as it stands.
		/// </summary>
		int _requested_wrap_count = -1;

		/// <summary>
		/// Computes the wrap count, the gap and the cell size from the available size minus
		/// padding. The gap is one twelfth of the raw cell size, and the cell size shares out what
		/// is left after the gaps between cells.
		/// </summary>
		void ComputeCellInfo(SizeF sz)
		{
			Padding padding = GetPadding();

			int count = _data == null ? 0 : _data.Count;

			// A requested count is applied even with no data. Example: wrapping side 400, padding
			// 0, count 4: the base is 100 and the gap about 8.3 before fitting; with a gap of 8
			// each cell is (400 - 3*8)/4 = 94.
			if (_requested_wrap_count != -1)
			{
				_cellwrapcount = _requested_wrap_count;
				float basecellsize = (_GetWrappingSide(sz) - _GetWrappingSide(padding)) / _cellwrapcount;
				_cellspace = Engine.GridFitClosest(basecellsize / 12f);
				_cellsize = Engine.GridFitClosest((_GetWrappingSide(sz) - _GetWrappingSide(padding) - (_cellwrapcount - 1) * _cellspace) / _cellwrapcount);
				return;
			}

			if (count == 0)
			{
				_cellwrapcount = 1;
				_cellspace = 0;
				_cellsize = 0;
				return;
			}

			// Starts at three cells and adds one while a cell would be larger than 200 plus 40 for
			// each cell above three. Example: 1000 available gives 333 > 200 at 3, then 250 > 240
			// at 4, then 200 <= 280 at 5, so five cells.
			_cellwrapcount = 3;
			float realcellsize = 0;

			for (; ; )
			{
				realcellsize = (_GetWrappingSide(sz) - _GetWrappingSide(padding)) / _cellwrapcount;
				if (realcellsize <= 200 + (_cellwrapcount - 3) * 40)
					break;

				_cellwrapcount += 1;
			}

			_cellspace = Engine.GridFitClosest(realcellsize / 12f);
			_cellsize = Engine.GridFitClosest((_GetWrappingSide(sz) - _GetWrappingSide(padding) - (_cellwrapcount - 1) * _cellspace) / _cellwrapcount);
		}

		/// <summary>
		/// Returns 0 with no data. Example: 10 items, wrap 3, cell 94, gap 8: ceil(3.33) = 4 rows,
		/// so 4*102 - 8 = 400 plus padding, rounded up by GridFitUp.
		/// </summary>
		float GetContentScrollSize()
		{
			Padding padding = GetPadding();

			int count = _data == null ? 0 : _data.Count;

			if (count == 0)
				return 0;

			// This is the number of rows times the pitch, minus the trailing space, plus padding.
			// The row count is rounded up, so a partial last row adds a full pitch.
			return Engine.GridFitUp((float)Math.Ceiling(count / (float)_cellwrapcount) * (_cellothersize + _cellspace) - _cellspace + _GetWrappingSide(padding));
		}
		/// <summary>
		/// Once this is set, OnStylePropertyChanged no longer replaces the handle with the style's
		/// scrollbar handle.
		/// </summary>
		[ZendazoProperty("scrollhandle", Type=typeof(string))]
		public object __handleprop
		{
			set
			{
				_handleprop.Set(this, value);
			}
		}

		[ZendazoProperty("wrapcellcount", Required = true)]
		public int __requested_wrap_count { set { _requested_wrap_count = value; } }

		[ZendazoProperty("cellsizeratio")]
		public float __cellsizeratio { set { _cellsizeratio = value; } }

		/// <summary>
		/// Matching ignores case, and any other value throws. "always" also marks the handle as
		/// shown, so scrollbar touches are taken without hover.
		/// </summary>
		[ZendazoProperty("scrollindicator")]
		public string __scrollindicator
		{
			set
			{
				if (value.ToLower() == "never")
					_scrollindicator = ScrollIndicator.Never;
				else if (value.ToLower() == "always")
					_scrollindicator = ScrollIndicator.Always;
				else if (value.ToLower() == "hover")
					_scrollindicator = ScrollIndicator.Hover;
				else
					throw new Exception("invalid scrollindicator value: " + value);

				if (_scrollindicator == ScrollIndicator.Always)
					_sbhandleshown = true;
			}
		}

		/// <summary>
		/// The value is trimmed and matched without case. "horizontal" leaves the flickable setup
		/// made in the constructor, and any other value throws.
		/// </summary>
		[ZendazoProperty("orientation")]
		public string _orientation
		{
			set
			{
				if (value.Trim().ToLower() == "vertical")
				{
					_flickable.EnableScrolling(false, true);
					_vertical = true;
					return;
				}

				if (value.Trim().ToLower() == "horizontal")
					return;

				throw new Exception("orientation property must be horizontal or vertical");
			}
		}

		[ZendazoProperty("flingaction")]
		public IAction FlingAction { get; set; }

		/// <summary>
		/// Read only by MouseWheel, which then leaves a wheel event unhandled when it would push
		/// past the start or end.
		/// </summary>
		[ZendazoProperty("disablebounce")]
		public bool _disablebounce { get; set; }

        [ZendazoProperty("selectionobject")]
        public object _selectionobjecteq { set { _selectionobjectprop.Set(this, value ); } }

		[ZendazoProperty("data")]
		public object _datasourceeq { set { _dataprop.Set(this, value); } }
		public IDataSource property_data { get { return _data; } }

		/// <summary>
		/// Runs when the data source raises Changed; it reloads each existing cell's data for its
		/// current index and then asks for a new layout.
		/// </summary>
		void evc_datachanged(IDataSource d)
		{
			RefreshCellIndexAndData();
			RequestLayout();
		}

		/// <summary>
		/// Order matters here: the data source is swapped before the handle, and the pending scroll
		/// offset is applied last, so UpdatePosition sees the current data.
		/// </summary>
		protected override void _Update()
		{
			base._Update();

			if (_dataprop.IfDirtyDoClean())
			{
				// The old source is unsubscribed before the new one is taken, so only one source
				// at a time drives evc_datachanged.
				if (_data != null)
					_data.Changed -= evc_datachanged;

				if (_dataprop.Value == null)
				{
					_data = null;
					_centerposition = null;
				}
				else
				{
					_data = _dataprop.Value;
					_centerposition = _data as ICenterPosition;
					// Resetting to -1 makes the new source receive a center position even if the
					// computed center has not changed.
					_lastcenterposition = -1;
					_UpdateCenterPosition();

					if (_data != null)
						_data.Changed += evc_datachanged;
				}

				RefreshCellIndexAndData();
				RequestLayout();
			}

			if (_handleprop.IfDirtyDoClean())
			{
				string value = _handleprop.Value;

				// Rebuilds the draw node only when the handle string differs; the old node is
				// passed to CreateHelper together with the new drawable.
				if (value != _handlename)
				{
					_handlename = value;
					_handle = DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, value), State, _handle, Nodes.Self);
					RequestLayout();
				}
			}

			// ev_flickable_changed only sets this flag, so several flick events between updates
			// lead to a single UpdatePosition.
			if (_scrolloffsetdirty)
			{
				_scrolloffsetdirty = false;
				UpdatePosition();
			}
		}

		protected override void OnStylePropertyChanged()
		{
			base.OnStylePropertyChanged();

			// The style's handle is used only while no explicit scrollhandle property is set.
			if (!_handleprop.IsSet)
			{
				string handle = Style.GetScrollBarHandle(_styleproperty.Value, State);

				if (handle != _handlename)
				{
					_handlename = handle;
					_handle = DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, handle), State, _handle, Nodes.Self);
					RequestLayout();
				}
			}

			RequestLayout();
		}

		//scroll api methods

		public void method_scroll_to_start()
		{
			_flickable.ScrollTo(0, 0);
		}

		/// <summary>
		/// Scrolls to content length minus view length, floored at 0. Example: content 1000 and
		/// view 400 give 600.
		/// </summary>
		public void method_scroll_to_end()
		{
			float position = Math.Max(0, ScrollableTotalItemCount - _GetScrollingSide(Size));
			_flickable.ScrollTo(_vertical ? 0 : position, _vertical ? position : 0);
		}

		/// <summary>
		/// Moves one view length forward, capped at the last valid offset. Example: offset 500,
		/// view 400, content 1000 gives min(900, 600) = 600.
		/// </summary>
		public void method_scroll_page_down()
		{
			float position = Math.Max(0, Math.Min(_scrolloffset + _GetScrollingSide(Size), ScrollableTotalItemCount - _GetScrollingSide(Size)));
			_flickable.SmoothScrollTo(_vertical ? 0 : position, _vertical ? position : 0);
		}

		public void method_scroll_page_up()
		{
			float position = Math.Max(0, _scrolloffset - _GetScrollingSide(Size));
			_flickable.SmoothScrollTo(_vertical ? 0 : position, _vertical ? position : 0);
		}

		public void method_scroll_by(float delta)
		{
			float position = Math.Max(0, Math.Min(_scrolloffset + delta, ScrollableTotalItemCount - _GetScrollingSide(Size)));
			_flickable.ScrollTo(_vertical ? 0 : position, _vertical ? position : 0);
		}

		/// <summary>
		/// Scrolls to the start of the row that holds idx, with no padding offset added. Example:
		/// idx 7 with wrap 3 is row 2, so with pitch 102 the position is 204, clamped to the scroll
		/// range.
		/// </summary>
		public void method_scroll_to_index(int idx)
		{
			int row = (int)Math.Floor(idx / (double)_cellwrapcount);

			float position;

			if (row == 0)
				position = 0;
			else
				position = Math.Max(0, Math.Min(row * (_cellothersize + _cellspace), ScrollableTotalItemCount - _GetScrollingSide(Size)));

			_flickable.SmoothScrollTo(_vertical ? 0 : position, _vertical ? position : 0);
		}

		public int property_scroll_index
		{
			get
			{
				// Returns the first index of the next row once more than half of the first row has
				// scrolled out, which means the sub-offset is below minus half a cell. Example:
				// cell 94 and sub-offset -50 give 50 > 47, so the next row's index is returned if
				// that row exists.
				if (-_subscrolloffset > _cellothersize / 2 && _scrollidx + _cellwrapcount < _data.Count)
					return _scrollidx + _cellwrapcount;

				return _scrollidx;
			}
		}

		public float property_scroll_position
		{
			// Reads the flickable's position directly, not the snapped _scrolloffset.
			get
			{ return _vertical ? _flickable.Position.Y : _flickable.Position.X; }
			set
			{ 
				if (_vertical)
					_flickable.ScrollTo( 0, value );
				else
					_flickable.ScrollTo( value, 0 );
			}
		}

		//cell management

		void AddCell(IScope scope, Widget c)
		{
			// The ctx index starts as the list position; the callers in OnMeasure overwrite Index
			// and Data right after the cell is added.
			GridCellItemCtx ctx = new GridCellItemCtx(_loadcontext.BrooContext, _cells.Count, this);
			GridChildProperties data = new GridChildProperties() { widget = c, ctx = ctx, scope = scope };
			c.ChildProperties = data;
			AddChild(c);
			_cells.Add(data);
			// Exposes the cell context to the template scope under the name "ctx".
			scope.Set("ctx", ctx);
		}

		//scrolling and position management

		int _scrollidx;
		/// <summary>
		/// Snapped scroll position along the scroll axis in pixels; UpdatePosition clamps it to the
		/// content range.
		/// </summary>
		float _scrolloffset;
		bool _scrolloffsetdirty;

		/// <summary>
		/// Reads both values for the scroll axis, snaps them and stores the second one negated as
		/// _overscroll, which OnMeasure and OnLayout add to the cell offset. Unchanged values
		/// return early so no update is queued.
		/// </summary>
		void ev_flickable_changed()
		{
			float x, y;

			if (_vertical)
				_flickable.GetY(out x, out y);
			else
				_flickable.GetX(out x, out y);
			x = Engine.GridFitClosest(x);
			y = Engine.GridFitClosest(y);
			y = -y;

			if (x == _scrolloffset && _overscroll == y)
				return;

			_scrolloffset = x;
			_overscroll = y;
			_scrolloffsetdirty = true;
			Dirty();

			if (ScrollableViewItemCountChanged != null)
				ScrollableViewItemCountChanged();
		}

		/// <summary>
		/// Turns the pixel offset into a first item index and a sub-row offset. Example: offset
		/// 250, padding 0, pitch 102 gives row 2 and sub-offset 250 - 204 = 46, so
		/// SetScrollPosition(2 * wrap, -46).
		/// </summary>
		void UpdatePosition()
		{
			float maxscroll = Engine.GridFitClosest(ScrollableTotalItemCount - _GetScrollingSide(Size));

			if (_scrolloffset > maxscroll)
				_scrolloffset = maxscroll;

			// Applied after the upper clamp, so content shorter than the view, where maxscroll is
			// negative, ends at 0.
			if (_scrolloffset < 0)
				_scrolloffset = 0;

			if (_scrolloffset == 0)
			{
				SetScrollPosition(0, 0);
				return;
			}

			Padding padding = GetPadding();

			float realoffset;
			if (_vertical)
				realoffset = _scrolloffset - padding.Top;
			else
				realoffset = _scrolloffset - padding.Left;
			int newscrollrow = (int)Math.Floor((realoffset) / (_cellothersize + _cellspace));

			if (newscrollrow < 0)
				newscrollrow = 0;

			float newsuboffset;

			if (_vertical)
				newsuboffset = realoffset + padding.Top - (newscrollrow * (int)(_cellothersize + _cellspace));
			else
				newsuboffset = realoffset + padding.Left - (newscrollrow * (int)(_cellothersize + _cellspace));

			SetScrollPosition(newscrollrow * _cellwrapcount, -newsuboffset);
		}

		float _subscrolloffset;

		/// <summary>
		/// Moves the first cell to index idx while keeping cell indices consecutive. Overlapping
		/// moves rotate cells from one end to the other so only the cells that enter the view get
		/// new data; other moves reassign every cell. Cells past the end of the data get null data.
		/// </summary>
		void SetScrollPosition(int idx, float subscrolloffset)
		{
			_scrollidx = idx;
			_loadcontext.BrooContext.NotifyChanged(this);
			_UpdateCenterPosition();

			bool did_reorganize_without_measure = false;

			if (_cells.Count == 0 || _cells[0].ctx.Index == idx)
			{
				did_reorganize_without_measure = true;
			}
			else if (idx < _cells[0].ctx.Index)
			{
				// Backward overlap. Example: cells 6..14 (nine cells) and idx 3: since 3 + 9 > 6,
				// the cells for 14, 13 and 12 move to the front as 5, 4 and 3.
				if (idx + _cells.Count > _cells[0].ctx.Index)
				{
					while (_cells[0].ctx.Index != idx)
					{
						GridChildProperties temp = _cells[_cells.Count - 1];
						_cells.RemoveAt(_cells.Count - 1);
						int newindex = _cells[0].ctx.Index - 1;
						temp.ctx.Index = newindex;
						temp.ctx.Data = (_data != null && newindex < _data.Count) ? _data[newindex] : null;
						_cells.Insert(0, temp);
					}
					did_reorganize_without_measure = true;
				}
			}
			else if (idx < _cells[_cells.Count - 1].ctx.Index)
			{
				while (_cells[0].ctx.Index != idx)
				{
					GridChildProperties temp = _cells[0];
					_cells.RemoveAt(0);
					int newindex = _cells[_cells.Count - 1].ctx.Index + 1;
					temp.ctx.Index = newindex;
					temp.ctx.Data = (_data != null && newindex < _data.Count) ? _data[newindex] : null;
					_cells.Add(temp);
				}
				did_reorganize_without_measure = true;
			}

			if (!did_reorganize_without_measure)
			{
				int i = 0;
				while (i < _cells.Count)
				{
					GridChildProperties c = _cells[i++];
					if (c.ctx.Index != idx)
					{
						c.ctx.Index = idx;
						c.ctx.Data = (_data != null && idx < _data.Count) ? _data[idx] : null;
					}
					++idx;
				}
			}

			_subscrolloffset = subscrolloffset;
			RequestLayout();
		}

		/// <summary>
		/// Both branches end with the same result for each cell: the item at its index when that
		/// index is in range, otherwise null.
		/// </summary>
		void RefreshCellIndexAndData()
		{
			int i = 0;
			while (i < _cells.Count)
			{
				GridChildProperties c = _cells[i++];

				if (_data == null)
				{
					c.ctx.Data = null;
					continue;
				}

				if (c.ctx.Data != null)
				{
					if (c.ctx.Index < _data.Count)
						c.ctx.Data = _data[c.ctx.Index];
					else
						c.ctx.Data = null;
				}
				else if (c.ctx.Index < _data.Count)
					c.ctx.Data = _data[c.ctx.Index];
			}
		}

		/// <summary>
		/// Estimates the number of visible cells, rounding partial cells up, and reports the first
		/// index plus half of that count. Example: 400 across with pitch 102 gives 4, 300 along
		/// with pitch 102 gives 3, so 12 visible and a center of _scrollidx + 6. It writes only
		/// when the value changes.
		/// </summary>
		void _UpdateCenterPosition()
		{
			if (_centerposition != null)
			{
				int c = _data == null ? 0 : _data.Count;
				int wrap = (int)Math.Ceiling(_GetWrappingSide(Size) / (_cellsize + _cellspace));
				int vert = (int)Math.Ceiling(_GetScrollingSide(Size) / (_cellothersize + _cellspace));
				int visitems = Math.Min(c, wrap * vert);
				int center = _scrollidx + visitems / 2;
				if (_lastcenterposition != center)
				{
					_centerposition.CenterPosition = center;
					_lastcenterposition = center;
				}
			}
		}

		//input

		public override void MouseWheel(MouseWheelEvent ev)
		{
			if (_vertical)
			{
				// Events already handled on this axis, or marked for the other direction, are left
				// for other widgets.
				if (ev.HandledVertical || ev.Direction == EventDirection.Horizontal)
					return;

				double dy = -ev.VerticalLines;

				if (_disablebounce)
				{
					// With bounce disabled, a wheel event past an end returns before the event is
					// marked handled.
					if (_flickable.YIsAtStart && dy > 0)
						return;
					if (_flickable.YIsAtEnd && dy < 0)
						return;
				}
				// Line counts are converted so that one line is a third of a row pitch. Example: 3
				// lines with pitch 102 scroll 102 pixels; pixel events pass through truncated to
				// an int.
				var td = ev.IsPixels ? (int)(dy) : (int)(dy * (_cellothersize + _cellspace) / 3);
				_flickable.Swipe(0, td, ev.Phase);
				ev.VerticalLines = 0;
				ev.HandledVertical = true;
			}
			else
			{
				if (ev.HandledHorizontal || ev.Direction == EventDirection.Vertical)
					return;

				double dx = -ev.HorizontalLines;

				if (_disablebounce)
				{
					if (_flickable.XIsAtStart && dx > 0)
						return;
					if (_flickable.XIsAtEnd && dx < 0)
						return;
				}

				ev.HorizontalLines = 0;
				ev.HandledHorizontal = true;
				var td = ev.IsPixels ? (int)(dx) : (int)(dx * (_cellothersize + _cellspace) / 3);
				_flickable.Swipe(td, 0, ev.Phase);
			}
		}

		public override void PreviewTouchStart(TouchStartEvent ev)
		{
			if (_sbhandleshown && _handle != null)
			{
				// A touch inside the trailing strip as wide as the handle's cross size, measured
				// from the widget's Location, goes to the scrollbar and never reaches the
				// flickable.
				if (_vertical && ev.X - Location.X >= Size.Width - SB_GetCrossSize()
					|| !_vertical && ev.Y - Location.Y >= Size.Height - SB_GetCrossSize())
				{
					_scrollbartouch = true;
					_scrollbarpaged = false;
					return;
				}
			}

			_scrollbartouch = false;
			// Resets the sticky move-claim flag at the start of each gesture.
			_cancelmove = false;
			_flickable.TouchStart(ev);
		}

		/// <summary>
		/// Thickness of the handle across the scroll axis, or 0 without a handle. OnMeasure
		/// reserves this strip before it computes cell sizes.
		/// </summary>
		float SB_GetCrossSize()
		{
			if (_handle == null)
				return 0;
			if (_vertical)
				return _handle.Drawable.IntrinsicSize.Width;
			else
				return _handle.Drawable.IntrinsicSize.Height;
		}

		bool _scrollbartouch;
		bool _scrollbarpaged;
		/// <summary>
		/// Offset from the touch point to the handle start, kept so the handle does not jump when a
		/// drag begins.
		/// </summary>
		float _sbtouchoff;

		/// <summary>
		/// Filled by ScrollPanel.SetHandlePosition in OnLayout and used for hit tests on the
		/// handle.
		/// </summary>
		float _handle_pos;
		float _handle_size;

		public override void TouchStart(TouchStartEvent ev, Action cancelchildren)
		{
			if (_scrollbartouch)
			{
				float pos = _vertical ? ev.Y : ev.X;

				// A press on the handle starts a drag; a press before or after it pages once and
				// sets _scrollbarpaged so that later moves in the same touch are ignored.
				if (pos >= _handle_pos && pos < _handle_pos + _handle_size)
				{
					_sbtouchoff = _handle_pos - pos;
				}
				else if (pos < _handle_pos)
				{
					method_scroll_page_up();
					RunFlingAction();
					_scrollbarpaged = true;
				}
				else
				{
					method_scroll_page_down();
					RunFlingAction();
					_scrollbarpaged = true;
				}
				ev.Block = true;
			}
		}

		public override void PreviewTouchDone(TouchDoneEvent ev)
		{
			// Scrollbar touches never reached the flickable, so only flickable gestures are ended
			// there.
			if (!_scrollbartouch)
				_flickable.TouchDone(ev);
		}

		bool _cancelmove;

		public override void PreviewTouchMove(TouchMoveEvent ev)
		{
			if (!_scrollbartouch)
				_cancelmove = _cancelmove || _flickable.CheckTouchMove(ev);
		}

		public override void TouchMove(TouchMoveEvent ev, Action cancelchildren)
		{
			if (_scrollbartouch)
			{
				ev.Block = true;

				if (_scrollbarpaged)
					return;

				// Maps the handle's place in its track to the scroll range. Example: view 400 and
				// handle 100 give a track of 300, so position 150 maps to 0.5 * (1000 - 400) = 300
				// for content 1000.
				float handletrack = _GetScrollingSide(Size) - _handle_size;
				float pos;

				if (_vertical)
					pos = (float)(ev.Y + _sbtouchoff - Location.Y);
				else
					pos = (float)(ev.X + _sbtouchoff - Location.X);

				pos = Math.Min(Math.Max(0, pos), handletrack);

				float newscroll = handletrack > 0 ? (float)(pos / (double)handletrack * (ScrollableTotalItemCount - ScrollableViewItemCount)) : 0;

				if (newscroll >= ScrollableTotalItemCount - ScrollableViewItemCount)
					newscroll = ScrollableTotalItemCount - ScrollableViewItemCount;
				if (newscroll < 0)
					newscroll = 0;

				if (_vertical)
					_flickable.ScrollTo(0, newscroll);
				else
					_flickable.ScrollTo(newscroll, 0);
				RunFlingAction();
				return;
			}

			_flickable.DoTouchMove(ev);

			// When the flickable claimed the gesture, child touches are cancelled so cells do not
			// also react to the drag.
			if (_cancelmove)
			{
				cancelchildren();
				ev.Block = true;
			}
		}

		public override bool CanScrollInDirection(EventDirection dir)
		{
			if (_vertical)
				return dir == EventDirection.Vertical;
			return dir == EventDirection.Horizontal;
		}

		//layout

		float _overscroll;

		public override void MouseEnter()
		{
			if (_scrollindicator == ScrollIndicator.Hover)
			{
				_sbhandleshown = true;
				RequestLayout();
			}
			base.MouseEnter();
		}

		public override void MouseLeave()
		{
			if (_scrollindicator == ScrollIndicator.Hover)
			{
				_sbhandleshown = false;
				RequestLayout();
			}
			base.MouseLeave();
		}

		/// <summary>
		/// Each loop pass either measures one more cell in the current row or, once the row holds
		/// _cellwrapcount cells, moves the offset on by one pitch. The loop stops past the visible
		/// span or when the items run out. Missing cells are created from the template and bound to
		/// the current index.
		/// </summary>
		protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip)
		{
			Padding p = new Padding();

			int count = _data == null ? 0 : _data.Count;
			int startidx = _cells.Count == 0 ? 0 : _cells[0].ctx.property_index;
			int rows = 0;
			int maxwrap = 0;
			int numcells = 0;

			if (_vertical)
			{
				// The scrollbar strip is taken off the cross axis first, so cells are sized to fit
				// beside it.
				ComputeCellInfo(new SizeF(w.Span - SB_GetCrossSize(), h.Span));

				float offset = _subscrolloffset + _overscroll + _cellspace;
				int wrapped = 0;

				while (offset < h.Span && startidx < count)
				{
					if (wrapped < _cellwrapcount)
					{
						if (numcells >= _cells.Count)
						{
							GridCellTemplateInstance c = _template.Instantiate();
							AddCell(c.Scope, c.Widget);
							_cells[_cells.Count - 1].ctx.Index = startidx;
							_cells[_cells.Count - 1].ctx.Data = _data[startidx];
						}

						_cells[numcells].widget.HideOverride = false;
						// Vertical cells are _cellsize wide and _cellothersize tall; the
						// horizontal branch swaps the two.
						Mezz.MeasureChild(_cells[numcells].widget, p, LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill), Mezz.Exactly(_cellsize), 0, Mezz.Exactly(_cellothersize), 0, clip);

						++numcells;
						++startidx;
						++wrapped;

						maxwrap = Math.Max(wrapped, maxwrap);
						continue;
					}

					wrapped = 0;
					offset += _cellothersize + _cellspace;
					++rows;
				}
			}
			else
			{
				ComputeCellInfo(new SizeF(w.Span, h.Span - SB_GetCrossSize()));

				float offset = _subscrolloffset + _overscroll + _cellspace;
				int wrapped = 0;

				while (offset < w.Span && startidx < count)
				{
					if (wrapped < _cellwrapcount)
					{
						if (numcells >= _cells.Count)
						{
							GridCellTemplateInstance c = _template.Instantiate();
							AddCell(c.Scope, c.Widget);
							_cells[_cells.Count - 1].ctx.Index = startidx;
							_cells[_cells.Count - 1].ctx.Data = _data[startidx];
						}

						_cells[numcells].widget.HideOverride = false;
						Mezz.MeasureChild(_cells[numcells].widget, p, LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill), Mezz.Exactly(_cellothersize), 0, Mezz.Exactly(_cellsize), 0, clip);

						++numcells;
						++startidx;
						++wrapped;

						maxwrap = Math.Max(wrapped, maxwrap);
						continue;
					}

					wrapped = 0;
					offset += _cellothersize + _cellspace;
					++rows;
				}
			}

			// Cells not used in this pass are hidden and kept for reuse, not removed.
			while (numcells < _cells.Count)
			{
				_cells[numcells++].widget.HideOverride = true;
			}

			float neededwidth;
			float neededheight;

			if (_vertical)
			{
				neededwidth = maxwrap * _cellsize + (maxwrap - 1) * _cellspace + (_cellspace * 2);
				neededheight = rows * _cellothersize + (rows - 1) * _cellspace + (_cellspace * 2);
			}
			else
			{
				neededwidth = rows * _cellothersize + (rows - 1) * _cellspace + (_cellspace * 2);
				neededheight = maxwrap * _cellsize + (maxwrap - 1) * _cellspace + (_cellspace * 2);
			}

			// The handle's strip is added back on the cross axis only when a handle exists.
			if (_handle != null)
			{
				if (_vertical)
					SetMeasureSize(Mezz.Resolve(neededwidth + SB_GetCrossSize(), w, Engine), Mezz.Resolve(neededheight, h, Engine));
				else
					SetMeasureSize(Mezz.Resolve(neededwidth, w, Engine), Mezz.Resolve(neededheight + SB_GetCrossSize(), h, Engine));
			}
			else
				SetMeasureSize(Mezz.Resolve(neededwidth, w, Engine), Mezz.Resolve(neededheight, h, Engine));
		}

		/// <summary>
		/// Records content and view lengths, sets the flickable range and a bounce limit of half
		/// the view, snaps back when the last row would leave a gap at the end, and places cells.
		/// Each cell takes the next slot along the row and moves to the next row after
		/// _cellwrapcount cells.
		/// </summary>
		protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

			Padding p = GetPadding();

			int zchild = z + BaseThickness + 1;

			float oldtotal = _scrollabletotalitemcount;
			float oldview = _scrollableviewitemcount;

			_scrollabletotalitemcount = GetContentScrollSize();

			if (_vertical)
			{
				_scrollableviewitemcount = h;

				_flickable.SetRange(0, 0, w, Math.Max(_scrollabletotalitemcount - h, 0));
				_flickable.SetBounceLimit(0, h / 2);

				int scrollrow = (int)Math.Floor((_scrolloffset - p.Top) / (_cellothersize + _cellspace));

				if (scrollrow < 0)
					scrollrow = 0;

				float newsuboffset = -(scrollrow * (_cellothersize + _cellspace)) + _subscrolloffset;	//hexpatch to get rid of any empty space left below the last row when scrolling

				// Triggers only when the content plus the shifted offset ends before the view's
				// end. Content shorter than the view goes back to 0; otherwise it scrolls to the
				// last full-view position.
				if (newsuboffset + _scrollabletotalitemcount < h && newsuboffset != 0)
				{
					//can't scroll without running into the content area
					if (_scrollabletotalitemcount < h)
						_flickable.ScrollTo(0, 0);
					else
						_flickable.ScrollTo(0, _scrollabletotalitemcount - h);
				}

				if (oldview != _scrollableviewitemcount && ScrollableViewItemCountChanged != null)
					ScrollableViewItemCountChanged();

				if (oldtotal != _scrollabletotalitemcount && ScrollableTotalItemCountChanged != null)
					ScrollableTotalItemCountChanged();

				RectangleF scissr = new RectangleF(x, y, w, h);
				// The scissor is replaced and the node marked dirty only when the rectangle
				// changes.
				if (Nodes.Self.Scissor != scissr)
				{
					Nodes.Self.Scissor = scissr;
					Nodes.Self.MarkDirty();
				}

				float offset = _subscrolloffset + _overscroll;
				int count = _data == null ? 0 : _data.Count;
				int idx = _cells.Count == 0 ? 0 : _cells[0].ctx.property_index;
				float _x = x + p.Left;
				int wrapped = 0;

				foreach (GridChildProperties c in _cells)
				{
					bool placed = false;

					while (offset < h && idx < count)
					{
						if (wrapped < _cellwrapcount)
						{
							c.widget.HideOverride = false;
							c.widget.Layout(_x, y + offset + p.Top, zchild, c.widget.MeasuredWidth, c.widget.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
							_x += _cellsize + _cellspace;
							++idx;
							++wrapped;
							placed = true;
							break;
						}

						wrapped = 0;
						_x = x + p.Left;
						// The pitch is truncated to an int, the same as in UpdatePosition, so
						// cells sit where the sub-offset expects them.
						offset += (int)(_cellothersize + _cellspace);
					}

					// A cell that finds no slot in view or in data is hidden.
					if (!placed)
						c.widget.HideOverride = true;
				}
			}
			else
			{
				_scrollableviewitemcount = w;

				_flickable.SetRange(0, 0, Math.Max(_scrollabletotalitemcount - w, 0), h);
				_flickable.SetBounceLimit(w / 2, 0);

				//hexpatch to get rid of any empty space left to the right of the last row when scrolling

				int scrollrow = (int)Math.Floor((_scrolloffset - p.Left) / (_cellothersize + _cellspace));

				if (scrollrow < 0)
					scrollrow = 0;

				float newsuboffset = -(scrollrow * (_cellothersize + _cellspace)) + _subscrolloffset;

				if (newsuboffset + _scrollabletotalitemcount < w && newsuboffset != 0)
				{
					//can't scroll without running into the content area
					if (_scrollabletotalitemcount < w)
						_flickable.ScrollTo(0, 0);
					else
						_flickable.ScrollTo(_scrollabletotalitemcount - w, 0);
				}

				//end hexpatch to get rid of any empty space left to the right of the last row when scrolling

				if (oldview != _scrollableviewitemcount && ScrollableViewItemCountChanged != null)
					ScrollableViewItemCountChanged();

				if (oldtotal != _scrollabletotalitemcount && ScrollableTotalItemCountChanged != null)
					ScrollableTotalItemCountChanged();

				RectangleF scissr = new RectangleF(x, y, w, h);
				if (Nodes.Self.Scissor != scissr)
				{
					Nodes.Self.Scissor = scissr;
					Nodes.Self.MarkDirty();
				}

				float offset = _subscrolloffset + _overscroll;
				int count = _data == null ? 0 : _data.Count;
				int idx = _cells.Count == 0 ? 0 : _cells[0].ctx.property_index;
				float _y = y + p.Top;
				int wrapped = 0;

				foreach (GridChildProperties c in _cells)
				{
					bool placed = false;

					while (offset < w && idx < count)
					{
						if (wrapped < _cellwrapcount)
						{
							c.widget.HideOverride = false;
							c.widget.Layout(x + offset + p.Left, _y, zchild, c.widget.MeasuredWidth, c.widget.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
							_y += _cellsize + _cellspace;
							++idx;
							++wrapped;
							placed = true;
							break;
						}

						wrapped = 0;
						_y = y + p.Top;
						offset += (int)(_cellothersize + _cellspace);
					}

					if (!placed)
						c.widget.HideOverride = true;
				}
			}

			_UpdateCenterPosition();

			// The handle is shown when the indicator is Always, or when it is hover-shown and the
			// content is longer than the view. Otherwise it is hidden and the last handle position
			// and size stay as they were.
			if (_handle != null)
			{
				if (_scrollindicator == ScrollIndicator.Always
					|| (_sbhandleshown && _scrollabletotalitemcount > _scrollableviewitemcount))
				{
					ScrollPanel.SetHandlePosition(SB_GetCrossSize(), _handle, BaseThickness, Nodes.Self, _scrollabletotalitemcount, _scrollableviewitemcount, _vertical, _scrolloffset, _overscroll, _vertical ? h / 2 : w / 2, x, y, w, h, out _handle_pos, out _handle_size);
				}
				else
					_handle.Hide();
			}
		}

	/// <summary>
	/// With selectionobject set, each item is put into the grid scope as "selectionobject" and the
	/// property is read again after its cache is cleared. Without it, the item itself is used.
	/// </summary>
	object ConvertSelectionObject(object o)
	{
		if( _selectionobjectprop.IsSet )
		{
			_gridscope.Set("selectionobject", o);
			_selectionobjectprop.ClearCache();
			return _selectionobjectprop.Value;
		}
		else
		{
			return o;
		}

	}

	/// <summary>
	/// Records the converted object as LastObject so a later range click can use it as the anchor.
	/// </summary>
	public void SelectionClick(Selection selection, object o, string type)
	{
		o = ConvertSelectionObject(o);
		selection.Toggle(o, type);
		selection.LastObject = o;
	}

	/// <summary>
	/// Without an anchor, or when the anchor is the clicked object, this acts as a single toggle.
	/// Otherwise every item between the anchor and the clicked object, both included, is removed if
	/// the clicked object was selected and added if it was not. Objects are compared by reference.
	/// </summary>
	public void SelectionClickRange(Selection selection, object o, string type)
	{
		object clickobject = ConvertSelectionObject(o);
		object lastobject = selection.LastObject;

		if( lastobject == null || clickobject == lastobject )
		{
			selection.Toggle(clickobject, type);
			selection.LastObject = clickobject;
			return;
		}

		selection.LastObject = clickobject;
		bool clean = true;
		int i = 0;
		// This tests the converted clicked object, the same value that Toggle and Add receive.
		bool isin = selection.Contains(clickobject);

		while( i < _data.Count )
		{
			object item = ConvertSelectionObject(_data[i++]);

			if( clean )
			{
				// If the anchor comes first, the endpoints swap so lastobject becomes the far end.
				// Example: data A..E, anchor B, click D not selected: B, C and D are added and the
				// loop stops at D.
				if( item == lastobject )
				{
					clean = false;

					if( isin )
						selection.Remove(item);
					else
						selection.Add(item, type);

					object temp = lastobject;
					lastobject = clickobject;
					clickobject = temp;
				}
				else if( item == clickobject )
				{
					clean = false;

					if( isin )
						selection.Remove(item);
					else
						selection.Add(item, type);
				}
			}
			else
			{
				if( isin )
					selection.Remove(item);
				else
					selection.Add(item, type);

				// The break comes after the far end itself has been handled, so that end is
				// included in the range.
				if( item == lastobject )
					break;
			}
		}
	}
}

}
