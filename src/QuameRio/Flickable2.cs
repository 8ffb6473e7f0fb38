/*
 * Implements a scroller that moves content along one axis, driven by touch, mouse wheel and
 * touchpad input and advanced once per frame. Touch, swipe and cancel handlers go through
 * OnMovementStart, OnMovementEvent and OnMovementEnd, which record pointer positions and turn them
 * into a target position and a State. Setting any state other than Stopped registers AnimationLoop
 * with the device's frame calls. Each frame, AnimationLoop moves the current position toward the
 * target through overridable ProcessFrame hooks, feeds the applied step to a velocity queue, and
 * lets the loop lapse once the state is Stopped. Subclasses supply thresholds, event notification
 * and the physics step.
 */
namespace QuameRio {
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// Subclasses implement the four abstract hooks and may override the ProcessFrame methods and
    /// OnShifted. Positions are float pairs, but only the coordinate chosen by the scroll mode is
    /// moved.
    /// </summary>
    public abstract class Flickable2 : FlickableBase {
        public Flickable2(Engine e, Widget w) {
            _e = e;
            _widget = w;
            // Starting disabled makes every input handler return early until EnableScrolling picks
            // an axis.
            _scrollMode = ScrollMode.Disabled;
            _animationLoopActive = false;
            _movementActive = false;
            _state = State.Stopped;
            _prevState = State.Stopped;
            // Left false so that the first SetRange that changes the range also moves the position
            // to the range start.
            _currposInitialized = false;
            // The thresholds are read once here through abstract calls. The language runs the
            // subclass overrides before the subclass constructor body, so those overrides must not
            // rely on fields set in that constructor.
            _velocitySampleQueue = new VelocitySampleQueue(GetStopActionThreshold(), GetUserActionThresholdTouch());
        }

        /// <summary>
        /// Gates only the debug and trace writers; info, warning, error and critical messages are
        /// always logged.
        /// </summary>
        public static bool DebugMode { get; set; }

        public static void WriteDebug(string s)
        {
            if(DebugMode) Base.Log.WriteDebug("[flickable] " + s);
        }

        public static void WriteDebug(string s, params object[] args)
        {
            if(DebugMode) Base.Log.WriteDebug("[flickable] " + s, args);
        }

        public static void WriteTrace(string s)
        {
            if(DebugMode) Base.Log.WriteTrace("[flickable] " + s);
        }

        public static void WriteTrace(string s, params object[] args)
        {
            if(DebugMode) Base.Log.WriteTrace("[flickable] " + s, args);
        }

        public static void WriteInfo(string s)
        {
            Base.Log.WriteInfo("[flickable] " + s);
        }

        public static void WriteInfo(string s, params object[] args)
        {
            Base.Log.WriteInfo("[flickable] " + s, args);
        }

        public static void WriteWarning(string s)
        {
            Base.Log.WriteWarning("[flickable] " + s);
        }

        public static void WriteWarning(string s, params object[] args)
        {
            Base.Log.WriteWarning("[flickable] " + s, args);
        }

        public static void WriteError(string s)
        {
            Base.Log.WriteError("[flickable] " + s);
        }

        public static void WriteError(string s, params object[] args)
        {
            Base.Log.WriteError("[flickable] " + s, args);
        }

        public static void WriteCritical(string s)
        {
            Base.Log.WriteCritical("[flickable] " + s);
        }

        public static void WriteCritical(string s, params object[] args)
        {
            Base.Log.WriteCritical("[flickable] " + s, args);
        }

        public override PointF Position {
            get {
                return new PointF((float)_currpos.x, (float)_currpos.y);
            }
        }

        public override void GetX(out float offset, out float over)
        {
            GetOffsetAndOverscroll("x", _currpos.x, _minpos.x, _maxpos.x, out offset, out over);
        }

        public override void GetY(out float offset, out float over)
        {
            GetOffsetAndOverscroll("y", _currpos.y, _minpos.y, _maxpos.y, out offset, out over);
        }

        /// <summary>
        /// Splits a position into an in-range offset and a signed overscroll. For example, with
        /// range 0..500, a position of -30 gives offset 0 and over -30, a position of 520 gives
        /// offset 500 and over 20, and 250 gives 250 and 0.
        /// </summary>
        private void GetOffsetAndOverscroll(string name, float currpos, float minpos, float maxpos, out float offset, out float over) {
            if(currpos < minpos) {
                offset = minpos;
                over = currpos - minpos;
            } else if(currpos > maxpos) {
                offset = maxpos;
                over = currpos - maxpos;
            } else {
                offset = currpos;
                over = 0;
            }
        }

        public override bool XIsAtStart {
            get {
                // Uses <= so a position overscrolled past the start still counts as at the start;
                // the end checks mirror this with >=.
                return _currpos.x <= _minpos.x;
            }
        }

        public override bool YIsAtStart {
            get {
                return _currpos.y <= _minpos.y;
            }
        }

        public override bool XIsAtEnd {
            get {
                return _currpos.x >= _maxpos.x;
            }
        }

        public override bool YIsAtEnd {
            get {
                return _currpos.y >= _maxpos.y;
            }
        }

        public override bool UserScroll {
            get {
                // Smooth scrolling toward a wheel or programmatic target is not counted as user
                // scrolling.
                return state == State.UserScrolling || state == State.Physics;
            }
        }

        public override void TouchStart(TouchStartEvent ev)
        {
            WriteDebug("{0:X} TouchStart ev x {1}, y {2} movposFirst {3}", GetHashCode(), ev.X, ev.Y, _movposFirst);
            _lastUserInputType = UserInputType.Touch;
            // Every touch start resets the drag baseline to the touch point and sets the state to
            // Stopped, so a running animation ends on its next frame.
            OnMovementStart(ev.X, ev.Y);
        }

