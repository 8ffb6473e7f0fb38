using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Base;
using QuameRio;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Eldelin;

namespace Zendazo.Api
{
    /// <summary>
    /// HTTP control surface for one engine. It owns the server, the frame streamer and a main-loop
    /// dispatcher; disposing it stops all of them.
    /// </summary>
    public class ApiAdapter : IDisposable
    {
        private static readonly Logger Log = new("broo/api/adapter", "quilldebug",
            Bits.Gate(new[] { "zalsabex.client.quill.debug" }), null, null, false);
        /// <summary>
        /// The hook is static, so across every adapter only one holds the SSO intercept at a time.
        /// </summary>
        private static readonly SingleOwnerHook<ApiAdapter> _ssoIntercept = new();

        private readonly global::QuameRio.Engine _engine;
        private readonly MainLoopDispatcher _dispatcher = new();
        internal readonly HttpServer _server;

        // Idempotency guard: once RequestStop has run it never runs again.
        private int _stopRequested;

        // Per-tick change rate limiter: max 2 changes/sec (500ms interval).
        private long _lastTickEmitMs;
        private const long TICK_EMIT_INTERVAL_MS = 500;

        public WidgetSerializer Serializer { get; }
        public ActionRouter Router { get; }
        public ScreenCapture Capture { get; }
        public FrameStreamer FrameStreamer { get; }
        public string LanStatus { get; private set; }

        public ApiAuth Auth { get; }
        public ApiRuntimeConfig RuntimeConfig { get; }

        public SizeF WindowSize
        {
            get => _engine.Window.WindowSize;
        }

        public SizeF RenderAreaSize
        {
            get => _engine.Window.RenderAreaSize;
        }

        public void SetWindowSize(float width, float height)
        {
            _engine.Window.WindowSize = new SizeF(width, height);
        }

        // Scene dimensions, read from the window's render area.
        public float SceneWidth => _engine.Window.RenderAreaSize.Width;
        public float SceneHeight => _engine.Window.RenderAreaSize.Height;
        public float SceneScale => _engine.ScaleFactor;

        /// <summary>
        /// Builds the adapter and its HTTP server but does not serve yet.
        /// <see cref="Start"/> begins serving, which lets
        /// <see cref="EngineApiExtensions.InitApi"/> retry a failed LAN start on loopback.
        /// </summary>
        internal ApiAdapter(global::QuameRio.Engine engine, int port, string authToken, bool tokenWasSupplied, bool lanAllowed, bool enableLan)
        {
            _engine = engine;
            Auth = new ApiAuth(authToken, 30);
            RuntimeConfig = new ApiRuntimeConfig(port, Auth.MasterToken, tokenWasSupplied);
            Router = new ActionRouter(engine);
            Serializer = new WidgetSerializer(engine, Router);
            Capture = new ScreenCapture(engine);
            FrameStreamer = new FrameStreamer(new MeltelioFrameStreamEncoder(), 3840, 2160);
            Capture.SetFrameStreamer(FrameStreamer);

            // Emit frame events when JPEG is ready.
            FrameStreamer.OnFrameReady = (timestamp, base64Jpeg, width, height) =>
            {
                _server?.EmitFrameEvent(timestamp, base64Jpeg, width, height);
            };

            // LanEnabled can come out false even when enableLan was requested, which the first
            // status branch tells apart from the others.
            _server = new HttpServer(this, port, enableLan);

            // Status order: LAN actually bound, LAN requested but no private address, LAN not
            // allowed, then whatever reason the gate gives.
            if (_server.LanEnabled)
            {
                LanStatus = "LAN access enabled";
            }
            else if (enableLan)
            {
                LanStatus = "Loopback only: no private IPv4 address is available";
            }
            else if (!lanAllowed)
            {
                LanStatus = "Loopback only: turn on Allow LAN Access to reach this device from another machine";
            }
            else
            {
                LanStatus = "Loopback only: " + QuillApiGate.LanRefusalReason(
                    QuillApiGate.EnableBitOn, true, authToken, tokenWasSupplied);
            }
        }

        internal void SetLanFallbackStatus(string reason)
        {
            LanStatus = "Loopback only: LAN binding failed: " + reason;
        }

        /// <summary>
        /// Routes a deep link URL. Null when no handler has been wired up.
        /// </summary>
        public Func<string, bool> DeepLinkHandler { get; set; }

        /// <summary>
        /// Supplies connection state for auth status queries. Null when not wired up.
        /// </summary>
        public Func<Dictionary<string, object>> AuthStatusProvider { get; set; }

