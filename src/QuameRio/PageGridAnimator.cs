using System;

namespace QuameRio
{
	/// <summary>
	/// Moves a page grid's shown scroll offset to its target on each frame, easing out: Page turns
	/// to the target page, Bounce springs back from an overscroll. settled runs when the shown
	/// offset has reached the target.
	/// </summary>
	public class PageGridAnimator
	{
		const double PageSeconds = 0.3;
		const double BounceSeconds = 0.4;

		readonly Engine _engine;
		readonly Animating<double> _value;
		readonly Action _settled;

		bool _running;
		bool _framecall;
		double _from;
		double _start;
		double _duration;

		public PageGridAnimator(Engine engine, Animating<double> value, Action settled)
		{
			_engine = engine;
			_value = value;
			_settled = settled;
		}

		public void Page()
		{
			Start(PageSeconds);
		}

		public void Bounce()
		{
			Start(BounceSeconds);
		}

		/// <summary>Stops where the shown offset is now.</summary>
		public void Stop()
		{
			_running = false;
		}

		void Start(double duration)
		{
			_from = _value.DisplayValue;
			_start = double.NaN;
			_duration = duration;
			_running = true;
			if (!_framecall) {
				_framecall = true;
				_engine.DeviceTarget.RegisterFrameCall(OnFrame);
			}
		}

		bool OnFrame(double timestamp)
		{
			if (!_running) {
				_framecall = false;
				return false;
			}
			if (double.IsNaN(_start))
				_start = timestamp;
			var t = Math.Min(1d, (timestamp - _start) / _duration);
			var eased = 1d - Math.Pow(1d - t, 3d);
			if (t >= 1d) {
				_value.DisplayValue = _value.Value;
				_running = false;
				_framecall = false;
				_settled?.Invoke();
				return false;
			}
			_value.DisplayValue = _from + (_value.Value - _from) * eased;
			return true;
		}
	}
}
