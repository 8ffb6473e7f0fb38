using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

using Newtonsoft.Json;

using Base;

using QuameRio.WebView;
using QuameRio.WebView.Automation;
using WiredAutomation = QuameRio.WebView.Automation;

namespace QuameRio
{
	/// <summary>
	/// The per-element capsule backing, Windows WebView2 build: one <see cref="WinWebViewControl"/> on the shared
	/// form that moves and stacks with its group.
	/// </summary>
	sealed class WinWebViewSurface : IWebViewSurface, IWebViewAutomationSurface
	{
		private readonly Form _form;
		private readonly Func<RectangleF, System.Drawing.Rectangle> _scale;
		private readonly WebViewSurfaceOptions _options;
		private readonly DocumentStartScriptQueue _pendingScripts = new DocumentStartScriptQueue();

		/// <summary>Guards <see cref="_automationScriptIds"/> and <see cref="_automationGeneration"/> between the thread
		/// that disables automation and the completion that adopts an install's id.</summary>
		private readonly object _automationScriptIdsLock = new object();

		private volatile WinWebViewInstance _instance;
		private bool _attached;
		private volatile bool _disposed;

		/// <summary>The capsule's back-to-front position, applied whenever the control is shown over the others.</summary>
		private int _z;

		/// <summary>Tags automation traffic on <b>Broo's</b> channel, kept off the same-origin <c>postMessage</c> a
		/// hosted app owns.</summary>
		private const string AutomationTag = "zalsabex-automation";

		private volatile Action<object, string, bool> _onAgentMessage;
		private volatile Action<object> _onFrameGone;

		/// <summary>The exact document-start script this surface installed for automation, so
		/// <see cref="AddDocumentStartScript"/> can tell it apart from other scripts.</summary>
		private string _automationBoot;

		/// <summary>The ids of the document-start scripts this surface installed on the current core, so
		/// <see cref="DisableAutomation"/> can remove each one by <c>id</c> — the surface's only handle on one.</summary>
		private List<string> _automationScriptIds;

		/// <summary>Bumped by <see cref="DisableAutomation"/> while <see cref="_automationScriptIdsLock"/> is held: an
		/// install that returns after this moved adopts nothing and removes whatever it added.</summary>
		private int _automationGeneration;

		public WinWebViewSurface(Form form, Func<RectangleF, System.Drawing.Rectangle> scale, WebViewSurfaceOptions options)
		{
			_form = form ?? throw new ArgumentNullException(nameof(form));
			_scale = scale ?? throw new ArgumentNullException(nameof(scale));
			_options = options ?? throw new ArgumentNullException(nameof(options));
			_instance = Create();
		}

		/// <inheritdoc />
		public bool IsAttached => _attached;

		/// <inheritdoc />
		public string CurrentUrl
		{
			get
			{
				if (_disposed || _instance == null || !_instance.Ready)
					return null;
				try { return _instance.WebView?.CoreWebView2?.Source; } catch { return null; }
			}
		}

		/// <inheritdoc />
		public bool ReportsPerFrameOrigin => true;

		/// <inheritdoc />
		public bool AgentSharesPageWorld => true;

		/// <inheritdoc />
		public void Attach(RectangleF bounds, int z)
		{
			// The z is stored before anything can fail, so a later ApplyOrdering on this surface
			// uses the newest position.
			ThrowIfDisposed();
			_z = z;
			var ctrl = _instance.WebView;
			// The scaled bounds are kept on the instance even while detached, so Change before
			// Attach still takes effect on attach.
			_instance.Bounds = _scale(bounds);
			// Attaching again after Detach reuses the control already on the form rather than
			// adding it twice.
			if (ctrl.Parent == null)
				_form.Controls.Add(ctrl);
			ctrl.Bounds = _instance.Bounds;
			ctrl.Visible = true;
			_attached = true;
			ApplyOrdering();
		}

		/// <inheritdoc />
		public void Detach()
		{
			// Detach only hides the control; it stays on the form so a later Attach can show it
			// again.
			if (_disposed || !_attached || _instance?.WebView == null)
				return;
			_instance.WebView.Visible = false;
			_attached = false;
		}

		/// <inheritdoc />
		public void Change(RectangleF bounds, int z)
		{
			ThrowIfDisposed();
			_z = z;
			// Bounds are recorded while detached too, but only applied to the control and
			// restacked when it is shown.
			_instance.Bounds = _scale(bounds);
			if (_attached)
			{
				_instance.WebView.Bounds = _instance.Bounds;
				ApplyOrdering();
			}
		}

