/*
 * Hosts a native web view over this widget's laid-out area, padding excluded. Layout attaches a
 * WebViewInstance, either a shared one from the engine's singleton pool or one the widget creates
 * and owns, then loads or reopens it and starts watching for higher dialogs. Each update polls the
 * instance's connection for failure, readiness and content height, applies URL changes, and runs
 * failure handling in a fixed order. Connection events only post a redraw request, so the update
 * loop is what reads connection state. When a higher dialog covers the widget, it captures a PNG
 * still, loads it, and suspends the native view once the still has been laid out; uncovering
 * resumes the view. `_snapGen` drops any snapshot still in flight when the instance is released,
 * discarded or forgotten.
 */
using System;
using System.Drawing;
using System.Threading;
using Base;
using Zendazo;

namespace QuameRio.WebView;

/// <summary>
/// The constructor passes the same name as its base widget type name.
/// </summary>
[ZendazoObject("nativewebview")]
public class NativeWebViewWidget : Widget
{
    /// <summary>
    /// Resolved lazily in OnLayout from the engine window; if the window is not a factory, layout
    /// never attaches a surface.
    /// </summary>
    private IWebViewSurfaceFactory? _surfaceFactory;
    private WebViewInstance?        _instance;
    /// <summary>
    /// When true, this widget closes the instance on release; when false, the instance belongs to
    /// the engine's singleton pool and is only detached or handed back to the pool to discard.
    /// </summary>
    private bool                    _ownsInstance;
    /// <summary>
    /// Set after a successful attach in OnLayout and cleared by hide, forget and dispose; most
    /// failure and overlay logic does nothing while it is false.
    /// </summary>
    private bool                    _shown;
    /// <summary>
    /// Limits the contention warning to once; reset when the URL actually changes or an attach
    /// succeeds.
    /// </summary>
    private bool                    _warnedSingletonContention;
    /// <summary>
    /// A URL set while not shown, consumed by the next layout; its presence marks that show as a
    /// first show, which forces a full load instead of a reopen.
    /// </summary>
    private string?                 _pendingUrl;
    private string?                 _currentUrl;

    /// <summary>
    /// `_autoSuspended` means a higher dialog covers the widget; `_nativeSuspended` means the
    /// native view really is suspended; `_detachAfterPresent` with `_snapDrawn` counts layout
    /// passes until the still is on screen.
    /// </summary>
    private bool   _overlayTrackingArmed;
    private bool   _autoSuspended;
    private bool   _nativeSuspended;
    private bool   _detachAfterPresent;
    private int    _snapDrawn;
    /// <summary>
    /// The content rectangle and z from the last layout, after padding, reused for attach, resume
    /// and snapshot sizing.
    /// </summary>
    private float  _lx, _ly, _lw, _lh;
    private int    _lz;
    /// <summary>
    /// Timer id of the pending handshake wake; 0 means none is scheduled.
    /// </summary>
    private int    _handshakeWake;

    private readonly WebViewLayerOcclusion<Widget> _occlusion = new();

    private WebViewConnection? ActiveConnection => _instance?.Connection;

    internal IWebViewSurface? AutomationSurface => _instance?.Surface;

    private RectangleF SurfaceBounds => new RectangleF(_lx, _ly, _lw, _lh);

    private StringZendazoProperty _urlProp;
    private ReferenceObjectZendazoProperty<object> _dataProp;
    private StringZendazoProperty _policyProp;

    [ZendazoProperty("url", Required = true, Type = typeof(string))]
    public object Url { set => _urlProp.Set(this, value); }

    [ZendazoProperty("data", Type = typeof(object))]
    public object Data { set => _dataProp.Set(this, value); }

    /// <summary>
    /// The cache is cleared before each read, so every instance that AttachSurfaceInstance creates
    /// gets the data value as it stands at that moment.
    /// </summary>
    private object? _launchContext  { get { _dataProp.ClearCache(); return _dataProp.Value; } }

    [ZendazoProperty("policy", Type = typeof(string))]
    public object Policy { set => _policyProp.Set(this, value); }

    // A surface is EPHEMERAL by default: closed each time its host becomes
    // not-really-visible, so it is rebuilt — and re-checked against the
    // registry entry — the next time the user opens it. `persistent` keeps
    // the view alive across hide/show. Only an explicitly-set persistent
    // policy keeps a surface when it is hidden, so an absent or unrecognized
    // policy value defaults to ephemeral.

