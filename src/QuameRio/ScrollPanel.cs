/*
 * Implements a scroll container that holds one child and scrolls it along a single axis, vertical
 * or horizontal. The panel owns a flickable that holds the scroll physics. Touch, mouse wheel and
 * the scroll methods all drive it. Its Changed event copies the grid-fitted position into
 * _scrolloffset and _overpos, and _Update later clamps that offset and requests relayout. OnLayout
 * takes the child's measured extent as the scroll range, applies any pending restore or end clamp,
 * translates the children node by the offset, and places an optional scrollbar handle through
 * SetHandlePosition. Touches in the strip where the handle is drawn drag or page the handle
 * instead of reaching the flickable.
 */
using System;
using Zalsabex;
using Zendazo;
using System.Drawing;
using System;
using Base;
using System.Runtime.InteropServices;

namespace QuameRio
{
	[ZendazoObject("scrollpanel")]
    public class ScrollPanel : RawContainer
    {
		/// <summary>
		/// Created first in the constructor, because the ScrollDirection setter calls into it and
		/// would fail on null.
		/// </summary>
		FlickableBase _flickable;

        /// <summary>
        /// Transient visibility of the handle, set by touch on mobile devices or by hover;
        /// ScrollIndicator.Always shows the handle regardless of this flag.
        /// </summary>
        bool _sbhandleshown;

        /// <summary>
        /// Set once in the constructor; only phones and tablet-like devices show the handle on
        /// touch and hide it again afterwards.
        /// </summary>
        bool _is_mobile;

		/// <summary>
		/// Comes from the child's "fill" property; OnMeasure then passes the panel's own spec along
		/// the scroll axis instead of Mezz.Unspecified.
		/// </summary>
		bool _fillchild;

		ScrollIndicator _scrollindicator;

		/// <summary>
		/// Name of the drawable last used for the handle, so the handle node is rebuilt only when
		/// the name actually changes.
		/// </summary>
		string _handlename;

		DrawNode _handle;

		/// <summary>
		/// Explicit scrollhandle value; once set, it takes precedence over the handle name from the
		/// style.
		/// </summary>
		StringZendazoProperty _handleprop;

		/// <summary>
		/// True for a gesture that began in the handle strip; such gestures never reach the
		/// flickable.
		/// </summary>
		bool _scrollbartouch;
		/// <summary>
		/// Set once a strip touch has paged, so later moves of that same gesture do not drag the
		/// handle.
		/// </summary>
		bool _scrollbarpaged;
		/// <summary>
		/// Handle start minus the touch position at grab time, so the handle keeps its grab point
		/// while dragged.
		/// </summary>
		float _touchoff;
		/// <summary>
		/// Handle start and length from the last layout, written through the out parameters of
		/// SetHandlePosition.
		/// </summary>
		float _handle_pos;
		float _handle_size;

		/// <summary>
		/// Latches true for the rest of a gesture once the flickable accepts a move; cleared at
		/// each PreviewTouchStart.
		/// </summary>
		bool _pressed;

		/// <summary>
		/// Incremented on every touch-done; the delayed hide timer captures the value and acts only
		/// if no later touch-done happened.
		/// </summary>
		int _touch_done_seq;

		bool _canAcceptPress;

		/// <summary>
		/// Offset waiting to be restored once the content is long enough; cleared by an explicit
		/// position set or by any scroll change outside layout.
		/// </summary>
		float? _pendingScrollRestore;

		float _lastscreenheight;

        internal FlickableBase ApiFlickable => _flickable;

        [ZendazoConstructor]
		public ScrollPanel(Engine engine, LoadContext loadcontext)
			: base(engine, loadcontext, "scrollpanel")
		{
			_flickable = FlickableBuilder.New(engine, this);
			_flickable.EnableScrolling(false, true);
			_flickable.Changed += ev_flickable_changed;
			_flickable.PhysicsMovementIsStopped += ev_physics_is_stopped_changed;
			// Fast flings run the same FlingAction that paging and handle dragging run.
			_flickable.FastFling += (a,b)=>RunFlingAction();

			_is_mobile = Engine.Window.DeviceClass == DeviceClass.MobilePhone || Engine.Window.DeviceClass == DeviceClass.TabletLike;

			// Goes through the setter, so the flickable's enabled axes always match the stored
			// direction.
			ScrollDirection = "vertical";
		}

		/// <summary>
		/// A no-op while FlingAction is unset; otherwise it runs in a new scope on every call.
		/// </summary>
		private void RunFlingAction()
		{
			if (FlingAction != null)
				FlingAction.CreateScope().Run();
		}

		[ZendazoChildObject(Count=ChildCount.One)]
		public void SetChild(Widget c, [BrooChildProperty("fill", Type = typeof(bool))] bool fill)
		{
			// Only one child is accepted; fill is recorded before AddChild so the next measure
			// uses it.
			_fillchild = fill;

			AddChild(c);
			Dirty();
		}

		[ZendazoProperty("flingaction")]
		public IAction FlingAction { get; set; }

