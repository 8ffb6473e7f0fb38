using System;
using System.IO;
using System.Threading;
using Base;
using Newtonsoft.Json.Linq;

namespace QuameRio.WebView.Automation
{
    /// <summary>
    /// The page console -> diagnostics channel. <see cref="Js"/> relays a page's own console.*
    /// output to the host; <see cref="TryAccept"/> validates and normalizes each relayed message
    /// and caps the number of lines per surface.
    /// </summary>
    public sealed class WebViewPageConsole
    {
        /// <summary>
        /// The page-side half. Keeps the page's own console working, so devtools still see it. The
        /// post function is captured and its global deleted, and a re-entry guard stops a post that
        /// itself logged from recursing forever.
        /// </summary>
        public const string Js = @"
(function () {
    'use strict';
    var post = window.__zalsabexConsolePost;
    try { delete window.__zalsabexConsolePost; } catch (e) { window.__zalsabexConsolePost = undefined; }
    if (window.__zalsabexConsoleCaptured) return;
    if (typeof post !== 'function') return;

    // Tells the per-integration runtime (WebViewRuntime) to stand down: our own chrome
    // page would otherwise report every line twice, once here and once over pageLog.
    window.__zalsabexConsoleCaptured = true;

    function describe(a) {
        try {
            if (a instanceof Error) return (a.stack || (a.name + ': ' + a.message));
            if (typeof a === 'string') return a;
            if (a === undefined) return 'undefined';
            if (a === null) return 'null';
            var s = JSON.stringify(a);
            return s === undefined ? String(a) : s;   // circular, or a host object
        } catch (e) {
            try { return String(a); } catch (e2) { return '[unprintable]'; }
        }
    }

    // Two guards, both because a page must not be able to break the thing watching it:
    // re-entry (a post that logged would recurse forever) and volume (a page in a render
    // loop must not fill the log). The host caps the same channel independently — this
    // side can be deleted by the page, that side cannot.
    var inConsole = false;
    var sent = 0;
    var MAX = 500;

    function report(level, args) {
        if (inConsole || sent > MAX) return;
        sent++;
        inConsole = true;
        try {
            if (sent > MAX) {
                post(JSON.stringify({ t: 'log', level: 'warn', url: location.href,
                                      msg: 'console forwarding stopped after ' + MAX + ' lines' }));
                return;
            }
            var parts = [];
            for (var i = 0; i < args.length; i++) parts.push(describe(args[i]));
            post(JSON.stringify({ t: 'log', level: level, url: location.href,
                                  msg: parts.join(' ') }));
        } catch (e) {
        } finally { inConsole = false; }
    }

    var c = window.console;
    if (!c) return;
    var levels = ['error', 'warn', 'info', 'log', 'debug'];
    for (var i = 0; i < levels.length; i++) {
        (function (level) {
            var original = c[level];
            if (typeof original !== 'function') return;
            c[level] = function () {
                try { original.apply(c, arguments); } catch (e) { }
                report(level, arguments);
            };
        })(levels[i]);
    }
})();
";

        /// <summary>Hard cap on relayed lines per surface. Matches the page-side cap.</summary>
        public const int MaxLines = 500;

        /// <summary>A single message longer than this (in characters) is dropped, not parsed.</summary>
        public const int MaxJsonBytes = 64 * 1024;

        int _accepted;
        int _warnedOversize;

        static bool KnownLevel(string level)
        {
            return level == "error" || level == "warn" || level == "info"
                   || level == "log" || level == "debug";
        }

        /// <summary>
        /// Parse one relayed message. Returns false for anything that is not the console wire shape,
        /// and for every line after the cap.
        /// </summary>
        public bool TryAccept(string json, out string normalized)
        {
            normalized = null;
            // Cheap early refusal once past the cap, before any parsing.
            if (Volatile.Read(in _accepted) > MaxLines) return false;

            if (json == null) return false;
            // The check is on string length in characters, despite the constant's name.
            if (json.Length > MaxJsonBytes)
            {
                // Only the first oversize message in the object's lifetime is logged.
                if (Interlocked.CompareExchange(ref _warnedOversize, 1, 0) == 0)
                    Log.WriteWarning("[webview/console] dropped an oversize console message: {0} chars (cap {1})",
                        json.Length, MaxJsonBytes);
                return false;
            }

            JObject o;
            try
            {
                // Strict parse. Date parsing is off so that date-like strings a page logs are
                // relayed exactly as written; anything after the object rejects the message.
                var reader = new Newtonsoft.Json.JsonTextReader(new StringReader(json))
                {
                    DateParseHandling = Newtonsoft.Json.DateParseHandling.None
                };
                using (reader)
                {
                    o = JObject.Load(reader);
                    // Any token after the object rejects the whole message; None means clean end
                    // of input.
                    if (reader.Read() && reader.TokenType != Newtonsoft.Json.JsonToken.None)
                        return false;
                }
            }
            catch
            {
                return false;
            }

            if (Shape.Str(o["t"]) != "log") return false;

            // The message is what is being measured, so a frame without one carries no signal.
            var msg = Shape.Str(o["msg"]);
            if (msg == null) return false;

            var level = Shape.Str(o["level"]);
            // An unknown or missing level is downgraded to log rather than rejecting the line.
            if (!KnownLevel(level)) level = "log";

            // Counted only after validation, so rejected messages do not use up the cap.
            var count = Interlocked.Increment(ref _accepted);
            if (count > MaxLines)
            {
                // Exactly one caller, the one that reaches 501, gets to emit the stop warning even
                // under concurrency.
                if (count != MaxLines + 1) return false;

                // One warning marks the boundary; everything after is dropped silently rather than
                // drowning the very log the channel exists to fill.
                level = "warn";
                msg = "console forwarding stopped after " + MaxLines + " lines from this surface";
            }

            normalized = new JObject
            {
                ["t"] = "log",
                ["level"] = level,
                ["url"] = Shape.Str(o["url"]) ?? "",
                ["msg"] = msg
            }.ToString(Newtonsoft.Json.Formatting.None);

            return true;
        }
    }
}
