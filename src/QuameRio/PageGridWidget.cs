/*
 * A horizontally paged grid that shows data-source items in pages of rows × columns cells. The
 * scroll offset is measured in pages and can be fractional while dragging or animating.
 * _pageoffset lets the first page hold a partial run of items, so a jumped-to index can start a
 * page. _Update applies property changes and any pending jump or scroll. Touch, wheel and pan
 * gestures move the offset, and FixScrollOffset snaps it to a whole page through PageGridAnimator.
 * A recycled set of up to three pages of cells (previous, current, next) is renumbered from the
 * offset, then measured and laid out side by side.
 */
using Zendazo;
using System;
using System;
using System.Collections.Generic;

namespace QuameRio
{
	/// <summary>
	/// The selectionobject scope variable listed here is the one ConvertSelectionObject writes
	/// before it reads the selectionobject property.
	/// </summary>
	[ZendazoObject("pagegrid", ScopeNoDepsVariables = new [] { "selectionobject" })]
	public class PageGridWidget : RawContainer
	{
		[ZendazoConstructor]
		public PageGridWidget(Engine engine, LoadContext loadcontext, IScope scope)
			: base(engine, loadcontext, "pagegrid")
		{
			_gridscope = scope;
			_pangesture = new PanGesture();
			_pangesture.Changed += ev_pan_change;
			_pangesture.Finished += ev_pan_done;
			_scrolloffset = new Animating<double>();
			// This fires on each display-value change, including animation frames, so observers
			// and the change action track the visible scroll position.
			_scrolloffset.DisplayValueChanged += () => {
				_NotifyChanged();
				RunChangeAction();
			};
			_lastMWPageUpDownEvent = new DateTime();
			// When an animation settles at or before page 0, the partial first page is dropped
			// (_pageoffset = 0) so pages again start at multiples of the page size. In every case
			// cells are renumbered on the next _Update.
			_ani = new PageGridAnimator(_engine, _scrolloffset, () => {
				if (_scrolloffset.DisplayValue <= 0) {
					_pageoffset = 0;
					RenumberCells();
					RequestLayout();
					RunChangeAction();
				}
				_scrolloffsetdirty = true;
				Dirty();
			});
		}

		internal bool ApiDisableDrag => _disabledrag;

		[ZendazoProperty("disabledrag", Type = typeof(bool))]
		public object __disabledragrowsprop { set { _disabledragprop.Set(this, value); } }
		[ZendazoProperty("rows", Type = typeof(int), Required = true)]
		public object __rowsprop { set { _rowsprop.Set(this, value); } }
		[ZendazoProperty("columns", Type = typeof(int), Required = true)]
		public object __colsprop { set { _colsprop.Set(this, value); } }
		[ZendazoProperty("cellspacing", Type = typeof(SizeF))]
		public object __cellspacingprop { set { _cellspacingprop.Set(this, value); } }
		[ZendazoProperty("selectionobject")]
		public object _selectionobjecteq { set { _selectionobjectprop.Set(this, value); } }
		[ZendazoProperty("data", Required = true)]
		public object _datasourceeq { set { _dataprop.Set(this, value); } }

		public IDataSource property_data => _data;
		// Fires when the bound data source reports a change. Cells reload their items by index,
		// and the offset is pulled back if the data shrank below the current page.
		void evc_datachanged(IDataSource d)
		{
			_NotifyChanged();
			RefreshCellData();
			RequestLayout();
			RunChangeAction();
		}

		[ZendazoProperty("changeaction")]
		public IAction ChangeAction { get; set; }
		// Runs the bound change action, if any, in a new scope with "args" set to event args that
		// name this widget.
		void RunChangeAction()
		{
			if (ChangeAction != null) {
				var scope = ChangeAction.CreateScope();
				scope.Set("args", new uieventargs(null, this));
				scope.Run();
			}
		}

		// Only one template is stored; if several cell children are added, each call replaces the
		// previous one.
		[ZendazoChildObject("cell", Count = ChildCount.OneOrMore)]
		public void AddCellTemplate(Template<PageGridCellTemplateInstance> template)
		{
			_template = template;
		}

		protected override bool NeedsHitTest => true;

		#region Brookeywords