		[ZendazoProperty("disablebounce")]
		public bool _disablebounce { get; set; }

		[ZendazoProperty("notouchscroll")]
		public bool _notouchscroll { get; set; }

        /// <summary>
        /// Starts empty until the constructor assigns "vertical"; checks written as != "vertical"
        /// treat every other value as horizontal.
        /// </summary>
        string _scrolldirection = "";

        /// <summary>
        /// Both extents stay at -1 until OnLayout runs with a visible child; the total becomes the
        /// child's measured extent along the scroll axis.
        /// </summary>
        float _scrollableviewitemcount = -1;

        float _scrollabletotalitemcount = -1;

		internal bool ScrollsHorizontally => _scrolldirection=="horizontal";

        [ZendazoProperty("scrolldirection")]
        public string ScrollDirection
        {
			get => _scrolldirection;
            set
            {
                // Matching ignores case and the stored value is lowercased; only the matching axis
                // is enabled on the flickable.
                var dir = value.ToLower();
                if (dir != "vertical" && dir != "horizontal")
                    throw new Exception("invalid scrolldirection property value (must be vertical or horizontal): " + value);
                _scrolldirection = dir;
                if (_scrolldirection == "vertical")
                    _flickable.EnableScrolling(false, true);
                else
                    _flickable.EnableScrolling(true, false);
            }
        }

        [ZendazoProperty("scrollindicator")]
        public string __scrollindicator
        {
            set
            {
                // Write-only and case-insensitive; any other value throws, leaving the previous
                // indicator mode in place.
                if (value.ToLower() == "never")
                    _scrollindicator = ScrollIndicator.Never;
                else if (value.ToLower() == "always")
                    _scrollindicator = ScrollIndicator.Always;
                else if (value.ToLower() == "hover")
                    _scrollindicator = ScrollIndicator.Hover;
                else
                    throw new Exception("invalid scrollindicator value: " + value);
            }
        }


        [ZendazoProperty("scrollhandle", Type = typeof(string))]
		public object __handleprop
		{
			set
			{
				// Forwarded to the property object; _Update applies the new handle once the
				// property reports itself dirty.
				_handleprop.Set(this, value);
			}
		}


		protected override bool NeedsHitTest
		{
			get
			{
				return true;
			}
		}

        protected override void _Dispose()
        {
            base._Dispose();
			_handleprop.Dispose();
        }

		/// <summary>
		/// A null direction matches neither axis and yields false.
		/// </summary>
		bool EventDirectionAlignsWithWidgetDirection(EventDirection? direction) =>
			(_scrolldirection != "vertical" && direction == EventDirection.Horizontal) ||
			(_scrolldirection == "vertical" && direction == EventDirection.Vertical);

		public override void PreviewTouchStart(TouchStartEvent ev)
		{
			// Reset for every new gesture, so a press is never carried over from an earlier touch.
			_pressed = false;

			// Gestures across the scroll axis, or any gesture with touch scrolling disabled, go to
			// the base class and never start the flickable.
			if (_notouchscroll ||
				(_scrolldirection == "vertical" && ev.Direction == EventDirection.Horizontal) ||
				(_scrolldirection != "vertical" && ev.Direction == EventDirection.Vertical))
			{
				base.PreviewTouchStart(ev);
				return;
			}

			float X, Y;
			GetRealLocation(out X, out Y);

			float relativePos;
			float clientSize;
			// Measures the position across the scroll axis; for a vertical panel 300 wide with an
			// 8 wide handle, an X offset of 292 or more counts as the handle strip.
			if (_scrolldirection == "vertical")
			{
				relativePos = ev.X - X;
				clientSize = Size.Width;
			}
			else
			{
				relativePos = ev.Y - Y;
				clientSize = Size.Height;
			}
		
			
			// The strip is only active while the handle is visible, that is in Always mode or
			// while transiently shown.
			if (_scrollindicator == ScrollIndicator.Always || _sbhandleshown)
			{
				if (_handle != null && relativePos >= clientSize - SB_GetCrossSize())
				{
					_scrollbartouch = true;
					_scrollbarpaged = false;
					// Returns before _flickable.TouchStart, so the flickable does not track this
					// gesture.
					return;
				}
				
			}

			_scrollbartouch = false;
			
			_flickable.TouchStart(ev);

		}



		public override void TouchStart(TouchStartEvent ev, Action cancelchildren)
		{
			if (_notouchscroll ||
				(_scrolldirection == "vertical" && ev.Direction == EventDirection.Horizontal) ||
				(_scrolldirection != "vertical" && ev.Direction == EventDirection.Vertical))
			{
				base.TouchStart(ev, cancelchildren);
				return;
			}

			// The touch is compared with the handle span from the last layout. Example: handle at
			// 100 with length 40 and a touch at 110 grabs it with _touchoff -10. A touch before
			// 100 pages up and a touch at 140 or later pages down.
			if (_scrollbartouch)
			{
				float touchpos = _scrolldirection=="vertical" ? ev.Y : ev.X;
				if (touchpos >= _handle_pos && touchpos < _handle_pos + _handle_size)
				{
					_touchoff = _handle_pos - touchpos;
				}
				else if (touchpos < _handle_pos)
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
				// Every strip touch is blocked, whether it grabbed the handle or paged.
				ev.Block = true;
			}
            // On mobile, any aligned touch start reveals the handle unless the mode is Never; the
            // touch-done timer or a physics stop hides it again.
            if (_scrollindicator != ScrollIndicator.Never && _is_mobile)
            {
                _sbhandleshown = true;
                Dirty();
                RequestLayout();
            }
        }

