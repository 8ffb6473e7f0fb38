using System;
using Base;

namespace QuameRio.WebView;

public sealed class WebViewSurfaceOptions
{
    /// <summary>
    /// The two callbacks are what the surface calls back into for messages and navigation
    /// decisions.
    /// </summary>
    public WebViewSurfaceOptions(string diagnosticName,
                                 Action<string, string> messageReceived,
                                 Func<string, ExternalNavigationPolicy> decideNavigation)
    {
        DiagnosticName = diagnosticName;
        MessageReceived = messageReceived;
        DecideNavigation = decideNavigation;
    }

    public string DiagnosticName { get; }
    public Action<string, string> MessageReceived { get; }
    public Func<string, ExternalNavigationPolicy> DecideNavigation { get; }
}

/// <summary>
/// One webview window bound to a registration. The window can be closed while the connection
/// created from the registration lives on.
///
/// Identity and origin are SEPARATE:
///  - Sends to the page and navigations are gated by <see cref="OriginTrustPolicy.IsTrusted"/>
///    against the connection's trusted origins.
///  - The stable identity is the registration — <see cref="Entry"/>, never the origin.
/// </summary>
public sealed class WebViewInstance : IDisposable
{
    private readonly IWebViewSurface _surface;
    private readonly WebViewRegistry.Entry _entry;
    private object _attachment;            // the owner currently holding the surface, if any
    private bool _suspended;               // window hidden/off-screen: surface idled
    private bool _disposed;
    private long _lastBlockedSendWarning;  // stopwatch ticks of the last warning line (rate limit)
    private int _blockedSends;
    private string _loadUrl;               // remembered for the retry button
    private string _loadHtml;

    internal WebViewInstance(IWebViewSurfaceFactory factory,
                             string diagnosticName,
                             string initialUrl,
                             WebViewRegistry.Entry entry,
                             object launchContext = null)
    {
        if (factory == null) throw new ArgumentNullException(nameof(factory));
        _entry = entry;

        // Connection is null when there is no entry or it has no factory; every later use is
        // guarded for that.
        Connection = entry?.Create?.Invoke();

        // The launch context travels to the integration before anything can ride the bridge.
        if (Connection != null && launchContext != null)
        {
            try { Connection.ApplyLaunchContext(launchContext); }
            catch (Exception e)
            {
                Log.WriteWarning("[WebView] launch context rejected by '{0}': {1}", initialUrl, e.Message);
            }
        }

        // The surface's own initial origin is always trusted.
        if (Connection != null && OriginTrustPolicy.TryParse(initialUrl, out string _s, out string _h, out int _p))
        {
            Connection.TrustedOrigins.Add(_p != -1 ? $"{_s}://{_h}:{_p}" : _s + "://" + _h);
        }

        _surface = factory.CreateWebViewSurface(new WebViewSurfaceOptions(
            diagnosticName,
            messageReceived: OnMessage,
            decideNavigation: DecideNavigation));

        // The options are built before this check, so the callbacks are already bound to this
        // instance when the surface arrives.
        if (_surface == null) throw new InvalidOperationException("WebView surface factory returned null");

        // Every document, every navigation: the bootstrap script built from the entry's shim.
        string bootstrap = WebViewBootstrap.For(entry?.ShimJs);

        // Injected before any navigation, so the bootstrap runs in the very first document.
        if (bootstrap != null) _surface.InjectAtDocumentStart(bootstrap);

        // Every surface answers the shell's automation verbs.
        QuameRio.WebView.Automation.WebViewAutomation.Attach(_surface);

        // Bound last, after the surface exists, because PostToPage and PostScript read _surface.
        Connection?.BindTransport(PostToPage);
        Connection?.BindScript(PostScript);
        Connection?.BindReload(ReloadForRetry);                   // the page's button → re-navigate
        if (Connection != null) Connection.HostedDocument = entry?.IsHosted ?? false;
    }

    /// <summary>The registration this instance answers under — the stable identity.</summary>
    public WebViewRegistry.Entry Entry => _entry;