		// Moves to the previous whole page. From a fractional offset it goes to the page start at
		// or below it, e.g. 2.3 → 2 and 3.0 → 2. Below 1 it goes to 0, bouncing when the offset
		// was negative and paging otherwise.
		public void method_page_up()
		{
			if (_scrolloffset.Value < 1d) {
				if (_scrolloffset.Value != 0d) {
					if (_scrolloffset.Value < 0d) {
						_scrolloffset.Value = 0d;
						_ani.Bounce();
					} else {
						_scrolloffset.Value = 0d;
						_ani.Page();
					}
				}
			} else {
				_scrolloffset.Value = Math.Max(0d, Math.Ceiling(_scrolloffset.Value) - 1d);
				_ani.Page();
			}
		}
		// Moves to the next whole page, e.g. 2.7 → 3, unless that page would start at or past the
		// end of the data.
		public void method_page_down()
		{
			var n = Math.Max(0d, Math.Truncate(_scrolloffset.Value)) + 1d;
			if (ComputeIndexOfPage(_pageoffset, n, _pagesize) >= (_data?.Count ?? 0)) {
				return;
			}
			_scrolloffset.Value = n;
			_ani.Page();
		}
		public void method_scroll_to_home()
		{
			if (_scrolloffset.Value != 0d) {
				_scrolloffset.Value = 0d;
				_ani.Page();
			}
		}
		// The target is the last page index, or 0 when there are no pages.
		public void method_scroll_to_end()
		{
			var j = Math.Max(0, property_page_count - 1);
			if (_scrolloffset.Value != j) {
				_scrolloffset.Value = j;
				_ani.Page();
			}
		}

		public int property_index => ComputeIndexOfPage(_pageoffset, _scrolloffset.Value, _pagesize);
		// The jump is deferred: _Update turns _userindex into a page offset and a scroll page. The
		// offset is reset at once and the animation stopped so no pending frame overrides the
		// jump.
		public void method_jump_to_index(int index)
		{
			_userindex = index;
			_scrolloffset.Both = 0d;
			_ani.Stop();
			Dirty();
		}

		// Returns how far the displayed offset lies outside the range: the negative offset itself,
		// or the excess above an upper page index. That index is floor((count − pageoffset) /
		// pagesize), plus 1 when a partial first page exists.
		public double property_over_scroll {
			get {
				if (_scrolloffset.DisplayValue < 0d) {
					return _scrolloffset.DisplayValue;
				}
				var j = Math.Floor(((_data?.Count ?? 0) - _pageoffset) / (double)_pagesize) + (_pageoffset != 0 ? 1 : 0);
				if (_scrolloffset.DisplayValue > j) {
					return _scrolloffset.DisplayValue - j;
				}
				return 0d;
			}
		}
		// The getter rounds the displayed offset and clamps it to 0..page_count. The setter
		// assigns through Both and snaps with FixScrollOffset.
		public int property_scroll_page {
			get {
				return Math.Min(property_page_count, Math.Max(0, (int)Math.Round(_scrolloffset.DisplayValue)));
			}
			set {
				_scrolloffset.Both = value;
				FixScrollOffset();
			}
		}
		// The setter only records the request; _Update applies it on the next update pass.
		public double property_page {
			get {
				return Math.Min(Math.Floor(((_data?.Count ?? 0) - _pageoffset) / (double)_pagesize) + (_pageoffset != 0 ? 1 : 0), Math.Max(0, _scrolloffset.DisplayValue));
			}
			set { _userscroll = value; Dirty(); }
		}
		public double property_real_page => _scrolloffset.Value;
		internal double DragEffectScrollOffset => _scrolloffset.Value;
		// Example: 20 items, page size 6. With pageoffset 0 this gives ceil(20/6) = 4. With
		// pageoffset 2 it gives ceil(18/6) + 1 = 4, counting the two-item first page.
		public int property_page_count => ((_pageoffset != 0) ? ((int)Math.Ceiling(((_data?.Count ?? 0) - _pageoffset) / ((double)_pagesize))) + 1 : (int)Math.Ceiling(((_data?.Count ?? 0) - _pageoffset) / ((double)_pagesize)));

		#endregion

		#region Cells

