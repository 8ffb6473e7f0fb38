/*
 * Forwards every WebKit script message to the callback given at construction, as the posting
 * frame's info, the body's string form, and whether the main frame posted it; a null message gives
 * nulls and false.
 */
using System;
using Foundation;
using WebKit;
using AppKit;

namespace QuameRio
{
    internal class MacAutomationHandler : NSObject, IWKScriptMessageHandler
    {
        // (posting frame info, raw posted body, posted in the main frame)
        private readonly Action<object, string, bool> _onMessage;

        public MacAutomationHandler(Action<object, string, bool> onMessage) { _onMessage = onMessage; }

        [Export("userContentController:didReceiveScriptMessage:")]
        public void DidReceiveScriptMessage(WKUserContentController c, WKScriptMessage message)
        { _onMessage?.Invoke(message?.FrameInfo, message?.Body?.ToString(), message?.FrameInfo?.MainFrame == true); }
    }
}
