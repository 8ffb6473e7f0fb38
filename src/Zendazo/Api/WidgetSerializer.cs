using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Base;
using Zendazo.Runtime;
using QuameRio;

namespace Zendazo.Api
{
    /// <summary>
    /// Serializes the live widget tree, the current view and the available actions to JSON for the
    /// automation API; password input text is always replaced with "***" before it leaves the
    /// process.
    /// </summary>
    public class WidgetSerializer
    {
        private readonly QuameRio.Engine _engine;
        private readonly ActionRouter _router;

        // Reflection cache: for each widget Type, the ordered
        // list of ZendazoProperty XML names declared via [ZendazoProperty(...)].
        // Lets us enumerate a widget's settable XML properties without
        // hardcoding a curated allowlist. Populated on first encounter.
        private static readonly Dictionary<Type, List<string>> _zendazoPropertyNamesCache = new Dictionary<Type, List<string>>();

        private static List<string> GetZendazoPropertyNames(Type widgetType)
        {
            // The cache is a plain Dictionary with no lock, so this assumes callers reach it from
            // one thread at a time; an empty list is cached too, so a type with no declared
            // properties is reflected only once.
            if (_zendazoPropertyNamesCache.TryGetValue(widgetType, out var cached))
                return cached;
            var names = new List<string>();
            foreach (var p in widgetType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attr = p.GetCustomAttribute<ZendazoPropertyAttribute>();
                if (attr != null) names.Add(attr.XmlName);
            }
            // Order follows GetProperties, which the runtime does not guarantee, so JSON key order
            // for a type can differ between processes but stays fixed within one.
            _zendazoPropertyNamesCache[widgetType] = names;
            return names;
        }

        // Per-thread circular reference guard for ToJToken. We walk Zendazo
        // Value/ZendazoMap/ZendazoList graphs via reflection and widget objects
        // can carry self-referential fields (e.g. a container caching a
        // back-pointer, a map entry holding its own value). Without a
        // visited set, ToJToken can stack-overflow on deep graphs;
        // without a depth cap, anything that doesn't overflow can still
        // walk pathologically slow.
        [ThreadStatic] private static HashSet<object> _visited;
        /// <summary>
        /// Both fields are ThreadStatic, so each thread starts with depth 0 and a null visited set;
        /// the set is created lazily in ToJToken.
        /// </summary>
        [ThreadStatic] private static int _depth;
        /// <summary>
        /// A graph nested deeper than 256 non-primitive levels is cut off with a "[depth:TypeName]"
        /// marker instead of recursing further.
        /// </summary>
        private const int MaxDepth = 256;

        /// <summary>
        /// True for a widget whose rendered text must not leave the process
        /// through the API: the masked password input.
        /// Matched by type, so the text and everything derived from it is
        /// masked.<seealso cref="Api.SecretMask"/>
        /// </summary>
        private static bool IsSecretWidget(QuameRio.Widget w)
            => w is QuameRio.PasswordInputWidget;

        public WidgetSerializer(QuameRio.Engine engine, ActionRouter router)
        {
            _engine = engine;
            _router = router;
        }

        /// <summary>
        /// Serialize the complete widget tree with XML properties.
        /// </summary>
        public JObject SerializeTree()
        {
            var windows = _engine.GetAllToplevelWidgets();
            var renderSize = _engine.Window.RenderAreaSize;

            // Only really visible toplevel windows are emitted; a hidden window and its whole
            // subtree are left out of "windows".
            var scene = new JObject
            {
                ["screen"] = GetCurrentScreen(),
                ["scene"] = new JObject
                {
                    ["width"] = renderSize.Width,
                    ["height"] = renderSize.Height,
                    ["scale"] = _engine.ScaleFactor
                },
                ["windows"] = new JArray(windows
                    .Where(w => w.ReallyVisible)
                    .Select(w => SerializeWidget(w))
                    .ToArray())
            };

            return scene;
        }

        /// <summary>
        /// Get the current property text value for any widget (simulates XML property access).
        /// </summary>
        private string GetPropertyText(QuameRio.Widget widget)
        {
            try
            {
                // Use reflection to access the property_text property
                var propertyInfo = widget.GetType().GetProperty("property_text");
                if (propertyInfo != null)
                {
                    var value = propertyInfo.GetValue(widget);
                    if (value != null)
                    {
                        var text = value.ToString();
                        if (!string.IsNullOrEmpty(text))
                            return SecretMask.Masks(IsSecretWidget(widget), "text") ? "***" : text;
                    }
                }
            }
            catch { /* ignore reflection errors */ }

            // Null also covers a missing property_text, a null or empty value and any reflection
            // exception, and callers treat all of these as "no text".
            return null;
        }