		// New cells start with their position in _cells as index. MeasureCells overwrites index
		// and data for cells created while items remain.
		void AddCell(IScope scope, Widget c)
		{
			var ctx = new PageGridCellItemCtx(_loadcontext.BrooContext, _cells.Count, this);
			var lc = new PageGridChildProperties { widget = c, ctx = ctx, scope = scope };
			c.ChildProperties = lc;
			AddChild(c);
			_cells.Add(lc);
			scope.Set("ctx", ctx);
		}
		// Cells whose index is past the data end lose their item, and all cells are cleared when
		// there is no data source.
		void RefreshCellData()
		{
			if (_scrolloffset.Value > property_page_count - 1) {
				method_scroll_to_end();
			}
			var i = 0;
			while (i < _cells.Count) {
				var c = _cells[i++];
				if (_data == null) {
					c.ctx.Data = null;
				} else {
					if (c.ctx.Data != null) {
						if (c.ctx.Index < _data.Count) {
							c.ctx.Data = _data[c.ctx.Index];
						} else {
							c.ctx.Data = null;
						}
					} else {
						if (c.ctx.Index < _data.Count) {
							c.ctx.Data = _data[c.ctx.Index];
						}
					}
				}
			}
		}

		// Lets a pan claim a gesture early when no widget under the touch could use vertical
		// movement.
		static bool _HitListCanScrollVertically(HitList hits)
		{
			if (hits == null) return false;
			foreach (var h in hits) {
				if (h.Widget.CanScrollInDirection(EventDirection.Vertical)) {
					return true;
				}
			}
			return false;
		}

		#endregion

		// Reports the middle item of the displayed page, e.g. page start 12 with page size 6 gives
		// 15. It writes only on change; _Update resets _lastcenterposition to -1 on new data to
		// force a write.
		void _UpdateCenterPosition()
		{
			if (_centerposition != null) {
				var pgsz = Math.Min(_data?.Count ?? 0, _pagesize);
				var n = ComputeIndexOfPage(_pageoffset, _scrolloffset.DisplayValue, _pagesize) + pgsz / 2;
				if (_lastcenterposition != n) {
					_centerposition.CenterPosition = n;
					_lastcenterposition = n;
				}
			}
		}

		protected override void _Dispose()
		{
			base._Dispose();
			ReleaseData(ref _data, evc_datachanged);
			_disabledragprop.Dispose();
			_rowsprop.Dispose();
			_colsprop.Dispose();
			_cellspacingprop.Dispose();
			_selectionobjectprop.Dispose();
			_dataprop.Dispose();
		}

		// Order matters here. A rows or columns change calls method_jump_to_index, which sets
		// _userindex, and the later block applies it in the same pass.
		protected override void _Update()
		{
			base._Update();
			if (_disabledragprop.IfDirtyDoClean()) {
				_disabledrag = _disabledragprop.Value;
			}
			// The handler moves from the old source to the new one, and the source's
			// ICenterPosition, if it has one, receives centre updates.
			if (_dataprop.IfDirtyDoClean()) {
				if (_data != null) {
					_data.Changed -= evc_datachanged;
				}
				if (_dataprop.Value == null) {
					_data = null;
					_centerposition = null;
				} else {
					_data = _dataprop.Value;
					_centerposition = _data as ICenterPosition;
					_lastcenterposition = -1;
					_UpdateCenterPosition();
					if (_data != null) {
						_data.Changed += evc_datachanged;
					}
				}
				_NotifyChanged();
				RefreshCellData();
				RequestLayout();
				RunChangeAction();
			}
			// Values below 1 become 1, so the page size is never zero.
			if (_rowsprop.IfDirtyDoClean()) {
				var rows = Math.Max(1, _rowsprop.Value);
				if (rows != _rows) {
					_rows = rows;
					RecomputeGridAndScrollOffset();
				}
			}
			if (_colsprop.IfDirtyDoClean()) {
				var cols = Math.Max(1, _colsprop.Value);
				if (cols != _cols) {
					_cols = cols;
					RecomputeGridAndScrollOffset();
				}
			}
			if (_cellspacingprop.IfDirtyDoClean()) {
				var spacing = _cellspacingprop.Value;
				if (_cellspacing != spacing) {
					_cellspacing = spacing;
					RequestLayout();
				}
			}
			if (_userscroll != null) {
				_scrolloffset.Both = _userscroll.Value;
				FixScrollOffset();
				_userscroll = null;
			}
			// Example: index 14, page size 6 gives pageoffset 2 and scroll page (14 − 2)/6 + 1 =
			// 3. ComputeIndexOfPage(2, 3, 6) returns 2 + 2·6 = 14.
			if (_userindex != null) {
				_pageoffset = _userindex.Value % _pagesize;
				_scrolloffset.Both = (int)((_userindex.Value - _pageoffset) / _pagesize) + (_pageoffset != 0 ? 1 : 0);
				FixScrollOffset();
				RenumberCells();
				RequestLayout();
				_NotifyChanged();
				RunChangeAction();
				_userindex = null;
			}
			// Set by the animator callback and by drags, so cell rotation happens once per update
			// rather than per frame.
			if (_scrolloffsetdirty) {
				_scrolloffsetdirty = false;
				RenumberCells();
				RequestLayout();
			}
		}