        public override void DoTouchMove(TouchMoveEvent ev)
        {
            WriteDebug("{0:X} DoTouchMove ev {1}", GetHashCode(), ev);
            _lastUserInputType = UserInputType.Touch;
            // Touch events carry absolute coordinates, so they become deltas against the
            // accumulated pointer position. A move with no active movement, for example after the
            // previous one ended, starts a new movement at this point instead.
            if(_movementActive) {
                OnMovementEvent(ev.X - _movposCurr.x, ev.Y - _movposCurr.y);
            } else {
                OnMovementStart(ev.X, ev.Y);
            }
        }

        public override void TouchCancel()
        {
            WriteDebug("{0}: TouchCancel", GetHashCode());
            // Ends with no final delta but still allows momentum, so a cancelled drag that was
            // scrolling continues in Physics.
            if(!_movementActive) return;
            OnMovementEnd(0, 0, true);
        }

        public override void TouchDone(TouchDoneEvent ev)
        {
            WriteDebug("{0:X} TouchDone ev {1}", GetHashCode(), ev);
            _lastUserInputType = UserInputType.Touch;
            // A missing event ends the movement without a final delta.
            if(ev == null) OnMovementEnd(0, 0, true);
            else OnMovementEnd(ev.X - _movposCurr.x, ev.Y - _movposCurr.y, true);
        }

        public override void Swipe(float dx, float dy, WheelPhase? phase)
        {
            // A null phase marks a mouse wheel and any phase marks a touchpad. Unlike touch
            // coordinates, dx and dy are already deltas.
            var actualType1 = phase == null ? UserInputType.MouseWheel : UserInputType.TouchPad;
            WriteDebug("{0:X} Swipe phase {1} d {2} {3}, input type {4} -> {5}, _movementActive: {6}", GetHashCode(), phase, dx, dy, _lastUserInputType, actualType1, _movementActive);
            bool inputTypeChanged = actualType1 != _lastUserInputType;
            _lastUserInputType = actualType1;

            // Canceled ends without momentum; Final ends with momentum allowed and applies its own
            // delta.
            if(phase == WheelPhase.Final || phase == WheelPhase.Canceled) {
                OnMovementEnd(dx, dy, phase != WheelPhase.Canceled);
                return;
            }

            // Switching between wheel and touchpad restarts the movement so that deltas from the
            // two devices are not mixed. The baseline is the current content position, because
            // swipes carry no pointer coordinates.
            if(!_movementActive || inputTypeChanged) {
                OnMovementStart(_currpos.x, _currpos.y);
                _movementActive = true;
            }

            OnMovementEvent(dx, dy);
        }

        public override bool CheckTouchMove(TouchMoveEvent ev)
        {
            // Each check can succeed only in its own scroll mode, so at most one of the two
            // returns true.
            return WouldConsumeHorizontalTouchMove(ev) || WouldConsumeVerticalTouchMove(ev);
        }
        
        public override bool WouldConsumeHorizontalTouchMove(TouchMoveEvent ev)
        {
            var dx = Math.Abs(ev.X - _movposFirst.x);
            var dy = Math.Abs(ev.Y - _movposFirst.y);
            // Claims the move once the horizontal distance from the first touch passes the drag
            // threshold, or at once while a drag or fling is running, so a touch during momentum
            // is taken over immediately. dy is computed only for the log.
            var ret = _scrollMode == ScrollMode.Horizontal && (dx > GetDragStartDistanceMotionThreshold() || state == State.UserScrolling || state == State.Physics);
            WriteDebug("{0:X} WouldConsumeHorizontalTouchMove {1} ret {2} mpf {3} dx {4} dy {5}", GetHashCode(), ev, ret, _movposFirst, dx, dy);
            return ret;
        }

        public override bool WouldConsumeVerticalTouchMove(TouchMoveEvent ev)
        {
            var dx = Math.Abs(ev.X - _movposFirst.x);
            var dy = Math.Abs(ev.Y - _movposFirst.y);
            var ret = _scrollMode == ScrollMode.Vertical && (dy > GetDragStartDistanceMotionThreshold() || state == State.UserScrolling || state == State.Physics);
            WriteDebug("{0:X} WouldConsumeVerticalTouchMove {1} ret {2} mpf {3} dx {4} dy {5}", GetHashCode(), ev, ret, _movposFirst, dx, dy);
            return ret;
        }

        public override void SetRange(float minx, float miny, float maxx, float maxy)
        {
            // When all four bounds are unchanged, nothing happens and no event is sent. The
            // current position is not clamped to a new range, so it can show up as overscroll
            // through GetX and GetY.
            if(_minpos.x != minx || _minpos.y != miny || _maxpos.x != maxx || _maxpos.y != maxy) {
                _minpos.set(minx, miny);
                _maxpos.set(maxx, maxy);
                // Only the first effective range change puts the position at the range start;
                // later changes leave it where it is.
                if(!_currposInitialized) {
                    _currpos.x = minx;
                    _currpos.y = miny;
                    _currposInitialized = true;
                }
                WriteDebug("{0:X} SetRange minx {1:0.00} miny {2:0.00} maxx {3:0.00} maxy {4:0.00}",
                    GetHashCode(), minx, miny, maxx, maxy);
                NotifyEvent(Event.RangeChanged, UserInputType.None);
            }
        }