    public WebViewConnection Connection { get; }

    /// <summary>
    /// The managed surface under this window — for the harness's component-level checks.
    /// </summary>
    public IWebViewSurface Surface => _surface;

    public bool IsAttached => _attachment != null && !_suspended && _surface.IsAttached;
    public object Attachment => _attachment;
    public bool IsDisposed => _disposed;

    public bool TryAttach(object owner, RectangleF bounds, int z)
    {
        ThrowIfDisposed();

        if (owner == null) throw new ArgumentNullException(nameof(owner));
        // A second owner is refused instead of taking the surface away; the same owner may call
        // this again to move it.
        if (_attachment != null && _attachment != owner) return false;

        _attachment = owner;
        _suspended = false;

        if (_surface.IsAttached) _surface.Change(bounds, z);
        else _surface.Attach(bounds, z);

        return true;
    }

    public bool Change(object owner, RectangleF bounds, int z)
    {
        ThrowIfDisposed();

        if (_attachment != owner) return false;
        // While suspended only the owner check is applied, and true is returned so the caller does
        // not treat this as lost ownership.
        if (_suspended) return true;   // hidden: nothing to relay; the resume re-asserts the rect

        if (_surface.IsAttached) _surface.Change(bounds, z);
        else _surface.Attach(bounds, z);
        return true;
    }

    public bool Suspend(object owner)
    {
        if (_disposed || _attachment != owner) return false;

        _suspended = true;

        // Surfaces that can preserve playing media do so; everything else detaches.
        if (_surface is IWebViewMediaPreservingSurface media)
        {
            media.SuspendPreservingMedia();
        }
        else
        {
            _surface.Detach();
        }

        return true;
    }

    public bool Resume(object owner, RectangleF bounds, int z)
    {
        if (_disposed || _attachment != owner) return false;

        _suspended = false;

        if (_surface is IWebViewMediaPreservingSurface media)
        {
            media.ResumePreservingMedia(bounds, z);
        }
        else if (_surface.IsAttached) _surface.Change(bounds, z);
        else _surface.Attach(bounds, z);

        return true;
    }

    public bool Detach(object owner)
    {
        if (_disposed || _attachment != owner) return false;

        _surface.Detach();
        _suspended = false;
        _attachment = null;
        return true;
    }

    // ─── Page-deployment watch ─────────────────────────────────────────────────────────
    //
    // A surface observes its own document being deployed again, so the host can reload it.

    private readonly WebViewDeployWatch _deploy = new WebViewDeployWatch();

    /// <summary>True when the page under this surface has been deployed again since it last
    /// loaded and it is safe to reload — the host's cue to re-dispatch.</summary>
    public bool DeploymentChanged
    {
        get
        {
            if (_disposed) return false;
            if (!_deploy.IsStale(_entry?.ContentUrl)) return false;
            // Even when stale, a reload is signalled only when WebViewDeployStamp allows it for
            // the current attachment and page-live state.
            return WebViewDeployStamp.SafeToReload(_attachment != null, Connection?.PageLive ?? false);
        }
    }

    public string LoadedDeployStamp => _deploy.LoadedStamp;
    public string LoadedDeployUrl => _deploy.LoadedUrl;

    /// <summary>
    /// Probe the page THIS surface is showing: the document comes from what was navigated into
    /// this surface, never from the registry's current claim.
    /// </summary>
    public void ProbeDeployment()
    {
        if (_disposed) return;

        string url = _deploy.LoadedUrl;
        if (url == null) return;                      // nothing loaded yet

        var probe = WebViewDeployStamp.Probe;
        if (probe == null) return;

        // The callback may run later; _deploy.Observe decides whether the stamp is new, and only
        // then is a line logged.
        probe(url, _deploy.LoadedStamp, stamp =>
        {
            if (!_deploy.Observe(stamp)) return;

            Log.WriteInfo("[WebView] '{0}' has been deployed again ({1} -> {2}); its retained surface will be loaded fresh on the next open",
                          url, _deploy.LoadedStamp ?? "(unknown)", stamp);
        });
    }