		protected override void OnStylePropertyChanged()
		{
			base.OnStylePropertyChanged();
			RequestLayout();
		}

		PanGesture _pangesture;
		PageGridAnimator _ani;

		IDataSource _data;
		ICenterPosition _centerposition;
		IScope _gridscope;
		bool _cancelmove;
		bool _tookgesture;
		EventDirection _reportedaxis;
		bool _nocontest;
		bool _scrolloffsetdirty;
		Animating<double> _scrolloffset;
		// Item count on the leading partial page; 0 means pages start at multiples of _pagesize.
		int _pageoffset;
		Template<PageGridCellTemplateInstance> _template;
		// Recycled cells in display order. Cell 0 holds the lowest index: the previous page when
		// one exists, otherwise the current page.
		readonly List<PageGridChildProperties> _cells = new List<PageGridChildProperties>();
		int _pagesize = 1;

		static int ComputeIndexOfPage(int pageoffset, double scrolloffset, int pagesize)
		{
			double ss;
			return ComputeIndexOfPage(pageoffset, scrolloffset, pagesize, out ss);
		}
		// Maps a page offset to the index of that page's first item. The fractional part goes to
		// subscrolloffset. Offsets below 1 return item 0 and pass the offset through whole,
		// negatives included. Example: pageoffset 2, pagesize 6, offset 2.5 → 2 + 1·6 = 8, sub
		// 0.5.
		static int ComputeIndexOfPage(int pageoffset, double scrolloffset, int pagesize, out double subscrolloffset)
		{
			if (scrolloffset < 1d) {
				subscrolloffset = scrolloffset;
				return 0;
			}
			subscrolloffset = (scrolloffset % 1d);
			if (pageoffset != 0) {
				return pageoffset + (int)((Math.Truncate(scrolloffset) - 1d) * pagesize);
			}
			return ((int)Math.Truncate(scrolloffset)) * pagesize;
		}
		// True while the displayed offset is between whole pages.
		bool NeedsTwoPages()
		{
			return !(_scrolloffset.DisplayValue - Math.Truncate(_scrolloffset.DisplayValue) == 0);
		}

		// Moves the first cell to the end and gives it the index after the previous last cell, one
		// step per count. Indexes past the data get null data.
		void RotateForward(int count, int datacount)
		{
			while (count-- > 0 && _cells.Count > 0)
			{
				var pgcc = _cells[0];
				_cells.RemoveAt(0);
				_cells.Add(pgcc);
				var idx = _cells[_cells.Count - 2].ctx.Index + 1;
				var niw = new PageGridCellItemCtx(_loadcontext.BrooContext, idx, this)
				{
					Data = idx < datacount ? _data[idx] : null
				};
				pgcc.ctx = niw;
				pgcc.scope.Set("ctx", niw);
			}
		}
		// Mirror of RotateForward: the last cell moves to the front with the index before the old
		// first. Negative indexes get null data.
		void RotateBackward(int count, int datacount)
		{
			while (count-- > 0 && _cells.Count > 0)
			{
				var pgcc = _cells[_cells.Count - 1];
				_cells.RemoveAt(_cells.Count - 1);
				_cells.Insert(0, pgcc);
				var idx = _cells[1].ctx.Index - 1;
				var niw = new PageGridCellItemCtx(_loadcontext.BrooContext, idx, this)
				{
					Data = (idx < datacount && idx >= 0) ? _data[idx] : null
				};
				pgcc.ctx = niw;
				pgcc.scope.Set("ctx", niw);
			}
		}

