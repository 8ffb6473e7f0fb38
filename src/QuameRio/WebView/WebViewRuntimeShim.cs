namespace QuameRio.WebView;

/// <summary>
/// The page runtime every WebView integration document gets ahead of its generated shim
/// (<see cref="WebViewBootstrap"/>): <c>window.ZalsabexRuntime.install(spec)</c>, which the shim
/// calls with the integration's name, contract, hash, method names and state channel, and which
/// puts the page's API on <c>window.zalsabex</c>.
/// </summary>
/// <remarks>
/// The API the page sees: <c>register(impl)</c>, <c>contract</c>, one function per method that
/// posts <c>{method, args}</c> to the shell (<see cref="WebViewConnection.Dispatch"/>), <c>__post</c>
/// for the boot harness's own wire words, and <c>__invoke(name, args)</c>, the shell's way in
/// (<see cref="WebViewInstance"/>'s sends). A send on the state channel is a
/// <see cref="Zendazo.DeltaMessage"/> from <see cref="StateSync"/>: the runtime keeps the nodes by
/// id, applies adds and evictions, rebuilds the state from the root and hands it to the page; a
/// gap in seq asks the shell for a full snapshot. The shell's ping is answered with pong.
/// Messages go out through the platform's channel: WebView2's <c>chrome.webview</c> or the
/// WebKit message handler named <c>zalsabex</c>.
/// </remarks>
public static class WebViewRuntimeShim
{
    public const string Text =
"window.ZalsabexRuntime = {\n" +
"  install: function (spec) {\n" +
"    var impl = null, nodes = {}, seq = 0, state = null;\n" +
"    function post(msg) {\n" +
"      var j = JSON.stringify(msg);\n" +
"      if (window.chrome && window.chrome.webview && window.chrome.webview.postMessage) window.chrome.webview.postMessage(j);\n" +
"      else if (window.webkit && window.webkit.messageHandlers && window.webkit.messageHandlers.zalsabex) window.webkit.messageHandlers.zalsabex.postMessage(j);\n" +
"    }\n" +
"    function call(name, args) {\n" +
"      if (impl && typeof impl[name] === 'function') impl[name](args);\n" +
"    }\n" +
"    function value(v, built) {\n" +
"      return (v && typeof v === 'object' && v['$ref'] !== undefined) ? node(String(v['$ref']), built) : v;\n" +
"    }\n" +
"    function node(id, built) {\n" +
"      if (built.hasOwnProperty(id)) return built[id];\n" +
"      var n = nodes[id];\n" +
"      if (!n) return null;\n" +
"      var out, k, i;\n" +
"      if (typeof n['$t'] === 'string' && n['$t'].slice(-2) === '[]') {\n" +
"        out = built[id] = [];\n" +
"        for (i = 0; i < (n.items || []).length; i++) out.push(value(n.items[i], built));\n" +
"      } else {\n" +
"        out = built[id] = { '$id': +id };\n" +
"        for (k in n) if (n.hasOwnProperty(k)) out[k] = k === '$t' ? n[k] : value(n[k], built);\n" +
"      }\n" +
"      return out;\n" +
"    }\n" +
"    function applyState(m) {\n" +
"      if (!m) return;\n" +
"      if (m.reset) nodes = {};\n" +
"      else if (m.seq !== seq + 1) { post({ method: 'requestFullState', args: null }); return; }\n" +
"      seq = m.seq;\n" +
"      var id, i;\n" +
"      for (id in m.add) if (m.add.hasOwnProperty(id)) nodes[id] = m.add[id];\n" +
"      for (i = 0; i < (m.evict || []).length; i++) delete nodes[String(m.evict[i])];\n" +
"      state = node(String(m.root), {});\n" +
"      call(spec.stateChannel, state);\n" +
"    }\n" +
"    var api = {\n" +
"      contract: { integration: spec.integration, version: spec.contract, hash: spec.contractHash },\n" +
"      register: function (page) {\n" +
"        impl = page;\n" +
"        if (state !== null && spec.stateChannel) call(spec.stateChannel, state);\n" +
"      },\n" +
"      __post: post,\n" +
"      __invoke: function (name, args) {\n" +
"        if (spec.stateChannel && name === spec.stateChannel) { applyState(args); return; }\n" +
"        if (name === 'ping') { post({ method: 'pong', args: null }); return; }\n" +
"        call(name, args);\n" +
"      }\n" +
"    };\n" +
"    (spec.methods || []).forEach(function (name) {\n" +
"      api[name] = function (args) { post({ method: name, args: args === undefined ? null : args }); };\n" +
"    });\n" +
"    window.zalsabex = api;\n" +
"    return api;\n" +
"  }\n" +
"};\n";
}