    /// <summary>Navigate to a URL, or inject HTML directly (tests).</summary>
    public void Load(string url, string html)
    {
        ThrowIfDisposed();

        _loadUrl = url;
        _loadHtml = html;

        if (html != null)
        {
            // Local HTML re-arms with no URL, so a previous hosted page's stamp is no longer
            // watched.
            _deploy.Rearm(null);        // local html has no document URL — nothing addressable to watch
            Connection?.ArmHandshake(url);
            _surface.LoadHtml(html, url);
            return;
        }

        // The page URL is the entry's ContentUrl, else the URL passed in.
        string pageUrl = _entry?.ContentUrl ?? url;

        // A HOSTED surface whose entry names no URL has NOTHING TO LOAD: report it instead of
        // navigating to nothing.
        if (_entry != null && _entry.IsHosted && _entry.ContentUrl == null)
        {
            Log.WriteError("[WebView] '{0}' has no document URL, so its surface cannot come up", url);
            Connection?.ArmHandshake(url);
            WebViewConnection.ReportContentFailure(url, url, "NoDocumentUrl", 0);
            return;
        }

        // Trust follows the page the surface is actually pointed at, before it can run anything.
        if (Connection != null && pageUrl != null &&
            OriginTrustPolicy.TryParse(pageUrl, out string scheme, out string host, out int port))
        {
            string trusted = port != -1 ? $"{scheme}://{host}:{port}" : scheme + "://" + host;
            // Origins only accumulate: a page loaded earlier stays trusted after the surface moves
            // to another one.
            if (!Connection.TrustedOrigins.Contains(trusted)) Connection.TrustedOrigins.Add(trusted);
        }

        // Arm the clock immediately before the navigation it arms.
        Connection?.ArmHandshake(pageUrl);
        _surface.Navigate(pageUrl);

        // Only hosted surfaces are watched for redeployment.
        _deploy.Rearm(_entry != null && _entry.IsHosted ? pageUrl : null);
        ProbeDeployment();
    }

    /// <summary>Direct navigation, for tests and diagnostics; never used to deliver messages.</summary>
    public void Navigate(string url)
    {
        ThrowIfDisposed();
        _surface.Navigate(url);
    }

    private void ReloadForRetry()
    {
        if (_disposed) return;
        Log.WriteInfo("[WebView] re-pointing the surface at '{0}' after a failure", _loadUrl ?? "(nothing)");
        // The same html/url pair goes through Load again, so a retry re-arms the handshake and
        // rechecks trust as the first load did.
        Load(_loadUrl, _loadHtml);
    }

    /// <summary>
    /// Direct script execution on the surface.
    /// </summary>
    public void ExecuteJs(string code)
    {
        ThrowIfDisposed();
        _surface.ExecuteJs(code);
    }

    /// <summary>
    /// Snapshot the surface's current render (null once disposed).
    /// </summary>
    public void Snapshot(Action<byte[]> done)
    {
        if (_disposed) { done?.Invoke(null); return; }
        _surface.Snapshot(done);
    }

    /// <summary>The window re-bound to a registration — the connection is notified.</summary>
    public void Reattached(string reason) => Connection?.Reattached(reason);

    /// <summary>Forwarded lifecycle notifications for this instance's connection.</summary>
    public void NotifySuspend(string reason) => Connection?.NotifySuspend(reason);
    public void NotifyResume(bool firstShow, string reason) => Connection?.NotifyResume(firstShow, reason);
    public void NotifyStopPlayback() => Connection?.NotifyStopPlayback();

    /// <summary>Window closed: the surface is disposed and the connection unbound from it.</summary>
    public void Close(string reason)
    {
        if (_disposed) return;

        // The connection is told about the close while the transport is still bound, so a closing
        // message can still reach the page.
        _attachment = null;
        _suspended = false;
        Connection?.NotifyClose(reason);

        // Set before unbinding so that any late callback from the surface sees the instance as
        // disposed and returns early.
        _disposed = true;
        Connection?.BindTransport(null);
        Connection?.BindScript(null);
        Connection?.BindReload(null);
        QuameRio.WebView.Automation.WebViewAutomation.Detach(_surface);
        _surface.Dispose();
    }

