/*
 * Draws a bar and a handle, maps a scroll offset within a scroll range to the handle's position,
 * and turns touch drags back into offsets. Values set from markup go into dirty-tracked property
 * objects and are applied in _Update. Style changes supply the bar and handle drawables only when
 * those were not set explicitly. OnLayout sizes the handle by viewsize/range, places it by
 * offset/(range − viewsize), and caches the handle rectangle. TouchStart uses that rectangle to
 * tell whether a press hit the handle. TouchStart, TouchMove and TouchDone feed into Clicked,
 * which turns the pointer coordinate into a clamped offset and runs the scrolled action.
 */
using System;
using Zendazo;

namespace QuameRio
{
	[ZendazoObject("scrollbar")]
	public class ScrollBarWidget : RawContainer
	{
		/// <summary>
		/// Passed to the scrolled action script as "args". The when value names the phase: "Set"
		/// and "SetRange" from the property setters, or "Begin", "Middle" and "End" from a drag.
		/// </summary>
		public class scrolleventargs : uieventargs
		{
			private string _when;
			public scrolleventargs(Widget self, string when)
				: base(new UIEvent(), self)
			{
				_when = when;
			}
			public string						property_when				{ get { return _when; } }
		}
		
		bool				_vertical;
		float				_scrollrange = 100000;		// vertical height.  Or horizontal width
		float				_scrollviewsize = 1;		// vertical height.  Or horizontal width
		/// <summary>
		/// The offset is grid-fitted wherever it is assigned, but it is clamped to [0, range −
		/// viewsize] only in Clicked.
		/// </summary>
		float				_scrolloffset;				// pixels
		/// <summary>
		/// Added to the pointer coordinates for the whole drag so that a handle grabbed off-centre
		/// does not jump. They are set in TouchStart and reset to zero in TouchDone.
		/// </summary>
		float				_xtouchoff;
		float				_ytouchoff;
		/// <summary>
		/// The handle rectangle from the last OnLayout, in the same coordinates that TouchStart
		/// builds from the event.
		/// </summary>
		float				_handle_x;
		float				_handle_y;
		float				_handle_w;
		float				_handle_h;
		/// <summary>
		/// The grid-fitted centre of the handle along the bar, measured from the bar's origin.
		/// OnLayout calls _NotifyChanged only when this value changes.
		/// </summary>
		float				_middlepixeloffset;
		string				_barname;
		DrawNode			_bar;
		StringZendazoProperty	_barprop;
		string				_handlename;
		DrawNode			_handle;
		StringZendazoProperty	_handleprop;
		DoubleZendazoProperty	_scrolloffsetprop;
		DoubleZendazoProperty	_scrollrangeprop;
		DoubleZendazoProperty	_scrollviewsizeprop;
		
		[ZendazoConstructor()]
		public ScrollBarWidget(Engine engine, LoadContext loadcontext)
				: base(engine, loadcontext, "scrollbar")
		{
			EnsureSelfNode();
			CanMoveOut = true;
		}
		public float							property_middle_pixel_offset	{ get { return _middlepixeloffset; } }

		public override bool	NeedsHover(Hit hits)
		{
			if (!Sensitive)
				return false;
			return true;
		}
		public override CursorType?		GetCursorState(HitList hits)
		{
			if (!Sensitive)
				return CursorType.Default;
			return CursorType.Clickable;
		}
		protected override bool			NeedsHitTest			{ get { return true; } }

