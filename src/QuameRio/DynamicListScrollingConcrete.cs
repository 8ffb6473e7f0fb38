/*
 * Connects the list to a FlickableBase that owns the scroll position. Touch and wheel input along
 * the configured direction is forwarded to the flickable. Input across that direction, or all
 * input when notouchscroll is set, goes to the base widget handlers. The flickable's Changed event
 * runs UpdateScrollOffset, which snaps offset and overshoot to the pixel grid, stores them in
 * _scrolloffset and _overpos, and marks the widget dirty so the next update calls UpdatePosition.
 * The handle height and the delayed-jump fields read by the list's jump methods also live here.
 */
using System;
using System.Linq;
using Zendazo;
using Zendazo.Runtime;

namespace QuameRio
{
    public partial class DynamicList
    {
        /// <summary>
        /// Owns the scroll position and animation. OnMeasure sets its range and bounce limit, and
        /// UpdateScrollOffset reads it back.
        /// </summary>
        protected FlickableBase _flickable;
        const double KScrollVelocityInteractionLimit = 100; //estimate
        bool _fillchild;
        /// <summary>
        /// Set when a touch lands on a fast-moving list so that touch stops the fling instead of
        /// reaching children.
        /// </summary>
        bool shouldStopChildrenFromReceivingTouchBecauseFlickableWasMoving = false;
        /// <summary>
        /// Empty until InitScrolling sets it to "vertical". Most checks treat any value other than
        /// "vertical" as horizontal.
        /// </summary>
        string _scrolldirection = "";
        ScrollIndicator _scrollindicator;
        /// <summary>
        /// Called from the constructor.
        /// </summary>
        void InitScrolling(Engine engine)
        {
            _disablebounce = false;
            
            // The flickable must exist before ScrollDirection is assigned below, because that
            // setter calls EnableScrolling on it.
            _flickable = FlickableBuilder.New(engine, this);
            _flickable.EnableScrolling(false, true);
            _flickable.Changed += ev_flickable_changed;
            // The event arguments are ignored; only the flingaction property decides what runs.
            _flickable.FastFling += (a,b)=>RunFlingAction();
            ScrollDirection = "vertical";
        }
        /// <summary>
        /// A fresh scope is created for every fling.
        /// </summary>
        void RunFlingAction()
        {
            if (FlingAction != null)
            {
                var runnable = FlingAction.CreateScope();
                runnable.Run();
            }
        }

        /// <summary>
        /// Only the fill flag is stored and the widget is marked dirty; this method does not keep
        /// the passed widget.
        /// </summary>
        [ZendazoChildObject(Count = ChildCount.ZeroOrMore)]
        public void SetChild(Widget c, [BrooChildProperty("fill", Type = typeof(bool))] bool fill)
        {
            _fillchild = fill;
            Dirty();
        }

        [ZendazoProperty("flingaction")]
        public IAction FlingAction { get; set; } = null;

        /// <summary>
        /// Read by UpdateScrollOffset, which then forces the overshoot to 0, so content and handle
        /// ignore any bounce.
        /// </summary>
        [ZendazoProperty("disablebounce")]
        public bool _disablebounce { get; set; }

        /// <summary>
        /// When true, touch and wheel events go to the base handlers and the flickable receives
        /// none of them.
        /// </summary>
        [ZendazoProperty("notouchscroll")]
        public bool _notouchscroll { get; set; }

        internal bool ScrollsHorizontally
        {
            get { return _scrolldirection == "horizontal"; }
        }

        /// <summary>
        /// A null direction matches neither case, so such moves are passed to the base handlers.
        /// </summary>
        bool EventDirectionAlignsWithWidgetDirection(EventDirection? direction)
        {
            return ((_scrolldirection == "vertical" && direction == EventDirection.Vertical) ||
                (_scrolldirection != "vertical" && direction == EventDirection.Horizontal));
        }

