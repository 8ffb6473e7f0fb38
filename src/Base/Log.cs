/*
 * Routes log text through a static front end that filters by Level, scrubs it with
 * LogRedaction.Scrub, and passes it to one shared ILogWriter. A default console writer is built
 * when the type initializes, chosen by the NO_COLOR variable, and Init may swap in another writer
 * once. Warning, error and critical text is also raised through events whatever the level, and
 * exceptions from the handlers are swallowed. The writers here either discard text, print
 * ANSI-colored lines stamped with the time since construction, or write locked, flushed,
 * wall-clock-stamped lines to a TextWriter or Stream, optionally annotated with a remote local
 * time.
 */
namespace Base
{
    using System;
    using System.Threading;
    using System.Diagnostics.CodeAnalysis;

    public static class Log
    {
        /// <summary>
        /// Becomes 1 on the first Init call and is the only guard against a second one.
        /// </summary>
        static int _didinit = 0;
        /// <summary>
        /// Set by the static initializer, so logging already works before any Init, through the
        /// default console writer.
        /// </summary>
        static ILogWriter _logwriter = _CreateLogWriter();

        public static LogLevel Level { get; set; } = LogLevel.All;
        public static bool IsLoggingToConsole => _logwriter is IConsoleLogWriter;

        /// <summary>
        /// Currently configured log writer.
        /// </summary>
        public static ILogWriter LogWriter => _logwriter;

        // some apps want a specific log writer
        // other simply want a default.  Explicit
        // Init is required to prevent accidental
        // use of the default before setting up
        // the correct writer.
        public static void Init()
        {
            // CompareExchange stores 1 only when the flag is 0 and returns the old value, so every
            // call after the first sees 1 and throws, including Init() followed by Init(writer).
            if (Interlocked.CompareExchange(ref _didinit, 1, 0) != 0)
                throw new InvalidOperationException("initialized logging explicitly multiple times");
        }

        public static void Init(ILogWriter logwriter)
        {
            ArgumentNullException.ThrowIfNull(logwriter);

            // The flag is claimed before the assignment, so a repeated call throws and leaves the
            // current writer in place.
            Init();
            _logwriter = logwriter;
        }

        static ILogWriter _CreateLogWriter()
        {
            // Any non-empty NO_COLOR value selects the plain writer; unset or empty selects the
            // ANSI-colored one.
            bool no_color = (Environment.GetEnvironmentVariable("NO_COLOR") ?? "") != "";
            if(no_color)
                return new ConsoleLogWriter();
            else
                return new ColorConsoleLogWriter();
        }

        public static void TrySetRemoteLocalTimeZone(string iso, double utc_offset_minutes)
        {
            // Only stream-based writers record the remote time, ConsoleLogWriter included since it
            // derives from StreamLogWriter; other writers ignore the call.
            if(_logwriter is StreamLogWriter slw)
                slw.UpdateRemoteLocalTime(iso, utc_offset_minutes);
        }

        public static bool IsTraceEnabled => Level <= LogLevel.Trace;

        public static void WriteDebug(string s)
        {
            // The level test comes before scrubbing, so filtered debug text is never scrubbed.
            if(Level <= LogLevel.Debug)
                _logwriter.WriteDebug(LogRedaction.Scrub(s));
        }

        public static void WriteTrace(string s)
        {
            if (IsTraceEnabled)
                _logwriter.WriteTrace(LogRedaction.Scrub(s));
        }

        public static void WriteInfo(string s)
        {
            if (Level <= LogLevel.Info)
                _logwriter.WriteInfo(LogRedaction.Scrub(s));
        }

        public static void WriteWarning(string s)
        {
            // Scrubbed before the level test because the LoggedWarning handlers receive the text
            // even when Level keeps it out of the writer.
            s = LogRedaction.Scrub(s);
            if (Level <= LogLevel.Warning)
                _logwriter.WriteWarning(s);
            try
            {
                // A throwing handler is ignored so that logging never fails its caller.
                LoggedWarning?.Invoke(s);
            } catch {}
        }

        public static void WriteError(string s)
        {
            s = LogRedaction.Scrub(s);
            if (Level <= LogLevel.Error)
                _logwriter.WriteError(s);
            try
            {
                LoggedError?.Invoke(s);
            } catch {}
        }

