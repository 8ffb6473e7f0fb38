/*
 * Sets macOS-only web view options: inspection is turned on only in the dev environment on macOS
 * 13.3 or later, and from macOS 12 the area under the page is black.
 */
using System;
using AppKit;
using WebKit;
using QuameRio.WebView;
using Base;

namespace QuameRio
{
    internal static class MacWebViewChrome
    {
        internal static void EnableWebInspectorInDev(WKWebView webview)
        {
            if (webview == null)
                return;

            if (Zalsabex.AppEnvironment.IsDevEnvironment && OperatingSystem.IsMacOSVersionAtLeast(13, 3))
                webview.Inspectable = true;
        }

        internal static void Apply(WKWebView webview)
        {
            if (webview == null)
                return;

            if (OperatingSystem.IsMacOSVersionAtLeast(12, 0))
                webview.UnderPageBackgroundColor = NSColor.Black;
        }
    }
}
