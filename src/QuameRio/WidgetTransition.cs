using System;
using Base;

namespace QuameRio
{
	/// <summary>
	/// A widget's pose transition (enter_from/enter_to, transition_on, transition_when): it runs the
	/// widget from its "from" pose to its "to" pose when it is shown, hovered, clicked or when the
	/// "when" value turns true, and back when hover or "when" ends, sampling a TransitionTimeline
	/// once per frame and handing the pose to the widget. A pose name is "identity", a keyframe
	/// definition (its first stop for "from", its last for "to") or "default_enter", a fade in.
	/// </summary>
	internal sealed class WidgetTransition : IDisposable
	{
		readonly Widget _widget;
		TransitionTimeline _timeline;
		TransitionPose _from = TransitionPoses.Identity;
		TransitionPose _to = TransitionPoses.Identity;
		TransitionTriggers _triggers;
		int _duration;
		Func<double, double> _easing;
		Func<double, double> _exitEasing;
		bool _whenConfigured;
		bool _when;
		bool _hovered;
		bool _framecallregistered;
		bool _disposed;

		internal WidgetTransition(Widget widget)
		{
			_widget = widget;
		}

		/// <summary>A duration in milliseconds as the timelines take it: never negative.</summary>
		internal static int Duration(int ms)
		{
			return Math.Max(0, ms);
		}

		/// <summary>The easing curve of that name; an unknown name gives cubic_out with known false.</summary>
		internal static Func<double, double> Easing(string name, out bool known)
		{
			try {
				var tween = Tween.Get(name);
				known = true;
				return tween.GetPos;
			} catch (ArgumentException) {
				known = false;
				return TransitionTimeline.CubicOut;
			}
		}

		internal void Configure(string from, string to, int duration, string easing, string on, bool whenConfigured, bool when,
			string properties, int implicitDuration, double boundOpacity, string scale, string exitEasing)
		{
			_from = ResolvePose(from, true);
			_to = ResolvePose(to, false);
			_duration = Duration(duration);
			_easing = Easing(easing, out var known);
			if (!known)
				Log.WriteError("[ui/transition] {0}: Unknown transition easing: {1}, using default.", new object[] { _widget.Name, easing });
			// "mirror" runs the exit on the same curve as the entry.
			_exitEasing = exitEasing == null || exitEasing == "mirror" ? _easing : Easing(exitEasing, out _);
			_triggers = TransitionTriggers.Parse(on, m => Log.WriteError("[ui/transition] {0}: {1}", new object[] { _widget.Name, m }));
			_whenConfigured = whenConfigured;
			_when = when;
			var rest = Resting();
			if (_timeline == null)
				_timeline = new TransitionTimeline(rest);
			Retarget(rest, _easing);
			_widget.ApplyImplicitOpacity(boundOpacity);
		}

		TransitionPose ResolvePose(string name, bool first)
		{
			if (string.IsNullOrEmpty(name) || name == "identity")
				return TransitionPoses.Identity;
			if (name == "default_enter")
				return new TransitionPose(0, 0, 0, 1, 1, 0, 0, 0, 0, 0, 0.5, 0.5);
			for (var lc = _widget.LoadContext; lc != null; lc = lc.Parent) {
				if (lc.KeyframeCache.TryGetValue(name, out var def) && def.Stops.Count > 0)
					return first ? def.Stops[0].Pose : def.Stops[def.Stops.Count - 1].Pose;
			}
			Log.WriteError("[ui/transition] {0}: Unknown transition pose: {1}, using identity.", new object[] { _widget.Name, name });
			return TransitionPoses.Identity;
		}

		/// <summary>The pose the widget should settle at now.</summary>
		TransitionPose Resting()
		{
			if (_whenConfigured)
				return _when ? _to : _from;
			if (_triggers.Hover)
				return _hovered ? _to : _from;
			return _to;
		}

		void Retarget(TransitionPose target, Func<double, double> easing)
		{
			if (_disposed || _timeline == null)
				return;
			var now = FrameClock.Ms(_widget.Engine.DeviceTarget.FrameTimestamp);
			_timeline.Start(target, now, _duration, easing);
			Apply();
			if (_timeline.IsRunning && !_framecallregistered) {
				_framecallregistered = true;
				_widget.Engine.DeviceTarget.RegisterFrameCall(OnFrame);
			}
		}

		bool OnFrame(double timestamp)
		{
			if (_disposed) {
				_framecallregistered = false;
				return false;
			}
			_timeline.Sample(FrameClock.Ms(timestamp));
			Apply();
			_framecallregistered = _timeline.IsRunning;
			return _framecallregistered;
		}

		void Apply()
		{
			_widget.ApplyTransitionPose(_timeline.Current, _timeline.IsRunning);
		}

		internal bool AnyRunning => _timeline != null && _timeline.IsRunning;
		internal bool IsBoundsRunning => false;
		internal bool ParentBoundsChanged => false;
		internal bool NeedsHitTest => _triggers.NeedsHitTest;
		internal bool NeedsHover => _triggers.Hover;
		internal bool NeedsClick => _triggers.Click;
		internal double DrawnRotateY => _widget.BoundRotateY;
		internal double DrawnBrightness => _widget.BoundBrightness;

		/// <summary>A show transition starts over from "from" each time the widget becomes visible.</summary>
		internal void OnVisibilityChanged()
		{
			if (_timeline == null || !_triggers.Show)
				return;
			if (_widget.ReallyVisible) {
				_timeline.SetCurrent(_from);
				Retarget(Resting(), _easing);
			}
		}

		internal void OnMappingChanged()
		{
			if (_timeline != null && !_widget.Mapped && _triggers.Show)
				_timeline.SetCurrent(_from);
		}

		internal void OnHoveredChanged(bool hovered)
		{
			_hovered = hovered;
			if (_triggers.Hover && !_whenConfigured)
				Retarget(Resting(), hovered ? _easing : _exitEasing);
		}

		internal void OnClicked()
		{
			if (_timeline == null || !_triggers.Click)
				return;
			_timeline.SetCurrent(_from);
			Retarget(_to, _easing);
		}

		internal void OnWhenChanged(bool when)
		{
			_when = when;
			if (_whenConfigured)
				Retarget(Resting(), when ? _easing : _exitEasing);
		}

		internal void OnBoundOpacityChanged(double opacity)
		{
			_widget.ApplyImplicitOpacity(opacity);
		}

		internal void OnBoundScalarsChanged()
		{
			if (_timeline != null)
				Apply();
		}

		internal void OnBoundsLayout(float x, float y, float w, float h)
		{
		}

		/// <summary>The pose transform is built from the layout rect, so a new layout re-applies it.</summary>
		internal void OnLayout()
		{
			if (_timeline != null)
				Apply();
		}

		public void Dispose()
		{
			_disposed = true;
		}
	}
}