        public static void WriteCritical(string s)
        {
            s = LogRedaction.Scrub(s);
            if (Level <= LogLevel.Critical)
                _logwriter.WriteCritical(s);
            try
            {
                LoggedCritical?.Invoke(s);
            } catch {}
        }

        // formatting overloads, so we can write e.g. WriteDebug("a {0}", a) in the code
        public static void WriteDebug(string s, params object[] args)     => WriteDebug(string.Format(s, args));
        /// <summary>
        /// string.Format runs before any level test, so the formatting cost and a FormatException
        /// from a bad pattern occur even for messages that are then filtered out.
        /// </summary>
        public static void WriteTrace(string s, params object[] args)     => WriteTrace(string.Format(s, args));
        public static void WriteInfo(string s, params object[] args)      => WriteInfo(string.Format(s, args));
        public static void WriteWarning(string s, params object[] args)   => WriteWarning(string.Format(s, args));
        public static void WriteError(string s, params object[] args)     => WriteError(string.Format(s, args));
        public static void WriteCritical(string s, params object[] args)  => WriteCritical(string.Format(s, args));

        /*
         * Error and Critical messages - callbacks
         */
        public static event Action<string, System.Exception> LoggedException;
        public static event Action<string> LoggedCritical;
        public static event Action<string> LoggedError;
        public static event Action<string> LoggedWarning;

        public static void WriteException(string s, System.Exception e)
        {
            // Unlike WriteCritical, the whole call, LoggedException included, is skipped when
            // Level is above Critical.
            if (Level <= LogLevel.Critical)
            {
                try
                {
                    // Going through WriteCritical scrubs the combined message and exception text
                    // and also fires LoggedCritical.
                    WriteCritical($"{s}: {e}");
                }
                catch {}
                try
                {
                    LoggedException?.Invoke(s, e);
                }
                catch(Exception inner)
                {
                    // Reported as a warning, which in turn reaches the LoggedWarning handlers.
                    WriteWarning("[logging] error in cb: " + inner);
                }
            }
        }

        public static void Flush()
        {
            try
            {
                // Any exception from the writer is dropped so the caller never sees one.
                _logwriter.Flush();
            }
            catch
            {
                // This is a _very_ special function that we use
                // in crash reporting, so it needs to be absolutely
                // encapsulated.  This try shouldn't be necessary anyway.
            }
        }
    }

    /// <summary>
    /// Discards every message, and Flush does nothing.
    /// </summary>
    public class NullLogWriter : ILogWriter
    {
        public void WriteDebug(string s) { }
        public void WriteTrace(string s) { }
        public void WriteInfo(string s) { }
        public void WriteWarning(string s) { }
        public void WriteError(string s) { }
        public void WriteCritical(string s) { }

        public void Flush()
        {
        }
    }

    public sealed class ConsoleLogWriter : StreamLogWriter, IConsoleLogWriter
    {
        /// <summary>
        /// Uses the TextWriter constructor, so Stream stays null and Flush only flushes
        /// Console.Out; implementing IConsoleLogWriter makes IsLoggingToConsole true.
        /// </summary>
        public ConsoleLogWriter() : base(Console.Out) {}
    }

    public sealed class ColorConsoleLogWriter : IConsoleLogWriter
    {
        /// <summary>
        /// ANSI SGR escape sequences; Reset restores the default attributes between the parts of a
        /// line.
        /// </summary>
        private const string DarkCyan = "\x1b[0;36m";
        private const string Red      = "\x1b[0;31;1m";
        private const string DarkRed  = "\x1b[0;31m";
        private const string White    = "\x1b[0;37;1m";
        private const string Green    = "\x1b[0;32m";
        private const string Reset    = "\x1b[0;0m";

        /// <summary>
        /// Started in the constructor, so line times show the time elapsed since this writer was
        /// created, not the wall-clock time.
        /// </summary>
        readonly System.Diagnostics.Stopwatch _sw = new System.Diagnostics.Stopwatch();

        string _source;