        /// <summary>
        /// Turns the login window's SSO-URL intercept on or off (see
        /// <see cref="SetSSOIntercept"/>).
        /// </summary>
        public Action<bool> SSOInterceptToggle { get; set; }

        public void Start()
        {
            _server.Start();
            Log.WriteInfo($"server started on :{_server.Port}");
            Log.WriteInfo($"auth token: <see Settings → Quill API>");
            Log.WriteInfo($"send as 'Authorization: Bearer <token>' on every request.");
            Log.WriteInfo($"for /stream, POST /stream/authorize first to get a signed URL.");
        }

        /// <summary>
        /// Hands a deep link URL to whatever handler was wired up. Returns false when
        /// nothing is wired.
        /// </summary>
        public bool HandleDeepLink(string url)
        {
            return DeepLinkHandler?.Invoke(url) == true;
        }

        /// <summary>
        /// Claim or release the SSO-URL intercept.
        ///
        /// Owner-aware: only the current owner can release, so a stale <see cref="Dispose"/>
        /// can't strip an intercept a different owner now holds. Claiming from a new owner
        /// replaces the old one.
        /// </summary>
        public void SetSSOIntercept(bool enabled)
        {
            if (enabled)
            {
                // A claim always notifies the toggle, even when this adapter already holds the
                // intercept.
                _ssoIntercept.Claim(this);
            }
            else if (!_ssoIntercept.Release(this))
            {
                // A release by an adapter that is not the owner leaves the current owner's toggle
                // alone.
                return;
            }

            SSOInterceptToggle?.Invoke(enabled);
        }

        /// <summary>
        /// Announce an intercepted login URL on the event stream.
        /// </summary>
        public void EmitSSOUrl(string url)
        {
            Log.WriteInfo($"SSO URL: {url}");
            // OldValue is empty because an SSO URL is a one-off announcement, not a change of a
            // stored value.
            _server.BroadcastChanges(new List<ChangeEvent>
            {
                new() { Path = "auth.sso_url", OldValue = "", NewValue = url, Timestamp = DateTimeOffset.UtcNow }
            });
        }

        public void DrainWorkQueue()
        {
            _dispatcher.Drain();
        }

        public void EmitDirtyWidgets(Widget[] dirtyWidgets, int count)
        {
            if (count == 0) return;

            var nowMs = Environment.TickCount64;
            // Throttle: when dirty frames come in every 16 ms, at most one tick event goes out per
            // 500 ms; the frames in between are dropped, not merged. The first call always emits
            // because _lastTickEmitMs starts at 0.
            if (nowMs - _lastTickEmitMs < TICK_EMIT_INTERVAL_MS) return;
            _lastTickEmitMs = nowMs;

            // Emit engine tick-level change to SSE subscribers.
            _server.BroadcastChanges(new List<ChangeEvent>
            {
                new() { Path = "engine.tick", OldValue = "", NewValue = count.ToString(), Timestamp = DateTimeOffset.UtcNow }
            });
        }

        /// <summary>
        /// The work runs when the main loop calls DrainWorkQueue; the timeout depends on that loop
        /// still running.
        /// </summary>
        public Task<T> ExecuteOnMainLoop<T>(Func<T> work, int timeoutSeconds = 5)
            => _dispatcher.ExecuteAsync(work, timeoutSeconds);

        /// <summary>
        /// Ask the adapter to stop serving. Idempotent: only the first caller releases
        /// the intercept and stops the frame streamer and server; repeat calls are no-ops.
        /// The frame streamer is finished in <see cref="CompleteShutdown"/>, which a caller
        /// may run off its own thread (see <see cref="EngineApiExtensions.SuspendApi"/>).
        /// </summary>
        internal void RequestStop()
        {
            // Exchange makes the stop run once, even when Dispose and SuspendApi race.
            if (Interlocked.Exchange(ref _stopRequested, 1) != 0) return;

            SetSSOIntercept(false);
            FrameStreamer?.RequestStop();   // encoder first: no frames into a closing server
            _server?.Dispose();
        }

        /// <summary>
        /// Finish shutting down the frame streamer once <see cref="RequestStop"/>
        /// has been requested.
        /// </summary>
        internal void CompleteShutdown()
        {
            FrameStreamer?.CompleteShutdown();
        }

        /// <summary>
        /// Full synchronous shutdown: stop serving, then complete the shutdown.
        /// </summary>
        public void Dispose()
        {
            RequestStop();
            // CompleteShutdown runs on every Dispose call, so it runs again after a repeated
            // RequestStop.
            CompleteShutdown();
        }
    }
}