        /// <summary>
        /// Serialize the widget's non-default properties: sensitivity, bounds,
        /// scroll state and its declared XML properties.
        /// </summary>
        private JObject SerializeProperties(QuameRio.Widget widget)
        {
            var props = new JObject();

            // Non-default visibility modifiers
            if (!widget.Sensitive) props["sensitive"] = false;

            // Absolute screen position and size
            var screenPos = GetScreenPosition(widget);
            props["bounds"] = new JObject
            {
                ["x"] = screenPos.X,
                ["y"] = screenPos.Y,
                ["width"] = widget.Size.Width,
                ["height"] = widget.Size.Height
            };

            // Clipped by an active scroll window (parent is ScrollPanel or DynamicList)
            if (IsClippedByScrollContainer(widget)) props["clipped"] = true;

            // Scroll container state: current position and allowed range
            if (widget is QuameRio.ScrollPanel sp)
            {
                props["scroll_offset"] = sp.property_scroll_position;
                props["scroll_max"] = sp.property_maximum_scroll_position;
            }
            else if (widget is QuameRio.DynamicList dl)
            {
                props["scroll_offset"] = dl.property_scroll_position;
                props["scroll_max"] = dl.ApiMaxScrollOffset;
            }

            // Measure-pass diagnostics of a box panel's flex layout.
            if (widget is QuameRio.BoxPanel _bp && _bp.TryGetFlexProbeSnapshot(out var _flexProbe))
            {
                props["flex_probe"] = new JObject
                {
                    ["measure_calls"] = _flexProbe.MeasureCalls,
                    ["flex_passes"] = _flexProbe.FlexPasses,
                    ["basis_calls"] = _flexProbe.BasisCalls,
                    ["final_calls"] = _flexProbe.FinalCalls,
                    ["cross_fill_calls"] = _flexProbe.CrossFillCalls
                };
            }

            // The XML properties the widget declared via [ZendazoProperty("name")],
            // cached by type. Each one is read through the binding context; when
            // that fails, the widget's backing field is read instead.
            var ctxBinding = widget.LoadContext?.BrooContext?.Binding;
            // Without a binding context, only the built-in entries above are returned and the
            // declared XML properties are skipped.
            if (ctxBinding == null) return props;

            var zendazoValue = Value.Make(widget);
            var attrNames = GetZendazoPropertyNames(widget.GetType());
            var secret = IsSecretWidget(widget);
            Value val = null;
            foreach (var name in attrNames)
            {
                switch (name)
                {
                    // These names are skipped because size and position already appear under
                    // "bounds" and the name under "elementName", or they carry no automation
                    // value.
                    case "size":
                    case "root_location":
                    case "name":
                    case "debug":
                    case "canmoveout": continue;
                }
                // The secret check runs before either read path, so a masked property is never
                // read, not even through the backing-field fallback.
                if (SecretMask.Masks(secret, name))
                {
                    props[name] = "***";
                    continue;
                }
                // A binding value whose GetString is null leaves the key absent and does not fall
                // back to the backing field; the fallback runs only when TryGetMember fails or
                // returns a null Value.
                if (ctxBinding.TryGetMember(zendazoValue, name, true, out val) && val != null)
                {
                    var s = val.GetString();
                    if (s != null) props[name] = s;
                }
                else
                {
                    TryReadBackingField(widget, name, props);
                }
            }

            return props;
        }

