using System;
using System.Threading;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts.Declarations {
    /// <summary>Group "broo".</summary>
    internal sealed class BrooWebViewBits : IBrooWebViewBits, ITypedBitGroup {
        /// <summary>Path of this typed bit group.</summary>
        public string Path { get { return "zalsabex.broo"; } }
        /// <summary>Enables measurements of UI performance</summary>
        public bool UiPerf { get { return BitsRuntime.GetBool("zalsabex.broo.ui_perf", false); } }
        /// <summary>Logs WebView2 console messages, ui performance, and other browser info</summary>
        public bool WebviewConsole { get { return BitsRuntime.GetBool("zalsabex.broo.webview_console", false); } }
        /// <summary>EXTREMELY verbose logging</summary>
        public bool WebviewConsoleVerbose { get { return BitsRuntime.GetBool("zalsabex.broo.webview_console_verbose", false); } }
        /// <summary>Emits WebView bring-up timing trace from outside the WebView process — JS environment snapshots at DOMContentLoaded and at network-idle, WebView process-exit info, retry-suppression events. Designed to correlate slow first-paint against CPU/disk pressure. Off by default.</summary>
        public bool WebviewBringupTrace { get { return BitsRuntime.GetBool("zalsabex.broo.webview_bringup_trace", false); } }
        /// <summary>WebView bring-up idle time in milliseconds (at least 0).</summary>
        public int WebviewBringupIdleMs { get { return BitsRuntime.GetIntClamped("zalsabex.broo.webview_bringup_idle_ms", 3000, 0, int.MaxValue, null); } }
        /// <summary>Subscribe to changes to any flag in this group on the given SynchronizationContext.</summary>
        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged) {
            // A null callback throws before any subscription is made.
            if (onAnyChanged == null) throw new ArgumentNullException("onAnyChanged");
            // Watches all five keys, including webview_bringup_idle_ms. The subscription reports
            // raw changes, while the getter clamps that value to at least 0, so a subscriber
            // should re-read the property rather than trust the raw value.
            return new CompositeSubscription(new List<IDisposable> {
                BitsRuntime.SubscribeRaw("zalsabex.broo.ui_perf", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broo.webview_console", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broo.webview_console_verbose", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broo.webview_bringup_trace", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broo.webview_bringup_idle_ms", context, onAnyChanged)
            });
        }
    }
}