		/// <inheritdoc />
		public void Navigate(string url)
		{
			ThrowIfDisposed();
			if (string.IsNullOrEmpty(url))
				return;
			// Refuse anything outside the web here, where the decision is taken.
			if (!OriginTrustPolicy.MayHandOffToTheOs(url))
			{
				Log.WriteWarning("[WebView] refused to hand a non-web scheme to the OS: {0}", WebViewConsoleBridge.OneLine(url, 120));
				return;
			}
			// Before the core exists only the last request is kept: a URL replaces any pending
			// HTML, and InitAsync replays it once Ready.
			if (_instance.Ready)
				_instance.WebView.CoreWebView2.Navigate(url);
			else
			{
				_instance.PendingUrl = url;
				_instance.PendingHtml = null;
			}
		}

		/// <inheritdoc />
		public void LoadHtml(string html, string baseUrl)
		{
			ThrowIfDisposed();
			if (string.IsNullOrEmpty(html))
				return;
			// A pending HTML document clears the pending URL, so whichever of Navigate and
			// LoadHtml is called last wins.
			if (_instance.Ready)
				ServeHtmlAt(_instance, html, baseUrl);
			else
			{
				_instance.PendingHtml = html;
				_instance.PendingBaseUrl = baseUrl;
				_instance.PendingUrl = null;
			}
		}

		/// <inheritdoc />
		public void ExecuteJs(string code)
		{
			ThrowIfDisposed();
			// Script run before the core is ready, or empty script, is dropped, not queued.
			if (_instance.Ready && !string.IsNullOrEmpty(code))
				_instance.WebView.CoreWebView2.ExecuteScriptAsync(code);
		}

		/// <inheritdoc />
		public void InjectAtDocumentStart(string js)
		{
			ThrowIfDisposed();
			if (string.IsNullOrEmpty(js))
				return;
			AddDocumentStartScript(js);
		}

		/// <summary>Installs the automation agent as a document-start script for every later load and injects the
		/// catch-up script into the page that is already loaded.</summary>
		public void EnableAutomation(string agentJs, Action<object, string, bool> onAgentMessage, Action<object> onFrameGone)
		{
			ThrowIfDisposed();
			_onAgentMessage = onAgentMessage;
			_onFrameGone = onFrameGone;
			// Document-start script: every document loaded from now on gets the agent.
			var pair = WiredAutomation.WebViewAgentBoot.ComposePair(
				"window.chrome.webview.postMessage(" + JsonConvert.SerializeObject(AutomationTag) + " + j);",
				agentJs,
				WiredAutomation.WebViewAgentBoot.World.Page,
				"window.chrome.webview.addEventListener('message', function (e) { var d = e.data; if (typeof d === 'string') RECEIVE(d); });");
			// Recorded before AddDocumentStartScript so that call compares equal and tracks the
			// returned id for later removal.
			_automationBoot = pair.Item1;
			AddDocumentStartScript(pair.Item1);
			// Catch up the page that is already loaded.
			var core = _instance?.Ready == true ? _instance.WebView?.CoreWebView2 : null;
			core?.ExecuteScriptAsync(pair.Item2).ContinueWith(t =>
				{
					if (t.Status != TaskStatus.RanToCompletion)
						Log.WriteWarning("[automation] win catch-up injection failed: {0}",
							t.Exception?.GetBaseException().Message ?? t.Status.ToString());
				},
				TaskScheduler.Default);
		}

		/// <inheritdoc />
		public void DisableAutomation()
		{
			// Handlers are cleared first, so messages still arriving from scripts being removed
			// reach no one.
			_onAgentMessage = null;
			_onFrameGone = null;
			_automationBoot = null;
			var core = _instance?.Ready == true ? _instance.WebView?.CoreWebView2 : null;
			List<string> ids;
			// Taking the ids and bumping the generation under one lock means an install finishing
			// later sees the change and removes its own script.
			lock (_automationScriptIdsLock)
			{
				ids = _automationScriptIds;
				_automationScriptIds = null;
				_automationGeneration++;
			}
			// With no ready core there is nothing registered to remove; pending installs queued
			// under the old generation are turned away when the queue is drained.
			if (core == null || ids == null)
				return;
			foreach (var id in ids)
			{
				try { core.RemoveScriptToExecuteOnDocumentCreated(id); }
				catch (Exception e) { Log.WriteWarning("[automation] win could not remove document script: {0}", e.Message); }
			}
		}