    private bool _warnedPolicy;
    /// <summary>
    /// Matching is case-insensitive: "Persistent" gives Persistent; an unset or empty value gives
    /// Ephemeral; "keep" logs one warning for the widget's lifetime and gives Ephemeral.
    /// </summary>
    private WebViewPolicy PolicyValue
    {
        get
        {
            string? v = _policyProp.IsSet ? _policyProp.Value : null;
            if (string.IsNullOrEmpty(v)) return WebViewPolicy.Ephemeral;
            if (string.Equals(v, "persistent", StringComparison.OrdinalIgnoreCase)) return WebViewPolicy.Persistent;
            if (string.Equals(v, "ephemeral",  StringComparison.OrdinalIgnoreCase)) return WebViewPolicy.Ephemeral;
            if (!_warnedPolicy) { _warnedPolicy = true; Log.WriteWarning("[WebView] surface '{0}': unrecognized policy '{1}' — expected 'persistent' or 'ephemeral'; falling back to ephemeral (the surface will NOT survive close)", RawName, v); }
            return WebViewPolicy.Ephemeral;
        }
    }
    private bool IsPersistent => PolicyValue == WebViewPolicy.Persistent;

    public string? property_current_url => _currentUrl;
    public bool    property_is_ready    => _shown;

    // The snapshot image while the surface is suspended — the overlay-occlusion flow
    // draws a still of the last frame rather than blanking the area while a higher
    // layer (a dialog, ...) is on screen.
    private ImageSpec? _snapSpec;
    private DynamicImage? _snapImage;
    private object? _snapLoad;
    public object? property_snapshot_image => _snapSpec;
    public bool property_snapshot_active => _autoSuspended;

    /// <summary>
    /// Bumped by each capture and by every release, discard or forget; a snapshot callback compares
    /// the value it captured and drops itself if the value has moved.
    /// </summary>
    private int _snapGen;

    /// <summary>
    /// Last failure state reported through _NotifyChanged, kept so a change is signalled once
    /// rather than on every update.
    /// </summary>
    private bool _failureShown;
    /// <summary>
    /// True while the native view is suspended only so the failure can be drawn in its place.
    /// </summary>
    private bool _failureDetached;
    /// <summary>
    /// These hold failure objects compared by reference, so the error action and the stranded
    /// dismissal each run once per failure object and re-arm when the failure clears.
    /// </summary>
    private WebViewBridgeFailure? _firedFailure;
    private WebViewBridgeFailure? _dismissedFailure;
    public string property_error_text { get { return ActiveConnection?.Failure?.Display ?? ""; } }

    /// <summary>
    /// True exactly when <see cref="property_error_text"/> is non-empty.
    /// </summary>
    public bool property_error_active
    {
        get { return ActiveConnection?.Failure is not null; }
    }

    // Whether the embedded page has finished booting and handshaken.
    private bool _contentReadyShown;
    public bool property_content_ready => ActiveConnection?.PageLive ?? false;

    /// <summary>
    /// Starts at -1 so the first update notifies even when the reported height is 0.
    /// </summary>
    private int _contentHeightShown = -1;
    /// <summary>
    /// CONTENT HEIGHT, CSS PIXELS — the height of THIS CONNECTION'S page's content.
    /// 0 means "not yet reported".
    /// </summary>
    public double property_content_height => ActiveConnection?.ContentHeightCss ?? 0;

    /// <summary>
    /// Edge-triggered: detaches when the connection's failure is fatal to the surface and the page
    /// is not showing it itself, and undoes that when the failure clears. It does nothing unless
    /// the widget is shown with an instance.
    /// </summary>
    private void UpdateFailureDetach()
    {
        if (_instance is null || !_shown)
            return;

        bool want = ActiveConnection is { Failure.IsSurfaceFatal: true } c && !c.FailureShownInPage;

        if (want == _failureDetached)
            return;

        _failureDetached = want;
        if (want)
        {
            Log.WriteDebug("[WebView] '{0}' failed -> detaching the native view so the failure can be drawn", RawName);
            _instance.Suspend(this);
            return;
        }

        // While a dialog still holds the view suspended, resuming is left to UpdateOverlaySuspend,
        // which checks `_failureDetached` in turn.
        if (!_nativeSuspended)
            _instance.Resume(this, SurfaceBounds, _lz);
    }