        public ColorConsoleLogWriter(string source = null)
        {
            _sw.Start();
            // A non-empty source gets a trailing space so that it stays apart from the time.
            if (string.IsNullOrEmpty(source))
                _source = "";
            else
                _source = source + " ";
        }

        public void WriteDebug(string s)    => _Write(Green  , "Debug: ", s);
        public void WriteTrace(string s)    => _Write(DarkCyan , "Trace: ", s);
        public void WriteInfo(string s)     => _Write(White  , "Info:  ", s);
        public void WriteWarning(string s)  => _Write(DarkRed , "Warn:  ", s);
        public void WriteError(string s)    => _Write(Red    , "Error: ", s);
        public void WriteCritical(string s) => _Write(Red    , "Crit:  ", s);

        string _FormatTime()
        {
            TimeSpan elapsed = _sw.Elapsed;
            // Days appear only once a full day has elapsed; the shorter format skips argument 0,
            // so an elapsed 1 h 2 min 3.004 s prints "01:02:03.004 ".
            if(elapsed.Days > 0)
                return string.Format("{0:00} days, {1:00}:{2:00}:{3:00}.{4:000} ", elapsed.Days, elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds);
            return string.Format("{1:00}:{2:00}:{3:00}.{4:000} ", elapsed.Days, elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds);
        }

        public void _Write(string color, string prefix, string msg)
        {
            try
            {
                // The whole line goes out in one Write and is flushed at once; console failures
                // are ignored.
                Console.Write(White+_source + Reset + _FormatTime() + color+prefix + msg + "\x1b[0;0m\n");
                Console.Out.Flush();
            }
            catch
            {
                // Not sure what makes sense here, because this writer is really only useful for consoles which always function.
            }
        }

        public void Flush()
        {
            try
            {
                Console.Out.Flush();
            }
            catch
            {
                // Not sure what makes sense here, because this writer is really only useful for consoles which always function.
            }
        }
    }

    public class StreamLogWriter : ILogWriter, IDisposable
    {
        /// <summary>
        /// Null before any Init and after Close; a write then throws inside WriteLine and is
        /// reported on the console instead.
        /// </summary>
        private System.IO.TextWriter sw;
        System.IO.Stream _stream;

        // See comments on UpdateRemoteLocalTime
        private bool _remote_local_is_error = false;
        private DateTime _remote_local_time;
        private double _remote_local_time_utc_offset_minutes;
        /// <summary>
        /// Set when the process clock matches UTC, which _GetTime requires before it computes a
        /// remote time.
        /// </summary>
        private bool _is_process_utc_timezone;

        /*
         * The currently set outstream, or null if we are still using the textwriter we were created from
         */
        public System.IO.Stream Stream => _stream;

        // We need to serialize writes to the log, to ensure that partial lines don't get interleaved
        object _lock = new object();

        // This constructor must later be initialized by using one of the Init() methods
        public StreamLogWriter() { }

        public StreamLogWriter(System.IO.Stream outstream)
        {
            Init(outstream);
        }

        public void Dispose()
        {
            // Disposes the writer and, when Init(Stream) set one, the underlying stream.
            sw?.Dispose();
            _stream?.Dispose();
        }

        public StreamLogWriter(System.IO.TextWriter otw)
        {
            Init(otw);
        }

        public void Init(System.IO.TextWriter otw)
        {
            lock (_lock)
            {
                sw = otw;
            }
        }

        public void Init(global::System.IO.Stream outstream)
        {
            lock (_lock)
            {
                _stream = outstream;
                // Wrapping the stream lets WriteLine and Flush work the same way after either Init
                // overload, while _stream is kept for Flush and Dispose.
                sw = new System.IO.StreamWriter(outstream);
            }
        }

        // Closes the log file; a later Init() sets up new output
        public void Close()
        {
            lock (_lock)
            {
                // Closing the writer also closes a stream it wraps; both fields are cleared so
                // that Flush skips them.
                if (sw != null) sw.Close();
                sw = null;
                _stream = null;
            }
        }

