using Zendazo;
using System;
using System.Runtime.CompilerServices;

namespace QuameRio.WebView.BitsEditor;

internal static class BitsEditorRegistration
{
    /// <summary>
    /// The shim throws unless ZalsabexRuntime is already on the window, so the runtime script has to
    /// be injected before it.
    /// </summary>
    private const string ShimScript = "(function () {\r\n" +
        "  if (!window.ZalsabexRuntime) throw new Error('zalsabex: ZalsabexRuntime not injected before shim');\r\n" +
        "  window.ZalsabexRuntime.install({\r\n" +
        "    integration: 'bits',\r\n" +
        "    contract: '1.2.0',\r\n" +
        "    contractHash: '9d1d59259aed0d64',\r\n" +
        "    methods: ['setOverride', 'clearOverride', 'restart', 'refreshBits', 'applyPreset', 'ready', 'fail', 'pageLog', 'playbackStopped', 'ping', 'pong', 'localize', 'requestFullState'],\r\n" +
        "    stateChannel: 'onStateChanged'\r\n" +
        "  });\r\n" +
        "})();\r\n";

    [ModuleInitializer]
    internal static void Init() => WebViewRegistry.Register(
        "app://bits",
        () => new BitsEditorConnection(),
        ShimScript, WebViewIntegrationCardinality.Single, "1.2.0");
}