    /// <summary>The failure action. It receives a webviewerroreventargs by the same
    /// convention a button's click does.</summary>
    [ZendazoProperty("error")]
    public Zendazo.IAction? ErrorAction { get; set; }

    /// <summary>
    /// Runs the error action with an "args" scope value, once per surface-fatal failure object; a
    /// cleared failure resets the record so a later failure fires again.
    /// </summary>
    private void RunErrorActionIfNeeded()
    {
        var failure = ActiveConnection?.Failure;
        if (failure is null) { _firedFailure = null; return; }
        if (ReferenceEquals(failure, _firedFailure))
            return;
        // Only a failure that is fatal to the native view. A recoverable one keeps
        // its native view and does not fire the action.
        if (!failure.IsSurfaceFatal)
            return;

        _firedFailure = failure;
        var action = ErrorAction;
        if (action is not null)
        {
            var scope = action.CreateScope();
            scope.Set("args", new webviewerroreventargs(this, failure));
            scope.Run();
        }
    }

    /// <summary>
    /// Asks the connection to dismiss a surface stranded by its failure, once per failure object.
    /// The record is reset when the failure clears, even while the widget is hidden.
    /// </summary>
    private void DismissIfStrandedByFailure()
    {
        var c = ActiveConnection;
        var failure = c?.Failure;
        if (failure is null)
        {
            _dismissedFailure = null;
            return;
        }
        if (!_shown || _instance is null)
            return;
        if (ReferenceEquals(failure, _dismissedFailure))
            return;
        if (!c!.StrandedByFailure)
            return;

        _dismissedFailure = failure;
        c.DismissStrandedSurface();
        return;
    }

    protected override void OnVisibilityChanged()
    {
        base.OnVisibilityChanged();
        if (!ReallyVisible && _shown)
        {
            Log.WriteDebug("[WebView] OnVisibilityChanged not-visible -> hide (policy={0})", PolicyValue);
            HideByPolicy();
        }
    }

    /// <summary>
    /// Three outcomes. A surface-fatal failure discards the instance, or the pool entry for a
    /// shared one, so the next open rebuilds it. An owned ephemeral instance is closed without a
    /// suspend notice. A shared or persistent one is told it is hidden and then only detached.
    /// </summary>
    private void HideByPolicy()
    {
        if (!_shown)
            return;
        // Dismissed while showing a failure with actions pending. Closing the view
        // now — rather than leaving it hidden in a state nothing drives any more —
        // lets the NEXT open rebuild it whole.
        if (ActiveConnection?.Failure?.IsSurfaceFatal == true)
        {
            Log.WriteInfo("[WebView] '{0}' is being hidden in a failed state -> discarding it so the next open reloads", RawName);
            DisarmOverlayTracking();
            DiscardSurfaceInstance("failed");
            _shown = false;
            _firedFailure = null;
            return;
        }
        if (!_ownsInstance || IsPersistent)
            ActiveConnection?.NotifySuspend("hidden");
        DisarmOverlayTracking();
        if (_ownsInstance && !IsPersistent)
            ReleaseSurfaceInstance("dismissed");
        else
            _instance?.Detach(this);
        _shown = false;
    }

    [ZendazoConstructor]
    public NativeWebViewWidget(Engine engine, LoadContext loadcontext)
        : base(engine, loadcontext, "nativewebview")
    {
        EnsureSelfNode();
        Sensitive   = true;
    }

    /// <summary>
    /// Natural size is 1280x720 plus padding, resolved against the measure constraints.
    /// </summary>
    protected override void OnMeasure(Mezz mw, Mezz mh, RectangleF clip)
    {
        var pad = GetPadding();
        SetMeasureSize(Mezz.Resolve(1280f + pad.TotalWidth, mw, Engine), Mezz.Resolve(720f + pad.TotalHeight, mh, Engine));
    }