        public override void SetBounceLimit(float horizontal, float vertical)
        {
            if(_bouncelimit.x != horizontal || _bouncelimit.y != vertical) {
                _bouncelimit.set(horizontal, vertical);
                NotifyEvent(Event.SettingsChanged, UserInputType.None);
            }
        }

        public override void EnableScrolling(bool horizontal, bool vertical)
        {
            // Changes the mode only when the current axis is switched off or a disabled scroller
            // gains an axis. Horizontal wins when both are requested: Disabled with (true, true)
            // becomes Horizontal, Vertical with (true, true) stays Vertical, and Horizontal with
            // (false, true) becomes Vertical.
            if((_scrollMode == ScrollMode.Horizontal && !horizontal) ||
               (_scrollMode == ScrollMode.Vertical && !vertical) ||
               (_scrollMode == ScrollMode.Disabled && (horizontal || vertical))) {
                _scrollMode = horizontal ? ScrollMode.Horizontal : vertical ? ScrollMode.Vertical : ScrollMode.Disabled;
                NotifyEvent(Event.SettingsChanged, UserInputType.None);
            }
        }

        protected void FireFastFling(double v)
        {
            // Maps a signed velocity on the active axis to -1, 0 or 1 for that axis and 0 for the
            // other, then passes both to the two-argument overload.
            int horiz = _scrollMode == ScrollMode.Horizontal ? Math.Sign(v) : 0;
            int vert = _scrollMode == ScrollMode.Vertical ? Math.Sign(v) : 0;
            FireFastFling(horiz, vert);
        }

        protected abstract void NotifyEvent(Event ev, UserInputType uit);
        protected abstract double GetDragStartDistanceMotionThreshold();
        protected abstract double GetStopActionThreshold();
        protected abstract double GetUserActionThresholdTouch();

        private void OnMovementStart(double x, double y) {
            // While disabled this returns before setting _movementActive, so later touch moves
            // keep trying to start a movement.
            if(_scrollMode == ScrollMode.Disabled) return;
            WriteDebug("{0:X} OnMovementStart x {1} y {2}", GetHashCode(), x, y);
            // Timestamps come from the frame clock, not the event, so input intervals and the idle
            // limits in AnimationLoop are measured in frame time.
            _lastMoveEvent = _e.DeviceTarget.FrameTimestamp;
            _movposFirst.set(x, y);
            _movposCurr.set(x, y);
            _movementActive = true;
            NotifyEvent(Event.MovementStart, _lastUserInputType);

            state = State.Stopped;  // Do not do anything sinister. Let the touch decide what to do.
        }

        private void OnMovementEvent(float dx, float dy)
        {
            if(_scrollMode == ScrollMode.Disabled || !_movementActive) return;

            // Non-finite deltas count as no movement, so NaN or infinity cannot reach the
            // positions.
            dx = IsFinite((double)dx) ? dx : 0;
            dy = IsFinite((double)dy) ? dy : 0;

            // Accumulates the raw deltas since OnMovementStart: the pointer position for touch, or
            // the content position plus all deltas for swipes.
            _movposCurr.x += dx;
            _movposCurr.y += dy;

            double prevTime = _lastMoveEvent,
                   currTime = _e.DeviceTarget.FrameTimestamp;

            double active = Vector2.GetActive(_scrollMode, dx, dy);
            // The interval since the previous input event, handed to the velocity queue below.
            double eventDeltaT = currTime - _lastMoveEvent;
            _lastMoveEvent = currTime;

            WriteDebug(
                    "{0:X} OnMovementEvent _scrollMode {1} _lastUserInputType {2} mpc {3} mpf {4} cp {5} tp {6} state {7} dx {8} dy {9}",
                    GetHashCode(), _scrollMode, _lastUserInputType, _movposCurr, _movposFirst, _currpos, _targetpos, state, dx, dy
                );
            // While already following input, each event moves the target opposite to the pointer
            // delta. If the queue returns an easing below 1, the whole event is dropped before the
            // target or the queue see it, so where the target is moved the easing is exactly 1.
            if(state == State.UserScrolling || state == State.SmoothScrolling) {
                double easing = _velocitySampleQueue.GetUserInputEasing(active, _lastUserInputType, currTime);
                if(easing < 1.0) {
                    WriteDebug("{0:X} easing applied {1:0.000}", GetHashCode(), easing);
                    return;
                }
                _targetpos.x -= (float)(dx*easing);
                _targetpos.y -= (float)(dy*easing);
            } else {
                // From Stopped or Physics the movement has not yet taken effect. active2 is the
                // total displacement on the active axis since the first event.
                var active2 = Vector2.GetActiveDiff(_movposCurr, _movposFirst, _scrollMode);
                // A wheel step starts SmoothScrolling toward the current position minus this one
                // step and discards old velocity samples.
                if(_lastUserInputType == UserInputType.MouseWheel) {
                    state = State.SmoothScrolling;
                    // Assigned after the state change because starting the loop sets this to the
                    // current frame; here it is backdated to the previous input event.
                    _animationLoopStartTime = prevTime;
                    _targetposPrev.set(_targetpos.x, _targetpos.y);
                    _targetpos.x = _currpos.x - dx;
                    _targetpos.y = _currpos.y - dy;
                    _velocitySampleQueue.Clear();
                } else if(_lastUserInputType == UserInputType.TouchPad) {
                    // Touchpad input switches to UserScrolling at once and applies the whole
                    // displacement since the first event.
                    state = State.UserScrolling;
                    _animationLoopStartTime = prevTime;
                    _targetposPrev.set(_currpos.x, _currpos.y);
                    _targetpos.x = _currpos.x - (_movposCurr.x - _movposFirst.x);
                    _targetpos.y = _currpos.y - (_movposCurr.y - _movposFirst.y);
                } else if(GetDragStartDistanceMotionThreshold() < Math.Abs(active2)) {
                    state = State.UserScrolling;
                    _animationLoopStartTime = prevTime;
                    // Below KBigThresholdBreakDistance the first jump is capped at a third of the
                    // threshold. With threshold 9 and a displacement of 15, the cap is 3 and the
                    // target is current minus min(15, 3), that is current minus 3. At 24 or more,
                    // the full displacement is applied.
                    if(Math.Abs(active2) < KBigThresholdBreakDistance) {
                        var cap = (float)(GetDragStartDistanceMotionThreshold()/3);
                        _targetpos.x = _currpos.x - Math.Min(_movposCurr.x - _movposFirst.x, cap);
                        _targetpos.y = _currpos.y - Math.Min(_movposCurr.y - _movposFirst.y, cap);
                    } else {
                        _targetpos.x = _currpos.x - (_movposCurr.x - _movposFirst.x);
                        _targetpos.y = _currpos.y - (_movposCurr.y - _movposFirst.y);
                    }
                    // Setting this to the current position makes UnprocessedUserScrollDelta report
                    // the whole initial jump on the first frame.
                    _targetposPrev.set(_currpos.x, _currpos.y);
                }
            }

            // Wheel and touchpad targets are clamped to the range; touch targets are not, so a
            // drag can pull into overscroll.
            if(_lastUserInputType == UserInputType.MouseWheel || _lastUserInputType == UserInputType.TouchPad) {
                _targetpos.ClampActive(_minpos, _maxpos, _scrollMode);
            }

            // The queue gets the delta in content direction (sign inverted), on the active axis
            // only, with the interval since the previous event.
            _velocitySampleQueue.NotifyUserInput(Vector2.GetActive(_scrollMode, -dx, -dy), eventDeltaT, _lastMoveEvent, _lastUserInputType, currTime);
            WriteDebug("{0:X} OnMovementEvent exit tp {1} tpp {2}", GetHashCode(), _targetpos, _targetposPrev);
        }

