/*
 * Keeps a millisecond offset between the local clock and time read from an NTP server, and adds it
 * to local time in UtcNow, Now and UnixNow unless the use_system_time setting exists. Initialize
 * must run first: it restores the saved offset from the registry, subscribes to clock-change and
 * reachability events, starts a background query and arms a one-shot timer. _FetchTimeFromServer
 * queries the server, updates and saves the offset under _skewUpdateLock, and re-arms the timer,
 * while _fetchingTime allows only one query at a time. GetUtcNowSafe waits for a fresh offset,
 * with an optional timeout, before it reports.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Eldelin;

namespace Zalsabex
{
    public static class RealTime
{
	/// <summary>
	/// Milliseconds added to the local clock, positive when the server is ahead. For example, a
	/// server time of 12:00:02 against a local 12:00:00 gives 2000.
	/// </summary>
	private static double _skew = 0d;
	private static readonly object _skewUpdateLock = new object();
	private static bool _gotNetworkTime = false;
	private static bool _fetchingTime = false;
	private static DateTime? _lastNetworkTimeCheck = null;
	private static System.Threading.Timer _updateTimer = null;
	/// <summary>
	/// 21600 s is six hours. It is the age at which an offset counts as stale, and, plus one
	/// second, the timer's due time.
	/// </summary>
	private static int _updateFrequencySeconds = 21600;
	private static readonly DateTime __epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	/// <summary>
	/// Read once when the class is first used. When true, every clock read returns plain system
	/// time and the offset is ignored.
	/// </summary>
	private static readonly bool _useSystemTime = new Eldelin.EldelinSettings("use_system_time").Exists;
	public static void Initialize() {
		if (Eldelin.EldelinRegistry.Get("Client", "clockskew").Exists) Zalsabex.RealTime._skew = Eldelin.EldelinRegistry.Get("Client", "clockskew").Double;
		SystemNotification.Instance.TimeChanged += Zalsabex.RealTime._TimeChanged;
		Eldelin.NetworkReachability.Instance.ReachabilityChanged += (Eldelin.NetworkReachability reachability) => {
			if (reachability.Status == Eldelin.NetworkReachability.NetworkStatus.Reachable) {
				Zalsabex.RealTime._UpdateIfOutdated();
			}
		};
		Zalsabex.RealTime._FetchTimeFromServerInBackground(null);
		// A period of -1 makes the timer fire once, (21600 + 1) * 1000 = 21,601,000 ms after it is
		// armed. Each successful query re-arms it.
		Zalsabex.RealTime._updateTimer = new System.Threading.Timer((object _) => {
			Zalsabex.RealTime._UpdateIfOutdated();
		}, null, (Zalsabex.RealTime._updateFrequencySeconds + 1) * 1000, -1);
	}
	public static DateTime UtcNow {
		get {
			if (!Zalsabex.RealTime._useSystemTime) return DateTime.UtcNow.AddMilliseconds(Zalsabex.RealTime._skew);
			return DateTime.UtcNow;
		}
	}
	public static DateTime Now {
		get {
			if (!Zalsabex.RealTime._useSystemTime) return DateTime.Now.AddMilliseconds(Zalsabex.RealTime._skew);
			return DateTime.Now;
		}
	}
	public static long UnixNow {
		get {
			// Whole seconds since the Unix epoch on the corrected clock. The cast truncates toward
			// zero.
			return (long)(Zalsabex.RealTime.UtcNow - Zalsabex.RealTime.__epoch).TotalSeconds;
		}
	}
	/// <summary>
	/// Reports the corrected time through cbResult, posted back to the calling thread, only once
	/// the offset is fresh. A timeout_ms of -1 sets no timer. Otherwise, if the timer fires first,
	/// aborted is set, NetworkTimeout is reported and any later result is dropped.
	/// </summary>
	public static void GetUtcNowSafe(int timeout_ms, Base.ResultCallback<DateTime> cbResult) {
		bool finished = false;
		bool aborted = false;
		if (Zalsabex.RealTime._useSystemTime) {
			cbResult((Base.Result<DateTime>)DateTime.UtcNow);
			return;
		}
		if (timeout_ms != -1) CallingThread.Current.AddOneShotTimer((long)timeout_ms, () => {
			if (!finished) {
				aborted = true;
				cbResult((Base.Result<DateTime>)Base.Status.NetworkTimeout);
			}
		}, null);
		CallingThread.Current.DoThreadPoolWork((CallingThread cx) => {
			// When the offset is fresh, the answer comes back at once with no network query.
			if (Zalsabex.RealTime._TimeIsValid()) {
				cx.Post(() => {
					cbResult((Base.Result<DateTime>)DateTime.UtcNow.AddMilliseconds(Zalsabex.RealTime._skew));
				}, null, null);
				return;
			}
			bool fetchingTime;
			fetchingTime = false;
			lock (Zalsabex.RealTime._skewUpdateLock) {
				fetchingTime = Zalsabex.RealTime._fetchingTime;
			}
			// No query is running, so one runs on this worker thread. A failure passes its status,
			// NetworkError or UnexpectedError, on to cbResult.
			if (!fetchingTime) {
				Zalsabex.RealTime._FetchTimeFromServer(new Base.ResultCallback<double>((Base.Result<double> result) => {
					finished = true;
					if (aborted) return;
					if (result.IsSuccess) {
						cx.Post(() => {
							cbResult((Base.Result<DateTime>)DateTime.UtcNow.AddMilliseconds(Zalsabex.RealTime._skew));
						}, null, null);
						return;
					}
					cx.Post(() => {
						cbResult((Base.Result<DateTime>)result.Status);
					}, null, null);
				}));
				return;
			}
			bool gotNetworkTime;
			gotNetworkTime = false;
			// Another query is already running, so this polls every 50 ms until that query
			// succeeds or the timeout sets aborted.
			while (!gotNetworkTime && !aborted) {
				System.Threading.Thread.Sleep(50);
				lock (Zalsabex.RealTime._skewUpdateLock) {
					gotNetworkTime = Zalsabex.RealTime._gotNetworkTime;
				}
			}
			finished = true;
			if (gotNetworkTime && !aborted) {
				cx.Post(() => {
					cbResult((Base.Result<DateTime>)DateTime.UtcNow.AddMilliseconds(Zalsabex.RealTime._skew));
				}, null, null);
				return;
			}
			if (!aborted) cx.Post(() => {
				cbResult((Base.Result<DateTime>)Base.Status.NetworkError);
			}, null, null);
		});
	}
	/// <summary>
	/// True only when a query has succeeded and fewer than 21600 s have passed since then, measured
	/// on the corrected clock. Before the first success it is false.
	/// </summary>
	private static bool _TimeIsValid() {
		lock (Zalsabex.RealTime._skewUpdateLock) {
			if (Zalsabex.RealTime._lastNetworkTimeCheck.HasValue) {
				return Zalsabex.RealTime.UtcNow - Zalsabex.RealTime._lastNetworkTimeCheck.Value < TimeSpan.FromSeconds(Zalsabex.RealTime._updateFrequencySeconds);
			}
			return false;
		}
	}
	/// <summary>
	/// A change to the system clock makes the old offset meaningless. The offset is therefore reset
	/// to zero, saved, and a new query is started, unless one is already running.
	/// </summary>
	private static void _TimeChanged() {
		lock (Zalsabex.RealTime._skewUpdateLock) {
			if (Zalsabex.RealTime._fetchingTime) return;
			Zalsabex.RealTime._UpdateSkew(0d);
			Zalsabex.RealTime._FetchTimeFromServerInBackground(null);
		}
	}
	private static void _UpdateIfOutdated() {
		CallingThread.Current.DoThreadPoolWork((CallingThread cx) => {
			if (Zalsabex.RealTime._TimeIsValid()) return;
			Zalsabex.RealTime._FetchTimeFromServer(null);
		});
	}
	private static void _FetchTimeFromServerInBackground(Base.ResultCallback<double> cb) {
		CallingThread.Current.DoThreadPoolWork((CallingThread cx) => {
			Zalsabex.RealTime._FetchTimeFromServer(cb != null ? new Base.ResultCallback<double>((Base.Result<double> result) => {
				cx.Post(() => {
					cb(result);
				}, null, null);
			}) : null);
		});
	}
	/// <summary>
	/// Runs synchronously and blocks on DNS and socket calls. If another query holds _fetchingTime,
	/// it returns at once without calling cb. The finally block clears the flag on every other
	/// path.
	/// </summary>
	private static void _FetchTimeFromServer(Base.ResultCallback<double> cb) {
		IPAddress[] addressList;
		IPEndPoint remoteEP;
		lock (Zalsabex.RealTime._skewUpdateLock) {
			if (Zalsabex.RealTime._fetchingTime) return;
			Zalsabex.RealTime._fetchingTime = true;
			Zalsabex.RealTime._gotNetworkTime = false;
		}
		try {
			Eldelin.Debug.WriteTrace("[realtime] fetching time from NTP server");
			addressList = Dns.GetHostEntry("pool.ntp.org").AddressList;
			if (addressList == null || addressList.Length == 0) {
				Eldelin.Debug.WriteWarning("[realtime] failed to look up address");
				if (cb != null) {
					Zalsabex.RealTime._gotNetworkTime = false;
					Zalsabex.RealTime._fetchingTime = false;
					cb((Base.Result<double>)Base.Status.NetworkError);
				}
				return;
			}
			// Only the first resolved address is tried, on UDP port 123. Send and receive each
			// time out after 5000 ms, which raises SocketException.
			remoteEP = new IPEndPoint(addressList[0], 123);
			using (Socket socket = new Socket(remoteEP.AddressFamily, SocketType.Dgram, ProtocolType.Udp)) {
				socket.ReceiveTimeout = 5000;
				socket.SendTimeout = 5000;
				socket.Connect(remoteEP);
				byte[] ntpData;
				ntpData = new byte[48];
				ntpData[0] = 27;
				for (int i = 1; i < 48; i++) {
					ntpData[i] = 0;
				}
				socket.Send(ntpData);
				socket.Receive(ntpData);
				byte offset;
				offset = 40;
				ulong intPart;
				intPart = 0;
				ulong fractPart;
				fractPart = 0;
				// Reads the big-endian timestamp at byte 40 of the reply: four bytes of whole
				// seconds since 1900, then four bytes of binary fraction.
				for (int b = 0; b <= 3; b++) {
					intPart = 256ul * intPart + ntpData[offset + b];
				}
				for (int b = 4; b <= 7; b++) {
					fractPart = 256ul * fractPart + ntpData[offset + b];
				}
				ulong milliseconds;
				// The fraction counts units of 1/2^32 s. For example, intPart 5 and fractPart
				// 2147483648 give 5000 + 500 = 5500 ms.
				milliseconds = intPart * 1000ul + fractPart * 1000ul / 4294967296ul;
				TimeSpan value;
				value = TimeSpan.FromTicks((long)milliseconds * 10000L);
				DateTime dateTime;
				dateTime = new DateTime(1900, 1, 1);
				dateTime = dateTime + value;
				// A reply below this fixed millisecond count is rejected. The throw is caught by
				// the general catch, which reports UnexpectedError.
				if (milliseconds < 3619878507543ul) {
					Eldelin.Debug.WriteTrace("[realtime] Got invalid time from NTP: {0} ({1}ms)", new object[]{
						dateTime, 
						milliseconds
					});
					throw new Exception("Got nonsense time from NTP");
				}
				Eldelin.Debug.WriteTrace("[realtime] Got time from NTP: {0} UTC ({1}ms)", new object[]{
					dateTime, 
					milliseconds
				});
				TimeSpan timeSpan;
				lock (Zalsabex.RealTime._skewUpdateLock) {
					// Done under the lock, so readers see the offset, the flags and the last-check
					// time change together.
					timeSpan = dateTime - DateTime.UtcNow;
					Zalsabex.RealTime._UpdateSkew(timeSpan.TotalMilliseconds);
					Eldelin.Debug.WriteTrace("[realtime] Updated clock skew to {0} ({1}ms)", new object[]{
						timeSpan, 
						timeSpan.TotalMilliseconds
					});
					Zalsabex.RealTime._gotNetworkTime = true;
					Zalsabex.RealTime._fetchingTime = false;
					// Read after _UpdateSkew, so the check time is stamped on the newly corrected
					// clock.
					Zalsabex.RealTime._lastNetworkTimeCheck = Zalsabex.RealTime.UtcNow;
					// Stopping the timer and arming it again restarts the one-shot countdown from
					// this success.
					Zalsabex.RealTime._updateTimer.Change(-1, -1);
					Zalsabex.RealTime._updateTimer.Change((Zalsabex.RealTime._updateFrequencySeconds + 1) * 1000, -1);
				}
				if (cb != null) cb((Base.Result<double>)timeSpan.TotalMilliseconds);
			}
		}
		catch (SocketException ex) {
			Eldelin.Debug.WriteWarning("[realtime] failed to get time: " + ex.Message);
			if (cb != null) cb((Base.Result<double>)Base.Status.NetworkError);
		}
		catch (Exception e) {
			Eldelin.Debug.WriteWarning("[realtime] Unexpected error: " + e);
			if (cb != null) cb((Base.Result<double>)Base.Status.UnexpectedError);
		}
		finally {
			lock (Zalsabex.RealTime._skewUpdateLock) {
				Zalsabex.RealTime._fetchingTime = false;
			}
		}
	}
	/// <summary>
	/// Both callers hold _skewUpdateLock. The value is also saved to the registry so that
	/// Initialize can restore it on the next start.
	/// </summary>
	private static void _UpdateSkew(double newSkew) {
		Zalsabex.RealTime._skew = newSkew;
		Eldelin.EldelinRegistry.Get("Client", "clockskew").Double = newSkew;
	}
}
    
}
