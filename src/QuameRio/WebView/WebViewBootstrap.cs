namespace QuameRio.WebView;

/// <summary>
/// Composes the script every WebView integration document runs ahead of its own output.
/// </summary>
/// <remarks>
/// What it stamps, in order: the secure-context polyfills, then — in the top frame only and
/// once per document — the theme overlay (<see cref="WebViewTheme"/>), the page runtime
/// (<see cref="WebViewRuntimeShim"/>) and the integration's generated shim.
/// </remarks>
public static class WebViewBootstrap
{
    /// <summary>The window-global that marks a document as already bootstrapped.</summary>
    public const string Marker = "__zalsabexBootstrapped";

    /// <summary>Everything a WebView integration document needs beneath its own output, in
    /// the order it must run: the polyfills, then the theme, the runtime and
    /// <paramref name="shimJs"/> (the generated API bind). Null when there is no shim.</summary>
    public static string? For(string shimJs)
    {
        // Without a shim no bootstrap is emitted, not even the polyfills.
        if (string.IsNullOrEmpty(shimJs)) return null;

        return
// The secure-context polyfills are the first statement, ahead of everything else, and do
// not depend on the guards below.
SecureContextPolyfills +
// Only the top frame gets the bridge.
"(function(){\n" +
"  try { if (window.top !== window.self) return; } catch (e) { return; }\n" +
// Only load once per document: a repeat pass would re-declare what the first installed.
"  if (window.__zalsabexBootstrapped) return;\n" +
"  window.__zalsabexBootstrapped = true;\n" +
WebViewTheme.Script + "\n\n" +
WebViewRuntimeShim.Text +
"\n" + shimJs + "\n" +
"})();\n";
    }

    // ---------- secure-context polyfills ----------

    /// <summary>
    /// <c>crypto.randomUUID</c>, where the host engine lacks it but has
    /// <c>crypto.getRandomValues</c>. Engines that have the real thing are left untouched.
    /// </summary>
    internal const string SecureContextPolyfills =
"(function(){\n" +
"  try {\n" +
"    if (typeof crypto === 'undefined' || !crypto.getRandomValues) return;\n" +
"    if (typeof crypto.randomUUID === 'function') return;\n" +
"    var hex = [];\n" +
"    for (var i = 0; i < 256; i++) hex[i] = (i + 256).toString(16).slice(1);\n" +
"    var impl = function randomUUID() {\n" +
"      var b = new Uint8Array(16);\n" +
"      crypto.getRandomValues(b);\n" +
"      b[6] = (b[6] & 15) | 64;\n" +
"      b[8] = (b[8] & 63) | 128;\n" +
"      return hex[b[0]] + hex[b[1]] + hex[b[2]] + hex[b[3]] + '-' +\n" +
"             hex[b[4]] + hex[b[5]] + '-' + hex[b[6]] + hex[b[7]] + '-' +\n" +
"             hex[b[8]] + hex[b[9]] + '-' + hex[b[10]] + hex[b[11]] +\n" +
"             hex[b[12]] + hex[b[13]] + hex[b[14]] + hex[b[15]];\n" +
"    };\n" +
// A plain assignment may not take; fall back to defining the property.
"    try { crypto.randomUUID = impl; } catch (e) {}\n" +
"    if (typeof crypto.randomUUID !== 'function') {\n" +
"      try { Object.defineProperty(crypto, 'randomUUID',\n" +
"            { value: impl, configurable: true, writable: true }); } catch (e) {}\n" +
"    }\n" +
"  } catch (e) { /* a polyfill must never be why a page fails to start */ }\n" +
"})();\n";
}
