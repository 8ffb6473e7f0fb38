// WinWebViewHost.cs — WebView controller for Windows, backed by the
// Microsoft WebView2 WinForms control (Microsoft.Web.WebView2).
//
// Threading: everything here runs on the UI thread it is constructed on.
// One control is parented at its layout bounds into the window and
// navigated once it is initialised.
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using QuameRio.WebView;
using Base;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace QuameRio
{
    // WebView2 WinForms control carrying a ZendazoZ index.
    internal class WinWebViewControl : WebView2
    {
        /// <summary>
        /// Nothing in this file reads or writes this field.
        /// </summary>
        public int ZendazoZ;
    }

class WinWebViewHost
{
    private readonly System.Windows.Forms.Form _form;
    private WinWebViewInstance _cur;
    // Persistent views hidden but kept, keyed by their name.
    private readonly System.Collections.Generic.Dictionary<string, WinWebViewInstance>
        _kept = new System.Collections.Generic.Dictionary<string, WinWebViewInstance>();

    public WinWebViewHost(System.Windows.Forms.Form form) { _form = form; }

    // Returns whether the named view was REUSED (skipped its navigation).
    public bool Show(System.Drawing.Rectangle bounds, string url,
                     WebViewMessageHandler onMessage,
                     System.Func<string, ExternalNavigationPolicy> decideNavigation,
                     string name, WebViewPolicy policy)
    {
        bool persistent = policy == WebViewPolicy.Persistent;
        // Showing the name that is already current only rebinds callbacks and bounds. The page
        // keeps running and url is ignored, whatever the policy.
        if (_cur != null && !string.IsNullOrEmpty(name) && _cur.Name == name)
        {
            _cur.OnMessage = onMessage;
            _cur.NavigationDecision = decideNavigation;
            _cur.Bounds = bounds;
            _cur.WebView.Bounds = bounds;
            _cur.WebView.Visible = true;
            _cur.WebView.BringToFront();
            return true; // live view kept; url ignored
        }
        WinWebViewInstance reuse;
        // Only a persistent request can revive a kept view. A non-persistent show of a kept name
        // creates a fresh instance, and the kept entry stays in the dictionary.
        if (persistent && !string.IsNullOrEmpty(name) && _kept.TryGetValue(name, out reuse))
        {
            // The entry is removed before RetireCurrent. If the current view has the same name and
            // is re-kept, it would otherwise overwrite this entry.
            _kept.Remove(name);
            RetireCurrent();
            _cur = reuse;
            _cur.OnMessage = onMessage;
            _cur.NavigationDecision = decideNavigation;
            _cur.Bounds = bounds;
            // Detach removed the control from the form, so it must be re-added before
            // SetChildIndex, which needs it in the collection.
            if (_cur.WebView.Parent == null) _form.Controls.Add(_cur.WebView);
            _form.Controls.SetChildIndex(_cur.WebView, 0);
            _cur.WebView.Bounds = bounds;
            _cur.WebView.Visible = true;
            _cur.WebView.BringToFront();
            return true; // preserved view shown; url ignored
        }
        RetireCurrent();
        _cur = Create(onMessage, decideNavigation, name, policy);
        _cur.Bounds = bounds;
        _cur.WebView.Bounds = bounds;
        _cur.WebView.Visible = true;
        _cur.WebView.BringToFront();
        Navigate(url);
        return false; // navigation issued; not a reuse
    }

    // The currently shown instance goes away: an unnamed or one-shot one is
    // destroyed; a persistent named view hides but stays loaded.
    private void RetireCurrent()
    {
        if (_cur == null) return;
        // A persistent view with no name cannot be looked up again, so it is torn down rather than
        // kept.
        if (_cur.Policy == WebViewPolicy.Persistent
            && !string.IsNullOrEmpty(_cur.Name))
        {
            Detach(_cur);
            // The indexer replaces an existing entry with the same name, and the replaced instance
            // is not disposed.
            _kept[_cur.Name] = _cur;
        }
        else
        {
            Teardown(_cur);
        }
        _cur = null;
    }

    private WinWebViewInstance Create(WebViewMessageHandler onMessage,
                                      System.Func<string, ExternalNavigationPolicy> decideNavigation,
                                      string name, WebViewPolicy policy)
    {
        var inst = new WinWebViewInstance
            { OnMessage = onMessage, NavigationDecision = decideNavigation,
              Name = name, Policy = policy };
        inst.WebView = new Microsoft.Web.WebView2.WinForms.WebView2();
        inst.WebView.DefaultBackgroundColor = Color.Black;
        // Parented at index 0; bounds and visibility are set by the caller
        // once Create returns.
        _form.Controls.Add(inst.WebView);
        _form.Controls.SetChildIndex(inst.WebView, 0);
        InitAsync(inst);
        return inst;
    }

    private async System.Threading.Tasks.Task InitAsync(WinWebViewInstance inst)
    {
        try
        {
            // treatAsSecure + hasAuthorityComponent for the app:// scheme.
            var opts = new CoreWebView2EnvironmentOptions(
                "--autoplay-policy=no-user-gesture-required", null, null, false,
                new System.Collections.Generic.List<CoreWebView2CustomSchemeRegistration>
                {
                    new CoreWebView2CustomSchemeRegistration("app")
                    {
                        TreatAsSecure = true,
                        HasAuthorityComponent = true,
                    },
                });
            // A separate environment is created for each instance, and it carries the app scheme
            // registration. Create does not wait for this task, so the control can be parented
            // while still uninitialised.
            var env = await CoreWebView2Environment.CreateAsync(null, null, opts);
            await inst.WebView.EnsureCoreWebView2Async(env);
            inst.Env = env;
            var cwv = inst.WebView.CoreWebView2;
            cwv.Settings.IsWebMessageEnabled = true;
            // The page posts messages over the JS->native channel.
            cwv.WebMessageReceived += (s, e) =>
            {
                string msg;
                try { msg = e.TryGetWebMessageAsString(); }
                catch { msg = e.WebMessageAsJson; }
                inst.OnMessage?.Invoke(msg, WebViewConnection.OriginOf(e.Source));
            };
            // Navigation goes through the policy: allow in-view, or
            // cancel and optionally hand off to the OS.
            cwv.NavigationStarting += (s, e) =>
            {
                // A missing callback counts as Allow, so a view built without a decision function
                // navigates freely. Any value other than Allow or OpenExternal is cancelled with
                // no hand-off, which is how Deny behaves.
                int p = (int)(inst.NavigationDecision?.Invoke(e.Uri)
                              ?? ExternalNavigationPolicy.Allow);
                if (p == (int)ExternalNavigationPolicy.Allow) return;
                e.Cancel = true;
                if (p == (int)ExternalNavigationPolicy.OpenExternal)
                    OpenExternally(e.Uri);
            };
            // Popups are swallowed; unless denied, their target goes to the OS.
            cwv.NewWindowRequested += (s, e) =>
            {
                // Handled is set first so no popup window is ever created, whatever the decision
                // turns out to be. An Allow here still goes to the OS, because the target cannot
                // open inside this view.
                e.Handled = true;
                int p = (int)(inst.NavigationDecision?.Invoke(e.Uri)
                              ?? ExternalNavigationPolicy.Allow);
                if (p != (int)ExternalNavigationPolicy.Deny) OpenExternally(e.Uri);
            };
            // app://<host>/<path> serves any view's registered assets (see
            // WebViewRegistry), so the filter is the whole app:// scheme.
            // The response is completed under a deferral.
            cwv.AddWebResourceRequestedFilter("app://*", CoreWebView2WebResourceContext.All);
            cwv.WebResourceRequested += (s, e) =>
            {
                string uri = e.Request?.Uri;
                if (uri == null) return;
                // app:// documents are resolved through the native asset
                // registry; the inline document is the fallback.
                if (uri.StartsWith("app://", StringComparison.OrdinalIgnoreCase))
                {
                    var deferral = e.GetDeferral();
                    // Set only when a response was assigned. If it stays false, the request
                    // completes under the deferral with no response, and the 404 warning is
                    // logged.
                    bool completed = false;
                    WebViewRegistry.ResolveAssetAsync(uri, asset =>
                    {
                        try
                        {
                            if (asset != null && asset.IsFound)
                            {
                                e.Response = inst.Env.CreateWebResourceResponse(
                                    new System.IO.MemoryStream(asset.Body),
                                    200, "OK",
                                    "Content-Type: " + asset.ContentType + "\r\nCache-Control: no-store");
                                completed = true;
                            }
                            else if (inst.ServeHtml != null && !string.IsNullOrEmpty(inst.ServeBaseUrl)
                                     && uri.StartsWith(inst.ServeBaseUrl, StringComparison.OrdinalIgnoreCase))
                            {
                                var body = System.Text.Encoding.UTF8.GetBytes(inst.ServeHtml);
                                e.Response = inst.Env.CreateWebResourceResponse(
                                    new System.IO.MemoryStream(body),
                                    200, "OK", "Content-Type: text/html; charset=utf-8");
                                completed = true;
                            }
                        }
                        catch (Exception x)
                        {
                            Log.WriteWarning("[WebView] app:// serve failed for '{0}': {1}", uri, x.Message);
                        }
                        finally
                        {
                            if (!completed) Log.WriteWarning("[WebView] app:// 404 for '{0}'", uri);
                            // Completing in finally releases the deferral on every path, including
                            // an exception. A deferral that is never completed would leave the
                            // request hanging.
                            deferral.Complete();
                        }
                    });
                    return;
                }
                // The window's own document (the inline loadHtml path) can
                // arrive over the retained base prefix.
                if (inst.ServeHtml != null && !string.IsNullOrEmpty(inst.ServeBaseUrl)
                    && e.ResourceContext == CoreWebView2WebResourceContext.Document
                    && uri.StartsWith(inst.ServeBaseUrl, StringComparison.OrdinalIgnoreCase))
                {
                    var body = System.Text.Encoding.UTF8.GetBytes(inst.ServeHtml);
                    e.Response = inst.Env.CreateWebResourceResponse(
                        new System.IO.MemoryStream(body),
                        200, "OK", "Content-Type: text/html; charset=utf-8");
                }
            };
            // Ready is set only after every handler is attached. Until then, Navigate and LoadHtml
            // park their input in the Pending fields instead of touching CoreWebView2.
            inst.Ready = true;
            // Inline HTML wins over a pending URL. Each setter also clears the other one, so at
            // most one of them is pending at a time.
            if (inst.PendingHtml != null)
            {
                ServeHtmlAt(inst, inst.PendingHtml, inst.PendingBaseUrl);
                inst.PendingHtml = null;
                inst.PendingBaseUrl = null;
            }
            else if (inst.PendingUrl != null)
            {
                cwv.Navigate(inst.PendingUrl);
                inst.PendingUrl = null;
            }
        }
        catch (Exception e)
        {
            // On failure Ready stays false, so later navigations keep queueing and Snapshot
            // reports null.
            Log.WriteError("[WebView] WebView2 init failed (is the Evergreen runtime installed?): {0}", e);
        }
    }

    // Pin the WebView to the caller's exact rect.
    public void Change(System.Drawing.Rectangle bounds)
    {
        if (_cur == null) return;
        _cur.Bounds = bounds;
        if (_cur.WebView != null) _cur.WebView.Bounds = bounds;
    }

    // Hide the current view; Resume() re-shows it at its bounds.
    public void Suspend()
    {
        if (_cur?.WebView != null) _cur.WebView.Visible = false;
    }

    public void Resume()
    {
        if (_cur?.WebView == null) return;
        _cur.WebView.Bounds = _cur.Bounds;
        _cur.WebView.Visible = true;
        _cur.WebView.BringToFront();
    }

    // Capture the control's rendered state as PNG bytes (null when not
    // capturable).
    public void Snapshot(Action<byte[]> done)
    {
        // done is always called: with null when nothing can be captured, or later with the PNG
        // bytes. On a capture exception it also receives null.
        if (_cur == null || !_cur.Ready || _cur.WebView == null || _cur.WebView.CoreWebView2 == null)
        {
            if (done != null) done(null);
            return;
        }
        SnapshotAsync(_cur.WebView, done);
    }

    private async System.Threading.Tasks.Task SnapshotAsync(WebView2 webView, Action<byte[]> done)
    {
        byte[] bytes = null;
        try
        {
            using (var ms = new System.IO.MemoryStream())
            {
                await webView.CoreWebView2.CapturePreviewAsync(
                    CoreWebView2CapturePreviewImageFormat.Png, ms);
                bytes = ms.ToArray();
            }
        }
        catch (Exception e) { Log.WriteInfo("[WebView] win snapshot failed: {0}", e.Message); }
        // This runs after the await, on the captured UI context, so the callback sees UI-thread
        // state.
        done?.Invoke(bytes);
    }

    public void Navigate(string url)
    {
        if (_cur == null || string.IsNullOrEmpty(url)) return;
        // Before Ready, the last call wins. A queued URL replaces any queued HTML.
        if (_cur.Ready) _cur.WebView.CoreWebView2.Navigate(url);
        else { _cur.PendingUrl = url; _cur.PendingHtml = null; }
    }

    // Hand the url to the OS browser via ShellExecute.
    private static void OpenExternally(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        // UseShellExecute hands the target to the Windows shell, which runs
        // .lnk/.bat/.cmd/.exe handlers, so only web schemes are passed on.
        if (!OriginTrustPolicy.MayHandOffToTheOs(url))
        {
            Log.WriteWarning("[WebView] refused to hand a non-web scheme to the OS: {0}",
                             WebViewConsoleBridge.OneLine(url, 120));
            return;
        }
        try
        {
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception e) { Log.WriteInfo("[WebView] win open-external failed: {0}", e.Message); }
    }

    // CoreWebView2.Source is the committed top-frame URL; null when the
    // named view is not current or not ready.
    public string CurrentUrl(string name)
    {
        if (_cur == null || string.IsNullOrEmpty(name) || _cur.Name != name) return null;
        if (!_cur.Ready) return null;
        // Source can throw once the control is disposed, and that is reported as null.
        try { return _cur.WebView?.CoreWebView2?.Source; }
        catch { return null; }
    }

    // Inline document delivery. A WebView2 source is a URL, so ServeHtmlAt
    // serves the HTML as the response for navigations under baseUrl.
    // Sticky: every navigation under baseUrl gets the same HTML.
    public void LoadHtml(string html, string baseUrl)
    {
        if (_cur == null || string.IsNullOrEmpty(html)) return;
        // Before Ready, HTML is queued and clears any pending URL, which mirrors Navigate.
        if (_cur.Ready) ServeHtmlAt(_cur, html, baseUrl);
        else { _cur.PendingHtml = html; _cur.PendingBaseUrl = baseUrl; _cur.PendingUrl = null; }
    }

    private static void ServeHtmlAt(WinWebViewInstance inst, string html, string baseUrl)
    {
        var cwv = inst.WebView.CoreWebView2;
        if (string.IsNullOrEmpty(baseUrl))
        {
            // With no base URL there is no prefix to intercept. The HTML is not stored, so later
            // navigations get nothing served.
            cwv.NavigateToString(html); // no base: the WebView2-native load
            return;
        }
        // These are overwritten on each call. The filter added by an earlier call for another base
        // stays registered, and requests under that older prefix are no longer answered because
        // they do not match the new ServeBaseUrl.
        inst.ServeBaseUrl = baseUrl;
        inst.ServeHtml = html;
        cwv.AddWebResourceRequestedFilter(baseUrl + "*", CoreWebView2WebResourceContext.All);
        cwv.Navigate(baseUrl);
    }

    // Fire-and-forget script execution.
    public void ExecuteJs(string code)
    {
        if (_cur != null && _cur.Ready && !string.IsNullOrEmpty(code))
            _cur.WebView.CoreWebView2.ExecuteScriptAsync(code);
    }

    // Hide the current view: a persistent named view is kept, any other
    // is torn down.
    public void Hide()
    {
        if (_cur == null) return;
        if (_cur.Policy == WebViewPolicy.Persistent
            && !string.IsNullOrEmpty(_cur.Name))
        {
            // Hidden, not torn down — the next show picks it up and skips
            // its own navigation.
            Detach(_cur);
            _kept[_cur.Name] = _cur;
        }
        else
        {
            Teardown(_cur);
        }
        _cur = null;
    }

    // Hidden but preserved: off the control list, not torn down.
    private void Detach(WinWebViewInstance inst)
    {
        if (inst?.WebView == null) return;
        // The control is not disposed, so its page and its message handler stay alive while
        // hidden. Messages can still reach OnMessage.
        inst.WebView.Visible = false;
        _form.Controls.Remove(inst.WebView);
    }

    // Stop loading and drop the control, while the window keeps running.
    private void Teardown(WinWebViewInstance inst)
    {
        if (inst?.WebView == null) return;
        try
        {
            // Best-effort stop before the control is torn down.
            if (inst.WebView.CoreWebView2 != null)
                inst.WebView.CoreWebView2.Navigate("about:blank");
        }
        catch { }
        _form.Controls.Remove(inst.WebView);
        inst.WebView.Dispose();
        inst.WebView = null;
        inst.Ready = false;
        // Pending input is cleared together with Ready, so nothing queued is replayed on a
        // disposed control.
        inst.PendingUrl = inst.PendingHtml = null;
    }
}
}
