/*
 * Server-side API layer over moo connections. ApiClient wraps one MooConnection. It turns each
 * incoming request into an ApiRequestContext raised through RequestReceived, sends outbound
 * requests with JSON bodies and decodes their responses, and can run a ping timer that disposes
 * the client once the connection has been idle too long. ApiRequestContext sends any number of
 * Continue responses and at most one final Complete, serialised on the owning client's _lock.
 * ApiSubscriptionHelper holds subscribed request contexts, completes them on unsubscribe or
 * CompleteAll, drops them when their client disconnects, and raises Activated or Deactivated when
 * the set turns non-empty or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Zalsabex.Moo;
using Zalsabex.Http;
using Base;
using Zalsabex.JSONExtensions;
using static Zalsabex.CallingThread;

namespace Zalsabex.Broker.ZalsabexApi
{
	public class ApiRequestFailure : Exception
	{
	}

	public class ApiSubscriptionHelper
	{
		/// <summary>
		/// Keeps the request context open as a subscription under the request's subscription_key.
		/// The Disconnected handler removes it again, and _Update raises Activated if this is the
		/// first subscriber.
		/// </summary>
		public void Subscribe(ApiRequestContext cx, JDictionary req)
		{
			var sub = new Subscription { SubscriptionKey = req.GetString("subscription_key"), cx = cx };
			_subs.Add(sub);
			cx.Client.Disconnected += () => { _subs.Remove(sub); _Update(); };
			_Update();
		}
		/// <summary>
		/// Returns a copy, so callers can enumerate it while subscriptions are added or removed.
		/// </summary>
		public IList<ApiRequestContext> Subscribers => _subs.Select(x => x.cx).ToList();
		public void Unsubscribe(ApiRequestContext cx, JDictionary req)
		{
			// Matches on both client and key, so one client cannot end another client's
			// subscription that has the same key. Each match is completed with Unsubscribed before
			// the unsubscribe request itself is answered.
			var rm = _subs.Where(x => x.cx.Client == cx.Client && x.SubscriptionKey == req.GetString("subscription_key")).ToList();
			bool success = false;
			foreach (var r in rm)
			{
				_subs.Remove(r);
				r.cx.Complete("Unsubscribed");
				success = true;
			}
			_Update();
			if (success) cx.Complete("Success");
			else cx.Complete("SubscriptionNotFound");
		}
		class Subscription
		{
			public string SubscriptionKey { get; set; }
			public ApiRequestContext cx { get; set; }
		}
		readonly List<Subscription> _subs = new List<Subscription>();
		public void CompleteAll(string name)
		{
			// Clears the list before completing any context, so it is already empty while the
			// Complete calls run; _Update then raises Deactivated if there had been subscribers.
			var all = _subs.ToList();
			_subs.Clear();
			foreach (var x in all) x.cx.Complete(name);
			_Update();
		}
		bool _has_subscribers;
		/// <summary>
		/// Fires only on transitions: when the count goes from 0 to 1 Activated runs, from 1 to 2
		/// nothing runs, and from 2 to 0 Deactivated runs once.
		/// </summary>
		private void _Update()
		{
			bool has_subscribers = _subs.Count > 0;
			if (has_subscribers == _has_subscribers) return;
			if (has_subscribers && !_has_subscribers)
			{
				var a = Activated; if (a != null) a();
			}
			if (_has_subscribers && !has_subscribers)
			{
				var d = Deactivated; if (d != null) d();
			}
			_has_subscribers = has_subscribers;
		}
		public bool IsSubscribed { get { return _subs.Count > 0; } }
		public event Action Activated;
		public event Action Deactivated;
	}

	public class ApiClient : IDisposable
	{
		public ApiClient(IPEndPoint remoteep, MooConnection conn)
		{
			_remoteep = remoteep;
			_conn = conn;
			_conn.Disconnected += delegate (MooDisconnectReason r) {
				OnDisconnected();
			};
			_conn.RequestReceived += delegate (MooRequestContext cx, MooMessage r) {
				OnRequestReceived(new ApiRequestContext(this, cx), r);
			};
			Entitlements = Array.Empty<string>();
		}
		internal object _lock = new object();
		bool _disconnected;
		readonly TimerOwner _pingTimer = new TimerOwner();
		public event Action Disconnected;
		internal Extension Extension { get; set; }
		internal string[] Entitlements { get; set; }
		public const int DefaultPingTimeoutSeconds = 5;
		public const int WebDisplayPingTimeoutSeconds = 20;
		private const int MinPingTimeoutSeconds = 3;
		private const int PingIntervalMs = 2000;
		/// <summary>
		/// Every 2000 ms the timer checks idle time and otherwise sends a quiet ping whose reply is
		/// ignored. The idle limit is floored at 3 seconds, so BeginPings(1) reaps after 3 s of
		/// inactivity and the default after 5 s.
		/// </summary>
		public void BeginPings(int timeoutSeconds = DefaultPingTimeoutSeconds)
		{
			int reapSeconds = Math.Max(timeoutSeconds, MinPingTimeoutSeconds);
			_pingTimer.TrySetTimer(() => CallingThread.Current.AddPeriodicTimer(PingIntervalMs, () => {
				// The callback returns true on the already-disconnected and timed-out paths, and
				// false after sending a ping.
				if (_disconnected) return true;
				if (DateTime.UtcNow - _conn.LastActive > TimeSpan.FromSeconds(reapSeconds))
				{
					Eldelin.Debug.WriteTrace("[roonapi] {0} CONNECTION TIMEOUT", this);
					Dispose();
					return true;
				}
				var mr = new MooMessage { Name = "com.roonlabs.ping:1/ping" };
				mr.Headers["Logging"] = "quiet";
				_conn.Request(mr, delegate (MooMessage m) { });
				return false;
			}));
		}
		protected void OnRequestReceived(ApiRequestContext cx, MooMessage request)
		{
			if (RequestReceived != null)
				RequestReceived(cx, request);
		}
		/// <summary>
		/// The flag is tested and set under _lock, so Disconnected fires at most once however many
		/// paths call this; the event itself is raised outside the lock.
		/// </summary>
		protected void OnDisconnected()
		{
			lock (_lock)
			{
				if (_disconnected) return;
				_disconnected = true;
			}
			var d = Disconnected; if (d != null) d();
		}
		/// <summary>
		/// Cancels the ping timer, raises Disconnected, then disposes the connection; if the
		/// connection later reports its own disconnect, the flag makes that call return early.
		/// </summary>
		public virtual void Dispose()
		{
			_pingTimer.DisposeAndCancel();
			OnDisconnected();
			_conn.Dispose();
		}
		public override string ToString()
		{
			return string.Format("[apiclient {0}]", _remoteep);
		}
		public void SendRequest(string svcname, string reqname, ApiResponseCallback cb = null)
		{
			SendRequest(svcname, reqname, null, cb);
		}
		/// <summary>
		/// A null callback becomes a no-op. The callback receives the response name, the decoded
		/// body and whether the response is final.
		/// </summary>
		public void SendRequest(string svcname, string reqname, JDictionary data, ApiResponseCallback cb = null)
		{
			var mr = new MooMessage { Name = svcname + "/" + reqname };
			if (cb == null) cb = new ApiResponseCallback(delegate (string a, JDictionary b, bool c) { });
			if (data != null)
			{
				var s = JSON.JsonEncode(data);
				mr.Content.Set(s);
				mr.Headers["Content-Type"] = "application/json";
				Eldelin.Debug.WriteTrace("[roonapi] {0} REQUEST {1}/{2} {3}", this, svcname, reqname, s);
			}
			else Eldelin.Debug.WriteTrace("[roonapi] {0} REQUEST {1}/{2}", this, svcname, reqname);
			_conn.Request(mr,
				delegate (MooMessage response)
				{
					// A missing response is reported as a final NetworkError with no data.
					if (response == null)
					{
						cb("NetworkError", null, true);
						return;
					}
					JDictionary data = null;
					if (response.ContentType == "application/json")
					{
						var s = response.Content.AsString();
						// JSON that does not decode to an object gives null data, while a non-JSON
						// response gives an empty dictionary instead.
						data = JSON.JsonDecode(s) as JDictionary;
						Eldelin.Debug.WriteTrace("[roonapi] {0} {1} {2} {3}", this, response.Verb.ToString().ToUpperInvariant(), response.Name, s);
					}
					else
					{
						data = new JDictionary();
						Eldelin.Debug.WriteTrace("[roonapi] {0} {1} {2}", this, response.Verb.ToString().ToUpperInvariant(), response.Name);
					}
					// Only the COMPLETE verb passes true as the final flag; any other verb passes
					// false.
					cb(response.Name, data, response.Verb == "COMPLETE");
				}
			);
		}
		public string IPAddress { get { return _remoteep.Address.ToString(); } }
		public event ApiRequestCallback RequestReceived;
		private readonly IPEndPoint _remoteep;
		MooConnection _conn;
	}

	public class ApiRequestContext
	{
		/// <summary>
		/// Set once a final Complete has been sent; after that, Complete or Continue throws.
		/// </summary>
		bool _didfinal;
		MooRequestContext _cx;
		public ApiRequestContext(ApiClient client, MooRequestContext cx)
		{
			_client = client;
			_cx = cx;
		}
		readonly ApiClient _client;
		public ApiClient Client { get { return _client; } }
		/// <summary>
		/// Cleared by OnDisconnected; after that, every Complete and Continue returns silently
		/// without sending.
		/// </summary>
		bool _isconnected = true;
		public void Complete(string name, string content_type, ByteBuffer bb)
		{
			// Uses the client's _lock, shared by every context of that client and by
			// OnDisconnected, so responses on one client are sent one at a time.
			lock (_client._lock)
			{
				if (!_isconnected) return;
				if (_didfinal) throw new InvalidOperationException("Already sent a final response");
				_didfinal = true;
				Eldelin.Debug.WriteTrace("[roonapi] {0} COMPLETE {1} <{2} bytes>", _client, name, bb.Length);
				var resp = new MooMessage { Name = name };
				resp.Headers["Content-Type"] = content_type;
				resp.Content.Set(bb.Data, 0, bb.Length, true);
				// An InvalidOperationException from the moo context is logged and swallowed;
				// _didfinal stays set, so another Complete still throws.
				try
				{
					_cx.Complete(resp);
				}
				catch (InvalidOperationException x)
				{
					Eldelin.Debug.WriteTrace("[roonapi] {0} FAILED: " + x.Message); // really expected when clients go away
				}
			}
		}
		public void Complete(string name, JDictionary response = null)
		{
			lock (_client._lock)
			{
				if (!_isconnected) return;
				if (_didfinal) throw new InvalidOperationException("Already sent a final response");
				_didfinal = true;
				Eldelin.Debug.WriteTrace("[roonapi] {0} COMPLETE {1}{2}", _client, name, response == null ? "" : " " + JSON.JsonEncode(response));
				var resp = new MooMessage { Name = name };
				if (response != null)
				{
					resp.Content.Set(JSON.JsonEncode(response));
					resp.Headers["Content-Type"] = "application/json";
				}
				try
				{
					_cx.Complete(resp);
				}
				catch (InvalidOperationException x)
				{
					Eldelin.Debug.WriteTrace("[roonapi] {0} FAILED: " + x.Message); // really expected when clients go away
				}
			}
		}
		/// <summary>
		/// Does not set _didfinal, so it may be called any number of times before Complete. With
		/// log false it skips the trace and adds the Logging: quiet header that the ping also uses.
		/// </summary>
		public void Continue(string name, JDictionary response = null, bool log = true)
		{
			lock (_client._lock)
			{
				if (!_isconnected) return;
				if (_didfinal) throw new InvalidOperationException("Already sent a final response");
				if (log)
					Eldelin.Debug.WriteTrace("[roonapi] {0} CONTINUE {1}{2}", _client, name, response == null ? "" : " " + JSON.JsonEncode(response));
				var resp = new MooMessage { Name = name };
				if (response != null)
				{
					resp.Content.Set(JSON.JsonEncode(response));
					resp.Headers["Content-Type"] = "application/json";
				}
				if (!log)
					resp.Headers["Logging"] = "quiet";
				try
				{
					_cx.Continue(resp);
				}
				catch (InvalidOperationException x)
				{
					Eldelin.Debug.WriteTrace("[roonapi] {0} FAILED: " + x.Message); // really expected when clients go away
				}
			}
		}
		public event Action Disconnected;
		/// <summary>
		/// Follows the same once-only pattern as ApiClient.OnDisconnected, but guarded by the
		/// client's lock.
		/// </summary>
		protected void OnDisconnected()
		{
			lock (_client._lock)
			{
				if (!_isconnected) return;
				_isconnected = false;
			}
			var d = Disconnected; if (d != null) d();
		}
	}
}
