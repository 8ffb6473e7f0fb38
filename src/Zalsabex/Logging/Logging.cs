/*
 * Logger writes prefixed lines through the static Log and turns debug output on from a gate
 * function, command-line flags or an explicit switch. Every write also raises its Message event.
 * Loggers made by WithPrefix, WithGate or WithDebugFlag pass their messages up to the parent's
 * Message event. ProgressLogger keeps static stopwatches and optional totals keyed by process and
 * record names, and writes trace lines with a rate and an ETA. Begin must come before Update, and
 * End removes the key so that Begin can run again.
 */
using System;
using System.Text.Json;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using Base;

namespace Zalsabex.Logging
{
	public class Logger
	{
		private readonly string _prefix;
		private readonly Func<bool> _gate;
		private readonly bool _debug;

		public Logger(
			  string prefix = null
			, string debugflag = null
			, Func<bool> gate = null
			, IEnumerable<string> prefixes = null
			, IEnumerable<string> debugflags = null
			, bool debug = false )
		{
			// Each setting accepts either the single form or the list form, but not both.
			if( prefix != null && prefixes != null )
				throw new ArgumentException("providing prefix and prefixes is not allowed");
			if( debugflag != null && debugflags != null )
				throw new ArgumentException("providing debugflag and debugflags is not allowed");

			// For example, prefixes ["a","b"] give "[a] [b] ", and no prefix at all gives "".
			_prefix = prefix != null
						? $"[{prefix}] "
						: prefixes != null
							? string.Join(" ", prefixes.Select(x=>$"[{x}]")) + " "
							: "";
			_gate = gate;
			// Flags are read once, here, so the debug setting stays fixed for this instance. A
			// flag counts when CommandLine.Get returns non-null for it.
			_debug = debug
						|| (debugflag  != null && CommandLine.Get(debugflag) != null)
						|| (debugflags != null && debugflags.Any(x=>CommandLine.Get(x) != null));
		}

		/// <summary>
		/// This constructor takes an already formatted prefix and skips the argument checks. It is
		/// used only by the With* methods.
		/// </summary>
		private Logger(string prefix, Func<bool> gate, bool debug)
		{
			this._prefix	= prefix;
			this._gate		= gate;
			this._debug		= debug;
		}

		public Logger WithPrefix(string prefix)
		{
			// The new prefix is appended to the existing one, so "[a] " followed by "b" becomes
			// "[a] [b] ".
			return Copy(new Logger(_prefix + $"[{prefix}] ", _gate, _debug));
		}

		public Logger WithGate(Func<bool> gate)
		{
			if( gate != null )
				return Copy(new Logger(_prefix, _gate != null ? (()=>_gate() || gate()) : gate, _debug));
			else
				return Copy(new Logger(_prefix, _gate, _debug));
		}

		public Logger WithDebugFlag(string flag)
		{
			// Debug output can only be turned on here, never off.
			return Copy(new Logger(_prefix, _gate, _debug || CommandLine.Get(flag) != null));
		}

		private Logger Copy(Logger logger)
		{
			// Messages from the child raise this logger's event too, so they pass up through every
			// ancestor.
			logger.Message += (level, message, error) => OnMessage(level, message, error);
			return logger;
		}

		/// <summary>
		/// The gate is called on every check, so its result can change at run time.
		/// </summary>
		public bool IsDebugEnabled => (_gate?.Invoke() == true) || _debug;

		public event Action<LogLevel, string, Exception> Message;
		private void OnMessage(LogLevel level, string message, Exception error = null)
			{ Message?.Invoke(level, message, error); }

		/// <summary>
		/// These overloads format first, and then call the single-argument virtual methods.
		/// </summary>
		public void WriteDebug(      string value, params object[] args ) { WriteDebug(     String.Format( value, args ) ); }
		public void WriteTrace(      string value, params object[] args ) { WriteTrace(     String.Format( value, args ) ); }
		public void WriteInfo(       string value, params object[] args ) { WriteInfo(      String.Format( value, args ) ); }
		public void WriteWarning(    string value, params object[] args ) { WriteWarning(   String.Format( value, args ) ); }
		public void WriteError(      string value, params object[] args ) { WriteError(     String.Format( value, args ) ); }
		public void WriteCritical(   string value, params object[] args ) { WriteCritical(  String.Format( value, args ) ); }