        [ZendazoProperty("scrolldirection")]
        public string ScrollDirection
        {
            set
            {
                Base.Log.WriteInfo("ScrollDirection");
                // Lower-cased first, so the value is case-insensitive; a null value throws here.
                string stringvalue = value.ToLower();
                if (stringvalue != "vertical" && stringvalue != "horizontal")
                {
                    throw new Exception("invalid scrolldirection property value (must be vertical or horizontal): " + value);
                }
                _scrolldirection = stringvalue;
                // Only one axis is enabled on the flickable at a time.
                if (_scrolldirection == "vertical")
                {
                    _flickable.EnableScrolling(false, true);
                }
                else
                {
                    _flickable.EnableScrolling(true, false);
                }
            }
        }
        protected override bool NeedsHitTest
        {
            get
            {
                return true;
            }
        }
        public override void PreviewTouchStart(TouchStartEvent ev)
        {
            // Counted before the direction checks, so ruler mode sees every pointer down,
            // including ones passed on to children.
            NoteRulerPointerDown();
            // Touches across the scroll axis are left to the base handler. A touch with no
            // direction is treated as along the axis.
            if (_notouchscroll ||
                (_scrolldirection == "vertical" && ev.Direction == EventDirection.Horizontal) ||
                (_scrolldirection != "vertical" && ev.Direction == EventDirection.Vertical))
            {
                base.PreviewTouchStart(ev);
                return;
            }
            // The moving check runs before the touch is forwarded, so it reflects the fling in
            // progress when the finger lands.
            if (!_flickable.IsStopped())
            {
                // 100 is a rough speed limit below which a touch still goes to children.
                if(Math.Abs(_flickable.GetCurrentVelocity()) > KScrollVelocityInteractionLimit)
                {
                    shouldStopChildrenFromReceivingTouchBecauseFlickableWasMoving = true;
                }
            }
            _flickable.TouchStart(ev);
            // A touch by the user cancels any pending jump to an index.
            _returnToJumpIndexAfterHeightAdjustments = false;
        }
        /// <summary>
        /// Runs after the preview for the same touch. It cancels children when the preview saw a
        /// fast fling, then resets the flag for the next touch.
        /// </summary>
        public override void TouchStart(TouchStartEvent ev, Action cancelchildren)
        {
            if (_notouchscroll ||
                (_scrolldirection == "vertical" && ev.Direction == EventDirection.Horizontal) ||
                (_scrolldirection != "vertical" && ev.Direction == EventDirection.Vertical))
            {
                base.TouchStart(ev, cancelchildren);
                return;
            }
            if (shouldStopChildrenFromReceivingTouchBecauseFlickableWasMoving)
            {
               cancelchildren();
            }
            shouldStopChildrenFromReceivingTouchBecauseFlickableWasMoving = false;
        }
        /// <summary>
        /// Unlike touch start and move, touch done is not filtered by direction, so the flickable
        /// always learns that the touch ended.
        /// </summary>
        public override void PreviewTouchDone(TouchDoneEvent ev)
        {
            if (_notouchscroll)
            {
                base.PreviewTouchDone(ev);
                return;
            }
            _flickable.TouchDone(ev);
        }
        /// <summary>
        /// Does nothing unless notouchscroll is set, because the flickable already handled the
        /// release in the preview.
        /// </summary>
        public override void TouchDone(TouchDoneEvent ev)
        {
            if (_notouchscroll)
            {
                base.TouchDone(ev);
                return;
            }
        }
        /// <summary>
        /// Result of the flickable's move check for the current move, shared between the preview
        /// and the handling of that event.
        /// </summary>
        bool _cancelmove;
        public override void PreviewTouchMove(TouchMoveEvent ev)
        {
            if (_notouchscroll || !EventDirectionAlignsWithWidgetDirection(ev.Direction))
            {
                base.PreviewTouchMove(ev);
                return;
            }
            // Stored so TouchMove can cancel children for the same move event.
            _cancelmove = _flickable.CheckTouchMove(ev);
        }
        public override void TouchMove(TouchMoveEvent ev, Action cancelchildren)
        {
            if (_notouchscroll || !EventDirectionAlignsWithWidgetDirection(ev.Direction))
            {
                base.TouchMove(ev, cancelchildren);
                return;
            }
            _flickable.DoTouchMove(ev);
            if (_cancelmove)
            {
                cancelchildren();
                ev.Block = true;
            }
        }

#region MouseWheel
        const float MOUSE_WHEEL_PERCENT_SCREEN_SCROLL_PER_CLICK = 0.5f;
        public override bool CanScrollInDirection(EventDirection dir)
        {
            if (_scrolldirection == "vertical")
            {
                return dir == EventDirection.Vertical;
            }
            else 
            {
                return dir == EventDirection.Horizontal;
            }
        }
        /// <summary>
        /// The jump flag is cleared even when the wheel event is passed on because of
        /// notouchscroll.
        /// </summary>
        public override void MouseWheel(MouseWheelEvent ev)
        {
            _returnToJumpIndexAfterHeightAdjustments = false;
            if (_notouchscroll)
            {
                base.MouseWheel(ev);
                return;
            }
            if (_scrolldirection == "vertical")
            {
                // Returns without consuming the event when an inner scroller already handled this
                // axis or the wheel moved across the list.
                if (ev.HandledVertical || ev.Direction == EventDirection.Horizontal)
                {
                    return;
                }
            }
            if (_scrolldirection != "vertical")
            {
                if (ev.HandledHorizontal || ev.Direction == EventDirection.Vertical)
                {
                    return;
                }
            }
            double val;
            // Without a phase, vertical wheel lines are always used, even for a horizontal list.
            if (ev.Phase != null)
            {
                if (_scrolldirection == "vertical")
                {
                    // The sign is inverted, and the lines are zeroed with the handled flag set, so
                    // an enclosing list does not also scroll from the same event.
                    val = -ev.VerticalLines;
                    ev.VerticalLines = 0;
                    ev.HandledVertical = true;
                }
                else
                {
                    val = -ev.HorizontalLines;
                    ev.HorizontalLines = 0;
                    ev.HandledHorizontal = true;
                }
            }
            else
            {
                val = -ev.VerticalLines;
                ev.VerticalLines = 0;
                ev.HandledVertical = true;
            }
            // Line-based wheels move 30 units per line, the same step as scroll_row_down.
            double amt = ev.IsPixels
                ? val
                : val * 30;
            if (_scrolldirection == "vertical")
            {
                _flickable.Swipe(0, (float)amt, ev.Phase);
            }
            else
            {
                _flickable.Swipe((float)amt, 0, ev.Phase);
            }
            _returnToJumpIndexAfterHeightAdjustments = false;
        }
#endregion
        /// <summary>
        /// Only the hover indicator mode depends on the pointer, so only that mode requests layout.
        /// </summary>
        public override void MouseEnter()
        {
            base.MouseEnter();
            if (_scrollindicator == ScrollIndicator.Hover)
            {
                RequestLayout();
            }
        }
        public override void MouseLeave()
        {
            base.MouseLeave();
            if (_scrollindicator == ScrollIndicator.Hover)
            {
                RequestLayout();
            }
        }
        protected override void OnStylePropertyChanged()
        {
            base.OnStylePropertyChanged();
            RequestLayout();
        }