		public override void PreviewTouchDone(TouchDoneEvent ev)
        {
			// The counter advances even when touch scrolling is off, so a pending hide from an
			// earlier gesture is voided.
			int seq = ++_touch_done_seq;
			if (_notouchscroll)
			{
				base.PreviewTouchDone(ev);
				return;
			}
			if (!_scrollbartouch)
			{
				_flickable.TouchDone(ev);
				// Hides the handle after one second, but only if this is still the latest
				// touch-done and the flickable has stopped. If it is still moving,
				// ev_physics_is_stopped_changed hides the handle later.
				Zalsabex.CallingThread.Current.AddOneShotTimer(1000, () =>
				{
					if (seq == _touch_done_seq && _flickable.IsStopped() && _scrollindicator != ScrollIndicator.Always && _is_mobile)
					{
						_sbhandleshown = false;
						Dirty();
						RequestLayout();
					}
				}, null);
			}
		}

        public override void PreviewTouchMove(TouchMoveEvent ev)
		{
			if (_notouchscroll ||
				(_scrolldirection == "vertical" && ev.Direction == EventDirection.Horizontal) ||
				(_scrolldirection != "vertical" && ev.Direction == EventDirection.Vertical))
			{
				base.PreviewTouchMove(ev);
				return;
			}
				
			if (_scrollbartouch)
			{
				float touchpos;
				float size;
				float loc;
				if (_scrolldirection == "vertical")
				{
					touchpos = ev.Y;
					size = Size.Height;
					loc = Location.Y;
				}
				else
				{
					touchpos = ev.X;
					size = Size.Width;
					loc = Location.X;
				}

				ev.Block = true;
				Log.WriteWarning($"widget_scrollpanel.cs: PTM: blocking {ev}");

				// After a page, the remaining moves of that gesture are blocked but do not move
				// the content.
				if (!_scrollbarpaged)
				{
					// The handle's free travel is the panel length minus the handle length; the
					// grabbed position, made relative to the panel, is clamped into it.
					float range = size - _handle_size;
					float off = Math.Min(Math.Max(0f, touchpos + _touchoff - loc), range);

					// Maps the handle offset within its free travel to a content offset. Example:
					// range 200, off 50, content 1000 and view 400 give 50/200*600 = 150. If range
					// is zero (the handle fills the track), the offset is taken as 0.
					float newpos = range > 0 ? off / range * (ScrollableTotalItemCount - ScrollableViewItemCount) : 0;
					// Clamped to [0, total - view]; content shorter than the view gives 0 through
					// the second check.
					if (newpos >= ScrollableTotalItemCount - ScrollableViewItemCount)
						newpos = ScrollableTotalItemCount - ScrollableViewItemCount;
					if (newpos < 0)
						newpos = 0;
					if (_scrolldirection == "vertical")
						_flickable.ScrollTo(0, newpos);
					else
						_flickable.ScrollTo(newpos, 0);
					RunFlingAction();
					return;
				}
			}
			else
				_canAcceptPress = (_scrolldirection == "vertical" && _flickable.WouldConsumeVerticalTouchMove(ev)) ||
							(_scrolldirection != "vertical" && _flickable.WouldConsumeHorizontalTouchMove(ev));
        }

        public override void TouchMove(TouchMoveEvent ev, Action cancelchildren)
        {
			bool dirAligns = EventDirectionAlignsWithWidgetDirection(ev.Direction);

			// Once latched, the press holds until the next PreviewTouchStart, even if a later move
			// is not direction-aligned.
			if (_canAcceptPress && dirAligns)
				_pressed = true;

			bool wasPress = _pressed;
			bool isPress = _pressed;

			// While pressed, the flickable drives the scroll, the event is blocked and the
			// children are cancelled, so a child does not treat the drag as a tap.
			if (_pressed && !_notouchscroll && !_scrollbartouch && dirAligns)
				_flickable.DoTouchMove(ev);

            if (wasPress)
                ev.Block = true;

            if (isPress)
                cancelchildren();

			// The base class is skipped only when touch scrolling is disabled and the move runs
			// along the scroll axis.
			if (!_notouchscroll || !dirAligns)
				base.TouchMove(ev, cancelchildren);
		}

        /// <summary>
        /// Reports only the axis; the result does not depend on whether the content is longer than
        /// the view.
        /// </summary>
        public override bool CanScrollInDirection(EventDirection dir)
            => EventDirectionAlignsWithWidgetDirection(dir);

