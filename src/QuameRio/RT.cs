using Base;
using System.Diagnostics;
using System.Text;

namespace QuameRio;

/// <summary>
/// A helper class to write nested timing traces to the debug log.
/// </summary>
public static class RT {
	/// <summary>
	/// If true enables reporting of the RT trace.
	/// Disabled by default.
	/// </summary>
	public static bool Enabled = false;

	/// <summary>
	/// For each thread stores the stack of elapsed timers
	/// in process.
	/// </summary>
	[ThreadStatic]
	static Stack<_Timer> __timers;
	struct _Timer { public Stopwatch Stopwatch; public string Name; }
	[ThreadStatic]
	static StringBuilder __sb;


	/// <summary>
	/// Starts a timed section.
	/// </summary>
	static void _Start(string name,string info) {
		// Both fields are per-thread, so each thread creates them lazily on its first use.
		if (__sb==null) __sb = new StringBuilder();
		if (__timers==null) __timers = new Stack<_Timer>();
		var timer = new Stopwatch();
		timer.Start();
		// Draws one vertical bar per open outer section, so the nesting depth sets the indent.
		for (int i=0; i<__timers.Count; i++)
			__sb.Append("│  ");

		// Pads the line so the timings line up in one column. Each level of nesting removes three
		// columns, and the padding never falls below one space.
		if (info!=null)
			__sb.AppendLine("┍ " + name+" ➤ "+info + new string(' ',Math.Max(1,(237-(name.Length+info.Length))-3*__timers.Count)));
		else
			__sb.AppendLine("┍ " + name + new string(' ',Math.Max(1,(240-name.Length)-3*__timers.Count)));

		__timers.Push(new _Timer { Name = name, Stopwatch = timer });
	}

	/// <summary>
	/// Convers stopwatch ticks to microseconds.
	/// </summary>
	static long microsecs(Stopwatch t)
	=>	t.ElapsedTicks / (Stopwatch.Frequency / (1000L*1000L));

	/// <summary>
	/// Adds a display of the time elapsed since the current section started.
	/// </summary>
	static void _Mark(string name) {
		// With no open section there is no timer to read. The mark is written without a time, and
		// the buffered report goes to the log.
		if (__sb==null) __sb = new StringBuilder();
		if (__timers==null) __timers = new Stack<_Timer>();
		if (__timers.Count>0) {
			var timer = __timers.Peek();
			for (int i=0; i<__timers.Count; i++)
				__sb.Append("│  ");
			__sb.AppendLine("  " + name+new string(' ',Math.Max(1,(240-name.Length)-3*__timers.Count))+" "+microsecs(timer.Stopwatch).ToString()+"μs");
		}
		else {
			__sb.AppendLine("  " + name+new string(' ',Math.Max(1,(240-name.Length)-3*__timers.Count))+" ");
			Log.WriteDebug("\n"+__sb.ToString());
			__sb.Clear();
		}
	}

	/// <summary>
	/// Ends the current timing section.
	/// </summary>
	static void _End() {
		// Throws if End is called without a matching Start, or on a thread that never started a
		// section.
		var t = __timers.Pop();
		t.Stopwatch.Stop();
		for (int i=0; i<__timers.Count; i++)
			__sb.Append("│  ");

		__sb.AppendLine("┕ "+t.Name+new string(' ',Math.Max(1,(240-t.Name.Length)-3*__timers.Count))+" "+microsecs(t.Stopwatch).ToString()+"μs");

		// The report is written only once the outermost section closes, so nested sections come
		// out as one block.
		if (__timers.Count==0) {
			Log.WriteDebug("\n"+__sb.ToString());
			__sb.Clear();
		}
	}


	/// <summary>
	///  Writes out any reports app has stored, then clears them.
	/// </summary>
	public static void Flush() {
		// Throws if this thread never started or marked a section, because the builder is only
		// created on first use.
		Log.WriteDebug("\n"+__sb.ToString());
		__sb.Clear();
	}


	/// <summary>
	/// Starts a timed section (if QuameRio.RT.Enabled is set to true)
	/// visibly nested within any timed section that was already running. 
	/// </summary>
	public static void Start(string name) {
		if (Enabled)
			_Start(name,null);
	}

	/// <summary>
	/// Variant of Start(string name) that includes a framing
	/// piece of context.
	/// </summary>
	public static void Start2(string name,string fmt,params object[] args) {
		// The format string is only expanded when tracing is enabled.
		if (Enabled)
		_Start(name,string.Format(fmt,args));
	}

	/// <summary>
	/// Adds a timed event to the currently running section.
	/// If no timers are active, the collected report is written out
	/// to the Log.
	/// </summary>
	public static void Mark(string name) {
		if (Enabled)
			_Mark(name);
	}

	/// <summary>
	/// Variant of Mark(string name)
	/// </summary>
	public static void Mark(string name,params object[] args) {
		if (Enabled)
		_Mark(string.Format(name,args));
	}

	/// <summary>
	/// Ends the timed section.
	/// If no timers remain active, the collected report is
	/// written out to the Log.
	/// </summary>
	public static void End() {
		if (Enabled)
			_End();
	}
}