    /// <summary>
    /// Records the padded rectangle, then either brings the surface up on its first layout after
    /// being hidden or just moves it. A failed attach returns with `_shown` still false, so the
    /// next layout tries again.
    /// </summary>
    protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
    {
        base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

        var pad = GetPadding();
        _lx = x + pad.Left;
        _ly = y + pad.Top;
        _lw = w - pad.TotalWidth;
        _lh = h - pad.TotalHeight;
        _lz = z;

        // Runs on every layout and before the factory and size checks, so a pending deferred
        // detach still completes when the area has collapsed.
        AdvanceDeferredDetach(_lw > 0 && _lh > 0);
        if (_surfaceFactory is null)
            _surfaceFactory = _engine.Window as IWebViewSurfaceFactory;
        if (_surfaceFactory is null || _lw <= 0 || _lh <= 0)
            return;

        // Must come before the `_shown` test, because it clears `_shown` when the instance was
        // closed elsewhere.
        ForgetClosedInstance();
        if (!_shown)
        {
            bool isFirst = _pendingUrl is not null;
            // Falls back to the url property and then to about:blank.
            _currentUrl = _pendingUrl ?? _urlProp.Value ?? "about:blank";
            _pendingUrl = null;
            if (_instance is not null)
            {
                // A kept instance built for a different registry entry cannot serve this URL, so
                // it is released and a new one attached.
                var id = WebViewRegistry.Lookup(_currentUrl);
                if (!ReferenceEquals(_instance.Entry, id))
                {
                    ReleaseSurfaceInstance("url-changed");
                    if (!AttachSurfaceInstance())
                        return;
                }
                else
                {
                    // Read before TryAttach and passed to ReopenInstance, which reloads instead of
                    // resuming when it is true.
                    bool stale = _instance.DeploymentChanged;
                    if (!_instance.TryAttach(this, SurfaceBounds, _lz))
                        return;
                    WatchConnection(ActiveConnection);
                    if (isFirst)
                        LoadInstance(_currentUrl);
                    else
                        ReopenInstance(stale);
                }
            }
            else if (!AttachSurfaceInstance())
                return;
            _shown = true;
            ArmOverlayTracking();
        }
        else
        {
            // Already shown: only bounds and z are updated.
            _instance?.Change(this, SurfaceBounds, _lz);
        }
        UpdateFailureDetach();
    }

    /// <summary>
    /// After a still is loaded, the cover flow sets the flag with `_snapDrawn` at 0. The first
    /// layout with a visible area takes it to 1 and asks for another layout; the second takes it to
    /// 2 and suspends. With an empty area it suspends at once.
    /// </summary>
    private void AdvanceDeferredDetach(bool canPresentSnapshot)
    {
        if (!_detachAfterPresent)
            return;
        if (canPresentSnapshot && ++_snapDrawn < 2)
        {
            RequestLayout();
            return;
        }
        _detachAfterPresent = false;
        ActiveConnection?.NotifySuspend("modal");
        _instance?.Suspend(this);
        _nativeSuspended = true;
    }

    /// <summary>
    /// Compares the connection's failure, readiness and height with the values last reported and
    /// notifies on each change. A height change also requests layout, so measure and placement can
    /// follow the new value.
    /// </summary>
    protected override void _Update()
    {
        base._Update();
        ForgetClosedInstance();
        ActiveConnection?.HeartbeatTick();
        var failureActive = ActiveConnection?.Failure is not null;
        if (failureActive != _failureShown)
        {
            _failureShown = failureActive;
            _NotifyChanged();
        }
        var contentReady = ActiveConnection?.PageLive ?? false;
        if (contentReady != _contentReadyShown)
        {
            _contentReadyShown = contentReady;
            _NotifyChanged();
        }
        var contentHeight = ActiveConnection?.ContentHeightCss ?? 0;
        if (contentHeight != _contentHeightShown)
        {
            _contentHeightShown = contentHeight;
            _NotifyChanged();
            RequestLayout();
        }
        // A URL change while shown loads in place when the registry entry is unchanged and swaps
        // the instance when it differs; while hidden it is stored for the next layout.
        if (_urlProp.IfDirtyDoClean())
        {
            var url = _urlProp.Value;
            if (url is not null)
            {
                if (!string.Equals(_currentUrl, url, StringComparison.Ordinal))
                    _warnedSingletonContention = false;
                _currentUrl = url;
                if (_shown)
                {
                    var id = WebViewRegistry.Lookup(url);
                    if (ReferenceEquals(_instance?.Entry, id))
                    {
                        if (_instance is not null)
                            LoadInstance(url);
                    }
                    else
                    {
                        ReleaseSurfaceInstance("url-changed");
                        // If the swap cannot attach, the widget drops to hidden; the next layout
                        // retries with no instance.
                        if (!AttachSurfaceInstance())
                        {
                            _shown = false;
                            DisarmOverlayTracking();
                        }
                        else if (_autoSuspended)
                        {
                            _detachAfterPresent = false;
                            ActiveConnection?.NotifySuspend("modal");
                            _instance!.Suspend(this);
                            _nativeSuspended = true;
                            ClearSnapshot();
                        }
                    }
                }
                else
                {
                    _pendingUrl = url;
                }
            }
        }
        // Order matters: the detach state is settled first, then the action fires, then the
        // stranded surface is dismissed.
        UpdateFailureDetach();
        RunErrorActionIfNeeded();
        DismissIfStrandedByFailure();
    }

