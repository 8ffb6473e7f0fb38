using System;
using System.Text;
using Base;

namespace Eldelin {
    // Boot harness for served HTML documents. A black background goes into the
    // head. A splash goes on top of the page: the brand mark, an error message
    // with retry and close buttons, and a step trace. The splash is removed on
    // the page's first ready signal.

    public static class WebUiBoot {
        // The Zalsabex mark (jelly.cs) is self-sufficient: it is the brand, which
        // appears exactly once, centred.
        const string Svg = "<svg id='zalsabex-boot-jelly' viewBox='0 0 100 100' aria-hidden='true'><path d='M55.53 5.33C28.35 4.49 5.82 24.74 5.82 50.02C5.82 75.3 28.35 95.55 55.53 94.7Z'/><rect class='b1' x='61.5' y='16' width='7' height='68' rx='3.5'/><rect class='b2' x='74.5' y='10' width='7' height='80' rx='3.5'/><rect class='b3' x='87.5' y='29' width='7' height='42' rx='3.5'/></svg>";

        // Native close button. show() and fail() can replace its aria-label with the
        // host's localization. Hidden until the host's bridge is reachable.
        const string Close =
            "<button id='zalsabex-boot-close' type='button' aria-label='Close' hidden>" +
                "<svg viewBox='0 0 32 32' aria-hidden='true'><path d='M9 9L23 23M23 9L9 23'/></svg>" +
            "</button>";

        // Single error presentation, centred, shown by fail().
        // "Try again" stays hidden until the host's bridge is reachable and fail()
        // asked for a retry.
        public const string DefaultMessage = "This feature is not currently available. Please try again later.";
        /// <summary>
        /// fail() with a falsy label leaves the markup's own button text in place.
        /// </summary>
        public const string DefaultRetryLabel = "Try again";

        /// <summary>
        /// This markup carries its own copy of the default text and label. Editing DefaultMessage
        /// or DefaultRetryLabel does not change what the page shows.
        /// </summary>
        const string Message =
            "<div id='zalsabex-boot-msg' hidden>" +
                "<p id='zalsabex-boot-text'>This feature is not currently available. Please try again later.</p>" +
                "<button id='zalsabex-boot-retry' type='button' hidden>Try again</button>" +
            "</div>";

        // Instrumentation. Hidden until step() is called: one line naming the step
        // and a thin bar that fills left to right over the step's time window.
        const string Steps =
            "<div id='zalsabex-boot-steps' hidden>" +
                "<div id='zalsabex-boot-bar'><i></i></div>" +
                "<pre id='zalsabex-boot-trace'></pre>" +
            "</div>";

        // The black page background the harness head puts in first.
        const string Bg = "html,body{background:#000}";

