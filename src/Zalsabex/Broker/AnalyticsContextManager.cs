/*
 * Tracks analytics contexts: one core context, one app context per ApiClient, one desktop app
 * context per owner object, and one playback context per zone. Each context gets a GUID id, and a
 * context.opened or context.closed lifecycle event is sent through EventManager. Report adds the
 * active context ids to ordinary events. All mutable state is guarded by one lock. Each open
 * method emits its opened event outside the lock and then registers the context through
 * RegisterOpened, which closes the new context again if shutdown or a competing open won. One-shot
 * timers close app contexts after 30 minutes without a Report and playback contexts 5 minutes
 * after a stop. Initialize must run before Instance is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zalsabex.Analytics;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.ZalsabexApi;

namespace Zalsabex.Broker;

class AnalyticsContextManager
{
    /// <summary>
    /// Feature flag for the whole v2 pipeline. V2Enabled reads it on every access, so a flip takes
    /// effect at runtime without restarting.
    /// </summary>
    static readonly Bit _v2Enabled = Bits.Get("zalsabex.analytics.v2_enabled.prod");
    static bool V2Enabled => _v2Enabled.GetBool(default_value: true);
    /// <summary>
    /// 5 minutes = 300,000 ms. Used as the one-shot due time of the gap timer started in
    /// NotifyZoneStopped.
    /// </summary>
    static readonly int PlaybackGapMs = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
    /// <summary>
    /// 30 minutes = 1,800,000 ms. Used as the one-shot due time of the per-client timer restarted
    /// by each Report.
    /// </summary>
    static readonly int AppInactivityMs = (int)TimeSpan.FromMinutes(30).TotalMilliseconds;
    /// <summary>
    /// Used as both due time and period of the last-alive timer. That timer is created only once,
    /// with the first core context, so a later change does not affect an already running timer.
    /// </summary>
    internal static int LastAliveMs = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;

    /// <summary>
    /// Case-insensitive map from raw page names to referrer page types; keys not listed yield null.
    /// For example, "AlbumDetails" becomes "album_detail". Both "tagbrowser" and "genrebrowser" map
    /// to "library_genres".
    /// </summary>
    static readonly Dictionary<string, string> _pageTypeMap = new(StringComparer.OrdinalIgnoreCase)
    {
        ["home"] = "library_home",
        ["albumbrowser"] = "library_albums",
        ["artistbrowser"] = "library_artists",
        ["trackbrowser"] = "library_tracks",
        ["tagbrowser"] = "library_genres",
        ["composerbrowser"] = "library_composers",
        ["workbrowser"] = "library_works",
        ["genrebrowser"] = "library_genres",
        ["playlistbrowser"] = "library_playlists",
        ["folderbrowser"] = "folder_browser",
        ["folderbrowsertoplevel"] = "folder_browser",
        ["albumdetails"] = "album_detail",
        ["artistdetails"] = "artist_detail",
        ["workdetails"] = "work_detail",
        ["mixdetails"] = "mix_detail",
        ["historybrowser"] = "history",
        ["playlistdetails"] = "playlist_detail",
        ["editorialplaylistdetails"] = "playlist_detail",
        ["internetradiodetails"] = "radio_station_detail",
    };

    /// <summary>
    /// Case-insensitive map from raw page names to play sources. "nowplaying" and "queue" map
    /// explicitly to null. NormalizePlaySource then returns null for them rather than the "other"
    /// it returns for unlisted names, so WithClickAttribution adds no play_source.
    /// </summary>
    static readonly Dictionary<string, string> _playSourceMap = new(StringComparer.OrdinalIgnoreCase)
    {
        ["home"] = "library",
        ["albumbrowser"] = "library",
        ["artistbrowser"] = "library",
        ["trackbrowser"] = "library",
        ["tagbrowser"] = "library",
        ["composerbrowser"] = "library",
        ["workbrowser"] = "library",
        ["genrebrowser"] = "library",
        ["playlistbrowser"] = "library",
        ["workdetails"] = "library",
        ["tagdetails"] = "library",
        ["genreviewall"] = "library",
        ["albumdetails"] = "album_page",
        ["artistdetails"] = "artist_page",
        ["historybrowser"] = "history",
        ["folderbrowser"] = "folder",
        ["folderbrowsertoplevel"] = "folder",
        ["playlistdetails"] = "playlist",
        ["editorialplaylistdetails"] = "playlist",
        ["mixdetails"] = "mix",
        ["unifiedsearch"] = "search",
        ["search"] = "search",
        ["internetradiodetails"] = "internet_radio",
        ["internetradiobrowser"] = "internet_radio",
        ["internetradiolibrary"] = "internet_radio",
        ["internetradiocategorydetails"] = "internet_radio",
        ["ZalsabexAPI"] = "api",
        ["nowplaying"] = null,
        ["queue"] = null,
    };

    /// <summary>
    /// Case-insensitive map from raw UI elements to referrer element kinds; names not listed yield
    /// null. For example, "shuffle_play" becomes "play_button".
    /// </summary>
    static readonly Dictionary<string, string> _referrerElementMap = new(StringComparer.OrdinalIgnoreCase)
    {
        ["play_button"] = "play_button",
        ["play_now"] = "play_button",
        ["play_now_from_here"] = "play_button",
        ["shuffle_play"] = "play_button",
        ["add_next"] = "queue_add",
        ["add_next_from_here"] = "queue_add",
        ["add_to_queue"] = "queue_add",
        ["add_to_queue_from_here"] = "queue_add",
        ["platform_nowplaying"] = "navigation_button",
    };

    /// <summary>
    /// Accepted click play-source tokens: the distinct non-null values of _playSourceMap plus two
    /// extra tokens. Static fields initialize in textual order, so this line must stay after
    /// _playSourceMap. The set uses the default case-sensitive comparer, unlike the maps.
    /// </summary>
    static readonly HashSet<string> _clickPlaySourceTokens = new(_playSourceMap.Values.Where(v => v != null).Concat(new[] { "recommendation", "zalsabex_radio" }));

    /// <summary>
    /// Null until Initialize runs.
    /// </summary>
    public static AnalyticsContextManager Instance { get; private set; }

    /// <summary>
    /// Registers the bit request prefix and a change-logging handler, then replaces Instance with a
    /// fresh object whose context state is empty.
    /// </summary>
    public static void Initialize(string brokerId, string platform, string appVersion, string devicePlatform = null, string corePlatform = null, int? appBuild = null, string appChannel = null)
    {
        Bits.AddRequestPrefix("zalsabex.analytics.");
        Base.Log.WriteInfo($"[analytics] [debug] registered bits prefix 'zalsabex.analytics.'; v2Enabled IsSet={_v2Enabled.IsSet} value={V2Enabled}");
        _v2Enabled.Changed += (Bit bit) => {
            Base.Log.WriteInfo($"[analytics] [debug] v2Enabled bit changed: IsSet={bit.IsSet} value={V2Enabled}");
        };
        Instance = new AnalyticsContextManager(brokerId, platform, appVersion, devicePlatform, corePlatform, appBuild, appChannel);
    }

    // -------------------------------------------------------------------------
    // Context management
    // -------------------------------------------------------------------------

    readonly object _lock = new();
    /// <summary>
    /// Null before the first core open and after CloseCoreContext.
    /// </summary>
    string _coreContextId;
    /// <summary>
    /// Desktop app context ids keyed by an owner object compared with its default equality.
    /// GetActiveContextIds falls back to the sole entry when exactly one exists.
    /// </summary>
    readonly Dictionary<object, string> _desktopAppContextIds = new();
    /// <summary>
    /// Every context that was opened and not yet closed, of any kind, with the name and surface
    /// needed for its close event. TryClose removes from here, so only the first close of an id
    /// emits an event.
    /// </summary>
    readonly Dictionary<string, (string Name, AnalyticsSurface Surface)> _openContexts = new();
    /// <summary>
    /// One-shot page tag set by SetLibraryActionSource and cleared by ConsumeLibraryActionSource.
    /// </summary>
    string _libraryActionSource;
    readonly Dictionary<ApiClient, string> _appContextIds = new();
    /// <summary>
    /// Playback context per zone. It survives a stop until the gap timer expires or the zone is
    /// removed.
    /// </summary>
    readonly Dictionary<Sooid, string> _playbackContextIds = new();
    readonly Dictionary<Sooid, Timer> _playbackGapTimers = new();
    /// <summary>
    /// Per-zone attribution maps. ClearPlaybackAttribution and CloseCoreContext empty them.
    /// </summary>
    readonly Dictionary<Sooid, (string Page, string Element)> _playbackReferrers = new();
    readonly Dictionary<Sooid, string> _playSources = new();
    readonly Dictionary<Sooid, string> _clickPlaySources = new();
    /// <summary>
    /// One-shot zone marks. Consume methods remove them, and NotifyZonePlaying and
    /// NotifyZoneRemoved discard them.
    /// </summary>
    readonly HashSet<Sooid> _pendingUserStops = new();
    readonly HashSet<Sooid> _pendingZoneChanges = new();
    readonly Dictionary<ApiClient, Timer> _appInactivityTimers = new();
    /// <summary>
    /// Set by CloseCoreContext, and nothing here clears it. Once set, every open method returns or
    /// closes its new context immediately.
    /// </summary>
    bool _shuttingDown;
    string _brokerId;
    string _platform;
    string _appVersion;
    string _devicePlatform;
    string _corePlatform;
    int? _appBuild;
    string _appChannel;
    /// <summary>
    /// Periodic last-alive refresh, created with the first core context and disposed on shutdown.
    /// </summary>
    Timer _lastAliveTimer;

    AnalyticsContextManager(string brokerId, string platform, string appVersion, string devicePlatform, string corePlatform, int? appBuild, string appChannel)
    {
        _brokerId = brokerId;
        _platform = platform;
        _appVersion = appVersion;
        _devicePlatform = devicePlatform;
        _corePlatform = corePlatform;
        _appBuild = appBuild;
        _appChannel = appChannel;
    }

    static string NextId() => Guid.NewGuid().ToString();

    /// <summary>
    /// May be null; callers then leave user_id out.
    /// </summary>
    string BrokerUserId() => EventManager.Instance.ZalsabexAccountId;

    /// <summary>
    /// Returns context IDs that should be attached to events: the core context, the app
    /// context that owns the event's client, plus the playback context of the event's zone.
    /// </summary>
    /// <param name="desktopOwner">
    /// The platform-specific owner for desktop events. Other commands that pass
    /// only <paramref name="zoneId"/> keep the previous fallback behavior.
    /// </param>
    public List<string> GetActiveContextIds(ApiClient client = null, Sooid? zoneId = null, object desktopOwner = null)
    {
        // The core context is opened lazily, and outside the lock because OpenCoreContext takes
        // the lock and emits events itself. If two callers race, the second registration replaces
        // the first core id, which is then closed as "replaced".
        bool needCore;
        lock (_lock) needCore = _coreContextId == null && !_shuttingDown;
        if (needCore) OpenCoreContext();

        lock (_lock)
        {
            var ids = new List<string>();
            if (_coreContextId != null) ids.Add(_coreContextId);
            // Picks at most one app id, in priority order: the client's own context, then the
            // given desktop owner's, then the only desktop context when exactly one exists. A
            // non-null client without an app context adds none, because the later branches require
            // a null client.
            if (client != null && _appContextIds.TryGetValue(client, out var append))
                ids.Add(append);
            else if (client == null && desktopOwner != null && _desktopAppContextIds.TryGetValue(desktopOwner, out var desktopAppId))
                ids.Add(desktopAppId);
            else if (client == null && desktopOwner == null && _desktopAppContextIds.Count == 1)
                ids.Add(_desktopAppContextIds.Values.First());
            // With a zone, only that zone's playback id is added, if it exists. Without a zone,
            // the sole playback context is used only when exactly one exists; with two playing
            // zones, none is added.
            if (zoneId != null)
            {
                if (_playbackContextIds.TryGetValue(zoneId.Value, out var id)) ids.Add(id);
            }
            else if (_playbackContextIds.Count == 1)
            {
                ids.Add(_playbackContextIds.Values.First());
            }
            return ids;
        }
    }

    /// <summary>
    /// Restarts the 30-minute timer, but only for clients that already have an app context. Any
    /// previous timer is disposed first so only one is live per client.
    /// </summary>
    void _ResetAppInactivityTimer(ApiClient client)
    {
        if (client == null) return;
        string contextId;
        Timer self;
        lock (_lock)
        {
            if (!_appContextIds.TryGetValue(client, out contextId)) return;
            if (_appInactivityTimers.TryGetValue(client, out var old)) { old.Dispose(); _appInactivityTimers.Remove(client); }
            // The lambda below reads self, so C# requires the variable to be definitely assigned
            // before the lambda is created.
            self = null;
            self = new Timer(_ => _AppInactivityExpired(client, contextId, self), null, AppInactivityMs, System.Threading.Timeout.Infinite);
            _appInactivityTimers[client] = self;
        }
    }

    /// <summary>
    /// Runs on a timer thread. It does nothing if its own timer was replaced or disposed, or if the
    /// client's context id changed since scheduling, so a reopened context is never closed by a
    /// stale timer.
    /// </summary>
    void _AppInactivityExpired(ApiClient client, string expectedContextId, Timer self)
    {
        lock (_lock)
        {
            if (!_appInactivityTimers.TryGetValue(client, out var current) || current != self) return;
            current.Dispose();
            _appInactivityTimers.Remove(client);
            if (!_appContextIds.TryGetValue(client, out var liveId) || liveId != expectedContextId) return;
        }
        // Called after the lock is released; CloseAppContext takes the lock itself and then emits
        // the close event.
        CloseAppContext(client, reason: "inactivity");
        Base.Log.WriteInfo($"[analytics] app_context closed due to 30-min inactivity client={client}");
    }

    /// <summary>Sets analytics_version and context_ids, then routes through EventManager.Report.</summary>
    public bool Report(
        string type,
        IDictionary<string, PropertyValue> properties,
        AnalyticsSurface surface,
        ApiClient client = null,
        Sooid? zoneId = null)
    {
        // With the flag off, nothing is sent, no context is opened, and the caller gets false.
        if (!V2Enabled) return false;
        // First client activity outside a handshake: open an unattributed App context.
        if (client != null)
        {
            bool needOpen;
            // The check and the open are not atomic. If two reports race, both may open a context;
            // the later one then closes the earlier as "replaced".
            lock (_lock) needOpen = !_appContextIds.ContainsKey(client);
            if (needOpen) OpenAppContext(client, AnalyticsSurface.App);
        }
        // Every report for a client pushes its inactivity deadline 30 minutes out; a null client
        // is a no-op.
        _ResetAppInactivityTimer(client);
        Base.Log.WriteInfo($"[analytics] report type={type} surface={surface}");
        EventManager.Instance.Report(_BuildEvent(type, properties, surface, client, zoneId));
        return true;
    }

    Event _BuildEvent(string type, IDictionary<string, PropertyValue> properties, AnalyticsSurface surface, ApiClient client = null, Sooid? zoneId = null)
    {
        // Copies the caller's properties so their dictionary is not modified. The standard keys
        // set below overwrite caller values, except client_timestamp, which is only filled when it
        // is absent.
        var props = new Dictionary<string, PropertyValue>(properties ?? new Dictionary<string, PropertyValue>());
        props["analytics_version"] = 1;
        // May open the core context as a side effect.
        props["context_ids"] = GetActiveContextIds(client, zoneId);
        // Enum name lowercased; for example, Core becomes "core".
        props["surface"] = surface.ToString().ToLower();
        if (!props.ContainsKey("client_timestamp"))
            props["client_timestamp"] = DateTime.UtcNow;
        var userId = BrokerUserId();
        if (userId != null) props["user_id"] = userId;
        if (_brokerId != null) props["broker_id"] = _brokerId;
        if (_platform != null) props["platform"] = _platform;
        if (_appVersion != null) props["app_version"] = _appVersion;
        if (_devicePlatform != null) props["device_platform"] = _devicePlatform;
        if (_corePlatform != null) props["core_platform"] = _corePlatform;
        // Only positive builds are sent; null or 0 is omitted.
        if (_appBuild is > 0) props["app_build"] = _appBuild.Value;
        if (!String.IsNullOrEmpty(_appChannel)) props["app_channel"] = _appChannel;
        props["schema_version"] = 1;

        return new Event { Type = type, Properties = props };
    }

    /// <summary>
    /// Order: new id, early shutdown check, opened event, then registration under the lock. If
    /// shutdown starts between the check and registration, RegisterOpened emits the matching close.
    /// </summary>
    public void OpenCoreContext()
    {
        if (!V2Enabled) return;
        string oldId = null;
        var id = NextId();
        lock (_lock) { if (_shuttingDown) return; }
        EmitContextLifecycle("context.opened", id, "core_context", AnalyticsSurface.Core);
        if (!RegisterOpened(id, "core_context", AnalyticsSurface.Core, () =>
        {
            oldId = _coreContextId;
            _coreContextId = id;
            // Created only on the first core open; later replacements keep the existing timer.
            if (_lastAliveTimer == null)
                _lastAliveTimer = new Timer(_ => _TouchLastAlive(), null, LastAliveMs, LastAliveMs);
            return true;
        })) return;
        // Replacing a leaked core context would otherwise leave it open forever.
        if (oldId != null && TryClose(oldId, "replaced", DateTime.UtcNow))
            Base.Log.WriteInfo("[analytics] core_context replaced stale context id=" + oldId);
        Base.Log.WriteInfo("[analytics] core_context opened id=" + id);
    }

    /// <summary>
    /// Sets _shuttingDown first, so any open racing with this call fails in RegisterOpened. It
    /// disposes all timers, then snapshots and clears the id maps under the lock, and emits the
    /// closes after releasing it.
    /// </summary>
    public void CloseCoreContext()
    {
        List<string> deskIds, playIds, appIds;
        string closedContextId;
        lock (_lock)
        {
            _shuttingDown = true;
            foreach (var t in _appInactivityTimers.Values) t.Dispose();
            _appInactivityTimers.Clear();
            foreach (var t in _playbackGapTimers.Values) t.Dispose();
            _playbackGapTimers.Clear();
            _lastAliveTimer?.Dispose();
            _lastAliveTimer = null;

            deskIds = new List<string>(_desktopAppContextIds.Values);
            _desktopAppContextIds.Clear();
            playIds = new List<string>(_playbackContextIds.Values);
            _playbackContextIds.Clear();
            _playbackReferrers.Clear();
            _playSources.Clear();
            _clickPlaySources.Clear();
            appIds = new List<string>(_appContextIds.Values);
            _appContextIds.Clear();
            closedContextId = _coreContextId;
            _coreContextId = null;
        }
        // One timestamp shared by every close, so all contexts end at the same instant.
        var shutdownAt = DateTime.UtcNow;
        foreach (var id in deskIds) TryClose(id, "shutdown", shutdownAt);
        foreach (var id in playIds) TryClose(id, "shutdown", shutdownAt);
        foreach (var id in appIds) TryClose(id, "shutdown", shutdownAt);
        // The core context is closed last, after its app and playback children.
        if (closedContextId != null && TryClose(closedContextId, "shutdown", shutdownAt))
            Base.Log.WriteInfo("[analytics] core_context closed id=" + closedContextId);
    }

    /// <summary>
    /// Runs on a timer thread. Exceptions are caught and logged because an unhandled exception on a
    /// thread-pool thread would terminate the process.
    /// </summary>
    static void _TouchLastAlive()
    {
        try { EventManager.Instance?.TouchLastAlive(); }
        catch (Exception e) { Base.Log.WriteException("[analytics] refreshing last_alive failed", e); }
    }

    /// <summary>
    /// The link callback runs under the lock and may return false to refuse registration; only the
    /// playback open does that. On shutdown the result is "shutdown", on refusal "replaced", and
    /// otherwise the id is recorded in _openContexts. Any id not recorded is closed immediately,
    /// because its opened event has already been sent.
    /// </summary>
    bool RegisterOpened(string id, string name, AnalyticsSurface surface, Func<bool> link)
    {
        string closeReason = null;
        lock (_lock)
        {
            if (_shuttingDown) closeReason = "shutdown";
            else if (!link()) closeReason = "replaced";
            else _openContexts[id] = (name, surface);
        }
        if (closeReason == null) return true;
        // We lost a close race: the matching close may already have run. Close ourselves
        // so the pair stays complete (the analytics API tolerates a duplicate close).
        EmitContextLifecycle("context.closed", id, name, surface, forceEmit: true, endReason: closeReason, endedAt: DateTime.UtcNow);
        return false;
    }

    /// <summary>Closes and forgets an open context; does nothing if it already closed.</summary>
    public bool TryClose(string id, string reason, DateTime endedAt)
    {
        (string Name, AnalyticsSurface Surface) ctx;
        // Only the caller that removes the id emits, which makes repeated closes harmless.
        // forceEmit lets closes out even when the flag is off, and endedAt becomes the event
        // timestamp.
        lock (_lock) { if (!_openContexts.Remove(id, out ctx)) return false; }
        EmitContextLifecycle("context.closed", id, ctx.Name, ctx.Surface, forceEmit: true,
            endReason: reason, endedAt: endedAt);
        return true;
    }

    public void OpenAppContext(ApiClient client, AnalyticsSurface surface = AnalyticsSurface.App)
    {
        // A context opened here gets no inactivity timer until Report next runs for this client.
        if (!V2Enabled) return;
        string oldId = null;
        var id = NextId();
        lock (_lock) { if (_shuttingDown) return; }
        EmitContextLifecycle("context.opened", id, "app_context", surface);
        if (!RegisterOpened(id, "app_context", surface, () =>
        {
            // Captures any previous id under the lock; it is closed after registration as
            // "replaced".
            _appContextIds.TryGetValue(client, out oldId);
            _appContextIds[client] = id;
            return true;
        })) return;
        // On reconnect the client may still have its old app_context open.
        if (oldId != null && TryClose(oldId, "replaced", DateTime.UtcNow))
            Base.Log.WriteInfo($"[analytics] app_context replaced stale context id={oldId} client={client}");
        Base.Log.WriteInfo($"[analytics] app_context opened id={id} client={client}");
    }

    public void CloseAppContext(ApiClient client, string reason)
    {
        string closedId;
        lock (_lock)
        {
            // Does nothing for a client without an app context. Its inactivity timer is disposed
            // as well so it cannot fire later.
            if (!_appContextIds.TryGetValue(client, out closedId)) return;
            _appContextIds.Remove(client);
            if (_appInactivityTimers.TryGetValue(client, out var t)) { t.Dispose(); _appInactivityTimers.Remove(client); }
        }
        if (TryClose(closedId, reason, DateTime.UtcNow))
            Base.Log.WriteInfo($"[analytics] app_context closed id={closedId} client={client} reason={reason}");
    }

    /// <summary>
    /// Opens the platform-level desktop app context, keyed by an arbitrary socket-owner
    /// object — the other lifecycle methods here are keyed by ApiClient.
    /// </summary>
    public void OpenDesktopAppContext(object owner)
    {
        // Desktop contexts have no inactivity timer. They end only by replacement,
        // NotifyConnectionClosed, or CloseCoreContext.
        if (!V2Enabled) return;
        string oldId = null;
        var id = NextId();
        lock (_lock) { if (_shuttingDown) return; }
        EmitContextLifecycle("context.opened", id, "app_context", AnalyticsSurface.App);
        if (!RegisterOpened(id, "app_context", AnalyticsSurface.App, () =>
        {
            _desktopAppContextIds.TryGetValue(owner, out oldId);
            _desktopAppContextIds[owner] = id;
            return true;
        })) return;
        if (oldId != null && TryClose(oldId, "replaced", DateTime.UtcNow))
            Base.Log.WriteInfo("[analytics] desktop app_context replaced stale context id=" + oldId);
        Base.Log.WriteInfo("[analytics] desktop app_context opened id=" + id);
    }

    /// <summary>
    /// A desktop app's connection is gone. If that connection's platform app context
    /// is still open (unclean disconnect), close it.
    /// </summary>
    public void NotifyConnectionClosed(object owner)
    {
        // The whole body is guarded, so a failed close during disconnect is logged instead of
        // propagating.
        try
        {
            string id;
            lock (_lock) { if (!_desktopAppContextIds.Remove(owner, out id)) return; }
            if (TryClose(id, "disconnect", DateTime.UtcNow))
                Base.Log.WriteInfo("[analytics] desktop app_context closed id=" + id);
        }
        catch (Exception e) { Base.Log.WriteException("[analytics] closing the desktop app_context on disconnect failed", e); }
    }

    public void MarkUserStop(Sooid zoneId)
    {
        // Repeated marks collapse to one, because the set holds each zone once.
        lock (_lock) _pendingUserStops.Add(zoneId);
    }

    public bool ConsumeUserStop(Sooid zoneId)
    {
        // True only for the first call after a mark.
        lock (_lock) return _pendingUserStops.Remove(zoneId);
    }

    /// <summary>
    /// Marks that the zone's current playback is about to be interrupted at the
    /// user's request. ConsumeZoneChange reads and clears the mark.
    /// </summary>
    public void MarkZoneChange(Sooid zoneId)
    {
        lock (_lock) _pendingZoneChanges.Add(zoneId);
    }

    public bool ConsumeZoneChange(Sooid zoneId)
    {
        lock (_lock) return _pendingZoneChanges.Remove(zoneId);
    }

    /// <summary>Called when a zone transitions to "playing". Cancels any pending
    /// playback context inactivity-timeout and opens a new context if one doesn't
    /// already exist.</summary>
    public void NotifyZonePlaying(Sooid zoneId)
    {
        string id;
        lock (_lock)
        {
            // The gap timer is cancelled even when the flag is off or shutdown has begun, before
            // the early return.
            if (_playbackGapTimers.TryGetValue(zoneId, out var timer)) { timer.Dispose(); _playbackGapTimers.Remove(zoneId); }
            if (!V2Enabled || _shuttingDown) return;
            // Playback resumed, so earlier stop and zone-change marks no longer apply.
            _pendingUserStops.Remove(zoneId);
            _pendingZoneChanges.Remove(zoneId);
            // An existing context is reused. A stop followed by a restart within the 5-minute gap
            // stays in the same playback context.
            if (_playbackContextIds.ContainsKey(zoneId)) return;
            id = NextId();
        }
        EmitContextLifecycle("context.opened", id, "playback_context", AnalyticsSurface.Core);
        // Refuses if another thread registered a context for this zone between the two locks;
        // RegisterOpened then closes this id as "replaced".
        if (!RegisterOpened(id, "playback_context", AnalyticsSurface.Core, () =>
        {
            if (_playbackContextIds.ContainsKey(zoneId)) return false;
            _playbackContextIds[zoneId] = id;
            return true;
        })) return;
        Base.Log.WriteInfo($"[analytics] playback_context opened id={id} zone={zoneId}");
    }

    /// <summary>Tags subsequent browse fetches as library actions from a specific page.</summary>
    public void SetLibraryActionSource(string page)
    {
        if (!V2Enabled) return;
        // Ignored while the flag is off, so nothing is left pending.
        lock (_lock) _libraryActionSource = page;
    }

    /// <summary>Returns and clears the current library action source, or null if none pending.</summary>
    public string ConsumeLibraryActionSource()
    {
        lock (_lock)
        {
            var src = _libraryActionSource;
            _libraryActionSource = null;
            // The value is cleared even when the flag is off; null is returned in that case.
            return V2Enabled ? src : null;
        }
    }

    public static string NormalizePageType(string raw)
    {
        if (raw == null) return null;
        // Unlisted names yield null; for example, "queue" gives null.
        return _pageTypeMap.GetValueOrDefault(raw);
    }

    public static string NormalizePlaySource(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return null;
        // Null or empty gives null, unlisted names give "other", and "queue" gives the explicit
        // null. For example, "Search" gives "search".
        return _playSourceMap.TryGetValue(raw, out var v) ? v : "other";
    }

    public static string NormalizeReferrerElement(string raw)
    {
        if (raw == null) return null;
        // Unlisted elements yield null.
        return _referrerElementMap.GetValueOrDefault(raw);
    }

    /// <summary>
    /// Pure helper for button command payloads. TryAdd means payload-supplied
    /// attribution wins.
    /// </summary>
    public static Dictionary<string, string> WithClickAttribution(
        Dictionary<string, string> props,
        string clickSource,
        string clickElement,
        string clickPlaySource = null)
    {
        // Works on a copy of props; null props start empty. For example, props {play_source:"mix"}
        // with clickSource "albumdetails" and clickElement "play_now" keep "mix" and gain
        // referrer_page "album_detail" and referrer_element "play_button".
        Dictionary<string, string> attributed = props != null
            ? new Dictionary<string, string>(props)
            : new Dictionary<string, string>();
        void AddIfMapped(string key, string normalized)
        {
            if (normalized != null)
                attributed.TryAdd(key, normalized);
        }

        // An explicit clickPlaySource is used as given without normalization; otherwise the page
        // name is mapped.
        AddIfMapped("play_source", clickPlaySource ?? NormalizePlaySource(clickSource));
        AddIfMapped("referrer_page", NormalizePageType(clickSource));
        AddIfMapped("referrer_element", NormalizeReferrerElement(clickElement));
        return attributed;
    }

    /// <summary>Stores the page/element that launched playback in a zone.</summary>
    public void SetPlaybackReferrer(Sooid zoneId, string page, string element)
    {
        // Overwrites any earlier referrer for the zone.
        lock (_lock) _playbackReferrers[zoneId] = (page, element);
    }

    /// <summary>Returns the stored referrer for a zone without consuming it. Null fields if none.</summary>
    public (string Page, string Element) GetPlaybackReferrer(Sooid zoneId)
    {
        lock (_lock)
        {
            return _playbackReferrers.TryGetValue(zoneId, out var r) ? r : (null, null);
        }
    }

    public void SetPlaySource(Sooid zoneId, string playSource)
    {
        // Stored as given, including null.
        lock (_lock) _playSources[zoneId] = playSource;
    }

    internal static string NormalizeClickPlaySource(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return null;
        // Case-sensitive lookup: "folder" stays "folder", but "Folder" becomes "other".
        return _clickPlaySourceTokens.Contains(raw) ? raw : "other";
    }

    public void SetClickPlaySource(Sooid zoneId, string playSource)
    {
        var normalized = NormalizeClickPlaySource(playSource);
        lock (_lock)
        {
            // A null or empty source clears the zone's entry instead of storing null.
            if (normalized == null) _clickPlaySources.Remove(zoneId);
            else _clickPlaySources[zoneId] = normalized;
        }
    }

    /// <summary>
    /// Called from _PlaybackGapExpired and NotifyZoneRemoved while they already hold _lock; C#
    /// locks are reentrant, so the nested lock does not block.
    /// </summary>
    internal void ClearPlaybackAttribution(Sooid zoneId)
    {
        lock (_lock)
        {
            _playbackReferrers.Remove(zoneId);
            _playSources.Remove(zoneId);
            _clickPlaySources.Remove(zoneId);
        }
    }

    public string TakeClickPlaySource(Sooid zoneId)
    {
        // Consuming read: a second call returns null until the source is set again.
        lock (_lock) return _clickPlaySources.Remove(zoneId, out var v) ? v : null;
    }

    public string GetPlaySource(Sooid zoneId)
    {
        lock (_lock) return _playSources.TryGetValue(zoneId, out var v) ? v : null;
    }

    public string ResolvePlaySource(Sooid zoneId, Dictionary<string, string> itemProps)
    {
        // A non-null play_source on the item wins. Otherwise the zone's stored source is used,
        // which may itself be null.
        if (itemProps != null &&
            itemProps.TryGetValue("play_source", out var fromProps) &&
            fromProps != null)
            return fromProps;
        return GetPlaySource(zoneId);
    }

    /// <summary>
    /// Called when a zone stops playing. Schedules playback context closure after
    /// 5 minutes — but if the zone starts playing again before the timer fires,
    /// the context is preserved. Call NotifyZonePlaying when a zone transitions
    /// to "playing" to reset any pending timeout.
    /// </summary>
    public void NotifyZoneStopped(Sooid zoneId)
    {
        string contextId;
        lock (_lock)
        {
            // Zones without a playback context are ignored.
            if (!_playbackContextIds.ContainsKey(zoneId)) return;
            // An already pending timer is kept, so repeated stops do not extend the deadline. The
            // 5 minutes count from the first stop.
            if (_playbackGapTimers.ContainsKey(zoneId)) return;
            contextId = _playbackContextIds[zoneId];
            Timer self = null;
            self = new Timer(_ => _PlaybackGapExpired(zoneId, contextId, self), null, PlaybackGapMs, System.Threading.Timeout.Infinite);
            _playbackGapTimers[zoneId] = self;
        }
    }

    /// <summary>
    /// Runs on a timer thread. Identity and context-id checks make a replaced timer, or one for a
    /// context that has since changed, do nothing. Otherwise it drops the zone's context and
    /// attribution under the lock and closes the context as "inactivity".
    /// </summary>
    void _PlaybackGapExpired(Sooid zoneId, string expectedContextId, Timer self)
    {
        string idToClose;
        lock (_lock)
        {
            if (!_playbackGapTimers.TryGetValue(zoneId, out var current) || current != self) return;
            current.Dispose();
            _playbackGapTimers.Remove(zoneId);
            if (!_playbackContextIds.TryGetValue(zoneId, out idToClose) || idToClose != expectedContextId) return;
            _playbackContextIds.Remove(zoneId);
            ClearPlaybackAttribution(zoneId);
        }
        if (TryClose(idToClose, "inactivity", DateTime.UtcNow))
            Base.Log.WriteInfo($"[analytics] playback_context closed id={idToClose} zone={zoneId}");
    }

    /// <summary>
    /// Called when a zone is removed/disconnected from the broker. Immediately
    /// cancels any pending grace timer and closes the playback context with
    /// reason "disconnect", since the zone can no longer produce playback events.
    /// </summary>
    public void NotifyZoneRemoved(Sooid zoneId)
    {
        string closedId = null;
        lock (_lock)
        {
            // Everything for the zone is cleared even when it has no playback context; a close is
            // sent only if one existed.
            if (_playbackGapTimers.TryGetValue(zoneId, out var timer)) { timer.Dispose(); _playbackGapTimers.Remove(zoneId); }
            _playbackContextIds.TryGetValue(zoneId, out closedId);
            _playbackContextIds.Remove(zoneId);
            ClearPlaybackAttribution(zoneId);
            _pendingUserStops.Remove(zoneId);
            _pendingZoneChanges.Remove(zoneId);
        }
        if (closedId != null && TryClose(closedId, "disconnect", DateTime.UtcNow))
            Base.Log.WriteInfo($"[analytics] playback_context closed id={closedId} zone={zoneId} (zone removed)");
    }

    /// <summary>
    /// Reports a library.synced event; runs that ShouldReport rejects are dropped.
    /// </summary>
    public void ReportLibrarySynced(LibrarySyncSummary summary, LibrarySyncOutcome outcome, string librarySource,
        string streamingService = null, string syncType = null, string syncMode = null, long? durationMs = null)
    {
        // A null summary throws before the guarded block, so that exception reaches the caller.
        if (summary == null) throw new ArgumentNullException(nameof(summary));
        // Runs that ShouldReport rejects produce no event.
        if (!summary.ShouldReport()) return;
        try
        {
            // Report returns false without sending when the flag is off; exceptions from it are
            // logged as warnings and not rethrown.
            Report(
                "library.synced",
                new Dictionary<string, PropertyValue>
                {
                    { "library_source", new PropertyValue(librarySource) },
                    { "streaming_service", new PropertyValue(streamingService) },
                    { "added_count", new PropertyValue(summary.AddedCount) },
                    { "removed_count", new PropertyValue(summary.RemovedCount) },
                    { "sync_type", new PropertyValue(syncType) },
                    { "sync_mode", new PropertyValue(syncMode) },
                    { "duration_ms", new PropertyValue(PropertyValueType.INTEGER, durationMs) },
                    { "outcome", new PropertyValue(outcome.ToString().ToLowerInvariant()) }
                },
                AnalyticsSurface.Core);
        }
        catch (Exception e)
        {
            Base.Log.WriteWarning($"[analytics] failed to report library.synced: {e}");
        }
    }


    // Writes a context lifecycle event. Pass forceEmit:true for shutdown/disconnect events
    // that must reach the analytics API even when V2Enabled has flipped to false.
    void EmitContextLifecycle(
        string type,
        string contextId,
        string contextName,
        AnalyticsSurface surface,
        bool forceEmit = false,
        string endReason = null,
        DateTime? endedAt = null)
    {
        // Without forceEmit, events are dropped while the flag is off. Only close paths pass
        // forceEmit, so opens are suppressed but closes of already-open contexts still go out.
        if (!forceEmit && !V2Enabled) return;
        var surfaceName = surface.ToString().ToLower();
        var ev = BuildContextLifecycleEvent(type, contextId, contextName, surfaceName, endReason, endedAt);
        // Opened events go with their id, name and surface and closed events with their id to
        // dedicated EventManager methods; any other type falls back to plain Report.
        if (type == "context.opened")
            EventManager.Instance.ReportContextOpened(ev, contextId, contextName, surfaceName);
        else if (type == "context.closed")
            EventManager.Instance.ReportContextClosed(ev, contextId);
        else
            EventManager.Instance.Report(ev);
    }

    Event BuildContextLifecycleEvent(string type, string contextId, string contextName, string surfaceName, string endReason, DateTime? endedAt)
    {
        // Unlike _BuildEvent, this carries only lifecycle fields plus optional user_id and
        // end_reason, with no context_ids or broker/app metadata.
        var props = new Dictionary<string, PropertyValue>
        {
            { "analytics_version", 1 },
            { "context_id", contextId },
            { "context_name", contextName },
            { "surface", surfaceName },
        };
        var userId = BrokerUserId();
        if (userId != null) props["user_id"] = userId;
        if (endReason != null) props["end_reason"] = endReason;

        var ev = new Event { Type = type, Properties = props };
        // The event timestamp is set only when an end time is given, which is the case for closes.
        if (endedAt != null) ev.Timestamp = endedAt.Value;
        return ev;
    }

    /// <summary>
    /// Closes the contexts a previous process recorded and never closed.
    /// Call once at startup, before any new contexts open.
    /// </summary>
    public void RecoverLeftoverContexts()
    {
        try
        {
            // EventManager supplies each leftover context record, and this builds its close event,
            // stamped with the record's EndedAt and reason "recovered". The flag is not consulted
            // here.
            var recovered = EventManager.Instance.RecoverOpenContexts(c =>
                BuildContextLifecycleEvent("context.closed", c.Id, c.Name, c.Surface, endReason: "recovered", endedAt: c.EndedAt));
            // Only a positive count is logged.
            if (recovered > 0)
                Base.Log.WriteInfo($"[analytics] recovered {recovered} contexts left open by the previous run");
        }
        catch (Exception e)
        {
            // A failed recovery is logged and does not stop startup.
            Base.Log.WriteException("[analytics] recovering open contexts failed", e);
        }
    }
}
