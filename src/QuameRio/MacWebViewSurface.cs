using System;
using System.Collections.Generic;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;
using Base;
using QuameRio.WebView;
using QuameRio.WebView.Automation;
using Newtonsoft.Json;

namespace QuameRio
{
    /// <summary>
    /// The macOS WebView surface, written directly against WKWebView.
    ///
    /// The page lives in its own borderless child window (<see cref="WebViewChildWindow"/>)
    /// attached to the main window, positioned over a rectangle an integration names in
    /// web coordinates. Each surface being a window of its own lets surfaces be ordered
    /// against each other by <see cref="WebView.WebViewSurfaceOptions.Z"/>.
    /// </summary>
    internal class MacWebViewSurface : QuameRio.WebView.IWebViewSurface,
        QuameRio.WebView.IWebViewMediaPreservingSurface,
        QuameRio.WebView.Automation.IWebViewAutomationSurface
    {
        private const string BridgeName = "zalsabex";

        private readonly ZendazoOpenGLView _view;
        private readonly WebViewSurfaceOptions _options;

        // The live instance. Volatile so the main-thread hops that dereference it see
        // the current one.
        private volatile MacWebViewInstance _instance;

        // Attached = currently a child window of _view.Window.
        private bool _attached;
        private volatile bool _disposed;
        private int _z;

        public MacWebViewSurface(ZendazoOpenGLView view, WebViewSurfaceOptions options)
        {
            _view = view ?? throw new ArgumentNullException("view");
            _options = options ?? throw new ArgumentNullException("options");

            _instance = Create();
        }

        // ============================================================
        // Public state
        // ============================================================

        public bool IsAttached
        {
            get { return _attached; }
        }

        public string CurrentUrl
        {
            get { return _instance?.WebView?.Url?.AbsoluteString; }
        }

        /// <summary>
        /// <c>WKScriptMessage.FrameInfo</c> names the frame a message came from
        /// (macOS 11+). See #26.
        /// </summary>
        public bool ReportsPerFrameOrigin
        {
            get { return true; }
        }

        /// <summary>
        /// WebKit exposes named <c>WKContentWorld</c>s (macOS 11+), so the agent runs in
        /// its own world. The page's <c>window.zalsabex</c> is not reachable and the agent
        /// cannot see anything but the DOM: #24's whole point.
        /// </summary>
        public bool AgentSharesPageWorld
        {
            get { return false; }
        }

        public void Attach(RectangleF bounds, int z)
        {
            ThrowIfDisposed();

            // The bounds are stored even if attaching is deferred, so a later Reposition uses
            // them.
            _instance.ViewRect = bounds;
            _z = z;

            if (!_attached)
            {
                NSWindow parent = _view.Window;
                if (parent == null)
                {
                    return;
                }

                // The child window is added only when the main window exists. Otherwise Attach
                // returns early with _attached still false, the bounds and z are kept, and a later
                // Attach can finish the job.
                parent.AddChildWindow(_instance.ChildWindow, NSWindowOrderingMode.Above);
                _attached = true;
            }

            // A surface hidden by SuspendPreservingMedia and then re-attached has to get its alpha
            // and mouse handling restored here as well.
            MakeLayerVisible();
            // Reposition and ApplyOrdering both return early unless _attached is set, so they must
            // run after the flag is set above.
            Reposition();
            ApplyOrdering();
            WakeMedia("attach");
        }

        /// <summary>
        /// Reads the page's media playback state back for diagnostics and lifts any media
        /// suspension, so media that was stopped while the surface was away plays again.
        /// Needs macOS 12 or later.
        /// </summary>
        private void WakeMedia(string why)
        {
            if (_disposed || _instance?.WebView == null)
            {
                return;
            }

            if (!OperatingSystem.IsMacOSVersionAtLeast(12, 0, 0))
            {
                return;
            }

            WKWebView wv = _instance.WebView;
            string name = _instance.Name ?? "(unnamed)";

            try
            {
                wv.RequestMediaPlaybackState(
                    state =>
                    {
                        Log.WriteDebug("[WebView] '{0}' media state on {1}: {2}", name, why, state);

                        if (state == WKMediaPlaybackState.Paused)
                        {
                            Log.WriteWarning(
                                "[WebView] '{0}' came back with its media SUSPENDED — this is the shape of the " +
                                "silent-drop fault (#85); lifting it now",
                                name);
                        }
                    });

                // Suspension is lifted without waiting for the state read above. The read is only
                // used for logging, and both callbacks are asynchronous, so the logged state may
                // come from before the lift.
                wv.SetAllMediaPlaybackSuspended(false, () => { });
            }
            catch (Exception e)
            {
                Log.WriteInfo("[WebView] '{0}' could not read or resume media state: {1}", name, e.Message);
            }
        }

        public void Detach()
        {
            if (_disposed || !_attached || _instance?.ChildWindow == null)
            {
                return;
            }

            NSWindow parent = _view.Window;
            if (parent != null)
            {
                parent.RemoveChildWindow(_instance.ChildWindow);
            }

            // Removing the window from the parent's list does not hide it, so it is also ordered
            // out to take it off screen.
            _instance.ChildWindow.OrderOut(null);
            _attached = false;

            // Taking the window off screen does not stop its media by itself, so a detached
            // integration's media is suspended explicitly.
            SuspendMedia();
        }

        /// <summary>
        /// Suspends all media playback of the page. Needs macOS 12 or later.
        /// </summary>
        private void SuspendMedia()
        {
            if (_disposed || _instance?.WebView == null)
            {
                return;
            }

            if (!OperatingSystem.IsMacOSVersionAtLeast(12, 0, 0))
            {
                return;
            }

            try
            {
                _instance.WebView.SetAllMediaPlaybackSuspended(true, () => { });
            }
            catch (Exception e)
            {
                Log.WriteInfo("[WebView] '{0}' could not suspend media on detach: {1}",
                    _instance.Name ?? "(unnamed)", e.Message);
            }
        }

        /// <summary>
        /// Hide this surface without removing its content — for a hide that will be followed promptly by a
        /// show. The child window stays attached and keeps its page; it is made fully transparent and stops
        /// taking mouse events. Key focus goes back to the main window if the child held it.
        /// </summary>
        public void SuspendPreservingMedia()
        {
            if (_disposed || !_attached || _instance?.ChildWindow == null)
            {
                return;
            }

            WebViewChildWindow child = _instance.ChildWindow;

            // Key focus is handed back before the child becomes transparent, so keystrokes do not
            // go on to an invisible window.
            if (child.IsKeyWindow)
            {
                _view.Window?.MakeKeyWindow();
            }

            // Unlike Detach, the window keeps its place in the parent's child list, so its
            // stacking survives and media keeps playing.
            child.IgnoresMouseEvents = true;
            child.AlphaValue = 0;
        }

        /// <summary>
        /// Undo a <see cref="SuspendPreservingMedia"/>. A surface that is not attached is attached at the given
        /// place; otherwise it is moved there, made visible again and its media is woken.
        /// </summary>
        public void ResumePreservingMedia(RectangleF bounds, int z)
        {
            if (_disposed || _instance?.ChildWindow == null)
            {
                return;
            }

            if (!_attached)
            {
                // Attach already makes the window visible and wakes media, so nothing more is
                // needed on this path.
                Attach(bounds, z);
                return;
            }

            Change(bounds, z);
            MakeLayerVisible();
            WakeMedia("resume");
        }

        /// <summary>
        /// Make a suspended child window visible again. Visibility is carried by the child window's alpha and hit-testing
        /// rather than by ordering — the window stays in the child-window list so the parent keeps its z-order
        /// across a suspend/resume.
        /// </summary>
        private void MakeLayerVisible()
        {
            WebViewChildWindow child = _instance?.ChildWindow;
            if (child == null)
            {
                return;
            }

            child.IgnoresMouseEvents = false;
            child.AlphaValue = 1;
        }

        // ============================================================
        // Geometry and stacking
        // ============================================================

        public void Change(RectangleF bounds, int z)
        {
            ThrowIfDisposed();

            _instance.ViewRect = bounds;
            _z = z;

            // While detached only the state is stored. Attach applies it.
            if (!_attached)
            {
                return;
            }

            Reposition();
            ApplyOrdering();
        }

        // ============================================================
        // Content
        // ============================================================

        public void Navigate(string url)
        {
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // An unparsable url may yield an invalid NSUrl. Only null and empty urls are skipped
            // here.
            _instance.WebView.LoadRequest(new NSUrlRequest(new NSUrl(url)));
        }

        public void LoadHtml(string html, string baseUrl)
        {
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(html))
            {
                return;
            }

            // A null base URL is used when none is given, so relative references in the HTML have
            // no origin to resolve against.
            NSUrl baseNSUrl = string.IsNullOrEmpty(baseUrl) ? null : new NSUrl(baseUrl);
            _instance.WebView.LoadHtmlString(new NSString(html), baseNSUrl);
        }