    /// <summary>
    /// Removing before adding keeps handlers from doubling when the same connection, such as a
    /// shared instance's, is watched again.
    /// </summary>
    private void WatchConnection(WebViewConnection? c)
    {
        if (c is null) return;
        c.FailureRaised    -= OnConnectionFailureRaised;
        c.FailureRaised    += OnConnectionFailureRaised;
        c.PageLiveChanged  -= OnConnectionPageLiveChanged;
        c.PageLiveChanged  += OnConnectionPageLiveChanged;
        c.DeadlineChanged  -= OnConnectionDeadlineChanged;
        c.DeadlineChanged  += OnConnectionDeadlineChanged;
        c.ContentHeightChanged -= OnConnectionContentHeightChanged;
        c.ContentHeightChanged += OnConnectionContentHeightChanged;
    }

    private void UnwatchConnection(WebViewConnection? c)
    {
        if (c is null) return;
        c.FailureRaised   -= OnConnectionFailureRaised;
        c.PageLiveChanged -= OnConnectionPageLiveChanged;
        c.DeadlineChanged -= OnConnectionDeadlineChanged;
        c.ContentHeightChanged -= OnConnectionContentHeightChanged;
    }

    /// <summary>
    /// Posts to the engine's device target rather than touching widget state in the event; the null
    /// check drops events that arrive after the instance was released.
    /// </summary>
    private void OnConnectionFailureRaised(WebViewBridgeFailure failure)
    {
        _engine.DeviceTarget.Post(new ThreadStart(() =>
        {
            if (_instance is null) return;
            Dirty();
        }));
    }

    private void OnConnectionPageLiveChanged(bool live)
    {
        _engine.DeviceTarget.Post(new ThreadStart(() =>
        {
            if (_instance is null) return;
            Dirty();
        }));
    }

    private void OnConnectionContentHeightChanged(int css)
    {
        _engine.DeviceTarget.Post(new ThreadStart(() =>
        {
            if (_instance is null) return;
            Dirty();
        }));
    }

    private void OnConnectionDeadlineChanged()
    {
        _engine.DeviceTarget.Post(new ThreadStart(() =>
        {
            if (_instance is null) return;
            // The connection has no clock of its own: re-read the pending deadline
            // and wake again when it is due.
            ScheduleHandshakeWake();
        }));
    }

    /// <summary>
    /// Passes the registry's page HTML for the URL, which may be null, then schedules the wake for
    /// the handshake deadline.
    /// </summary>
    private void LoadInstance(string url)
    {
        _instance!.Load(url, HtmlForSentinel(url));
        ScheduleHandshakeWake();
    }

    /// <summary>
    /// One-shot timer at the pending deadline plus 250 ms; for example, 2 s pending waits 2250 ms.
    /// On firing it redraws and reschedules while an instance exists, and it stops once no deadline
    /// is pending. Cancelling first keeps at most one timer.
    /// </summary>
    private void ScheduleHandshakeWake()
    {
        CancelHandshakeWake();
        var pending = ActiveConnection?.DeadlinePending ?? TimeSpan.Zero;
        if (pending <= TimeSpan.Zero)
            return;
        int delayMs = (int)pending.TotalMilliseconds + 250;
        _handshakeWake = _engine.Timers.AddOnce(delayMs, (_) =>
        {
            _handshakeWake = 0;
            Dirty();
            if (_instance is not null)
                ScheduleHandshakeWake();
        });
    }

