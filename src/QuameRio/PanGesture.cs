using System;
using System.Collections.Generic;

namespace QuameRio
{
	/// <summary>
	/// Follows one drag (a touch, or a trackpad's phased scroll): the distance since it started,
	/// the step of the last move, and the velocity over its last moments. Changed fires on each
	/// move, Finished when it ends.
	/// </summary>
	public class PanGesture
	{
		const double VelocityWindowSeconds = 0.1;

		readonly List<(DateTime time, double x, double y)> _samples = new List<(DateTime, double, double)>();
		bool _active;
		double _startx, _starty, _lastx, _lasty;

		public event Action Changed;
		public event Action Finished;

		public double TotalXDistance => _lastx - _startx;
		public double TotalYDistance => _lasty - _starty;
		public double TotalDistance => Math.Sqrt(TotalXDistance * TotalXDistance + TotalYDistance * TotalYDistance);
		public double XDistance { get; private set; }
		public double YDistance { get; private set; }

		public void TouchStart(TouchStartEvent ev)
		{
			Begin(ev.X, ev.Y, ev.Time);
		}

		public void TouchMove(TouchMoveEvent ev)
		{
			if (_active)
				Move(ev.X, ev.Y, ev.Time);
		}

		public void TouchDone(TouchDoneEvent ev)
		{
			if (!_active)
				return;
			AddSample(ev.Time, ev.X, ev.Y);
			End();
		}

		/// <summary>
		/// A step of a phased scroll, by dx, dy pixels: the first starts the drag, a final or
		/// cancelled phase ends it.
		/// </summary>
		public void Swipe(int dx, int dy, DateTime time, WheelPhase? phase)
		{
			if (!_active)
				Begin(0, 0, time);
			Move(_lastx + dx, _lasty + dy, time);
			if (phase == WheelPhase.Final || phase == WheelPhase.Canceled)
				End();
		}

		public void Reset()
		{
			_active = false;
			_samples.Clear();
			_startx = _starty = _lastx = _lasty = 0;
			XDistance = YDistance = 0;
		}

		/// <summary>Pixels per second over the drag's last tenth of a second.</summary>
		public void GetVelocity(out float vx, out float vy)
		{
			vx = vy = 0;
			if (_samples.Count < 2)
				return;
			var last = _samples[_samples.Count - 1];
			var first = last;
			for (int i = _samples.Count - 1; i >= 0; i--) {
				if ((last.time - _samples[i].time).TotalSeconds > VelocityWindowSeconds)
					break;
				first = _samples[i];
			}
			var dt = (last.time - first.time).TotalSeconds;
			if (dt <= 0)
				return;
			vx = (float)((last.x - first.x) / dt);
			vy = (float)((last.y - first.y) / dt);
		}

		void Begin(double x, double y, DateTime time)
		{
			Reset();
			_active = true;
			_startx = _lastx = x;
			_starty = _lasty = y;
			AddSample(time, x, y);
		}

		void Move(double x, double y, DateTime time)
		{
			XDistance = x - _lastx;
			YDistance = y - _lasty;
			_lastx = x;
			_lasty = y;
			AddSample(time, x, y);
			Changed?.Invoke();
		}

		void End()
		{
			_active = false;
			Finished?.Invoke();
		}

		void AddSample(DateTime time, double x, double y)
		{
			_samples.Add((time, x, y));
			if (_samples.Count > 64)
				_samples.RemoveRange(0, _samples.Count - 64);
		}
	}
}
