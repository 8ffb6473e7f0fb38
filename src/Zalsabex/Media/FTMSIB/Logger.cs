/*
 * Rate-limits diagnostic warnings and errors through one shared instance: each message kind is
 * written at most once per 10 s for each URI, judged by the time of its last write on a stopwatch
 * started with the instance. Warnings about a block downloader staying locked or waiting too long
 * are further gated per URI by SwitchTooMuchTimeTraces, and Close drops all state kept for a URI.
 * One lock guards both the timing table and the set of enabled URIs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Zalsabex.Media.FTMSIB
{
public class Logger
{
	/// <summary>
	/// Returns the MD5 digest as 32 uppercase hex characters.
	/// </summary>
	public static string MD5Sum(byte[] inputBytes)
	{
		byte[] hashBytes = MD5.HashData(inputBytes);
		return Convert.ToHexString(hashBytes);
	}

	static Logger()
	{
		_instance = new Logger();
	}

	/// <summary>
	/// Minimum interval between two writes of the same message kind for one URI.
	/// </summary>
	private const long _msgThrottlingMs = 10000;
	private static readonly Logger _instance;

	private Stopwatch _sw = new Stopwatch();
	/// <summary>
	/// Per URI, maps a message kind (the calling method's name) to the stopwatch time in ms of its
	/// last write.
	/// </summary>
	private Dictionary<Uri, Dictionary<string, long>> _times = new Dictionary<Uri, Dictionary<string, long>>();
	private HashSet<Uri> _tooMuchTimeTracesEnabled = new HashSet<Uri>();

	private object _sync = new object();
	private Logger()
	{
		_sw.Start();
	}

	public static Logger Instance
	{
		get { return _instance; }
	}

	private delegate void LogFunc(string msg);

	private static void WriteError(string msg)
	{
                Base.Log.WriteError(msg);
	}

	private static void WriteWarning(string msg)
	{
                Base.Log.WriteWarning(msg);
	}

	/// <summary>
	/// A kind never seen starts at -10000, so its first message always passes; written at 3000 ms,
	/// a call at 9000 ms is dropped and one at 13000 ms is written, and dropped calls do not move
	/// the timestamp.
	/// </summary>
	private void LogMessage(Uri uri, string methodName, LogFunc logFunc, string msg)
	{
		lock(_sync) {
			Dictionary<string, long> m = null;
			if(!_times.TryGetValue(uri, out m)) {
				m = new Dictionary<string, long>();
				_times[uri] = m;
			}

			long tLastLogMs = -_msgThrottlingMs;
			if(!m.TryGetValue(methodName, out tLastLogMs)) {
				tLastLogMs = -_msgThrottlingMs;
			}

			long tNowMs = _sw.ElapsedMilliseconds;
			if(tNowMs - tLastLogMs >= _msgThrottlingMs) {
				m[methodName] = tNowMs;
				logFunc(msg);
			}
		}
	}

	/// <summary>
	/// Drops the timing entries and the trace switch for the URI, so later messages for it start
	/// fresh and the traces are disabled.
	/// </summary>
	public static void Close(Uri uri)
	{
		Logger s = Instance;
		lock(s._sync) {
			s._times.Remove(uri);
			s._tooMuchTimeTracesEnabled.Remove(uri);
		}
	}

	public static void SwitchTooMuchTimeTraces(Uri uri, bool enable)
	{
		Logger s = Instance;
		lock(s._sync) {
			if(enable) {
				s._tooMuchTimeTracesEnabled.Add(uri);
			} else {
				s._tooMuchTimeTracesEnabled.Remove(uri);
			}
		}
	}

	public static void LogBlockDownloaderTooMuchTimeLocked(Uri uri, string shortID)
	{
		// The lock is released after the gate check and LogMessage takes it again for the
		// rate-limit check.
		lock(Instance._sync) {
			if(!Instance._tooMuchTimeTracesEnabled.Contains(uri)) {
				return;
			}
		}

		string methodName = "LogBlockDownloaderTooMuchTimeLocked";
		Instance.LogMessage(uri, methodName, WriteWarning, "FTMSI-B " + shortID + ": block downloader too much time locked");
	}

	public static void LogBlockDownloaderTooMuchTimeWaitingForBlockRequests(Uri uri, string shortID)
	{
		lock(Instance._sync) {
			if(!Instance._tooMuchTimeTracesEnabled.Contains(uri)) {
				return;
			}
		}

		string methodName = "LogBlockDownloaderTooMuchTimeWaitingForBlockRequests";
		Instance.LogMessage(uri, methodName, WriteWarning, "FTMSI-B " + shortID + ": block downloader too much time waiting for block request");
	}

	public static void LogTooMuchTimeToGetFileLength(Uri uri, string shortID)
	{
		string methodName = "LogTooMuchTimeToGetFileLength";
		Instance.LogMessage(uri, methodName, WriteWarning, "FTMSI-B " + shortID + ": too much time to get file length");
	}

	public static void LogPoorConnection(Uri uri, string shortID, long respTime, double bytesFraction, double kbps, double minkbps)
	{
		// Both overloads use the same kind name, so their messages share one 10 s window per URI.
		string methodName = "LogPoorConnection";
		Instance.LogMessage(uri, methodName, WriteWarning, $"FTMSI-B {shortID}: poor connection respTime:{respTime}ms kbps:{kbps:F1} (min:{minkbps:F1}) bytes:{bytesFraction * 100:F1}%");
	}

	public static void LogPoorConnection(Uri uri, string shortID, double kbps, double minkbps)
	{
		string methodName = "LogPoorConnection";
		Instance.LogMessage(uri, methodName, WriteWarning, $"FTMSI-B-OE {shortID}: poor connection kbps:{kbps:F1} (min:{minkbps:F1})");
	}

	public static void LogUnrecoverableError(Uri uri, string shortID)
	{
		string methodName = "LogUnrecoverableError";
		Instance.LogMessage(uri, methodName, WriteWarning, "FTMSI-B " + shortID + ": unrecoverable error");
	}

	public static void LogHeadRequestError(Uri uri, string shortID, string message)
	{
		string methodName = "LogHeadRequestError";
		// Written as an error rather than a warning, still rate-limited per URI.
		Instance.LogMessage(uri, methodName, WriteError, $"FTMSI-B {shortID}: HEAD request error ('{message}')");
	}

}
}
