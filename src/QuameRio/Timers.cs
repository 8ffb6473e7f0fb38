using System;
using System.Collections.Generic;

namespace QuameRio
{
	/// <summary>
	/// The engine's timers: one-shot and repeating callbacks run on the UI thread when the engine
	/// ticks. Ids start at 1, so 0 means "no timer" to the callers. The callback is handed the
	/// current tick time in milliseconds.
	/// </summary>
	public class Timers
	{
		class Entry
		{
			public int Id;
			public long Due;
			public int Interval;
			public bool Repeat;
			public Action<long> Callback;
		}

		int _nextid = 1;
		readonly Dictionary<int, Entry> _entries = new Dictionary<int, Entry>();

		public int AddOnce(int ms, Action<long> cb)
		{
			return _Add(ms, false, cb);
		}

		public int AddRepeating(int ms, Action<long> cb)
		{
			return _Add(ms, true, cb);
		}

		int _Add(int ms, bool repeat, Action<long> cb)
		{
			lock (_entries) {
				var e = new Entry { Id = _nextid++, Due = Environment.TickCount64 + ms, Interval = ms, Repeat = repeat, Callback = cb };
				_entries[e.Id] = e;
				return e.Id;
			}
		}

		public void Remove(int id)
		{
			lock (_entries) _entries.Remove(id);
		}

		/// <summary>Runs the timers that are due; a repeating one is scheduled again from now.</summary>
		public bool Run()
		{
			var now = Environment.TickCount64;
			List<Entry> due = null;
			lock (_entries) {
				foreach (var e in _entries.Values)
					if (e.Due <= now)
						(due ??= new List<Entry>()).Add(e);
				if (due == null)
					return false;
				foreach (var e in due) {
					if (e.Repeat)
						e.Due = now + Math.Max(1, e.Interval);
					else
						_entries.Remove(e.Id);
				}
			}
			foreach (var e in due)
				e.Callback(now);
			return true;
		}
	}
}