        /// <summary>
        /// _scrolloffset is the pixel-snapped offset along the scroll axis. _overpos is the bounce
        /// overshoot with the flickable's sign inverted, and is 0 when bounce is disabled.
        /// </summary>
        protected float _scrolloffset; //is a scroll distance
        protected float _overpos;
        /// <summary>
        /// Set by UpdateScrollOffset and cleared by _Update, which then runs UpdatePosition.
        /// </summary>
        protected bool _scrolloffsetdirty;

        /// <summary>
        /// Lower bound for the handle length from property_handle_height whenever the content
        /// height is not 0.
        /// </summary>
        const float MinimumHandleSize = 64f;

        /// <summary>
        /// Walks visible children recursively, both public and internal, and asks those that depend
        /// on scroll position to lay out again.
        /// </summary>
        void UpdateChildrenOnScroll(Widget w)
        {
            // Visits public children first, then internal ones, descending only into children that
            // are really visible.
            int index = 0;
            while (index < w._children.Count)
            {
                var child = w._children.Items[index++];
                if (child.ReallyVisible)
                {
                    if (child.NeedsRelayoutOnScroll)
                    {
                        child.RequestLayout();
                    }
                    UpdateChildrenOnScroll(child);
                }
            }
            index = 0;
            while (index < w._internal_children.Count)
            {
                var child = w._internal_children.Items[index++];
                if (child.ReallyVisible)
                {
                    if (child.NeedsRelayoutOnScroll)
                    {
                        child.RequestLayout();
                    }
                    UpdateChildrenOnScroll(child);
                }
            }
        }

        /// <summary>
        /// Called from the flickable's Changed event and at the start of OnMeasure.
        /// </summary>
        void UpdateScrollOffset()
        {
            float offset;
            float overpos;
            if (_scrolldirection == "vertical")
            {
                _flickable.GetY(out offset, out overpos);
            }
            else
            {
                _flickable.GetX(out offset, out overpos);
            }
            // The flickable reports overshoot with the opposite sign; bounce disabled means no
            // overshoot at all.
            overpos = -overpos;
            if (_disablebounce)
            {
                overpos = 0f;
            }
            Engine engine = Engine;
            offset = engine.GridFitClosest(offset);
            overpos = engine.GridFitClosest(overpos);
            // Returns early when nothing changed after pixel snapping, so sub-pixel motion does
            // not trigger a relayout.
            if (offset == _scrolloffset && _overpos == overpos)
            {
                return;
            }
            _scrolloffset = offset;
            _overpos = overpos;
            // Handle fractions and the highlighted label are updated before listeners are
            // notified, so listeners read the new values.
            OffsetChanged();
            _NotifyChanged();
            // UpdatePosition is deferred to _Update through this flag rather than running inside
            // the flickable callback.
            _scrolloffsetdirty = true;
            Dirty();
        }

