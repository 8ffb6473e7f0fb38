/*
 * Places a top-level window widget at an explicit location, on the render area, or next to an
 * anchor widget. Script sets location and size through Zendazo properties, and _Update turns their
 * dirty state into a layout request. DoLayout then measures through _Measure and places the
 * widget. method_show_near_ records an anchor and gravity and clears any location, so DoLayout
 * takes the relative path, which also fills the protected tail fields. The widget follows the
 * engine window's size changes and keeps its own entry in the engine's top-level list.
 */
using System;
using Zendazo;


namespace QuameRio
{
	[ZendazoObject("window", Toplevel=true)]
	public class WindowWidget : StackPanelBase
	{


		internal override bool IsWindowRoot
		{
			get {
				return true;
			}
		}
		


		/// <summary>
		/// Unsubscribing pairs with the constructor's subscription, so the engine window stops
		/// calling into a disposed widget.
		/// </summary>
		protected override void _Dispose()
		{
			base._Dispose();

			_engine.Window.SizeChanged -= ev_windowsizechanged;
			_sizeprop.Dispose();
			_locprop.Dispose();
		}




		/// <summary>
		/// Shared by subclasses that pass their own element name. Turns off the background shadow,
		/// makes the widget an event root and adopts the engine's root render node as its own node
		/// before EnsureSelfNode runs.
		/// </summary>
		public WindowWidget(Engine engine, LoadContext loadcontext, string widgettype)
			: base(engine, loadcontext, widgettype)
		{
			_flags &= ~(Flags.BackGroundShadow);
			IsEventRoot = true;
			Nodes.Self = _engine.RootRenNode;
			EnsureSelfNode();

			_engine.Window.SizeChanged += ev_windowsizechanged;
		}


		/// <summary>
		/// A window at an explicit location keeps it when the window resizes, so only relatively
		/// placed windows request a new layout.
		/// </summary>
		void ev_windowsizechanged()
		{
			if (!_locprop.IsSet) {
				RequestLayout();
			}
		}


		[ZendazoConstructor]
		public WindowWidget(Engine engine, LoadContext loadcontext)
			: this(engine, loadcontext, "window")
		{
		}




		[ZendazoProperty("size", Type=typeof(SizeF))]
		public object __sizeprop
		{
			set {
				_sizeprop.Set(this, value);
			}
		}


		[ZendazoProperty("location", Type=typeof(PointF))]
		public object __locprop
		{
			set {
				_locprop.Set(this, value);
			}
		}
		public PointF property_location
		{
			get {
				return _locprop.Value;
			}
		}
		/// <summary>
		/// Setting a location sends DoLayout to the absolute branch until method_show_near_ unsets
		/// it.
		/// </summary>
		public void method_set_location(float x, float y)
		{
			_locprop.Set(this, new PointF(x, y));
		}




		[ZendazoProperty("transparent")]
		public bool IsTransparent { get; set; }
		public bool property_transparent
		{
			get {
				return this.IsTransparent;
			}
		}



		[ZendazoProperty("is_for_input")]
		public bool IsForInput { get; set; }


		/// <summary>
		/// Offset added to the computed position, and along the tail's axis to the tail position,
		/// after the gravity step in DoLayout.
		/// </summary>
		public SizeF NearPadding
		{
			set {
				_nearpadding = value;
			}
		}



		/// <summary>
		/// Only the eleven listed gravities are accepted; anything else throws. Unsetting the
		/// location is what makes DoLayout use the anchor and gravity. With newmousepos false, the
		/// mouse position stored earlier, if any, stays in use for the tail.
		/// </summary>
		public void method_show_near_(Widget w, string gravity, bool newmousepos)
		{
			if (newmousepos) {
				_nearmousepos = _engine.CurrentMousePosition;
			}
			switch (gravity) {
			case "center":
			case "bottom":
			case "left":
			case "right":
			case "top":
			case "topcenter":
			case "bottomcenter":
			case "bottomright":
			case "bottomleft":
			case "topright":
			case "topleft":
				_locprop.Unset();
				_gravity = gravity;
				_near = w;
				Visible = true;
				break;
			default:
				throw new Exception("invalid gravity passed to window.show_near_(): "+gravity+" -- valid values include center, left, right, top, bottom, bottomright, bottomleft, topright, topleft");
			}
		}



		/// <summary>
		/// Each property is checked in its own statement, so both dirty flags get cleaned even when
		/// the first has already requested a layout.
		/// </summary>
		protected override void _Update()
		{
			base._Update();
			if (_locprop.IfDirtyDoClean()) {
				RequestLayout();
			}
			if (_sizeprop.IfDirtyDoClean()) {
				RequestLayout();
			}
		}