    private void CancelHandshakeWake()
    {
        if (_handshakeWake == 0) return;
        _engine.Timers.Remove(_handshakeWake);
        _handshakeWake = 0;
    }

    /// <summary>
    /// Like ReleaseSurfaceInstance, except that a shared instance is also discarded from the
    /// singleton pool instead of being left there.
    /// </summary>
    private void DiscardSurfaceInstance(string reason)
    {
        if (_instance is null) return;
        _snapGen++;
        var entry = _instance.Entry;
        bool owned = _ownsInstance;
        UnwatchConnection(ActiveConnection);
        CancelHandshakeWake();
        _instance.Detach(this);
        if (owned)
            _instance.Close(reason);
        else
            _engine.WebViewSingletons.Discard(entry, reason);
        _instance = null;
        _ownsInstance = false;
    }

    /// <summary>
    /// The instance was disposed elsewhere. References and tracking are dropped without detach or
    /// close, and the widget is marked hidden so the next layout rebuilds it.
    /// </summary>
    private void ForgetClosedInstance()
    {
        if (_instance is not { IsDisposed: true }) return;
        Log.WriteInfo("[WebView] '{0}' was closed underneath this widget -> rebuilding it on this open", RawName);
        _snapGen++;
        UnwatchConnection(ActiveConnection);
        CancelHandshakeWake();
        DisarmOverlayTracking();
        _instance = null;
        _ownsInstance = false;
        _shown = false;
    }

    /// <summary>
    /// Detaches; closes only an owned instance, so a shared one stays in the pool for reuse.
    /// </summary>
    private void ReleaseSurfaceInstance(string reason)
    {
        if (_instance is null) return;
        _snapGen++;
        UnwatchConnection(ActiveConnection);
        CancelHandshakeWake();
        _instance.Detach(this);
        if (_ownsInstance)
            _instance.Close(reason);
        _instance = null;
        _ownsInstance = false;
    }

    /// <summary>
    /// Detaches a shown surface and drops the still first; then the instance is released, closing
    /// only an owned one, and the properties are disposed.
    /// </summary>
    protected override void _Dispose()
    {
        Log.WriteDebug("[WebView] _Dispose shown={0}", _shown);
        base._Dispose();
        UnwatchConnection(ActiveConnection);
        CancelHandshakeWake();
        if (_shown)
        {
            DisarmOverlayTracking();
            _instance?.Detach(this);
            _shown = false;
        }
        ClearSnapshot();
        ReleaseSurfaceInstance("disposed");
        _urlProp.Dispose();
        _policyProp.Dispose();
        _dataProp.Dispose();
    }

    public void method_hide_webview()
    {
        Log.WriteDebug("[WebView] method_hide_webview shown={0} policy={1}", _shown, PolicyValue);
        HideByPolicy();
    }

    public void method_stop_playback()
    {
        ActiveConnection?.NotifyStopPlayback();
    }

    /// <summary>
    /// Singleton entries take the pool's instance, where `created` tells whether the factory ran;
    /// other entries get a new owned instance. On success the widget watches the connection and
    /// loads a new instance or reopens a reused one.
    /// </summary>
    private bool AttachSurfaceInstance()
    {
        var entry = WebViewRegistry.Lookup(_currentUrl);
        bool created;
        if (entry is { Cardinality: Zendazo.WebViewIntegrationCardinality.Singleton })
        {
            _instance = _engine.WebViewSingletons.GetOrCreate(
                entry, () => new WebViewInstance(_surfaceFactory!, RawName, _currentUrl!, entry,
                    _launchContext), out created);
            _ownsInstance = false;
        }
        else
        {
            _instance     = new WebViewInstance(_surfaceFactory!, RawName, _currentUrl!, entry, _launchContext);
            _ownsInstance = true;
            created       = true;
        }
        bool stale = !created && _instance.DeploymentChanged;
        // For a singleton, failure here means another visible widget holds the instance.
        if (!_instance.TryAttach(this, SurfaceBounds, _lz))
        {
            if (!_warnedSingletonContention)
            {
                _warnedSingletonContention = true;
                Log.WriteWarning("[WebView] singleton integration for '{0}' is already attached to another visible widget", _currentUrl);
            }

            // A newly-created surface is discarded rather than returned to
            // the pool disconnected. Only singleton surfaces go back to the
            // pool so that a cached/existing surface can be reused later.
            if (_ownsInstance)
                _instance.Close("attach-failed");
            _instance = null;
            _ownsInstance = false;
            return false;
        }
        _warnedSingletonContention = false;
        WatchConnection(ActiveConnection);

        if (created)
            LoadInstance(_currentUrl!);
        else
            ReopenInstance(stale);
        return true;
    }

