using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuameRio.WebView.Automation;

/// <summary>
/// One agent per document. There is no HTTP port in this design -- the agent talks to the
/// host through the platform's native channel.
/// </summary>
public sealed class WebViewAutomationSession
{
    internal const int MaxAgentMessageChars = 12582912;   // 12 MB, json included
    internal const int MaxJsonDepth = 128;
    internal const int MaxFramesPerSession = 64;
    int _warnedFrameCap, _warnedPubCollision, _warnedTopClaim;
    int _warnedRefreshRefused, _warnedOversize, _warnedUnparseable, _warnedSendOnly, _warnedForeignReply;
    bool _disposed;

    /// <summary>
    /// Counts refreshes whose continuation has finished, success or failure.
    /// </summary>
    long _refreshCompletions;
    internal long RefreshCompletions => Interlocked.Read(ref _refreshCompletions);

    static void WarnOnce(ref int said, string format, params object[] args)
    {
        // CAS, not volatile + increment: two threads could both read 0 and emit the line twice.
        if (System.Threading.Interlocked.CompareExchange(ref said, 1, 0) != 0) return;
        Log.WriteWarning(format, args);
    }

    /// <summary>True if another live frame already claims this public id.</summary>
    bool PubIdClaimedByAnother(string id, string pub)
    {
        foreach (var kv in _frames)
        {
            if (kv.Key == id) continue;
            if (kv.Value.PubId == pub) return true;
        }
        return false;
    }

    readonly object _lock = new();
    readonly IWebViewAutomationSurface _surface;
    readonly Dictionary<string, AutomationFrame> _frames = new();
    readonly Dictionary<string, (string frameId, TaskCompletionSource<AutomationReply> tcs)> _pending = new();
    int _refreshSeq;
    int _placementSeq;

    public WebViewAutomationSession(IWebViewAutomationSurface surface)
    {
        _surface = surface;
        _surface.EnableAutomation(WebViewAutomationAgent.Js, OnAgentMessage, ForgetFrame);
    }

    public void Dispose()
    {
        List<TaskCompletionSource<AutomationReply>> orphans;
        lock (_lock)
        {
            // Set under the same lock as the clear, so a concurrent hello or request after this
            // point sees the session stopped.
            _disposed = true;
            _frames.Clear();
            orphans = new List<TaskCompletionSource<AutomationReply>>(_pending.Count);
            foreach (var (_, tcs) in _pending.Values) orphans.Add(tcs);
            _pending.Clear();
        }
        // Answered outside the lock so waiting callers resume without it held.
        AnswerAsTimedOut(orphans);
        try
        {
            _surface.DisableAutomation();
        }
        catch (Exception ex)
        {
            // Rare in the field, but a session's death must not be invisible.
            Log.WriteWarning("[automation] could not disable transport: {0}", ex.Message);
        }
    }

    // JSON arrives from the cross-origin page, so it is parsed with no TypeNameHandling.
    //
    // MaxDepth defaults to 64 and would throw on a perfectly legal page payload.
    //
    // A bad message is dropped, not fatal.
    static JObject ParseAgentMessage(string json)
    {
        using var sr = new StringReader(json);
        // Dates stay strings, so page text that looks like a date is not converted.
        using var reader = new JsonTextReader(sr) { MaxDepth = MaxJsonDepth, DateParseHandling = DateParseHandling.None };
        var obj = JObject.Load(reader);

        // A complete object followed by any further token is rejected, so a message carrying two
        // concatenated objects is dropped whole.
        if (reader.Read() && reader.TokenType != JsonToken.None)
            throw new JsonReaderException("trailing content after the agent message");
        return obj;
    }