        /// <summary>
        /// The z-index is one below the 32-bit maximum, so the splash sits above any ordinary page
        /// layer.
        /// </summary>
        const string Css =
            "#zalsabex-boot{position:fixed;top:0;right:0;bottom:0;left:0;" +
                "z-index:2147483646;background:#000;" +
                "display:flex;align-items:center;justify-content:center;" +
                // No fade IN: the page's first frame is the splash, and a fade-in would
                // begin from nothing - that flash is the whole thing Bg exists to kill.
                // The fade on removal softens the hand-off to the page, and is the single
                // place #zalsabex-boot stops meaning the splash.
                "transition:opacity .15s linear}" +
            "#zalsabex-boot.zalsabex-boot-out{opacity:0;pointer-events:none}" +
            "#zalsabex-boot svg{width:50px;height:50px;fill:#fff}" +
            "#zalsabex-boot rect{transform-box:fill-box;transform-origin:center;" +
                "animation:.72s linear infinite}" +
            "#zalsabex-boot .b1{animation-name:rb1}#zalsabex-boot .b2{animation-name:rb2}" +
            "#zalsabex-boot .b3{animation-name:rb3}" +
            "@keyframes rb1{0%{transform:scaleY(.705)}4.2%{transform:scaleY(.712)}8.3%{transform:scaleY(.744)}12.5%{transform:scaleY(.808)}16.7%{transform:scaleY(.823)}20.8%{transform:scaleY(.817)}25%{transform:scaleY(.794)}29.2%{transform:scaleY(.735)}33.3%{transform:scaleY(.631)}37.5%{transform:scaleY(.571)}41.7%{transform:scaleY(.558)}45.8%{transform:scaleY(.568)}50%{transform:scaleY(.607)}54.2%{transform:scaleY(.704)}58.3%{transform:scaleY(.878)}62.5%{transform:scaleY(.978)}66.7%{transform:scaleY(.999)}70.8%{transform:scaleY(.992)}75%{transform:scaleY(.964)}79.2%{transform:scaleY(.892)}83.3%{transform:scaleY(.765)}87.5%{transform:scaleY(.692)}91.7%{transform:scaleY(.676)}95.8%{transform:scaleY(.686)}100%{transform:scaleY(.705)}}" +
            "@keyframes rb2{0%{transform:scaleY(.837)}4.2%{transform:scaleY(.834)}8.3%{transform:scaleY(.822)}12.5%{transform:scaleY(.791)}16.7%{transform:scaleY(.737)}20.8%{transform:scaleY(.706)}25%{transform:scaleY(.699)}29.2%{transform:scaleY(.706)}33.3%{transform:scaleY(.733)}37.5%{transform:scaleY(.799)}41.7%{transform:scaleY(.917)}45.8%{transform:scaleY(.985)}50%{transform:scaleY(.999)}54.2%{transform:scaleY(.991)}58.3%{transform:scaleY(.958)}62.5%{transform:scaleY(.875)}66.7%{transform:scaleY(.728)}70.8%{transform:scaleY(.643)}75%{transform:scaleY(.624)}79.2%{transform:scaleY(.629)}83.3%{transform:scaleY(.648)}87.5%{transform:scaleY(.695)}91.7%{transform:scaleY(.778)}95.8%{transform:scaleY(.827)}100%{transform:scaleY(.837)}}" +
            "@keyframes rb3{0%{transform:scaleY(.546)}4.2%{transform:scaleY(.557)}8.3%{transform:scaleY(.597)}12.5%{transform:scaleY(.697)}16.7%{transform:scaleY(.875)}20.8%{transform:scaleY(.977)}25%{transform:scaleY(.999)}29.2%{transform:scaleY(.987)}33.3%{transform:scaleY(.941)}37.5%{transform:scaleY(.825)}41.7%{transform:scaleY(.62)}45.8%{transform:scaleY(.501)}50%{transform:scaleY(.475)}54.2%{transform:scaleY(.483)}58.3%{transform:scaleY(.515)}62.5%{transform:scaleY(.593)}66.7%{transform:scaleY(.734)}70.8%{transform:scaleY(.815)}75%{transform:scaleY(.832)}79.2%{transform:scaleY(.826)}83.3%{transform:scaleY(.801)}87.5%{transform:scaleY(.738)}91.7%{transform:scaleY(.625)}95.8%{transform:scaleY(.561)}100%{transform:scaleY(.546)}}" +
            "#zalsabex-boot-close{position:absolute;top:16px;right:16px;width:56px;height:56px;" +
                "padding:0;margin:0;border:0;background:transparent;color:inherit;" +
                "-webkit-appearance:none;appearance:none;cursor:pointer;" +
                "-webkit-tap-highlight-color:transparent;" +
                "display:flex;align-items:center;justify-content:center}" +
            "#zalsabex-boot-close[hidden]{display:none}" +
            "#zalsabex-boot-close svg{width:24px;height:24px;fill:none;stroke:#fff;" +
                "stroke-width:2;stroke-linecap:round}" +
            // Mobile only (width <=700px): a smaller close button closer to the corner.
            // Tablet/desktop keep 56px at the corner.
            "@media (max-width:700px){" +
                "#zalsabex-boot-close{top:8px;right:8px;width:40px;height:40px}" +
                "#zalsabex-boot-close svg{width:20px;height:20px}" +
            "}" +
            "#zalsabex-boot-msg{" +
                "display:flex;flex-direction:column;align-items:center;" +
                "max-width:420px;padding:0 32px;text-align:center;" +
                "font-family:-apple-system,BlinkMacSystemFont,'Segoe UI',Roboto,Helvetica,Arial,sans-serif}" +
            "#zalsabex-boot-msg[hidden]{display:none}" +
            "#zalsabex-boot.zalsabex-boot-error #zalsabex-boot-jelly{display:none}" +
            "#zalsabex-boot-text{margin:0;color:#fff;font-size:16px;line-height:1.45;" +
                // Centered by container; no special justification.
                "white-space:pre-wrap;overflow-wrap:break-word}" +
            "#zalsabex-boot-retry{" +
                // Primary button look: 40px tall, pill-shaped outline.
                // Local styling only; does not depend on AppSDK classes.
                "margin:24px 0 0;padding:0 24px;height:40px;min-width:120px;" +
                "border:1px solid rgba(255,255,255,.4);border-radius:20px;background:transparent;color:#fff;" +
                "font:inherit;font-size:15px;line-height:38px;" +
                "-webkit-appearance:none;appearance:none;cursor:pointer;" +
                "-webkit-tap-highlight-color:transparent}" +
            "#zalsabex-boot-retry[hidden]{display:none}" +
            "#zalsabex-boot-steps{position:absolute;left:0;right:0;bottom:0;padding:10px 12px;" +
                "font:11px/1.35 ui-monospace,SFMono-Regular,Menlo,monospace;" +
                "color:rgba(255,255,255,.72);background:rgba(0,0,0,.55);" +
                "text-align:left;pointer-events:none}" +
            "#zalsabex-boot-steps[hidden]{display:none}" +
            "#zalsabex-boot-bar{height:2px;margin:0 0 8px;background:rgba(255,255,255,.18);overflow:hidden}" +
            "#zalsabex-boot-bar>i{display:block;height:100%;width:100%;background:#7574f3;" +
                // scaleX rather than animating width: a transform is the cheap one.
                "transform:scaleX(0);transform-origin:left center}" +
            "#zalsabex-boot-trace{margin:0;white-space:pre-wrap;word-break:break-word}";

