using System;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Logging;

namespace Zalsabex
{
	/*
	 * This is a derepeating logger, we will suppress the last n log statements if the are the same as the
	 * previous n
	 *
	 * it works like this, you call StartSession, ... this will capture all the log statements ...,
	 * EndSession then if the captured list of log statements are different from the last session, we will log,
	 * otherwise we will suppress them.
	 *
	 * This is particularly useful for succinct logging of circular bufffers
	 */
	public class DerepeatingLogger : Logger
	{
		private enum LogLevel
		{
			Exception = 0x40,
			Critical = 0x20,
			Debug = 0x10,
			Trace = 0x08,
			Info = 0x04,
			Warning = 0x02,
			Error = 0x01,
		}

		/// <summary>
		/// Null when no session is open; the Write overrides use that to choose between buffering
		/// and direct output.
		/// </summary>
		private List<(LogLevel,string,Exception)> _current_session;
		/// <summary>
		/// Starts empty, so an empty first session counts as a repeat and logs nothing.
		/// </summary>
		private List<(LogLevel, string, Exception)> _last_session = new List<(LogLevel, string, Exception)>();

		public DerepeatingLogger(
				string prefix = null ,
				string debugflag = null,
				Func<bool> gate = null,
				IEnumerable<string> prefixes = null,
				IEnumerable<string> debugflags = null,
				bool debug = false
		) : base(prefix,debugflag,gate,prefixes,debugflags,debug) {
		}

		public void StartSession()
		{
			_current_session = new List<(LogLevel,string,Exception)>();
		}

		public void EndSession()
		{
			var current = _current_session;
			// Cleared before replaying so base writes reached through virtual calls go straight
			// out instead of back into this list.
			_current_session = null;

			//we re-emit logs if debug is enabled, or if the message session is different
			//
			//We can not log debug, it has no guards, we had these checks inside debug logging, but this is more
			//succint, especially because it hides the sequence equality check, we pass on to say WriteDebug
			if (IsDebugEnabled || !Enumerable.SequenceEqual(current,_last_session))
			{
				// Only updated when emitting; a suppressed batch already equals the stored one.
				_last_session = current;

				// EndSession without StartSession leaves current null and throws here or in
				// SequenceEqual.
				foreach (var (level,s,e)  in current) 
				{
					switch(level)
					{
						// Replay calls base directly to keep the original level and order.
						case LogLevel.Debug:
							base.WriteDebug(s);
							break;
						case LogLevel.Trace:
							base.WriteTrace(s);
							break;
						case LogLevel.Info:
							base.WriteInfo(s);
							break;
						case LogLevel.Warning:
							base.WriteWarning(s);
							break;
						case LogLevel.Error:
							base.WriteError(s);
							break;
						case LogLevel.Critical:
							base.WriteCritical(s);
							break;
						case LogLevel.Exception:
							base.WriteException(s,e);
							break;
					}
				}
			}
		}

		public override void WriteDebug(string s)
		{
			if (_current_session != null)
			{
				_current_session.Add((LogLevel.Debug,s,null));
				return;
			}

			base.WriteDebug(s);
		}

		public override void WriteTrace(string s)
		{
			if (_current_session != null)
			{
				_current_session.Add((LogLevel.Trace,s,null));
				return;
			}

			base.WriteTrace(s);
		}

		public override void WriteInfo(string s)
		{
			if (_current_session != null)
			{
				_current_session.Add((LogLevel.Info,s,null));
				return;
			}

			base.WriteInfo(s);
		}

		public override void WriteWarning(string s)
		{
			if (_current_session != null)
			{
				_current_session.Add((LogLevel.Warning,s,null));
				return;
			}

			base.WriteWarning(s);
		}

		public override void WriteError(string s)
		{
			if (_current_session != null)
			{
				_current_session.Add((LogLevel.Error,s,null));
				return;
			}

			base.WriteError(s);
		}

		public override void WriteCritical(string s)
		{
			if (_current_session != null)
			{
				_current_session.Add((LogLevel.Critical,s,null));
				return;
			}

			base.WriteCritical(s);
		}

		public override void WriteException(string s, Exception e)
		{
			if (_current_session != null)
			{
				_current_session.Add((LogLevel.Exception,s,e));
				return;
			}

			base.WriteException(s,e);
		}
	}
}