		int _lastcenterposition = -1;
		// Aligns cell 0 with the first item to show. Small shifts rotate existing cells so their
		// contexts survive, and larger jumps rebuild contexts.
		void RenumberCells()
		{
			var datacount = _data?.Count ?? 0;
			var niggle = _rows * _cols * 3;
			if (_cells.Count == 0) {
				return;
			}
			var idx = ComputeIndexOfPage(_pageoffset, _scrolloffset.DisplayValue, _pagesize);
			// Steps back one page when a previous page exists, matching the three-page order used
			// by OnMeasure and OnLayout.
			var ni = (idx < _pagesize) ? idx : idx - _pagesize;
			var first = _cells[0].ctx.Index;
			var diff = ni - first;
			// niggle is three pages of cells; a shift smaller than that is handled by rotation.
			if (Math.Abs(diff) < niggle) {
				if (diff > 0) {
					RotateForward(diff, datacount);
				} else if (diff < 0) {
					RotateBackward(-diff, datacount);
				}
				return;
			}

			// Only cells whose index is wrong get a new context, so matching cells keep theirs.
			var i = 0;
			var ml = niggle;
			while (i < _cells.Count && i < ml) {
				var pgcc = _cells[i];
				var ii = ni + i;
				if (pgcc.ctx.Index != ii) {
					var niw = new PageGridCellItemCtx(_loadcontext.BrooContext, ii, this)
					{
						Data = ii < datacount ? _data[ii] : null
					};
					pgcc.ctx = niw;
					pgcc.scope.Set("ctx", niw);
				}
				++i;
			}
		}

		// Keeps the same first visible item across a rows or columns change by reading its index
		// under the old page size before recomputing.
		void RecomputeGridAndScrollOffset()
		{
			var idx = ComputeIndexOfPage(_pageoffset, _scrolloffset.Value, _pagesize);
			_pagesize = Math.Max(_rows * _cols, 1);
			_ani.Stop();
			method_jump_to_index(idx);
		}

		int _rows, _cols;
		IntZendazoProperty _rowsprop, _colsprop;
		SizeF _cellspacing;
		SizeFZendazoProperty _cellspacingprop;
		ReferenceObjectZendazoProperty<object> _selectionobjectprop;
		DataSourceZendazoProperty _dataprop;
		bool _disabledrag;
		BoolZendazoProperty _disabledragprop;

		int? _userindex;
		double? _userscroll;

		#region Drag

		// Two flags drive a drag. _tookgesture claims the gesture once motion is clearly
		// horizontal (over 10 units and 2.5× the vertical), or over 10 units when nothing
		// underneath scrolls vertically. _cancelmove starts moving pages after 30 units
		// horizontally.
		void ev_pan_change()
		{
			var x = _pangesture.TotalXDistance;
			var y = _pangesture.TotalYDistance;
			var isgoodhorizontal = Math.Abs(x) > 10d && Math.Abs(x) > 2.5 * Math.Abs(y);
			var nocontestoverride = _nocontest && _pangesture.TotalDistance > 10d;
			if (!_tookgesture && (isgoodhorizontal || nocontestoverride)) {
				_tookgesture = true;
			}
			if (!_cancelmove) {
				var trgx = _pangesture.TotalXDistance;
				var trgy = _pangesture.TotalYDistance;
				var isgoodAxis = _reportedaxis == EventDirection.Horizontal;
				if (Math.Abs(trgx) > 30d) {
					if (isgoodAxis || (Math.Abs(trgx) > Math.Abs(trgy))) {
						_cancelmove = true;
						_tookgesture = true;
					}
				}
			}
			if (_cancelmove) {
				var max = 0 - 0.75;
				var min = Math.Floor(((_data?.Count ?? 0) - _pageoffset) / (double)_pagesize) + (_pageoffset != 0 ? 1 : 0);
				min = (Math.Max(0, min) + 0.75);
				// XDistance divided by the widget width is subtracted, so dragging one full width
				// moves one page. The result is kept between −0.75 and the upper page index +
				// 0.75, allowing rubber-band overscroll.
				_scrolloffset.Both = Math.Min(min, Math.Max(max, _scrolloffset.Value - (_pangesture.XDistance / Size.Width)));
				_scrolloffsetdirty = true;
				Dirty();
			}
		}