        /// <summary>
        /// done() fades the splash and only removes it 200ms later, which outlasts the .15s opacity
        /// transition. The pending removal captures tick. attach(), called by show() and fail(),
        /// bumps tick, so a show or fail inside that window keeps the splash. A ready signal after
        /// removal is still ignored, because gone stays 1 until attach() resets it.
        /// </summary>
        const string Js =
            "(function(){" +
            "var D=document,gone=0,err=0,retry=0,bridged=0,tick=0,el=null,css=null,bg=null;" +
            "function grab(){el=el||D.getElementById('zalsabex-boot');css=css||D.getElementById('zalsabex-boot-css');bg=bg||D.getElementById('zalsabex-boot-bg')}" +
            "function drop(n){if(n&&n.parentNode)n.parentNode.removeChild(n)}" +
            "function paint(){if(el)el.className=(gone?'zalsabex-boot-out':'')+(err?' zalsabex-boot-error':'')}" +
            // The message follows err alone. The close button shows once the host's
            // bridge is reachable; the retry button also needs fail() to have asked
            // for a retry.
            "function controls(){" +
            "var m=D.getElementById('zalsabex-boot-msg')," +
                "b=D.getElementById('zalsabex-boot-close')," +
                "y=D.getElementById('zalsabex-boot-retry');" +
            "if(m){if(err)m.removeAttribute('hidden');else m.setAttribute('hidden','')}" +
            "if(b){if(bridged)b.removeAttribute('hidden');else b.setAttribute('hidden','')}" +
            // retry-able error: visible only after fail(_,1,_) was called AND bridged.
            // Kept separate from the error message visibility (which follows err alone)
            // so error paths that pass no retry arg still show their message.
            "if(y){if(bridged&&retry)y.removeAttribute('hidden');else y.setAttribute('hidden','')}}" +
            // Puts the harness back into the document if it was removed, and cancels a
            // pending removal.
            "function attach(){grab();++tick;gone=0;" +
            "if(bg&&!bg.parentNode)(D.head||D.documentElement).appendChild(bg);" +
            "if(css&&!css.parentNode)(D.head||D.documentElement).appendChild(css);" +
            "if(el&&!el.parentNode)(D.body||D.documentElement).appendChild(el)}" +
            "function done(){" +
            "grab();" +
            // Single-shot per document: a second ready is a no-op.
            "if(gone)return;" +
            "gone=1;var t=++tick;paint();" +
            "setTimeout(function(){if(t!==tick)return;" +
            "err=0;retry=0;controls();paint();drop(el);drop(css);drop(bg)},200)}" +
            // show(cl) re-attaches the splash and clears any error; cl, when given,
            // becomes the close button's label.
            "function show(cl){err=0;retry=0;attach();setclose(cl);" +
            "controls();paint()}" +
            "function setclose(cl){if(!cl)return;" +
            "var b=D.getElementById('zalsabex-boot-close');" +
            "if(b)b.setAttribute('aria-label',cl)}" +
            // Lets an error page name the failure and say what to do. retry truthy
            // means the same URL is worth asking again (the backend may come back),
            // and shows the retry button once the bridge is up. rl / cl override
            // the retry and close labels.
            "function fail(m,r,rl,cl){attach();err=1;retry=r?1:0;" +
            "var t=D.getElementById('zalsabex-boot-text');if(t&&m)t.textContent=m;" +
            "var y=D.getElementById('zalsabex-boot-retry');" +
            "if(y&&rl)y.textContent=rl;" +
            "setclose(cl);" +
            "controls();paint()}" +
            "function step(label,windowMs,trace){try{grab();" +
            "var s=D.getElementById('zalsabex-boot-steps');if(!s)return;s.removeAttribute('hidden');" +
            "var t=D.getElementById('zalsabex-boot-trace');if(t)t.textContent=(trace||label||'');" +
            "var f=D.querySelector('#zalsabex-boot-bar>i');if(!f)return;" +
            // A transition start is sampled on the next frame, so the fill has to sit
            // at zero on its own before the transition is switched back on.
            "var ms=+windowMs;if(!(ms>0))ms=0;" +
            "f.style.transition='none';f.style.transform='scaleX(0)';void f.offsetWidth;" +
            "if(ms>0){f.style.transition='transform '+ms+'ms linear';f.style.transform='scaleX(1)'}" +
            "}catch(x){}}" +
            "window.__zalsabexBoot={done:done,show:show,fail:fail,step:step};" +
            // Waits up to ten tries, 200ms apart, for the host's __post bridge, then
            // announces the boot and wires the buttons.
            "function arm(n){" +
            "try{" +
            "var r=window.zalsabex;" +
            "if(!r||typeof r.__post!=='function'){if(n>0)setTimeout(function(){arm(n-1)},200);return}" +
            "bridged=1;" +
            "try{r.__post({method:'" + BootWire + "',args:null})}catch(x){}" +
            "var b=D.getElementById('zalsabex-boot-close');" +
            "if(b)b.onclick=function(e){if(e&&e.preventDefault)e.preventDefault();" +
            "try{r.__post({method:'" + DismissWire + "',args:null})}catch(x){}};" +
            "var y=D.getElementById('zalsabex-boot-retry');" +
            "if(y)y.onclick=function(e){if(e&&e.preventDefault)e.preventDefault();" +
            "try{r.__post({method:'" + RetryWire + "',args:null})}catch(x){}};" +
            // A page that only ever calls fail() gets its already-painted buttons
            // shown here, now that bridged is set.
            "controls()" +
            "}catch(x){}}" +
            "arm(10);" +
            // Defence in depth: the host should call __zalsabexBoot.done on every
            // platform, but if it ever skips, the page would otherwise sit behind
            // the splash forever. Wiring reportReady/ready through done() gives
            // a second safety net at the source. Idempotent: done() is a no-op
            // on repeat calls thanks to the gone guard.
            "try{var r=window.zalsabex,k=r&&typeof r.reportReady=='function'?'reportReady':r&&typeof r.ready=='function'?'ready':0;" +
            "if(k){var o=r[k];r[k]=function(){try{return o.apply(r,arguments)}finally{done()}}}" +
            "}catch(x){}" +
            "})();";