		protected override void _Dispose()
		{
			base._Dispose();
			_barprop.Dispose();
			_handleprop.Dispose();
			_scrolloffsetprop.Dispose();
			_scrollrangeprop.Dispose();
			_scrollviewsizeprop.Dispose();
		}
		[ZendazoProperty("bar", Type=typeof(string))]
		public object						__barprop						{ set { _barprop.Set(this, value); } }
		[ZendazoProperty("handle", Type=typeof(string))]
		public object						__handleprop
		{
			set { _handleprop.Set(this, value); }
		}
		[ZendazoProperty("scrolloffset", Type=typeof(double))]
		public object						__scrolloffsetprop
		{
			set { _scrolloffsetprop.Set(this, value); }
		}
		/// <summary>
		/// Grid-fits the value and returns early when nothing changed, so "Set" runs only on a real
		/// change. The setter does not clamp; Clicked clamps before it assigns.
		/// </summary>
		public float						property_scroll_offset			{ get { return _scrolloffset; }
				set {
						float v = Engine.GridFitClosest(value);
						if (_scrolloffset == v)
							return;
						_scrolloffset = v;
						RunScrolledAction("Set");
						RequestLayout();
					}
				}
		[ZendazoProperty("scrollrange", Type=typeof(double))]
		public object						__scrollrangeprop
		{
			set { _scrollrangeprop.Set(this, value); }
		}
		/// <summary>
		/// Like the offset setter, this runs "SetRange" only when the grid-fitted range actually
		/// differs.
		/// </summary>
		public float						property_scroll_range			{ get { return _scrollrange; }
				set {
						float v = Engine.GridFitClosest(value);
						if (_scrollrange == v)
							return;
						_scrollrange = v;
						RunScrolledAction("SetRange");
						RequestLayout();
					}
				}
		[ZendazoProperty("scrollviewsize", Type=typeof(double))]
		public object						__scrollviewsizeprop
		{
			set { _scrollviewsizeprop.Set(this, value); }
		}
		[ZendazoProperty("scrolledaction")]
		public IAction						ScrolledAction					{ get; set; }
		[ZendazoProperty("vertical")]
		public bool							Vertical
		{
			set { _vertical = value; }
		}
		/// <summary>
		/// Each drawable is rebuilt only when its name changes, and the previous node is handed to
		/// CreateHelper. The numeric properties are grid-fitted and stored silently here: unlike
		/// the property_ setters, no scrolled action runs.
		/// </summary>
		protected override void _Update()
		{
			base._Update();
			if (_barprop.IfDirtyDoClean())
			{
				var barname = _barprop.Value;
				if (barname != _barname)
				{
					var inf = Drawable.Parse(_loadcontext, barname);
					_barname = barname;
					_bar = DrawNode.CreateHelper(this,inf, State, _bar, Nodes.Self);
					RequestLayout();
				}
			}
			if (_handleprop.IfDirtyDoClean())
			{
				var handlename = _handleprop.Value;
				if (handlename != _handlename)
				{
					var inf = Drawable.Parse(_loadcontext, handlename);
					_handlename = handlename;
					_handle = DrawNode.CreateHelper(this,inf, State, _handle, Nodes.Self);
					RequestLayout();
				}
			}
			if (_scrolloffsetprop.IfDirtyDoClean())
			{
				float v = Engine.GridFitClosest((float)_scrolloffsetprop.Value);
				if (v != _scrolloffset)
				{
					_scrolloffset = v;
					RequestLayout();
				}
			}
			if (_scrollrangeprop.IfDirtyDoClean())
			{
				float v = Engine.GridFitClosest((float)_scrollrangeprop.Value);
				if (v != _scrollrange)
				{
					_scrollrange = v;
					RequestLayout();
				}
			}
			if (_scrollviewsizeprop.IfDirtyDoClean())
			{
				float v = Engine.GridFitClosest((float)_scrollviewsizeprop.Value);
				if (v != _scrollviewsize)
				{
					_scrollviewsize = v;
					RequestLayout();
				}
			}
		}
		/// <summary>
		/// A style-derived bar or handle is used only while the matching markup property is unset,
		/// so an explicit bar or handle overrides the style. Layout is requested at the end in
		/// every case.
		/// </summary>
		protected override void OnStylePropertyChanged()
		{
			base.OnStylePropertyChanged();
			if (!_barprop.IsSet)
			{
				var barname = Style.GetScrollBarBar(_styleproperty.Value, State);
				if (barname != _barname)
				{
					var inf = Drawable.Parse(_loadcontext, barname);
					_barname = barname;
					_bar = DrawNode.CreateHelper(this,inf, State, _bar, Nodes.Self);
					RequestLayout();
				}
			}
			if (!_handleprop.IsSet)
			{
				var handlename = Style.GetScrollBarHandle(_styleproperty.Value, State);
				if (handlename != _handlename)
				{
					var inf = Drawable.Parse(_loadcontext, handlename);
					_handlename = handlename;
					_handle = DrawNode.CreateHelper(this,inf, State, _handle, Nodes.Self);
					RequestLayout();
				}
			}
			RequestLayout();
		}
		/// <summary>
		/// Turns a pointer coordinate into an offset. For example, with height 200, a 40 px handle
		/// and no padding, the travel is 160. A pointer 100 px into the widget gives 100 − 20 = 80,
		/// and 80/160 = 0.5. With range 1000 and viewsize 200, the offset becomes 0.5 × 800 = 400.
		/// </summary>
		private void Clicked(float x, float y, bool end, bool first)
		{
			float widgetx, widgety;
			GetRealLocation(out widgetx, out widgety);
			float newval;
			Padding barpadding = _bar != null ? _bar.Drawable.Padding : Padding.ZeroPadding;
			if (_vertical)
			{
				float tmph = Size.Height - _handle_h - barpadding.TotalHeight;
				// Subtracting half the handle length makes the pointer address the handle's centre
				// instead of its top edge.
				y -= widgety + barpadding.Top + (_handle_h / 2);
				y = Math.Min(Math.Max(0, y), tmph);
				newval = Engine.GridFitClosest((y / tmph) * (_scrollrange - _scrollviewsize));
			}
			else
			{
				float tmpw = Size.Width - _handle_w - barpadding.TotalWidth;
				x -= widgetx + barpadding.Left + (_handle_w / 2);
				x = Math.Min(Math.Max(0, x), tmpw);
				newval = Engine.GridFitClosest((x / tmpw) * (_scrollrange - _scrollviewsize));
			}
			// Clamps the result to [0, range − viewsize]. The lower bound is checked last, so a
			// range smaller than the viewsize ends at 0.
			if (newval >= (_scrollrange - _scrollviewsize))
				newval = _scrollrange - _scrollviewsize;
			if (newval < 0)
				newval = 0;
			// Assigning through the setter runs "Set" first, and then one of the drag phases below
			// runs. A first call reports "Begin" even if end is also true.
			if (property_scroll_offset != newval)
				property_scroll_offset = newval;
			if (first)
				RunScrolledAction("Begin");
			else if (end)
				RunScrolledAction("End");
			else
				RunScrolledAction("Middle");
		}
		/// <summary>
		/// Builds a new scope on every call, so each run sees its own args. Nothing happens when no
		/// action is set.
		/// </summary>
		void RunScrolledAction(string when)
		{
			if (ScrolledAction != null)
			{
				var scope = ScrolledAction.CreateScope();
				scope.Set("args", new scrolleventargs(this, when));
				scope.Run();
			}
		}
		/// <summary>
		/// The press is turned into the same coordinates as the cached handle rectangle. On the
		/// handle, the offset is the distance to its centre plus one. For example, with handle_y 80
		/// and height 40, a press at 90 gives 80 + 20 − 90 + 1 = 11. Clicked then sees 101 and
		/// keeps the handle under the finger. A press elsewhere on the bar leaves the offset at 0,
		/// so the handle centre jumps to the pointer.
		/// </summary>
		public override void TouchStart(TouchStartEvent ev, Action cancelchildren)
		{
			base.TouchStart(ev, cancelchildren);
			if (Sensitive)
			{
				float widgetx, widgety;
				GetRealLocation(out widgetx, out widgety);
				if (_vertical)
				{
					_xtouchoff = 0;
					float y = ev.Y - widgety + Location.Y;
					if (y >= _handle_y && y < (_handle_y + _handle_h))
						_ytouchoff = _handle_y + _handle_h / 2 - y + 1;
					else
						_ytouchoff = 0;
				}
				else
				{
					_ytouchoff = 0;
					float x = ev.X - widgetx + Location.X;
					if (x >= _handle_x && x < (_handle_x + _handle_w))
						_xtouchoff = _handle_x + _handle_w / 2 - x + 1;
					else
						_xtouchoff = 0;
				}
				Clicked(ev.X + _xtouchoff, ev.Y + _ytouchoff, false, true);
				ev.Block = true;
			}
		}
		public override void TouchMove(TouchMoveEvent ev, Action cancelchildren)
		{
			base.TouchMove(ev, cancelchildren);
			// Drag updates run only while Pressed is true.
			if (Pressed)
			{
				ev.Block = true;
				Clicked(ev.X + _xtouchoff, ev.Y + _ytouchoff, false, false);
			}
		}
		public override void TouchDone(TouchDoneEvent ev)
		{
			// Pressed is read before base.TouchDone so that the final "End" update depends on the
			// state before the release was handled.
			var wasPressed = Pressed;
			base.TouchDone(ev);
			if (wasPressed)
			{
				ev.Block = true;
				Clicked(ev.X + _xtouchoff, ev.Y + _ytouchoff, true, false);
			}
			_xtouchoff = _ytouchoff = 0;
		}
		/// <summary>
		/// The natural size on each axis is the larger intrinsic size of the bar and the handle,
		/// resolved against the measure spec.
		/// </summary>
		protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip)
		{
			float mw = 0;
			float mh = 0;
			if (_bar != null)
			{
				mw = Math.Max(mw, _bar.Drawable.IntrinsicSize.Width);
				mh = Math.Max(mh, _bar.Drawable.IntrinsicSize.Height);
			}
			if (_handle != null)
			{
				mw = Math.Max(mw, _handle.Drawable.IntrinsicSize.Width);
				mh = Math.Max(mh, _handle.Drawable.IntrinsicSize.Height);
			}
			SetMeasureSize(
				Mezz.Resolve(mw, w, Engine),
				Mezz.Resolve(mh, h, Engine)
			);
		}
		/// <summary>
		/// The bar fills the whole rectangle. The handle is hidden when the range is 0 or when
		/// viewsize/range falls outside (0, 1), that is, when everything fits or a value is not
		/// positive. In those cases the handle rectangle and the middle offset keep their old
		/// values.
		/// </summary>
		protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			Padding barpadding, handlepadding;
			var newz = z + BaseThickness + 1;
			if (_bar != null)
			{
				_bar.Show(Nodes.Self, x, y, w, h, newz);
				barpadding = _bar.Drawable.Padding;
			}
			else
				barpadding = Padding.ZeroPadding;
			if (_handle != null)
				handlepadding = _handle.Drawable.Padding;
			else
				handlepadding = Padding.ZeroPadding;
			if (_scrollrange == 0)
			{
				if (_handle != null) _handle.Hide();
				return;
			}