		// Only a claimed, non-vertical gesture is treated as a fling.
		void ev_pan_done()
		{
			FixScrollOffset(_tookgesture && !(_reportedaxis == EventDirection.Vertical));
			_tookgesture = false;
			_reportedaxis = EventDirection.None;
		}

		// Snaps the offset to a whole page. Negative offsets bounce to 0, and offsets at or past
		// the data end bounce to the last page. A rightward fling above 300 goes back a page, and
		// a leftward fling below −30 goes forward unless already on the last page. Otherwise the
		// offset rounds to the nearest page, e.g. 2.6 → 3, capped at the last page.
		void FixScrollOffset(bool fling = false)
		{
			float vx = 0, vy = 0;
			var offset = (float)_scrolloffset.Value;
			if (fling) {
				_pangesture.GetVelocity(out vx, out vy);
			}
			var dc = _data?.Count ?? 0;
			if (offset < 0) {
				_scrolloffset.Value = 0d;
				_ani.Bounce();
			} else if (ComputeIndexOfPage(_pageoffset, offset, _pagesize) >= dc) {
				_scrolloffset.Value = Math.Max(0, property_page_count - 1);
				_ani.Bounce();
			} else if (fling && vx > 300) {
				if (offset >= 1) {
					method_page_up();
				} else {
					_scrolloffset.Value = 0;
					_ani.Page();
				}
			} else if (fling && vx < -30 && offset < (property_page_count - 1)) {
				method_page_down();
			} else {
				_scrolloffset.Value = Math.Min(property_page_count - 1, Math.Round(offset));
				_ani.Page();
			}
		}

		DateTime _lastMWPageUpDownEvent;
		// Handles horizontal wheel input only and marks it handled so parents ignore it.
		public override void MouseWheel(MouseWheelEvent ev)
		{
			if (_disabledrag || ev.HandledHorizontal || ev.Direction == EventDirection.Vertical) {
				base.MouseWheel(ev);
				return;
			}
			var x = ev.HorizontalLines;
			ev.HorizontalLines = 0d;
			ev.HandledHorizontal = true;
			// Phased pixel scrolling is sign-flipped and fed to the pan gesture. Other wheel
			// events step whole pages, at most one per 0.3 seconds.
			if (ev.Phase.HasValue) {
				if (ev.IsPixels) {
					_pangesture.Swipe((int)(-1 * x), 0, ev.Time, ev.Phase);
				}
			} else {
				var now = DateTime.Now;
				if ((now - _lastMWPageUpDownEvent).TotalSeconds > 0.3) {
					_lastMWPageUpDownEvent = now;
					if (x < 0d) {
						method_page_up();
					} else if (x > 0d) {
						method_page_down();
					}
				}
			}
		}

		// Resets gesture state for a new touch and records whether anything under it scrolls
		// vertically.
		public override void PreviewTouchStart(TouchStartEvent ev)
		{
			if (_disabledrag || ev.Direction == EventDirection.Vertical) {
				base.PreviewTouchStart(ev);
				return;
			}
			_cancelmove = false;
			_tookgesture = false;
			_reportedaxis = EventDirection.None;
			_nocontest = !_HitListCanScrollVertically(ev.Hits);
			_pangesture.TouchStart(ev);
		}
		// Vertical moves go to the base handler; other moves feed the pan gesture.
		public override void PreviewTouchMove(TouchMoveEvent ev)
		{
			if (_disabledrag) {
				base.PreviewTouchMove(ev);
				return;
			}
			_reportedaxis = ev.Direction.GetValueOrDefault();
			if (ev.Direction == EventDirection.Vertical) {
				base.PreviewTouchMove(ev);
			} else {
				_pangesture.TouchMove(ev);
			}
		}

		// The claim flag is read before TouchDone, because the pan's finish handler clears it. A
		// claimed gesture blocks the event so children don't treat it as a tap.
		public override void PreviewTouchDone(TouchDoneEvent ev)
		{
			if (_disabledrag) {
				base.PreviewTouchDone(ev);
				return;
			}
			var block = _tookgesture;
			_pangesture.TouchDone(ev);
			if (block) {
				ev.Block = true;
			}
			_cancelmove = false;
		}