        /// <summary>
        /// Fallback reader: when TryGetMember fails for an attribute name,
        /// fall back to the widget's C# backing field. The field name is the
        /// attribute name without dashes behind an underscore:
        /// image-path → _imagepath, source → _source, callback-root
        /// → _callbackroot, etc.
        /// </summary>
        private static void TryReadBackingField(QuameRio.Widget widget, string zendazoName, JObject props)
        {
            try
            {
                // Transition-state reads (transitionstate, transition-id, ...)
                // route through ZendazoPropertyReader so the transition's state
                // is exposed to automation callers.
                if (BrooPropertyReader.IsTransitionProperty(zendazoName))
                {
                    // A transition property never falls through to the field reads below, even
                    // when the transition read fails.
                    if (BrooPropertyReader.TryReadTransitionValue(widget, zendazoName, out var transitionValue))
                    {
                        var jt = ToJToken(transitionValue);
                        if (jt != null) props[zendazoName] = jt;
                    }
                    return;
                }

                // 1) Direct underscore field: _imagepath, _source, ...
                var fieldName = "_" + zendazoName.Replace("-", "");
                var field = widget.GetType().GetInstanceField(fieldName);
                if (field != null)
                {
                    var raw = field.GetValue(widget);
                    if (raw != null)
                    {
                        var jt = ToJToken(raw);
                        if (jt != null) { props[zendazoName] = jt; return; }
                    }
                }

                // 2) Property-object variant: _foocolorprop / _fooprop
                var propFieldName = fieldName + "prop";
                var propField = widget.GetType().GetInstanceField(propFieldName);
                if (propField == null) return;
                var propValue = propField.GetValue(widget);
                if (propValue == null) return;

                // .Value is the raw inner value (the underlying string path,
                // color name, etc), which is what an automation caller wants.
                var valueProp = propValue.GetType().GetProperty("Value");
                if (valueProp == null) return;
                object objValue;
                // The getter is guarded on its own so that a throwing Value property leaves the
                // key absent instead of relying on the outer catch.
                try { objValue = valueProp.GetValue(propValue); }
                catch { objValue = null; }
                if (objValue == null) return;

                var jt2 = ToJToken(objValue);
                if (jt2 != null) props[zendazoName] = jt2;
            }
            catch { /* never let introspection break the API */ }
        }

        /// <summary>
        /// Convert arbitrary values to JToken, walking Value / ZendazoMap /
        /// ZendazoList graphs; falls back to ToString for opaque CLR objects.
        /// </summary>
        private static JToken ToJToken(object obj)
        {
            if (obj == null) return null;
            if (obj is string s) return new JValue(s);
            if (obj is bool b) return new JValue(b);
            // An int is widened to long so that ints and longs produce the same JSON integer token
            // type.
            if (obj is int i) return new JValue((long)i);
            if (obj is long lng) return new JValue(lng);
            if (obj is float f) return new JValue(f);
            if (obj is double d) return new JValue(d);

            // Depth cap and circular-reference guard for everything that
            // isn't a primitive. Without these, a self-referential widget
            // field can stack-overflow ToJToken or pathologically slow
            // it down.
            if (_depth >= MaxDepth)
                return new JValue($"[depth:{obj.GetType().Name}]");
            // The set compares by reference, so two distinct but equal objects are both walked and
            // only the same instance counts as circular.
            if (_visited == null)
                _visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            // Only the current recursion path is tracked, because the finally below removes the
            // object again; a value shared by two siblings is therefore serialized twice rather
            // than being marked circular.
            if (!_visited.Add(obj))
                return new JValue($"[circular:{obj.GetType().Name}]");

            _depth++;
            try
            {
            // Zendazo.runtime Value wrapper → unwrap first.
            if (obj is Value zendazoValue)
            {
                // If GetObject throws, the value's string form is used so that one bad entry still
                // produces a token.
                try { return ToJToken(zendazoValue.GetObject()); }
                catch { return new JValue(zendazoValue.GetString()); }
            }

            if (obj is ZendazoMap map)
            {
                var mapObj = new JObject();
                foreach (var kvp in map)
                {
                    var key = kvp.property_key?.GetString();
                    // Entries with a null key are dropped. If two keys produce the same string,
                    // the later entry overwrites the earlier one.
                    if (key != null) mapObj[key] = ToJToken(kvp.property_val);
                }
                return mapObj;
            }

            if (obj is ZendazoList list)
            {
                var arr = new JArray();
                // A null item still adds a JSON null here, so list positions stay aligned with the
                // source list.
                foreach (var item in list) arr.Add(ToJToken(item));
                return arr;
            }

                // Opaque CLR object - only worth serializing if it has a
                // meaningful ToString that isn't just the type name.
                var str = obj.ToString();
                // An object whose ToString is only its type's full name yields null, and callers
                // then leave the key out.
                if (str != null && str != obj.GetType().FullName)
                    return new JValue(str);

                return null;
            }
            finally
            {
                _depth--;
                // Depth and the visited entry are always unwound, including on exception and on
                // the early returns above, so later calls on this thread start clean.
                _visited.Remove(obj);
            }
        }

