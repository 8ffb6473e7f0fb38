/*
 * Links a native shell to its web page in both directions. Incoming JSON is checked against the
 * trusted origins and parsed. Reserved method names go to built-in handlers; everything else goes
 * to the subclass through DispatchCore. Outgoing messages go through SendToPage, and the boot
 * harness is driven by injected script through TellPage. ArmHandshake starts a bring-up watchdog,
 * which each HeartbeatTick checks. OnPageReady or Reattached resolves it, then ReportContentReady
 * when WaitsForContentReport is set. RaiseFailure disarms the watchdog, records the failure, shows
 * it in the page and notifies listeners. A static locked list of armed connections lets the static
 * ReportContentFailure blame a failed load on the connections waiting on that origin.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace QuameRio.WebView;

/// <summary>
/// The per-integration hub between a plugin's native shell and its web UI.
/// </summary>
public abstract class WebViewConnection {
	/// <summary>
	/// Renames every property and dictionary key through WebViewWireName.Camel, even names set
	/// explicitly by attributes, because OverrideSpecifiedNames is on. Only the handshake and
	/// localized payloads use it; resume, suspend and close arguments use Newtonsoft's default
	/// settings.
	/// </summary>
	public static readonly JsonSerializerSettings WireJson = new() {
		ContractResolver = new DefaultContractResolver {
			NamingStrategy = new WireNamingStrategy { ProcessDictionaryKeys = true, OverrideSpecifiedNames = true }
		}
	};

	/// <summary>
	/// PascalCase → camelCase for every name that goes over the wire.
	/// </summary>
	private sealed class WireNamingStrategy : NamingStrategy {
		/// <summary>
		/// Newtonsoft calls this for each property name, and for each dictionary key because
		/// ProcessDictionaryKeys is set.
		/// </summary>
		protected override string ResolvePropertyName(string name) => WebViewWireName.Camel(name);
	}

	/// <summary>Interval between pings sent to a live page.</summary>
	private static readonly TimeSpan PingInterval = TimeSpan.FromSeconds(5);

	/// <summary>How long an outstanding ping may go unanswered before the page is considered lost.</summary>
	private static readonly TimeSpan PongTimeout = TimeSpan.FromSeconds(15);

	/// <summary>How long a newly loaded surface may stay silent before the shell declares it dead.</summary>
	public static TimeSpan HandshakeDeadline = TimeSpan.FromSeconds(15);

	/// <summary>The shipped content-ready deadline.</summary>
	public static readonly TimeSpan ShippedContentReadyDeadline = TimeSpan.FromSeconds(5);

	/// <summary>The content-ready deadline used when no source supplies a positive one.</summary>
	public static TimeSpan DefaultContentReadyDeadline = ShippedContentReadyDeadline;

	/// <summary>
	/// Read again on every access to ContentReadyDeadline. A null source, a zero or negative
	/// result, or an exception all fall back to DefaultContentReadyDeadline.
	/// </summary>
	public static Func<TimeSpan> ContentReadyDeadlineSource;

	/// <summary>
	/// Read each time a step could be shown in the page; a null source or one that throws counts as
	/// false.
	/// </summary>
	public static Func<bool> BringUpTraceInPageSource;
	/// <summary>
	/// Read on every access to Profile. Only a positive result overwrites the profile's IdleMs, so
	/// a value applied earlier stays in place when the source later returns zero.
	/// </summary>
	public static Func<int> BringUpIdleMsSource;

	/// <summary>
	/// Static hook that RaiseFailure calls for every connection, after the instance FailureRaised
	/// event; its exceptions are logged and swallowed.
	/// </summary>
	public static Action<WebViewBridgeFailure> FailureSurface;

	/// <summary>
	/// Each member of the page's boot object is tested before it is called, so the script does
	/// nothing in a document that has no boot harness.
	/// </summary>
	private const string BootDoneJs = "window.__zalsabexBoot&&window.__zalsabexBoot.done&&window.__zalsabexBoot.done()";
	/// <summary>
	/// Reserved method names that Dispatch handles itself; DispatchCore never receives them.
	/// </summary>
	internal const string DismissWire = "__dismiss";
	internal const string RetryWire = "__retry";
	internal const string BootWire = "__boot";
	internal const string StepWire = "__step";

	/// <summary>
	/// Sinks bound by the host through BindTransport, BindScript and BindReload. Every use checks
	/// for null, so messages sent before binding are dropped without error.
	/// </summary>
	private Action<string, string> _toPage;
	private Action<string> _script;
	private Action _reload;
	private bool _warnedFrameAmbiguity;
	/// <summary>
	/// Timestamp and count used to rate-limit warnings about untrusted origins; the count covers
	/// every drop since the last warning.
	/// </summary>
	private long _lastDropWarn;
	private int _dropped;
	/// <summary>
	/// Same rate-limiting pair for messages that failed to parse or to dispatch.
	/// </summary>
	private long _lastMalformedWarn;
	private int _malformed;
	private bool _warnedNoRange;
	private bool _warnedNoStrings;
	private List<string> _localizeKeys;
	/// <summary>
	/// Stopwatch ticks; zero means "never". SecondsSince treats zero as infinitely long ago.
	/// </summary>
	private long _lastPingSent;
	private long _lastPong;
	private bool _alive;
	private bool _pingOutstanding;
	private bool _bringUpLogged;
	private bool _bringUpFailed;
	/// <summary>
	/// Set by MarkAlive and cleared by ArmHandshake; together with _contentReported it decides
	/// PageLive.
	/// </summary>
	private bool _handshaked;
	private bool _contentReported;
	private string _handshakeUrl;
	private string _handshakeOrigin;
	/// <summary>
	/// Stopwatch tick when the current wait began. Zero means the watchdog is disarmed, which
	/// CheckHandshakeDeadline and DeadlinePending both test first.
	/// </summary>
	private long _handshakeArmed;
	/// <summary>
	/// Captured when a deadline is missed, to choose between HandshakeTimeout and
	/// ContentNeverArrived.
	/// </summary>
	private WebViewConnection.BringUpStage _deadlineStage = WebViewConnection.BringUpStage.None;

	/// <summary>Where the surface is in the bring-up — decides WHAT a missed deadline means.</summary>
	private enum BringUpStage { None, Handshake, ContentReady }

	private readonly WebViewBringUpTrace _bringUp = new WebViewBringUpTrace();

	private static readonly object _armedLock = new object();
	/// <summary>
	/// Connections still waiting for their handshake, shared by all instances because
	/// ReportContentFailure is static. ArmHandshake adds to it, and DisarmHandshake or
	/// ResolveHandshake removes; every access holds _armedLock.
	/// </summary>
	private static readonly List<WebViewConnection> _armed = new List<WebViewConnection>();

	protected WebViewConnection() {
	}

	/// <summary>
	/// Receives each non-reserved method with its arguments re-serialized compactly, or "null" when
	/// absent. The method is null when the message has no "method" field.
	/// </summary>
	protected abstract void DispatchCore(string method, string argsJson);

	public virtual void ApplyLaunchContext(object context) {
	}

	internal void BindTransport(Action<string, string> sink) {
		_toPage = sink;
	}

	/// <summary>
	/// Null or empty arguments become the JSON literal null, so the page always receives parseable
	/// JSON.
	/// </summary>
	protected internal void SendToPage(string method, string argsJson) {
		_toPage?.Invoke(method, string.IsNullOrEmpty(argsJson) ? "null" : argsJson);
	}

	internal void BindScript(Action<string> sink) {
		_script = sink;
	}

	/// <summary>
	/// JsString quotes and escapes the label, so its text cannot end the string literal inside the
	/// injected script.
	/// </summary>
	private static string BootShowJs(string closeLabel) =>
		"window.__zalsabexBoot&&window.__zalsabexBoot.show&&window.__zalsabexBoot.show(" + JsString(closeLabel) + ")";

	/// <summary>
	/// Arguments are positional: message, retry flag as 1 or 0, retry label (null when not
	/// retryable), close label.
	/// </summary>
	private static string BootFailJs(string message, bool retry, string retryLabel, string closeLabel) =>
		"window.__zalsabexBoot&&window.__zalsabexBoot.fail&&window.__zalsabexBoot.fail(" + JsString(message) + "," + (retry ? "1" : "0") + "," + JsString(retryLabel) + "," + JsString(closeLabel) + ")";

	/// <summary>
	/// A JSON string literal is also a valid JavaScript string literal; non-ASCII characters are
	/// escaped. A null input yields a bare null.
	/// </summary>
	private static string JsString(string s) =>
		s != null ? JsonConvert.ToString(s, '"', StringEscapeHandling.EscapeNonAscii) : "null";

	public virtual string IntegrationName => null;
	public virtual string ContractVersion => null;
	public virtual string ContractHash => null;

	/// <summary>Whether the platform reports the origin of each frame rather than only the main frame's.</summary>
	public bool PerFrameOriginGuaranteed { get; set; }

	/// <summary>
	/// The order matters. First the origin must be trusted. Then, while any non-baseline origin is
	/// trusted and the platform cannot report per-frame origins, every message is refused, even
	/// from trusted origins. The try block covers the handlers and DispatchCore too, so their
	/// exceptions are also counted as malformed messages.
	/// </summary>
	public void Dispatch(string json, string origin) {
		if (!OriginTrustPolicy.IsTrusted(origin, TrustedOrigins)) {
			WarnDropped(origin);
			return;
		}
		if (!PerFrameOriginGuaranteed && OriginTrustPolicy.HasNonBaselineOrigin(TrustedOrigins)) {
			WarnFrameAmbiguity(origin);
			return;
		}
		try {
			var message = JObject.Parse(json);
			string method = (string)message["method"];
			JToken args = message["args"];
			string argsJson = args == null ? "null" : args.ToString(Formatting.None);
			if (method == DismissWire) { OnPageDismissRequested(); return; }
			if (method == RetryWire) { OnPageRetryRequested(); return; }
			if (method == BootWire) { OnHarnessAnnounced(origin); return; }
			if (method == StepWire) { OnPageStepReported(argsJson); return; }
			// For example, {"method":"save","args":{"id":3}} reaches DispatchCore as ("save",
			// "{\"id\":3}").
			DispatchCore(method, argsJson);
		} catch (Exception x) {
			WarnMalformed(x);
		}
	}

	/// <summary>
	/// Only a JSON string argument counts. "  fonts loaded  " is recorded as "fonts loaded", and
	/// anything longer than 40 characters is cut to its first 40. Non-strings, unparsable input and
	/// blank text are ignored without a log.
	/// </summary>
	private void OnPageStepReported(string argsJson) {
		if (string.IsNullOrEmpty(argsJson)) return;
		string step;
		try {
			JToken token = JToken.Parse(argsJson);
			step = token != null && token.Type == JTokenType.String ? (string)token : null;
		} catch (Exception) {
			return;
		}
		if (string.IsNullOrWhiteSpace(step)) return;
		step = step.Trim();
		if (step.Length > 40) step = step.Substring(0, 40);
		ReportStep(step);
	}

	/// <summary>
	/// The base version only logs. Subclasses override it to close the surface, and
	/// DismissStrandedSurface relies on that override.
	/// </summary>
	internal virtual void OnPageDismissRequested() {
		Log.WriteWarning("[WebView] '{0}' was asked to dismiss itself, but this integration implements no dismissal", IntegrationName ?? "(unknown)");
	}

	/// <summary>
	/// Retry is honoured only when a current Failure is retryable and a reload sink is bound.
	/// Otherwise a warning is logged, and exceptions from the reload are logged too.
	/// </summary>
	internal void OnPageRetryRequested() {
		var failure = Failure;
		if (failure == null || !failure.IsRetryable) {
			Log.WriteWarning("[WebView] '{0}' asked to be retried, but its current state ({1}) is not one retrying can help; ignoring",
				IntegrationName ?? "(unknown)", failure?.Fault.ToString() ?? "no failure");
			return;
		}
		if (_reload == null) {
			Log.WriteWarning("[WebView] '{0}' asked to be retried, but nothing owns this connection's surface", IntegrationName ?? "(unknown)");
			return;
		}
		Log.WriteInfo("[WebView] '{0}' is being loaded again at the listener's request, after {1}", IntegrationName ?? "(unknown)", failure.Fault);
		try {
			_reload();
		} catch (Exception x) {
			Log.WriteWarning("[WebView] retrying '{0}' threw: {1}", IntegrationName ?? "(unknown)", x.Message);
		}
	}

	internal void BindReload(Action sink) {
		_reload = sink;
	}

	/// <summary>
	/// Combined with HarnessInPage, this decides whether a failure counts as shown in the page
	/// (FailureShownInPage) and whether a surface is stranded (StrandedByFailure).
	/// </summary>
	public bool HostedDocument { get; internal set; }

	/// <summary>True once this document's boot harness has announced itself.</summary>
	public bool HarnessInPage { get; private set; }

	/// <summary>
	/// When ArmHandshake derived an origin, only an announcement from that origin counts, compared
	/// case-insensitively. When no origin could be derived, any origin is accepted. A valid
	/// announcement records the "document" step.
	/// </summary>
	private void OnHarnessAnnounced(string origin) {
		// An announcement can only be honoured from the document it was armed with.
		if (_handshakeOrigin != null
			&& !string.Equals(_handshakeOrigin, origin, StringComparison.OrdinalIgnoreCase)) {
			Log.WriteWarning("[WebView] ignoring a boot-harness announcement for '{0}' from '{1}': the document is served from '{2}'", IntegrationName ?? "(unknown)", origin ?? "(null)", _handshakeOrigin);
			return;
		}
		HarnessInPage = true;
		ReportStep("document");
	}

	/// <summary>
	/// Warns once per connection; later refusals stay silent.
	/// </summary>
	private void WarnFrameAmbiguity(string origin) {
		if (_warnedFrameAmbiguity) return;
		_warnedFrameAmbiguity = true;
		Log.WriteWarning("[WebView] refusing page->shell from '{0}': this platform reports only the main-frame origin and this surface trusts remote content (iframe could impersonate it)", origin ?? "(null)");
	}

	/// <summary>
	/// Every drop is counted, but a warning is written at most once every five seconds. The first
	/// drop logs at once with a count of 1. Drops within the next five seconds only add to the
	/// count. The first drop after that window logs the total, including itself, and resets the
	/// count.
	/// </summary>
	private void WarnDropped(string origin) {
		_dropped++;
		if (_lastDropWarn != 0L && SecondsSince(_lastDropWarn) < 5d) return;
		_lastDropWarn = Stopwatch.GetTimestamp();
		Log.WriteWarning("[WebView] dropped {0} page->shell message(s) from untrusted origin '{1}' (trusted: baseline + [{2}])", _dropped, origin ?? "(null)", string.Join(", ", TrustedOrigins));
		_dropped = 0;
	}

	/// <summary>
	/// Same five-second rate limit as WarnDropped, reporting the latest exception's type and
	/// message.
	/// </summary>
	private void WarnMalformed(Exception error) {
		_malformed++;
		if (_lastMalformedWarn != 0L && SecondsSince(_lastMalformedWarn) < 5d) return;
		_lastMalformedWarn = Stopwatch.GetTimestamp();
		Log.WriteWarning("[WebView] dropped {0} malformed page->shell message(s); latest failed with {1}: {2}", _malformed, error.GetType().Name, error.Message);
		_malformed = 0;
	}

	public virtual void NotifyResume(bool firstShow, string reason) {
		SendToPage("onResume", JsonConvert.SerializeObject(new ResumeArgs(firstShow, reason)));
	}

	public virtual void NotifySuspend(string reason) {
		SendToPage("onSuspend", JsonConvert.SerializeObject(new SuspendArgs(reason)));
	}

	/// <summary>
	/// Disarms first, so a closing surface can neither time out later nor be blamed for a content
	/// failure. It then tells the page and runs the OnClosed hook.
	/// </summary>
	public void NotifyClose(string reason) {
		DisarmHandshake();
		SendToPage("onClose", JsonConvert.SerializeObject(new CloseArgs(reason)));
		OnClosed();
	}

	internal virtual void OnClosed() {
	}

	public void NotifyStopPlayback() {
		SendToPage("stopPlayback", "null");
	}

	/// <summary>
	/// For a page that is already running and gets attached again. The handshake counts as resolved
	/// and the heartbeat restarts. Resume is sent with firstShow false, and cached localized
	/// strings are sent again if the page ever asked for any.
	/// </summary>
	public virtual void Reattached(string reason) {
		ResolveHandshake();
		MarkAlive();
		NotifyResume(false, reason);
		RefreshLocalized();
	}

	/// <summary>
	/// Reads the page's contract range and build, each collapsed to one line of at most 120
	/// characters; unreadable arguments leave both null. The handshake reply goes out whether or
	/// not the range is accepted, so the page always learns the verdict. A rejection raises
	/// IncompatibleContract and stops before the page is marked alive.
	/// </summary>
	internal void OnPageReady(string argsJson) {
		string range = null;
		string build = null;
		try {
			var args = JObject.Parse(argsJson ?? "null");
			range = WebViewConsoleBridge.OneLine((string)args["contract"], 120);
			build = WebViewConsoleBridge.OneLine((string)args["build"], 120);
		} catch {
		}
		bool accepted = WebViewHandshake.Accepts(ContractVersion, range, out string reason);
		SendToPage("onHandshake", JsonConvert.SerializeObject(new HandshakeArgs(IntegrationName, ContractVersion, ContractHash, accepted, reason), WireJson));
		if (!accepted) {
			RaiseFailure(new WebViewBridgeFailure {
				Fault = WebViewBridgeFault.IncompatibleContract, Integration = IntegrationName,
				ShellContract = ContractVersion, PageRange = range, PageBuild = build
			});
			return;
		}
		// Warns once per connection when the page declares no range but this shell has a contract
		// version.
		if (range == null && ContractVersion != null && !_warnedNoRange) {
			_warnedNoRange = true;
			Log.WriteWarning("[WebView] '{0}' page declared no bridge contract range in ready() — this shell speaks {1}. A page deployed separately from Zalsabex must declare one (e.g. contract: '^{1}'); see BRIDGE_VERSIONING.md", IntegrationName ?? "(unknown)", ContractVersion);
		}
		// The watchdog is resolved before the virtual OnPageReady runs, so an override sees the
		// handshake already done.
		ResolveHandshake();
		OnPageReady();
	}

	/// <summary>
	/// The default marks the page alive and sends its first resume, with firstShow true.
	/// </summary>
	internal virtual void OnPageReady() {
		MarkAlive();
		NotifyResume(true, "initial");
	}

	/// <summary>
	/// The reason is cut to one line of 200 characters; unreadable arguments give a null reason. A
	/// PageReportedFailure is raised in every case.
	/// </summary>
	internal void OnPageFailed(string argsJson) {
		string reason = null;
		try {
			reason = WebViewConsoleBridge.OneLine((string)JObject.Parse(argsJson ?? "null")["reason"], 200);
		} catch {
		}
		RaiseFailure(new WebViewBridgeFailure {
			Fault = WebViewBridgeFault.PageReportedFailure, Integration = IntegrationName,
			ShellContract = ContractVersion, PageReason = reason
		});
	}

	/// <summary>
	/// When the arguments are not an object, the whole raw text becomes the line and the level
	/// stays null. Levels match case-insensitively; anything other than error or warn is written as
	/// info, once ShouldForward lets it through.
	/// </summary>
	internal virtual void OnPageLog(string argsJson) {
		string level = null;
		string line = argsJson;
		string url = null;
		try {
			var args = JObject.Parse(argsJson);
			level = (string)args["level"];
			line = (string)args["line"] ?? argsJson;
			url = (string)args["url"];
		} catch {
		}
		if (!WebViewConsoleBridge.ShouldForward(level, WebViewConsoleBridge.Enabled, WebViewConsoleBridge.Verbose)) return;
		string text = WebViewConsoleBridge.Format(level, url, line);
		switch (level?.ToLowerInvariant()) {
			case "error": Log.WriteError(text); return;
			case "warn": Log.WriteWarning(text); return;
			default: Log.WriteInfo(text); return;
		}
	}

	internal virtual void OnPlaybackStopped() {
	}

	/// <summary>
	/// Only non-empty string keys are kept. The list is cached, so Reattached and RefreshLocalized
	/// can answer again without a new request. An unreadable request is answered with whatever keys
	/// were read before the error.
	/// </summary>
	internal void OnPageLocalize(string argsJson) {
		var keys = new List<string>();
		try {
			if (JObject.Parse(argsJson ?? "null")["keys"] is JArray array) {
				foreach (JToken token in array) {
					string key = (string)token;
					if (!string.IsNullOrEmpty(key)) keys.Add(key);
				}
			}
		} catch {
			Log.WriteWarning("[WebView] '{0}' sent a localize request we could not read — answering with nothing", IntegrationName ?? "(unknown)");
		}
		if (!WebViewStrings.HasSource && keys.Count > 0 && !_warnedNoStrings) {
			_warnedNoStrings = true;
			Log.WriteInfo("[WebView] '{0}' asked for {1} localised string(s) with no dictionary registered — answering in English", IntegrationName ?? "(unknown)", keys.Count);
		}
		_localizeKeys = keys;
		AnswerLocalize();
	}

	/// <summary>
	/// Does nothing until the page has asked at least once, or after OnPageLost clears the cache.
	/// </summary>
	private void AnswerLocalize() {
		var keys = _localizeKeys;
		if (keys == null) return;
		SendToPage("onLocalized", JsonConvert.SerializeObject(new WebViewLocalizedStrings(WebViewStrings.ResolveAll(keys)), WireJson));
	}

	protected void RefreshLocalized() {
		AnswerLocalize();
	}

	/// <summary>
	/// A zero timestamp gives double.MaxValue, so every elapsed-time check passes. For example, the
	/// first HeartbeatTick after going alive sends a ping at once.
	/// </summary>
	private static double SecondsSince(long ts) =>
		ts != 0L ? (double)(Stopwatch.GetTimestamp() - ts) / Stopwatch.Frequency : double.MaxValue;

	/// <summary>
	/// Milliseconds from the Stopwatch, obtained by dividing ticks by ticks-per-millisecond.
	/// </summary>
	private static long NowMs() => Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000L);

	public WebViewBringUpProfile BringUpProfile { get; set; }

	/// <summary>
	/// Creates the default profile lazily. On every access it overwrites CapMs with the current
	/// surface budget and applies a positive idle override. It changes the very object assigned to
	/// BringUpProfile. Example: with WaitsForContentReport false and HandshakeDeadline at 15
	/// seconds, CapMs becomes 15000.
	/// </summary>
	private WebViewBringUpProfile Profile {
		get {
			var profile = BringUpProfile ??= WebViewBringUp.DefaultProfile();
			profile.CapMs = (int)SurfaceBudget.TotalMilliseconds;
			try {
				int idleMs = BringUpIdleMsSource?.Invoke() ?? 0;
				if (idleMs > 0) profile.IdleMs = idleMs;
			} catch (Exception x) {
				Log.WriteWarning("[WebView] the bring-up idle source threw: {0}", x.Message);
			}
			return profile;
		}
	}

	/// <summary>
	/// When Record returns false, nothing is logged, shown or raised. The time is read again
	/// afterwards for the elapsed figure and the in-page display.
	/// </summary>
	public void ReportStep(string step) {
		if (!_bringUp.Record(step, NowMs())) return;
		long now = NowMs();
		Log.WriteDebug("[WebView] {0} bring-up step '{1}' at {2}ms", IntegrationName, step, _bringUp.ElapsedMs(now));
		ShowStepInPage(step, now);
		RaiseDeadlineChanged();
	}

	/// <summary>
	/// Does nothing without a script sink. Script exceptions are logged with the description in the
	/// second parameter and never propagate.
	/// </summary>
	private void TellPage(string js, string what) {
		if (_script == null) return;
		try {
			_script(js);
		} catch (Exception x) {
			Log.WriteWarning("[WebView] {0}: could not tell the page about {1}: {2}", IntegrationName, what, x.Message);
		}
	}

	/// <summary>
	/// Runs only when the trace source enables in-page tracing. It passes the step, the profile's
	/// idle allowance for that step, and the current trace description.
	/// </summary>
	private void ShowStepInPage(string step, long nowMs) {
		if (_script == null || !TraceInPage) return;
		int idleMs = Profile.IdleAfter(step);
		TellPage("window.__zalsabexBoot&&window.__zalsabexBoot.step&&window.__zalsabexBoot.step(" + JsString(step) + "," + idleMs.ToString() + "," + JsString(_bringUp.Describe(nowMs, null)) + ")", "a bring-up step");
	}

	private static bool TraceInPage {
		get {
			try {
				return BringUpTraceInPageSource?.Invoke() ?? false;
			} catch (Exception x) {
				Log.WriteWarning("[WebView] the bring-up trace source threw: {0}", x.Message);
				return false;
			}
		}
	}

	/// <summary>
	/// Logs at most once per bring-up; ArmHandshake and RearmContentReport clear the flag.
	/// </summary>
	private void LogBringUp(string outcome) {
		if (_bringUpLogged) return;
		_bringUpLogged = true;
		Log.WriteInfo("[WebView] {0} bring-up: {1}", IntegrationName, _bringUp.Describe(NowMs(), outcome));
	}

	public string BringUpTrace => _bringUp.Describe(NowMs(), null);

	public string BringUpStepName => _bringUp.LastStep;

	/// <summary>
	/// Called for ready, ping, pong and reattach. It clears any outstanding ping, stamps the pong
	/// time so the 15-second timeout restarts, marks the handshake done and recomputes PageLive.
	/// </summary>
	private void MarkAlive() {
		_alive = true;
		_pingOutstanding = false;
		_lastPong = Stopwatch.GetTimestamp();
		_handshaked = true;
		PublishPageLive();
	}

	public bool PageLive { get; private set; }

	public event Action<bool> PageLiveChanged;

	/// <summary>
	/// Highest content height this shell has been told, in CSS pixels, or zero while none is
	/// known. Written only by <see cref="PublishContentHeight"/>.
	/// </summary>
	public int ContentHeightCss { get; private set; }

	public event Action<int> ContentHeightChanged;

	/// <summary>
	/// Ignores zero, negative and unchanged values. Any other positive value replaces the current
	/// one, including a smaller one, and raises ContentHeightChanged.
	/// </summary>
	internal void PublishContentHeight(int css) {
		if (css <= 0 || css == ContentHeightCss) return;
		ContentHeightCss = css;
		ContentHeightChanged?.Invoke(css);
	}

	/// <summary>
	/// When true, PageLive also needs ReportContentReady, and the watchdog budget becomes
	/// ContentReadyDeadline instead of HandshakeDeadline.
	/// </summary>
	public virtual bool WaitsForContentReport => false;

	/// <summary>
	/// Takes effect once until RearmContentReport. The bring-up log notes a late arrival when the
	/// watchdog had already failed. PublishPageLive then retracts that failure if the page goes
	/// live.
	/// </summary>
	protected void ReportContentReady() {
		if (_contentReported) return;
		_contentReported = true;
		ReportStep("ready");
		_bringUp.Complete(NowMs());
		LogBringUp(_bringUpFailed ? "READY, LATE — the watchdog had already given up and the listener was shown the failure; the surface came up anyway and has been recovered" : "READY");
		DisarmHandshake();
		PublishPageLive();
	}

	/// <summary>
	/// Acts only when content reporting is in use and content was already reported. It restarts the
	/// watchdog directly in the ContentReady stage and records "handshake" as done, so only new
	/// content can satisfy it. The connection is not re-added to the armed list.
	/// </summary>
	protected void RearmContentReport() {
		if (!WaitsForContentReport) return;
		if (!_contentReported) return;
		_contentReported = false;
		_handshakeArmed = Stopwatch.GetTimestamp();
		_deadlineStage = WebViewConnection.BringUpStage.ContentReady;
		_bringUp.Arm(NowMs());
		_bringUpFailed = false;
		_bringUpLogged = false;
		_bringUp.Record("handshake", NowMs());
		RaiseDeadlineChanged();
		PublishPageLive();
	}

	/// <summary>
	/// Live means handshaked, and also content-reported when the subclass waits for content. For
	/// example, a ping before any content report with WaitsForContentReport true leaves live false.
	/// Only a change acts. Going live retracts any failure. Harness script runs only after a
	/// handshake, and the event fires last.
	/// </summary>
	private void PublishPageLive() {
		bool live = _handshaked && (!WaitsForContentReport || _contentReported);
		if (PageLive == live) return;
		PageLive = live;
		if (live && Failure != null) {
			Log.WriteInfo("[WebView] {0} recovered after being declared failed ({1}) — the surface came up on its own and the failure is retracted", IntegrationName, Failure.Fault);
			Failure = null;
			FailureShownInPage = false;
		}
		if (_handshaked)
			TellPage(live ? BootDoneJs : BootShowJs(WebViewHandshake.LocalizedPageCloseLabel), live ? "the page going live" : "the page going quiet");
		PageLiveChanged?.Invoke(live);
	}

	/// <summary>
	/// The page's ping is answered with a pong, and it also counts as proof of life.
	/// </summary>
	internal void OnPagePing() {
		MarkAlive();
		SendToPage("pong", "null");
	}

	internal void OnPagePong() {
		MarkAlive();
	}

	/// <summary>
	/// Checks the deadline first, even while the page is not alive. After that, heartbeat runs only
	/// while alive. A ping goes out every 5 seconds. Example: last pong at 0 s with a ping
	/// outstanding, and a tick at 15 s or later declares the page lost once. Losing the page stops
	/// pings but does not change PageLive here.
	/// </summary>
	public void HeartbeatTick() {
		CheckHandshakeDeadline();
		if (!_alive) return;
		if (SecondsSince(_lastPingSent) >= PingInterval.TotalSeconds) {
			SendToPage("ping", "null");
			_lastPingSent = Stopwatch.GetTimestamp();
			_pingOutstanding = true;
		}
		if (_pingOutstanding && SecondsSince(_lastPong) >= PongTimeout.TotalSeconds) {
			_alive = false;
			OnPageLost();
		}
	}

	/// <summary>
	/// The base clears the cached localize keys, so nothing is resent until the page asks again.
	/// </summary>
	internal virtual void OnPageLost() {
		_localizeKeys = null;
	}

	public event Action<WebViewBridgeFailure> FailureRaised;

	public WebViewBridgeFailure Failure { get; private set; }

	/// <summary>
	/// Resets all per-load state and restarts the watchdog in the Handshake stage. PublishPageLive
	/// then turns a live page not live. The connection joins the static armed list at most once.
	/// The origin derived from the URL is later used to check announcements and attribute content
	/// failures.
	/// </summary>
	public void ArmHandshake(string url) {
		_handshakeArmed = Stopwatch.GetTimestamp();
		_handshakeUrl = url;
		_handshakeOrigin = OriginOf(url);
		Failure = null;
		FailureShownInPage = false;
		HarnessInPage = false;
		_handshaked = false;
		_contentReported = false;
		_deadlineStage = WebViewConnection.BringUpStage.Handshake;
		_bringUp.Arm(NowMs());
		_bringUpFailed = false;
		_bringUpLogged = false;
		PublishPageLive();
		RaiseDeadlineChanged();
		lock (_armedLock) if (!_armed.Contains(this)) _armed.Add(this);
	}

	internal static string OriginOf(string url) {
		if (string.IsNullOrWhiteSpace(url)) return null;
		string trimmed = url.Trim();
		int scheme = trimmed.IndexOf("://", StringComparison.Ordinal);
		if (scheme <= 0) return null;
		int slash = trimmed.IndexOf('/', scheme + 3);
		string origin = slash < 0 ? trimmed : trimmed.Substring(0, slash);
		if (origin.Length <= scheme + 3) return null;
		return origin;
	}

	private static bool SameDocument(string armedUrl, string requestUrl) =>
		WebViewDeployStamp.SameDocumentUrl(armedUrl, requestUrl);

	/// <summary>
	/// A zero start time stops the watchdog, and the stage is reset. The stage must be read before
	/// this if a caller needs it.
	/// </summary>
	private void DisarmHandshake() {
		_handshakeArmed = 0L;
		_deadlineStage = WebViewConnection.BringUpStage.None;
		StopAttributingContentFailures();
	}

	private void StopAttributingContentFailures() {
		lock (_armedLock) _armed.Remove(this);
	}

	public static TimeSpan ContentReadyDeadline {
		get {
			try {
				var s = ContentReadyDeadlineSource?.Invoke();
				if (s is { } t && t > TimeSpan.Zero) return t;
			} catch (Exception x) { Log.WriteWarning("[WebView] the content-ready deadline source threw: {0}", x.Message); }
			return DefaultContentReadyDeadline;
		}
	}

	public event Action DeadlineChanged;

	/// <summary>
	/// A throwing subscriber is logged and swallowed, so it cannot break the watchdog step that
	/// raised the event.
	/// </summary>
	private void RaiseDeadlineChanged() {
		var handler = DeadlineChanged;
		if (handler == null) return;
		try {
			handler();
		} catch (Exception x) {
			Log.WriteWarning("[WebView] a deadline-changed subscriber threw: {0}", x.Message);
		}
	}

	/// <summary>
	/// Leaves the armed list at once, so later content failures are no longer blamed on this
	/// connection. If content is still awaited, the start time is kept and only the stage moves, so
	/// the content wait shares the original start time.
	/// </summary>
	private void ResolveHandshake() {
		StopAttributingContentFailures();
		ReportStep("handshake");
		if (!WaitsForContentReport || _contentReported) {
			_bringUp.Complete(NowMs());
			LogBringUp("READY");
			DisarmHandshake();
			RaiseDeadlineChanged();
			return;
		}
		_deadlineStage = WebViewConnection.BringUpStage.ContentReady;
		RaiseDeadlineChanged();
	}

	private TimeSpan SurfaceBudget => WaitsForContentReport ? ContentReadyDeadline : HandshakeDeadline;

	private long StartedWaitingAt => _handshakeArmed;

	/// <summary>
	/// Zero while disarmed, or when the trace reports no positive time to the next check.
	/// </summary>
	public TimeSpan DeadlinePending {
		get {
			if (StartedWaitingAt == 0L) return TimeSpan.Zero;
			long n = _bringUp.NextCheckInMs(NowMs(), Profile);
			return n > 0 ? TimeSpan.FromMilliseconds(n) : TimeSpan.Zero;
		}
	}

	/// <summary>
	/// Candidates are matched by origin, case-insensitively, and copied under the lock. Failures
	/// are raised after the loop because RaiseFailure removes each connection from _armed, and
	/// changing the list while enumerating it would throw. DocumentFailed is the same for every
	/// candidate: true if any armed URL is the same document as the request.
	/// </summary>
	public static void ReportContentFailure(string requestUrl, string fetchedUrl, string status, double elapsedSeconds) {
		if (string.IsNullOrEmpty(requestUrl)) return;
		string origin = OriginOf(requestUrl);
		if (origin == null) return;
		List<WebViewConnection> armed = null;
		lock (_armedLock)
			foreach (var c in _armed)
				if (string.Equals(c._handshakeOrigin, origin, StringComparison.OrdinalIgnoreCase))
					(armed ??= new List<WebViewConnection>()).Add(c);
		if (armed == null) return;
		// The host is matched to find candidates; the full URL decides whether the
		// failing load was the armed document itself.
		bool documentFailed = false;
		foreach (var c in armed) if (SameDocument(c._handshakeUrl, requestUrl)) { documentFailed = true; break; }
		foreach (var c in armed)
			c.RaiseFailure(new WebViewBridgeFailure {
				Fault = WebViewBridgeFault.ContentUnavailable, Integration = c.IntegrationName,
				ShellContract = c.ContractVersion, Url = fetchedUrl, FetchStatus = status,
				ElapsedSeconds = elapsedSeconds, DocumentFailed = documentFailed
			});
	}

	/// <summary>
	/// The stage and elapsed time are captured before DisarmHandshake resets the stage and zeroes
	/// the start time. Then _bringUpFailed is set, so a late ReportContentReady is logged as
	/// recovered.
	/// </summary>
	private void CheckHandshakeDeadline() {
		if (StartedWaitingAt == 0L) return;
		var stage = _deadlineStage;
		long now = NowMs();
		var verdict = _bringUp.Check(now, Profile);
		if (verdict == BringUpVerdict.Waiting) return;
		double elapsed = SecondsSince(StartedWaitingAt);
		LogBringUp(_bringUp.Explain(verdict, now, Profile));
		_bringUpFailed = true;
		DisarmHandshake();
		RaiseFailure(new WebViewBridgeFailure {
			Fault = stage == BringUpStage.ContentReady ? WebViewBridgeFault.ContentNeverArrived : WebViewBridgeFault.HandshakeTimeout,
			Integration = IntegrationName, ShellContract = ContractVersion,
			Url = _handshakeUrl, ElapsedSeconds = elapsed
		});
	}

	/// <summary>
	/// Fills the URL and elapsed time only when missing, from the armed values. It then disarms,
	/// stores the failure, shows it in the page, reports it to WebViewHandshake, and notifies
	/// instance then static listeners, each inside its own try.
	/// </summary>
	private void RaiseFailure(WebViewBridgeFailure failure) {
		if (failure == null) return;
		if (failure.Url == null) failure.Url = _handshakeUrl;
		if (failure.ElapsedSeconds == 0 && _handshakeArmed != 0L)
			failure.ElapsedSeconds = SecondsSince(_handshakeArmed);
		DisarmHandshake();            // a failed surface cannot also succeed later
		Failure = failure;
		ShowFailureInPage(failure);   // before subscribers, so it never depends on one being attached
		WebViewHandshake.Report(failure);
		try { FailureRaised?.Invoke(failure); } catch (Exception x) { Log.WriteWarning("[WebView] a failure subscriber threw while reporting '{0}': {1}", failure.Fault, x.Message); }
		try { FailureSurface?.Invoke(failure); } catch (Exception x) { Log.WriteWarning("[WebView] the failure surface threw while reporting '{0}': {1}", failure.Fault, x.Message); }
	}

	/// <summary>
	/// Shown only when a script sink exists, the page is not live and the failure is surface-fatal.
	/// The script runs for any document, but it only counts as shown when the document is hosted
	/// and its harness has announced itself.
	/// </summary>
	private void ShowFailureInPage(WebViewBridgeFailure failure) {
		FailureShownInPage = false;
		if (_script == null || PageLive || !failure.IsSurfaceFatal) return;
		bool retryable = WebViewHandshake.IsRetryable(failure);
		TellPage(BootFailJs(WebViewHandshake.PageMessage(failure), retryable,
			retryable ? WebViewHandshake.LocalizedPageRetryLabel : null,
			WebViewHandshake.LocalizedPageCloseLabel), "a surface-fatal failure");
		FailureShownInPage = HostedDocument && HarnessInPage;
	}

	/// <summary>True once a surface-fatal failure has been shown inside a hosted document's boot harness.</summary>
	public bool FailureShownInPage { get; private set; }

	/// <summary>
	/// A hosted surface that failed fatally with nothing on it that can show the failure.
	/// </summary>
	public bool StrandedByFailure =>
		HostedDocument && !PageLive && !FailureShownInPage && (Failure?.IsSurfaceFatal ?? false);

	/// <summary>
	/// Relies on the dismissal override. The base implementation only logs, so a subclass without
	/// one leaves the surface in place.
	/// </summary>
	internal void DismissStrandedSurface() {
		Log.WriteWarning("[WebView] '{0}' failed with nothing on its surface that can say so or be pressed — no boot harness in the document, or one whose controls cannot reach this shell; dismissing it rather than leaving a blank surface with no way out", IntegrationName ?? "(unknown)");
		try {
			OnPageDismissRequested();
		} catch (Exception x) {
			Log.WriteWarning("[WebView] dismissing the stranded surface '{0}' threw: {1}", IntegrationName ?? "(unknown)", x.Message);
		}
	}

	/// <summary>
	/// Origins trusted beyond the baseline. Once OriginTrustPolicy reports a non-baseline entry
	/// here, Dispatch refuses everything unless PerFrameOriginGuaranteed is set.
	/// </summary>
	public List<string> TrustedOrigins { get; } = new List<string>();

	public ExternalNavigationPolicy ExternalNavigation { get; set; } = ExternalNavigationPolicy.OpenExternal;
}