		// Snaps back to a whole page if a drag was moving pages, then clears all gesture state.
		public override void TouchCancel()
		{
			base.TouchCancel();
			if (_cancelmove) {
				FixScrollOffset();
			}
			_cancelmove = false;
			_tookgesture = false;
			_reportedaxis = EventDirection.None;
			_pangesture.Reset();
		}

		public override bool CanScrollInDirection(EventDirection dir)
		{
			return dir == EventDirection.Horizontal;
		}

		public override void TouchDone(TouchDoneEvent ev)
		{
			if (_disabledrag) {
				base.TouchDone(ev);
				return;
			}
		}

		// Once pages move, children's touches are cancelled and the move is blocked.
		public override void TouchMove(TouchMoveEvent ev, Action cancelchildren)
		{
			if (_cancelmove) {
				cancelchildren();
				ev.Block = true;
			}
		}

		#endregion

		#region Layout

		// Example: width 320, no padding, spacing 10, 3 columns → (320 − 20)/3 = 100, grid-fitted
		// down to the scale factor.
		SizeF ComputeCellSize(float w, float h)
		{
			var sf = Engine.ScaleFactor;
			var cp = GetPadding();
			var space = _cellspacing.GridFitClosest(sf);
			var cw = (w - cp.TotalWidth - (space.Width * (_cols - 1))) / _cols;
			var ch = (h - cp.TotalHeight - (space.Height * (_rows - 1))) / _rows;

			var cellsize = new SizeF(cw, ch);
			return cellsize.GridFitDown(sf);
		}

		// Cells are measured only when both sizes are exact. The reported size is just padding
		// plus spacing, resolved against the specs.
		protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip)
		{
			var cp = GetPadding();
			var tp = new Padding { };
			var space = _cellspacing.GridFitClosest(Engine.ScaleFactor);
			// Measures up to three pages: previous if one exists, current, then next if it has
			// items. The remaining cells are hidden.
			if (w.Spec == MeasureSpec.Exactly && h.Spec == MeasureSpec.Exactly)
			{
				var cellsize = ComputeCellSize(w.Span, h.Span);
				var idx = ComputeIndexOfPage(_pageoffset, _scrolloffset.DisplayValue, _pagesize);
				var cellidx = 0;
				if (idx >= _pagesize) {
					MeasureCells(cellidx, idx - _pagesize, tp, cellsize, clip);
					cellidx += _rows * _cols;
				}
				MeasureCells(cellidx, idx, tp, cellsize, clip);
				cellidx += _rows * _cols;
				if (idx + _pagesize < (_data?.Count ?? 0)) {
					MeasureCells(cellidx, idx + _pagesize, tp, cellsize, clip);
					cellidx += _rows * _cols;
				}
				while (cellidx < _cells.Count) {
					_cells[cellidx++].widget.HideOverride = true;
				}
			}
			var mw = (space.Width * (_cols - 1)) + cp.TotalWidth;
			var mh = (space.Height * (_rows - 1)) + cp.TotalHeight;
			SetMeasureSize(Mezz.Resolve(mw, w, Engine), Mezz.Resolve(mh, h, Engine));
		}

