using Zendazo.Runtime;

namespace QuameRio;

/// <summary>
/// Per-loop bookkeeping for the UI tracer: tracks when tracing is switched on
/// or off, forced renders, and the interval between drawn frames.
/// </summary>
public struct UIPerfPass
{
	private long _lastFrame;
	private long _emptyPassEnd;
	private bool _forced;
	private bool _wasOn;

	/// <summary>
	/// Returns true when tracing has just been switched off.
	/// </summary>
	public bool Begin(bool enabled)
	{
		// Does nothing unless the enabled state changed since the last call.
		if (enabled == _wasOn)
		{
			return false;
		}

		_wasOn		= enabled;
		// A toggle drops timing history so the first interval after it is not measured across the
		// off period.
		_lastFrame	= _emptyPassEnd = 0;
		_forced		= false;

		return !enabled;
	}

	public void ForcedRender()
	{
		_forced = true;
	}

	/// <summary>
	/// Returns true when the pass drew a frame; an empty pass only records its end.
	/// </summary>
	public bool End(long vblank, bool updated, long ticksPerSecond, out double intervalMs, out bool forced)
	{
		forced	= _forced;
		// The forced flag covers one pass and is cleared whether or not a frame is drawn.
		_forced	= false;

		if (!updated && !forced)
		{
			_emptyPassEnd	= vblank;
			intervalMs		= 0;
			return false;
		}

		// The interval is computed from the last drawn frame together with the end of any empty
		// pass after it, then that empty pass end is cleared.
		intervalMs		= FrameStatsMath.Interval(_lastFrame, _emptyPassEnd, vblank, ticksPerSecond);
		_lastFrame		= vblank;
		_emptyPassEnd	= 0;

		return true;
	}
}