        private void OnMovementEnd(float dx, float dy, bool allowMomentum = true)
        {
            WriteDebug("{0:X} OnMovementEnd dx {1} dy {2} allowMomentum: {3}, state: {4}", GetHashCode(), dx, dy, allowMomentum, state);
            // Disabled scrolling leaves both _movementActive and the state untouched.
            if(_scrollMode == ScrollMode.Disabled) return;

            dx = IsFinite((double)dx) ? dx : 0;
            dy = IsFinite((double)dy) ? dy : 0;

            float offset, over;
            // Overscroll is measured only on the axis being scrolled.
            if(_scrollMode == ScrollMode.Horizontal) GetX(out offset, out over);
            else GetY(out offset, out over);

            // Any overscroll at release goes to Physics regardless of allowMomentum, so the
            // physics step can bring the position back.
            if(Math.Abs(over) > 0) {
                state = State.Physics;
                _targetpos.x -= dx;
                _targetpos.y -= dy;
            } else if(allowMomentum && (state == State.UserScrolling || state == State.Physics) && _lastUserInputType != UserInputType.MouseWheel) {
                state = State.Physics;
                _targetpos.x -= dx;
                _targetpos.y -= dy;
            } else {
                state = State.Stopped;
                // Clearing the samples keeps a later fling from reusing stale velocity.
                _velocitySampleQueue.Clear();
            }

            if(_lastUserInputType == UserInputType.MouseWheel || _lastUserInputType == UserInputType.TouchPad) {
                _targetpos.ClampActive(_minpos, _maxpos, _scrollMode);
            }
            // After this, the next touch move or swipe starts a fresh movement.
            _movementActive = false;
            NotifyEvent(Event.MovementEnd, _lastUserInputType);

            WriteDebug("{0:X} OnMovementEnd exit uit {1} tp {2} tpp {3} state {4}", GetHashCode(), _lastUserInputType, _targetpos, _targetposPrev, state);
        }

        public override bool IsStopped()
        {
            return state == State.Stopped;
        }

        public override bool ScrollToIfStopped(float x, float y)
        {
            // Returns false without moving while any drag or animation is running.
            if(state != State.Stopped) return false;
            ScrollTo(x, y);
            return true;
        }

        public override void ScrollTo(float x, float y)
        {
            // Non-finite coordinates keep the current value. Negative ones become 0, and no upper
            // bound or range clamp is applied.
            x = IsFinite((double)x) ? x : _currpos.x;
            y = IsFinite((double)y) ? y : _currpos.y;
            // Stopping the state and aligning target and previous target with the new position
            // cancels any drag or animation and leaves UnprocessedUserScrollDelta at 0.
            state = State.Stopped;
            _movementActive = false;
            _currpos.set(Math.Max(0, x), Math.Max(0, y));
            _targetpos.set(_currpos.x, _currpos.y);
            _targetposPrev.set(_currpos.x, _currpos.y);
            WriteDebug("{0:X} ScrollTo cp {1}", GetHashCode(), _currpos);

            OnChanged();
        }
        public override void SmoothScrollTo(float x, float y)
        {
            x = IsFinite((double)x) ? x : _currpos.x;
            y = IsFinite((double)y) ? y : _currpos.y;
            // Ignored during a drag, where input owns the target; from Physics or Stopped it takes
            // over.
            if(state != State.UserScrolling) {
                state = State.SmoothScrolling;
                _targetpos.set(x, y);
                // Only the active coordinate is clamped to the range.
                _targetpos.ClampActive(_minpos, _maxpos, _scrollMode);
                WriteDebug("{0:X} SmoothScrollTo cp {1} tp {2}", GetHashCode(), _currpos, _targetpos);
            }
        }