		/// <inheritdoc />
		public void SendToFrame(object frameToken, string json)
		{
			var inst = _instance;
			if (_disposed || inst?.Ready != true)
			{
				Log.WriteWarning("[automation] win send dropped: surface not ready");
				return;
			}
			var ctrl = inst.WebView;
			if (ctrl == null)
			{
				Log.WriteWarning("[automation] win send dropped: no control");
				return;
			}
			// PostWebMessageAsString is called on the control's thread; on other threads the send
			// is marshalled and may run after the surface is disposed, which SendToFrameHere
			// checks again.
			TryOnControlThread(ctrl, () => SendToFrameHere(inst, frameToken, json), "send");
		}

		/// <summary>Posts on the control's own thread, the thread WebView2's <c>PostWebMessageAsString</c> is
		/// called on.</summary>
		private void SendToFrameHere(WinWebViewInstance inst, object frameToken, string json)
		{
			if (_disposed || inst?.Ready != true)
				return;
			try
			{
				// A null or non-frame token means the top document.
				if (frameToken is CoreWebView2Frame frame)
					frame.PostWebMessageAsString(json);
				else
					inst.WebView.CoreWebView2.PostWebMessageAsString(json);
			}
			catch (Exception e)
			{
				Log.WriteWarning("[automation] win send failed: {0}", e.Message);
			}
		}

		/// <inheritdoc />
		public void Snapshot(Action<byte[]> done)
		{
			if (_disposed || _instance == null || !_instance.Ready || _instance.WebView?.CoreWebView2 == null)
			{
				done?.Invoke(null);
				return;
			}
			SnapshotAsync(_instance.WebView, done);
		}

		/// <inheritdoc />
		public void Dispose()
		{
			// Dispose can be called more than once; only the first call tears down.
			if (_disposed)
				return;
			// Detach runs before _disposed is set, because Detach returns early once the surface
			// is disposed.
			Detach();
			_disposed = true;
			var old = _instance;
			// Clearing the instance makes the Ready checks elsewhere fail, so late callbacks and
			// InitAsync stop touching the control.
			_instance = null;
			if (old?.WebView == null)
				return;
			try { old.WebView.CoreWebView2?.Stop(); } catch { }
			_form.Controls.Remove(old.WebView);
			old.WebView.Dispose();
			old.WebView = null;
		}

		private WinWebViewInstance Create()
		{
			var inst = new WinWebViewInstance
			{
				Name = _options.DiagnosticName,
				OnMessage = (json, origin) => _options.MessageReceived?.Invoke(json, origin),
				NavigationDecision = url => _options.DecideNavigation?.Invoke(url) ?? ExternalNavigationPolicy.Allow,
				WebView = new WinWebViewControl()
			};
			// Black until the core exists: the loading appearance for a dark surface.
			inst.WebView.DefaultBackgroundColor = System.Drawing.Color.Black;
			// Started without awaiting; failures are logged inside InitAsync, so the constructor
			// returns with a surface that is not yet Ready.
			InitAsync(inst);
			return inst;
		}

