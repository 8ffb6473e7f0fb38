namespace QuameRio.WebView.Automation;

// The in-page automation agent, kept as a string so that every host injects the same script.
internal static class WebViewAutomationAgent
{
    // The deepest level the agent's DOM walks descend to.
    public const int WalkDepth = 60;

    // The agent. The wrapper around it supplies POST, INSTALL_INBOUND, CATCH_UP and WALK_DEPTH.
    public const string Js = @"
(function () {
    'use strict';

    // POST, INSTALL_INBOUND, CATCH_UP and WALK_DEPTH are arguments of the wrapper the boot puts
    // around this script. None is on window, so page script has no slot to pre-define.

    if (window.__zalsabexAutomation) {
        if (CATCH_UP === true) {
            try { window.__zalsabexAutomation.sayHello(); } catch (e) { }
        }
        return;
    }

    // The guard above is the only re-entry guard, which is why the install is here and not in
    // the prelude: a second injection into the same document must install nothing. INBOUND is
    // a local, so nothing a page can read reports reachability either.
    var INBOUND = false;
    try {
        if (typeof INSTALL_INBOUND === 'function') { INSTALL_INBOUND(receive); INBOUND = true; }
    } catch (e) { INBOUND = false; }

    // A closed shadow root cannot be read from script, so this records only that one exists.
    // The marker is sound when present and is never proof of absence. Two causes of a false
    // absence survive the checks below, and a third -- a closed root on the walk root itself,
    // which has no node -- is reported in the tree reply as `rootClosedShadow` instead:
    //   - `<template shadowrootmode=""closed"">` is attached by the HTML parser and never calls
    //     attachShadow, so no patch can see it. Parser-created closed roots are out of scope;
    //   - page script in a shared world can keep a pre-patch reference to attachShadow.
    //
    // The two causes the hello does report are the world and the injection. Prototypes are
    // per-world, so an isolated world produces no marker at all; and a catch-up injection
    // lands in a document whose script has already run, so it misses every root created
    // before it. BOOT_AT_START is what the host says about the second.
    //
    // Anything but an explicit false counts as late, so a wrapper that passes no argument
    // narrows the claim rather than widening it.
    var BOOT_AT_START = (CATCH_UP === false);
    var PAGE_WORLD = (window.__zalsabexAutomationPageWorld === true);
    var CLOSED = (PAGE_WORLD && typeof WeakSet === 'function') ? new WeakSet() : null;
    var ROOT_ATTACHED = null;
    try {
        if (CLOSED && window.Element && Element.prototype && Element.prototype.attachShadow) {
            var origAttachShadow = Element.prototype.attachShadow;
            var patched = function (init) {
                var r = origAttachShadow.call(this, init);
                try { if (init && init.mode === 'closed') CLOSED.add(this); } catch (e) { }
                try { if (ROOT_ATTACHED) ROOT_ATTACHED(); } catch (e) { }
                return r;
            };
            Element.prototype.attachShadow = patched;
            // Read back, because a throw is not the only way the write can fail to take. A
            // non-writable property and a getter with no setter both throw and land in the
            // catch below; an accessor that has a setter does not, and that setter can discard
            // the wrapper and leave the original in place, and every closed root after that
            // goes unrecorded while the hello still claims detection. The claim may be
            // narrowed by the page and must never be widened, so all three shapes end here.
            if (Element.prototype.attachShadow !== patched) CLOSED = null;
        } else {
            // Null unless the patch installed, so the hello never claims detection the frame
            // does not have. The false branch throws nothing, so it has to null this itself.
            CLOSED = null;
        }
    } catch (e) { CLOSED = null; }

    // FRAME is public. A handle is FRAME#n, and the placement handshake posts it to every child
    // with targetOrigin '*'.
    //
    // The host keys its frame registry on KEY, so a cross-origin frame cannot claim another
    // frame's entry. In a shared world, script in this frame or a same-origin frame can read KEY.
    var FRAME = 'f' + Math.random().toString(36).slice(2, 18) + '-' + Date.now().toString(36);
    var KEY = (function () {
        try {
            var c = window.crypto || window.msCrypto;
            if (c && c.getRandomValues) {
                var b = new Uint8Array(16), out = '';
                c.getRandomValues(b);
                for (var i = 0; i < b.length; i++) out += (b[i] + 256).toString(16).slice(1);
                return 'k' + out;
            }
        } catch (e) { }
        return 'k' + Math.random().toString(36).slice(2) + Math.random().toString(36).slice(2);
    }());

    function post(o) {
        try {
            if (POST) POST(JSON.stringify(o));
        } catch (e) { /* the pipe is the host's problem, not ours */ }
    }

    // The agent is the only thing in the app that can see a cross-origin page's JS failures. The
    // original console method is always called first, and every call is wrapped, because argument
    // stringification runs page getters that can throw.

    // This function is named stringify, and the node describer below is named describe. Two
    // function declarations with one name in one scope hoist, and the last one silently wins.
    function stringify(a) {
        try {
            if (a instanceof Error) return (a.stack || (a.name + ': ' + a.message));
            if (typeof a === 'string') return a;
            if (a === undefined) return 'undefined';
            if (a === null) return 'null';
            var s = JSON.stringify(a);
            return s === undefined ? String(a) : s;
        } catch (e) {
            try { return String(a); } catch (e2) { return '[unprintable]'; }
        }
    }

    var inConsole = false;
    var CONSOLE_MAX = 200;
    var consoleLines = { n: 0, what: 'console' }, errorLines = { n: 0, what: 'error' };

    function report(level, args, count) {
        count = count || consoleLines;
        if (inConsole || count.n > CONSOLE_MAX) return;
        count.n++;
        if (count.n > CONSOLE_MAX) {
            try {
                post({ t: 'log', key: KEY, frame: FRAME, level: 'warn', url: capLong(location.href),
                       msg: count.what + ' forwarding stopped after ' + CONSOLE_MAX + ' lines' });
            } catch (e) { }
            return;
        }
        inConsole = true;
        try {
            var parts = [];
            for (var i = 0; i < args.length; i++) parts.push(capLong(stringify(args[i])));
            post({ t: 'log', key: KEY, frame: FRAME, level: level, url: capLong(location.href), msg: capLong(parts.join(' ')) });
        } catch (e) {
        } finally { inConsole = false; }
    }

    (function hookConsole() {
      // The agent is strict mode, so an assignment to a frozen or accessor-only console throws. A
      // throw here would abort the boot before window.__zalsabexAutomation is published.
      try {
        // A host whose agent runs in an isolated world sets this flag false, because a
        // WKContentWorld has its own console object. DOM events are shared across worlds, so the
        // listeners below still work.
        if (window.__zalsabexAutomationHooksConsole === false) return;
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
        // The per-integration runtime hooks the same console, so this flag tells it not to hook.
        window.__zalsabexConsoleCaptured = true;
      } catch (e) {
      }
    })();

    // An uncaught error does not reach console.error in every engine, and a rejected promise
    // reaches it in none of them. EventTarget.prototype.addEventListener is writable, so the
    // installation is wrapped.
    try {
        window.addEventListener('error', function (e) {
            if (e && e.target && e.target !== window) return;
            var err = e && e.error;
            report('error', [err ? stringify(err)
                                 : ((e && e.message) || 'script error') +
                                   ' (' + ((e && e.filename) || '?') + ':' + ((e && e.lineno) || 0) + ')'],
                   errorLines);
        }, true);

        window.addEventListener('unhandledrejection', function (e) {
            report('error', ['unhandled rejection: ' + stringify(e && e.reason)], errorLines);
        }, true);
    } catch (e) { /* no error reporting; everything below still installs */ }

    // Which elements answer to a pointer or carry a name of their own. Consulted by
    // `actionable` and `name`, and it decides nothing about which elements reach the tree --
    // describableChildren owns that, and says so at its own declaration.
    // Read through interactive(), never indexed directly: tagName is page-chosen and is
    // preserved verbatim in a foreign namespace, so `<svg><toString/></svg>` would otherwise
    // inherit a truthy hit from Object.prototype.
    var INTERACTIVE = { A:1, BUTTON:1, INPUT:1, SELECT:1, TEXTAREA:1, SUMMARY:1, OPTION:1 };
    function interactive(el) {
        var t;
        try { t = el.tagName; } catch (e) { return false; }
        return Object.prototype.hasOwnProperty.call(INTERACTIVE, t);
    }

    // The DOM has no object id, so this mints one and stores it on the element. automationId is
    // not unique and a structural path moves on re-render, so neither is safe to select with.
    //
    // A handle is frame-scoped, because Zendazo instanceIds are bare numbers and the API parses a
    // bare number as one.
    var uidSeq = 0;
    var uidFallback = (typeof WeakMap === 'function') ? new WeakMap() : null;

    // A frame element the page froze cannot carry the in-band watched marker, so this remembers it
    // out of band. See tellChildren.
    var watchedFallback = (typeof WeakSet === 'function') ? new WeakSet() : null;
    function uid(el) {
        try {
            if (!Object.prototype.hasOwnProperty.call(el, '__zalsabexAutomationUid')) {
                Object.defineProperty(el, '__zalsabexAutomationUid', {
                    value: ++uidSeq,
                    enumerable: false,     // stays out of for..in and JSON.stringify
                    writable: false,
                    configurable: false,
                });
            }
            return FRAME + '#' + el.__zalsabexAutomationUid;
        } catch (e) { }

        // Guarded like the resolver's matching read, and the value is validated. WeakMap
        // itself is page-reachable on a shared world: a `set` patched to a no-op leaves `get`
        // returning undefined, and minting a FRAME#undefined string would pass the non-null gates
        // below, collide every frozen element on one owner, and resolve to nothing -- the very
        // harm the null arm exists to avoid, reached through the arm above it. A patched `has`
        // or `set` that throws would escape uid() and, from the observer's callback, kill the
        // dirty post for the life of the document.
        if (uidFallback) {
            var w;
            try {
                if (!uidFallback.has(el)) uidFallback.set(el, ++uidSeq);
                w = uidFallback.get(el);
            } catch (e) { w = undefined; }
            if (typeof w === 'number') return FRAME + '#' + w;
        }
        // No id at all, rather than one that changes per call.
        //
        // This arm needs both a frozen element and no WeakMap, which page script can arrange on
        // a catch-up injection in a shared world. A churning id is worse than none: uid() also
        // mints the `owner` the parent posts in `youare`, and a per-call value matches no
        // instanceId the parent's next tree reports.
        //
        // A null owner is a state the host already handles: a frame it cannot place surfaces at
        // the root, and describe() emits instanceId as null so no handle is advertised that cannot
        // resolve.
        return null;
    }

    // Recursive rather than one flat querySelectorAll('*'). That query does not cross a shadow
    // boundary, so a handle minted inside an open shadow root could not be resolved back.
    function byUid(target, budget) {
        var want = target.slice(target.indexOf('#') + 1);
        return searchUid(document, want, 0, budget);
    }

    // Both a depth limit and a node budget bound this walk, because depth alone does not bound
    // branching. A shadowRoot getter that returns document makes the walk exponential, and
    // Symbol.hasInstance can defeat isShadowRoot.
    // One place owns crossing a shadow boundary.
    //
    // `visit(el)` sees every element and `descend(sr, depth)` every shadow root. Returning
    // anything other than undefined stops the walk and becomes its result, which is how the
    // two searches short-circuit while the two collectors run to the end.
    function eachShadowRoot(root, depth, budget, visit, descend) {
        if (depth > MAX_WALK_DEPTH || !root || !budget || budget.n <= 0) return undefined;
        // Not charged here. domAll charges for every entry it returns, and `all.length` is
        // already capped at what the budget allowed, so a second decrement would cost two
        // units per element -- halving what every shadow-crossing walk can reach.
        var all = domAll(root, '*', budget);
        for (var i = 0; i < all.length; i++) {
            var el = all[i];
            if (visit) {
                var v = visit(el);
                if (v !== undefined) return v;
            }
            // The getter can throw, return a primitive, or return an ancestor. `el &&` covers
            // the absent entry domAll can copy out of a lying NodeList.
            var sr = null;
            try { sr = el && el.shadowRoot; } catch (e) { sr = null; }
            if (sr && sr !== root && isShadowRoot(sr) && budget.n > 0) {
                var d = descend(sr, depth + 1);
                if (d !== undefined) return d;
            }
        }
        return undefined;
    }

    function searchUid(root, want, depth, budget) {
        var found = eachShadowRoot(root, depth, budget, function (el) {
            // domAll copies whatever querySelectorAll returned, so an entry can be a
            // primitive or absent, and both reads below are page-reachable: on a shared world
            // page script owns Element.prototype and can install a throwing accessor for the
            // uid. A throw here becomes page_error and answers 500 to every handle lookup
            // while the getter is installed, for handles the tree is still advertising --
            // uid() defines an own data property, which shadows the accessor, so minting keeps
            // working while resolving stops.
            if (!el || typeof el !== 'object') return undefined;
            // The coercion is inside the try as well. A getter returning Object.create(null),
            // or any object whose toString throws, survives the read and throws out of
            // String() -- which lands in receive()'s catch as page_error and answers 500 to
            // every handle lookup, for handles describe() is still advertising.
            var hit = false;
            try { hit = String(el.__zalsabexAutomationUid) === want; } catch (e) { hit = false; }
            if (hit) return el;
            // The same map uid() falls back to when defineProperty throws on a frozen element.
            // Without this the frame advertises a handle for that element and then answers 409
            // to every action against it, for a node the client can see in the tree it read.
            //
            // Reached even when the read above threw, because a hostile accessor on the
            // prototype says nothing about the fallback map. A throw can only happen for an
            // element with no own uid, and the fallback map is where such an element's uid is.
            if (uidFallback) {
                var w;
                try { w = uidFallback.get(el); } catch (e) { w = undefined; }
                if (typeof w === 'number' && String(w) === want) return el;
            }
            return undefined;
        }, function (sr, d) { return searchUid(sr, want, d, budget) || undefined; });
        return found === undefined ? null : found;
    }

    function autoId(el) {
        return el.getAttribute('data-automationid') || el.getAttribute('data-testid') || null;
    }

    function role(el) {
        return cap(el.getAttribute('role') || el.tagName.toLowerCase());
    }

    // Page text is capped where truncation loses nothing an id lookup needs. One oversize field
    // pushes the whole reply past the host's MaxAgentMessageChars, and the tree stops updating.
    function cap(sv) { return String(sv).slice(0, 200); }
    function capLong(sv) { return String(sv).slice(0, 2000); }

    function name(el) {
        var l = el.getAttribute('aria-label');
        if (l) return cap(l);
        // aria-labelledby is an IDREF list per ARIA, so every id is resolved and joined with a
        // space.
        //
        // The lookup goes against the element's own root. document.getElementById cannot see an id
        // inside a shadow root, and would return a same-named light DOM element instead.
        var lb = el.getAttribute('aria-labelledby');
        if (lb) {
            var lroot = el.getRootNode ? el.getRootNode() : document;
            if (!lroot || !lroot.getElementById) lroot = document;
            var ids = lb.split(/\s+/);
            var parts = [];
            for (var li = 0; li < ids.length; li++) {
                if (!ids[li]) continue;
                var t = lroot.getElementById(ids[li]);
                if (t) parts.push((t.textContent || '').trim());
            }
            var joined = parts.join(' ').trim();
            if (joined) return cap(joined);
        }
        if (el.tagName === 'INPUT' && el.placeholder) return cap(el.placeholder);
        // Own text only. A container must not inherit the label of everything inside it.
        var own = '';
        for (var i = 0; i < el.childNodes.length; i++) {
            var n = el.childNodes[i];
            if (n.nodeType === 3) own += n.nodeValue;
        }
        own = own.trim();
        if (own) return cap(own);
        if (interactive(el)) return cap((el.textContent || '').trim());
        return null;
    }

    // Which elements are worth advertising actions for, and worth an occlusion test.
    // elementFromPoint forces layout, so testing every div on a large page is expensive.
    function actionable(el) {
        if (autoId(el)) return true;
        if (interactive(el)) return true;
        if (el.getAttribute('role')) return true;
        if (el.hasAttribute('aria-label')) return true;
        if (el.onclick) return true;
        return false;
    }

    // A zero-size element is not pruned, because it can still contain visible content.
    function hidesSubtree(el) {
        var cs = window.getComputedStyle(el);
        if (!cs) return false;
        return cs.display === 'none';
    }

    function visible(el, r) {
        if (!r || (r.width <= 0 && r.height <= 0)) return false;
        var cs = window.getComputedStyle(el);
        if (!cs) return true;
        return cs.visibility !== 'hidden' && cs.display !== 'none' && cs.opacity !== '0';
    }

    // This tests whether the element at its own centre point is the element itself. The result is
    // reported rather than enforced, because a client may want to act on a covered element.
    function occluded(el, r) {
        try {
            var x = r.left + r.width / 2, y = r.top + r.height / 2;
            if (x < 0 || y < 0 || x > window.innerWidth || y > window.innerHeight) return true;
            var root = el.getRootNode ? el.getRootNode() : document;
            var from = (root && root.elementFromPoint) ? root : document;
            var hit = from.elementFromPoint(x, y);
            if (!hit) return true;
            return !(hit === el || el.contains(hit) || hit.contains(el));
        } catch (e) { return false; }
    }

    function disabled(el) {
        if (el.disabled) return true;
        try { if (el.matches && el.matches(':disabled')) return true; } catch (e) { }
        if (el.getAttribute('aria-disabled') === 'true') return true;
        return false;
    }

    function describe(el, path, hasKids) {
        var r = el.getBoundingClientRect();
        var n = {
            instanceId: uid(el),
            id: autoId(el) || path,
            automationId: autoId(el),
            role: role(el),
            path: path,
            visible: visible(el, r),
            rect: { x: Math.round(r.left), y: Math.round(r.top),
                    w: Math.round(r.width), h: Math.round(r.height) }
        };
        var nm = name(el);       if (nm) n.name = nm;
        if (typeof el.value === 'string' && el.value !== '' && el.type !== 'password') n.value = cap(el.value);
        if (disabled(el)) n.disabled = true;
        if (el.checked) n.checked = true;
        if (actionable(el)) {
            if (n.visible && occluded(el, r)) n.occluded = true;
            n.actions = actionsFor(el, hasKids);
        }
        try { if (CLOSED && CLOSED.has(el)) n.closedShadow = true; } catch (e) { }
        return n;
    }

    // The action names are the shared vocabulary. The adapter copies this list into the normalised
    // node, so a client reads one form whether the node came from Zendazo or from here.
    function actionsFor(el, hasKids) {
        var a = ['click', 'press', 'release', 'long_press', 'hover', 'unhover', 'state'];
        if (el.tagName === 'IFRAME' || el.tagName === 'FRAME') return ['state'];
        var tag = el.tagName;
        if (tag === 'INPUT' || tag === 'TEXTAREA') { a.push('input'); a.push('keypress'); }
        if (tag === 'SELECT' || hasKids) a.push('select');
        if (el.scrollHeight > el.clientHeight || el.scrollWidth > el.clientWidth) a.push('scroll');
        return a;
    }

    // Every element is a node, a wrapper included. A path is the true DOM child chain, so eliding
    // a level would make a node's reported position disagree with its address.
    //
    // The budget bounds width as well as depth. The whole tree serialises into one JSON string,
    // which the host parses synchronously on the Zendazo main loop.
    var NODE_BUDGET = 20000;
    var MAX_WALK_DEPTH = WALK_DEPTH;

    function walk(el, path, depth, budget) {
        return walkKids(describableChildren(el, budget), path, depth, budget);
    }

    // Each element's children are enumerated once, and the list serves all three readers of
    // it: describing the child, deciding whether `select` is offered on it, and descending.
    // The enumeration is the only charge. domKids charges one unit per entry it copies, which
    // is one unit per node reachable from here, so the budget spends at the rate the tree
    // grows: a second charge here would halve the largest tree the agent can report.
    //
    // A hidden subtree is enumerated and then not descended into, so its children are charged
    // and not reported. That is accounted rather than unbounded, and the alternative is to
    // decide `select` on a hidden node without looking at its children.
    function walkKids(kids, path, depth, budget) {
        var out = [];
        if (depth > MAX_WALK_DEPTH) {
            if (kids.length > 0) budget.truncated = true;
            return out;
        }
        for (var i = 0; i < kids.length; i++) {
            var c = kids[i];
            if (budget.n <= 0) { budget.truncated = true; return out; }
            var p = path + '/' + i;

            // A throw at one node skips that node and not the whole tree. The page can patch every
            // member describe() reads, and the host keeps the previous tree after a page_error.
            if (!c || typeof c !== 'object') continue;
            var ck;
            try { ck = describableChildren(c, budget); } catch (e) { ck = []; }
            var n;
            try { n = describe(c, p, ck.length > 0); } catch (e) { continue; }
            var sub;
            try { sub = hidesSubtree(c) ? [] : walkKids(ck, p, depth + 1, budget); }
            catch (e) { sub = []; }          // hidesSubtree reads page-supplied members too
            if (sub.length) n.children = sub;
            out.push(n);
            if (budget.truncated) return out;
        }
        return out;
    }

    // Every DOM call on a page-supplied object goes through this or domKids. A root can come from
    // a page-controlled getter, so the property, the call, and length or an index can each throw.
    //
    // A page-supplied NodeList can also report a false length, so the copy is capped and
    // charged, exactly as domKids is. The cap alone bounds one call; it does not bound the
    // total, because eachShadowRoot calls this once per shadow descent and a hostile
    // shadowRoot getter makes the descents plentiful. An unbounded copy blocks the page's JS
    // thread, which receive() cannot catch, unlike a throw.
    function domAll(root, sel, budget) {
        try {
            if (!root || !root.querySelectorAll) return [];
            var got = root.querySelectorAll(sel);
            var n = got ? got.length : 0;
            var limit = (budget && budget.n > 0) ? budget.n : NODE_BUDGET;
            if (!(n <= limit)) n = limit;      // also catches NaN and Infinity from a getter
            var copy = [];
            for (var i = 0; i < n; i++) {
                copy.push(got[i]);
                if (budget && --budget.n <= 0) return copy;
            }
            return copy;
        } catch (e) { return []; }
    }

    function domOne(root, sel) {
        try {
            if (!root || !root.querySelector) return null;
            return root.querySelector(sel) || null;
        } catch (e) { return null; }
    }

    // `children` is a page-controlled getter, so the copy is capped and charged. Capping at
    // the live budget alone leaves the total quadratic: a list as long as NODE_BUDGET makes
    // one capped copy per node the walk reaches. An unbounded copy blocks the page's JS thread,
    // which receive() cannot catch, unlike a throw.
    function domKids(el, budget) {
        try {
            var c = el && el.children;
            var n = c ? c.length : 0;
            var limit = (budget && budget.n > 0) ? budget.n : NODE_BUDGET;
            if (!(n <= limit)) n = limit;      // also catches NaN and Infinity from a getter
            var copy = [];
            for (var i = 0; i < n; i++) {
                if (budget && --budget.n <= 0) { budget.truncated = true; return copy; }
                copy.push(c[i]);
            }
            return copy;
        } catch (e) { return []; }
    }

    // Shadow roots count as children. el.children stops at a shadow boundary, so an element with a
    // shadow root would otherwise be reported as a childless leaf.
    function childrenOf(el, budget) {
        var kids = [];
        var sr = null;
        try { sr = el.shadowRoot; } catch (e) { sr = null; }
        var shadowKids = sr ? domKids(sr, budget) : [];
        for (var j = 0; j < shadowKids.length; j++) kids.push(shadowKids[j]);
        var own = domKids(el, budget);
        for (var i = 0; i < own.length; i++) kids.push(own[i]);
        return kids;
    }

    function newBudget() { return { n: NODE_BUDGET }; }

    // The two count different things. The walk charges once per node it can describe:
    // describableChildren drops SCRIPT and STYLE, and a hidden subtree is enumerated once and
    // not descended into. A search charges once per element a flat '*' returns, which is every
    // element in the document.
    //
    // What this ceiling is for is the hostile case: a shadowRoot getter that returns an ancestor
    // makes the traversal exponential, and any finite bound stops it. So it needs to sit
    // comfortably above the element count of any real document rather than track the walk.
    var SEARCH_BUDGET = 4 * NODE_BUDGET;
    function newSearchBudget() { return { n: SEARCH_BUDGET }; }

    // querySelectorAll does not cross a shadow boundary, so an iframe inside an open shadow root
    // is invisible to a flat query. That child would never learn its owner, and would be reported
    // flat at the root.
    function allWithin(root, sel, out, depth, budget) {
        if (depth > MAX_WALK_DEPTH || !root || !budget || budget.n <= 0) return out;
        // The accumulator is not charged here. domAll charges for every entry it copies, so
        // charging again would count each match twice and halve what this can collect.
        var hit = domAll(root, sel, budget);
        for (var i = 0; i < hit.length; i++) {
            out.push(hit[i]);
        }
        eachShadowRoot(root, depth, budget, null,
                       function (sr, d) { allWithin(sr, sel, out, d, budget); return undefined; });
        return out;
    }

    function allShadowRoots(root, out, depth, budget) {
        eachShadowRoot(root, depth, budget, null, function (sr, d) {
            out.push(sr);
            allShadowRoots(sr, out, d, budget);
            return undefined;
        });
        return out;
    }

    // A page can replace the ShadowRoot global, so this is a cheap check and not a guarantee. The
    // budget above is what actually bounds the walk.
    function isShadowRoot(x) {
        try {
            if (typeof ShadowRoot === 'function') return x instanceof ShadowRoot;
            return !!x && x.nodeType === 11 && 'host' in x;
        } catch (e) { return false; }
    }

    // SCRIPT and STYLE consume no index anywhere. If a node is not describable it does not exist
    // for addressing, at the walk, the path resolver, select and the actions list.
    //
    // The guard belongs here, because kids[i].tagName is the first read of a page-supplied object.
    function describableChildren(el, budget) {
        var kids = childrenOf(el, budget), out = [];
        for (var i = 0; i < kids.length; i++) {
            if (!kids[i] || typeof kids[i] !== 'object') continue;
            var t; try { t = kids[i].tagName; } catch (e) { continue; }
            if (t !== 'SCRIPT' && t !== 'STYLE') out.push(kids[i]);
        }
        return out;
    }

    // A child document cannot see the iframe element that contains it, because frameElement is
    // null cross-origin.
    //
    // Comparing window objects across origins is allowed, so the parent can recognise a child by
    // iframe.contentWindow === event.source.
    var PARENT = null;      // parent frame's id
    var OWNER  = null;      // instanceId of the <iframe> element in the parent

    // The parent pushes, because it already holds the iframe element and needs no request. The
    // push repeats on load, because a fresh document has forgotten everything and a load event
    // fires for a cross-origin frame.
    // `deep` says whether any shadow root exists in this document. allWithin enumerates every
    // element with '*' to find roots to descend into, which on a document with none is a whole
    // extra copy of the DOM per call -- and this runs once per animation frame for as long as
    // the page mutates, on the page's own thread. A flat query answers the same question then.
    //
    // Undefined means `not known`, which is the conservative answer: a load listener fires on a
    // document this tick has not enumerated.
    function tellChildren(deep) {
        var frames = (deep === false)
            ? domAll(document, 'iframe, frame', newBudget())
            : allWithin(document, 'iframe, frame', [], 0, newSearchBudget());
        for (var i = 0; i < frames.length; i++) {
            var f = frames[i];
            // WeakSet.add throws on a primitive and WeakSet.has does not, so a non-object must not
            // reach the fallbacks below. A spoofed shadowRoot whose querySelectorAll returns one
            // delivers it.
            //
            // tellChildren also runs from the observer's callback before the dirty post, so a
            // throw here stops the frame reporting dirty permanently.
            if (!f || typeof f !== 'object') continue;
            var w = null;
            try { w = f.contentWindow; } catch (e) { continue; }
            if (!w) continue;
            // No owner, no placement post. An owner the parent cannot mint stably would make
            // the host evict on a value that changes every time it is read.
            var owner = uid(f);
            if (owner !== null) {
                try {
                    w.postMessage({ __zalsabexAuto: 'youare', parent: FRAME, owner: owner }, '*');
                } catch (e) { }
            }
            // Object.defineProperty throws on a frozen target in every mode, and the
            // hasOwnProperty guard above does not skip it.
            //
            // The marker must be stored where the page cannot freeze it. A fresh function
            // expression is a new object per call, so addEventListener cannot dedupe a load
            // listener.
            var marked = false;
            try {
                if (Object.prototype.hasOwnProperty.call(f, '__zalsabexAutomationWatched')) marked = true;
                else Object.defineProperty(f, '__zalsabexAutomationWatched', {
                    value: true, enumerable: false, writable: false, configurable: false,
                });
            } catch (e) {
                if (watchedFallback) {
                    try {
                        marked = watchedFallback.has(f);
                        if (!marked) watchedFallback.add(f);
                    } catch (e2) { marked = false; }
                } else {
                    marked = false;
                }
            }
            if (!marked) {
                try { f.addEventListener('load', function () { tellChildren(); }); } catch (e) { }
            }
        }
    }

    // The fallback covers the ordering the push cannot: a child whose agent installed after its
    // parent had told it. Without it, a missed message removes the frame from the tree
    // permanently.
    function askWhoIAm() {
        if (window === window.top) return;
        var tries = 0;
        (function ping() {
            if (OWNER || tries++ > 5) return;
            try { window.parent.postMessage({ __zalsabexAuto: 'whoami' }, '*'); } catch (e) { }
            // window.setTimeout is a configurable own property, so a page can delete or replace
            // it. ping's first call is synchronous inside start(), so a throw here would cost
            // askWhoIAm.
            try { window.setTimeout(ping, 150); } catch (e) { }
        }());
    }

    function answerWhoIAm(e) {
        var frames = allWithin(document, 'iframe, frame', [], 0, newSearchBudget());
        for (var i = 0; i < frames.length; i++) {
            if (!frames[i] || typeof frames[i] !== 'object') continue;
            var w = null;
            try { w = frames[i].contentWindow; } catch (err) { continue; }
            if (w !== e.source) continue;
            var ownerId = uid(frames[i]);
            if (ownerId !== null) {
                try {
                    e.source.postMessage({
                        __zalsabexAuto: 'youare', parent: FRAME, owner: ownerId,
                    }, '*');
                } catch (err) { }
            }
            return;
        }
    }

    // Everything the host learns about this frame, in one place. The re-announce below sends
    // the same shape as the first hello: OnHello assigns every field it reads, so a field left
    // out of one of the two would clear a capability the frame still has.
    function sayHello() {
        post({ t: 'hello', key: KEY, frame: FRAME, url: capLong(location.href),
               top: window === window.top, parent: PARENT, owner: OWNER,
               inbound: INBOUND,
               closedShadow: CLOSED !== null && BOOT_AT_START });
    }

    // This listener installs before publication. A frame that cannot receive is recoverable by
    // reload, and a frame that never boots is not recoverable.
    try {
        window.addEventListener('message', function (e) {
            var d = e.data;
            if (!d || typeof d !== 'object' || !d.__zalsabexAuto) return;
            if (d.__zalsabexAuto === 'whoami') {
                // Only a frame this document contains can legitimately ask, so a post from
                // ourselves or from our parent is refused. answerWhoIAm walks the whole document
                // before it looks at e.source.
                if (e.source === window || e.source === window.parent) return;
                answerWhoIAm(e);
                return;
            }
            // The window !== window.top test comes first. In the top frame window.parent is
            // window, so the source check alone is vacuous and page script could forge a
            // placement.
            //
            // An isolated WKContentWorld still receives DOM message events, so this applies on
            // every host.
            //
            // OWNER and PARENT go out in every reply, so an unbounded claim is refused.
            if (d.__zalsabexAuto === 'youare' && window !== window.top && e.source === window.parent
                && OWNER == null
                && typeof d.owner === 'string' && /^f[0-9a-z]{0,16}-[0-9a-z]{1,12}#[0-9]{1,10}$/.test(d.owner)
                && typeof d.parent === 'string' && /^f[0-9a-z]{0,16}-[0-9a-z]{1,12}$/.test(d.parent)) {
                PARENT = d.parent; OWNER = d.owner;
                // Re-announce. The host cannot place this frame until it knows its owner.
                //
                // Unconditional: the guard above admits a message only while OWNER is unset and
                // the claim carries one, so this is always a change. Stopping a second
                // placement is the adopt-once guard's job, in the host.
                sayHello();
            }
        });
    // No placement channel: this frame never learns its owner, so the host cannot place it
    // under the <iframe> that holds it. Reachability is unaffected, because that is decided by
    // the installer above and reported as `inbound`.
    } catch (e) { }

    function tree() {
        var budget = { n: NODE_BUDGET, truncated: false };
        var root = document.body || document.documentElement;
        var nodes = walk(root, '', 0, budget);
        // The walk describes the root's children and never the root, so a closed root attached
        // to `body` -- which is a legal shadow host -- had no node to carry the marker while
        // the frame went on claiming detection. It goes on the frame instead. The light
        // children reported in that state are unslotted and render nothing, which is why
        // saying so matters.
        var rootClosed = false;
        try { rootClosed = CLOSED !== null && CLOSED.has(root); } catch (e) { rootClosed = false; }
        return {
            frame: FRAME,
            parent: PARENT,
            owner: OWNER,
            url: capLong(location.href),
            top: window === window.top,
            title: document.title ? cap(document.title) : null,
            size: { w: window.innerWidth, h: window.innerHeight },
            truncated: budget.truncated,
            rootClosedShadow: rootClosed,
            nodes: nodes
        };
    }

    // Most precise first, in the same order the Zendazo resolver uses. An instanceId read out of the
    // tree resolves to exactly that element, even where the automation id repeats.
    function find(target, budget) {
        if (!target) return null;
        var hash = target.indexOf('#');
        if (hash > 0 && target.slice(0, hash) === FRAME && /^[0-9]+$/.test(target.slice(hash + 1)))
            return byUid(target, budget);
        var byAuto = searchAttr(document, 'data-automationid', target, 0, budget)
                  || searchAttr(document, 'data-testid', target, 0, budget);
        if (byAuto) return byAuto;
        if (target.charAt(0) === '/') return byPath(target);

        // A bare type selector is refused, because the host broadcasts a raw WidgetPath to every
        // frame. A widget named button or label is also a valid CSS type selector, and would match
        // a real node.
        var c = target.charAt(0);
        if (c !== '#' && c !== '.' && c !== '[') return null;
        return domOne(document, target);
    }

    function cssEscape(s) { return String(s).replace(/[""\\]/g, '\\$&'); }

    // querySelector does not cross a shadow boundary, so this walk is shadow-aware. describe()
    // sets automationId for shadow content, and a flat query would advertise ids it cannot
    // resolve.
    function searchAttr(root, attr, val, depth, budget) {
        if (depth > MAX_WALK_DEPTH || !root || !budget || budget.n <= 0) return null;
        // The flat hit is free: domOne returns one element rather than a list, so there is
        // nothing to cap and nothing to charge for.
        var hit = domOne(root, '[' + attr + '=""' + cssEscape(val) + '""]');
        if (hit) return hit;
        var found = eachShadowRoot(root, depth, budget, null,
            function (sr, d) { return searchAttr(sr, attr, val, d, budget) || undefined; });
        return found === undefined ? null : found;
    }

    // The path resolver uses the accessor walk() numbered with. childrenOf puts an open shadow
    // root's children ahead of el.children, so any other accessor offsets every light DOM index.
    //
    // A wrong node answers ok, which makes a test pass while proving nothing.
    function byPath(path) {
        var parts = path.split('/').filter(function (p) { return p !== ''; });
        var el = document.body || document.documentElement;
        var budget = newBudget();
        for (var i = 0; i < parts.length; i++) {
            var idx = parseInt(parts[i], 10);
            var kids = describableChildren(el, budget);
            if (isNaN(idx) || !kids[idx]) return null;
            el = kids[idx];
        }
        return el;
    }

    // A real event sequence, not element.click(). element.click() sends no pointer events, so a
    // press state, a drag guard or a pointer capture behaves differently under test than in the
    // app.

    function pt(el) {
        var r = el.getBoundingClientRect();
        return { clientX: r.left + r.width / 2, clientY: r.top + r.height / 2 };
    }

    function fire(el, type, extra) {
        var o = { bubbles: true, cancelable: true, composed: true, view: window };
        var p = pt(el);
        o.clientX = p.clientX; o.clientY = p.clientY;
        if (extra) for (var k in extra) o[k] = extra[k];
        var ev;
        if (type.indexOf('pointer') === 0 && window.PointerEvent) {
            o.pointerId = 1; o.isPrimary = true; o.pointerType = 'mouse';
            ev = new PointerEvent(type, o);
        } else if (type.indexOf('key') === 0) {
            ev = new KeyboardEvent(type, o);
        } else {
            ev = new MouseEvent(type, o);
        }
        el.dispatchEvent(ev);
    }

    function down(el) { fire(el, 'pointerdown'); fire(el, 'mousedown'); }
    function up(el)   { fire(el, 'pointerup');   fire(el, 'mouseup'); }
    // Not over/out: `out` is an accumulator name in the collecting walks, so a function called
    // `out` is shadowed inside them and fails at run time, in a string no compiler reads.
    function pointerOver(el) { fire(el, 'pointerover'); fire(el, 'mouseover'); fire(el, 'mousemove'); }
    function pointerOut(el)  { fire(el, 'pointerout');  fire(el, 'mouseout'); }

    function setValue(el, text) {
        // React and libraries like it install a value setter on the element instance, so assigning
        // el.value is invisible to them. The prototype descriptor is what their onChange path
        // observes.
        var proto = Object.getPrototypeOf(el);
        var d = Object.getOwnPropertyDescriptor(proto, 'value');
        if (d && d.set) d.set.call(el, text); else el.value = text;
        fire2(el, 'input'); fire2(el, 'change');
    }

    function fire2(el, type) {
        el.dispatchEvent(new Event(type, { bubbles: true }));
    }

    // These are the same state verbs the Zendazo side uses and they must have the same effect. Where
    // a flag has no exact web equivalent, this returns an error rather than succeeding.
    //
    // Only the owning SELECT can change a selection, because an OPTION receives no pointer events
    // and aria-selected is not what a select reads. option.index is already the flattened index.
    function owningSelect(option) {
        var sel = option.parentElement;
        while (sel && sel.tagName !== 'SELECT') sel = sel.parentElement;
        return sel;
    }

    // Assigning selectedIndex clears every other selection of a multi-select.
    function selectOption(option, mode) {
        var sel = owningSelect(option);
        if (!sel) return false;
        if (sel.multiple && mode !== 'only') option.selected = mode !== 'remove';
        else sel.selectedIndex = option.index;
        fire2(sel, 'input'); fire2(sel, 'change');
        return true;
    }

    function setState(el, key, on) {
        switch (key) {
            case 'checked':
                if (el.checked === undefined) return 'no_checked_state';
                el.checked = !!on; fire2(el, 'input'); fire2(el, 'change');
                return null;
            case 'insensitive':
                if (on) el.setAttribute('disabled', ''); else el.removeAttribute('disabled');
                el.setAttribute('aria-disabled', on ? 'true' : 'false');
                return null;
            case 'selected':
            case 'selected2':
            case 'marked':
                // There is no correct way to un-select one option of a single-select.
                if (el.tagName === 'OPTION') {
                    var owner = owningSelect(el);
                    if (!on && !(owner && owner.multiple)) return 'no_unselect_for_option';
                    return selectOption(el, on ? 'add' : 'remove') ? null : 'no_owning_select';
                }
                el.setAttribute('aria-selected', on ? 'true' : 'false');
                return null;
            case 'hover':
                if (on) pointerOver(el); else pointerOut(el);
                return null;
            case 'pressed':
                el.setAttribute('aria-pressed', on ? 'true' : 'false');
                if (on) down(el); else up(el);
                return null;
            default:
                return 'unknown_state:' + key;
        }
    }

    // The ceiling and the default here match WebViewRequestBudget.MaxLongPressMs and
    // DefaultLongPressMs. If the two ends disagree the host stops waiting and reports a
    // timeout for a gesture that did complete.
    //
    // An invalid duration becomes the default gesture, because setTimeout(fn, NaN) fires
    // immediately.
    function pressMs(v) {
        if (v === undefined || v === null || v === '') return 600;
        var n = parseInt(v, 10);
        if (isNaN(n) || n <= 0) return 600;
        return n > 30000 ? 30000 : n;
    }

    // A done callback is how an action that takes time answers. long_press has to hold the button
    // down, so an early reply would let a client move on before the gesture happened.
    function act(target, action, params, done) {
        var el = find(target, newSearchBudget());
        if (!el) return { ok: false, error: 'not_found' };
        params = params || {};

        if (disabled(el) && !(action === 'state')) return { ok: false, error: 'disabled' };

        switch (action) {
            case 'click':
                if (el.tagName === 'OPTION') {
                    if (!selectOption(el, 'only')) return { ok: false, error: 'no_owning_select' };
                    return { ok: true };
                }
                pointerOver(el); down(el); up(el); fire(el, 'click');
                return { ok: true };
            // A press alone selects nothing, so on an OPTION it does nothing. The selection
            // happens on release, where a real click's selection happens too.
            case 'click_down':
            case 'press':
                if (el.tagName === 'OPTION') return { ok: true };
                pointerOver(el); down(el);
                return { ok: true };
            case 'click_up':
            case 'release':
                if (el.tagName === 'OPTION') {
                    if (!selectOption(el, 'only')) return { ok: false, error: 'no_owning_select' };
                    return { ok: true };
                }
                up(el); fire(el, 'click');
                return { ok: true };

            case 'long_press':
                if (el.tagName === 'OPTION') {
                    if (!selectOption(el, 'only')) return { ok: false, error: 'no_owning_select' };
                    return { ok: true };
                }
                // Zendazo fires LongPressAction and then TouchCancel, and deliberately not a click.
                // This holds, releases and adds contextmenu, which is what the web fires for the
                // same gesture.
                pointerOver(el); down(el);
                // The release is wrapped, because this is the only path that promises an answer
                // later. fire() reads getBoundingClientRect and calls dispatchEvent, both
                // page-patchable on a shared world, and a throw out of this callback is not
                // reachable by receive()'s catch -- the request would never be answered at all.
                //
                // The press already happened, so the throw is reported rather than swallowed.
                window.setTimeout(function () {
                    var err = null;
                    try {
                        fire(el, 'pointerup'); fire(el, 'mouseup');
                        fire(el, 'contextmenu');
                    } catch (e) {
                        try { err = String((e && e.message) || e); } catch (e2) { err = 'unstringifiable'; }
                    }
                    done(err === null ? { ok: true }
                                      : { ok: false, error: 'page_error:' + err });
                }, pressMs(params.ms));
                return undefined;                      // answered by done()

            case 'hover':
                pointerOver(el);
                return { ok: true };
            case 'unhover':
                pointerOut(el);
                return { ok: true };
            case 'input':
                if (params.text === undefined) return { ok: false, error: 'missing_param:text' };
                el.focus();
                setValue(el, params.text);
                return { ok: true };

            case 'keypress':
                el.focus();
                var key = params.key || params.text || '';
                // The modified flag maps to ctrlKey only, which is what the shared contract means.
                // One flag driving ctrlKey and metaKey together made a Cmd gesture arrive as a
                // macOS right-click.
                //
                // There is no platform sniffing here, so a caller that wants Cmd asks for meta.
                var mods = {
                    key: key,
                    shiftKey: params.shifted === 'true' || params.shifted === true,
                    ctrlKey:  params.modified === 'true' || params.modified === true
                           || params.ctrl === 'true' || params.ctrl === true,
                    metaKey:  params.meta === 'true' || params.meta === true,
                    altKey:   params.alt  === 'true' || params.alt  === true,
                };
                var typed = (params.text !== undefined && el.value !== undefined) ? String(params.text) : null;
                var strokes = (!params.key && typed !== null) ? Array.from(typed) : [key];
                if (strokes.length < 2) strokes = [key];
                for (var k = 0; k < strokes.length; k++) {
                    mods.key = strokes[k];
                    fire(el, 'keydown', mods);
                    if (typed !== null)
                        setValue(el, (el.value || '') + (strokes.length > 1 ? strokes[k] : typed));
                    fire(el, 'keyup', mods);
                }
                return { ok: true };

            case 'select':
                // Zendazo selects the child at an index. The web equivalents are a select's option
                // and, for anything else, the nth element child.
                if (params.index === undefined) return { ok: false, error: 'missing_param:index' };
                var idx = parseInt(params.index, 10);
                if (isNaN(idx)) return { ok: false, error: 'bad_param:index' };
                // A select's index here is its child index, not its option index. el.options is
                // the flattened option list, and the tree reports el.children, which for a grouped
                // select is the optgroups.
                //
                // An index past the child count is otherwise in range, because options.length is
                // larger.
                if (el.tagName === 'SELECT') {
                    var picked = describableChildren(el, newBudget())[idx];
                    if (!picked || picked.tagName !== 'OPTION')
                        return { ok: false, error: 'index_out_of_range' };
                    selectOption(picked, 'add');
                    return { ok: true };
                }
                // select on an OPTGROUP means what it means on the SELECT. The group is what the
                // tree shows, so it is the route a client reading the tree takes.
                if (el.tagName === 'OPTGROUP') {
                    var inGroup = describableChildren(el, newBudget())[idx];
                    if (!inGroup || inGroup.tagName !== 'OPTION')
                        return { ok: false, error: 'index_out_of_range' };
                    return selectOption(inGroup, 'add')
                        ? { ok: true }
                        : { ok: false, error: 'no_owning_select' };
                }
                var kids = describableChildren(el, newBudget());
                if (idx < 0 || idx >= kids.length) return { ok: false, error: 'index_out_of_range' };
                var kid = kids[idx];
                pointerOver(kid); down(kid); up(kid); fire(kid, 'click');
                return { ok: true };

            case 'scroll':
                if (params.position === 'top') el.scrollTop = 0;
                else if (params.position === 'bottom') el.scrollTop = el.scrollHeight;
                else if (params.direction === 'up') el.scrollTop -= (el.clientHeight || 100);
                else if (params.direction === 'down') el.scrollTop += (el.clientHeight || 100);
                else if (params.direction === 'left') el.scrollLeft -= (el.clientWidth || 100);
                else if (params.direction === 'right') el.scrollLeft += (el.clientWidth || 100);
                else el.scrollIntoView({ block: 'center' });
                return { ok: true };

            case 'state':
                // This sets state, like Zendazo's. Reading is what the tree is for.
                var keys = Object.keys(params);
                if (!keys.length) return { ok: false, error: 'missing_param:state' };
                for (var i = 0; i < keys.length; i++) {
                    var v = params[keys[i]];
                    var err = setState(el, keys[i], v === true || v === 'true' || v === '1');
                    if (err) return { ok: false, error: err };
                }
                return { ok: true };

            default:
                return { ok: false, error: 'unknown_action:' + action };
        }
    }

    // INSTALL_INBOUND is handed this function, so a host hook resolves it once and lexically.
    // A hook that read window.__zalsabexAutomation at each delivery would find whatever page
    // script in a shared world had put there.
    //
    // A declaration, because it hoists: the install runs behind the re-entry guard and before
    // the hello, which is above this line.
    function receive(raw) {
        var m;
        try { m = JSON.parse(raw); } catch (e) { return; }
        if (!m || m.t !== 'req') return;
        function answer(res) {
            if (!res) return;
            res.t = 'reply'; res.id = m.id; res.key = KEY; res.frame = FRAME;
            post(res);
        }

        var res;
        try {
            if (m.op === 'tree')      res = { ok: true, data: tree() };
            else if (m.op === 'act')  res = act(m.target, m.action, m.params, answer);
            else                      res = { ok: false, error: 'unknown_op:' + m.op };
        } catch (e) {
            // The prefix keeps a page's exception text out of the transport namespace. The
            // host reads timeout, no_such_frame and send_failed:* as no answer, and would skip
            // the frame that owns the node.
            //
            // The catch arm is itself page code. The message property is a getter and
            // String(e) runs toString, so a throw there would post no reply at all.
            var msg;
            try { msg = String((e && e.message) || e); } catch (e2) { msg = 'unstringifiable'; }
            res = { ok: false, error: 'page_error:' + msg };
        }
        answer(res);
    }

    // Wrapped, so a page that hardened this slot costs the frame nothing rather than
    // everything: under 'use strict' a write to a non-writable or getter-only property is a
    // TypeError, and the throw would skip start() below -- no hello, no observer, no tree, for
    // the life of the document, and nothing to say the slot was refused. Nothing later in this
    // script reads the slot -- POST and INSTALL_INBOUND are wrapper arguments -- and the hosts
    // whose pages share this window deliver through a hook that closes over receive rather
    // than through the slot.
    //
    // The guard at the top reads this same slot, so the shape that reaches here is one that
    // reads falsy and will not take a write. It also means the guard can never be set, and a
    // second injection into that document installs a second agent.
    try {
        window.__zalsabexAutomation = {
            frame: FRAME,
            receive: receive,
            sayHello: function () { if (started) sayHello(); }
        };
    } catch (e) { }

    // start() runs once per document, because a second MutationObserver would double every walk.
    var started = false;
    function start() {
        if (started) return;
        started = true;
        // The observer is built before anything else in start(). Announcing late costs a message
        // ordering, and observing late costs the dirty channel for the life of the document.

        // The tree changes, so the frame says so rather than making the client poll. This
        // coalesces to one message per animation frame, because one re-render can fire hundreds of
        // mutations.
        var pending = false, pendingSeq = 0;
        // Null until the observer is built. The boot's tellChildren below reuses it rather than
        // enumerating the document again, and null keeps the conservative deep walk when the
        // observer could not be constructed at all.
        var bootRoots = null;
        try {
            var OPTS = { childList: true, subtree: true, attributes: true, characterData: true };
            var observed = (typeof WeakSet === 'function') ? new WeakSet() : null;

            // Shadow roots are re-adopted on every tick, and not only on a childList record.
            // attachShadow on an already-inserted element emits no mutation record.
            var onMutation = function () {
                // Not a Date.now() window: Date.now is page-patchable on the shared-world hosts.
                if (pending) return;
                pending = true;
                var mine = ++pendingSeq, ran = false;
                function tick() {
                    if (ran || mine !== pendingSeq) return;
                    ran = true;
                    pending = false;
                    // Adopt first: the list it returns is what tells tellChildren whether the
                    // shadow-crossing walk is needed at all, and a root created this tick is
                    // then already in it.
                    var roots = adoptShadowRoots(mo, OPTS, observed);
                    tellChildren(roots.length > 0);
                    post({ t: 'dirty', key: KEY });
                }
                try { window.setTimeout(tick, 1000); } catch (e) { }
                schedule(tick);
            };
            var mo = new MutationObserver(onMutation);
            ROOT_ATTACHED = onMutation;
            mo.observe(document.documentElement, OPTS);
            bootRoots = adoptShadowRoots(mo, OPTS, observed);
        } catch (e) { /* no observer, client falls back to polling */ }

        // The host learns this frame exists, and which handle to use, from this message alone.
        // None of the four hosts has a call that enumerates the frames.
        //
        // The inbound flag says whether this frame can be reached, not only heard from.
        //
        // closedShadow says whether absence of the marker means anything on this frame. It
        // needs both a patch that installed and an injection early enough to have seen every
        // root, so a client can tell an element with no closed root from a frame that cannot
        // see one.
        sayHello();
        tellChildren(bootRoots === null ? undefined : bootRoots.length > 0);
        askWhoIAm();
    }

    // A MutationObserver must be attached to each ShadowRoot separately, because subtree:true does
    // not descend through one.
    //
    // The observed set stops a re-attach that would multiply callbacks per mutation.
    // Returns the roots it found, so a caller in the same tick does not enumerate the document
    // a second time to learn whether there are any.
    function adoptShadowRoots(mo, opts, observed) {
        var roots = allShadowRoots(document, [], 0, newSearchBudget());
        for (var i = 0; i < roots.length; i++) {
            // isShadowRoot can return true for a value that is not a shadow root. A shadowRoot
            // getter that returns a primitive, plus a Symbol.hasInstance for it, puts a primitive
            // in this list.
            if (!roots[i] || typeof roots[i] !== 'object') continue;
            if (observed) {
                var seen = false;
                try {
                    seen = observed.has(roots[i]);
                    if (!seen) observed.add(roots[i]);
                } catch (e) { seen = false; }
                // Re-observing a root costs duplicate callbacks, which the coalescing latch
                // absorbs. A throw costs the dirty channel for the life of the document.
                if (seen) continue;
            }
            try { mo.observe(roots[i], opts); } catch (e) { }
        }
        return roots;
    }

    // Keep the receiver. (window.requestAnimationFrame || window.setTimeout)(fn, 0) calls the
    // function detached from window, which throws Illegal invocation in Chromium.
    function schedule(fn) {
        try {
            if (window.requestAnimationFrame) { window.requestAnimationFrame(fn); return; }
            window.setTimeout(fn, 0);
            return;
        } catch (e) { }
        try { fn(); } catch (e) { }
    }

    // document.readyState and document.addEventListener are both page-reachable. A direct start()
    // is better than not starting, because the observer picks up the rest of the DOM.
    try {
        if (document.readyState === 'loading') {
            document.addEventListener('DOMContentLoaded', start);
        } else {
            start();
        }
    } catch (e) {
        try { start(); } catch (e2) { }
    }

}());
";
}