        public override bool CanShift { get { return true; } }

        public override bool ShiftBy(float dx, float dy)
        {
            // Non-finite deltas are rejected with false before any state changes.
            if(!IsFinite((double)dx) || !IsFinite((double)dy)) {
                return false;
            }
            WriteDebug("{0:X} ShiftBy cp {1} tp {2} dx {3:0.00} dy {4:0.00}", GetHashCode(), _currpos, _targetpos, dx, dy);
            // Current, target and previous target all move together, so a running animation keeps
            // its remaining distance and UnprocessedUserScrollDelta is unchanged. Nothing is
            // clamped.
            _currpos.x += dx;
            _currpos.y += dy;

            _targetpos.x += dx;
            _targetpos.y += dy;
            _targetposPrev.x += dx;
            _targetposPrev.y += dy;

            // Subclasses see only the active-axis part of the shift.
            OnShifted(Vector2.GetActive(_scrollMode, (double)dx, (double)dy));

            OnChanged();
            return true;
        }

        protected virtual void OnShifted(double dp)
        {
        }

        public override void SmoothScrollToAdditive(float dx, float dy)
        {
            WriteDebug("{0:X} SmoothScrollToAdditive cp {1} tp {2} dx {3:0.00} dy {4:0.00}", GetHashCode(), _currpos, _targetpos, dx, dy);
            // Adds to the pending target rather than the current position, so repeated calls
            // accumulate: a target of 100 plus two calls of +50 aims at 200. Like SmoothScrollTo,
            // it is ignored during a drag.
            SmoothScrollTo(_targetpos.x + dx, _targetpos.y + dy);
        }

        protected State prevState {
            get {
                return _prevState;
            }
        }

        protected State state {
            get {
                return _state;
            }
            set {
                // A real transition records the previous state and the start time of the new one,
                // and resets the per-state frame counter that limits Physics logging.
                if(value != _state) {
                    _prevState = _state;
                    _state = value;
                    _currentStateStartTime = _e.DeviceTarget.FrameTimestamp;
                    _animationLoopIterationCountSameState = 0;
                }
                // Any non-Stopped assignment, even a repeated one, makes sure the frame loop runs.
                // Assigning Stopped does not deregister the loop; AnimationLoop returns false on
                // its next frame instead.
                if(value != State.Stopped) StartAnimationLoop();
            }
        }

        private void StopAnimationLoop()
        {
            // Deregisters the frame callback only if it is registered.
            if(_animationLoopActive) {
                _e.DeviceTarget.DeregisterFrameCall(AnimationLoop);
                _animationLoopActive = false;
                WriteDebug("{0:X} StopAnimationLoop", GetHashCode());
            }
        }

        private void StartAnimationLoop()
        {
            // The guard means repeated state assignments register the callback only once.
            if(_animationLoopActive) return;

            WriteDebug("{0:X} StartAnimationLoop", GetHashCode());
            _animationLoopActive = true;
            _e.DeviceTarget.RegisterFrameCall(AnimationLoop);
            // Timing restarts at the current frame, so the first dt is measured from here, and old
            // velocity samples are dropped.
            _animationLoopStartTime = _e.DeviceTarget.FrameTimestamp;
            _animationLoopPrevTime = _animationLoopStartTime;
            _velocitySampleQueue.Clear();
        }

        /// <summary>
        /// Keeps per-frame position deltas from the last KMaxSeconds to estimate velocity. It also
        /// classifies recent input as a direction of -1, 0 or 1 (the user action) and clears the
        /// samples when that direction or the input type changes.
        /// </summary>
        protected class VelocitySampleQueue {
            public VelocitySampleQueue(double stopActionThreshold, double userActionThresholdTouch)
            {
                sampleList = new List<Sample>();
                CurrentUserAction = 0;
                PrevUserAction = 0;
                _stopActionThreshold = stopActionThreshold;
                _userActionThresholdTouch = userActionThresholdTouch;
                _currentUIT = UserInputType.None;
                _accUserInputDP = 0;
                _accUserInputDT = 0;
                _accUserInputTM = _timeLastClear = 0;
            }

            public void Clear()
            {
                sampleList.Clear();
            }

            /// <summary>
            /// Velocity is the summed displacement over the summed time, not an average of
            /// per-sample speeds. Samples (10, 0.016) and (12, 0.017) give 22 / 0.033, about 667
            /// per second; an empty queue gives 0.
            /// </summary>
            public double GetVelocity()
            {
                double dp, dt;
                GetTotal(out dp, out dt);
                return dt != 0 ? dp/dt : 0;
            }

            private void GetTotal(out double tdp, out double tdt)
            {
                tdp = 0;
                tdt = 0;

                foreach(var sample in sampleList) {
                    tdp += sample.dp;
                    tdt += sample.dt;
                }
            }

            /// <summary>
            /// Returns the sign of the average speed, with a dead zone: the configured threshold
            /// for touch, 250 for touchpad, and 0 for any other type. A touchpad delta of 3 over
            /// 0.016 s is 187.5 per second, at or below 250, so it yields 0.
            /// </summary>
            private double GetUserAction(double dp, double dt, UserInputType uit)
            {
                var avel = dt <= 0 ? 0 : dp/dt;
                double threshold = 0;
                switch(uit) {
                default:
                    threshold = 0;
                    break;

                case UserInputType.Touch:
                    threshold = _userActionThresholdTouch;
                    break;

                case UserInputType.TouchPad:
                    threshold = 250;
                    break;
                }
                if(Math.Abs(avel) <= threshold) avel = 0;
                return Math.Sign(avel);
            }