		/// <summary>
		/// Per axis, a preset size gives an exact measure; otherwise a nonzero maximum gives an
		/// upper bound; otherwise the axis is unconstrained. Both sizes are grid-fitted to the
		/// scale factor first. For example, a size width of 0 with a MaxSize width of 400 gives
		/// Mezz.AtMost of the grid-fitted 400.
		/// </summary>
		void _Measure()
		{
			SizeF maxsz, presz;
			maxsz = this.MaxSize.GridFitClosest(this.Engine.ScaleFactor);
			presz = this._sizeprop.Value.GridFitClosest(this.Engine.ScaleFactor);
			var w = presz.Width != 0f? Mezz.Exactly(presz.Width) :
				maxsz.Width != 0f? Mezz.AtMost(maxsz.Width) :
				Mezz.Unspecified;
			var h = presz.Height != 0f? Mezz.Exactly(presz.Height) :
				maxsz.Height != 0f? Mezz.AtMost(maxsz.Height) :
				Mezz.Unspecified;
			this.Measure(w, h, RectangleF.All);
		}




		/// <summary>
		/// Works only when the ForceLayout flag is set. Measuring comes first because every
		/// placement formula below uses MeasuredWidth and MeasuredHeight.
		/// </summary>
		public void DoLayout()
		{
			Engine engine = this.Engine;
			engine.StartLayoutPass();
			var flags = this._flags;
			if ((flags & Flags.ForceLayout) != 0) {
				this._Measure();
				// Reset each pass, so placements without an anchor, and gravities that compute no
				// tail, leave _tailpos null.
				this._tailpos = default(float?);
				var z = 1 + this._extrazprop.Value;
				PointF del;
				// Absolute branch: the stored location is grid-fitted per axis and used without
				// clamping to the render area.
				if (this._locprop.IsSet) {
					del = this._locprop.Value;
					var x = engine.GridFitClosest(del.X);
					del = this._locprop.Value;
					this.Layout(x, engine.GridFitClosest(del.Y), z, 
						base.MeasuredWidth, base.MeasuredHeight, 0f, 0f, -1e+09f, -1e+09f, 2e+09f, 2e+09f);
				} else {
					var sz = engine.Window.RenderAreaSize;
					// Without an anchor the padding is zero, so the free placements below span the
					// whole render area.
					var pad = this._near != null? engine.Window.Padding : Padding.ZeroPadding;
					float x = 0f;
					float y = 0f;
					float nearx = 0f;
					float neary = 0f;
					if (this._near != null) {
						this._near.GetRealLocation(out nearx, out neary);
					}
					// Centre, or no gravity, centres on the render area or on the anchor. For
					// example, an anchor at x 100 that is 200 wide, with an 80 wide window, gives
					// x = 100 + (200 - 80) / 2 = 160.
					if (this._gravity == "center" || this._gravity == null) {
						if (_near == null) {
							x = pad.Left + (sz.Width - pad.TotalWidth - base.MeasuredWidth) / 2;
							y = pad.Top + (sz.Height - pad.TotalHeight - base.MeasuredHeight) / 2;
						} else {
							x = nearx + (this._near.Size.Width - base.MeasuredWidth) / 2;
							y = neary + (this._near.Size.Height - base.MeasuredHeight) / 2;
						}
					} else if (_gravity == "right") {
						if (_near == null) {
							x = sz.Width - pad.Right - base.MeasuredWidth;
							y = pad.Top + (sz.Height - pad.TotalWidth - base.MeasuredHeight) / 2;
						} else {
							// The tail's Y is the recorded mouse Y, or else the anchor's vertical
							// middle, and the window is centred vertically on it.
							_tailpos = _nearmousepos == null? neary + _near.Size.Height/2 : _nearmousepos.Value.Y;

							x = nearx + _near.Size.Width;
							y = _tailpos.Value - MeasuredHeight/2;
							// If the window would overrun the right padding, it flips to the
							// anchor's left side and the tail direction becomes Right instead of
							// Left.
							if (x + base.MeasuredWidth > sz.Width - pad.Right) {
								x = Math.Max(nearx - base.MeasuredWidth, pad.Left);
								this._taildir = TailDirection.Right;
							} else {
								this._taildir = TailDirection.Left;
							}
						}
					} else if (_gravity == "left") {
						if (_near == null) {
							x = pad.Left;
							y = pad.Top + (sz.Height - pad.TotalHeight - base.MeasuredHeight) / 2;
						} else {
							_tailpos = _nearmousepos == null? neary + _near.Size.Height/2 : _nearmousepos.Value.Y;

							x = nearx - base.MeasuredWidth;
							y = _tailpos.Value - MeasuredHeight/2;
							// Mirror of right: when the window would pass the left padding, it
							// moves to the anchor's right side.
							if (x < pad.Left) {
								x = Math.Min(nearx + _near.Size.Width, sz.Width - pad.Right);
								this._taildir = TailDirection.Left;
							} else {
								this._taildir = TailDirection.Right;
							}
						}
					} else if (_gravity == "bottomright") {
						if (_near == null) {
							x = sz.Width - pad.Right - base.MeasuredWidth;
							y = sz.Height - pad.Bottom - base.MeasuredHeight;
						} else {
							// The tail's X is the mouse X or the anchor's horizontal middle. The
							// window starts 24 units left of it, so the window hangs mostly to the
							// right of the tail.
							_tailpos = _nearmousepos == null? nearx + _near.Size.Width/2 : _nearmousepos.Value.X;

							x = _tailpos.Value - 24f;
							y = neary + _near.Size.Height;
							// With no room below, the window moves above the anchor, kept at or
							// below the top padding, and the tail direction becomes Bottom instead
							// of Top.
							if (y + base.MeasuredHeight > sz.Height - pad.Bottom) {
								y = Math.Max(neary - base.MeasuredHeight, pad.Top);
								this._taildir = TailDirection.Bottom;
							} else {
								this._taildir = TailDirection.Top;
							}
						}
					} else if (_gravity == "bottom") {
						if (_near == null) {
							x = pad.Left + (sz.Width - pad.TotalWidth - base.MeasuredWidth) / 2;
							y = sz.Height - pad.Bottom - base.MeasuredHeight;
						} else {
							_tailpos = _nearmousepos == null? nearx + _near.Size.Width/2 : _nearmousepos.Value.X;

							x = _tailpos.Value - MeasuredWidth/2;
							y = neary + _near.Size.Height;
							if (y + base.MeasuredHeight > sz.Height - pad.Bottom) {
								y = Math.Max(neary - base.MeasuredHeight, pad.Top);
								this._taildir = TailDirection.Bottom;
							} else {
								this._taildir = TailDirection.Top;
							}
						}
					} else if (_gravity == "bottomcenter") {
						if (_near == null) {
							x = (sz.Width - pad.TotalWidth - base.MeasuredWidth) / 2;
							y = sz.Height - pad.Bottom - base.MeasuredHeight;
						} else {
							// Centres on the anchor and ignores any mouse position; the tail X is
							// taken from the anchor's middle after the flip check.
							x = nearx + _near.Size.Width/2 - MeasuredWidth/2;
							y = neary + _near.Size.Height;
							if (y + base.MeasuredHeight > sz.Height - pad.Bottom) {
								y = Math.Max(neary - base.MeasuredHeight, pad.Top);
								this._taildir = TailDirection.Bottom;
							} else {
								this._taildir = TailDirection.Top;
							}
							this._tailpos = nearx + _near.Size.Width/2;
						}
					} else if (_gravity == "top") {
						if (_near == null) {
							x = pad.Left + (sz.Width - pad.TotalWidth - base.MeasuredWidth) / 2;
							y = pad.Top;
						} else {
							_tailpos = _nearmousepos == null? nearx + _near.Size.Width/2 : _nearmousepos.Value.X;

							x = _tailpos.Value - MeasuredWidth/2;
							y = neary - MeasuredHeight;
							if (y < pad.Top) {
								y = neary + _near.Size.Height;
								this._taildir = TailDirection.Top;
							} else {
								this._taildir = TailDirection.Bottom;
							}
						}
					} else if (_gravity == "topcenter") {
						if (_near == null) {
							x = pad.Left + (sz.Width - pad.TotalWidth - base.MeasuredWidth) / 2;
							y = pad.Top;
						} else {
							x = nearx + _near.Size.Width/2 - MeasuredWidth/2;
							y = neary - MeasuredHeight;
							if (y < pad.Top) {
								y = Math.Max(neary + _near.Size.Height, pad.Top);
								this._taildir = TailDirection.Top;
							} else {
								this._taildir = TailDirection.Bottom;
							}
							this._tailpos = nearx + _near.Size.Width/2;
						}
					} else if (_gravity == "bottomleft") {
						if (_near == null) {
							x = pad.Left;
							y = sz.Height - pad.Bottom - base.MeasuredHeight;
						} else {
							_tailpos = _nearmousepos == null? nearx + _near.Size.Width/2 : _nearmousepos.Value.X;

							// The window's right edge ends 24 units right of the tail X, mirroring
							// bottomright.
							x = _tailpos.Value - MeasuredWidth + 24f;
							y = neary + _near.Size.Height;
							if (y + base.MeasuredHeight > sz.Height - pad.Bottom) {
								y = Math.Max(neary - base.MeasuredHeight, pad.Top);
								this._taildir = TailDirection.Bottom;
							} else {
								this._taildir = TailDirection.Top;
							}
						}
					} else if (_gravity == "topright") {
						if (_near == null) {
							x = sz.Width - pad.Right - base.MeasuredWidth;
							y = pad.Top;
						} else {
							_tailpos = _nearmousepos == null? nearx + _near.Size.Width/2 : _nearmousepos.Value.X;

							x = _tailpos.Value - 24f;
							y = neary - MeasuredHeight;
							if (y < pad.Top) {
								y = Math.Max(neary + _near.Size.Height, pad.Top);
								this._taildir = TailDirection.Top;
							} else {
								this._taildir = TailDirection.Bottom;
							}
						}
					} else if (_gravity == "topleft") {
						if (_near == null) {
							x = pad.Left;
							y = pad.Top;
						} else {
							_tailpos = _nearmousepos == null? nearx + _near.Size.Width/2 : _nearmousepos.Value.X;

							x = _tailpos.Value - MeasuredWidth + 24f;
							y = neary - MeasuredHeight;
							if (y < pad.Top) {
								y = Math.Max(neary + _near.Size.Height, pad.Top);
								this._taildir = TailDirection.Top;
							} else {
								this._taildir = TailDirection.Bottom;
							}
						}
					}
					// The near padding shifts the window, and shifts the tail along its own axis:
					// horizontally for Top or Bottom tails, vertically for Left or Right.
					x += this._nearpadding.Width;
					y += this._nearpadding.Height;
					if (this._tailpos != null) {
						if (this._taildir == TailDirection.Top || this._taildir == TailDirection.Bottom) {
							this._tailpos = this._tailpos + this._nearpadding.Width;
						} else {
							this._tailpos = this._tailpos + this._nearpadding.Height;
						}
					}
					// Final clamp into the padded render area; a window larger than the area is
					// pinned to the left or top padding. For example, with an area 800 wide, zero
					// padding, a window 300 wide and x at 600: 600 + 300 > 800, so x = max(500, 0)
					// = 500.
					if (x + base.MeasuredWidth > sz.Width - pad.Right) {
						x = Math.Max(sz.Width - pad.Right - base.MeasuredWidth, pad.Left);
					} else if (x < pad.Left) {
						x = pad.Left;
					}
					if (y + base.MeasuredHeight > sz.Height - pad.Bottom) {
						y = Math.Max(sz.Height - pad.Bottom - base.MeasuredHeight, pad.Top);
					} else if (y < pad.Top) {
						y = pad.Top;
					}
					// The tail is grid-fitted the same way as the coordinates passed to Layout.
					if (_tailpos != null) {
						_tailpos = engine.GridFitClosest(_tailpos.Value);
					}
					
					Layout(engine.GridFitClosest(x), engine.GridFitClosest(y), z, 
						base.MeasuredWidth, base.MeasuredHeight, 0f, 0f, -1e+09f, -1e+09f, 2e+09f, 2e+09f);
				}
			}
		}