		public virtual void WriteDebug(string value)
		{
			// Only the Log write is gated. The Message event fires even when debug output is off.
			if( IsDebugEnabled )
				Log.WriteDebug(_prefix + value);
			OnMessage(LogLevel.Debug, _prefix + value);
		}

		public virtual void WriteTrace(string value)
		{
			Log.WriteTrace(_prefix + value);
			OnMessage(LogLevel.Trace, _prefix + value);
		}

		public virtual void WriteInfo(string value)
		{
			Log.WriteInfo(_prefix + value);
			OnMessage(LogLevel.Info, _prefix + value);
		}

		public virtual void WriteWarning(string value)
		{
			Log.WriteWarning(_prefix + value);
			OnMessage(LogLevel.Warning, _prefix + value);
		}

		public virtual void WriteError(string value)
		{
			Log.WriteError(_prefix + value);
			OnMessage(LogLevel.Error, _prefix + value);
		}

		public virtual void WriteCritical(string value)
		{
			Log.WriteCritical(_prefix + value);
			OnMessage(LogLevel.Critical, _prefix + value);
		}

		public virtual void WriteException(string value, Exception error)
		{
			Log.WriteException(_prefix + value, error);
			// Exceptions reach Message subscribers at Error level, with the exception attached.
			OnMessage(LogLevel.Error, _prefix + value, error);
		}
	}

	public static class ProgressLogger
	{
		static Dictionary<string,Stopwatch> _timers = new();
		static Dictionary<string,int> _totalcount = new();

		public static void Begin(string process_name, string records_name, bool estimate_eta = true, int? total_count = null)
		{
			string k = _MakeKey(process_name, records_name);
			if( _timers.ContainsKey(k) )
				throw new InvalidOperationException("process has already begun");
			// The stopwatch starts here, and a second Begin for the same key throws. Without a
			// total, Update writes no ETA.
			_timers[k] = Stopwatch.StartNew();
			if( total_count != null )
				_totalcount[k] = (int)total_count;
		}

		public static void Update(string process_name, string records_name, int progress_count, bool final = false)
		{
			string k = _MakeKey(process_name, records_name);
			// Calling this before Begin throws KeyNotFoundException. For example, 5000 records
			// after 2.5 s give 2000/s.
			double	elapsed_s = _timers[k].ElapsedMilliseconds / 1000D;
			int		per_second = (int)(progress_count / elapsed_s);

			if( final )
			{
				Log.WriteTrace($"[{process_name}] Finished processing {progress_count:n0} {records_name} in {_FormatDuration((int)elapsed_s)} ({per_second:n0}/s).");
			}
			else if( _totalcount.TryGetValue(k, out var total_count) )
			{
				// With a total of 10000, 5000 done and 2000/s, 5000/2000 is 2.5 s, which is cut to
				// 2 and shown as "00:00:02".
				double	eta = Math.Max(total_count - progress_count, 0) / (double)per_second;
				Log.WriteTrace($"[{process_name}] {progress_count:n0} {records_name} processed in {_FormatDuration((int)elapsed_s)} ({per_second:n0}/s). About {_FormatDuration((int)eta)} to go.");
			}
			else
			{
				Log.WriteTrace($"[{process_name}] {progress_count:n0} {records_name} processed in {_FormatDuration((int)elapsed_s)} ({per_second:n0}/s).");
			}
		}

		public static void End(string process_name, string records_name, int final_count, bool persist_count_for_eta = true)
		{
			string k = _MakeKey(process_name, records_name);
			// The final line is written before both entries are removed.
			Update(process_name, records_name, final_count, true);
			_timers.Remove(k);
			_totalcount.Remove(k);
		}

		public static string _MakeKey(string process_name, string records_name)
		{
			// Both names go into the key, so the same process can track several record kinds at
			// once.
			return $"progress_{process_name}|{records_name}";
		}

		public static string _FormatDuration(int seconds)
		{
			// For example, 3725 seconds gives "01:02:05".
			return TimeSpan.FromSeconds(seconds).ToString();
		}
	}
}