            public void AddSample(double dp, double dt, double t, UserInputType uit)
            {
                // Frames with non-positive dt are dropped. Samples older than KMaxSeconds before t
                // are evicted. Zero-movement samples are kept and pull the velocity toward 0.
                if(dt <= 0) return;

                while(sampleList.Count > 0 && t - sampleList[0].t > KMaxSeconds) sampleList.RemoveAt(0);
                sampleList.Add(new Sample(dp, dt, t));
            }

            public double GetUserInputEasing(double dp, UserInputType uit, double now)
            {
                double easing = 1.0;

                // Returns less than 1 only under these conditions: touchpad input, a small delta
                // (|dp| < 3), arrival within KMaxSeconds of a sample clear, a current action of 0
                // and a nonzero previous action. The value rises linearly from 0 to 1 across that
                // window, so 0.04 s after the clear gives 0.4.
                if(uit == UserInputType.TouchPad &&
                    CurrentUserAction == 0 &&
                    PrevUserAction != 0 && 
                    (now - _timeLastClear) < KMaxSeconds &&
                    Math.Abs(dp) < 3)
                {
                    easing = Clamp((now - _timeLastClear)/KMaxSeconds, 0, 1);
                }

                return easing;
            }

            /// <summary>
            /// Runs once per input event after the target is updated, and decides whether the
            /// velocity samples still describe the same gesture.
            /// </summary>
            public void NotifyUserInput(double dp, double dt, double t, UserInputType uit, double now)
            {
                // Events shorter than 1 ms or smaller than 1 unit are not classified alone but
                // added to an accumulator. It restarts when its sign differs from the delta or it
                // is older than KMaxSeconds; the restart time is taken when it is empty.
                if(dt < 0.001 || Math.Abs(dp) < 1) {
                    if(Math.Sign(_accUserInputDP) != Math.Sign(dp) || now - _accUserInputTM > KMaxSeconds) {
                        _accUserInputDT = 0;
                        _accUserInputDP = 0;
                    }

                    if(_accUserInputDP == 0) _accUserInputTM = now;
                    _accUserInputDP += dp;
                    _accUserInputDT += dt;
                    if(_debug) {
                        Base.Log.WriteDebug($"NUI acc dp {_accUserInputDP:+0;-#} dt {_accUserInputDT:0.000}");
                    }
                    return;
                }

                double compdp, compdt;
                GetTotal(out compdp, out compdt);


                // prevAction is the direction of the samples collected so far. currAction covers
                // this event plus any accumulated small ones, which are consumed here.
                double prevAction = GetUserAction(compdp, compdt, uit);
                if(Math.Sign(_accUserInputDP) != Math.Sign(dp) || now - _accUserInputTM > KMaxSeconds) {
                    _accUserInputDT = 0;
                    _accUserInputDP = 0;
                }
                double currAction = GetUserAction(dp + _accUserInputDP, dt + _accUserInputDT, uit);

                if(_debug) {
                    Base.Log.WriteDebug($"NUI velocity queue nui tua {prevAction:+0;-#}\u00a0cua {currAction:+0;-#} uit {uit} dp {dp+_accUserInputDP:+0;-#} dt {dt+_accUserInputDT:0.000} tspeed {compdp/compdt} cspeed {(dp+_accUserInputDP)/(dt+_accUserInputDT)}");
                }

                _accUserInputDP = 0;
                _accUserInputDT = 0;

                bool clearOldSamples = false;
                // Samples are cleared when the input type changes or the direction changes. The
                // exception is a touch starting from rest, which clears them only if its delta
                // exceeds the stop-action threshold.
                if(uit != _currentUIT) {
                    clearOldSamples = true;
                } else if(prevAction != currAction) {
                    clearOldSamples = true;
                    if(prevAction == 0 && uit == UserInputType.Touch) {
                        clearOldSamples = Math.Abs(dp) > _stopActionThreshold;
                    }
                }

                if(clearOldSamples) {
                    if(_debug) {
                        Base.Log.WriteDebug("NUI velocity queue cleared");
                    }
                    sampleList.Clear();
                    _timeLastClear = now;
                }
                // PrevUserAction changes only when the action changes, so it holds the last
                // different direction, which GetUserInputEasing checks.
                if(currAction != CurrentUserAction) PrevUserAction = CurrentUserAction;
                CurrentUserAction = currAction;

                _currentUIT = uit;
            }

            public double PrevUserAction;
            public double CurrentUserAction;
            private List<Sample> sampleList;
            /// <summary>
            /// Seconds used for the sample window, the small-delta accumulator lifetime and the
            /// touchpad easing ramp.
            /// </summary>
            const double KMaxSeconds = 0.100;
            
            private struct Sample {
                public Sample(double deltap, double deltat, double tm)
                {
                    dp = deltap;
                    dt = deltat;
                    t = tm;
                }
                
                public double t,
                            dp,
                            dt;
            }

            private double _stopActionThreshold;
            private double _userActionThresholdTouch;
            private double _accUserInputTM;
            private double _accUserInputDP;
            private double _accUserInputDT;
            private UserInputType _currentUIT;
            private double _timeLastClear;
            private bool _debug = false;
        }

        /// <summary>
        /// The active helpers read or write x in Horizontal mode and y in Vertical mode; in
        /// Disabled mode they read 0 and write nothing.
        /// </summary>
        protected struct Vector2 : IEquatable<Vector2> {
            public float x, y;