        public float property_scroll_position
		{
			get
			{
				// The last grid-fitted offset taken from the flickable.
				return _scrolloffset;
			}
			set
			{
				// An explicit position takes precedence over a restore still waiting for content.
				_pendingScrollRestore = null;
				if (_scrolldirection == "vertical")
					_flickable.ScrollTo(0, value);
				else
					_flickable.ScrollTo(value, 0);
			}
		}

		public float property_maximum_scroll_position
		{
			get
			{
				// Both fields are -1 before the first layout, so the difference is 0 until then.
				return Engine.GridFitClosest(_scrollabletotalitemcount - _scrollableviewitemcount);
			}
		}

		public float property_scroll_position_from_end
		{
			get
			{
				// Uses the flickable's live position rather than _scrolloffset. Example: total
				// 1000, view 400 and position 500 give 100.
				var fromend = _scrollabletotalitemcount - _scrollableviewitemcount - (_scrolldirection == "vertical" ? _flickable.Position.Y : _flickable.Position.X);
				return Engine.GridFitClosest(fromend);
			}
		}

        public void method_restore_scroll_after_reload(float pos)
        {
			// Applied by OnLayout once the content is at least pos plus the view length, which
			// lets a reload re-reach an offset beyond its early, shorter content.
			_pendingScrollRestore = pos;
        }

		internal bool IsVertical => _scrolldirection == "vertical";

		public void EnsureVisible(RectangleF rect, float keyboardHeight, float margin)
		{
			// Keeps content visible only for vertical panels; horizontal panels are left
			// untouched.
			if (!IsVertical)
				return;

			GetRealLocation(out _, out float py);

			// Keyboard coverage: how much of the scrolled content the keyboard hides.
			// Uses actual device render area, not the system caret rect which may be approximate.
			float keyboardCoverage = keyboardHeight <= 0f ? 0f :
				Math.Max(0f, py + Size.Height - (_engine.Window.RenderAreaSize.Height - keyboardHeight));

			float totalHeight = Size.Height;
			float contentTotal = _scrollabletotalitemcount;

			// Convert fragment rect from content coordinates to parent coordinates (scroll-relative)
			float parentTop = rect.Y - py + _scrolloffset;
			float parentBottom = parentTop + rect.Height;

			float newOffset = TextAreaLogic.EnsureVisibleOffset(_scrolloffset, totalHeight, contentTotal, parentTop, parentBottom, keyboardCoverage, margin);
			// Scrolls smoothly, and only when the computed offset differs from the current one.
			if (newOffset != _scrolloffset)
				_flickable.SmoothScrollTo(0, newOffset);
		}

		public void method_scroll_to(float offset)
		{
			if (_scrolldirection == "vertical")
				_flickable.ScrollTo(0, offset);
			else
				_flickable.ScrollTo(offset, 0);
		}

		public void method_smooth_scroll_to(float offset)
		{
			if (_scrolldirection == "vertical")
				_flickable.SmoothScrollTo(0, offset);
			else
				_flickable.SmoothScrollTo(offset, 0);
		}


		public void method_scroll_to_start()
		{
			_flickable.ScrollTo(0, 0);
		}

		/// <summary>
		/// Returns the distance moved, not the target offset. Example: total 1000, height 400 and
		/// offset 250 go to 600 and return 350; content shorter than the view goes to 0 and returns
		/// minus the offset.
		/// </summary>
		public float method_scroll_to_end()
		{
			float offset;
			if (_scrolldirection == "vertical")
			{
				offset = Math.Max(0, ScrollableTotalItemCount - Size.Height) - _scrolloffset;
				_flickable.ScrollTo(0, offset + _scrolloffset);
			}
			else
			{
				offset = Math.Max(0, ScrollableTotalItemCount - Size.Width) - _scrolloffset;
				_flickable.ScrollTo(offset + _scrolloffset, 0);
			}
			return offset;
		}


		/// <summary>
		/// Moves one viewport length, clamped to [0, total - view]. Example: offset 500, height 400
		/// and total 1000 give min(900, 600) = 600.
		/// </summary>
		public void method_scroll_page_down()
		{
			if (_scrolldirection == "vertical")
				_flickable.SmoothScrollTo(0, Math.Max(0, Math.Min(_scrolloffset + Size.Height, ScrollableTotalItemCount - Size.Height)));
			else
				_flickable.SmoothScrollTo(Math.Max(0, Math.Min(_scrolloffset + Size.Width, ScrollableTotalItemCount - Size.Width)), 0);
		}

		/// <summary>
		/// Clamped only at 0; the upward direction cannot pass the end.
		/// </summary>
		public void method_scroll_page_up()
		{
			if (_scrolldirection == "vertical")
				_flickable.SmoothScrollTo(0, Math.Max(0, _scrolloffset - Size.Height));
			else
				_flickable.SmoothScrollTo(Math.Max(0, _scrolloffset - Size.Width), 0);
		}