    /// <summary>
    /// A stale instance is loaded fresh and the recorded stamp and URL are logged; otherwise it is
    /// resumed, the handshake wake is rescheduled and the deployment is probed.
    /// </summary>
    private void ReopenInstance(bool stale)
    {
        if (stale)
        {
            Log.WriteInfo("[WebView] '{0}' is no longer running what would be loaded now (it has {1} from {2}) -> loading it fresh on this open",
                _currentUrl, _instance!.LoadedDeployStamp ?? "(unknown)", _instance.LoadedDeployUrl ?? "(unknown)");
            LoadInstance(_currentUrl!);
            return;
        }
        _instance!.Reattached("resume");
        ScheduleHandshakeWake();
        _instance!.ProbeDeployment();
    }

    /// <summary>
    /// Removing before adding avoids a double subscription; evaluating at once suspends the view if
    /// a dialog is already open.
    /// </summary>
    private void ArmOverlayTracking()
    {
        _engine.WebViewHost.LayeringChanged -= ReevaluateLayerOcclusion;
        _engine.WebViewHost.LayeringChanged += ReevaluateLayerOcclusion;
        _occlusion.Clear();
        _overlayTrackingArmed = true;
        ReevaluateLayerOcclusion();
    }

    private void ReevaluateLayerOcclusion()
    {
        if (!_shown || !_overlayTrackingArmed)
            return;
        var ownLayer = ToplevelParent;
        // With no toplevel parent there is no layer to compare, so the widget counts as uncovered.
        if (ownLayer is null)
        {
            UpdateOverlaySuspend(false);
            return;
        }
        // Covered when any toplevel widget counts as a higher dialog than this widget's own layer.
        UpdateOverlaySuspend(_occlusion.Reevaluate(
            _engine.GetAllToplevelWidgets(),
            layer => LayerOcclusion.IsHigherDialog(layer, ownLayer, true)));
    }

    /// <summary>
    /// Resets the suspend and failure-detach flags without resuming the native view; in this file
    /// its callers then detach, release or discard the surface, or mark it hidden.
    /// </summary>
    private void DisarmOverlayTracking()
    {
        _autoSuspended = false;
        _nativeSuspended = false;
        _failureDetached = false;
        _engine.WebViewHost.LayeringChanged -= ReevaluateLayerOcclusion;
        _overlayTrackingArmed = false;
        _occlusion.Clear();
        ClearSnapshot();
    }

    // On cover: suspend. The native view is detached and the area shows a still
    // SNAPSHOT of the last frame instead of going blank; the detach waits until
    // that still has been laid out.
    //
    // On uncover: resume the native view (unless a failure keeps it detached) and
    // drop the snapshot.
    private void UpdateOverlaySuspend(bool overlayAbove)
    {
        // Capture, then load the still, then either defer the suspend until the still has been
        // laid out or, with no still, suspend now. Each callback rechecks `_autoSuspended`, so an
        // uncover during these async steps abandons the rest.
        if (overlayAbove && !_autoSuspended)
        {
            _autoSuspended = true;
            Log.WriteInfo("[WebView] higher layer shown -> auto-suspend");
            CaptureSnapshot(spec =>
            {
                if (!_autoSuspended) return;
                WarmSnapshot(spec, () =>
                {
                    if (!_autoSuspended) return;
                    _NotifyChanged();
                    if (spec is not null)
                    {
                        _detachAfterPresent = true;
                        _snapDrawn = 0;
                        RequestLayout();
                        return;
                    }
                    ActiveConnection?.NotifySuspend("modal");
                    _instance?.Suspend(this);
                    _nativeSuspended = true;
                });
            });
            return;
        }
        if (!overlayAbove && _autoSuspended)
        {
            _autoSuspended = false;
            Log.WriteInfo("[WebView] final higher layer hidden -> auto-resume");
            if (_nativeSuspended)
            {
                // A failure detach keeps the view off screen even after the dialog goes.
                if (!_failureDetached)
                    _instance?.Resume(this, SurfaceBounds, _lz);
                _nativeSuspended = false;
            }
            ActiveConnection?.NotifyResume(false, "resume");
            ClearSnapshot();
        }
    }

