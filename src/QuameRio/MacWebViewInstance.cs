/*
 * Handles the WebKit callbacks for one web view. Script messages go to OnMessage along with the
 * sender's origin. Each navigation is either allowed in place or cancelled, and a cancelled one
 * may hand its URL to the OS. TrackingContainer is a separate view that reports mouse enter and
 * exit through its two callbacks.
 */
using System;
using System.Drawing;
using Foundation;
using WebKit;
using AppKit;
using CoreGraphics;
using QuameRio.WebView;
using Base;

namespace QuameRio
{
    internal class TrackingContainer : NSView
    {
        public Action OnEnter;
        public Action OnExit;
        private NSTrackingArea _ta;

        public TrackingContainer(CGRect frame) : base(frame) { }

        /// <summary>
        /// AppKit calls this when the view's geometry changes. The previous area is removed and
        /// disposed first, so only one area is ever registered.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // Remove old one if present
            if (_ta != null)
            {
                RemoveTrackingArea(_ta);
                _ta.Dispose();
                _ta = null;
            }

            // InVisibleRect makes the area follow the visible rect, so the Bounds given here is
            // not used for sizing. ActiveAlways reports enter and exit even when the window is not
            // key.
            _ta = new NSTrackingArea(
                Bounds,
                (NSTrackingAreaOptions)(
                    (ulong)NSTrackingAreaOptions.InVisibleRect |
                    (ulong)NSTrackingAreaOptions.MouseEnteredAndExited |
                    (ulong)NSTrackingAreaOptions.ActiveAlways
                ),
                this,
                null
            );

            AddTrackingArea(_ta);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            OnEnter?.Invoke();
        }

        public override void MouseExited(NSEvent theEvent)
        {
            OnExit?.Invoke();
        }
    }

    internal class MacWebViewInstance : NSObject, IWKScriptMessageHandler, IWKNavigationDelegate
    {
        public WebViewChildWindow ChildWindow;
        public WKWebView WebView;
        public WebViewMessageHandler OnMessage;

        public string Name;
        public WebViewPolicy Policy;
        public Func<string, ExternalNavigationPolicy> NavigationDecision;
        public RectangleF ViewRect;

        [Export("userContentController:didReceiveScriptMessage:")]
        public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // The origin is null when the frame has no security origin or its protocol is empty.
            OnMessage?.Invoke(message?.Body?.ToString(), OriginOf(message));
        }

        [Export("webView:decidePolicyForNavigationAction:decisionHandler:")]
        public void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            string url = navigationAction?.Request?.Url?.AbsoluteString;
            // When no NavigationDecision is set, every URL is treated as AllowInPlace.
            ExternalNavigationPolicy external = NavigationDecision?.Invoke(url)
                ?? ExternalNavigationPolicy.AllowInPlace;

            // Allowing needs both the AllowInPlace policy and a target frame named by WebKit. For
            // example, a target=_blank link has no TargetFrame, so it is cancelled even under
            // AllowInPlace.
            if (external == ExternalNavigationPolicy.AllowInPlace && navigationAction?.TargetFrame != null)
            {
                Log.WriteDebug("[WebView] '{0}' navigating {1} to '{2}'",
                    Name ?? "(unnamed)",
                    navigationAction.TargetFrame.MainFrame ? "main frame" : "subframe",
                    url ?? "(null)");
                decisionHandler(WKNavigationActionPolicy.Allow);
                return;
            }

            // Each path calls decisionHandler exactly once. Here the cancel is given before the
            // logging and any external open.
            decisionHandler(WKNavigationActionPolicy.Cancel);

            // Name which of the two cancellation paths this was: the policy
            // refused in-place navigation, or the request carried no frame
            // target at all.
            Log.WriteInfo("[WebView] '{0}' CANCELLED navigation to '{1}' ({2}); no request is made and the frame keeps its previous document",
                Name ?? "(unnamed)", url ?? "(null)",
                external != ExternalNavigationPolicy.AllowInPlace
                    ? "policy " + external
                    : "no target frame — window.open / target=_blank, or a frame WebKit did not name");

            // OpenExternal hands the URL to the OS; the web view itself
            // stays where it was.
            if (external == ExternalNavigationPolicy.OpenExternal && !string.IsNullOrEmpty(url))
            {
                // The URL goes to the OS only when this check passes. Otherwise a one-line form of
                // it is logged and nothing is opened.
                if (!OriginTrustPolicy.MayHandOffToTheOs(url))
                {
                    Log.WriteWarning("[WebView] refused to hand a non-web scheme to the OS: {0}",
                        WebViewConsoleBridge.OneLine(url, 120));
                    return;
                }
                // A failure to open is logged rather than thrown, so it cannot escape the WebKit
                // callback.
                try { NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url)); }
                catch (Exception e) { Log.WriteInfo("[WebView] mac open-external failed: {0}", e.Message); }
            }
        }

        private static string OriginOf(WKScriptMessage message)
        {
            WKSecurityOrigin origin = message?.FrameInfo?.SecurityOrigin;
            if (origin == null || string.IsNullOrEmpty(origin.Protocol))
                return null;
            nint port = origin.Port;
            return port == 0
                ? $"{origin.Protocol}://{origin.Host}"
                : $"{origin.Protocol}://{origin.Host}:{port}";
        }
    } // MacWebViewInstance
} // namespace QuameRio
