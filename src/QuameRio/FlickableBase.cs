using System;

namespace QuameRio
{
	/// <summary>
	/// A kinetic scroller as the scrolling widgets use it: Flickable (the old one) and the
	/// Flickable2 flavours. Changed fires when the position moves, FastFling with the signs of a
	/// fast fling on each axis.
	/// </summary>
	public abstract class FlickableBase
	{
		public event Action Changed;
		public event Action<int, int> FastFling;
		public event Action PhysicsMovementIsStopped;

		protected void OnChanged()
		{
			Changed?.Invoke();
		}

		protected void FireFastFling(int horizontal, int vertical)
		{
			FastFling?.Invoke(horizontal, vertical);
		}

		protected void OnPhysicsMovementIsStopped()
		{
			PhysicsMovementIsStopped?.Invoke();
		}

		public abstract PointF Position { get; }
		public abstract void GetX(out float offset, out float over);
		public abstract void GetY(out float offset, out float over);
		public abstract bool XIsAtStart { get; }
		public abstract bool YIsAtStart { get; }
		public abstract bool XIsAtEnd { get; }
		public abstract bool YIsAtEnd { get; }
		public abstract bool UserScroll { get; }

		public abstract void TouchStart(TouchStartEvent ev);
		public abstract void DoTouchMove(TouchMoveEvent ev);
		public abstract void TouchDone(TouchDoneEvent ev);
		public virtual void TouchCancel() { }
		public abstract void Swipe(float x, float y, WheelPhase? phase);
		public abstract bool CheckTouchMove(TouchMoveEvent ev);
		public abstract bool WouldConsumeHorizontalTouchMove(TouchMoveEvent ev);
		public abstract bool WouldConsumeVerticalTouchMove(TouchMoveEvent ev);

		public abstract bool IsStopped();
		public abstract bool ScrollToIfStopped(float x, float y);
		public abstract void ScrollTo(float x, float y);
		public abstract void SmoothScrollTo(float x, float y);
		public abstract void SmoothScrollToAdditive(float x, float y);
		public abstract void SetRange(float minx, float miny, float maxx, float maxy);
		public abstract void SetBounceLimit(float horizontal, float vertical);
		public abstract void EnableScrolling(bool horizontal, bool vertical);

		/// <summary>Whether the scroller can move its content without animating (ShiftBy).</summary>
		public virtual bool CanShift { get { return false; } }
		public virtual bool ShiftBy(float dx, float dy) { return false; }

		public virtual double GetCurrentVelocity() { return 0; }
	}
}