        /// <summary>
        /// The scroll offset is refreshed before the action runs, so userscrollaction sees the new
        /// position. The action does not run when the flickable reports no user scroll.
        /// </summary>
        void ev_flickable_changed()
        {
            UpdateScrollOffset();
            if (_flickable.UserScroll && UserScrollAction != null)
            {
                var runnable = UserScrollAction.CreateScope();
                ((IScope)runnable).Set("args", new uieventargs(null, this));
                runnable.Run();
            }
        }

        [ZendazoProperty("userscrollaction")]
        public IAction UserScrollAction { get; set; }

        /// <summary>
        /// Widget height in vertical mode, width otherwise.
        /// </summary>
        public float ScrollableViewItemCount
        {
            get
            {
                if (_scrolldirection == "vertical")
                {
                    return Size.Height;
                }
                return Size.Width;
            }
        }

        /// <summary>
        /// The content height from the last measure pass, in either direction.
        /// </summary>
        public float ScrollableTotalItemCount
        {
            get
            {
                return _lastcontentsheight;
            }
        }

        public float property_handle_height
        {
            get
            {
                // In fixed ruler mode the handle is 44 units, or the screen height if that is
                // smaller.
                if (RulerThumbFixed)
                {
                    return Engine.GridFitClosest(Math.Min(RulerThumbHeight, _lastscreenheight));
                }
                float trackheight = _lastscreenheight;
                float contentsheight = _lastcontentsheight;
                float viewheight = _lastscreenheight;
                float halfview = _lastscreenheight / 2f;
                // Overscroll is capped at half a screen, which at most shrinks the handle to
                // nothing before the minimum size applies.
                float overscroll = Math.Min(Math.Abs(_overpos), halfview);
                float handleheight;
                // No content gives a zero-length handle and skips the minimum size.
                if (contentsheight == 0f)
                {
                    handleheight = 0f;
                }
                else
                {
                    float top = _scrolloffset / contentsheight;
                    float bottom = (_scrolloffset + viewheight) / contentsheight;
                    if (top < 0f)
                    {
                        top = 0f;
                    }
                    if (bottom > 1f)
                    {
                        bottom = 1f;
                    }
                    // shrink the handle while bouncing past either end
                    if (top == 0f)
                    {
                        // For example, with a half view of 500 and 250 overscroll, the handle
                        // keeps half its length at the top end.
                        bottom = top + (bottom - top) * ((halfview - overscroll) / halfview);
                    }
                    else if (bottom == 1f)
                    {
                        top = bottom - (bottom - top) * ((halfview - overscroll) / halfview);
                    }
                    // For example, content 4000, screen 1000 and offset 1500 give top 0.375 and
                    // bottom 0.625, so the handle is 250 long and starts 375 down the track.
                    float handletop = top * trackheight;
                    handleheight = bottom * trackheight - handletop;
                    // The handle is never shorter than 64 units unless there is no content.
                    if (handleheight < MinimumHandleSize)
                    {
                        handleheight = MinimumHandleSize;
                    }
                }
                return Engine.GridFitClosest(handleheight);
            }
        }

        /// <summary>
        /// Setter only and case-insensitive. The three accepted values are stored, and any other
        /// value throws.
        /// </summary>
        [ZendazoProperty("scrollindicator")]
        public string __scrollindicator
        {
            set
            {
                if (value.ToLower() == "never")
                {
                    _scrollindicator = ScrollIndicator.Never;
                    return;
                }
                if (value.ToLower() == "always")
                {
                    _scrollindicator = ScrollIndicator.Always;
                    return;
                }
                if (value.ToLower() == "hover")
                {
                    _scrollindicator = ScrollIndicator.Hover;
                    return;
                }
                throw new Exception("invalid scrollindicator value: " + value);
            }
        }

        /// <summary>
        /// Delayed jump state, set by method_jump_to_index_and_offset_when_available and read after
        /// layout and after height adjustments.
        /// </summary>
        float _delayUntilContentHeight = 0f;
        int _delayedJumpIndex = 0;
        float _delayedJumpOffsetFromIndex = 0;
        /// <summary>
        /// Stays true after the one-shot jump, so the target is re-applied as rows above it are
        /// measured. Touch, wheel and explicit scrolls clear it.
        /// </summary>
        bool _returnToJumpIndexAfterHeightAdjustments = false;
        /// <summary>
        /// True until the jump has run once after layout; the data count and content height
        /// conditions must hold first.
        /// </summary>
        bool _delayedJumpWaiting = false;
    }
}