		private async Task InitAsync(WinWebViewInstance inst)
		{
			try
			{
				// The app scheme is registered as secure with an authority, so pages under it are
				// treated as a secure context with a host part.
				var envOptions = new CoreWebView2EnvironmentOptions(
					"--autoplay-policy=no-user-gesture-required",
					null, null, false,
					new System.Collections.Generic.List<CoreWebView2CustomSchemeRegistration>
					{
						new CoreWebView2CustomSchemeRegistration("app") { TreatAsSecure = true, HasAuthorityComponent = true }
					});
				CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(
					null,
					null,
					envOptions);
				// Disposal can happen across either await; each resume checks before touching the
				// control.
				if (_disposed || inst.WebView == null)
					return;
				await inst.WebView.EnsureCoreWebView2Async(env);
				if (_disposed || inst.WebView == null)
					return;
				inst.Env = env;
				var core = inst.WebView.CoreWebView2;
				core.Settings.IsWebMessageEnabled = true;
				core.WebMessageReceived += (s, e) =>
				{
					string jsonString;
					// Messages posted as non-strings make TryGetWebMessageAsString throw, so their
					// JSON text is used instead.
					try { jsonString = e.TryGetWebMessageAsString(); }
					catch { jsonString = e.WebMessageAsJson; }
					if (jsonString != null && jsonString.StartsWith(AutomationTag, StringComparison.Ordinal))
					{
						// Automation from the top channel is only trusted when its source is the
						// current top document, so a document that was just navigated away from
						// cannot speak for the new one.
						if (!string.Equals(e.Source, core.Source, StringComparison.Ordinal))
						{
							// The message came from a document other than the current top one.
							Log.WriteDebug("[automation] win core-channel message from '{0}' while the top document is '{1}' -- dropped",
								e.Source, core.Source);
							return;
						}
						// Automation traffic from the top document.
						_onAgentMessage?.Invoke(null, jsonString.Substring(AutomationTag.Length), true);
						return;
					}
					// Untagged messages go to the host's handler together with the sender's
					// origin.
					inst.OnMessage?.Invoke(jsonString, WebViewConnection.OriginOf(e.Source));
				};
				// Subframes: bridge each frame's own channel too.
				core.FrameCreated += (s, e) => WatchFrame(e.Frame);
				// Scripts deferred before the core existed install now, in the order they were added. Ready is set
				// only after the queue drains, so anything added meanwhile is queued and taken by this loop.
				while (_pendingScripts.TryTakeNext(Volatile.Read(ref _automationGeneration), out var pendingBoot))
					await AddDocumentStartScriptOn(core, inst.WebView, pendingBoot.Item1, pendingBoot.Item2, pendingBoot.Item3);
				core.NavigationStarting += (s, e) =>
				{
					var decision = inst.NavigationDecision?.Invoke(e.Uri) ?? ExternalNavigationPolicy.Allow;
					if (decision == ExternalNavigationPolicy.Allow)
						return;
					e.Cancel = true;
					if (decision == ExternalNavigationPolicy.OpenExternal)
						OpenExternally(e.Uri);
				};
				core.NewWindowRequested += (s, e) =>
				{
					// New windows are never opened inside WebView2: they are either handed to the
					// OS or dropped.
					e.Handled = true;
					var decision = inst.NavigationDecision?.Invoke(e.Uri) ?? ExternalNavigationPolicy.Allow;
					if (decision != ExternalNavigationPolicy.Cancel)
						OpenExternally(e.Uri);
				};
				// An in-memory document served with a base URL: document requests under that base are answered with the cached HTML.
				core.WebResourceRequested += (s, e) =>
				{
					if (inst.ServeHtml == null || string.IsNullOrEmpty(inst.ServeBaseUrl)
						|| e.ResourceContext != CoreWebView2WebResourceContext.Document)
						return;
					var reqUri = e.Request?.Uri;
					// The match is a case-insensitive prefix; subresources under the base load as usual.
					if (reqUri == null || !reqUri.StartsWith(inst.ServeBaseUrl, StringComparison.OrdinalIgnoreCase))
						return;
					var htmlBytes = System.Text.Encoding.UTF8.GetBytes(inst.ServeHtml);
					e.Response = inst.Env.CreateWebResourceResponse(
						new MemoryStream(htmlBytes), 200, "OK", "Content-Type: text/html; charset=utf-8");
				};
				// Ready is set only after handlers and queued scripts are in place, so a pending
				// load replayed below already runs with them.
				inst.Ready = true;
				if (inst.PendingHtml != null)
				{
					ServeHtmlAt(inst, inst.PendingHtml, inst.PendingBaseUrl);
					inst.PendingHtml = null;
					inst.PendingBaseUrl = null;
				}
				else if (inst.PendingUrl != null)
				{
					core.Navigate(inst.PendingUrl);
					inst.PendingUrl = null;
				}
			}
			catch (Exception e)
			{
				// Errors after disposal are expected from a torn-down control and are not logged.
				if (!_disposed)
					Log.WriteError("[WebView] WebView2 surface init failed: {0}", e);
			}
		}

		/// <summary>Registers a document-start script now, or — when the core has not landed yet — queues it to be
		/// registered once it exists.</summary>
		private void AddDocumentStartScript(string js)
		{
			// Only the exact text of the current boot counts as automation; other scripts are
			// never tracked or removed.
			var isAutomation = js == _automationBoot;
			var generation = Volatile.Read(ref _automationGeneration);
			var core = _instance?.Ready == true ? _instance.WebView?.CoreWebView2 : null;
			if (core == null)
			{
				_pendingScripts.Add(js, isAutomation, generation);
				return;
			}
			AddDocumentStartScriptOn(core, _instance.WebView, js, isAutomation, generation);
		}

