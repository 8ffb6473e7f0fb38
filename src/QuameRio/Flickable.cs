/*
 * Implements kinetic scrolling over two independent axes, each kept in a Dimension that holds its
 * range, last pointer position, latest step and animation state. Touch moves and swipes go through
 * mousetrack into Track or AddTrack, which move currpos and damp movement past either end. On
 * release, takeoff starts an exponential-decay glide from the last step's velocity and registers
 * takeoff2 as a per-frame callback. Each frame, takeoff3 moves an axis from gliding (Normal) to
 * BounceSlow (precomputed overshoot samples) to BounceBack (a tweened return to the edge). Smooth
 * scrolls use jumpto2/jumpto3 instead, and touch start, tracking, ScrollTo and SmoothScrollTo
 * first deregister both frame callbacks.
 */
using System;
using System.Collections.Generic;

namespace QuameRio
{
  public class Flickable: FlickableBase
  {
    /// <summary>
    /// When pagebased is true, Track and AddTrack skip the overshoot damping. The strings are what
    /// Dimension.ToString returns.
    /// </summary>
    public Flickable(Engine e, Widget w, bool pagebased = false)
    {
      _e = e;
      _pagebased = pagebased;
      _x = new Dimension(_pagebased, "x: ");
      _y = new Dimension(_pagebased, "y: ");
    }
    public override PointF Position
    {
      get
      {
        return new PointF(_x.currpos, _y.currpos);
      }
    }
    /// <summary>
    /// Splits the position into an offset clamped to the range and the overshoot past it. With min
    /// 0 and max 500, a position of 530 gives offset 500 and over 30, and -20 gives offset 0 and
    /// over -20.
    /// </summary>
    public override void GetX(out float offset, out float over)
    {
      float pos = _x.currpos;
      if (pos < _x.minpos)
      {
        offset = _x.minpos;
        over = pos - _x.minpos;
      }
      else if (pos > _x.maxpos)
      {
        offset = _x.maxpos;
        over = pos - _x.maxpos;
      }
      else
      {
        offset = pos;
        over = 0;
      }
    }
    public override void GetY(out float offset, out float over)
    {
      float pos = _y.currpos;
      if (pos < _y.minpos)
      {
        offset = _y.minpos;
        over = pos - _y.minpos;
      }
      else if (pos > _y.maxpos)
      {
        offset = _y.maxpos;
        over = pos - _y.maxpos;
      }
      else
      {
        offset = pos;
        over = 0;
      }
    }
    /// <summary>
    /// The comparisons include equality, so an axis that has overshot an edge still counts as at
    /// that edge.
    /// </summary>
    public override bool XIsAtStart { get { return _x.currpos <= _x.minpos; } }
    public override bool YIsAtStart { get { return _y.currpos <= _y.minpos; } }
    public override bool XIsAtEnd { get { return _x.currpos >= _x.maxpos; } }
    public override bool YIsAtEnd { get { return _y.currpos >= _y.maxpos; } }

    public override void TouchStart(TouchStartEvent ev)
    {
      _pressed = true;
      _x.isscrolling = false;
      _y.isscrolling = false;
      _x.userscroll = true;
      _y.userscroll = true;
      // True if either axis was still moving when the finger came down. TouchDone then blocks the
      // release, so the tap that stops a glide is not also a click.
      _ignoreclick = !(_x.stopped && _y.stopped);
      _x.stopped = true;
      _y.stopped = true;

      // firstpos anchors the lock-threshold test, and lastpos is the reference for the first
      // tracked delta.
      _x.firstpos = _x.lastpos = ev.X;
      _y.firstpos = _y.lastpos = ev.Y;
      _lasttime = DateTime.Now;
      kill_any_animation_in_progress();
    }