		/// <summary>
		/// A fixed 30 pixel step applied at once, without smoothing, as is the row-up step.
		/// </summary>
		public void method_scroll_row_down()
		{
			if (_scrolldirection == "vertical")
				_flickable.ScrollTo(0, Math.Max(0, Math.Min(_scrolloffset + 30, ScrollableTotalItemCount - Size.Height)));
			else
				_flickable.ScrollTo(Math.Max(0, Math.Min(_scrolloffset + 30, ScrollableTotalItemCount - Size.Width)), 0);
		}

		public void method_scroll_row_up()
		{
			if (_scrolldirection == "vertical")
				_flickable.ScrollTo(0, Math.Max(0, _scrolloffset - 30));
			else
				_flickable.ScrollTo(Math.Max(0, _scrolloffset - 30), 0);
		}

		public void method_scroll_by(float delta)
		{
			// Clamped to [0, total - view]; a negative delta scrolls back.
			if (_scrolldirection == "vertical")
				_flickable.ScrollTo(0, Math.Max(0, Math.Min(_scrolloffset + delta, ScrollableTotalItemCount - Size.Height)));
			else
				_flickable.ScrollTo(Math.Max(0, Math.Min(_scrolloffset + delta, ScrollableTotalItemCount - Size.Width)), 0);
		}

		const float MOUSE_WHEEL_PERCENT_SCREEN_SCROLL_PER_CLICK = .8f;

		public override void MouseWheel(MouseWheelEvent ev)
		{
			if (_notouchscroll)
			{
				base.MouseWheel(ev);
				return;
			}

			// Events on the other axis, or ones an inner scroll panel already handled, are left
			// for enclosing widgets.
			if (_scrolldirection == "vertical")
			{
				if (ev.HandledVertical || ev.Direction == EventDirection.Horizontal)
					return;
			}

			if (_scrolldirection != "vertical")
			{
				if (ev.HandledHorizontal || ev.Direction == EventDirection.Vertical)
					return;
			}

			float val;
			// Phased events use the lines of the panel's own axis; unphased wheel events always
			// read vertical lines, so a plain wheel also scrolls horizontal panels.
			if (ev.Phase != null)
			{
				if (_scrolldirection == "vertical")
				{
					val = -(float)ev.VerticalLines;
					// Lines are zeroed and the event is marked handled, so an enclosing
					// ScrollPanel returns early instead of scrolling too.
					ev.VerticalLines = 0;
					ev.HandledVertical = true;
				}
				else
				{
					val = -(float)ev.HorizontalLines;
					ev.HorizontalLines = 0;
					ev.HandledHorizontal = true;
				}
			}
			else
			{
				val = -(float)ev.VerticalLines;
				ev.VerticalLines = 0;
				ev.HandledVertical = true;
			}

			// Non-pixel input scrolls 30 per line; the sign is inverted, so 2 vertical lines
			// become -60.
			float pos = ev.IsPixels ? val : val * 30;
			if (_scrolldirection == "vertical")
			{
				_flickable.Swipe(0, pos, ev.Phase);
			}
			else
			{
				_flickable.Swipe(pos, 0, ev.Phase);
			}
		}


