using System.Diagnostics;
using Zendazo.Runtime;

namespace QuameRio;

/// <summary>
/// Timing trace for the engine's ticking loop: where frame time goes between
/// input, layout and painting, and how often those phases run while idle.
///
/// When enabled, every 5 seconds (or once the engine goes quiet for over a
/// second) it logs one summary line instead of one line per frame: distribution
/// of frame intervals, per-phase durations, and garbage collection in the window.
/// </summary>
public static class UIPerf
{
	public const double WindowSeconds = 5;				// summarise at least this often while rendering
	public const double QuietSeconds  = 1;				// ...and as soon as the engine goes quiet this long

	public static int LastBatches;						// GL draw calls issued during the pass in progress (Zalsabex reads it)

	/// <summary>
	/// Room for about 34 s at 60 fps, well above one 5 s window.
	/// </summary>
	private const int Capacity	= 1024 * 2;	// > 5s of 60fps

	private static FrameStats	_frames;
	private static long         _windowStart;
	private static long         _lastFrame;
	private static GcSnapshot	_windowGc;
	private static Zendazo.Runtime.PerfCounts _windowStartCounts;

	// Counters for the pass in progress; snapshotted with BeginPass
	// so the pass-start work lands in the right frame.
	private static Zendazo.Runtime.PerfCounts _passCounts;

	/// <summary>
	/// Switches the structured performance counters on or off.
	/// </summary>
	public static bool Enabled
	{
		get	{ return Zendazo.Runtime.PerfCounters.Enabled; }
		set	{ Zendazo.Runtime.PerfCounters.Enabled = value; }
	}

	public static bool HasPending => _frames is not null && _frames.Count > 0;

	public static void BeginPass()
	{
		// Taken at pass start, so the window delta is measured between pass starts.
		_passCounts	= Zendazo.Runtime.PerfCounters.Take();
	}

	/// <summary>
	/// Records a rendered frame.
	/// </summary>
	public static void Record(long now, in FrameSample sample)
	{
		_frames ??= new FrameStats(Capacity);

		// The first frame after a reset opens a new window and snapshots GC and counter baselines.
		if (_frames.Count == 0)
		{
			_windowStart	= now;
			_windowGc		= GcSnapshot.Take();
			_windowStartCounts = _passCounts;
		}

		_frames.Record(sample);
		_lastFrame = now;
	}

	/// <summary>
	/// Returns the summary line when the window should close: elapsed time, or
	/// the engine having gone quiet. The window then restarts at the next frame.
	/// Pass force: true to close a pending window regardless - used when
	/// performance tracing is switched off, so no window is leaked.
	/// </summary>
	public static string Poll(long now, bool force)
	{
		if (!HasPending)
		{
			return null;
		}

		if (!force && !UIPerfWindow.ShouldClose(_windowStart, _lastFrame, now, Stopwatch.Frequency))
		{
			return null;
		}

		// Measured to the last recorded frame, not to now, so quiet time after the final frame is
		// left out.
		var seconds = (double)(_lastFrame - _windowStart) / Stopwatch.Frequency;
		var line	= UIPerfWindow.Format(_frames, seconds, _windowGc, GcSnapshot.Take(), _passCounts - _windowStartCounts);

		// Resetting makes the next Record start a fresh window.
		_frames.Reset();

		return line;
	}
}
