/*
 * Serves a local JSON REST API over the running client's UI: it reads the widget tree, view and
 * actions, dispatches actions, resizes the window, takes screenshots, follows deep links, controls
 * frame capture and keeps server-sent-event streams open. Start opens the listener and runs
 * AcceptLoop in the background, and AcceptLoop hands each request to HandleRequest on its own
 * task. HandleRequest applies the source check, the browser-shape check, the throttle and the auth
 * gate in that order, then routes by exact path and method. Reads and changes of UI state go
 * through _adapter.ExecuteOnMainLoop. Open streams live in _sseClients, which BroadcastChanges and
 * EmitFrameEvent share with the request tasks, and each client's WriteLock lets only one write run
 * at a time.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Text;
using QuameRio;
using QuameRio.WebView;
using QuameRio.WebView.Automation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Eldelin;
using JsonFormatting = Newtonsoft.Json.Formatting;

namespace Zendazo.Api;

/// <summary>HTTP API server exposing the client's UI state via REST on localhost:9330.</summary>
public class HttpServer : IDisposable
{
    /// <summary>
    /// HandleStream checks this cap after reserving a slot. With five streams open, a sixth connect
    /// gets a 503 with Retry-After 10.
    /// </summary>
    private const int MAX_SSE_CLIENTS = 5;

    private static readonly Logger Log = new Logger("broo/api", "quilldebug",
        Bits.Gate(new[] { "zalsabex.client.quill.debug" }), null, null, false);

    private readonly HttpListener _listener;
    /// <summary>
    /// Only Dispose cancels this. Its token stops AcceptLoop, and it is the parent of every
    /// SseClient.Cts, so cancelling it also ends every open stream loop.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly ApiAdapter _adapter;
    private readonly GestureDriver _gestures;
    /// <summary>
    /// Keyed by a Guid made for each connection. An entry is added once its response headers are
    /// set and removed in HandleStream's finally block.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, SseClient> _sseClients = new();
    /// <summary>
    /// Kept apart from the dictionary and changed only with Interlocked, so a slot is reserved
    /// before the client is registered. /health reads it with Volatile.Read.
    /// </summary>
    private int _sseClientCount;
    /// <summary>
    /// Tracks failed auths per peer address. RecordFailure returns true when a failure starts a
    /// block, and IsBlocked is checked before the auth gate runs.
    /// </summary>
    private readonly AuthThrottlePolicy _throttle = new();
    private readonly int _port;
    /// <summary>
    /// True only when LAN mode was asked for and at least one private address was bound.
    /// LanAdmission.IsSourceAllowed uses it to decide whether off-loopback peers may connect.
    /// </summary>
    private readonly bool _lanEnabled;
    private readonly string[] _lanAddresses;

    public int Port => _port;
    public bool LanEnabled => _lanEnabled;
    public IReadOnlyList<string> LanAddresses => _lanAddresses;

    private readonly DateTimeOffset _startTime = DateTimeOffset.UtcNow;

    /// <summary>
    /// Reported as apiVersion by /health. It is a separate value from the "version" field that
    /// /schema returns.
    /// </summary>
    internal const string ApiWireVersion = "2.0";

    /// Creates the server.
    /// <paramref name="lanEnabled"/> is the per-launch LAN opt-in: when true
    /// the listener also binds each private IPv4 address so other LAN hosts
    /// can connect. Off keeps the loopback-only default.
    public HttpServer(ApiAdapter adapter, int port = 9330, bool lanEnabled = false)
    {
        _adapter = adapter;
        _gestures = new GestureDriver(adapter);
        _port = port;
        _listener = new HttpListener();

        _listener.Prefixes.Add($"http://localhost:{port}/");
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");

        // Collects only the addresses that were actually added as prefixes, so LanAddresses
        // reports what is bound and not what was found.
        var bound = new List<string>();
        if (lanEnabled)
        {
            foreach (var addr in LanBindAddresses())
            {
                _listener.Prefixes.Add($"http://{addr}:{port}/");
                Log.WriteInfo($"lan mode: also listening on http://{addr}:{port}/");
                bound.Add(addr);
            }

            // If LAN mode is requested but no private IPv4 address exists, _lanEnabled stays false
            // and off-loopback peers are still refused per request. When lanEnabled is false, this
            // branch is skipped and the field keeps its default of false.
            _lanEnabled = bound.Count > 0;
            if (bound.Count == 0)
                Log.WriteWarning("lan mode requested but no private IPv4 address found, staying loopback only");
        }

        _lanAddresses = bound.ToArray();
    }

    // Private IPv4 unicast addresses worth adding as extra prefixes. Loopback
    // stays the always-bound default; LanAdmission's per-request gate is the
    // real backstop.
    private static IEnumerable<string> LanBindAddresses()
    {
        // The method is an iterator, so this runs lazily when the constructor's foreach starts. A
        // failed enumeration is logged and yields an empty sequence; it does not throw into the
        // constructor.
        IPAddress[] all;
        try { all = IPAddresses.GetAll(); }
        catch (Exception e)
        {
            Log.WriteWarning("lan mode: interface enumeration failed: " + e.Message);
            yield break;
        }
        foreach (var addr in all)
        {
            if (addr is null) continue;
            // IPv6 addresses are skipped here, so only IPv4 addresses that are neither loopback
            // nor outside the private ranges reach the prefix list.
            if (addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;
            if (IpAddressUtils.IsLoopback(addr)) continue;
            if (!IpAddressUtils.IsPrivateLan(addr)) continue;
            yield return addr.ToString();
        }
    }

    public void Start()
    {
        // Opening the listener registers every prefix added in the constructor. Start returns once
        // the accept loop is queued on the thread pool.
        _listener.Start();
        Log.WriteInfo($"listening on http://localhost:{_port}/");
        Task.Run(() => AcceptLoop(_cts.Token));
    }

    private async Task AcceptLoop(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            HttpListenerContext ctx;
            try
            {
                // An ObjectDisposedException from a closed listener ends the loop. Any other
                // accept error is logged and the loop tries again while the token is not
                // cancelled.
                ctx = await _listener.GetContextAsync();
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (Exception e)
            {
                Log.WriteError("accept error: " + e.Message);
                continue;
            }
            // Each request runs on its own task and is not awaited, so a long-lived /stream
            // connection never holds up later accepts.
            _ = Task.Run(() => HandleRequest(ctx), ct);
        }
    }

    // Routes one request and guarantees it is answered: any exception out of a
    // handler becomes a 500 body, and a request routed nowhere becomes a 404.
    private async Task HandleRequest(HttpListenerContext ctx)
    {
        // A request with no Url is treated as "/", which matches no route and ends in the 404
        // branch.
        var path = ctx.Request.Url?.AbsolutePath ?? "/";
        var method = ctx.Request.HttpMethod;
        var remote = ctx.Request.RemoteEndPoint?.Address;
        // Computed once per request. It is reused by the OPTIONS branch, which refuses preflights
        // from off-loopback peers even when LAN mode is on.
        var offLoopback = LanAdmission.IsOffLoopback(remote);

        // Off-loopback peers are refused unless LAN mode is on.
        if (!LanAdmission.IsSourceAllowed(remote, _lanEnabled))
        {
            Log.WriteWarning($"rejecting request from {remote} (lan={_lanEnabled})");
            ctx.Response.StatusCode = 403;
            ctx.Response.Close();
            return;
        }

        if (Log.IsDebugEnabled)
        {
            var remoteStr = ctx.Request.RemoteEndPoint?.ToString() ?? "?";
            Log.WriteDebug($"-> {method} {path} from {remoteStr}");
        }
        // A browser-shaped request (a cross-origin Origin header or a
        // non-numeric Host) is refused.
        var refusal = LanAdmission.RefuseBrowserShaped(
            remote, ctx.Request.Headers["Origin"], ctx.Request.Headers["Host"]);
        if (refusal != BrowserRefusal.None)
        {
            if (refusal == BrowserRefusal.CrossOrigin)
                Log.WriteWarning($"rejecting cross-origin request from {remote}");
            else
                Log.WriteWarning($"rejecting non-numeric Host '{ctx.Request.Headers["Host"]}' from {remote}");
            ctx.Response.StatusCode = 403;
            ctx.Response.Close();
            return;
        }
        // Used only in log text. A missing remote address prints as "?".
        var peerKey = remote?.ToString();
        // The throttle runs before the auth gate, so a blocked peer gets 429 even when it sends a
        // valid credential. Retry-After carries the throttle's remaining seconds.
        if (_throttle.IsBlocked(remote))
        {
            ctx.Response.StatusCode = 429;
            ctx.Response.Headers["Retry-After"] = _throttle.RetryAfterSeconds(remote).ToString();
            ctx.Response.Close();
            return;
        }
        try
        {
            // CORS preflight. Off-loopback preflights are refused.
            if (method == "OPTIONS")
            {
                // OPTIONS is answered before the auth gate, so a loopback preflight gets a 204
                // with CORS headers and needs no credential.
                if (offLoopback)
                {
                    ctx.Response.StatusCode = 403;
                    ctx.Response.Close();
                    return;
                }
                AddCorsHeaders(ctx.Response, remote);
                ctx.Response.StatusCode = 204;
                ctx.Response.Close();
                return;
            }

            // Auth gate, one decision in AuthRouting.Authorize.
            if (!AuthRouting.Authorize(path, ctx.Request.QueryString["t"],
                    ctx.Request.Headers["Authorization"], _adapter.Auth))
            {
                // The credential may arrive as the t query value or as the Authorization header,
                // and AuthRouting.Authorize decides per path which is accepted. Each failure
                // counts against the peer address, and blockStart reports whether this failure
                // began a block.
                var blockStart = _throttle.RecordFailure(remote);
                Log.WriteWarning($"401 {method} {path} from {peerKey ?? "?"}");
                if (blockStart)
                    Log.WriteWarning($"blocking {peerKey} for 60s after 10 failed auths");
                AddCorsHeaders(ctx.Response, remote);
                ctx.Response.StatusCode = 401;
                ctx.Response.ContentType = "application/json";
                var errData = Encoding.UTF8.GetBytes("{\"error\":\"unauthorized\"}");
                await ctx.Response.OutputStream.WriteAsync(errData);
                ctx.Response.Close();
                return;
            }
            // Every authorized request is also reported to the throttle for its peer.
            _throttle.RecordSuccess(remote);

            // Each case matches both the exact path and the method. A known path called with
            // another method falls through to the default 404, not a 405.
            switch (path)
            {
                case "/state" when method == "GET":
                    await HandleGetState(ctx);
                    break;
                case "/view" when method == "GET":
                    await HandleGetView(ctx);
                    break;
                case "/actions" when method == "GET":
                    await HandleGetActions(ctx);
                    break;
                case "/action" when method == "POST":
                    await HandlePostAction(ctx);
                    break;
                case "/stream" when method == "GET":
                    await HandleStream(ctx);
                    break;
                case "/stream/authorize" when method == "POST":
                    await HandleStreamAuthorize(ctx);
                    break;
                case "/health" when method == "GET":
                    await HandleHealth(ctx);
                    break;
                case "/schema" when method == "GET":
                    await HandleSchema(ctx);
                    break;
                case "/window" when method == "POST":
                    await HandleWindow(ctx);
                    break;
                case "/screenshot" when method == "GET":
                    await HandleScreenshot(ctx);
                    break;
                case "/capture/start" when method == "POST":
                {
                    // cap starts at 200. When ?max= is present it is passed as the out argument to
                    // ActionParams.TryParseInt, whose return value is ignored. The value returned
                    // from the main loop is used only for the log line.
                    var max = await _adapter.ExecuteOnMainLoop(() =>
                    {
                        var cap = 200;
                        var q = ctx.Request.QueryString["max"];
                        if (q != null) ActionParams.TryParseInt(q, out cap);
                        _adapter.Capture.StartRecording(cap);
                        return cap;
                    });
                    Log.WriteInfo($"[SSE] capture-start max={max} clients={_sseClientCount}");
                    await Respond(ctx, 200, new JObject { ["recording"] = true });
                    break;
                }
                case "/capture/stop" when method == "POST":
                {
                    // StreamedFrameCount is read before StopRecording, so the response carries the
                    // count for the recording that just ended. /capture/status reports
                    // RecordedFrameCount instead.
                    var stopped = await _adapter.ExecuteOnMainLoop(() =>
                    {
                        var n = _adapter.Capture.StreamedFrameCount;
                        _adapter.Capture.StopRecording();
                        return new JObject { ["recording"] = false, ["frames"] = n };
                    });
                    Log.WriteInfo($"[SSE] capture-stop frames={stopped["frames"]} clients={_sseClientCount}");
                    await Respond(ctx, 200, stopped);
                    break;
                }
                case "/capture/status" when method == "GET":
                {
                    var st = await _adapter.ExecuteOnMainLoop(() => new JObject
                    {
                        ["recording"] = _adapter.Capture.IsRecording,
                        ["frames"] = _adapter.Capture.RecordedFrameCount
                    });
                    await Respond(ctx, 200, st);
                    break;
                }
                case "/navigate" when method == "POST":
                    await HandleNavigate(ctx);
                    break;
                case "/sso/intercept" when method == "POST":
                    // The delegate returns a placeholder true because ExecuteOnMainLoop is used
                    // here with a value-returning function.
                    await _adapter.ExecuteOnMainLoop(() => { _adapter.SetSSOIntercept(true); return true; });
                    await Respond(ctx, 200, new JObject { ["intercepting"] = true });
                    break;
                case "/sso/release" when method == "POST":
                    await _adapter.ExecuteOnMainLoop(() => { _adapter.SetSSOIntercept(false); return true; });
                    await Respond(ctx, 200, new JObject { ["intercepting"] = false });
                    break;
                default:
                    // No route matched.
                    await Respond(ctx, 404, new JObject
                    {
                        ["error"] = "not_found",
                        ["endpoints"] = new JArray("GET /state", "GET /view", "GET /actions",
                            "POST /action", "GET /stream", "POST /stream/authorize", "GET /health")
                    });
                    break;
            }
        }
        catch (Exception e)
        {
            // Logged, with the request it failed for.
            Log.WriteWarning($"{method} {path} threw: {e.Message}");
            // The exception message goes to the caller in the 500 body as well as to the log.
            await Respond(ctx, 500, new JObject { ["error"] = "internal", ["message"] = e.Message });
        }
        // By this point every handler has closed the response, but its StatusCode can still be
        // read for the log line.
        Log.WriteDebug($"<- {method} {path} {ctx.Response.StatusCode}");
    }

    // ---- Handlers ----

    private async Task HandleGetState(HttpListenerContext ctx)
    {
        // The serializer runs inside ExecuteOnMainLoop, so the tree is read on the main loop and
        // the handler only awaits the finished token. /view and /actions follow the same pattern.
        var tree = await _adapter.ExecuteOnMainLoop(() => _adapter.Serializer.SerializeTree());
        await Respond(ctx, 200, tree);
    }

    private async Task HandleGetView(HttpListenerContext ctx)
    {
        var view = await _adapter.ExecuteOnMainLoop(() => _adapter.Serializer.SerializeView());
        await Respond(ctx, 200, view);
    }

    private async Task HandleGetActions(HttpListenerContext ctx)
    {
        var actions = await _adapter.ExecuteOnMainLoop(() => _adapter.Serializer.SerializeActions());
        await Respond(ctx, 200, actions);
    }

    private async Task HandlePostAction(HttpListenerContext ctx)
    {
        // The whole body is read before parsing. An empty body fails JToken.Parse and becomes the
        // 400 below.
        using var reader = new StreamReader(ctx.Request.InputStream);
        var body = await reader.ReadToEndAsync();

        ActionRequest request;
        bool wantScreenshot = false;
        try
        {
            var json = JToken.Parse(body);
            // id wins over instanceId when both are given, type defaults to "click", and params
            // are flattened to strings by ParseParams. A body that is a JSON array throws on the
            // key lookup and also ends as a 400.
            request = new ActionRequest
            {
                WidgetPath = json["id"]?.ToString() ?? json["instanceId"]?.ToString(),
                ActionType = json["type"]?.ToString() ?? "click",
                Params = ParseParams(json["params"])
            };
            // Value<bool> throws on a non-boolean value such as "yes", and that also lands in the
            // 400 branch.
            wantScreenshot = json["screenshot"]?.Value<bool>() ?? false;
        }
        catch
        {
            await Respond(ctx, 400, new JObject { ["error"] = "bad_request", ["message"] = "Expected JSON with an 'id' (or 'instanceId') field" });
            return;
        }

        // ActionTargeting decides per action type whether an id is required. It only runs after
        // parsing has succeeded.
        if (ActionTargeting.IsMissingItsTarget(request))
        {
            await Respond(ctx, 400, new JObject { ["error"] = "bad_request", ["message"] = $"'id' (or 'instanceId') is required for {request.ActionType}" });
            return;
        }

        // The default dispatch budget. dropfiles raises it to 20, and
        // WebViewDispatchPolicy.DispatchTimeoutSeconds may then adjust it per type and params.
        var dispatchTimeoutSeconds = 5;

        // Dropped paths are validated here: a malformed list or a path that
        // does not exist on this machine is a 400.
        if (request.ActionType == "dropfiles")
        {
            // The lookup result is ignored. A missing "paths" key leaves rawPaths null, and
            // DropFilesPayload.TryParse decides whether that is an error.
            request.Params.TryGetValue("paths", out var rawPaths);
            if (!DropFilesPayload.TryParse(rawPaths, out var paths, out var paramError))
            {
                // The error code is derived from the enum name. MissingParam passes through
                // PascalToSnake as "missing_param".
                await Respond(ctx, 400, new JObject { ["error"] = PascalToSnake(ActionError.MissingParam.ToString()), ["message"] = paramError });
                return;
            }

            // Paths are checked on the machine running this server, because the drop happens
            // locally. Every missing path is listed in one message.
            var missing = DropFilesPayload.FindMissing(paths);
            if (missing.Length > 0)
            {
                await Respond(ctx, 400, new JObject
                {
                    ["error"] = PascalToSnake(ActionError.MissingParam.ToString()),
                    ["message"] = $"Path does not exist on the machine running Zalsabex: {string.Join(", ", missing)}"
                });
                return;
            }

            request.DropPaths = paths;
            dispatchTimeoutSeconds = 20;
        }

        // An owning WebView session is looked up only when the id names a page handle. For any
        // other id, pageOwner is null.
        WebViewAutomationSession pageOwner = WebViewDispatchPolicy.NamesAPageHandle(request.WidgetPath)
            ? WebViewAutomation.FindOwner(request.WidgetPath)
            : null;
        dispatchTimeoutSeconds = WebViewDispatchPolicy.DispatchTimeoutSeconds(request.ActionType, request.Params, dispatchTimeoutSeconds);
        // The session's own page waits are capped by this deadline.
        var askDeadline = DateTime.UtcNow.AddSeconds(dispatchTimeoutSeconds);

        ActionResult result;
        try
        {
            // A page handle is dispatched to the owning WebView session
            // asynchronously; every other dispatch goes through the main loop.
            var outcome = await WebViewDispatchPolicy.DispatchAsync(
                request.WidgetPath, request.ActionType, request.Params, askDeadline, pageOwner,
                WebViewAutomation.All,
                s => s.Knows(request.WidgetPath),
                async (s, deadline) =>
                {
                    // Adapts the webview session's ActAsync answer to AgentAnswer. The
                    // MayHaveHeldTarget flag is carried over unchanged.
                    var r = await s.ActAsync(request.WidgetPath, request.ActionType, request.Params, deadline);
                    return new AgentAnswer { Ok = r.Ok, Error = r.Error, MayHaveHeldTarget = r.MayHaveHeldTarget };
                },
                () =>
                {
                    // This is the path taken for native widgets. Flings and paced drags go through
                    // GestureDriver because they span several frames. Every other action is one
                    // Router.Dispatch on the main loop, bounded by the same timeout.
                    if (request.ActionType == "fling") return _gestures.Fling(request);
                    if (PacedDrag.IsPaced(request)) return _gestures.PacedDragAction(request);
                    return _adapter.ExecuteOnMainLoop(() => _adapter.Router.Dispatch(request), dispatchTimeoutSeconds);
                });
            // A webview timeout becomes a TimeoutException so it shares the 504 handling below
            // with timeouts thrown by the dispatch itself.
            if (outcome.TimedOut) throw new TimeoutException("the webview did not answer in time");
            result = outcome.Result;
        }
        catch (TimeoutException)
        {
            // The action is not cancelled on timeout, which is why the message warns that it may
            // still have taken effect.
            await Respond(ctx, 504, new JObject
            {
                ["error"] = "action_timeout",
                ["message"] = $"Action '{request.ActionType}' did not complete within {dispatchTimeoutSeconds}s. It may still have taken effect."
            });
            return;
        }
        if (result.Success)
        {
            // Let the main loop run two more frames before reading values back.
            await _adapter.ExecuteOnMainLoop(() => true);
            await _adapter.ExecuteOnMainLoop(() => true);

            // A drag's effect may settle a few frames after the release, so it
            // is re-observed before it is reported in the context.
            if (result.DragEffectProbe is { } dragProbe)
            {
                // The stopwatch's elapsed milliseconds, the 50 ms delay and the probe are passed
                // to ActionRouter.ReobserveDragEffect, which decides how long to poll. A failure
                // in that re-observation is logged and does not fail the request.
                var settleClock = Stopwatch.StartNew();
                var effect = await ActionRouter.ReobserveDragEffect(
                    () => _adapter.ExecuteOnMainLoop(dragProbe),
                    () => Task.Delay(50),
                    () => settleClock.ElapsedMilliseconds,
                    ex => Log.WriteException("action drag effect re-observation failed", ex));
                result.Context["effect"] = effect;
            }
        }

        // The body always has "success". "error" and "message" are added only on failure, with the
        // error code in snake_case.
        var responseBody = new JObject { ["success"] = result.Success };
        if (!result.Success)
        {
            responseBody["error"] = PascalToSnake(result.Error.ToString());
            responseBody["message"] = result.Message;
        }
        // Context is sent on every failure, even when empty, and on success only when it has
        // entries. A success with an empty context has no "context" key, while a failure with one
        // gives "context": {}. Each value is stringified.
        if (result.Context != null && (!result.Success || result.Context.Count > 0))
        {
            var ctxObj = new JObject();
            foreach (var kv in result.Context!)
                ctxObj[kv.Key] = new JValue(kv.Value?.ToString());
            responseBody["context"] = ctxObj;
        }

        if (result.Success && wantScreenshot)
        {
            // Capture on the next render frame after the action settles.
            var tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The completion source runs continuations asynchronously, so the rest of this handler
            // never runs inside the capture callback on the main loop.
            await _adapter.ExecuteOnMainLoop(() =>
            {
                _adapter.Capture.RequestScreenshot(bytes => tcs.TrySetResult(bytes));
                return true;
            });
            // After 5 seconds the registration faults the pending task with a TimeoutException. If
            // the bytes arrived first, TrySetException does nothing.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            using var registration = cts.Token.Register(() =>
                tcs.TrySetException(new TimeoutException("Screenshot callback did not fire within 5 seconds")));
            try
            {
                var bytes = await tcs.Task;
                responseBody["screenshot"] = Convert.ToBase64String(bytes);
            }
            catch (TimeoutException)
            {
                await Respond(ctx, 504, new JObject
                {
                    ["error"] = "screenshot_timeout",
                    ["message"] = "Screenshot callback did not fire within 5 seconds"
                });
                return;
            }
        }

        // A failed action answers with the status that ActionResult derives from its error. A
        // success is always 200.
        await Respond(ctx, result.Success ? 200 : result.HttpStatus, responseBody);
    }

    private async Task HandleStream(HttpListenerContext ctx)
    {
        var filter = ctx.Request.QueryString["filter"];

        // Incrementing before the check lets concurrent connects each see a distinct count. With
        // five open, the sixth reads 6, undoes its increment back to 5 and gets a 503.
        if (Interlocked.Increment(ref _sseClientCount) > MAX_SSE_CLIENTS)
        {
            Interlocked.Decrement(ref _sseClientCount);
            AddCorsHeaders(ctx.Response, ctx.Request.RemoteEndPoint?.Address);
            ctx.Response.StatusCode = 503;
            ctx.Response.Headers["Retry-After"] = "10";
            ctx.Response.Close();
            return;
        }

        // Headers are set before the first write, because writing to the output stream sends them.
        ctx.Response.ContentType = "text/event-stream";
        ctx.Response.Headers.Add("Cache-Control", "no-cache");
        ctx.Response.Headers.Add("Connection", "keep-alive");
        AddCorsHeaders(ctx.Response, ctx.Request.RemoteEndPoint?.Address);

        var client = new SseClient
        {
            Id = Guid.NewGuid(),
            Response = ctx.Response,
            Filter = filter,
            Cts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token)
        };
        // Active is set before the client is registered, so BroadcastChanges and EmitFrameEvent
        // can write to it as soon as they find it in the dictionary.
        Volatile.Write(ref client.Active, true);
        _sseClients[client.Id] = client;

        var remote = ctx.Request.RemoteEndPoint?.ToString() ?? "?";
        Log.WriteInfo($"[SSE] {client.Sid} connect filter={filter ?? "-"} remote={remote} clients={_sseClientCount}");

        // Send initial connected event
        await WriteSseEvent(client, "connected", new JObject
        {
            ["message"] = "SSE stream established",
            ["filter"] = filter
        });

        try
        {
            // This loop holds the request open and writes a heartbeat every 5 seconds. It ends
            // when a failed write clears Active and cancels Cts, or when Dispose cancels the
            // parent token.
            while (Volatile.Read(ref client.Active) && !client.Cts.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(5000, client.Cts.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                await WriteSseEvent(client, "heartbeat", new JObject
                {
                    ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                });
                Interlocked.Increment(ref client.HeartbeatCount);
            }
        }
        catch (Exception e)
        {
            client.DisconnectReason = $"loop exception: {e.GetType().Name}: {e.Message}";
        }
        finally
        {
            // Cleanup runs however the loop exits. A broadcast write still waiting on the disposed
            // WriteLock ends quietly, because WriteSseEvent catches ObjectDisposedException.
            Volatile.Write(ref client.Active, false);
            client.Cts.Dispose();
            client.WriteLock.Dispose();
            _sseClients.TryRemove(client.Id, out _);
            Interlocked.Decrement(ref _sseClientCount);
            var reason = client.DisconnectReason ?? "loop exited (client disconnect or server shutdown)";
            Log.WriteInfo($"[SSE] {client.Sid} disconnect reason={reason} frames={client.FrameCount} state={client.StateCount} heartbeats={client.HeartbeatCount}");
        }
    }

    /// <summary>
    /// Fans each change out to every active client. A client whose Filter is not a prefix of
    /// change.Path is skipped; for example, filter "/main" gets "/main/list/3" but not "/dialog". A
    /// null filter receives everything. Writes are not awaited, and each one waits on its client's
    /// WriteLock.
    /// </summary>
    public void BroadcastChanges(List<ChangeEvent> changes)
    {
        if (changes.Count == 0) return;
        // Read once per batch. A client's state log line is written at most once every 5000 ms of
        // this tick count.
        long now = Environment.TickCount64;
        foreach (var change in changes)
        {
            foreach (var (_, client) in _sseClients)
            {
                if (!Volatile.Read(ref client.Active)) continue;
                if (client.Filter != null && !change.Path.StartsWith(client.Filter))
                    continue;
                _ = WriteSseEvent(client, "data", change.ToJson());
                Interlocked.Increment(ref client.StateCount);
                if (now - client.LastStateLogTick > 5000)
                {
                    client.LastStateLogTick = now;
                    Log.WriteDebug($"[SSE] {client.Sid} state-sent total={client.StateCount} path={change.Path}");
                }
            }
        }
    }

    private async Task HandleHealth(HttpListenerContext ctx)
    {
        // The whole snapshot is taken in one main-loop call, so the window sizes, flags and auth
        // fields come from the same moment.
        var data = await _adapter.ExecuteOnMainLoop(() =>
        {
            var ws = _adapter.WindowSize;
            var rs = _adapter.RenderAreaSize;
            var obj = new JObject
            {
                ["status"] = "ok",
                ["apiVersion"] = ApiWireVersion,
                ["headless"] = HeadlessRender.Enabled,
                ["hidden"] = HiddenWindow.Enabled,
                ["nofocus"] = NoFocusWindow.Enabled,
                ["render_target"] = HeadlessRender.Enabled ? "offscreen" : "window",
                ["window_size_requested"] = WindowSizeArg.Pinned is { } pinned
                    ? $"{(int)Math.Round(pinned.Width)}x{(int)Math.Round(pinned.Height)}"
                    : null,
                ["connected"] = true,
                ["sse_clients"] = Volatile.Read(ref _sseClientCount),
                ["uptime_ms"] = (DateTimeOffset.UtcNow - _startTime).TotalMilliseconds,
                ["window"] = new JObject
                {
                    ["width"] = (int)Math.Round(ws.Width),
                    ["height"] = (int)Math.Round(ws.Height),
                    ["render_width"] = (int)Math.Round(rs.Width),
                    ["render_height"] = (int)Math.Round(rs.Height)
                }
            };
            // Launch geometry is added to the "window" object only when WindowLaunchGeometry has a
            // size.
            if (WindowLaunchGeometry.Size is { } ls)
            {
                var wnd = (JObject)obj["window"]!;
                wnd["launch_width"] = (int)Math.Round(ls.Width);
                wnd["launch_height"] = (int)Math.Round(ls.Height);
            }
            // Auth identity, when a provider is set.
            if (_adapter.AuthStatusProvider?.Invoke() is { } auth)
            {
                var authObj = new JObject();
                // Booleans stay JSON booleans, null stays null, and any other value is sent as its
                // ToString text.
                foreach (var kv in auth)
                    authObj[kv.Key] = kv.Value switch
                    {
                        bool b => b,
                        null => null,
                        var other => other.ToString()
                    };
                obj["auth"] = authObj;
            }
            return obj;
        });
        await Respond(ctx, 200, data);
    }

    private async Task HandleSchema(HttpListenerContext ctx)
    {
        // Error taxonomy: every ActionError as its wire code and its HTTP
        // status. No main-loop read.
        var errCodes = new JArray(Enum.GetNames<ActionError>().Select(n => (object)PascalToSnake(n)).ToArray());
        var errObj = new JObject();
        foreach (var name in Enum.GetNames<ActionError>())
        {
            var code = Enum.Parse<ActionError>(name);
            // A fresh ActionResult with only Error set yields the status that ActionResult maps
            // that error to, the same one /action uses when the action fails.
            errObj[PascalToSnake(name)] = new ActionResult { Error = code }.HttpStatus;
        }
        await Respond(ctx, 200, new JObject
        {
            ["version"] = "1.2",
            ["action_types"] = new JArray("click", "rightclick", "long_press", "hover", "unhover", "press", "release", "drag", "state", "input", "select", "keypress", "scroll", "wheel", "fling", "navigate", "dropfiles"),
            // duration_ms pacing on a drag, zero keeps the one frame jump.
            ["action_params"] = new JObject
            {
                ["drag"] = new JObject
                {
                    ["duration_ms"] = new JObject
                    {
                        ["type"] = "number",
                        ["min"] = 0,
                        ["max"] = PacedDrag.MaxDurationMs,
                        ["description"] = "0 or absent: the whole drag runs in one frame. Above 0: steps is ignored. The press, one move per rendered frame and the release are spread over this many ms, and the request answers after the release."
                    }
                }
            },
            ["action_notes"] = new JObject
            {
                ["hover"] = "Moves the pointer to the widget's center with no button. Hover succeeds when the target is Hovered or is Floated with a tooltip or enter action. Otherwise, it fails.",
                ["unhover"] = "Moves the pointer out of the window, which clears hover on every widget."
            },
            ["widget_states"] = new JArray("selected", "selected2", "marked", "checked", "hover", "pressed", "insensitive"),
            ["stream_events"] = new JArray("connected", "data", "frame", "heartbeat"),
            ["error_codes"] = errCodes,
            ["error_http_status"] = errObj,
        });
    }

    /// Converts a PascalCase name to its snake_case wire code.
    internal static string PascalToSnake(string s)
    {
        // An underscore goes before every uppercase letter except the first. "MissingParam"
        // becomes "missing_param", and each capital in a run gets its own underscore, so
        // "HTTPError" becomes "h_t_t_p_error". Null and empty are returned unchanged.
        if (string.IsNullOrEmpty(s)) return s;

        var sb = new StringBuilder(s.Length + 4);
        for (int i = 0; i < s.Length; i++)
        {
            if (i > 0 && char.IsUpper(s[i]))
                sb.Append('_');
            sb.Append(char.ToLowerInvariant(s[i]));
        }
        return sb.ToString();
    }

    private async Task HandleWindow(HttpListenerContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.InputStream);
        var body = await reader.ReadToEndAsync();

        float w, h;
        try
        {
            var json = JToken.Parse(body);
            // A missing field reads as 0 and is then refused by the check below. A non-numeric
            // value throws and becomes the 400 here.
            w = json["width"]?.Value<float>() ?? 0;
            h = json["height"]?.Value<float>() ?? 0;
        }
        catch
        {
            await Respond(ctx, 400, new JObject { ["error"] = "bad_request", ["message"] = "Expected JSON with 'width' and 'height'" });
            return;
        }
        // Sizes under 1 are refused, so 0.5 fails while 1.0 passes.
        if (w < 1 || h < 1)
        {
            await Respond(ctx, 400, new JObject { ["error"] = "bad_request", ["message"] = "'width' and 'height' must be positive" });
            return;
        }
        // The response reports the scene width, height and scale read back after SetWindowSize,
        // which may differ from the size requested.
        var data = await _adapter.ExecuteOnMainLoop(() =>
        {
            _adapter.SetWindowSize(w, h);
            return new JObject
            {
                ["width"] = _adapter.SceneWidth,
                ["height"] = _adapter.SceneHeight,
                ["scale"] = _adapter.SceneScale
            };
        });
        await Respond(ctx, 200, new JObject { ["scene"] = data });
    }

    private async Task HandleScreenshot(HttpListenerContext ctx)
    {
        // Queue the request on the main loop, then wait for the capture
        // callback.
        var tcs = new TaskCompletionSource<byte[]>();
        // The capture request is queued on the main loop. Its callback completes tcs from
        // whichever thread delivers the image.
        await _adapter.ExecuteOnMainLoop(() =>
        {
            _adapter.Capture.RequestScreenshot(bytes => tcs.TrySetResult(bytes));
            return true;
        });

        // A result that arrives after the 5-second wait is ignored, and the caller gets a 504.
        var timeout = Task.Delay(5000);
        var done = await Task.WhenAny(tcs.Task, timeout);
        if (done == timeout)
        {
            await Respond(ctx, 504, new JObject { ["error"] = "timeout" });
            return;
        }

        // An empty array is how the capture path reports failure, so it maps to 500 and stays
        // distinct from the 504 for a late answer.
        var scene = await tcs.Task;
        // A real, distinguishable failure, a 504 means "came back late".
        if (scene.Length == 0)
        {
            await Respond(ctx, 500, new JObject { ["error"] = "capture_failed", ["message"] = "the frame could not be captured or encoded, see the client log" });
            return;
        }

        // ?format=json returns the scene plus one image per webview surface,
        // each with its rect.
        if (string.Equals(ctx.Request.QueryString["format"], "json", StringComparison.OrdinalIgnoreCase))
        {
            await RespondScreenshotEnvelope(ctx, scene);
            return;
        }

        ctx.Response.ContentType = "image/png";
        AddCorsHeaders(ctx.Response, ctx.Request.RemoteEndPoint?.Address);
        // The raw PNG is written with an explicit length, and the response is closed directly
        // instead of going through Respond, which writes JSON.
        ctx.Response.ContentLength64 = scene.Length;
        await ctx.Response.OutputStream.WriteAsync(scene);
        ctx.Response.Close();
    }

    // Composite envelope: scene PNG + per-webview PNGs + rect metadata.
    // A webview that cannot be captured gets an error entry instead of data.
    private async Task RespondScreenshotEnvelope(HttpListenerContext ctx, byte[] sceneBytes)
    {
        // The surface list and the scene geometry are read in one main-loop call, so the rects and
        // the scale describe the same frame.
        var snap = await _adapter.ExecuteOnMainLoop(() => (
            list: _adapter.Serializer.CollectWebViewSurfaces(),
            width: _adapter.SceneWidth,
            height: _adapter.SceneHeight,
            scale: _adapter.SceneScale));

        var images = new JArray();
        // The scene image is always first, with its rect at the origin and the scene's own size.
        images.Add(new JObject
        {
            ["id"] = "scene",
            ["mime"] = "image/png",
            ["rect"] = Rect(0, 0, snap.width, snap.height),
            ["data"] = Convert.ToBase64String(sceneBytes),
        });

        foreach (var s in snap.list)
        {
            // Snapshot is requested on the main loop and resolves through its
            // callback. A surface that does not answer within 3s is reported
            // as capture_failed.
            var shot = new TaskCompletionSource<byte[]>();
            // Surfaces are captured one after another, each waiting up to 3 seconds, so three
            // stalled surfaces add about 9 seconds to the response.
            await _adapter.ExecuteOnMainLoop(() =>
            {
                // Snapshot can throw; a page that will not capture becomes a
                // null result, not a 500 that voids the whole envelope.
                try
                {
                    s.surface.Snapshot(png => shot.TrySetResult(png));
                }
                catch (Exception e)
                {
                    Log.WriteDebug("[api] webview snapshot threw: {0}", e.Message);
                    shot.TrySetResult(null);
                }
                return true;
            });
            byte[] bytes = null;
            // A snapshot that threw and one that did not answer within 3 seconds both leave bytes
            // null, and both are reported as capture_failed.
            if (await Task.WhenAny(shot.Task, Task.Delay(3000)) == shot.Task)
                bytes = await shot.Task;

            var item = new JObject
            {
                ["id"] = s.instanceId,
                ["automationId"] = s.automationId,
                ["mime"] = "image/png",
                ["rect"] = Rect(s.x, s.y, s.width, s.height),
            };
            if (bytes != null) item["data"] = Convert.ToBase64String(bytes);
            else item["error"] = "capture_failed";
            images.Add(item);
            bytes = null;
        }

        await Respond(ctx, 200, new JObject
        {
            ["scale"] = snap.scale,
            ["images"] = images,
        });
    }

    private static JObject Rect(float x, float y, float w, float h) => new JObject
    {
        ["x"] = x, ["y"] = y, ["width"] = w, ["height"] = h,
    };

    private async Task HandleNavigate(HttpListenerContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.InputStream);
        var body = await reader.ReadToEndAsync();

        try
        {
            // A body that is valid JSON but not an object makes json null, so it gets the "'url'
            // field is required" 400. Invalid JSON throws and ends in this handler's own 500.
            var json = JToken.Parse(body) as JObject;
            var url = json?["url"]?.ToString();
            if (string.IsNullOrEmpty(url))
            {
                await Respond(ctx, 400, new JObject { ["error"] = "bad_request", ["message"] = "'url' field is required" });
                return;
            }

            // A 404 here means HandleDeepLink reported the URL as not handled. The response still
            // echoes the URL back.
            var handled = await _adapter.ExecuteOnMainLoop(() => _adapter.HandleDeepLink(url));
            await Respond(ctx, handled ? 200 : 404, new JObject
            {
                ["handled"] = handled,
                ["url"] = url
            });
        }
        catch (Exception e)
        {
            await Respond(ctx, 500, new JObject { ["error"] = "internal", ["message"] = e.Message });
        }
    }

    private async Task HandleStreamAuthorize(HttpListenerContext ctx)
    {
        // The token is issued without a main-loop call. The caller then opens the returned
        // relative /stream URL with that token in t.
        var (token, expiresAt) = _adapter.Auth.IssueStreamToken();
        await Respond(ctx, 200, new JObject
        {
            ["url"] = "/stream?t=" + token,
            ["expires_at"] = expiresAt
        });
    }

    private static void AddCorsHeaders(HttpListenerResponse resp, IPAddress peer)
    {
        // LanAdmission picks the header set for this peer. Plain assignment overwrites any value
        // already set for the same header.
        foreach (var header in LanAdmission.CorsHeaders(peer))
            resp.Headers[header.Key] = header.Value;
    }

    /// <summary>
    /// Every JSON answer goes through here with indented formatting and CORS headers. Because it
    /// closes the response, each handler calls it once and then returns.
    /// </summary>
    private async Task Respond(HttpListenerContext ctx, int status, JToken body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        AddCorsHeaders(ctx.Response, ctx.Request.RemoteEndPoint?.Address);
        var data = Encoding.UTF8.GetBytes(body.ToString(JsonFormatting.Indented));
        await ctx.Response.OutputStream.WriteAsync(data);
        ctx.Response.Close();
    }

    /// <summary>
    /// Sends one frame event to every active client, with no filter applied. The JObject is built
    /// separately for each client, and the logged size is the length of the base64 text.
    /// </summary>
    public void EmitFrameEvent(long timestamp, string base64Jpeg, int width, int height)
    {
        long now = Environment.TickCount64;
        foreach (var (_, client) in _sseClients)
        {
            if (!Volatile.Read(ref client.Active)) continue;
            var data = new JObject
            {
                ["timestamp"] = timestamp,
                ["width"] = width,
                ["height"] = height,
                ["jpeg"] = base64Jpeg
            };
            _ = WriteSseEvent(client, "frame", data);
            Interlocked.Increment(ref client.FrameCount);
            if (now - client.LastFrameLogTick > 5000)
            {
                client.LastFrameLogTick = now;
                Log.WriteDebug($"[SSE] {client.Sid} frame-sent total={client.FrameCount} size={base64Jpeg.Length}b");
            }
        }
    }

    /// Writes one event under the client's write lock. A failed write drops
    /// the client: the browser's auto-reconnect is the recovery, a silent
    /// hole mid-stream is not.
    private async Task WriteSseEvent(SseClient client, string eventType, JToken data)
    {
        // One writer at a time, across every path out (per-connection
        // handler, frame/state broadcast, heartbeat). Interleaved writes
        // corrupt the event framing.
        try
        {
            // Waits on the client's own token, so a cancelled or disposed client returns without
            // writing anything.
            await client.WriteLock.WaitAsync(client.Cts?.Token ?? CancellationToken.None);
        }
        catch (OperationCanceledException) { return; }
        catch (ObjectDisposedException) { return; }
        try
        {
            var sb = new StringBuilder();
            sb.Append("event: ").Append(eventType).Append('\n');
            // The payload is serialized without formatting so the JSON stays on one data line. A
            // newline inside it would end the data field early. The blank line closes the event.
            sb.Append("data: ").Append(data.ToString(JsonFormatting.None)).Append("\n\n");
            var bytes = Encoding.UTF8.GetBytes(sb.ToString());

            await client.Response.OutputStream.WriteAsync(bytes);
            await client.Response.OutputStream.FlushAsync();
        }
        catch (Exception e)
        {
            var reason = $"write '{eventType}' failed: {e.GetType().Name}: {e.Message}";
            // The first failure reason is kept, and later failures do not overwrite it.
            client.DisconnectReason ??= reason;
            Log.WriteWarning($"[SSE] {client.Sid} drop {reason}");
            // Clearing Active stops the broadcasters from queuing more writes. Cancelling Cts
            // wakes HandleStream's delay loop, whose finally block unregisters the client.
            Volatile.Write(ref client.Active, false);
            try { client.Cts?.Cancel(); } catch { }
        }
        finally
        {
            // Release can run after HandleStream's cleanup has already disposed the lock, so that
            // case is ignored.
            try { client.WriteLock.Release(); } catch (ObjectDisposedException) { }
        }
    }

    // Writes an SSE comment line. The ": " prefix is the SSE comment syntax,
    // skipped by the EventSource parser.
    private async Task WriteSseComment(SseClient client, string comment)
    {
        try
        {
            await client.WriteLock.WaitAsync(client.Cts?.Token ?? CancellationToken.None);
        }
        catch (OperationCanceledException) { return; }
        catch (ObjectDisposedException) { return; }
        try
        {
            // Uses the same lock, cancellation and drop rules as WriteSseEvent. A comment "ping"
            // is written as ": ping" followed by a blank line.
            var bytes = Encoding.UTF8.GetBytes($": {comment}\n\n");
            await client.Response.OutputStream.WriteAsync(bytes);
            await client.Response.OutputStream.FlushAsync();
        }
        catch (Exception e)
        {
            var reason = $"write comment '{comment}' failed: {e.GetType().Name}: {e.Message}";
            client.DisconnectReason ??= reason;
            Log.WriteWarning($"[SSE] {client.Sid} drop {reason}");
            Volatile.Write(ref client.Active, false);
            try { client.Cts?.Cancel(); } catch { }
        }
        finally
        {
            try { client.WriteLock.Release(); } catch (ObjectDisposedException) { }
        }
    }

    private Dictionary<string, string> ParseParams(JToken? node)
    {
        // A node that is missing or is not an object gives an empty dictionary. Each value becomes
        // its ToString text, so {"x":5} gives "5", and a nested object gives its indented JSON
        // text.
        var result = new Dictionary<string, string>();
        if (node is JObject obj)
        {
            foreach (var prop in obj.Properties())
                result[prop.Name] = prop.Value?.ToString() ?? "";
        }
        return result;
    }

    public void Dispose()
    {
        // Cancelling first ends AcceptLoop and every stream loop through the linked tokens.
        // Clearing Active stops broadcasts before the dictionary is emptied.
        _cts.Cancel();
        foreach (var (_, client) in _sseClients)
            Volatile.Write(ref client.Active, false);
        _sseClients.Clear();
        Volatile.Write(ref _sseClientCount, 0);
        _listener.Stop();
        _listener.Close();
    }

    /// <summary>One /stream connection. One id in every log line about it.</summary>
    private class SseClient
    {
        /// <summary>
        /// These are public fields, so Interlocked and Volatile can take them by reference.
        /// </summary>
        public Guid Id;
        /// <summary>
        /// The first 8 hex characters of the Guid, used as the short id in every log line about
        /// this stream.
        /// </summary>
        public string Sid => Id.ToString("N")[..8];
        public HttpListenerResponse Response;
        public string? Filter;
        /// <summary>
        /// Read and written only through Volatile, because broadcasters, the heartbeat loop and
        /// failed writes all touch it from different threads.
        /// </summary>
        public bool Active;
        public CancellationTokenSource Cts;

        public long FrameCount;
        public long StateCount;
        public long HeartbeatCount;
        /// <summary>
        /// Compared against Environment.TickCount64 in milliseconds to limit the debug log to one
        /// line every 5 seconds per client.
        /// </summary>
        public long LastFrameLogTick;
        public long LastStateLogTick;

        public string? DisconnectReason;
        /// <summary>
        /// A count of one, so only one event or comment is being written to the response at a time.
        /// </summary>
        public SemaphoreSlim WriteLock = new(1, 1);
    }
}
