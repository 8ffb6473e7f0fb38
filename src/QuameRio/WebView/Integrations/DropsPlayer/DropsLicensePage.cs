namespace QuameRio.WebView.Integrations.DropsPlayer
{
    /// <summary>
    /// A debug report over the local license journal: every playback start and end that the
    /// reporter writes, newest first.
    ///
    /// <para>Recording is off by default; to fill the report, turn on license tracking in the
    /// Dev settings, play something, and refresh.</para>
    /// </summary>
    internal static class DropsLicensePage
    {
        /// <summary>
        /// Served as one verbatim string, so every double quote inside the markup is written
        /// doubled; a single quote ends the C# literal. The script expects window.zalsabex with
        /// register, ready, refresh and clear, and renders whatever state arrives: missing rows
        /// show the empty notice, and a missing capacity prints 0. The sub line is set through
        /// innerHTML and holds only fixed text plus the capacity, while row values go through
        /// textContent so journal strings are never parsed as markup. Kind maps to the start style
        /// only for exactly 'start'; any other value, including none, gets the end style. Rows
        /// carry data-kind and data-media-track-id so checks can match without relying on column
        /// order. The empty notice is blank while recording is off because the sub line already
        /// explains it. Resume triggers a refresh because the journal may have grown while the page
        /// was away; ready announces version 1 last, after the handlers are registered.
        /// </summary>
        public const string Html = @"
<style>
  :root { color-scheme: dark; }
  body { margin:0; padding:16px; background:#141414; color:#e8e8e8;
         font:13px/1.45 -apple-system, 'Segoe UI', Roboto, sans-serif; }
  h1 { font-size:15px; margin:0 0 4px; font-weight:600; }
  .sub { color:#9a9a9a; margin:0 0 12px; }
  .bar { display:flex; gap:8px; margin-bottom:12px; }
  button { background:#2a2a2a; color:#e8e8e8; border:1px solid #3a3a3a; border-radius:6px;
           padding:6px 12px; font:inherit; cursor:pointer; }
  button:hover { background:#333; }
  .off { color:#e0a030; }
  .wrap { overflow-x:auto; }
  table { border-collapse:collapse; width:100%; white-space:nowrap; }
  th, td { text-align:left; padding:5px 10px 5px 0; border-bottom:1px solid #262626; }
  th { color:#9a9a9a; font-weight:500; position:sticky; top:0; background:#141414; }
  td.id { font-family:ui-monospace, Menlo, Consolas, monospace; font-size:12px; color:#bdbdbd; }
  td.num { text-align:right; font-variant-numeric:tabular-nums; }
  .start { color:#7dc47d; } .end { color:#7da8c4; }
  .empty { color:#9a9a9a; padding:24px 0; }
</style>

<h1>Drops license report</h1>
<p class='sub' id='sub' data-automationid='dropslicense_sub'></p>
<div class='bar'>
  <button id='refresh' data-automationid='dropslicense_refresh'>Refresh</button>
  <button id='clear' data-automationid='dropslicense_clear'>Clear</button>
</div>
<div class='wrap'>
  <table>
    <thead><tr>
      <th>Time (UTC)</th><th>Event</th><th>Vendor</th>
      <th>Media track</th><th>Zalsabex track</th><th>Played ms</th><th>Drop ms</th>
    </tr></thead>
    <tbody id='rows' data-automationid='dropslicense_rows'></tbody>
  </table>
</div>
<div class='empty' id='empty' data-automationid='dropslicense_empty' hidden></div>

<script>
(function () {
  'use strict';

  function cell(row, text, cls) {
    var td = document.createElement('td');
    if (cls) td.className = cls;
    td.textContent = text || '';
    row.appendChild(td);
  }

  function render(s) {
    s = s || {};
    var rows = s.rows || [];

    // An empty table means nothing without this: recording defaults to off, and the
    // most likely reason for no rows is that nobody turned it on.
    document.getElementById('sub').innerHTML = s.enabled
      ? ('Recording is on. Showing the most recent ' + (s.capacity || 0) + ' events, newest first.')
      : ""<span class='off'>Recording is off.</span> Turn on license tracking in Settings &gt; Dev, then play a drop."";

    var body = document.getElementById('rows');
    body.textContent = '';
    for (var i = 0; i < rows.length; i++) {
      var r = rows[i];
      var tr = document.createElement('tr');
      // Addressable, and carrying the two facts a check actually asks about: which kind
      // of event this is and which track it names. Without them the only way to read this
      // table from outside is to scrape cell text positionally, which breaks the first
      // time a column moves.
      tr.setAttribute('data-automationid', 'dropslicense_row');
      tr.setAttribute('data-kind', r.kind || '');
      tr.setAttribute('data-media-track-id', r.mediaTrackId || '');
      cell(tr, r.at);
      var k = document.createElement('td');
      k.className = (r.kind === 'start' ? 'start' : 'end');
      k.textContent = r.kind || '';
      tr.appendChild(k);
      cell(tr, r.vendor);
      cell(tr, r.mediaTrackId, 'id');
      cell(tr, r.zalsabexTrackId, 'id');
      cell(tr, r.playedMs, 'num');
      cell(tr, r.dropMs, 'num');
      body.appendChild(tr);
    }

    var empty = document.getElementById('empty');
    empty.hidden = rows.length > 0;
    empty.textContent = s.enabled ? 'Nothing reported yet.' : '';
  }

  document.getElementById('refresh').addEventListener('click', function () { window.zalsabex.refresh(); });
  document.getElementById('clear').addEventListener('click', function () { window.zalsabex.clear(); });

  window.zalsabex.register({
    onStateChanged: render,
    onResume: function () { window.zalsabex.refresh(); },   // it went stale while away
    onSuspend: function () { },
    onClose: function () { }
  });

  window.zalsabex.ready({ version: 1 });
})();
</script>
";
    }
}