    public override void TouchDone(TouchDoneEvent ev)
    {
      // A release with no matching press is ignored.
      if (!_pressed)
        return;
      _pressed = false;
      // _lasttime only advances on tracked steps, so holding still for more than 150 ms before
      // lifting cancels the glide.
      if ((DateTime.Now-_lasttime).TotalMilliseconds>150) {
        _x.stopped = true;
        _y.stopped = true;
			}
      // The release is marked blocked when this gesture scrolled or interrupted motion. A null
      // event is allowed.
      if (_ignoreclick || (_x.isscrolling || _y.isscrolling)) {
        if (ev != null)
          ev.Block = true;
      }
      takeoff();
    }

    /// <summary>
    /// x and y are deltas. Adding them to lastpos makes a virtual pointer position, so swipes reuse
    /// the touch tracking math. A null phase is treated as a non-swipe step: it is clamped to the
    /// range and clears userscroll afterwards. The Final phase starts the glide.
    /// </summary>
    public override void Swipe(float x, float y, WheelPhase? phase)
    {
      _x.userscroll = true;
      _y.userscroll = true;
      x += _x.lastpos;
      y += _y.lastpos;

      _x.UpdateIsScrolling(x);
      _y.UpdateIsScrolling(y);
      mousetrack(x, y, DateTime.Now, phase != null);
      if (phase != null && phase.Value == WheelPhase.Final)
        takeoff();
      if (phase == null) {
        _x.userscroll = false;
        _y.userscroll = false;
      }
    }

    /// <summary>
    /// True only while pressed, and only once the move is more than kLockThreshold (10) pixels from
    /// the press point on an enabled axis.
    /// </summary>
    public override bool CheckTouchMove(TouchMoveEvent ev)
    {
      if (!_pressed)
        return false;
      return _x.WouldScroll(ev.X) || _y.WouldScroll(ev.Y);
    }

    public override bool WouldConsumeHorizontalTouchMove(TouchMoveEvent ev)
    {
      return _x.WouldScroll(ev.X);
    }

    public override bool WouldConsumeVerticalTouchMove(TouchMoveEvent ev)
    {
      return _y.WouldScroll(ev.Y);
    }

    public override void DoTouchMove(TouchMoveEvent ev)
    {
      if (!_pressed)
        return;
      _x.UpdateIsScrolling(ev.X);
      _y.UpdateIsScrolling(ev.Y);
      mousetrack(ev.X, ev.Y, DateTime.Now, true);
    }

    /// <summary>
    /// The same four-part test that ends the frame callbacks.
    /// </summary>
    public override bool IsStopped()
    {
      return _x.state == State.Normal && _x.stopped && _y.state == State.Normal && _y.stopped;
    }