        // Lets the logger know what time it is, in remote local time, so that logs can be annotated with it
        public void UpdateRemoteLocalTime(string iso, double offset_utc_minutes)
        {
            try
            {
                // RoundtripKind keeps a trailing Z or offset in the parsed kind; a parse failure
                // lands in the catch below.
                _remote_local_time = DateTime.Parse(iso, null, System.Globalization.DateTimeStyles.RoundtripKind);
                _remote_local_time_utc_offset_minutes = offset_utc_minutes;

                TimeSpan td = DateTime.Now - DateTime.UtcNow;
                // Local and UTC clocks within 5 seconds of each other count as a UTC process; a
                // UTC+2 process differs by 7200 s and does not.
                _is_process_utc_timezone = Math.Abs(td.TotalSeconds) < 5;
        
                // Calls this writer's own WriteDebug, which bypasses both Log.Level and scrubbing.
                WriteDebug($"[UpdateRemoteLocalTime] iso = {iso}\n   offset_utc_minutes = {offset_utc_minutes}\n   _remote_local_time = {_remote_local_time}\n   _process_local_time = {DateTime.Now}\n   _is_process_utc_timezone = {_is_process_utc_timezone} (off by {td.TotalSeconds})");
                _remote_local_is_error = false;
            }
            catch (System.Exception e)
            {
                WriteDebug($"[UpdateRemoteLocalTime] Error setting remote time for iso = {iso}, offset_minutes = {offset_utc_minutes}: {e}");
                // Marks timestamps with <ERROR>; the previously stored offset and UTC flag remain,
                // and when they allow a remote time, that time replaces the marker.
                _remote_local_is_error = true;
            }
        }

        public void WriteDebug(string s)    => WriteLine($"{_GetTime()} Debug: {s}");
        public void WriteTrace(string s)    => WriteLine($"{_GetTime()} Trace: {s}");
        public void WriteInfo(string s)     => WriteLine($"{_GetTime()} Info: {s}");
        public void WriteWarning(string s)  => WriteLine($"{_GetTime()} Warn: {s}");
        public void WriteError(string s)    => WriteLine($"{_GetTime()} Error: {s}");
        public void WriteCritical(string s) => WriteLine($"{_GetTime()} Critical: {s}");

        virtual protected void WriteLine(string s)
        {
            try {
              // The lock keeps concurrent lines whole, and the flush after each line keeps written
              // lines from sitting in a buffer.
              lock (_lock)
              {
                sw.WriteLine(s);
                sw.Flush();
              }
            }
            catch(System.Exception e)
            {
               // Goes to the console, since the log itself may be what is failing.
               System.Console.WriteLine("writing to log: " + e.ToString());
            }
        }

        virtual public void Flush()
        {
            try
            {
                lock (_lock)
                {
                    if(sw != null)
                        sw.Flush();

                    // FileStream.Flush(true) also asks the operating system to write its buffers
                    // to disk.
                    if(_stream is System.IO.FileStream fs)
                        fs.Flush(true);
                    else if(_stream != null)
                        _stream.Flush();
                }
            }
            catch(System.Exception e)
            {
                System.Console.WriteLine("flushing log: " + e.ToString());
            }
        }

        private string _GetTime()
        {
            var now         = DateTime.Now;
            // Month and day, then 24-hour time, taken from the process's local clock.
            var timestamp   = string.Format("{0:00}/{1:00} {2:00}:{3:00}:{4:00}", now.Month, now.Day, now.Hour, now.Minute, now.Second);
            var remote_time = _remote_local_is_error ? "<ERROR>" : "";

            // If we did _not_ run the zalsabex process in a UTC timezone, trying to compute the remote time is an exercise in futility because
            // the .NET Timezone APIs will incorrectly apply daylight saving adjustments when displaying that time
            if (_remote_local_time_utc_offset_minutes != 0 && _is_process_utc_timezone)
            {
                var approx_remote_now = DateTime.UtcNow.AddMinutes(_remote_local_time_utc_offset_minutes);
                remote_time = string.Format("{0:00}/{1:00} {2:00}:{3:00}:{4:00}", approx_remote_now.Month, approx_remote_now.Day, approx_remote_now.Hour, approx_remote_now.Minute, approx_remote_now.Second);
            }

            // Empty only when no error is flagged and no remote time was computed.
            if (remote_time != "")
                return $"{timestamp} [Local {remote_time}]";
            return timestamp;
        }
    }
}