        // The wire words for the parameterless button messages.
        // One spelling shared by the Js above and by WebUi.cs's dispatch.
        public const string DismissWire = "__dismiss";
        /// <summary>
        /// These constants are concatenated into Js at compile time. Renaming one changes both the
        /// page script and the host's dispatch together.
        /// </summary>
        public const string RetryWire = "__retry";
        public const string BootWire = "__boot";

        // Two pieces, because the hand-off is the point.
        //
        // HEAD puts the black in first, so it is what the webview has even before
        // the page's stylesheets load. BODY puts the splash on TOP of the page, so
        // the page never paints under it.
        public const string HarnessHead = "<style id='zalsabex-boot-bg'>html,body{background:#000}</style>";

        /// <summary>
        /// The order matters. The stylesheet comes before the splash div, so the splash is styled
        /// on its first paint. The script comes last because arm(10) runs synchronously and its
        /// controls() call must find the buttons already in the document.
        /// </summary>
        public const string HarnessBody =
            "<style id='zalsabex-boot-css'>" + Css + "</style>" +
            // One copy of the mark.
            "<div id='zalsabex-boot'>" +
            Svg +
            Message +
            Steps +
            Close +
            "</div>" +
            "<script>" + Js + "</script>";

        /// <summary>
        /// This is the single-piece form, used when no &lt;head&gt; precedes &lt;body&gt;. It
        /// places the background style after &lt;body&gt; too.
        /// </summary>
        public const string Harness = HarnessHead + HarnessBody;