    /// <summary>
    /// Dispose = window close.
    /// </summary>
    public void Dispose() => Close(reason: "disposed");

    private void PostToPage(string method, string argsJson)
    {
        if (_disposed || Connection == null) return;

        // The surface's CURRENT origin is the only thing that says which page is loaded in it.
        string currentUrl = _surface.CurrentUrl;
        // Checked against the surface's current URL, not the loaded one, so a page that navigated
        // away gets nothing.
        if (OriginTrustPolicy.IsTrusted(currentUrl, Connection.TrustedOrigins) == false)
        {
            WarnBlockedSend(method, currentUrl);
            return;
        }

        // The method name is put inside single quotes as it is, and argsJson is used as a
        // JavaScript expression; empty args are sent as null.
        _surface.ExecuteJs("window.zalsabex && window.zalsabex.__invoke && window.zalsabex.__invoke('" + method + "'," +
                           (string.IsNullOrEmpty(argsJson) ? "null" : argsJson) + ");");
    }

    /// <summary>Direct script delivery. Same trust guard as every other post.</summary>
    private void PostScript(string code)
    {
        if (_disposed || Connection == null || string.IsNullOrEmpty(code)) return;

        string currentUrl = _surface.CurrentUrl;
        if (OriginTrustPolicy.IsTrusted(currentUrl, Connection.TrustedOrigins) == false)
        {
            WarnBlockedSend("(script)", currentUrl);
            return;
        }

        _surface.ExecuteJs(code + ";");
    }

    /// <summary>
    /// A blocked send to an untrusted origin would otherwise be silent. One line at most every
    /// 5 s per surface, with the count of sends blocked since the last line.
    /// </summary>
    private void WarnBlockedSend(string method, string url)
    {
        _blockedSends++;

        long now = System.Diagnostics.Stopwatch.GetTimestamp();
        // Sends are counted even when the warning is held back, so the next line reports every one
        // blocked since the last.
        if (_lastBlockedSendWarning != 0 &&
            (now - _lastBlockedSendWarning) / (double)System.Diagnostics.Stopwatch.Frequency < 5)
        {
            return;
        }
        _lastBlockedSendWarning = now;

        Log.WriteWarning("[WebView] blocked {0} shell->page send(s), latest '{1}': untrusted surface origin '{2}'",
                         _blockedSends, method, url ?? "(none)");
        _blockedSends = 0;
    }

    private void OnMessage(string json, string origin)
    {
        if (_disposed || Connection == null || json == null) return;
        // Refreshed on each message, so the connection always sees what the surface reports now.
        Connection.PerFrameOriginGuaranteed = _surface.ReportsPerFrameOrigin;
        Connection.Dispatch(json, origin);   // origin is stamped by the platform surface, never the page content
    }

    // ─── Navigation policy ────────────────────────────────────────────────────────────

    /// <summary>The decision for a navigation the SURFACE started, delegated to
    /// <see cref="OriginTrustPolicy.DecideNavigation"/>; off-origin outcomes are logged.</summary>
    private ExternalNavigationPolicy DecideNavigation(string url)
    {
        // Once disposed or without a connection, every navigation is allowed without a trust
        // check.
        if (_disposed || Connection == null) return ExternalNavigationPolicy.Allow;
        ExternalNavigationPolicy decision = OriginTrustPolicy.DecideNavigation(url, Connection.TrustedOrigins, Connection.ExternalNavigation);
        if (decision != ExternalNavigationPolicy.Allow)
        {
            Log.WriteInfo("[WebView] off-origin navigation to '{0}' -> {1}", url ?? "(null)", decision);
        }
        return decision;
    }

    private void ThrowIfDisposed()
    {
        if (_disposed) throw new ObjectDisposedException("WebViewInstance");
    }
}
