using System;
using Foundation;
using WebKit;
using QuameRio.WebView.Automation;

namespace QuameRio
{
    // Receives the page console lines posted by the page. WebViewPageConsole
    // decides which posts are accepted; anything it refuses is dropped here.
    internal class MacPageConsoleHandler : NSObject, IWKScriptMessageHandler
    {
        private readonly Action<object, string, bool> _onMessage; // (origin info, accepted body, main frame)
        /// <summary>
        /// Each handler owns its own WebViewPageConsole, so acceptance is decided per handler.
        /// </summary>
        private readonly WebViewPageConsole _console = new WebViewPageConsole();

        public MacPageConsoleHandler(Action<object, string, bool> onMessage) { _onMessage = onMessage; }

        [Export("userContentController:didReceiveScriptMessage:")]
        public void DidReceiveScriptMessage(WKUserContentController c, WKScriptMessage message)
        {
            string posted = message?.Body?.ToString();
            // A missing message or body is dropped before the console sees it.
            if (posted == null)
                return;

            string accepted;
            // Posts the console refuses are dropped silently, and the callback is never invoked
            // for them.
            if (!_console.TryAccept(posted, out accepted))
                return;

            // Only the accepted text is forwarded, not the raw post. The flag is false when frame
            // info is absent.
            _onMessage?.Invoke(message.FrameInfo, accepted, message.FrameInfo?.MainFrame == true);
        }
    }
}