        /// <summary>
        /// throwOnInvalid is true, so malformed input bytes and unencodable strings raise an
        /// exception instead of being silently replaced. false means no byte-order-mark preamble.
        /// </summary>
        static readonly UTF8Encoding Utf8Strict = new UTF8Encoding(false, true);
        // The document that replaces a guard that can no longer be represented.
        public const string FailedDocument =
            "<!DOCTYPE html><html lang='en'><head><meta charset='utf-8'>" +
            "<meta name='viewport' content='width=device-width,initial-scale=1'>" +
            "<title>Zalsabex</title><style>html,body{margin:0;padding:0}</style>" +
            "<style id='zalsabex-boot-bg'>html,body{background:#000}</style></head><body>" +
            "<style id='zalsabex-boot-css'>" + Css + "</style>" +
            "<div id='zalsabex-boot'>" + Svg +
            Message + Steps + Close + "</div>" +
            "<script>" + Js + "</script>" +
            "<script>window.__zalsabexBoot.fail(null,1,null)</script>" +
            "</body></html>";
        /// <summary>
        /// Every id the harness uses starts with this string, so an injected document always
        /// contains it.
        /// </summary>
        public const string Marker = "zalsabex-boot";

        public static byte[] FailedDocumentBytes() {
            // This returns a fresh array on every call, so callers may keep or mutate it.
            return Utf8Strict.GetBytes(FailedDocument);
        }

        /// <summary>
        /// The prefix match accepts parameters such as "text/html; charset=utf-8". A null content
        /// type never qualifies.
        /// </summary>
        public static bool Applies(String path, String contentType) {
            // Every Zalsabex site is navigable by design, so any HTML document route
            // gets the guard. A prefix allowlist here silently dropped the guard on
            // /discovery and /teamviewer, on every hop between sites.
            return WebUiRoute.IsDocument(path)
                && contentType != null
                && contentType.StartsWith("text/html", StringComparison.OrdinalIgnoreCase);
        }

        // Any doubt about the document means serving it as it was.
        public static byte[] Apply(byte[] body, String path) {
            // A null or empty body is returned as the same reference, with no log line.
            if (body == null || body.Length == 0) {
                return body;
            }
            String html;
            try {
                // Invalid UTF-8 throws here, and the catch below hands back the original bytes
                // untouched.
                html = Utf8Strict.GetString(body);
            } catch (Exception e) {
                Log.WriteWarning("[webui] boot harness not injected into '{0}': the document is not UTF-8 ({1})", path, e.Message);
                return body;
            }
            String injected, why;
            // Every refusal path returns the original byte array, never a partial injection.
            if (!TryInject(html, out injected, out why)) {
                // Not fatal: the document is served unchanged and paints as it would
                // have without the splash.
                Log.WriteWarning("[webui] boot harness NOT injected into '{0}': {1}. The surface will be unpainted until the page draws — see WebUiBoot.", path, why);
                return body;
            }
            // With no <head> before the body, the whole harness went in after <body>,
            // so the black background cannot cover frames painted before it. Say so
            // once; this is the only line that explains it, so it is not a debug line.
            if (!StyleReachesTheHead(html)) {
                // This is logged only after a successful injection, and only for the head-less
                // case.
                Log.WriteWarning("[webui] '{0}' has no <head> start tag before its <body>, so the boot harness went in whole at <body>: the surface can paint one WHITE frame before it. See WebUiBoot.", path);
            }
            Log.WriteDebug("[webui] boot harness injected into '{0}' (+{1} bytes)", path, injected.Length - html.Length);
            // The whole document is re-encoded, not just the inserted parts. Re-encoding is
            // lossless here because decoding has already succeeded strictly.
            return Utf8Strict.GetBytes(injected);
        }