		// Measures one page of cells from item idx, creating cells from the template as needed.
		// Slots past the data end are still created but hidden, so the block stays a whole page.
		void MeasureCells(int cellidx, int idx, Padding cp, SizeF cellsize, RectangleF clip)
		{
			var e = cellidx + _rows * _cols;
			while (cellidx < e && idx < (_data?.Count ?? 0))
			{
				if (cellidx >= _cells.Count) {
					var niw = _template.Instantiate();
					AddCell(niw.Scope, niw.Widget);
					_cells[_cells.Count - 1].ctx.Index = idx;
					_cells[_cells.Count - 1].ctx.Data = _data[idx];
				} else {
					_cells[cellidx].widget.HideOverride = false;
				}
				_cells[cellidx].widget.HideOverride = false;
				Mezz.MeasureChild(_cells[cellidx].widget, cp,
					LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill),
					Mezz.Exactly(cellsize.Width), 0,
					Mezz.Exactly(cellsize.Height), 0,
					clip);
				cellidx++;
				idx++;
			}
			while (cellidx < e) {
				if (cellidx >= _cells.Count) {
					var niw = _template.Instantiate();
					AddCell(niw.Scope, niw.Widget);
				}
				_cells[cellidx].widget.HideOverride = true;
				cellidx++;
			}
		}

		// Places a page row by row from (x, y) at each cell's measured size. It stops at the data
		// end or when cells run out.
		void LayoutCells(float x, float y, int z, int cellidx, int idx, SizeF cellsize, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			var dc = _data?.Count ?? 0;
			var sx = x;
			var space = _cellspacing.GridFitClosest(Engine.ScaleFactor);
			for (var r = 0; r < _rows && idx < dc; r++)
			{
				for (var c = 0; c < _cols && idx < dc && cellidx < _cells.Count; c++)
				{
					var cc = _cells[cellidx++];
					cc.widget.HideOverride = false;
					cc.widget.Layout(x, y, z, cc.widget.MeasuredWidth, cc.widget.MeasuredHeight,
						scrolledx, scrolledy, clipx, clipy, clipw, cliph);
					x += cellsize.Width + space.Width;
					idx++;
				}
				x = sx;
				y += cellsize.Height + space.Height;
			}
		}

		// Content is scissored to the widget bounds. The current page is shifted left by the
		// fractional offset times the width, with neighbours one width to each side.
		protected override void OnLayout(float x, float y, int z, float w, float h,
			float scrolledx, float scrolledy,
			float clipx, float clipy, float clipw, float cliph)
		{
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			var cp = GetPadding();
			var contentz = z + BaseThickness + 1;
			EnsureSelfNode();
			var bounds = new RectangleF(x, y, w, h);
			if (Nodes.Self.Scissor != bounds) {
				Nodes.Self.Scissor = bounds;
				Nodes.Self.MarkDirty();
			}
			var idx = ComputeIndexOfPage(_pageoffset, _scrolloffset.DisplayValue, _pagesize, out var ss);

			float cx = Engine.GridFitClosest(x + cp.Left - ((float)(ss) * w));
			float cy = y + cp.Top;
			var cellsize = ComputeCellSize(w, h);
			var cellidx = 0;
			if (idx >= _pagesize) {
				LayoutCells(cx - w, cy, contentz, cellidx, idx - _pagesize, cellsize, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
				cellidx += _rows * _cols;
			}
			LayoutCells(cx, cy, contentz, cellidx, idx, cellsize, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			cellidx += _rows * _cols;
			if (idx + _pagesize < (_data?.Count ?? 0)) {
				LayoutCells(cx + w, cy, contentz, cellidx, idx + _pagesize, cellsize, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			}
			_UpdateCenterPosition();
		}

		#endregion

		#region Selection

		// When selectionobject is bound, the item is put in scope and the property is
		// re-evaluated, so each item maps to its selection key. Otherwise the item is used as is.
		object ConvertSelectionObject(object o)
		{
			if (_selectionobjectprop.IsSet) {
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
		// Extends a selection from the last clicked object to this one over data order. If this
		// object is already selected the range is removed, otherwise added. Endpoints are compared
		// with object ==, which is reference equality.
		public void SelectionClickRange(Selection selection, object o, string type)
		{
			var no = ConvertSelectionObject(o);
			var lo = selection.LastObject;
			if (lo == null || no == lo) {
				selection.Toggle(no, type);
				selection.LastObject = no;
				return;
			}
			selection.LastObject = no;
			var dc = true;
			var i = 0;
			// The walk finds whichever endpoint comes first. The swap makes lo the far endpoint,
			// so the loop stops there. If neither endpoint is found, only LastObject changes.
			var newstate = selection.Contains(no);
			while (i < _data.Count) {
				var cur = ConvertSelectionObject(_data[i++]);
				if (dc) {
					if (cur == lo) {
						dc = false;
						if (newstate) {
							selection.Remove(cur);
						} else {
							selection.Add(cur, type);
						}
						var swap = lo;
						lo = no;
						no = swap;
					} else if (cur == no) {
						dc = false;
						if (newstate) {
							selection.Remove(cur);
						} else {
							selection.Add(cur, type);
						}
					}
				} else {
					if (newstate) {
						selection.Remove(cur);
					} else {
						selection.Add(cur, type);
					}
					if (cur == lo) {
						break;
					}
				}
			}
		}
		#endregion
	}
}