        public void ExecuteJs(string code)
        {
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            _instance.WebView.EvaluateJavaScript(code, (NSObject result, NSError error) => { });
        }

        // ============================================================
        // Document-start scripts
        //
        // WKWebView installs these as WKUserScripts at AtDocumentStart: they run before
        // any of the page's own script, and a reload re-establishes them.
        //
        // Recorded so they can be re-installed after the controller's user scripts
        // have been cleared.
        // ============================================================
        private readonly List<string> _documentStartScripts = new List<string>();

        public void InjectAtDocumentStart(string js)
        {
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(js) || _instance?.WebView == null)
            {
                return;
            }

            // The script is recorded before it is installed. DisableAutomation clears every user
            // script on the controller and relies on this list to put these back.
            _documentStartScripts.Add(js);
            // The final true limits injection to the main frame.
            _instance.WebView.Configuration.UserContentController.AddUserScript(
                new WKUserScript(new NSString(js), WKUserScriptInjectionTime.AtDocumentStart, true));
        }

        /// <summary>
        /// Adds every recorded document-start script to the current page's user content controller again.
        /// </summary>
        private void ReinstateDocumentStartScripts()
        {
            if (_instance?.WebView == null)
            {
                return;
            }

            WKUserContentController controller = _instance.WebView.Configuration.UserContentController;
            foreach (string js in _documentStartScripts)
            {
                controller.AddUserScript(
                    new WKUserScript(new NSString(js), WKUserScriptInjectionTime.AtDocumentStart, true));
            }
        }

        public void Snapshot(Action<byte[]> done)
        {
            if (_disposed || _instance?.WebView == null)
            {
                done?.Invoke(null);
                return;
            }

            // The callback may run after Dispose. It only touches its own arguments, so it stays
            // valid. The caller always gets exactly one call to done, with null when no image or
            // PNG could be made.
            _instance.WebView.TakeSnapshot(new WKSnapshotConfiguration(), (NSImage img, NSError err) =>
            {
                byte[] png = null;

                try
                {
                    // AppKit images have no direct PNG export, so the image goes through TIFF into
                    // a bitmap rep and is encoded as PNG from there.
                    NSData tiffData = img != null ? img.AsTiff() : null;
                    if (tiffData != null)
                    {
                        var rep = new NSBitmapImageRep(tiffData);
                        NSData pngData = rep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, new NSDictionary());
                        if (pngData != null)
                        {
                            png = pngData.ToArray();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteInfo("[WebView] mac surface snapshot failed: {0}", e.Message);
                }

                done?.Invoke(png);
            });
        }

        // ============================================================
        // Teardown
        // ============================================================

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Detach runs before _disposed is set because Detach returns early on a disposed
            // surface, and the window would otherwise stay attached.
            Detach();
            _disposed = true;

            MacWebViewInstance inst = _instance;
            _instance = null;

            if (inst?.ChildWindow == null)
            {
                return;
            }

            if (inst.WebView != null)
            {
                inst.WebView.StopLoading();
                // Loading a blank page stops the old page's scripts and media before the view is
                // torn down.
                inst.WebView.LoadRequest(new NSUrlRequest(new NSUrl("about:blank")));
                inst.WebView.NavigationDelegate = null;
                // The content controller keeps its handler strongly, and the handler here is the
                // instance itself, so removing it breaks that reference.
                inst.WebView.Configuration.UserContentController.RemoveScriptMessageHandler(BridgeName);
            }

            // Clear the content view before closing so nothing tries to draw into a window
            // that is on its way out. ReleasedWhenClosed is false, so this does not unwind.
            inst.ChildWindow.ContentView = null;
            inst.ChildWindow.OrderOut(null);
            // ReleasedWhenClosed is false, so Close leaves the managed wrapper's native object
            // alive until the explicit Dispose below.
            inst.ChildWindow.Close();

            if (inst.WebView != null)
            {
                inst.WebView.Dispose();
                inst.WebView = null;
            }

            inst.ChildWindow = null;
        }

        // ============================================================
        // IWebViewAutomationSurface (#24)
        //
        // The agent runs in its own WKContentWorld:
        //
        //   - the agent's globals are not the page's: window.zalsabex and every page-script global
        //     are invisible to, and unreachable from, automation;
        //   - the agent's messages arrive at a handler registered in the agent's world only, so
        //     the page cannot post to it;
        //   - the page cannot tamper with the prototypes the agent uses.
        //
        // A separate console-capture script runs in the page's world and reports over its own
        // handler.
        // ============================================================

        private volatile WKContentWorld _autoWorld;
        private volatile MacAutomationHandler _autoHandler;
        private MacPageConsoleHandler _consoleHandler;
        private const string AutomationBridgeName = "zalsabexAutomation";
        private const string PageConsoleBridgeName = "zalsabexPageConsole";

        private const string PageConsoleCaptureScript =
            "\n" +
            "(function () {\n" +
            "    'use strict';\n" +
            "    var post = window.__zalsabexConsolePost;\n" +
            "    try { delete window.__zalsabexConsolePost; } catch (e) { window.__zalsabexConsolePost = undefined; }\n" +
            "    if (window.__zalsabexConsoleCaptured) return;\n" +
            "    if (typeof post !== 'function') return;\n" +
            "\n" +
            "    // Tells the per-integration runtime (WebViewRuntime) to stand down: our own chrome\n" +
            "    // page would otherwise report every line twice, once here and once over pageLog.\n" +
            "    window.__zalsabexConsoleCaptured = true;\n" +
            "\n" +
            "    function describe(a) {\n" +
            "        try {\n" +
            "            if (a instanceof Error) return (a.stack || (a.name + ': ' + a.message));\n" +
            "            if (typeof a === 'string') return a;\n" +
            "            if (a === undefined) return 'undefined';\n" +
            "            if (a === null) return 'null';\n" +
            "            var s = JSON.stringify(a);\n" +
            "            return s === undefined ? String(a) : s;   // circular, or a host object\n" +
            "        } catch (e) {\n" +
            "            try { return String(a); } catch (e2) { return '[unprintable]'; }\n" +
            "        }\n" +
            "    }\n" +
            "\n" +
            "    // Two guards, both because a page must not be able to break the thing watching it:\n" +
            "    // re-entry (a post that logged would recurse forever) and volume (a page in a render\n" +
            "    // loop must not fill the log). The host caps the same channel independently — this\n" +
            "    // side can be deleted by the page, that side cannot.\n" +
            "    var inConsole = false;\n" +
            "    var sent = 0;\n" +
            "    var MAX = 500;\n" +
            "\n" +
            "    function report(level, args) {\n" +
            "        if (inConsole || sent > MAX) return;\n" +
            "        sent++;\n" +
            "        inConsole = true;\n" +
            "        try {\n" +
            "            if (sent > MAX) {\n" +
            "                post(JSON.stringify({ t: 'log', level: 'warn', url: location.href,\n" +
            "                                      msg: 'console forwarding stopped after ' + MAX + ' lines' }));\n" +
            "                return;\n" +
            "            }\n" +
            "            var parts = [];\n" +
            "            for (var i = 0; i < args.length; i++) parts.push(describe(args[i]));\n" +
            "            post(JSON.stringify({ t: 'log', level: level, url: location.href,\n" +
            "                                  msg: parts.join(' ') }));\n" +
            "        } catch (e) {\n" +
            "        } finally { inConsole = false; }\n" +
            "    }\n" +
            "\n" +
            "    var c = window.console;\n" +
            "    if (!c) return;\n" +
            "    var levels = ['error', 'warn', 'info', 'log', 'debug'];\n" +
            "    for (var i = 0; i < levels.length; i++) {\n" +
            "        (function (level) {\n" +
            "            var original = c[level];\n" +
            "            if (typeof original !== 'function') return;\n" +
            "            c[level] = function () {\n" +
            "                try { original.apply(c, arguments); } catch (e) { }\n" +
            "                report(level, arguments);\n" +
            "            };\n" +
            "        })(levels[i]);\n" +
            "    }\n" +
            "})();\n";

        /// <summary>
        /// Installs the agent into an isolated WKContentWorld: the page cannot reach its globals, cannot spoof its messages, and cannot break it by
        /// tampering with the prototypes it uses.
        /// </summary>
        public void EnableAutomation(
            string agentJs,
            Action<object, string, bool> onAgentMessage,
            Action<object> onFrameGone)
        {
            ThrowIfDisposed();

            // Enabling a second time does nothing, so the handlers and scripts are never
            // registered twice on the same names.
            if (_autoWorld != null)
            {
                return;
            }

            if (_instance?.WebView == null)
            {
                return;
            }

            // One named world per enable. Its reference identity is what the asynchronous
            // callbacks below compare against to spot an enable that has since been undone.
            _autoWorld = WKContentWorld.Create("zalsabex-automation");
            _autoHandler = new MacAutomationHandler(onAgentMessage);

            WKUserContentController controller = _instance.WebView.Configuration.UserContentController;
            // The handler is registered in the agent's world only, so a page-world postMessage to
            // this name does not reach it.
            controller.AddScriptMessageHandler(_autoHandler, _autoWorld, AutomationBridgeName);

            (string install, string catchUp) = WebViewAgentBoot.ComposePair(
                "window.webkit.messageHandlers.zalsabexAutomation.postMessage(j);",
                agentJs,
                WebViewAgentBoot.World.Isolated,
                null);

            // AtDocumentStart, main frame AND subframes.
            controller.AddUserScript(new WKUserScript(
                new NSString(install), WKUserScriptInjectionTime.AtDocumentStart, false, _autoWorld));

            _consoleHandler = new MacPageConsoleHandler(onAgentMessage);
            // The console handler sits in the page world because the capture script has to wrap
            // the page's own console.
            controller.AddScriptMessageHandler(_consoleHandler, PageConsoleBridgeName);

            // Script messages from the console capture arrive tagged zalsabexPageConsole rather than zalsabexAutomation.
            string consoleScript = WebViewAgentBoot.ComposePageConsole(
                "window.webkit.messageHandlers.zalsabexPageConsole.postMessage(j);",
                PageConsoleCaptureScript);
            // The console script also runs in all frames, at document start, ahead of the page's
            // scripts.
            controller.AddUserScript(new WKUserScript(new NSString(consoleScript), WKUserScriptInjectionTime.AtDocumentStart, false));

            // Catch-up, once, for a document that was already loaded before the user script was added.
            _instance.WebView.EvaluateJavaScript(catchUp, null, _autoWorld, (NSObject r, NSError e) =>
            {
                if (e != null)
                {
                    Log.WriteWarning("[automation] mac catch-up injection failed: {0}", e.LocalizedDescription);
                }
            });

            // The catch-up reaches the main frame only. If the loaded document already has frames,
            // the page is reloaded so the document-start script is installed in them too.
            WKContentWorld catchUpWorld = _autoWorld;
            _instance.WebView.EvaluateJavaScript(
                "document.querySelector('iframe, frame') !== null", null, catchUpWorld,
                (NSObject r, NSError e) =>
                {
                    // Anything other than a true NSNumber, including an error result, counts as
                    // having no frames, and nothing is reloaded.
                    if (!(r is NSNumber n) || !n.BoolValue)
                    {
                        return;
                    }

                    // Automation may have been switched off or the surface disposed in the
                    // meantime.
                    if (_disposed || !ReferenceEquals(_autoWorld, catchUpWorld) || _instance?.WebView == null)
                    {
                        return;
                    }

                    Log.WriteInfo("[automation] mac catch-up cannot reach the loaded subframes; reloading");
                    _instance.WebView.Reload();
                });

            // This is the page-world catch-up for the console capture, the counterpart of the
            // agent catch-up above.
            _instance.WebView.EvaluateJavaScript(consoleScript, null, WKContentWorld.Page,
                (NSObject r, NSError e) =>
                {
                    if (e != null)
                    {
                        Log.WriteWarning("[automation] mac page-console injection failed: {0}", e.LocalizedDescription);
                    }
                });
        }

        public void DisableAutomation()
        {
            // Without a live web view there is nothing to unregister, so only the fields are
            // reset. That leaves the surface able to be enabled again.
            if (_disposed || _instance?.WebView == null)
            {
                _autoWorld = null;
                _autoHandler = null;
                _consoleHandler = null;
                return;
            }

            WKUserContentController controller = _instance.WebView.Configuration.UserContentController;

            try
            {
                // The controller has no way to remove a single user script, so every script is
                // removed and the document-start ones are restored afterwards.
                controller.RemoveAllUserScripts();

                if (_autoWorld != null)
                {
                    controller.RemoveScriptMessageHandler(AutomationBridgeName, _autoWorld);
                }

                controller.RemoveScriptMessageHandler(PageConsoleBridgeName);

                ReinstateDocumentStartScripts();
            }
            catch (Exception e)
            {
                Log.WriteWarning("[automation] mac disable failed: {0}", e.Message);
            }

            // The fields are reset even if unregistering threw, so a later EnableAutomation is not
            // blocked by the guard on _autoWorld.
            _autoWorld = null;
            _autoHandler = null;
            _consoleHandler = null;
        }

        /// <summary>
        /// Sends one message to the agent inside a specific frame's agent world. This is EvaluateJavaScript(frame:world:)
        /// carrying the serialized envelope as data, hopped onto the main thread.
        /// </summary>
        public void SendToFrame(object frameToken, string json)
        {
            // The volatile fields are each read once into locals, so the check and the hop to the
            // main thread work on one consistent set of values.
            MacAutomationHandler autoHandler = _autoHandler;
            WKContentWorld autoWorld = _autoWorld;
            MacWebViewInstance inst = _instance;

            if (_disposed || inst?.WebView == null || autoWorld == null || autoHandler == null)
            {
                Log.WriteWarning("[automation] mac send dropped: surface not ready");
                return;
            }

            // A token that is not a WKFrameInfo becomes null, and null sends the message to the
            // main frame.
            WKFrameInfo frame = frameToken as WKFrameInfo;
            // The JSON is serialized a second time into a JS string literal, so the agent receives
            // it as data and never evaluates it as code. The guard makes a frame without the agent
            // a no-op.
            string js = "window.__zalsabexAutomation && window.__zalsabexAutomation.receive(" + JsonConvert.SerializeObject(json) + ")";

            autoHandler.BeginInvokeOnMainThread(() =>
            {
                // Disposal may happen between the queueing and the run, so the check is repeated
                // on the main thread.
                if (_disposed || inst?.WebView == null)
                {
                    return;
                }

                try
                {
                    inst.WebView.EvaluateJavaScript(js, frame, autoWorld,
                        (NSObject r, NSError e) =>
                        {
                            if (e != null)
                            {
                                Log.WriteWarning("[automation] mac send rejected: {0}", e.LocalizedDescription);
                            }
                        });
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[automation] mac send failed: {0}", e.Message);
                }
            });
        }

        // ============================================================
        // Creation
        // ============================================================

        /// <summary>
        /// Builds a web view and its child window WITHOUT adding the window to the
        /// parent: an unattached surface is a legitimate state.
        /// </summary>
        private MacWebViewInstance Create()
        {
            var inst = new MacWebViewInstance
            {
                Name = _options.DiagnosticName,
                OnMessage = (json, origin) => _options.MessageReceived?.Invoke(json, origin),
                NavigationDecision = url => _options.DecideNavigation?.Invoke(url) ?? ExternalNavigationPolicy.Allow
            };

            var config = new WKWebViewConfiguration();
            
            // The instance handles the page bridge. Dispose removes it by the same name.
            config.UserContentController.AddScriptMessageHandler(inst, BridgeName);
            // None means media may autoplay without a user gesture.
            config.MediaTypesRequiringUserActionForPlayback = WKAudiovisualMediaTypes.None;
            
#pragma warning disable CA1416
            // Pages can load resources over the app: scheme through this handler.
            config.SetUrlSchemeHandler(new AppleAppSchemeHandler(), "app");
#pragma warning restore CA1416

            // 100 by 100 is only a starting size. Autoresizing and Reposition set the real size.
            inst.WebView = new WKWebView(new CGRect(0, 0, 100, 100), config);
            
#pragma warning disable CA1416
            inst.WebView.NavigationDelegate = inst;
#pragma warning restore CA1416
            inst.WebView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

            MacWebViewChrome.Apply(inst.WebView);
            MacWebViewChrome.EnableWebInspectorInDev(inst.WebView);

            // One container per surface, fresh every instance. A TrackingContainer, not a
            // plain NSView: entering it makes the child window key, leaving it gives key
            // focus back to the main window.
            TrackingContainer container = new TrackingContainer(new CGRect(0, 0, 100, 100))
            {
                AutoresizesSubviews = true,
                OnEnter = () =>
                {
                    if (inst.ChildWindow != null && !inst.ChildWindow.IsKeyWindow)
                    {
                        inst.ChildWindow.MakeKeyWindow();
                    }
                },
                OnExit = () => _view.Window?.MakeKeyWindow()
            };

            container.AddSubview(inst.WebView);

            inst.ChildWindow = new WebViewChildWindow(
                new CGRect(0, 0, 100, 100),
                NSWindowStyle.Borderless,
#pragma warning disable CA1422
                NSBackingStore.Buffered,
#pragma warning restore CA1422
                false)
            {
                IsOpaque = true,
                BackgroundColor = NSColor.Black,
                ReleasedWhenClosed = false,
                ContentView = container
            };

            return inst;
        }

        // ============================================================
        // Placement: web coordinates are top-left, AppKit's are bottom-left
        // ============================================================

        private void Reposition()
        {
            if (!_attached || _instance?.ChildWindow == null || _view.Window == null)
            {
                return;
            }

            RectangleF viewRect = _instance.ViewRect;

            // AppKit's origin is bottom-left, so the web Y is flipped against the view height.
            // Example: a view 600 high and a rect at Y 100 with height 200 gives a Cocoa Y of 600
            // - 100 - 200 = 300.
            var cocoaLocal = new CGRect(
                viewRect.X,
                _view.Frame.Height - viewRect.Y - viewRect.Height,
                viewRect.Width,
                viewRect.Height);

            // Passing null converts into the window's base coordinates, and the next step lifts
            // that to screen coordinates, because a child window is framed in screen space, not
            // relative to its parent.
            CGRect inWindow = _view.ConvertRectToView(cocoaLocal, null);
            CGRect onScreen = _view.Window.ConvertRectToScreen(inWindow);

            // The child window is a separate window, so it has to be moved by hand each time the
            // view rect changes. It does not follow the host view on its own.
            _instance.ChildWindow.SetFrame(onScreen, true);
        }

        /// <summary>
        /// Places the child window relative to its siblings: below the nearest sibling with a
        /// higher <see cref="WebViewSurfaceOptions.Z"/>, otherwise above the nearest sibling with
        /// an equal or lower one, otherwise in front. Siblings with an equal Z end up below it.
        /// </summary>
        private void ApplyOrdering()
        {
            WebViewChildWindow child = _instance?.ChildWindow;
            NSWindow parent = _view.Window;
            if (!_attached || child == null || parent == null)
            {
                return;
            }

            // The Z is stored on the window itself so that sibling surfaces can read it when they
            // order themselves, because they have no reference to this surface.
            child.ZendazoZ = _z;

            WebViewChildWindow below = null;
            WebViewChildWindow above = null;

            foreach (NSWindow sibling in parent.ChildWindows)
            {
                if (!(sibling is WebViewChildWindow peer) || ReferenceEquals(peer, child))
                {
                    continue;
                }

                // Equal Z counts as below, so the surface placed last sits on top of its equal-Z
                // peers. Example: with siblings at Z 1, 3 and 5 and this surface at Z 3, it goes
                // below the 5. If that 5 were absent, it would go above the 3.
                if (peer.ZendazoZ <= _z)
                {
                    if (below == null || peer.ZendazoZ > below.ZendazoZ)
                    {
                        below = peer;
                    }
                }
                else if (above == null || peer.ZendazoZ < above.ZendazoZ)
                {
                    above = peer;
                }
            }

            // Ordering below the nearest higher peer is tried first. That keeps the surface under
            // every higher-Z window even when a lower peer also exists.
            if (above != null)
            {
                child.OrderWindow(NSWindowOrderingMode.Below, above.WindowNumber);
            }
            else if (below != null)
            {
                child.OrderWindow(NSWindowOrderingMode.Above, below.WindowNumber);
            }
            else
            {
                // With no peers, or only non-WebView child windows, the surface simply comes to
                // the front of its parent's children.
                child.OrderFront(null);
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("MacWebViewSurface");
            }
        }
    }
}