		/// <summary>Registers the script on the core. For the automation boot the returned id, the only handle any
		/// later removal has, is recorded under its generation inside the gating lock, or removed again when automation
		/// was disabled meanwhile.</summary>
		private Task AddDocumentStartScriptOn(CoreWebView2 core, WebView2 ctrl, string js, bool isAutomation, int generation)
		{
			var registration = core.AddScriptToExecuteOnDocumentCreatedAsync(js);
			if (!isAutomation)
				return registration;
			// The id is known only when registration completes, possibly on another thread, so it
			// is recorded there under the lock.
			registration.ContinueWith(r =>
			{
				if (r.Status != TaskStatus.RanToCompletion)
				{
					Log.WriteWarning("[automation] win document-script install did not complete: {0}",
						r.Exception?.GetBaseException().Message ?? r.Status.ToString());
					return;
				}
				lock (_automationScriptIdsLock)
				{
					// The generation captured at call time decides ownership: a matching one keeps
					// the id for DisableAutomation, a stale one means no one else will remove it.
					if (generation == _automationGeneration)
					{
						(_automationScriptIds ?? (_automationScriptIds = new List<string>())).Add(r.Result);
						return;
					}
				}
				// Automation was disabled while this install ran: nothing else will remove it, so remove it now.
				TryOnControlThread(ctrl, () => RemoveLateDocumentScript(core, r.Result), "late document script removal");
			}, TaskScheduler.Default);
			return registration;
		}

		/// <summary>
		/// Runs <paramref name="work"/> on the control's thread — now if the caller is already there, otherwise marshalled. Returns false and logs when the control has no handle or marshalling fails; a caller that cannot proceed without the result treats that as a drop.
		/// </summary>
		private static bool TryOnControlThread(Control ctrl, Action work, string what)
		{
			try
			{
				// BeginInvoke queues the work without waiting, so a true result means queued, not
				// done.
				if (ctrl != null && ctrl.InvokeRequired)
				{
					ctrl.BeginInvoke(work);
					return true;
				}
				if (ctrl == null || !ctrl.IsHandleCreated)
				{
					Log.WriteWarning("[automation] win {0} dropped: no control handle to marshal onto", what);
					return false;
				}
				work();
				return true;
			}
			catch (Exception e)
			{
				Log.WriteWarning("[automation] win {0} could not be marshalled: {1}", what, e.Message);
				return false;
			}
		}

		/// <summary>A registration that landed after its generation was gone, so nothing else will ever remove it.</summary>
		private static void RemoveLateDocumentScript(CoreWebView2 core, string id)
		{
			try { core.RemoveScriptToExecuteOnDocumentCreated(id); }
			catch (Exception e) { Log.WriteWarning("[automation] win could not remove a late document script: {0}", e.Message); }
		}

		/// <summary>Bridges one frame's own WebView2 channel into the automation handlers, and watches the frames it
		/// creates in turn.</summary>
		private void WatchFrame(CoreWebView2Frame frame)
		{
			frame.WebMessageReceived += (s, e) =>
			{
				string jsonString;
				try { jsonString = e.TryGetWebMessageAsString(); }
				catch { jsonString = e.WebMessageAsJson; }
				if (jsonString != null && jsonString.StartsWith(AutomationTag, StringComparison.Ordinal))
				{
					_onAgentMessage?.Invoke(frame, jsonString.Substring(AutomationTag.Length), false);
				}
			};
			frame.Destroyed += (s, e) => _onFrameGone?.Invoke(frame);
			// Older runtimes throw NotImplementedException for the frame's FrameCreated; only one
			// frame level is watched there.
			try { frame.FrameCreated += (s, e) => WatchFrame(e.Frame); }
			catch (NotImplementedException) { Log.WriteDebug("[automation] win runtime has no frame FrameCreated -- grandchild frames are not watched"); }
		}

