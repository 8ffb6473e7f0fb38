using System;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using QuameRio.WebView;

namespace QuameRio
{
    /// <summary>
    /// Receives a message a page posted and the origin of the frame that sent it.
    /// </summary>
    public delegate void WebViewMessageHandler(string message, string origin);

    /// <summary>
    /// One WebView2 control of a Windows web view host or surface and what it waits for: until
    /// Ready, a navigation or an inline document is kept in the Pending fields and replayed once
    /// the core exists.
    /// </summary>
    internal class WinWebViewInstance
    {
        public WebView2 WebView;
        public CoreWebView2Environment Env;
        public WebViewMessageHandler OnMessage;
        public Func<string, ExternalNavigationPolicy> NavigationDecision;
        public string Name;
        public WebViewPolicy Policy;
        public System.Drawing.Rectangle Bounds;
        public bool Ready;
        public string PendingUrl;
        public string PendingHtml;
        public string PendingBaseUrl;
        // The inline document served for requests under ServeBaseUrl, and the request filter
        // registered for it.
        public string ServeHtml;
        public string ServeBaseUrl;
        public string WebResourceFilter;
    }
}
