using System.Collections;
using System.Collections.Generic;
using QuameRio.WebView.Automation;
using Newtonsoft.Json.Linq;

namespace Zendazo.Api
{
    /// <summary>
    /// Merges the shaped frames the panel already computed into Data and Actions.
    ///
    /// Data is a visible node's non-null shaped text; Action is a VISIBLE node with a
    /// non-empty actions array. Both are keyed by the node's instance id, and only an id
    /// that names a page handle (WebViewDispatchPolicy.NamesAPageHandle) keys anything.
    /// A disabled node is still listed as an Action, with enabled false.
    /// </summary>
    public static class WebViewSplice
    {
        public static readonly JArray None = new JArray();

        /// <summary>
        /// The shaped node's instance id when that id is a PAGE HANDLE; null otherwise,
        /// so no other id may key page data or admit an action.
        /// </summary>
        public static string AddressOf(JObject node)
        {
            if (node == null) return null;
            // instanceId is read as a string and must pass the page-handle test; any other id
            // yields null, which keys nothing.
            string id = Shape.Str(node["instanceId"]);
            return WebViewDispatchPolicy.NamesAPageHandle(id) ? id : null;
        }

        /// <summary>The node is VISIBLE (the gate for both Data and Actions).</summary>
        public static bool IsActionable(JObject node)
        {
            return node != null && Shape.Bool(node["visible"]) == true;
        }

        /// <summary>A node is enabled unless state.insensitive is true.</summary>
        public static bool IsEnabled(JObject node)
        {
            // Only an explicit true disables a node. A missing state or insensitive value leaves
            // it enabled.
            return node != null && Shape.Bool(node["state"]?["insensitive"]) != true;
        }

        /// <summary>
        /// Walks one shaped tree: every VISIBLE node with a page-handle id and non-null text
        /// is Data (instanceId → text; the LAST wins on a key collision).
        /// </summary>
        public static void CollectData(JObject node, JObject data)
        {
            if (node == null || data == null) return;
            string id = AddressOf(node);
            string text = Shape.Str(node["properties"]?["text"]);
            // Empty text is still recorded, since only null text is skipped. A later node with the
            // same id overwrites the earlier one.
            if (!string.IsNullOrEmpty(id) && text != null && IsActionable(node))
                data[id] = text;
            // Children are walked even when this node is invisible or unkeyed, so a visible child
            // under a hidden parent still contributes.
            foreach (JToken child in node["children"] as JArray ?? None)
                CollectData(child as JObject, data);
        }

        /// <summary>
        /// Walks one shaped tree: every VISIBLE node with a non-empty actions
        /// array contributes one Action per verb. label: properties.text ?? automationId
        /// ?? typeName.
        /// </summary>
        public static void CollectActions(JObject node, JArray actions)
        {
            if (node == null || actions == null) return;
            string id = AddressOf(node);
            JArray verbs = node["actions"] as JArray;
            if (!string.IsNullOrEmpty(id) && verbs != null && verbs.Count > 0 && IsActionable(node))
            {
                // One entry is added per verb, so a node with two verbs appears twice with the
                // same instanceId.
                foreach (JToken type in verbs)
                    actions.Add(new JObject
                    {
                        ["instanceId"] = node["instanceId"],
                        ["automationId"] = node["automationId"],
                        ["type"] = type,
                        ["elementName"] = node["elementName"],
                        ["typeName"] = node["typeName"],
                        ["label"] = Shape.Str(node["properties"]?["text"])
                            ?? Shape.Str(node["automationId"]) ?? Shape.Str(node["typeName"]),
                        ["enabled"] = IsEnabled(node),
                    });
            }
            // Recursion has no depth limit; a very deep tree recurses once per level.
            foreach (JToken child in node["children"] as JArray ?? None)
                CollectActions(child as JObject, actions);
        }

        /// <summary>Collects both arrays from a batch of shaped tree roots (the mount replay, or the root list).</summary>
        public static void Collect(IEnumerable<JToken> frames, JObject data, JArray actions)
        {
            if (frames == null) return;
            foreach (JToken frame in frames)
            {
                JObject node = frame as JObject;
                // A null data or actions argument skips that half of the collection only.
                // Non-object frames become null and are ignored.
                if (data != null) CollectData(node, data);
                if (actions != null) CollectActions(node, actions);
            }
        }
    }
}