        // Structural and pure, so it is reachable from the development harness.
        //
        // Refuses an empty document, one that already carries the harness, and one
        // with no <body> start tag. Otherwise the head part goes in right after the
        // <head> start tag and the rest right after the <body> start tag, or the
        // whole harness goes after <body> when no <head> precedes it.
        public static bool TryInject(String html, out String result, out String why) {
            // result starts as the input, so a refused call hands back the document unchanged.
            result = html;
            why = null;
            if (String.IsNullOrEmpty(html)) {
                why = "the document is empty";
                return false;
            }
            // Injected exactly once per document.
            if (html.Contains(Marker, StringComparison.Ordinal)) {
                why = "the document already carries a boot harness";
                return false;
            }
            // This is -1 when body appears only inside a comment, script, style, textarea or
            // title, so those are refused too.
            var bodyAt = BodyStartTagEnd(html);
            if (bodyAt < 0) {
                // A body implied by the parser has no start tag, so there is no offset to insert
                // after.
                why = "no <body> start tag was found (an implied body cannot be injected after)";
                return false;
            }
            if (!StyleReachesTheHead(html)) {
                // No head before the body: everything goes in after <body>.
                result = html.Substring(0, bodyAt) + Harness + html.Substring(bodyAt);
                return true;
            }
            // This is non-negative here because StyleReachesTheHead just returned true.
            int headAt = HeadStartTagEnd(html);
            // Worked example: for "<html><head><title>x</title></head><body>hi", headAt is 12 and
            // bodyAt is 41. The result is html[0..12] + HarnessHead + html[12..41] + HarnessBody +
            // html[41..]. The original text survives intact, only split at the two offsets.
            result = html.Substring(0, headAt) + HarnessHead +
                     html.Substring(headAt, bodyAt - headAt) + HarnessBody +
                     html.Substring(bodyAt);
            return true;
        }

        // Is the head content placed BEFORE the body and its scripts?
        //
        // A head-injected background style is parsed before any later body markup
        // is tokenised, so a body script cannot have drawn a frame yet. A
        // body-injected one arrives after an inline body script may already have
        // run and drawn a WHITE frame.
        public static bool StyleReachesTheHead(String html) {
            // The scan is repeated here and in TryInject. Both calls see the same string, so they
            // agree.
            var bodyAt = BodyStartTagEnd(html);
            if (bodyAt < 0) return false;
            var headAt = HeadStartTagEnd(html);
            // A <head> that appears only after <body> yields headAt > bodyAt, and that also counts
            // as unreachable.
            return headAt >= 0 && headAt <= bodyAt;
        }

        public static int BodyStartTagEnd(String html) {
            return StartTagEnd(html, "body");
        }

        public static int HeadStartTagEnd(String html) {
            return StartTagEnd(html, "head");
        }