    /// <summary>
    /// Without an instance, `done` runs synchronously with null. The decode size clamps the longer
    /// side to 256..1024: 1600x900 gives 1024, 800x600 gives 800, and 200x150 gives 256. An empty
    /// or null PNG yields a null spec.
    /// </summary>
    private void CaptureSnapshot(Action<ImageSpec?> done)
    {
        int gen = ++_snapGen;
        if (_instance is null)
        {
            done?.Invoke(null);
            return;
        }
        _instance.Snapshot(png =>
        {
            if (gen != _snapGen)
            {
                Log.WriteDebug("[WebView] snapshot gen {0} superseded by {1} — dropping", gen, _snapGen);
                return;
            }
            bool ok = png is { Length: > 0 };
            Log.WriteDebug("[WebView] snapshot ok={0} bytes={1}", ok, png?.Length ?? 0);
            int size = Math.Max(256, Math.Min(1024, (int)Math.Max(_lw, _lh)));
            _snapSpec = ok ? new BytesImageSpec(png!, size) : null;
            done?.Invoke(_snapSpec);
        });
    }

    /// <summary>
    /// Cancels and releases any earlier load first. A null spec calls `onReady` at once; otherwise
    /// `onReady` runs when loading ends, whether or not an image came back.
    /// </summary>
    private void WarmSnapshot(ImageSpec? spec, Action onReady)
    {
        if (_snapLoad is not null)
        {
            _engine.DynamicImageLoader.CancelLoadImmediate(_snapLoad);
            _snapLoad = null;
        }
        if (_snapImage is not null)
        {
            _engine.DynamicImageLoader.ReleaseImmediate(_snapImage);
            _snapImage = null;
        }
        if (spec is null)
        {
            onReady?.Invoke();
            return;
        }
        _snapLoad = _engine.DynamicImageLoader.LoadImmediate(spec, result =>
        {
            _snapLoad = null;
            if (result?.Image is not null)
                _snapImage = result.Image;
            onReady?.Invoke();
        }, null);
    }

    /// <summary>
    /// Marks the spec as not cacheable before dropping it, and notifies so the snapshot properties
    /// read null and false.
    /// </summary>
    private void ClearSnapshot()
    {
        _detachAfterPresent = false;
        if (_snapSpec is not null)
            _snapSpec.Cacheable = false;
        if (_snapLoad is not null)
        {
            _engine.DynamicImageLoader.CancelLoadImmediate(_snapLoad);
            _snapLoad = null;
        }
        if (_snapImage is not null)
        {
            _engine.DynamicImageLoader.ReleaseImmediate(_snapImage);
            _snapImage = null;
        }
        _snapSpec = null;
        _NotifyChanged();
    }

    /// <summary>
    /// The registry entry's page HTML for the URL, or null when no entry matches.
    /// </summary>
    private string? HtmlForSentinel(string url)
    {
        return WebViewRegistry.Lookup(url)?.PageHtml;
    }
}

/// <summary>The arguments a widget's failure action receives.</summary>
public class webviewerroreventargs : uieventargs
{
    /// <summary>
    /// Null when built without a failure, in which case every property reads an empty string.
    /// </summary>
    private readonly WebViewBridgeFailure? _f;

    public webviewerroreventargs(Widget self, WebViewBridgeFailure? f)
        : base(null, self)
    {
        _f = f;
    }

    public string property_text     => _f?.Display ?? "";
    public string property_headline => _f?.Headline ?? "";
    public string property_detail   => _f?.Detail ?? "";
    public string property_fault    => _f?.Fault.ToString() ?? "";
    public string property_url      => _f?.Url ?? "";
}