    void OnAgentMessage(object frameToken, string json, bool isMainFrame)
    {
        if (json == null) return;
        // Cheap reject before the parse. 12 MB covers one 20,000-node tree with the largest
        // page-controlled text fields, and the agent caps those fields at source too.
        if (json.Length > MaxAgentMessageChars)
        {
            WarnOnce(ref _warnedOversize, "[automation] dropped a {0}-char agent message (cap {1})",
                     json.Length, MaxAgentMessageChars);
            return;
        }

        JObject m;
        try
        {
            m = ParseAgentMessage(json);
        }
        catch (Exception ex)
        {
            WarnOnce(ref _warnedUnparseable, "[automation] unparseable agent message: {0}",
                     WebViewConsoleBridge.OneLine(ex.Message, 200));
            return;
        }

        switch (Shape.Str(m["t"]))
        {
            case "hello":
                OnHello(frameToken, m, isMainFrame);
                break;
            case "dirty":
                OnDirty(Shape.Str(m["key"]));
                break;
            case "reply":
                OnReply(m);
                break;
            case "log":
                OnPageLog(m);
                break;
        }
    }

    /// <summary>
    /// A cross-origin frame's script errors are the highest-value thing this agent reports, because
    /// a host cannot attach a delegate to a frame it never loaded. The level gate is applied here so
    /// a chatty page cannot spam a release log.
    /// </summary>
    void OnPageLog(JObject m)
    {
        var level = Shape.Str(m["level"]);
        if (!WebViewConsoleBridge.ShouldForward(
                level, WebViewConsoleBridge.Enabled, WebViewConsoleBridge.Verbose)) return;

        var line = WebViewConsoleBridge.Format(level, Shape.Str(m["url"]), Shape.Str(m["msg"]));
        switch (level?.ToLowerInvariant())
        {
            case "error": Log.WriteError(line); break;
            case "warn": Log.WriteWarning(line); break;
            default: Log.WriteInfo(line); break;
        }
    }