        // The char offset just past the next opening `name` tag, outside a comment,
        // or -1 if there isn't one.
        //
        // Kept structural rather than textual: a plain IndexOf also matches
        // `<bodyguard>`, `<head-wobble>`, and any `>` inside a quoted attribute value.
        static int StartTagEnd(String html, String name) {
            // A null or empty input is simply "not found", never an exception.
            if (String.IsNullOrEmpty(html)) return -1;

            var n = html.Length;
            var i = 0;
            while (i < n) {
                i = html.IndexOf('<', i);
                // A '<' in the last position cannot begin a tag, so the scan stops.
                if (i < 0 || i + 1 >= n) return -1;

                if (Matches(html, i, "<!--")) {
                    var close = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                    // An unterminated comment swallows the rest of the document, so nothing after
                    // it is a tag.
                    i = close < 0 ? -1 : close + 3;
                    if (i < 0) return -1;
                    continue;
                }

                var p = i + 1;
                // Closing tags are not candidates, but they are still consumed up to their '>' so
                // their attributes cannot be misread.
                var closing = html[p] == '/';
                if (closing) p++;

                var nameAt = p;
                while (p < n && IsNameChar(html[p])) p++;

                // The search starts after the name, so a '>' inside a quoted attribute value does
                // not end the tag early. Markup such as "<!DOCTYPE" or "< " has an empty name and
                // is simply skipped to its '>'.
                var end = EndOfTag(html, p);
                if (end < 0) return -1;                       // unterminated, nothing after it parses

                if (!closing) {
                    // An exact-length match means <bodyguard> or <head-wobble> is never taken for
                    // body or head.
                    if (NameIs(html, nameAt, p, name)) return end;
                    // Everything inside these is data, and a body or head with that text
                    // in it must not be taken as a start tag.
                    if (NameIs(html, nameAt, p, "script") || NameIs(html, nameAt, p, "style") ||
                        NameIs(html, nameAt, p, "textarea") || NameIs(html, nameAt, p, "title")) {
                        // The close tag is looked up by the name as spelled in the source, but the
                        // comparison ignores case. If no close tag is found, i jumps to n and the
                        // scan ends with -1, so an unclosed script, style, textarea or title hides
                        // every later tag.
                        var close = IndexOfCloseTag(html, end, html.Substring(nameAt, p - nameAt));
                        i = close < 0 ? n : close;
                        continue;
                    }
                }

                // end is always past i, so the loop always advances.
                i = end;
            }
            return -1;
        }

        /// <summary>
        /// Only ASCII letters, digits, '-', ':' and '_' count as name characters. Any other
        /// character ends the name.
        /// </summary>
        static bool IsNameChar(char c) {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')
                || (c >= '0' && c <= '9') || c == '-' || c == ':' || c == '_';
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, with a bounds check, so a match that would
        /// run past the end is false rather than an exception.
        /// </summary>
        static bool Matches(String s, int at, String what) {
            return at + what.Length <= s.Length && String.CompareOrdinal(s, at, what, 0, what.Length) == 0;
        }

        /// <summary>
        /// Lengths must be equal before the case-insensitive comparison, which rules out prefix
        /// matches.
        /// </summary>
        static bool NameIs(String s, int from, int to, String name) {
            return to - from == name.Length
                && String.Compare(s, from, name, 0, name.Length, StringComparison.OrdinalIgnoreCase) == 0;
        }

        // One past the `>` that closes the tag that opens at `from`, or -1 if there
        // isn't one. A `>` inside a quoted attribute value does not close it.
        static int EndOfTag(String s, int from) {
            // '\0' means the scan is outside any quoted value.
            char quote = '\0';
            for (var i = from; i < s.Length; i++) {
                char c = s[i];
                if (quote != '\0') {
                    // A quote closes only on the same character, so an apostrophe inside a
                    // double-quoted value stays literal.
                    if (c == quote) quote = '\0';
                } else if (c == '"' || c == '\'') {
                    quote = c;
                } else if (c == '>') {
                    return i + 1;
                }
            }
            // A tag whose quote never closes is treated as unterminated.
            return -1;
        }

        static int IndexOfCloseTag(String s, int from, String name) {
            // This is -1 when from is at or past the end.
            for (var i = from; i < s.Length; ) {
                i = s.IndexOf("</", i, StringComparison.Ordinal);
                if (i < 0) return -1;
                var p = i + 2;
                var nameAt = p;
                while (p < s.Length && IsNameChar(s[p])) p++;
                // This returns the offset past the close tag's '>', or -1 if that tag is
                // unterminated.
                if (NameIs(s, nameAt, p, name)) return EndOfTag(s, p);
                // p is at least i + 2, so the search always moves forward.
                i = p;
            }
            return -1;
        }
    }
}