        /// <summary>
        /// Get the absolute screen position of a widget.
        /// </summary>
        private static QuameRio.PointF GetScreenPosition(QuameRio.Widget widget)
        {
            widget.GetRealLocation(out float x, out float y);
            return new QuameRio.PointF(x, y);
        }

        /// <summary>
        /// True when the widget is entirely outside a scroll window's visible viewport.
        /// </summary>
        private static bool IsClippedByScrollContainer(QuameRio.Widget widget)
        {
            for (var parent = widget.Parent; parent != null; parent = parent.Parent)
            {
                // Only the nearest scroll ancestor is checked, and the loop stops there; outer
                // scroll containers do not affect the result.
                if (parent is QuameRio.ScrollPanel || parent is QuameRio.DynamicList)
                {
                    var cp = GetScreenPosition(parent);
                    var cw = parent.Size.Width;
                    var ch = parent.Size.Height;
                    var p  = GetScreenPosition(widget);
                    var w  = widget.Size.Width;
                    var h  = widget.Size.Height;
                    // Touching edges count as outside. Example: with a viewport at y 100–300, a
                    // child at y 300 is clipped, while one at y 299 is not.
                    if (p.Y + h <= cp.Y || p.Y >= cp.Y + ch ||
                        p.X + w <= cp.X || p.X >= cp.X + cw)
                        return true;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Serialize a widget and its children recursively (tree view).
        /// </summary>
        private JObject SerializeWidget(QuameRio.Widget widget)
        {
            var widgetObj = new JObject
            {
                ["instanceId"] = widget.Id.ToString(),
                ["automationId"] = widget.AutomationId,
                ["elementName"] = widget.RawName != "" ? widget.RawName : null,
                ["typeName"] = widget.GetType().Name,
                ["sourceComponent"] = GetSourceComponent(widget),
                ["visible"] = widget.ReallyVisible
            };

            var state = widget.State;

            // State flags. ContainsPlus returns true when the requested bit is
            // set; the bits are independent, so the same widget can be e.g.
            // both selected and hovered.
            var stateObj = new JObject();
            if (state.ContainsPlus(QuameRio.WidgetState.Selected)) stateObj["selected"] = true;
            if (state.ContainsPlus(QuameRio.WidgetState.Selected2)) stateObj["selected2"] = true;
            if (state.ContainsPlus(QuameRio.WidgetState.Checked)) stateObj["checked"] = true;
            if (state.ContainsPlus(QuameRio.WidgetState.Hover)) stateObj["hover"] = true;
            if (state.ContainsPlus(QuameRio.WidgetState.Pressed)) stateObj["pressed"] = true;
            if (state.ContainsPlus(QuameRio.WidgetState.Insensitive)) stateObj["insensitive"] = true;
            widgetObj["state"] = stateObj;

            // Widget properties (simulates XML property access)
            var properties = SerializeProperties(widget);
            if (properties.Count > 0)
                widgetObj["properties"] = properties;

            // Action capabilities: what types of interaction this widget supports.
            // Useful for action dispatch validation and scripted interaction.
            var actions = new JArray();
            if (widget.ClickAction != null)      actions.Add(new JValue("click"));
            if (widget.RightClickAction != null)  actions.Add(new JValue("rightclick"));
            if (widget.ClickDownAction != null)   actions.Add(new JValue("click_down"));
            if (actions.Count > 0)
                widgetObj["actions"] = actions;

            // Children: visible widgets only, with ListWidget and DynamicList
            // in reading order (top-to-bottom, then left-to-right), keyed on
            // the widget's screen position.
            IEnumerable<QuameRio.Widget> visibleChildren =
                widget.AllChildren.Where(child => child.ReallyVisible);
            // Ties on Y fall back to X, and OrderBy is stable, so children at the same position
            // keep their original order.
            if (widget is QuameRio.ListWidget || widget is QuameRio.DynamicList)
                visibleChildren = visibleChildren
                    .Select(child => new { child, pos = GetScreenPosition(child) })
                    .OrderBy(t => t.pos.Y)
                    .ThenBy(t => t.pos.X)
                    .Select(t => t.child);
            var childrenArray = new JArray();
            foreach (var child in visibleChildren)
            {
                childrenArray.Add(SerializeWidget(child));
            }

            // A NativeWebViewWidget carries its page DOM as a subtree of its
            // own. It rides the same children array, so every consumer that
            // walks `children` sees it without a second branch.
            foreach (var domFrame in WebViewFramesFor(widget))
                childrenArray.Add(domFrame);

            if (childrenArray.Count > 0)
                widgetObj["children"] = childrenArray;

            return widgetObj;
        }

        /// <summary>
        /// The page DOM riding on a widget, expressed as serialized subtrees in
        /// the shape SerializeWidget produces.
        ///
        /// Empty, not null, when the widget is not a WebView or has no
        /// automation session.
        /// </summary>
        private static IReadOnlyList<JObject> WebViewFramesFor(QuameRio.Widget widget)
        {
            var surface = (widget as QuameRio.WebView.NativeWebViewWidget)?.AutomationSurface;
            if (surface == null)
            {
                return QuameRio.WebView.Automation.WebViewAutomationNodes.NoFrames;
            }

            // A surface without a live session yields no frames; the method never returns null, so
            // callers can enumerate the result directly.
            var session = QuameRio.WebView.Automation.WebViewAutomation.For(surface);
            if (session == null)
            {
                return QuameRio.WebView.Automation.WebViewAutomationNodes.NoFrames;
            }

            return QuameRio.WebView.Automation.WebViewAutomationNodes.Frames(session);
        }

        /// <summary>
        /// Serialize the current screen view - what's visible and what actions
        /// are available on the current screen.
        /// </summary>
        public JObject SerializeView()
        {
            var data = new JObject();
            var actions = new JArray();

            foreach (var window in _engine.GetWindows().Where(w => w.ReallyVisible))
            {
                CollectDataAndActions(window, "", data, actions);
            }

            return new JObject
            {
                ["screen"] = GetCurrentScreen(),
                ["data"] = data,
                ["actions"] = actions
            };
        }

        /// <summary>
        /// Get actions that are currently available.
        /// </summary>
        public JArray SerializeActions()
        {
            var result = new JArray();
            // Windows under a blocking modal offer no actions; the modal test
            // is the router's own.
            foreach (var window in _engine.GetWindows().Where(w =>
                w.ReallyVisible && _router.BlockingModal(w) == null))
            {
                CollectActions(window, "", result);
            }
            return result;
        }

        /// <summary>
        /// Collect both data and actions in one traversal (view mode).
        /// </summary>
        private void CollectDataAndActions(QuameRio.Widget widget, string path, JObject data, JArray actions)
        {
            // An invisible widget hides its whole subtree, including any WebView DOM below it.
            if (!widget.ReallyVisible) return;

            var instanceId = widget.Id.ToString();

            // Collect data
            var propertyText = GetPropertyText(widget);
            if (propertyText != null)
            {
                data[instanceId] = propertyText;
            }

            // Collect actions
            if (widget.ClickAction != null && widget.Sensitive)
            {
                actions.Add(new JObject
                {
                    ["instanceId"] = widget.Id.ToString(),
                    ["type"] = "click",
                    ["elementName"] = widget.RawName != "" ? widget.RawName : null,
                    ["typeName"] = widget.GetType().Name,
                    ["label"] = propertyText ?? widget.RawName ?? widget.GetType().Name,
                    ["enabled"] = !widget.State.ContainsPlus(QuameRio.WidgetState.Insensitive)
                });
            }

            if (widget.RightClickAction != null && widget.Sensitive)
            {
                actions.Add(new JObject
                {
                    ["instanceId"] = widget.Id.ToString(),
                    ["type"] = "rightclick",
                    ["elementName"] = widget.RawName != "" ? widget.RawName : null,
                    ["typeName"] = widget.GetType().Name,
                    ["label"] = propertyText ?? widget.RawName ?? widget.GetType().Name,
                    ["enabled"] = !widget.State.ContainsPlus(QuameRio.WidgetState.Insensitive)
                });
            }

            // Splice the embedded page's DOM into the view so its controls
            // show up in `actions` and `data`.
            WebViewSplice.Collect(WebViewFramesFor(widget), data, actions);

            // Recurse into children (always pass instanceId as parent path for data)
            foreach (var child in widget.AllChildren)
            {
                CollectDataAndActions(child, instanceId, data, actions);
            }
        }

        /// <summary>
        /// Walk the widget tree and collect all actionable widgets.
        /// </summary>
        private void CollectActions(QuameRio.Widget widget, string path, JArray actions)
        {
            if (!widget.ReallyVisible)
                return;

            if (widget.ClickAction != null)
            {
                var text = GetPropertyText(widget);
                actions.Add(new JObject
                {
                    ["instanceId"] = widget.Id.ToString(),
                    ["type"] = "click",
                    ["elementName"] = widget.RawName != "" ? widget.RawName : null,
                    ["typeName"] = widget.GetType().Name,
                    ["label"] = text ?? widget.RawName ?? widget.GetType().Name,
                    ["enabled"] = widget.Sensitive && !widget.State.ContainsPlus(QuameRio.WidgetState.Insensitive)
                });
            }

            if (widget.RightClickAction != null)
            {
                var text = GetPropertyText(widget);
                actions.Add(new JObject
                {
                    ["instanceId"] = widget.Id.ToString(),
                    ["type"] = "rightclick",
                    ["elementName"] = widget.RawName != "" ? widget.RawName : null,
                    ["typeName"] = widget.GetType().Name,
                    ["label"] = text ?? widget.RawName ?? widget.GetType().Name,
                    ["enabled"] = widget.Sensitive && !widget.State.ContainsPlus(QuameRio.WidgetState.Insensitive)
                });
            }

            // Splice the embedded page's DOM actions.
            WebViewSplice.Collect(WebViewFramesFor(widget), null, actions);

            // Always recurse into children so nested clickable widgets are discovered.
            foreach (var child in widget.AllChildren)
            {
                CollectActions(child, "", actions);
            }
        }

        /// <summary>
        /// Emit the source-component name of the widget's nearest ancestor
        /// componentpanel, or null when the widget stands alone.
        /// </summary>
        private static string GetSourceComponent(QuameRio.Widget widget)
        {
            // Walk up the parent chain to find the nearest componentpanel
            // ancestor and emit its source component's Name. Null for widgets
            // that aren't inside a component.
            for (var w = widget; w != null; w = w.Parent)
            {
                // The private "_component" field is read through reflection; if it is missing or
                // renamed, the walk continues to outer component panels.
                if (!(w is QuameRio.ComponentPanel cp)) continue;
                try
                {
                    var field = cp.GetType().GetField("_component",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field?.GetValue(cp) is QuameRio.Component cmp && cmp.Name != null)
                        return cmp.Name;
                }
                catch { /* reflection failure → don't emit the field */ }
            }
            return null;
        }

        /// <summary>
        /// Walk the widget tree from the visible windows and collect every
        /// NativeWebViewWidget that has registered its automation surface.
        ///
        /// Tuple fields are (widgetInstanceId, automationId, absX, absY,
        /// width, height, surface).
        /// </summary>
        public List<(string instanceId, string automationId, float x, float y, float width, float height, QuameRio.WebView.IWebViewSurface surface)> CollectWebViewSurfaces()
        {
            var result = new List<(string, string, float, float, float, float, QuameRio.WebView.IWebViewSurface)>();
            foreach (var window in _engine.GetWindows().Where(w => w.ReallyVisible))
            {
                CollectWebViewSurfaces(window, result);
            }
            return result;
        }

        private void CollectWebViewSurfaces(
            QuameRio.Widget widget,
            List<(string, string, float, float, float, float, QuameRio.WebView.IWebViewSurface)> into)
        {
            if (widget == null || !widget.ReallyVisible) return;

            if (widget is QuameRio.WebView.NativeWebViewWidget webView)
            {
                var surface = webView.AutomationSurface;
                if (surface != null)
                {
                    var pos = GetScreenPosition(widget);
                    into.Add((
                        widget.Id.ToString(),
                        widget.AutomationId,
                        pos.X,
                        pos.Y,
                        widget.Size.Width,
                        widget.Size.Height,
                        surface));
                }
            }

            // Recurse through all children; any of them can host a WebView
            // in its subtree.
            foreach (var child in widget.AllChildren)
            {
                CollectWebViewSurfaces(child, into);
            }
        }

        /// <summary>
        /// Determine the current screen by finding the main toplevel window.
        /// </summary>
        private string GetCurrentScreen()
        {
            // Find the main visible toplevel window name
            foreach (var window in _engine.GetWindows())
            {
                // The first visible named window in GetWindows order wins, so that order decides
                // which screen is reported.
                if (window.ReallyVisible && window.Name != null)
                {
                    return window.Name;
                }
            }
            return "unknown";
        }
    }
}
