using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Base;

namespace Eldelin
{
    /// <summary>
    /// The running program's log and identity: which product and version this is, when it
    /// started, and whose account it runs for. Log lines go to Base.Log.
    /// </summary>
    public static partial class Debug
    {
        static readonly DateTime _starttime = _ProcessStartTime();

        static DateTime _ProcessStartTime()
        {
            try { return Process.GetCurrentProcess().StartTime.ToUniversalTime(); }
            catch { return DateTime.UtcNow; }
        }

        public static string Product { get; set; }
        public static string AppName { get; private set; }
        public static string UserId { get; set; }
        public static string Token { get; set; }
        public static string LicenseId { get; set; }
        public static string SerialNumber { get; set; }

        /// <summary>
        /// Read from the VERSION asset by InitAsync; version 0 until then.
        /// </summary>
        public static Version Version { get; set; } = new Version(0, "0", "");

        public static DateTime StartTime => _starttime;
        public static long StartTime_Ticks => _starttime.Ticks;

        /// <summary>
        /// Set by whoever can refresh the diagnostics this class reports; null until then.
        /// </summary>
        public static Action Refresh;

        public static bool IsLogToConsole => Log.LogWriter is ConsoleLogWriter;
        public static bool IsColorConsole => Log.LogWriter is ColorConsoleLogWriter;

        public static void WriteDebug(string s) => Log.WriteDebug(s);
        public static void WriteTrace(string s) => Log.WriteTrace(s);
        public static void WriteInfo(string s) => Log.WriteInfo(s);
        public static void WriteWarning(string s) => Log.WriteWarning(s);
        public static void WriteError(string s) => Log.WriteError(s);
        public static void WriteCritical(string s) => Log.WriteCritical(s);
        public static void WriteDebug(string s, params object[] args) => Log.WriteDebug(s, args);
        public static void WriteTrace(string s, params object[] args) => Log.WriteTrace(s, args);
        public static void WriteInfo(string s, params object[] args) => Log.WriteInfo(s, args);
        public static void WriteWarning(string s, params object[] args) => Log.WriteWarning(s, args);
        public static void WriteError(string s, params object[] args) => Log.WriteError(s, args);
        public static void WriteCritical(string s, params object[] args) => Log.WriteCritical(s, args);
        public static void WriteException(string s, Exception e) => Log.WriteException(s, e);
    }
}