		public override void MouseEnter()
		{
			base.MouseEnter();
			// In hover mode the handle shows while the pointer is inside; RequestLayout lets
			// OnLayout show or hide it.
			if (_scrollindicator == ScrollIndicator.Hover)
			{
				_sbhandleshown = true;
				RequestLayout();
			}
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			if (_scrollindicator == ScrollIndicator.Hover)
			{
				_sbhandleshown = false;
				RequestLayout();
			}
		}
		protected override void _Update()
		{
			base._Update();
			// Rebuilds the handle node only when the name changed, passing the old node in.
			if (_handleprop.IfDirtyDoClean())
			{
				var name = _handleprop.Value;
				if (name != _handlename)
				{
					_handlename = name;
					_handle = DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, name), State, _handle, Nodes.Self);
					RequestLayout();
				}
			}
			// Scroll changes flagged by ev_flickable_changed are clamped and propagated here,
			// during update rather than inside the flickable event.
			if (_scrolloffsetdirty)
			{
				_scrolloffsetdirty = false;
				UpdatePosition();
			}
		}

		protected override void OnStylePropertyChanged()
		{
			base.OnStylePropertyChanged();
			// The style's handle is used only while no explicit scrollhandle is set; relayout is
			// requested either way.
			if (!_handleprop.IsSet)
			{
				string name;

				name = Style.GetScrollBarHandle(_styleproperty.Value, State);

				if (name != _handlename)
				{
					_handlename = name;
					_handle = DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, name), State, _handle, Nodes.Self);
					RequestLayout();
				}
			}
			RequestLayout();
		}

		/// <summary>
		/// Grid-fitted offset along the scroll axis, clamped by UpdatePosition to [0, total -
		/// view].
		/// </summary>
		float _scrolloffset;
        /// <summary>
        /// Overscroll (bounce) distance with its sign flipped, forced to 0 when bounce is disabled;
        /// layout shifts content by offset minus this.
        /// </summary>
        float _overpos;
		private bool _scrolloffsetdirty;

        void UpdatePosition()
		{
			float max;
			if (_scrolldirection == "vertical")
				max = ScrollableTotalItemCount - Size.Height;
			else
				max = ScrollableTotalItemCount - Size.Width;

			// The lower bound is checked last, so short content ends at 0. Example: total 300 and
			// height 400 give max -100, then 0.
			if (_scrolloffset > max)
				_scrolloffset = max;
			if (_scrolloffset < 0)
				_scrolloffset = 0;

			_NotifyChanged();

			RequestLayout();
			// Children that lay out according to the scroll position are asked to relayout.
			UpdateChildrenOnScroll(this);
		}

		/// <summary>
		/// Recurses through both regular and internal children; an invisible child's whole subtree
		/// is skipped.
		/// </summary>
		private void UpdateChildrenOnScroll(Widget w)
		{
			Widget child;
			int i = 0;
			while (i < w._children.Count)
			{
				child = w._children.Items[i++];
				if (child.ReallyVisible)
				{
					if (child.NeedsRelayoutOnScroll)
						child.RequestLayout();

					UpdateChildrenOnScroll(child);
				}
			}
			i = 0;
			while (i < w._internal_children.Count)
			{
				child = w._internal_children.Items[i++];
				if (child.ReallyVisible)
				{
					if (child.NeedsRelayoutOnScroll)
						child.RequestLayout();

					UpdateChildrenOnScroll(child);
				}
			}
		}

		void ev_physics_is_stopped_changed()
        {

			// Hides a transiently shown handle on mobile once the physics settle; Always mode
			// keeps it.
			if (_flickable.IsStopped() && _scrollindicator != ScrollIndicator.Always && _is_mobile && _sbhandleshown)
            {
				_sbhandleshown = false;
				Dirty();
				RequestLayout();

            }
        }

		void ev_flickable_changed()
		{

            float n_y, n_x;

            // On either axis, the first out value becomes the scroll offset and the second,
            // negated, becomes the overscroll.
            if (_scrolldirection == "vertical")
                _flickable.GetY(out n_x, out n_y);
            else
                _flickable.GetX(out n_x, out n_y);

			n_y = Engine.GridFitClosest(n_y);
			n_x = Engine.GridFitClosest(n_x);

			n_y = -n_y;

			if (_disablebounce)
				n_y = 0;

			// After grid fitting, an unchanged position causes no notification and no update.
			if (n_x == _scrolloffset && _overpos == n_y)
				return;

			_scrolloffset = n_x;
			_overpos = n_y;

			// OnLayout's own scroll corrections run with _layoutscroll set and keep a pending
			// restore; any other change cancels it.
			if (!_layoutscroll)
				_pendingScrollRestore = null;

			_NotifyChanged();


			// Clamping and relayout are deferred to _Update.
			_scrolloffsetdirty = true;
            Dirty();


            // Only user-initiated scrolls run UserScrollAction, with args naming this panel.
            if (_flickable.UserScroll && UserScrollAction != null)
            {
                var scope = UserScrollAction.CreateScope();
                scope.Set("args", new uieventargs(null, this));
                scope.Run();
            }
        }

        [ZendazoProperty("userscrollaction")]
        public IAction UserScrollAction { get; set; }

        public float ScrollableViewItemCount
		{
            get
            {
                // Read from the current Size, whereas _scrollableviewitemcount holds the value
                // from the last layout.
                if (_scrolldirection == "vertical")
                    return Size.Height;
                else
                    return Size.Width;
            }
        }

        public float ScrollableTotalItemCount
		{
			get
			{
				// The child's extent from the last layout, or -1 before one.
				return _scrollabletotalitemcount;
			}
        }


        protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip)
		{
			float measuredw = 0;
			float measuredh = 0;

			var padding = GetPadding();

			// Space for the handle is reserved across the axis only in Always mode; transient
			// handles overlay the content.
			float crosssize = _scrollindicator == ScrollIndicator.Always ? SB_GetCrossSize() : 0;

			// Only the first child is measured; with no visible child the size is the padding
			// alone.
			if (_children.Count != 0)
			{
                if (_children.Items[0].ReallyVisible)
                {
                    var child = _children.Items[0];
                    if (_scrolldirection == "vertical")
                    {
                        if (_fillchild)
                        {
                            Mezz.MeasureChild(child, padding, LayoutSize.New(LayoutSize.Fill, LayoutSize.Auto),
                                    w, crosssize, h, 0,
                                    RectangleF.Intersect(clip, new RectangleF(0, _scrolloffset, float.MaxValue, _scrolloffset + h.Span))
                            );
                        }
                        else
                        {
                            Mezz.MeasureChild(child, padding, LayoutSize.New(LayoutSize.Fill, LayoutSize.Auto),
                                    w, crosssize, Mezz.Unspecified, 0,
                                    RectangleF.Intersect(clip, new RectangleF(0, _scrolloffset, float.MaxValue, _scrolloffset + h.Span))
                            );
                        }
                    }
                    else
                    {
                        if (_fillchild)
                        {
                            Mezz.MeasureChild(child, padding, LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill),
                                    w, 0, h, crosssize,
                                    RectangleF.Intersect(clip, new RectangleF(_scrolloffset, 0, _scrolloffset + w.Span, float.MaxValue))
                            );
                        }
                        else
                        {
                            Mezz.MeasureChild(child, padding, LayoutSize.New(LayoutSize.Auto, LayoutSize.Fill),
                                    Mezz.Unspecified, 0, h, crosssize,
                                    RectangleF.Intersect(clip, new RectangleF(_scrolloffset, 0, _scrolloffset + w.Span, float.MaxValue))
                            );
                        }

                    }

                    measuredw = child.MeasuredWidth;
                    measuredh = child.MeasuredHeight;
                }
			}

			measuredw += padding.TotalWidth;
			measuredh += padding.TotalHeight;

			// The child extent plus padding is resolved against the spec the parent gave.
			SetMeasureSize(Mezz.Resolve(measuredw, w, Engine), Mezz.Resolve(measuredh, h, Engine));

		}

		/// <summary>
		/// The handle drawable's thickness across the scroll axis: width when vertical, height when
		/// horizontal, and 0 without a handle.
		/// </summary>
		float SB_GetCrossSize()
		{
			if (_handle == null)
				return 0;

			if (_scrolldirection == "vertical")
				return _handle.Drawable.IntrinsicSize.Width;
			else
				return _handle.Drawable.IntrinsicSize.Height;
		}

		/// <summary>
		/// True only while OnLayout issues its own ScrollTo calls; ev_flickable_changed reads it.
		/// </summary>
		bool _layoutscroll;

        protected override void OnLayout(float x, float y, int z,
				float w, float h, float scrolledx, float scrolledy,
				float clipx, float clipy, float clipw, float cliph)
		{
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

			_lastscreenheight = h;

			float crosssize = _scrollindicator == ScrollIndicator.Always ? SB_GetCrossSize() : 0;


			{
				int childz = z + BaseThickness + 1;

				if (_children.Count != 0)
				{
                    if (_children.Items[0].ReallyVisible)
                    {
                        var child = _children.Items[0];

						var origtotalitems = _scrollabletotalitemcount;
						var origviewitems = _scrollableviewitemcount;

						float vheight;


                        if (_scrolldirection == "vertical")
                        {
							_scrollabletotalitemcount = child.MeasuredHeight;

                            // The scroll range is content minus viewport, never negative. Example:
                            // content 1000 and height 400 give 600. Bounce may reach half the
                            // viewport.
                            _flickable.SetRange(0, 0, w - crosssize, Math.Max(_scrollabletotalitemcount - h, 0));
                            _flickable.SetBounceLimit(0, h / 2);

                            vheight = h;
                        }
                        else
                        {
							_scrollabletotalitemcount = child.MeasuredWidth;
							vheight = w;
                            _flickable.SetRange(0, 0, Math.Max(_scrollabletotalitemcount - w, 0), h - crosssize);
                            _flickable.SetBounceLimit(w / 2, 0);
                        }

						_scrollableviewitemcount = vheight;

						_layoutscroll = true;
						try
						{
							// A restore waits until it is reachable. Example: pending 700, content
							// 1000 and view 400 leave 600, so it keeps waiting.
							if (_pendingScrollRestore != null && _scrollabletotalitemcount - vheight >= _pendingScrollRestore.Value)
							{
								method_scroll_to(_pendingScrollRestore.Value);
								_pendingScrollRestore = null;
							}

							// When the content shrank under the offset, it snaps back. Example:
							// content 500, view 400 and offset 300 show only 200, so it scrolls to
							// 100; content under 400 goes to 0.
							if (_scrollabletotalitemcount - _scrolloffset < vheight
								&& _scrolloffset != 0)
							{
								if (_scrollabletotalitemcount < vheight)
									_flickable.ScrollTo(0, 0);
								else if(_scrolldirection == "vertical")
									_flickable.ScrollTo(0, _scrollabletotalitemcount - vheight);
								else
									_flickable.ScrollTo(_scrollabletotalitemcount - vheight, 0);
							}
						}
						finally
						{
							_layoutscroll = false;
						}

						bool changed=false;
						if (origviewitems != _scrollableviewitemcount)
							changed = true;
						if (origtotalitems != _scrollabletotalitemcount)
							changed = true;
						// Listeners are notified only when either extent changed.
						if(changed)
							_NotifyChanged();

                        EnsureChildrenNode();
                        // Children are translated by offset minus overscroll, grid-fitted, and the
                        // child gets the same shift as its scroll and clip origin.
                        if (_scrolldirection == "vertical")
                            Nodes.Children.Transform = GlMatrix.NewTranslate(x, Engine.GridFitClosest(y-(_scrolloffset-_overpos)), 0);
                        else
                            Nodes.Children.Transform = GlMatrix.NewTranslate(Engine.GridFitClosest(x-(_scrolloffset-_overpos)), y, 0);

                        Nodes.Children.MarkDirty();

                        var padding = GetPadding();
                        if (_scrolldirection == "vertical")
                            child.Layout(padding.Left, padding.Top, childz, child.MeasuredWidth, child.MeasuredHeight, 0, _scrolloffset-_overpos, 0, _scrolloffset-_overpos, w, h);
                        else
                            child.Layout(padding.Left, padding.Top, childz, child.MeasuredWidth, child.MeasuredHeight, _scrolloffset-_overpos, 0, _scrolloffset - _overpos, 0, w, h);

						EnsureSelfNode();
                        // The scissor is updated only when the panel rectangle changes, which
                        // avoids needless dirtying.
                        var newscissor = new RectangleF(x, y, w, h);
                        if (Nodes.Self.Scissor != newscissor)
                        {
                            Nodes.Self.Scissor = newscissor;
                            Nodes.Self.MarkDirty();
                        }

						if (_handle != null)
						{
							// The handle shows in Always mode, or when transiently shown and the
							// content exceeds the view; z 900 keeps it above the children.
							if (_scrollindicator == ScrollIndicator.Always || (_sbhandleshown && _scrollabletotalitemcount > _scrollableviewitemcount))
							{
								SetHandlePosition(SB_GetCrossSize(), _handle, 900, Nodes.Self, _scrollabletotalitemcount, _scrollableviewitemcount, _scrolldirection == "vertical", _scrolloffset, _overpos, vheight / 2, x, y, w, h, out _handle_pos, out _handle_size);
							}
							else
							{
								_handle.Hide();
							}
						}
					}

				}
			}
		}

        /// <summary>
        /// Maps the visible fraction of the content onto the track and writes the handle start and
        /// length to the out parameters. Example, vertical: total 1000, view 400, offset 300 and h_
        /// 400 give 0.3 to 0.7, so pixels 120 to 280 and length 160.
        /// </summary>
        public static void SetHandlePosition(
			float crosssize,
			DrawNode handle, int z, RenNode self, float totalitems, float viewitems,
			bool vertical, float offset, float over, float overmax,
			float x, float y, float w_, float h_, out float handlestart, out float handlesize)
		{
			// Only the magnitude of the overscroll matters, capped at overmax.
			over = Math.Abs(over);
			over = Math.Min(over, overmax);

			int topi, bottomi;
			if (vertical)
			{
				if (totalitems == 0)
				{
                    bottomi = topi = 0;
                    handlesize = 0;
				}
				else
				{
					double top = (double)offset / totalitems;
					double bottom = ((double)offset + viewitems) / totalitems;
					if (top < 0) top = 0;
					if (bottom > 1) bottom = 1;


					// At either end, bounce shrinks the handle by (overmax - over)/overmax.
					// Example: overmax 200 and over 100 halve its length.
					if (top == 0)
						bottom = top + (bottom - top) * ((double)(overmax - over) / overmax);
					else if (bottom == 1)
						top = bottom - (bottom - top) * ((double)(overmax - over) / overmax);

					topi = (int)(top * h_);
					bottomi = (int)(bottom * h_);
					handlesize = bottomi - topi;

					// The handle is at least 30 long; y moves back by the added length times the
					// fraction, so a short handle at 0.9 gains 20 and shifts up 18.
					if (handlesize < 30)
					{
						var add = (30 - handlesize);
						y -= (int)Math.Floor(add * top);
						handlesize = 30;
					}
				}
				// Drawn at the trailing edge across the axis, crosssize thick.
				handle.Show(self, x + w_ - crosssize, y + topi, crosssize, handlesize, z);

                handlestart = y + topi;
			}
			else
			{

				int lefti, righti;
				if (totalitems == 0)
				{
					righti = lefti = 0;
					handlesize = 0;
				}
				else
				{
					double left = (double)offset / totalitems;
					double right = ((double)offset + viewitems) / totalitems;
					if (left < 0) left = 0;
					if (right > 1) right = 1;


					if (left == 0)
						right = left + (right - left) * ((double)(overmax - over) / overmax);
					else if (right == 1)
						left = right - (right - left) * ((double)(overmax - over) / overmax);

					lefti = (int)(left * w_);
					righti = (int)(right * w_);
					handlesize = righti - lefti;

					if (handlesize < 30)
					{
						var add = (30 - handlesize);
						x -= (int)(Math.Floor(add * left));
						handlesize = 30;
					}
				}
				handle.Show(self, x + lefti, y + h_ - crosssize, handlesize, crosssize, z);

                handlestart = x + lefti;
			}
		}

		protected override void OnChildVisibilityChanged(Widget child)
		{
			// Any change in child visibility triggers relayout, because measure and layout use
			// only a visible first child.
			RequestLayout();
		}
	}
}
