using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuameRio;
using QuameRio.WebView;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class WebViewRuntimeTests
    {
        /// <summary>A web view whose documents run in a JavaScript interpreter: it runs the
        /// document-start scripts on each navigation and the shell's scripts after, and hands what
        /// the page posts on its channel back to the shell once the script that posted it is done,
        /// as a real web view delivers messages.</summary>
        sealed class ScriptedSurface : IWebViewSurface, IWebViewSurfaceFactory
        {
            WebViewSurfaceOptions _options;
            readonly List<string> _atStart = new List<string>();
            readonly Queue<string> _posted = new Queue<string>();
            Jint.Engine _js;
            public string CurrentUrl { get; private set; }
            public readonly List<string> Sent = new List<string>();

            public IWebViewSurface CreateWebViewSurface(WebViewSurfaceOptions options) { _options = options; return this; }
            public bool IsAttached => false;
            public bool ReportsPerFrameOrigin => true;
            public void Attach(RectangleF bounds, int z) { }
            public void Detach() { }
            public void Change(RectangleF bounds, int z) { }
            public void LoadHtml(string html, string baseUrl) => Navigate(baseUrl);
            public void InjectAtDocumentStart(string js) => _atStart.Add(js);
            public void Snapshot(Action<byte[]> done) => done(null);
            public void Dispose() { }

            public void Navigate(string url)
            {
                CurrentUrl = url;
                _js = new Jint.Engine();
                _js.SetValue("hostPost", new Action<string>(j => _posted.Enqueue(j)));
                _js.Execute("var window = this; window.top = window; window.self = window;" +
                    "window.chrome = { webview: { postMessage: function (j) { hostPost(j); } } };" +
                    "var document = { documentElement: null, addEventListener: function () { } };");
                foreach (var s in _atStart) _js.Execute(s);
                Deliver();
            }

            public void ExecuteJs(string code) { _js.Execute(code); Deliver(); }

            /// <summary>Page script: runs it, then delivers what it posted.</summary>
            public void Page(string code) => ExecuteJs(code);

            public string Eval(string expression) => _js.Evaluate(expression).ToString();

            void Deliver()
            {
                while (_posted.Count > 0) {
                    var j = _posted.Dequeue();
                    Sent.Add(j);
                    _options.MessageReceived(j, "app://cart");
                }
            }
        }

        const string Page =
            "var seen = []; var handshake = null;" +
            "window.zalsabex.register({" +
            "  onHandshake: function (a) { handshake = a; }," +
            "  onStateChanged: function (s) { seen.push(s); }" +
            "});" +
            "window.zalsabex.ready({ version: 1 });";

        /// <summary>
        /// The page runtime against the shell's own connection: the page's calls reach the
        /// shell, and the shell's full snapshot and later deltas arrive in the page as the state
        /// tree, collections as arrays, with the derived values the shell computed.
        /// </summary>
        [Fact]
        public void PageRuntime_RebuildsTheShellsState_FromSnapshotAndDeltas()
        {
            var surface = new ScriptedSurface();
            using var instance = new WebViewInstance(surface, "cart", "app://cart", WebViewRegistry.Lookup("app://cart"));
            instance.Load("app://cart", null);

            surface.Page(Page);
            Assert.True(instance.Connection.PageLive);
            Assert.Equal("true", surface.Eval("handshake.accepted"));
            Assert.Equal("cart", surface.Eval("window.zalsabex.contract.integration"));
            Assert.Equal("0", surface.Eval("seen[seen.length - 1].lines.length"));

            surface.Page("window.zalsabex.addItem({ sku: 'cd', qty: 2 });");
            surface.Page("window.zalsabex.addItem({ sku: 'tote', qty: 1 });");
            var state = JObject.Parse(surface.Eval("JSON.stringify(seen[seen.length - 1])"));
            Assert.Equal(new[] { "cd", "tote" }, ((JArray)state["lines"]).Select(l => (string)l["sku"]));
            Assert.Equal(2, (int)state["lines"][0]["qty"]);
            Assert.True((double)state["total"] > 0);
        }

        /// <summary>
        /// A delta whose seq does not follow the last one means a push was lost: the page does not
        /// apply it but asks for a full snapshot, which the shell sends and the page shows. The
        /// shell's ping is answered with pong.
        /// </summary>
        [Fact]
        public void PageRuntime_AsksForAFullSnapshot_OnASeqGap_AndAnswersPing()
        {
            var surface = new ScriptedSurface();
            using var instance = new WebViewInstance(surface, "cart", "app://cart", WebViewRegistry.Lookup("app://cart"));
            instance.Load("app://cart", null);
            surface.Page(Page);
            var shown = int.Parse(surface.Eval("seen.length"));

            surface.Sent.Clear();
            surface.ExecuteJs("window.zalsabex.__invoke('onStateChanged', { seq: 9, reset: false, root: 1, add: {}, evict: [] });");
            Assert.Equal(shown + 1, int.Parse(surface.Eval("seen.length")));
            Assert.Equal("requestFullState", (string)JObject.Parse(surface.Sent[0])["method"]);
            Assert.Equal("true", surface.Eval("seen[seen.length - 1].$t === 'CartState'"));

            surface.Sent.Clear();
            surface.ExecuteJs("window.zalsabex.__invoke('ping', null);");
            Assert.Equal("pong", (string)JObject.Parse(Assert.Single(surface.Sent))["method"]);
        }

        sealed class Shelf { public List<string> Tags { get; } = new List<string> { "rock", "jazz" }; }

        /// <summary>
        /// A list-valued state property reaches the page as an array node holding its items.
        /// </summary>
        [Fact]
        public void StateSync_ShipsAListPropertyAsAnArrayOfItsItems()
        {
            var msg = new StateSync().FullSnapshot(new Shelf());
            var root = (Dictionary<string, object>)msg.add[msg.root.ToString()];
            var tagsRef = (Dictionary<string, object>)root["tags"];
            var tags = (Dictionary<string, object>)msg.add[tagsRef["$ref"].ToString()];
            Assert.Equal("String[]", tags["$t"]);
            Assert.Equal(new object[] { "rock", "jazz" }, (IEnumerable<object>)tags["items"]);
        }
    }
}