		public void method_bring_to_front()
		{
			if (this.ReallyVisible) {
				this._RaiseTopLevelToTop();
			}
		}
		/// <summary>
		/// Keeps the engine's top-level list in step with visibility: a visible window goes through
		/// AddTopLevel again, and a hidden one is removed.
		/// </summary>
		public void WindowOrder()
		{
			if (this.ReallyVisible) {
				this._RaiseTopLevelToTop();
			} else {
				this._engine.RemoveTopLevel(this);
			}
		}
		protected void _RaiseTopLevelToTop()
		{
			this._engine.AddTopLevel(this);
		}




		private Widget _near;
		private string _gravity;
		private SizeF _nearpadding;
		private SizeFZendazoProperty _sizeprop;
		private PointFZendazoProperty _locprop;
		/// <summary>
		/// Recorded by method_show_near_ on request; when present it replaces the anchor's middle
		/// as the tail position.
		/// </summary>
		private PointF? _nearmousepos;


		/// <summary>
		/// Set only by anchored placements in DoLayout, and null means no tail. It is horizontal
		/// for Top or Bottom directions and vertical for Left or Right.
		/// </summary>
		protected float? _tailpos;
		protected TailDirection _taildir;


		private const int TOOLTIP_HORIZONTAL_OFFSET = 24;

		protected enum TailDirection {
			Top,
			Left,
			Bottom,
			Right
		}
	}
}
