/*
 * Engine extension methods that start, query and stop one process-wide ApiAdapter held in an
 * AtomicSlot. InitApi builds and starts an adapter, retrying on loopback when the LAN start
 * throws, and publishes it only into an empty slot. The per-frame hooks read the slot and do
 * nothing when it is empty. TakeDown removes the adapter and disposes it on the calling thread.
 * SuspendApi removes only the adapter it read and hands the rest of its shutdown to a scheduled
 * callback.
 */
using System;
using System.Collections.Generic;
using Zendazo.Api;
using QuameRio;
using QuameRio.WebView.Automation;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Eldelin;

// ReSharper disable once CheckNamespace
namespace Zendazo.Api
{
    public static class EngineApiExtensions
    {
        private static readonly Logger Log = new("broo/api/extensions", "quilldebug",
            Bits.Gate(new[] { "zalsabex.client.quill.debug" }), null, null, false);
        /// <summary>
        /// Holds at most one published adapter. Every query reads it without locking, so a caller
        /// can see null between a take and the next publish.
        /// </summary>
        private static readonly AtomicSlot<ApiAdapter> _adapters = new();
        /// <summary>
        /// Null after a successful InitApi; otherwise the description of the latest failure or
        /// refusal. Shutdown and suspend leave it as it is.
        /// </summary>
        private static string _lastApiError;

        public static bool InitApi(this global::QuameRio.Engine engine,
                                   int port = 9330,
                                   string authToken = null,
                                   bool fatalOnFailure = false,
                                   bool? authTokenWasSupplied = null,
                                   bool? lanAllowed = null)
        {
            ApiAdapter newAdapter = null;
            try
            {
                // When the caller does not say, a non-empty token counts as supplied. An explicit
                // false stays false even when a token is present.
                var supplied = authTokenWasSupplied ?? !string.IsNullOrEmpty(authToken);
                var allowLan = lanAllowed ?? QuillApiGate.LanAllowedSetting;
                // When this is false, the first start is loopback-only and no fallback retry
                // happens.
                var enableLan = QuillApiGate.ShouldAllowLan(
                    QuillApiGate.EnableBitOn, allowLan, authToken, supplied);
                string lanFallbackError = null;

                // The lambda assigns newAdapter itself so that, if Start throws after
                // construction, the failure callback or the outer catch can still dispose that
                // adapter. On a LAN failure the lambda runs again with false. By then
                // lanFallbackError is set, so the loopback adapter reports why LAN was dropped.
                newAdapter = ApiLanFallback.Start(enableLan, lanMode =>
                {
                    newAdapter = new ApiAdapter(
                        engine, port, authToken, supplied, allowLan, lanMode);
                    if (lanFallbackError != null)
                        newAdapter.SetLanFallbackStatus(lanFallbackError);
                    newAdapter.Start();
                    return newAdapter;
                }, ex =>
                {
                    lanFallbackError = ApiStartError.Describe(ex, port);
                    Log.WriteWarning(
                        "LAN binding failed, retrying loopback only: " + lanFallbackError);
                    // Dispose errors are swallowed so the loopback retry still runs. Clearing
                    // newAdapter means that if the loopback constructor throws, the outer catch
                    // does not dispose the failed LAN adapter a second time.
                    try { newAdapter?.Dispose(); } catch { }
                    newAdapter = null;
                });

                // Automation changes only when AutomationLifecycle returns a value for Init; null
                // leaves the current setting. This runs before the publish, so it happens whether
                // or not the publish succeeds.
                if (AutomationLifecycle.EnabledAfter(ApiLifecycle.Init) is bool automationOn)
                    WebViewAutomation.Enabled = automationOn;

                // Only one adapter may be published; a second start while the API
                // is running is refused.
                if (!_adapters.TryPublish(newAdapter))
                {
                    // The losing adapter has already been started, so it is disposed. The adapter
                    // already in the slot is left untouched.
                    newAdapter.Dispose();
                    newAdapter = null;
                    _lastApiError = "API is already running";
                    // This exception is thrown inside the try, so the catch below wraps it again.
                    // The cleared newAdapter makes that catch's dispose a no-op.
                    if (fatalOnFailure)
                        throw new InvalidOperationException(_lastApiError);
                    Log.WriteWarning(_lastApiError);
                    return false;
                }

                _lastApiError = null;
                return true;
            }
            catch (Exception e)
            {
                // The description is built from the exception and the port. In fatal mode it
                // becomes part of a new exception's message, with the mode name added when the
                // hidden window is enabled.
                var desc = ApiStartError.Describe(e, port);

                // Unless the host asks for a fatal failure, record the error and keep
                // running without the API.
                if (fatalOnFailure)
                    throw new Exception(
                        "[Broo API] Failed to start" +
                        (HiddenWindow.Enabled ? $" in {HiddenWindow.ModeName} mode" : "") +
                        ": " + desc, e);

                _lastApiError = desc;
                Log.WriteWarning(
                    "failed to start (continuing without API): " + desc);
                // Disposes an adapter built before the failure, such as one whose Start threw.
                // Dispose errors are ignored so the method still returns false.
                try { newAdapter?.Dispose(); } catch { }
                return false;
            }
        }

        public static string GetLastApiError(this global::QuameRio.Engine engine)
            => _lastApiError;