    public override bool ScrollToIfStopped(float x, float y)
    {
      if (_x.state == State.Normal && _x.stopped && _y.state == State.Normal && _y.stopped) {
        ScrollTo(x, y);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Positions are taken as given, with no clamping to the range set by SetRange.
    /// </summary>
    public override void ScrollTo(float x, float y)
    {
      kill_any_animation_in_progress();
      _x.state = _y.state = State.Normal;
      _x.stopped = _y.stopped = true;
      _x.currpos = x;
      _y.currpos = y;
      OnChanged();
    }

    /// <summary>
    /// Unlike SmoothScrollTo, this does not stop a running jump, so jumptodimadd can extend it.
    /// </summary>
    public override void SmoothScrollToAdditive(float x, float y)
    {
      jumptoadd(x, y);
    }

    public override void SmoothScrollTo(float x, float y)
    {
      kill_any_animation_in_progress();
      jumpto(x, y);
    }

    /// <summary>
    /// Only stores the limits. The current position is not adjusted until a take-off or bounce
    /// checks them.
    /// </summary>
    public override void SetRange(float minx, float miny, float maxx, float maxy)
    {
      _x.minpos = minx;
      _y.minpos = miny;
      _x.maxpos = maxx;
      _y.maxpos = maxy;
    }

    /// <summary>
    /// Overshoot is measured against bouncelimit. As the overshoot nears it, the damping factor in
    /// Track and the bounce friction in takeoff3 fall toward zero.
    /// </summary>
    public override void SetBounceLimit(float horizontal, float vertical)
    {
      _x.bouncelimit = horizontal;
      _y.bouncelimit = vertical;
    }

    public override void EnableScrolling(bool horizontal, bool vertical)
    {
      _x.enabled = horizontal;
      _y.enabled = vertical;
    }

    public override bool UserScroll { get { return _x.userscroll || _y.userscroll; } }

    #region Private Data
    protected Engine _e;
    bool _pagebased;
    bool _ignoreclick;
    bool _pressed;
    const double kFriction = 0.9925;          // Divide kickoff velocity with time in seconds to get factor by which the velocity is reduced per second
    const int kStoppedThreshold = 4;            // In a mouse up event, the finger movement required to be considered stopped
    const int kLockThreshold = 10;              // Required pixel distance from beginning of drag before the drag is considered an swipe
    public const double kBounceLimit = 0.75;         // If the drag is over the limit, the drag is multiplied by a curve that ends in 'bounce limit' if the drag continues infinitely.
    const double kBounceTime = 400;           // milliseconds, factor of.
    const double kJumpTime = 300;             // milliseconds
    /// <summary>
    /// Equals e^kP, since 250 times ln 0.9875 is about -3.1447. So kW^t is the velocity factor
    /// after t seconds in the glide formula, and kQ is about 1/kP.
    /// </summary>
    static readonly double kW = Math.Pow(0.9875, 250.0);
    const double kP = -3.1447;
    const double kQ = -0.317996;
    Dimension _x, _y;
    bool _needdraw;
    DateTime _lasttime;
    double _timeStep;
    #endregion

    /// <summary>
    /// Animation phase of one axis.
    /// </summary>
    enum State { Normal = 0, BounceSlow = 1, BounceBack = 2, JumpTo = 3 }
    /// <summary>
    /// Per-axis tracking and animation state shared by input handling and the frame callbacks.
    /// </summary>
    class Dimension
    {
      string which;
      bool pagebased;
      public bool enabled;                        // Is this dimension scrollable?
      public double bouncelimit;
      public float maxpos;
      public float minpos;
      public float firstpos;
      public bool isscrolling;                    // Was user scrolling?
      public float lastpos;
      /// <summary>
      /// Movement applied by the latest tracking step. takeoff divides it by _timeStep to get the
      /// launch velocity.
      /// </summary>
      public float diffpos;
      public float currpos;
      public bool userscroll;

      // Animation.
      public bool stopped = true;

      //  Initial input (valid in state Normal,BounceBack,JumpTo)
      public double initialpos;                   // The real initial position (not of getpos, which is exponential), of the take off
      public double initialvelocity;              // The initial velocity
      public DateTime initialtime;                // The time of the take off

      // Current state
      public State state;

      // Destination position (valid in state JumpTo or BounceSlow).
      public float destpos;

      // Below only valid in JumpTo
      public double jumpToAnimationLengthInMilliseconds;  // How much the animation should take. Should be kJumpTime, but can be less if we're continoung previous jumpTos.

      // Precomputed positions of the slow-down phase of a bounce (valid in state BounceSlow).
      public List<float> slowdata = new List<float>();

      public Dimension(bool pagebased, string which) { this.pagebased = pagebased;  this.which=which; }

      public override string ToString()
      { return which; }

      /// <summary>
      /// Time since the current jump began, or 0 when the axis is not jumping.
      /// </summary>
      public double MillisecondsPassedSinceJumpStart()
      {
        if (state != State.JumpTo)
          return 0.0;

        return (DateTime.Now - initialtime).TotalMilliseconds;
      }

      public bool WouldScroll(float v)
      {
        return Math.Abs(v-firstpos)>kLockThreshold && enabled;
      }

      /// <summary>
      /// Once past the lock threshold, isscrolling takes the axis's enabled flag. Only TouchStart
      /// resets it.
      /// </summary>
      public void UpdateIsScrolling(float v)
      {
        if (Math.Abs(v-firstpos)>kLockThreshold)
          isscrolling = enabled;
      }

      /// <summary>
      /// Used for samples under 5 ms apart. It undoes the previous step, adds the new delta to it
      /// and reapplies the total, so one step covers both samples. Example: diffpos 3, lastpos 100,
      /// d 96 gives currpos back by 3, diffpos 7, then forward by 7.
      /// </summary>
      public void AddTrack(float d, bool isgoodswipe)
      {
        currpos -= diffpos;
        diffpos += lastpos - d;
        lastpos = d;
        if (isgoodswipe)
        {
          // Damps movement only when it pushes further out. Example: bouncelimit 200, overshoot
          // 100 and a step of 8 give 8 × 0.5 × 0.75 = 3.
          if (diffpos>0 && currpos>maxpos)
          {
            double diff = currpos-maxpos;
            if (!pagebased)
              diffpos = (float)((diffpos)*(1-diff/bouncelimit)*kBounceLimit);
          }
          else if (diffpos<0 && currpos<minpos)
          {
            double diff = minpos-currpos;
            if (!pagebased)
              diffpos = (float)((diffpos)*(1-diff/bouncelimit)*kBounceLimit);
          }
          if (diffpos==float.MinValue)
            stopped = false;
          else
            stopped = (Math.Abs(diffpos)<=kStoppedThreshold);
        }
        else
        {
          // Non-swipe steps are clamped to the range and always leave the axis stopped.
          if (currpos+diffpos>maxpos)
            diffpos = maxpos-currpos;
          else if (currpos+diffpos<minpos)
            diffpos = minpos-currpos;
          stopped = true;
        }
        currpos += diffpos;
      }

      public void Track(float d, bool isgoodswipe)
      {
        // Pointer moving toward smaller coordinates gives a positive diffpos and increases
        // currpos.
        diffpos = lastpos - d; // Calculate
        lastpos = d;

        if (isgoodswipe) {
          if (diffpos>0 && currpos>maxpos)
          {
            double diff = currpos-maxpos;
            if (!pagebased)
              diffpos = (float)((diffpos)*(1-diff/bouncelimit)*kBounceLimit);
          }
          else if (diffpos<0 && currpos<minpos)
          {
            double diff = minpos-currpos;
            if (!pagebased)
              diffpos = (float)((diffpos)*(1-diff/bouncelimit)*kBounceLimit);
          }
          if (diffpos==float.MinValue)
            stopped = false;
          else
            stopped = (Math.Abs(diffpos)<=kStoppedThreshold);
        }
        else
        {
          if (currpos+diffpos>maxpos)
            diffpos = maxpos-currpos;
          else if (currpos+diffpos<minpos)
            diffpos = minpos-currpos;
          stopped = true;
        }
        currpos += diffpos;
      }
    }

    static TweenExponential bouncebacktween = new TweenExponential(Tween.TweenType.Out);
    static TweenExponential jumptotween = new TweenExponential(Tween.TweenType.Out);

    #region Animations
    /// <summary>
    /// Samples more than 5 ms apart start a new step and set _timeStep. Closer samples are merged
    /// by AddTrack, so velocity is never taken from a tiny interval.
    /// </summary>
    void mousetrack(float x, float y, DateTime time, bool isgoodswipe)
    {
      kill_any_animation_in_progress();
      // A repeat of the last position is dropped after the animation has already been stopped.
      if (x == _x.lastpos && y == _y.lastpos)
        return;

      double elapsed = (time-_lasttime).TotalSeconds;
      if (elapsed > 0.005)
      {
        _timeStep = elapsed;
        _lasttime = time;
        if (_x.enabled)
          _x.Track(x, isgoodswipe);
        if (_y.enabled)
          _y.Track(y, isgoodswipe);
      }
      else
      {
        if (_x.enabled)
          _x.AddTrack(x, isgoodswipe);
        if (_y.enabled)
          _y.AddTrack(y, isgoodswipe);
      }
      OnChanged();
    }

    void kill_any_animation_in_progress()
    {
      _e.DeviceTarget.DeregisterFrameCall(new UpdateHandler(takeoff2));
      _e.DeviceTarget.DeregisterFrameCall(new UpdateHandler(jumpto2));
    }

    /// <summary>
    /// Called on release or at the final swipe phase. It chooses between doing nothing, bouncing
    /// back and gliding.
    /// </summary>
    void takeoff()
    {
      _x.state = _y.state = State.Normal;
      // Caps the launch velocity: a step of 10 pixels is at most 2000 px/s.
      if (_timeStep < 0.005)
        _timeStep = 0.005;
      DateTime time = DateTime.Now;

      // If we're in bounce in both, take 2nd thought on that and make one bounce
      if (_x.currpos>_x.maxpos || _x.currpos<_x.minpos)
        InitBounceBack(_x, time, _x.currpos);
      if (_y.currpos>_y.maxpos || _y.currpos<_y.minpos)
        InitBounceBack(_y, time, _y.currpos);

      // An axis that never passed the lock threshold is not stepped, so it counts as stopped.
      if (!_x.isscrolling)
        _x.stopped = true;
      if (!_y.isscrolling)
        _y.stopped = true;

      // If we're not doing anything overall, finish
      if (_x.state == State.Normal && _x.stopped && _y.state == State.Normal && _y.stopped) {
        _x.userscroll = false;
        _y.userscroll = false;
        return;
      }

      // Axes already set up for BounceBack keep their bounce start values.
      if (_x.state == State.Normal) {		// Only initialize initial values if we are not already in final state
        _x.initialpos = _x.currpos;
        _x.initialvelocity = _x.diffpos / _timeStep;
        _x.initialtime = time;
      }
      if (_y.state == State.Normal) {		// Only initialize initial values if we are not already in final state
        _y.initialpos = _y.currpos;
        _y.initialvelocity = _y.diffpos / _timeStep;
        _y.initialtime = time;
      }

      // Check for fast scroll triggering
      if (Math.Abs(_x.initialvelocity)>=2000 || Math.Abs(_y.initialvelocity)>=2000)
        FireFastFling(_x.diffpos < 0 ? -1 : 1, _y.diffpos < 0 ? -1 : 1);

      // The first frame runs immediately. takeoff2 returns false once both axes rest.
      _e.DeviceTarget.RegisterFrameCall(new UpdateHandler(takeoff2));
      takeoff2(0);
    }

    /// <summary>
    /// Setting isscrolling makes takeoff2 step this axis even if it was never dragged past the
    /// threshold.
    /// </summary>
    void InitBounceBack(Dimension d, DateTime now, float pos)
    {
      d.isscrolling = true;
      d.state = State.BounceBack;
      d.initialpos = pos;
      d.initialtime = now;
    }

    bool takeoff2(double unused)
    {
      DateTime now = DateTime.Now;

      // Only axes that scrolled and still have motion or a bounce pending are advanced.
      if (_x.isscrolling && (_x.state != State.Normal || !_x.stopped))
        takeoff3(now, _x);
      if (_y.isscrolling && (_y.state != State.Normal || !_y.stopped))
        takeoff3(now, _y);
      if (_needdraw)
        OnChanged();

      if (_x.state == State.Normal && _x.stopped && _y.state == State.Normal && _y.stopped) {
        _x.userscroll = false;
        _y.userscroll = false;
        return false;
      }

      return true;
    }

    void takeoff3(DateTime now, Dimension d)
    {
      d.lastpos = d.currpos;

      if (d.state == State.Normal)
      {
        double tsec = (now-d.initialtime).TotalSeconds;
        // pos = initialpos + v/3.1447 × (1 − e^(−3.1447t)). The velocity decays as kW^t, so 1000
        // px/s glides at most about 318 pixels.
        d.currpos = (float)(kQ*d.initialvelocity*Math.Pow(Math.E, kP*tsec)-kQ*d.initialvelocity+d.initialpos);

        _needdraw = true;

        // If stopped, set as stopped
        if (Math.Abs(d.initialvelocity*Math.Pow(kW, tsec))<10)
          d.stopped = true;


        // Initiate bounce if we are over the limit
        if (d.currpos<d.minpos)
        {
          // Solves the glide formula for the moment it crossed minpos. Start time, velocity and
          // position are moved there, so the bounce begins exactly at the edge.
          double secs = Math.Log(((d.minpos-d.initialpos)+kQ*d.initialvelocity)/(kQ*d.initialvelocity))/kP;
          if (secs<0) secs=0;

          d.initialtime = d.initialtime.AddSeconds(secs);
          d.initialvelocity = d.initialvelocity*Math.Pow(kW, secs);
          d.initialpos = d.minpos;

          d.slowdata.Clear();

          // cmpvel is velocity per 1/250 s sample. Each sample it is reduced by 1 −
          // overshoot/bouncelimit, until it no longer moves outward by at least one pixel per
          // sample.
          double cmpvel = d.initialvelocity/250;
          double a = d.initialpos;
          d.slowdata.Add((float)a);

          do
          {
            double ar = d.minpos-a;
            double frictioncoef = 1-ar/d.bouncelimit;
            cmpvel *= frictioncoef;
            a += (float)cmpvel;
            d.slowdata.Add((float)a);
          } while (!(cmpvel>-1));

          d.state = State.BounceSlow;
          // Recursing samples the new BounceSlow state in this same frame.
          takeoff3(now, d);
        }
        else if (d.currpos>d.maxpos)
        {
          // Mirror of the minpos case for the far edge, with the loop ending once outward motion
          // drops below one pixel per sample.
          double secs = Math.Log(((d.maxpos-d.initialpos)+kQ*d.initialvelocity)/(kQ*d.initialvelocity))/kP;
          if (secs<0) secs=0;

          d.initialtime = d.initialtime.AddSeconds(secs);
          d.initialvelocity = d.initialvelocity*Math.Pow(kW, secs);
          d.initialpos = d.maxpos;

          d.slowdata.Clear();

          double cmpvel = d.initialvelocity/250;
          double a = d.initialpos;
          d.slowdata.Add((float)a);

          do
          {
            double ar = a-d.maxpos;
            double frictioncoef = 1-ar/d.bouncelimit;
            cmpvel *= frictioncoef;
            a += cmpvel;
            d.slowdata.Add((float)a);
          } while (!(cmpvel<1));

          d.state = State.BounceSlow;
          takeoff3(now, d);
        }
      }
      else if (d.state == State.BounceSlow)
      {
        // Samples are spaced 1/250 s apart. The index is capped at the last sample, so late frames
        // do not run past the list.
        int i = Math.Min((int)Math.Round((now-d.initialtime).TotalSeconds*250), d.slowdata.Count-1);
        d.currpos = d.slowdata[i];
        _needdraw = true;

        if (i == d.slowdata.Count-1)
        {
          // After the last overshoot sample, the return to the edge starts from where the
          // slow-down ended.
          InitBounceBack(d, now, d.currpos);
          takeoff3(now, d);
        }
      }
      else if (d.state == State.BounceBack)
      {
        double f = (now-d.initialtime).TotalMilliseconds;

        // After 400 ms the axis snaps to the edge. The side is chosen by whether the position is
        // at or beyond maxpos.
        if (f>=kBounceTime) {
          if (d.currpos>=d.maxpos)
            d.currpos = d.maxpos;
          else
            d.currpos = d.minpos;
        }
        else {
          f /= kBounceTime;

          if (d.currpos>=d.maxpos)
            d.currpos = (float)(d.initialpos-(d.initialpos-d.maxpos)*bouncebacktween.GetPos(f));
          else
            d.currpos = (float)(d.initialpos+(d.minpos-d.initialpos)*bouncebacktween.GetPos(f));
        }

        // Exact equality with an edge ends the bounce. It is reached either by the snap above or
        // by the tween reaching 1.
        if (d.currpos == d.maxpos || d.currpos == d.minpos) {
          d.state = State.Normal;
          d.stopped = true;
        }

        _needdraw = true;
      }
    }

    void jumptoadd(float xAdd, float yAdd)
    {
      DateTime now = DateTime.Now;

      // A new frame callback is registered only when no axis is already jumping, because a running
      // jumpto2 picks up the changed targets.
      bool addtimer = !(_x.state == State.JumpTo || _y.state == State.JumpTo);
      jumptodimadd(_y, now, yAdd);

      if (addtimer)
      {
        _e.DeviceTarget.RegisterFrameCall(new UpdateHandler(jumpto2));
        jumpto2(0);
      }
    }

    private int SignOfVal(float val) {
      if (val==0)
        return 0;
      else if (val>0)
        return 1;
      else
        return -1;
    }

    void jumptodimadd(Dimension d, DateTime now, float addToDestPosition)
    {
      if (d.state == State.JumpTo)
      {
        // If the direction reverses, or either value is zero, a full 300 ms jump restarts from the
        // current position. Otherwise, when the target lies strictly inside the range, the
        // original start time is kept and the length grows by the time already passed. Example:
        // 120 ms in, the length becomes 420 ms, leaving about 300 ms.
        if (SignOfVal(addToDestPosition)!=SignOfVal(d.destpos-d.currpos)) // We are either in another state or we should actually move somewhere else. Start

          jumptodim(d, now, d.currpos+addToDestPosition, kJumpTime);
        else if (d.destpos<d.maxpos && d.destpos>d.minpos) // We are actually going to be in normal state at end - Animate from start time
          jumptodim(d, d.initialtime, d.destpos+addToDestPosition, kJumpTime+d.MillisecondsPassedSinceJumpStart());
      }
      else
      {
        jumptodim(d, now, d.currpos+addToDestPosition, kJumpTime);
      }
    }

    void jumpto(float x, float y)
    {
      DateTime now = DateTime.Now;
      jumptodim(_x, now, x, kJumpTime);
      jumptodim(_y, now, y, kJumpTime);

      _e.DeviceTarget.RegisterFrameCall(new UpdateHandler(jumpto2));
      jumpto2(0);
    }

    // Start a jump in this dimension.
    void jumptodim(Dimension d, DateTime newTime, float newDest, double newJumpToAnimationLength)
    {
      d.isscrolling = true;
      d.state = State.JumpTo;
      d.initialpos = d.currpos;
      d.initialtime = newTime;
      // The target is clamped to the range, so with range 0–500 a request for 620 jumps to 500.
      d.destpos = Math.Min(d.maxpos, Math.Max(d.minpos, newDest));
      d.jumpToAnimationLengthInMilliseconds = newJumpToAnimationLength;
    }

    bool jumpto2(double unused)
    {
      DateTime now = DateTime.Now;

      jumpto3(now, _x);
      jumpto3(now, _y);

      if (_needdraw)
        OnChanged();

      // Returns false once both axes rest, clearing userscroll as the glide path does.
      if (_x.state == State.Normal && _x.stopped && _y.state == State.Normal && _y.stopped) {
        _x.userscroll = false;
        _y.userscroll = false;
        return false;
      }

      return true;
    }

    void jumpto3(DateTime now, Dimension d)
    {
      if (d.state == State.JumpTo)
      {
        double f = (now-d.initialtime).TotalMilliseconds;

        // At or after the animation length the axis lands exactly on destpos, which lets the
        // equality test below end the jump.
        if (f>=d.jumpToAnimationLengthInMilliseconds)
          d.currpos = d.destpos;
        else
        {
          f /= d.jumpToAnimationLengthInMilliseconds;
          d.currpos = (float)(d.initialpos+(d.destpos-d.initialpos)*jumptotween.GetPos(f));
        }

        if (d.currpos == d.destpos)
        {
          d.state = State.Normal;
          d.stopped=true;
        }

        _needdraw = true;
      }
    }
    #endregion
  }
}