            public override string ToString()
            {
                return $"[{x:0.0} : {y:0.0}]";
            }

            public void set(double cx, double cy)
            {
                x = (float)cx;
                y = (float)cy;
            }

            public double GetActive(ScrollMode sm)
            {
                return GetActive(sm, x, y);
            }

            public void SetActive(double p, ScrollMode sm)
            {
                switch(sm) {
                case ScrollMode.Horizontal:
                    this.x = (float)p;
                    break;

                case ScrollMode.Vertical:
                    this.y = (float)p;
                    break;
                }
            }

            public double GetClampActive(Vector2 mn, Vector2 mx, ScrollMode sm)
            {
                // Clamps only the active coordinate; 520 against a range of 0..500 gives 500.
                return Clamp(GetActive(sm), mn.GetActive(sm), mx.GetActive(sm));
            }

            public void ClampActive(Vector2 mn, Vector2 mx, ScrollMode sm)
            {
                SetActive(GetClampActive(mn, mx, sm), sm);
            }

            public static double GetActiveDiff(Vector2 a, Vector2 b, ScrollMode sm)
            {
                return a.GetActive(sm) - b.GetActive(sm);
            }

            public static double GetActive(ScrollMode sm, double x, double y)
            {
                double ret = 0;
                switch(sm) {
                case ScrollMode.Horizontal:
                    ret = x;
                    break;

                case ScrollMode.Vertical:
                    ret = y;
                    break;

                default:
                    ret = 0;
                    break;
                }
                return ret;
            }

            public bool Equals(Vector2 other)
            {
                // Exact float comparison; AnimationLoop uses it to see that the current position
                // has reached the target on both axes.
                return this.x == other.x && this.y == other.y;
            }

            public static bool operator ==(Vector2 lhs, Vector2 rhs)
            {
                return lhs.Equals(rhs);
            }

            public static bool operator !=(Vector2 lhs, Vector2 rhs)
            {
                return !lhs.Equals(rhs);
            }
        }

        /// <summary>
        /// Stopped lets AnimationLoop end, UserScrolling follows an input-driven target,
        /// SmoothScrolling eases toward a target, and Physics runs the overridable post-release
        /// step.
        /// </summary>
        protected enum State {
            Stopped = 0,
            UserScrolling,
            SmoothScrolling,
            Physics
        }

        protected enum Event {
            SettingsChanged = 0,
            RangeChanged,
            MovementStart,
            MovementEnd
        }

        protected enum ScrollMode {
            Disabled = 0,
            Horizontal,
            Vertical
        }

        protected enum UserInputType {
            None = 0,
            Touch,
            MouseWheel,
            TouchPad
        }

        /// <summary>
        /// Touch displacement at or above this applies fully on the first drag frame instead of the
        /// capped jump.
        /// </summary>
        private const double KBigThresholdBreakDistance = 24;
        /// <summary>
        /// Per-second rate factor for SmoothScrolling's approach to its target.
        /// </summary>
        private const double KSmoothScrollingCoeff = 12;
        /// <summary>
        /// Seconds of wheel inactivity after which AnimationLoop ends a UserScrolling movement.
        /// </summary>
        private const double KMouseWheelWaitTime = 0.2;

        protected Engine _e;
        protected Widget _widget;
        private State _state, _prevState;
        private double _currentStateStartTime;
        protected bool _animationLoopActive;
        protected double _animationLoopStartTime;
        protected double _animationLoopPrevTime;
        protected int _animationLoopIterationCountSameState;
        protected VelocitySampleQueue _velocitySampleQueue;
        protected bool _currposInitialized;
        /// <summary>
        /// _bouncelimit is stored and change-notified here; nothing else in this class reads it.
        /// </summary>
        protected Vector2 _minpos, _maxpos, _bouncelimit;
        protected Vector2 _currpos, _targetpos;
        /// <summary>
        /// The target as of the last processed frame.
        /// </summary>
        private Vector2 _targetposPrev;
        protected Vector2 _movposFirst, _movposCurr;
        protected UserInputType _lastUserInputType;
        protected bool _movementActive;
        /// <summary>
        /// Frame timestamp of the last input event, used for event intervals and the idle limits in
        /// AnimationLoop.
        /// </summary>
        private double _lastMoveEvent;
        protected ScrollMode _scrollMode;


        protected virtual double ProcessFrameUserScrolling(double dt, double p0)
        {
            // Jumps straight to the target clamped to the range. In this base form a drag never
            // shows overscroll, even though touch targets are left unclamped.
            return _targetpos.GetClampActive(_minpos, _maxpos, _scrollMode);
        }

        /// <summary>
        /// Covers a fixed fraction of the remaining distance each frame and snaps and stops within
        /// 0.25. With p0 0, target 100 and dt 0.016, the step is 100 * 12 * 0.016 = 19.2, so p1 is
        /// 19.2.
        /// </summary>
        protected virtual double ProcessFrameSmoothScrolling(double dt, double p0)
        {
            double retVal = p0;
            double tp = _targetpos.GetActive(_scrollMode);
            WriteDebug("{0:X} smooth scroll p0 {1:0.00} tp {2:0.00}", GetHashCode(), p0, tp);
            if(Math.Abs(tp - p0) < 0.25) {
                retVal = tp;
                state = State.Stopped;
            } else {
                double diff = tp - p0;
                double d1 = diff*KSmoothScrollingCoeff*dt;
                if(Math.Sign(diff) != Math.Sign(d1)) d1 = diff;
                retVal = p0 + d1;
            }
            return retVal;
        }

