using System;
using System.Collections.Generic;
using System.Linq;
using QuameRio;
using QuameRio.WebView;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class WebViewBridgeTests
    {
        /// <summary>The platform web view as the shell drives it: it records what the shell injects
        /// and runs, and hands the page's messages in.</summary>
        sealed class RecordingSurface : IWebViewSurface, IWebViewSurfaceFactory
        {
            public WebViewSurfaceOptions Options;
            public readonly List<string> Injected = new List<string>();
            public readonly List<string> Ran = new List<string>();
            public string CurrentUrl { get; private set; }

            public IWebViewSurface CreateWebViewSurface(WebViewSurfaceOptions options) { Options = options; return this; }
            public bool IsAttached => false;
            public bool ReportsPerFrameOrigin => true;
            public void Attach(RectangleF bounds, int z) { }
            public void Detach() { }
            public void Change(RectangleF bounds, int z) { }
            public void Navigate(string url) { CurrentUrl = url; }
            public void LoadHtml(string html, string baseUrl) { CurrentUrl = baseUrl; }
            public void ExecuteJs(string code) { Ran.Add(code); }
            public void InjectAtDocumentStart(string js) { Injected.Add(js); }
            public void Snapshot(Action<byte[]> done) { done(null); }
            public void Dispose() { }

            public void PagePosts(string json) => Options.MessageReceived(json, "app://cart");
        }

        /// <summary>
        /// An integration's page comes up: the document gets the page runtime ahead of the
        /// integration's shim, the page's ready() is answered with the handshake and the full
        /// state, and a page call that changes the state is pushed back as the next delta.
        /// </summary>
        [Fact]
        public void IntegrationPage_GetsTheRuntime_Handshake_AndStatePushes()
        {
            var entry = WebViewRegistry.Lookup("app://cart");
            var surface = new RecordingSurface();
            using var instance = new WebViewInstance(surface, "cart", "app://cart", entry);

            var boot = Assert.Single(surface.Injected);
            var runtimeAt = boot.IndexOf("window.ZalsabexRuntime = {", StringComparison.Ordinal);
            Assert.True(runtimeAt >= 0);
            Assert.True(runtimeAt < boot.IndexOf("window.ZalsabexRuntime.install({", StringComparison.Ordinal));

            instance.Load("app://cart", null);
            surface.PagePosts("{\"method\":\"ready\",\"args\":{\"version\":1}}");
            Assert.True(instance.Connection.PageLive);
            Assert.Contains(surface.Ran, js => js.Contains("__invoke('onHandshake',") && js.Contains("\"accepted\":true"));
            var full = Assert.Single(surface.Ran, js => js.Contains("__invoke('onStateChanged',"));
            Assert.Contains("\"reset\":true", full);

            surface.PagePosts("{\"method\":\"addItem\",\"args\":{\"sku\":\"cd\",\"qty\":2}}");
            var delta = surface.Ran.Where(js => js.Contains("__invoke('onStateChanged',")).Last();
            Assert.NotSame(full, delta);
            Assert.Contains("\"seq\":2", delta);
            Assert.Contains("\"reset\":false", delta);
            Assert.Contains("\"cd\"", delta);
        }
    }
}