        /// <summary>
        /// Preflight-check whether the API port is available: tries to bind it on
        /// IPAddress.Any and then on Loopback. Returns false if either bind fails
        /// with a socket error.
        /// </summary>
        public static bool IsApiPortAvailable(this global::QuameRio.Engine engine, int port)
        {
            // Any is tried first, then Loopback. Each listener is stopped in finally, even when
            // the loop returns early. Only a SocketException counts as unavailable; other
            // exceptions propagate to the caller.
            var addresses = new[] { System.Net.IPAddress.Any, System.Net.IPAddress.Loopback };
            foreach (var addr in addresses)
            {
                System.Net.Sockets.TcpListener listener = null;
                try
                {
                    listener = new System.Net.Sockets.TcpListener(addr, port);
                    listener.Start();
                    // bind succeeded — stop it and move to the next address
                }
                catch (System.Net.Sockets.SocketException)
                {
                    return false;  // port or address conflict
                }
                finally
                {
                    try { listener?.Stop(); } catch { }
                }
            }
            return true;
        }

        public static ApiAdapter GetApiAdapter(this global::QuameRio.Engine engine)
            => _adapters.Read();

        public static void ApiDrainWorkQueue(this global::QuameRio.Engine engine)
        {
            _adapters.Read()?.DrainWorkQueue();
        }

        public static void ApiNotifyDirtyFrame(this global::QuameRio.Engine engine, Widget[] dirtyWidgets, int dirtyWidgetCount)
        {
            // Reading once into a local makes both calls use the same adapter even if another
            // thread takes it in between.
            var adapter = _adapters.Read();
            if (adapter == null) return;

            adapter.EmitDirtyWidgets(dirtyWidgets, dirtyWidgetCount);
            adapter.Capture.OnStateChanged();
        }

        public static void ApiAfterRender(this global::QuameRio.Engine engine)
        {
            _adapters.Read()?.Capture.AfterRender();
        }

        public static bool ApiCaptureRequested(this global::QuameRio.Engine engine)
        {
            // Comparing with true turns a missing adapter into false.
            return _adapters.Read()?.Capture.IsCaptureRequested == true;
        }

        public static void ApiShutdown(this global::QuameRio.Engine engine)
        {
            TakeDown(ApiLifecycle.Shutdown);
        }

        /// <summary>
        /// Stop the API so a replacement can bind the port.
        /// </summary>
        public static void StopApiForRebind(this global::QuameRio.Engine engine)
        {
            TakeDown(ApiLifecycle.Restart);
        }

        private static void TakeDown(ApiLifecycle lifecycle)
        {
            // Take removes the adapter atomically, so when shutdown and rebind race, only one
            // caller gets the adapter and disposes it.
            var adapter = _adapters.Take();

            // Automation is updated for this lifecycle even when no adapter was running.
            if (AutomationLifecycle.EnabledAfter(lifecycle) is bool automationOn)
                WebViewAutomation.Enabled = automationOn;

            if (adapter != null)
            {
                Log.WriteInfo($"stopping API server on :{adapter._server.Port}");
                // Dispose runs both shutdown stages on this thread, unlike SuspendApi.
                adapter.Dispose();
            }
        }

        /// <summary>
        /// Stop the API for a rebind. The adapter is detached and asked to stop here;
        /// the rest of its shutdown runs on a thread-pool thread.
        ///
        /// Returns the configuration of the suspended server, or null when none was running.
        /// </summary>
        public static ApiRuntimeConfig SuspendApi(this global::QuameRio.Engine engine)
        {
            // The default scheduler queues the completion on the thread pool. Failures there are
            // only logged, because nothing waits on that work.
            return SuspendApi(engine, cleanup => System.Threading.ThreadPool.QueueUserWorkItem(
                _ =>
                {
                    try { cleanup(); }
                    catch (Exception e)
                    { Log.WriteWarning("deferred API cleanup failed: " + e.Message); }
                }));
        }

        internal static ApiRuntimeConfig SuspendApi(
            global::QuameRio.Engine engine,
            Action<Action> scheduleCleanup)
        {
            // Read followed by TryRemove detaches only the adapter seen here. If another thread
            // took or replaced it in between, the method returns null and stops nothing.
            var adapter = _adapters.Read();
            if (adapter == null
                || !_adapters.TryRemove(adapter))
                return null;

            var config = adapter.RuntimeConfig;
            Log.WriteInfo($"suspending API server on :{config.Port}");
            // RequestStop runs on this thread before the config is returned. CompleteShutdown goes
            // to scheduleCleanup and runs here instead if scheduling throws, and that exception is
            // then rethrown.
            DeferredCleanup.Begin(
                adapter.RequestStop,
                adapter.CompleteShutdown,
                scheduleCleanup);

            return config;
        }

        public static bool IsApiRunning(this global::QuameRio.Engine engine)
            => _adapters.Read() != null;

        /// <summary>
        /// Returns -1 when no adapter is running.
        /// </summary>
        public static int GetApiPort(this global::QuameRio.Engine engine)
            => _adapters.Read()?._server?.Port ?? -1;

        public static bool IsApiLanEnabled(this global::QuameRio.Engine engine)
            => _adapters.Read()?._server?.LanEnabled == true;

        /// <summary>
        /// The fallback text is used only when no adapter is running.
        /// </summary>
        public static string GetApiLanStatus(this global::QuameRio.Engine engine)
            => _adapters.Read()?.LanStatus ?? "LAN access inactive";

        public static IReadOnlyList<string> GetApiLanEndpoints(
            this global::QuameRio.Engine engine)
        {
            var adapter = _adapters.Read();
            if (adapter == null) return Array.Empty<string>();
            // Each LAN address of the running server is combined with its port into an http URL.
            // With no adapter, the result is an empty array.
            var port = adapter._server.Port;
            var endpoints = new List<string>();
            foreach (var address in adapter._server.LanAddresses)
                endpoints.Add($"http://{address}:{port}");
            return endpoints;
        }

        public static ApiRuntimeConfig GetApiRuntimeConfig(
            this global::QuameRio.Engine engine)
            => _adapters.Read()?.RuntimeConfig;
    }
}