        /// <summary>
        /// Stops at once without moving, so unless overridden a release never continues with
        /// momentum.
        /// </summary>
        protected virtual double ProcessFramePhysics(double dt, double p0)
            { state = State.Stopped; return p0; }

        protected double UnprocessedUserScrollDelta {
            get {
                // The target's movement since the last frame; a drag that moved the target from
                // 200 to 180 gives -20.
                return _targetpos.GetActive(_scrollMode) - _targetposPrev.GetActive(_scrollMode);
            }
        }

        protected static bool IsFinite(double x)
        {
            return !Double.IsInfinity(x) && !Double.IsNaN(x);
        }

        /// <summary>
        /// Used for recovery: the preferred value if finite, else the active range start if finite,
        /// else 0.
        /// </summary>
        private double FinitePositionOr(double preferred)
        {
            if(IsFinite(preferred)) return preferred;
            double fallback = _minpos.GetActive(_scrollMode);
            return IsFinite(fallback) ? fallback : 0;
        }

        /// <summary>
        /// Per-frame callback. It advances the active coordinate one step for the current state and
        /// returns whether it should keep running.
        /// </summary>
        private bool AnimationLoop(double frameTimestamp)
        {
            double dt = frameTimestamp - _animationLoopPrevTime;
            _animationLoopPrevTime = frameTimestamp;

            // Frames with no elapsed time do nothing but keep the loop alive; a backward clock is
            // logged as a warning.
            if(dt <= 0) {
                if(dt < 0) {
                    WriteWarning("{0:X} AnimationLoop went {1}s backwards in time!", GetHashCode(), dt);
                }
                return true;
            }
            // Counts frames since the last state change; Physics logging is limited to the first
            // of them.
            _animationLoopIterationCountSameState++;

            var p0 = _currpos.GetActive(_scrollMode);
            // A non-finite stored position is replaced with the range start, or 0, and the state
            // stops.
            if(!IsFinite(p0)) {
                WriteWarning("{0:X} AnimationLoop read non-finite position {1} in state {2}; recovering", GetHashCode(), p0, state);
                p0 = FinitePositionOr(p0);
                _currpos.SetActive(p0, _scrollMode);
                state = State.Stopped;
            }
            if(state != State.Physics || _animationLoopIterationCountSameState <= 1) {
                WriteDebug("{0:X} AnimationLoop enter {1} [{2}] p0 {3:0.00} | v {4} | dt {5:0.000} | cp {6} tp {7}", GetHashCode(), state, prevState, p0, _velocitySampleQueue.GetVelocity(), dt, _currpos, _targetpos);
            }
            double p1 = p0;
            
            switch(state) {
                case State.UserScrolling:
                    p1 = ProcessFrameUserScrolling(dt, p0);
                    break;

                case State.SmoothScrolling:
                    p1 = ProcessFrameSmoothScrolling(dt, p0);
                    break;

                case State.Physics:
                    p1 = ProcessFramePhysics(dt, p0);
                    break;
            }

            // A non-finite step result falls back to the previous position, or the range start,
            // and the state stops.
            if(!IsFinite(p1)) {
                WriteWarning("{0:X} AnimationLoop computed non-finite position {1} in state {2}; stopping", GetHashCode(), p1, state);
                p1 = FinitePositionOr(p0);
                state = State.Stopped;
            }

            // Copied after the step, so the hook above saw the target's movement since the
            // previous frame.
            _targetposPrev.set(_targetpos.x, _targetpos.y);
            _currpos.SetActive(p1, _scrollMode);

            // Velocity comes from the position actually applied rather than raw input, and a zero
            // step still adds a sample.
            _velocitySampleQueue.AddSample(p1 - p0, dt, frameTimestamp, _lastUserInputType);
            if(Math.Abs(p1 - p0) > 0) {
                OnChanged();
            }


            if(state != State.Physics || _animationLoopIterationCountSameState <= 1) {
                WriteDebug("{0:X} AnimationLoop exit {1} [{2}] p {3:0.00} -> {4:0.00} | v {5} | cp {6} tp {7} r {8} {9}", GetHashCode(), state, prevState, p0, p1, _velocitySampleQueue.GetVelocity(), _currpos, _targetpos, _minpos, _maxpos);
            }

            // Ends a UserScrolling movement when the current position exactly equals the target on
            // both axes, or when input has been idle longer than a limit: 0.2 s for wheel and 1 s
            // for touchpad. Touch's limit of 0 disables the idle test, and other types never time
            // out.
            if(state == State.UserScrolling) {
                var et = frameTimestamp - _lastMoveEvent;
                double inactivityLimit = Double.PositiveInfinity;
                switch(_lastUserInputType) {
                    case UserInputType.MouseWheel:
                        inactivityLimit = KMouseWheelWaitTime;
                        break;

                    case UserInputType.TouchPad:
                        inactivityLimit = 1;
                        break;

                    case UserInputType.Touch:
                        inactivityLimit = 0;
                        break;
                }
                if(_currpos == _targetpos || (inactivityLimit > 0 && et > inactivityLimit)) {
                    OnMovementEnd(0, 0);
                }
            }
            // Returning false once the state is Stopped ends the loop; StartAnimationLoop can
            // register it again later.
            _animationLoopActive = state != State.Stopped;
            return _animationLoopActive;
        }

        public static double Clamp(double p, double mn, double mx)
        {
            // Clamp(520, 0, 500) gives 500, Clamp(-3, 0, 500) gives 0, and values inside the range
            // pass through.
            return p < mn ? mn : (p > mx ? mx : p);
        }
    }
}