    void OnHello(object token, JObject m, bool isMainFrame)
    {
        List<TaskCompletionSource<AutomationReply>> orphans = null;
        List<TaskCompletionSource<AutomationReply>> belated = null;
        var key = Shape.Str(m["key"]);
        if (string.IsNullOrEmpty(key)) return;
        var frame = Shape.Str(m["frame"]);
        var top = Shape.Bool(m["top"]) == true;

        // isTop is page-supplied, so it counts only when the transport says main frame too.
        var isTopFrame = top && isMainFrame;

        List<string> replacedByTop = null;
        List<(string removed, string owner)> evicted = null;
        AutomationFrame f;
        bool isNew;
        bool noInbound = false;
        try
        {
          lock (_lock)
          {
            if (_disposed) return;

            if (top && !isMainFrame)
                WarnOnce(ref _warnedTopClaim, "[automation] refused a top-frame claim from a subframe transport");

            // A new top document replaces every other frame, before the cap is checked.
            if (isTopFrame && !_frames.ContainsKey(key))
            {
                var stale = new List<string>();
                foreach (var kv in _frames) if (kv.Key != key) stale.Add(kv.Key);
                // Pending requests to the removed frames are taken before removal and answered as
                // timed out after the lock is released.
                belated = TakePendingFor(stale);
                foreach (var id in stale)
                {
                    (replacedByTop ??= new()).Add(_frames[id].PubId);
                    _frames.Remove(id);
                }
            }

            if (!_frames.TryGetValue(key, out f))
            {
                // The cap applies only to new frames; a known frame may always re-announce.
                if (_frames.Count >= MaxFramesPerSession)
                {
                    WarnOnce(ref _warnedFrameCap, "[automation] refused a hello: this surface already holds {0} frames",
                             _frames.Count);
                    return;
                }
                f = new AutomationFrame { Id = key, Placement = ++_placementSeq };
                _frames[key] = f;
                isNew = true;
            }
            else
            {
                isNew = false;
            }

            f.Token = token;           // re-point at the current navigation

            // Public id precedence: the id the page sends, then the one kept from an earlier
            // hello, then the frame key.
            var pub = frame ?? f.PubId ?? key;
            if (PubIdClaimedByAnother(key, pub))
            {
                WarnOnce(ref _warnedPubCollision, "[automation] refused a public frame id already claimed: {0}",
                         WebViewConsoleBridge.OneLine(pub, 80));
                // Fallback ids are built from this frame's placement, e.g. placement 7 gives p7,
                // then p7.1, p7.2 until one is free.
                var collisionBase = "p" + f.Placement.ToString(System.Globalization.CultureInfo.InvariantCulture);
                pub = collisionBase;
                int suffix = 1;
                while (PubIdClaimedByAnother(key, pub))
                    pub = collisionBase + "." + suffix++.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            f.PubId = pub;
            f.Url = Shape.Str(m["url"]);
            f.IsTop = isTopFrame;
            // Closed roots are recorded by a patch only the page's own world sees, so an agent in
            // an isolated world can claim nothing.
            f.DetectsClosedShadow = _surface.AgentSharesPageWorld
                && Shape.Bool(m["closedShadow"]) == true;

            // A frame whose inbound hook did not install can post but cannot be asked.
            if (Shape.Bool(m["inbound"]) == false) f.SendOnly = true;
            noInbound = f.SendOnly;

            f.ParentFrameId = Shape.Str(m["parent"]);

            // The owner is adopted once; a later hello cannot move the frame.
            var owner = Shape.Str(m["owner"]);
            // OwnerInstanceId is written only while null, here or from a tree, so the first owner
            // seen is kept.
            if (f.OwnerInstanceId == null) f.OwnerInstanceId = owner;
            EvictOthersInOwner(f, out orphans, ref evicted);
          }

            Log.WriteDebug("[automation] frame {0} announced ({1})",
                WebViewConsoleBridge.OneLine(f.PubId, 80), WebViewConsoleBridge.OneLine(f.Url, 200));

            if (isNew && noInbound) WarnOnce(ref _warnedSendOnly,
                "[automation] frame {0} can post but cannot be reached; its host inbound hook did not install",
                WebViewConsoleBridge.OneLine(f.PubId, 80));

            // Refresh is called outside the lock because it takes the lock itself and sends a
            // request.
            if (isNew || f.Tree == null) Refresh(f);
        }
        finally
        {
            // In finally so requests taken under the lock are still answered even when the method
            // returns early or throws.
            AnswerAsTimedOut(belated);
            AnswerAsTimedOut(orphans);
            if (replacedByTop != null)
                foreach (var removed in replacedByTop)
                    Log.WriteDebug("[automation] frame {0} evicted: the top document was replaced",
                        WebViewConsoleBridge.OneLine(removed, 80));
            LogEvictedOwners(evicted);
        }
    }

    /// <summary>
    /// The host says which document just died; its frames and their pending requests go with it.
    /// </summary>
    void ForgetFrame(object frameToken)
    {
        if (frameToken == null) return;
        List<TaskCompletionSource<AutomationReply>> orphans;
        lock (_lock)
        {
            var gone = new List<string>();
            foreach (var kv in _frames)
                if (kv.Value.Token == frameToken) gone.Add(kv.Key);
            // A token no frame carries is ignored, so a repeated or unknown death notice changes
            // nothing.
            if (gone.Count == 0) return;
            orphans = TakePendingFor(gone);
            foreach (var id in gone) _frames.Remove(id);
        }

        AnswerAsTimedOut(orphans);
    }

    /// <summary>Caller holds _lock.</summary>
    List<TaskCompletionSource<AutomationReply>> TakePendingFor(IEnumerable<string> gone)
    {
        var orphans = new List<TaskCompletionSource<AutomationReply>>();
        var goneSet = new HashSet<string>(gone);
        var doomed = new List<string>();
        foreach (var kv in _pending)
            if (goneSet.Contains(kv.Value.frameId)) doomed.Add(kv.Key);
        foreach (var id in doomed)
        {
            orphans.Add(_pending[id].tcs);
            _pending.Remove(id);
        }
        return orphans;
    }

    static void AnswerAsTimedOut(List<TaskCompletionSource<AutomationReply>> orphans)
    {
        if (orphans == null) return;
        foreach (var tcs in orphans)
            tcs.TrySetResult(new AutomationReply { Ok = false, Error = "timeout" });
    }

    // Called outside the lock.
    static void LogEvictedOwners(List<(string removed, string owner)> evicted)
    {
        if (evicted == null) return;

        foreach (var (removed, owner) in evicted)
            Log.WriteDebug("[automation] frame {0} evicted: replaced in owner {1}",
                WebViewConsoleBridge.OneLine(removed, 80),
                WebViewConsoleBridge.OneLine(owner, 80));
    }

    /// <summary>
    /// Caller holds _lock. One owner element holds one document, so of the frames that claim the
    /// same owner only the most recently placed stays.
    /// </summary>
    void EvictOthersInOwner(AutomationFrame f, out List<TaskCompletionSource<AutomationReply>> orphans,
                            ref List<(string removed, string owner)> evicted)
    {
        orphans = null;
        if (f.OwnerInstanceId == null) return;

        var doomed = new List<string>();
        bool firstWrite = false;

        foreach (var kv in _frames)
        {
            if (kv.Key == f.Id) continue;
            if (kv.Value.OwnerInstanceId != f.OwnerInstanceId) continue;

            // Placement only grows, so a lower number means an earlier announcement from the same
            // owner.
            if (kv.Value.Placement < f.Placement) doomed.Add(kv.Key);
            else firstWrite = true;
        }
        // If any other frame in this owner was placed later, this frame is the stale one: it alone
        // is evicted and the newer frames stay, so a late hello from an old document cannot push
        // out its replacement.
        if (firstWrite) { doomed.Clear(); doomed.Add(f.Id); }
        orphans = TakePendingFor(doomed);
        foreach (var id in doomed)
        {
            (evicted ??= new()).Add((_frames[id].PubId, f.OwnerInstanceId));
            _frames.Remove(id);
        }
    }

    /// <summary>Called under the lock when a tree arrives, to adopt placement if we lacked it.</summary>
    void AdoptPlacementFromTree(AutomationFrame f, JObject tree, out List<TaskCompletionSource<AutomationReply>> orphans,
                                ref List<(string removed, string owner)> evicted)
    {
        orphans = null;
        // Placement from a hello wins; a tree supplies owner and parent only when no hello gave an
        // owner.
        if (f.OwnerInstanceId != null) return;               // never replaces a placement already known

        var owner = Shape.Str(tree["owner"]);
        if (owner == null) return;

        f.OwnerInstanceId = owner;
        if (f.ParentFrameId == null) f.ParentFrameId = Shape.Str(tree["parent"]);
        EvictOthersInOwner(f, out orphans, ref evicted);
    }

    void OnDirty(string frameId)
    {
        if (string.IsNullOrEmpty(frameId)) return;
        AutomationFrame f;
        lock (_lock) _frames.TryGetValue(frameId, out f);
        if (f != null) Refresh(f);
    }

    /// <summary>
    /// A reply is honoured only from the frame it was asked of. Requests are addressed per frame,
    /// so a foreign reply is a page error or tampering, never a legitimate sibling answering.
    /// </summary>
    void OnReply(JObject m)
    {
        var id = Shape.Str(m["id"]);
        if (string.IsNullOrEmpty(id)) return;

        TaskCompletionSource<AutomationReply> tcs;
        lock (_lock)
        {
            if (!_pending.TryGetValue(id, out var ask)) return;
            // key is the sender's own frame id; a reply must come from the frame the request was
            // addressed to.
            if (ask.frameId != Shape.Str(m["key"]))
            {
                WarnOnce(ref _warnedForeignReply, "[automation] discarded a reply for a request another frame was asked");
                return;
            }
            tcs = ask.tcs;
            _pending.Remove(id);
        }

        var ok = Shape.Bool(m["ok"]);
        tcs.TrySetResult(new AutomationReply
        {
            Ok = ok == true,
            Error = ok == true ? null : Shape.Str(m["error"]),
            Data = m["data"],
        });
    }

    public Task<AutomationReply> RequestAsync(string frameId, JObject req, int timeoutMs = 5000)
    {
        AutomationFrame f;
        lock (_lock)
        {
            if (_disposed) return Task.FromResult(new AutomationReply { Ok = false, Error = "automation_stopped" });
            _frames.TryGetValue(frameId, out f);
        }
        if (f == null) return Task.FromResult(new AutomationReply { Ok = false, Error = "no_such_frame" });

        var id = Guid.NewGuid().ToString("N");
        // Continuations run asynchronously, so completing this task from the timer or a reply
        // never runs caller code on that thread.
        var tcs = new TaskCompletionSource<AutomationReply>(TaskCreationOptions.RunContinuationsAsynchronously);
        object token;
        // The lock is taken twice because the frame may be replaced or the session disposed
        // between the lookup and registering the pending request.
        lock (_lock)
        {
            if (_disposed) return Task.FromResult(new AutomationReply { Ok = false, Error = "automation_stopped" });
            // Re-checked, so a frame replaced under the same id since the first look is not sent to.
            if (!_frames.TryGetValue(f.Id, out var current) || !ReferenceEquals(current, f))
                return Task.FromResult(new AutomationReply { Ok = false, Error = "no_such_frame" });
            // Registered before sending, so a reply that arrives before SendToFrame returns still
            // finds its request.
            _pending[id] = (f.Id, tcs);
            token = f.Token;
        }

        req["t"] = "req";
        req["id"] = id;

        try
        {
            _surface.SendToFrame(token, JsonConvert.SerializeObject(req));
        }
        catch (Exception ex)
        {
            // A failed send leaves no pending entry and starts no timer, so nothing can later
            // answer this id.
            lock (_lock) _pending.Remove(id);
            return Task.FromResult(new AutomationReply { Ok = false, Error = "send_failed:" + ex.Message });
        }

        var timer = new System.Threading.Timer(_ =>
        {
            TaskCompletionSource<AutomationReply> orphan = null;
            lock (_lock)
            {
                // Removing under the lock means either the reply or the timer takes the entry,
                // never both.
                if (_pending.TryGetValue(id, out var pend)) { orphan = pend.tcs; _pending.Remove(id); }
            }
            orphan?.TrySetResult(new AutomationReply { Ok = false, Error = "timeout" });
        }, null, timeoutMs, System.Threading.Timeout.Infinite);

        // The timer is disposed on any completion, including a reply, eviction or dispose, so no
        // timer outlives its request.
        tcs.Task.ContinueWith(_ => timer.Dispose(), TaskScheduler.Default);
        return tcs.Task;
    }

    /// <summary>
    /// Coalesces to one refresh per frame. The agent sends dirty once per animation frame, and a
    /// tree is 20,000 nodes of page JSON.
    /// </summary>
    void Refresh(AutomationFrame f)
    {
        int mine;
        lock (_lock)
        {
            // A send-only frame keeps a null tree and shows in snapshots by url alone.
            if (f.SendOnly) return;                   // never asked from here, so a reply would be unmatchable
            // A refresh already in flight absorbs this one; its continuation runs exactly one more
            // refresh if any dirty arrived meanwhile, so a burst of dirties costs at most two tree
            // requests.
            if (f.RefreshId != 0) { f.RefreshAgain = true; return; }
            mine = ++_refreshSeq;
            f.RefreshId = mine;
            f.RefreshAgain = false;
        }

        RequestAsync(f.Id, new JObject { ["op"] = "tree" }).ContinueWith(t =>
        {
            bool again = false;
            string refusedFor = null, reason = null;
            List<TaskCompletionSource<AutomationReply>> orphans = null;
            List<(string removed, string owner)> evicted = null;
            lock (_lock)
            {
                // Only the refresh that is still current stores its result.
                if (f.RefreshId == mine)
                {
                    f.RefreshId = 0;
                    again = f.RefreshAgain;
                    f.RefreshAgain = false;

                    // A frame forgotten or replaced since the request keeps no tree from it.
                    if (t.Status == TaskStatus.RanToCompletion
                        && _frames.TryGetValue(f.Id, out var live) && ReferenceEquals(live, f))
                    {
                        var r = t.Result;
                        if (r != null && r.Ok && r.Data is JObject tree)
                        {
                            f.Tree = tree;
                            AdoptPlacementFromTree(f, tree, out orphans, ref evicted);
                        }
                        else
                        {
                            // Keep the last good tree.
                            refusedFor = f.PubId;
                            reason = r != null ? (r.Error ?? "not ok") : "no reply";
                        }
                    }
                }
            }

            try
            {
                // Outside the lock: never complete a continuation while it is held.
                AnswerAsTimedOut(orphans);
                LogEvictedOwners(evicted);

                if (refusedFor != null) WarnOnce(ref _warnedRefreshRefused,
                    "[automation] refresh refused for frame {0}, its tree is unchanged: {1}",
                    WebViewConsoleBridge.OneLine(refusedFor, 80), WebViewConsoleBridge.OneLine(reason, 200));
            }
            finally
            {
                // Counted in finally so a throwing log call still marks the refresh as finished.
                Interlocked.Increment(ref _refreshCompletions);
            }

            // Runs after the lock is released and the completion is counted, so the follow-up
            // refresh starts with RefreshId already zero.
            if (again) Refresh(f);
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Trees for the tree endpoint, each with its placement, its parent's placement, its owner,
    /// and its flags.
    /// </summary>
    public List<(JObject tree, string placement, string parent, string owner, bool isTop, bool detectsClosedShadow, bool sendOnly)> SnapshotTrees()
    {
        // Read under one lock, so frames and their parent links come from the same moment.
        var result = new List<(JObject, string, string, string, bool, bool, bool)>();
        lock (_lock)
        {
            // A public id claimed twice names no parent.
            var placementByPub = new Dictionary<string, int?>();
            foreach (var f in _frames.Values)
            {
                if (f.PubId == null) continue;
                // A second frame with the same public id sets the entry to null, and a null entry
                // is treated as no parent below.
                placementByPub[f.PubId] = placementByPub.ContainsKey(f.PubId) ? null : f.Placement;
            }

            foreach (var f in _frames.Values)
            {
                // A send-only frame will never send a tree, so it appears with its url alone.
                var tree = f.Tree;
                if (tree == null)
                {
                    // A frame still waiting for its first tree is left out rather than shown
                    // empty.
                    if (!f.SendOnly) continue;
                    tree = new JObject { ["url"] = f.Url };
                }

                string parent = null;
                if (f.ParentFrameId != null && placementByPub.TryGetValue(f.ParentFrameId, out var p) && p.HasValue)
                    parent = p.Value.ToString(CultureInfo.InvariantCulture);

                result.Add((tree, f.Placement.ToString(CultureInfo.InvariantCulture), parent,
                            f.OwnerInstanceId, f.IsTop, f.DetectsClosedShadow, f.SendOnly));
            }
        }
        return result;
    }

    /// <summary>
    /// True if any frame's last tree holds the element.
    /// </summary>
    public bool Knows(string automationId)
    {
        if (string.IsNullOrEmpty(automationId)) return false;
        lock (_lock)
            foreach (var f in _frames.Values)
                if (f.Tree != null && FindIn(f.Tree["nodes"] as JArray, automationId)) return true;
        return false;
    }

    /// <summary>
    /// Bounds the recursive search through a page-supplied tree.
    /// </summary>
    internal const int MaxNodeDepth = 68;

    static bool FindIn(JArray nodes, string id, int depth = 0)
    {
        // Depth 0 is the top node list, so at most MaxNodeDepth + 1 levels are searched and deeper
        // nodes count as absent.
        if (nodes == null || depth > MaxNodeDepth) return false;
        foreach (var t in nodes)
        {
            if (!(t is JObject o)) continue;
            // A node matches on any of its three id fields, so a target may be named by automation
            // id, element id or instance id.
            if (Shape.Str(o["automationId"]) == id || Shape.Str(o["id"]) == id || Shape.Str(o["instanceId"]) == id) return true;
            if (FindIn(o["children"] as JArray, id, depth + 1)) return true;
        }
        return false;
    }

    public async Task<AutomationReply> ActAsync(string target, string action, Dictionary<string, string> parms,
                                                DateTime? deadline = null)
    {
        List<string> ids;
        // Send-only frames cannot be reached, so they are never asked.
        var sendOnly = new HashSet<string>();

        // Frames whose last tree holds the target are tried first.
        lock (_lock)
        {
            var likely = new List<string>();
            var rest = new List<string>();
            foreach (var kv in _frames)
            {
                if (kv.Value.SendOnly) { sendOnly.Add(kv.Key); }
                (kv.Value.Tree != null && FindIn(kv.Value.Tree["nodes"] as JArray, target)
                    ? likely : rest).Add(kv.Key);
            }
            likely.AddRange(rest);
            ids = likely;
        }

        if (ids.Count == 0) return new AutomationReply { Ok = false, Error = "no_frames" };

        // Per-frame budget by action class (see WebViewRequestBudget).
        var perFrameMs = WebViewRequestBudget.PerFrameTimeoutMs(action, parms);
        var gestureMs = WebViewRequestBudget.GestureDurationMs(action, parms);

        AutomationReply lastError = null;
        AutomationReply bestSilence = null;
        int bestSilenceRank = 0;
        // Send-only frames sit in ids but are skipped below, so they are subtracted up front.
        int askable = ids.Count - sendOnly.Count;
        for (int i = 0; i < ids.Count; i++)
        {
            var fid = ids[i];
            if (sendOnly.Contains(fid)) continue;

            var budgetMs = perFrameMs;
            if (deadline.HasValue)
            {
                // The caller's deadline caps what this frame may take.
                var remainingMs = (int)(deadline.Value - DateTime.UtcNow).TotalMilliseconds;
                // askable counts the frames still to be asked including this one, so the remaining
                // time is shared among them.
                budgetMs = WebViewRequestBudget.FrameBudgetMs(perFrameMs, remainingMs, askable, gestureMs);
                if (budgetMs <= 0)
                    return bestSilence ?? lastError ?? new AutomationReply { Ok = false, Error = "not_found" };
            }
            // Decremented only after a budget was granted, so skipped send-only frames never
            // shrink the share of the others.
            askable--;

            var req = new JObject { ["op"] = "act", ["target"] = target, ["action"] = action };
            if (parms != null && parms.Count > 0) req["params"] = JObject.FromObject(parms);

            var heldTarget = MayHold(fid, target);
            var r = await RequestAsync(fid, req, budgetMs).ConfigureAwait(false);

            if (r.Ok) return r;
            // A timed-out act may still run in a frame that could hold the target, so asking
            // another frame could act twice.
            if (WebViewRequestBudget.IsTimeout(r.Ok, r.Error))
            {
                // Checked both before and after the wait: the tree may have changed during the
                // request, and either view holding the target is enough to stop rather than risk a
                // second act elsewhere.
                if (heldTarget || MayHold(fid, target)) return Held(r, true);
            }
            lastError = r;
            if (WebViewRequestBudget.SilenceRank(r.Ok, r.Error) > 0)
            {
                if (WebViewRequestBudget.TryRememberSilence(ref bestSilenceRank, r.Ok, r.Error))
                    bestSilence = r;
            }
            else if (r.Error != null && r.Error != "not_found")
                return r;
        }
        // A silence reply outranks an ordinary error, which outranks the plain not_found default
        // when no frame answered at all.
        return bestSilence ?? lastError ?? new AutomationReply { Ok = false, Error = "not_found" };
    }

    /// <summary>
    /// True if the frame is still known and has either sent no tree yet or its tree holds the target.
    /// </summary>
    bool MayHold(string fid, string target)
    {
        lock (_lock)
            return _frames.TryGetValue(fid, out var f)
                && (f.Tree == null || FindIn(f.Tree["nodes"] as JArray, target));
    }

    /// <summary>
    /// A copy of the reply that says whether the act may still have run in a frame holding the target.
    /// </summary>
    static AutomationReply Held(AutomationReply r, bool mayHaveHeldTarget) => new()
    {
        Ok = r.Ok, Error = r.Error, Data = r.Data,
        MayHaveHeldTarget = mayHaveHeldTarget,
    };
}
