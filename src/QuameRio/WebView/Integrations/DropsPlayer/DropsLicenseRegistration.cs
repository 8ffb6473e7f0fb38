/*
 * Registers the inline drops license report page once, when the assembly loads. The sentinel URL,
 * a factory for DropsLicenseConnection, that connection's shim script and contract version, and
 * the page markup all go to WebViewRegistry.RegisterInline in one call. In the page, render takes
 * a state object with enabled, capacity and rows and redraws the subtitle, table and empty message
 * from it. The Refresh and Clear buttons call back through window.zalsabex. A missing state or
 * rows array renders as an empty table, and a missing capacity reads as 0: with enabled true and
 * capacity 200 the subtitle says "Showing the most recent 200 events", and with no capacity it
 * says 0.
 */
using Zendazo;

namespace QuameRio.WebView.Integrations.DropsPlayer;

/// <summary>
/// Init is the only member, and it exists for the module initializer.
/// </summary>
internal static class DropsLicenseRegistration
{
    /// <summary>
    /// ModuleInitializer makes the runtime call Init once, before any other code in this assembly
    /// runs, so the registration happens without any explicit caller. For the attribute to be
    /// valid, the method must stay static, parameterless, void and accessible within the module. In
    /// the script, render empties the tbody by setting its textContent to '' before appending rows,
    /// so repeated deliveries never add duplicate rows. The empty message is hidden whenever at
    /// least one row exists, and each missing row field shows as an empty cell because cell writes
    /// text || ''.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        // The shim and the contract version come from the generated partial class, so the page and
        // the connection share one contract. The page is a singleton. The script rebuilds the
        // whole tbody on every state change. Cell values are set with textContent, so ids and
        // vendors are never parsed as markup. Only the subtitle uses innerHTML, and it gets fixed
        // text plus the capacity number. Every row carries data-kind and data-media-track-id
        // attributes, so checks can find events without reading cells by position. Any kind other
        // than 'start' gets the 'end' colour. When recording is off the empty message stays blank,
        // because the subtitle already explains why. onResume asks for a refresh, since events may
        // have been recorded while the page was hidden. ready is called last, after register, so
        // state can reach the render handler from the first delivery.
        WebViewRegistry.RegisterInline(
            sentinelUrl: "app://dropslicense",
            create: () => new DropsLicenseConnection(),
            shimJs: DropsLicenseConnection.ShimJs,
            pageHtml: "\n"
                + "<style>\n"
                + "  :root { color-scheme: dark; }\n"
                + "  body { margin:0; padding:16px; background:#141414; color:#e8e8e8;\n"
                + "         font:13px/1.45 -apple-system, 'Segoe UI', Roboto, sans-serif; }\n"
                + "  h1 { font-size:15px; margin:0 0 4px; font-weight:600; }\n"
                + "  .sub { color:#9a9a9a; margin:0 0 12px; }\n"
                + "  .bar { display:flex; gap:8px; margin-bottom:12px; }\n"
                + "  button { background:#2a2a2a; color:#e8e8e8; border:1px solid #3a3a3a; border-radius:6px;\n"
                + "           padding:6px 12px; font:inherit; cursor:pointer; }\n"
                + "  button:hover { background:#333; }\n"
                + "  .off { color:#e0a030; }\n"
                + "  .wrap { overflow-x:auto; }\n"
                + "  table { border-collapse:collapse; width:100%; white-space:nowrap; }\n"
                + "  th, td { text-align:left; padding:5px 10px 5px 0; border-bottom:1px solid #262626; }\n"
                + "  th { color:#9a9a9a; font-weight:500; position:sticky; top:0; background:#141414; }\n"
                + "  td.id { font-family:ui-monospace, Menlo, Consolas, monospace; font-size:12px; color:#bdbdbd; }\n"
                + "  td.num { text-align:right; font-variant-numeric:tabular-nums; }\n"
                + "  .start { color:#7dc47d; } .end { color:#7da8c4; }\n"
                + "  .empty { color:#9a9a9a; padding:24px 0; }\n"
                + "</style>\n"
                + "\n"
                + "<h1>Drops license report</h1>\n"
                + "<p class='sub' id='sub' data-automationid='dropslicense_sub'></p>\n"
                + "<div class='bar'>\n"
                + "  <button id='refresh' data-automationid='dropslicense_refresh'>Refresh</button>\n"
                + "  <button id='clear' data-automationid='dropslicense_clear'>Clear</button>\n"
                + "</div>\n"
                + "<div class='wrap'>\n"
                + "  <table>\n"
                + "    <thead><tr>\n"
                + "      <th>Time (UTC)</th><th>Event</th><th>Vendor</th>\n"
                + "      <th>Media track</th><th>Zalsabex track</th><th>Played ms</th><th>Drop ms</th>\n"
                + "    </tr></thead>\n"
                + "    <tbody id='rows' data-automationid='dropslicense_rows'></tbody>\n"
                + "  </table>\n"
                + "</div>\n"
                + "<div class='empty' id='empty' data-automationid='dropslicense_empty' hidden></div>\n"
                + "\n"
                + "<script>\n"
                + "(function () {\n"
                + "  'use strict';\n"
                + "\n"
                + "  function cell(row, text, cls) {\n"
                + "    var td = document.createElement('td');\n"
                + "    if (cls) td.className = cls;\n"
                + "    td.textContent = text || '';\n"
                + "    row.appendChild(td);\n"
                + "  }\n"
                + "\n"
                + "  function render(s) {\n"
                + "    s = s || {};\n"
                + "    var rows = s.rows || [];\n"
                + "\n"
                + "    // An empty table means nothing without this: recording defaults to off, and the\n"
                + "    // most likely reason for no rows is that nobody turned it on.\n"
                + "    document.getElementById('sub').innerHTML = s.enabled\n"
                + "      ? ('Recording is on. Showing the most recent ' + (s.capacity || 0) + ' events, newest first.')\n"
                + "      : \"<span class='off'>Recording is off.</span> Turn on license tracking in Settings &gt; Dev, then play a drop.\";\n"
                + "\n"
                + "    var body = document.getElementById('rows');\n"
                + "    body.textContent = '';\n"
                + "    for (var i = 0; i < rows.length; i++) {\n"
                + "      var r = rows[i];\n"
                + "      var tr = document.createElement('tr');\n"
                + "      // Addressable, and carrying the two facts a check actually asks about: which kind\n"
                + "      // of event this is and which track it names. Without them the only way to read this\n"
                + "      // table from outside is to scrape cell text positionally, which breaks the first\n"
                + "      // time a column moves.\n"
                + "      tr.setAttribute('data-automationid', 'dropslicense_row');\n"
                + "      tr.setAttribute('data-kind', r.kind || '');\n"
                + "      tr.setAttribute('data-media-track-id', r.mediaTrackId || '');\n"
                + "      cell(tr, r.at);\n"
                + "      var k = document.createElement('td');\n"
                + "      k.className = (r.kind === 'start' ? 'start' : 'end');\n"
                + "      k.textContent = r.kind || '';\n"
                + "      tr.appendChild(k);\n"
                + "      cell(tr, r.vendor);\n"
                + "      cell(tr, r.mediaTrackId, 'id');\n"
                + "      cell(tr, r.zalsabexTrackId, 'id');\n"
                + "      cell(tr, r.playedMs, 'num');\n"
                + "      cell(tr, r.dropMs, 'num');\n"
                + "      body.appendChild(tr);\n"
                + "    }\n"
                + "\n"
                + "    var empty = document.getElementById('empty');\n"
                + "    empty.hidden = rows.length > 0;\n"
                + "    empty.textContent = s.enabled ? 'Nothing reported yet.' : '';\n"
                + "  }\n"
                + "\n"
                + "  document.getElementById('refresh').addEventListener('click', function () { window.zalsabex.refresh(); });\n"
                + "  document.getElementById('clear').addEventListener('click', function () { window.zalsabex.clear(); });\n"
                + "\n"
                + "  window.zalsabex.register({\n"
                + "    onStateChanged: render,\n"
                + "    onResume: function () { window.zalsabex.refresh(); },   // it went stale while away\n"
                + "    onSuspend: function () { },\n"
                + "    onClose: function () { }\n"
                + "  });\n"
                + "\n"
                + "  window.zalsabex.ready({ version: 1 });\n"
                + "})();\n"
                + "</script>\n",
            cardinality: Zendazo.WebViewIntegrationCardinality.Singleton,
            contractVersion: DropsLicenseConnection.ContractVersionConst);
    }
}
