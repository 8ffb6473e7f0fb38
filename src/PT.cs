using System;
using System.Collections.Generic;
using System.Diagnostics;
using Base;

/// <summary>
/// Performance timers: Start opens a named section on the calling thread, End closes the
/// innermost one and, while timers are enabled, logs how long it took (sections nest, so the
/// log shows them indented). Restart closes the current section and opens the next.
/// </summary>
public static class PT {
	public static bool Enabled;

	/// <summary>
	/// Sections that took fewer milliseconds than this are not logged.
	/// </summary>
	public static int DisplayThreshold;

	[ThreadStatic] static Stack<(string Name, Stopwatch Watch)> _sections;

	public static void Start(string name) {
		if (!Enabled) return;
		if (_sections == null) _sections = new Stack<(string, Stopwatch)>();
		_sections.Push((name, Stopwatch.StartNew()));
	}

	public static void End() {
		// A section opened while timers were off was never pushed, so there is nothing to close.
		if (_sections == null || _sections.Count == 0) return;
		var (name, watch) = _sections.Pop();
		var ms = watch.ElapsedMilliseconds;
		if (Enabled && ms >= DisplayThreshold)
			Log.WriteInfo("[perftimer] {0}{1}: {2}ms", new string(' ', 2 * _sections.Count), name, ms);
	}

	public static void Restart(string name) {
		End();
		Start(name);
	}
}

/// <summary>
/// Statistics timers, turned on by -stattimers or the enable_stat_timers bit.
/// </summary>
public static class ST {
	public static bool Enabled;
}