			var percentage = _scrollviewsize / _scrollrange;
			if (percentage >= 1 || percentage <= 0)
				percentage = 0; // hide the handle
			if (percentage == 0)
			{
				if (_handle != null) _handle.Hide();
				return;
			}

			float currsize;
			// The scrolled fraction in [0, 1]. It is 0 when there is nothing to scroll.
			if ((_scrollrange - _scrollviewsize) <= 0)
				currsize = 0;
			else
				currsize = _scrolloffset / (_scrollrange - _scrollviewsize);
			currsize = Math.Min(1, Math.Max(0, currsize));
            
			if (_vertical)
			{
				// Handle length is that fraction of the space left after the handle's intrinsic
				// height and all padding, plus the handle's own padding and intrinsic height. So
				// the handle is never shorter than its intrinsic size. Example: height 200,
				// intrinsic 20, no padding, ratio 0.25 gives 0.25 × 180 + 20 = 65.
				float handleh = Engine.GridFitClosest(percentage * (Size.Height - ((_handle != null ? _handle.Drawable.IntrinsicSize.Height : 0) + barpadding.TotalHeight + handlepadding.TotalHeight)) + handlepadding.TotalHeight + (_handle != null ? _handle.Drawable.IntrinsicSize.Height : 0));
                
				// barh is the travel distance of the handle's top edge. Continuing the example,
				// 200 − 65 = 135, so at currsize 0.5 the top sits near 67.5.
				float barh = Engine.GridFitClosest(Size.Height - barpadding.TotalHeight) - handleh;
				float bary = barpadding.Top;
                
				float middle = Engine.GridFitClosest(bary + currsize * barh + handleh / 2);
				if (_middlepixeloffset != middle)
				{
					_middlepixeloffset = middle;
					_NotifyChanged();
				}
                
				if (_handle != null)
				{
					// Centres the handle across the bar's width.
					x += Engine.GridFitClosest(w / 2 - _handle.Drawable.IntrinsicSize.Width / 2);
					// The handle's z is raised by the bar's thickness so that it draws above the
					// bar.
					_handle.Show(Nodes.Self,
						_handle_x = Engine.GridFitClosest(x + barpadding.Left),
						_handle_y = Engine.GridFitClosest(y + bary + currsize * barh),
						_handle_w = Engine.GridFitClosest(_handle.Drawable.IntrinsicSize.Width),
						_handle_h = handleh,
						newz + (_bar == null ? 0 : _bar.Thickness)
					);
				}
			}
			else
			{
				// Mirrors the vertical case along x, and the same length formula applies to
				// widths.
				float handlew = Engine.GridFitClosest(percentage * (Size.Width - ((_handle != null ? _handle.Drawable.IntrinsicSize.Width : 0) + barpadding.TotalWidth + handlepadding.TotalWidth)) + handlepadding.TotalWidth + (_handle != null ? _handle.Drawable.IntrinsicSize.Width : 0));
                
				float barw = Engine.GridFitClosest(Size.Width - barpadding.TotalWidth) - handlew;
				float barx = barpadding.Left;
                
				float middle = Engine.GridFitClosest(barx + currsize * barw + handlew / 2);
				if (_middlepixeloffset != middle)
				{
					_middlepixeloffset = middle;
					_NotifyChanged();
				}
                
				if (_handle != null)
				{
					y += Engine.GridFitClosest(h / 2 - _handle.Drawable.IntrinsicSize.Height / 2);
					_handle.Show(Nodes.Self,
						_handle_x = Engine.GridFitClosest(x + barx + currsize * barw),
						_handle_y = Engine.GridFitClosest(y + barpadding.Top),
						_handle_w = handlew,
						_handle_h = Engine.GridFitClosest(_handle.Drawable.IntrinsicSize.Height),
						newz + (_bar == null ? 0 : _bar.Thickness)
						);
				}
			}
		}
	}
}