		/// <summary>
		/// Serves HTML either from the raw document (null base URL) or at the given base URL, whose document requests the WebResourceRequested handler answers with the cached HTML. The filter is removed when no document is served at a base URL.
		/// </summary>
		private static void ServeHtmlAt(WinWebViewInstance inst, string html, string baseUrl)
		{
			var core = inst.WebView.CoreWebView2;
			if (string.IsNullOrEmpty(baseUrl))
			{
				// Plain HTML: no host, no filter.
				ReplaceWebResourceFilter(inst, core, null);
				inst.ServeBaseUrl = null;
				inst.ServeHtml = null;
				core.NavigateToString(html);
				return;
			}
			inst.ServeBaseUrl = baseUrl;
			inst.ServeHtml = html;
			// The trailing asterisk widens the filter to every URL under the base, matching the
			// prefix test in the request handler.
			ReplaceWebResourceFilter(inst, core, baseUrl + "*");
			core.Navigate(baseUrl);
		}

		private static void ReplaceWebResourceFilter(WinWebViewInstance inst, CoreWebView2 core, string next)
		{
			// Re-serving at the same base keeps the one registered filter instead of adding a
			// duplicate.
			if (string.Equals(inst.WebResourceFilter, next, StringComparison.Ordinal))
				return;
			if (!string.IsNullOrEmpty(inst.WebResourceFilter))
				core.RemoveWebResourceRequestedFilter(inst.WebResourceFilter, CoreWebView2WebResourceContext.All);
			if (!string.IsNullOrEmpty(next))
				core.AddWebResourceRequestedFilter(next, CoreWebView2WebResourceContext.All);
			inst.WebResourceFilter = next;
		}

		private static async Task SnapshotAsync(WebView2 webView, Action<byte[]> done)
		{
			byte[] bytes = null;
			try
			{
				using (var ms = new MemoryStream())
				{
					await webView.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, ms);
					bytes = ms.ToArray();
				}
			}
			catch (Exception e)
			{
				Log.WriteInfo("[WebView] win surface snapshot failed: {0}", e.Message);
			}
			// The callback is always invoked, with null when capture failed.
			done?.Invoke(bytes);
		}

		private static void OpenExternally(string url)
		{
			if (string.IsNullOrEmpty(url))
				return;
			// Checked again here because NavigationStarting and NewWindowRequested reach this
			// without passing through Navigate.
			if (!OriginTrustPolicy.MayHandOffToTheOs(url))
			{
				Log.WriteWarning("[WebView] refused to hand a non-web scheme to the OS: {0}", WebViewConsoleBridge.OneLine(url, 120));
				return;
			}
			try
			{
				// UseShellExecute hands the URL to the OS default handler.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
			}
			catch (Exception e)
			{
				Log.WriteInfo("[WebView] win open-external failed: {0}", e.Message);
			}
		}

		/// <summary>
		/// The back-to-front contract on WinForms: each capsule carries its Z and is placed just beneath the nearest capsule above it, else just above the nearest capsule below it, else in front.
		/// </summary>
		private void ApplyOrdering()
		{
			var mine = _instance?.WebView as WinWebViewControl;
			if (!_attached || mine == null)
				return;
			mine.ZendazoZ = _z;
			WinWebViewControl below = null;
			WinWebViewControl above = null;
			// WinForms child index 0 is frontmost. Ties count as below, so a capsule with an equal
			// z is stacked in front of those already there.
			foreach (var c in _form.Controls)
			{
				if (!(c is WinWebViewControl other) || other == mine)
					continue;
				if (other.ZendazoZ <= _z)
				{
					if (below == null || other.ZendazoZ > below.ZendazoZ)
						below = other;
				}
				else if (above == null || other.ZendazoZ < above.ZendazoZ)
					above = other;
			}
			// The target index allows for this control leaving its own slot first, placing it just
			// behind the nearest higher capsule; the Min keeps the index within the collection.
			var mineIndex = _form.Controls.GetChildIndex(mine);
			if (above != null)
			{
				var aboveIndex = _form.Controls.GetChildIndex(above);
				_form.Controls.SetChildIndex(mine, Math.Min(_form.Controls.Count - 1, mineIndex < aboveIndex ? aboveIndex : aboveIndex + 1));
			}
			else if (below != null)
			{
				var belowIndex = _form.Controls.GetChildIndex(below);
				_form.Controls.SetChildIndex(mine, mineIndex < belowIndex ? belowIndex - 1 : belowIndex);
			}
			else
				mine.BringToFront();
		}

		private void ThrowIfDisposed()
		{
			if (_disposed)
				throw new ObjectDisposedException(nameof(WinWebViewSurface));
		}
	}
}
