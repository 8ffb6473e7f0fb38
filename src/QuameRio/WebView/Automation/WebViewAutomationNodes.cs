using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace QuameRio.WebView.Automation
{
    /// <summary>
    /// Maps a captured tree onto the instances node shape. Pure: no surface, nothing live, no IO, so
    /// the rules under it are testable without a WebView2.
    /// </summary>
    public static class WebViewAutomationNodes
    {
        /// <summary>
        /// Shared mutable instance; anything added to it is seen by every caller.
        /// </summary>
        public static readonly List<JObject> NoFrames = new();

        /// <summary>
        /// The <c>state</c> object for a frame node. Each flag is set only when it holds, because
        /// absence is never a claim.
        /// </summary>
        static JObject BuildFrameState(bool detectsClosedShadow, bool sendOnly,
                                                      bool rootClosedShadow)
        {
            var state = new JObject();
            // Inverted on purpose: the flag marks that closed shadow roots could not be detected,
            // so it appears only when detection is missing.
            if (!detectsClosedShadow) state["closedShadowUnknown"] = true;
            if (sendOnly) state["unreachable"] = true;
            if (rootClosedShadow) state["closedShadow"] = true;
            return state;
        }

        /// <summary>
        /// One frame's document root as an instances node. <paramref name="isTop"/> is supplied by
        /// the caller, which already knows whether the tree belongs to the top frame.
        /// </summary>
        public static JObject Frame(JObject frameTree, bool isTop, bool detectsClosedShadow,
                                            bool sendOnly)
        {
            if (frameTree == null) return null;

            var url = Shape.Str(frameTree["url"]);

            var frame = new JObject
            {
                ["instanceId"] = null,
                ["automationId"] = null,
                ["elementName"] = url,
                ["typeName"] = "WebViewFrame",
                ["sourceComponent"] = null,
                ["visible"] = true,
                ["state"] = BuildFrameState(detectsClosedShadow, sendOnly,
                    Shape.Bool(frameTree["rootClosedShadow"]) == true),
                ["properties"] = new JObject
                {
                    ["url"] = url,
                    ["title"] = Shape.Str(frameTree["title"]),
                    ["isTopFrame"] = isTop,
                    ["truncated"] = Shape.Bool(frameTree["truncated"]) == true
                }
            };

            var children = Nodes(frameTree["nodes"] as JArray);
            // Children is omitted rather than empty, matching Node.
            if (children.Count > 0) frame["children"] = children;
            return frame;
        }

        /// <summary>
        /// Every readable frame of a session as top-level instances nodes, with each child frame
        /// nested under the node in its parent's tree that owns it.
        ///
        /// <list type="bullet">
        /// <item><description>
        /// A child whose owner is not found in a complete parent tree is skipped rather than
        /// grafted onto the wrong element.
        /// </description></item>
        /// <item><description>
        /// A child whose parent tree is missing, unreadable or truncated stays top-level.
        /// </description></item>
        /// </list>
        /// </summary>
        public static List<JObject> Frames(WebViewAutomationSession session)
        {
            var result = new List<JObject>();
            if (session == null) return result;

            var frameNodes = new Dictionary<string, JObject>();
            var placement = new List<(string FrameId, string ParentFrameId, string OwnerInstanceId)>();
            var placeable = new HashSet<string>();

            foreach (var (tree, frameId, parentFrameId, ownerInstanceId, isTop, closedShadow, sendOnly) in session.SnapshotTrees())
            {
                var node = Frame(tree, isTop, closedShadow, sendOnly);
                // A frame with no id cannot be a parent or be placed, so it is dropped entirely.
                if (node == null || frameId == null) continue;

                frameNodes[frameId] = node;

                // Only a complete, readable tree can be relied on to contain the element that
                // hosts a child frame.
                if (!sendOnly && Shape.Bool(tree["truncated"]) != true)
                {
                    placeable.Add(frameId);
                }

                // Kept in snapshot order; placement below follows this order, so a frame's parent
                // may not yet be nested when the child is placed.
                placement.Add((frameId, parentFrameId, ownerInstanceId));
            }

            // Maps each frame that has been nested to the parent it was nested under.
            var consumed = new Dictionary<string, string>();

            // Nesting `child` under `parent` and nesting `parent` under `child` must not be allowed
            // together, or the tree becomes a cycle.
            bool WouldCycle(string frameId, string parentId)
            {
                var at = parentId;
                // The hop bound stops the walk even if consumed ever held a loop; a chain can be
                // at most as long as the number of frames.
                for (var hops = 0; at != null && hops <= placement.Count; hops++)
                {
                    if (at == frameId) return true;
                    if (!consumed.TryGetValue(at, out at)) return false;
                }
                return false;
            }

            foreach (var (frameId, parentFrameId, ownerInstanceId) in placement)
            {
                var node = frameNodes[frameId];

                JObject host = null;
                // A frame missing either its parent id or owner id, or whose parent is absent,
                // falls through to top level.
                if (parentFrameId != null &&
                    ownerInstanceId != null &&
                    !WouldCycle(frameId, parentFrameId) &&
                    frameNodes.TryGetValue(parentFrameId, out var parentTree))
                {
                    host = FindByInstanceId(parentTree, ownerInstanceId);
                    // The owner may simply be cut off from a truncated or unreadable parent, so
                    // only a complete parent justifies skipping.
                    if (host == null && placeable.Contains(parentFrameId))
                    {
                        // The parent tree is complete and does not contain the owner element:
                        // skip the frame rather than hang it under the wrong element.
                        continue;
                    }
                }

                if (host != null)
                {
                    if (host["children"] is not JArray children)
                    {
                        children = new JArray();
                        host["children"] = children;
                    }
                    children.Add(node);
                    // Recorded only on a successful nesting, so later cycle checks follow real
                    // edges.
                    consumed[frameId] = parentFrameId;
                }
                else
                {
                    result.Add(node);
                }
            }

            return result;
        }

        static JObject FindByInstanceId(JToken node, string instanceId, int depth = 0)
        {
            // Same depth limit as Nodes, so a search never goes deeper than the mapped tree.
            if (depth > 68) return null;

            if (node is not JObject obj) return null;
            // With a null instanceId this matches the first node without one; callers pass a
            // non-null id.
            if (Shape.Str(obj["instanceId"]) == instanceId) return obj;

            if (obj["children"] is JArray children)
            {
                foreach (var child in children)
                {
                    var found = FindByInstanceId(child, instanceId, depth + 1);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>Map a reported child array to instances nodes, preserving order.</summary>
        public static JArray Nodes(JArray reported)
        {
            return Nodes(reported, 0);
        }

        static JArray Nodes(JArray reported, int depth)
        {
            var result = new JArray();
            // Beyond depth 68 children are silently dropped, bounding recursion on deep or hostile
            // trees.
            if (reported == null || depth > 68) return result;

            foreach (var item in reported)
            {
                // Non-object entries are skipped, so the output may be shorter than the input.
                if (item is JObject nodeObj)
                {
                    result.Add(Node(nodeObj, depth));
                }
            }
            return result;
        }

        /// <summary>Map one reported node, or null if it was null.</summary>
        public static JObject Node(JObject r)
        {
            return Node(r, 0);
        }

        static JObject Node(JObject r, int depth)
        {
            if (r == null) return null;

            var state = new JObject();
            // The page's disabled is reported under the name insensitive.
            if (Shape.Bool(r["disabled"]) == true) state["insensitive"] = true;
            if (Shape.Bool(r["checked"]) == true) state["checked"] = true;
            // Occlusion is carried into state rather than dropped.
            if (Shape.Bool(r["occluded"]) == true) state["occluded"] = true;
            // A node that sits behind a closed shadow root.
            if (Shape.Bool(r["closedShadow"]) == true) state["closedShadow"] = true;

            var properties = new JObject();

            if (r["rect"] is JObject rect)
            {
                properties["bounds"] = new JObject
                {
                    ["x"] = Shape.Num(rect["x"]),
                    ["y"] = Shape.Num(rect["y"]),
                    ["width"] = Shape.Num(rect["w"]),
                    ["height"] = Shape.Num(rect["h"])
                };
            }

            // What a user reads and what was typed in, kept apart.
            var name = Shape.Str(r["name"]);
            var value = Shape.Str(r["value"]);
            if (name != null) properties["text"] = name;
            if (value != null) properties["value"] = value;

            var mapped = new JObject
            {
                ["instanceId"] = Shape.Str(r["instanceId"]),
                ["automationId"] = Shape.Str(r["automationId"]),
                ["elementName"] = Shape.Str(r["path"]),
                ["typeName"] = Shape.Str(r["role"]) ?? "unknown",
                ["sourceComponent"] = null,
                ["visible"] = Shape.Bool(r["visible"]) == true,
                ["state"] = state
            };

            if (properties.Count > 0) mapped["properties"] = properties;

            if (r["actions"] is JArray reportedActions && reportedActions.Count > 0)
            {
                var actions = new JArray();
                foreach (var action in reportedActions)
                {
                    var token = Shape.Str(action);
                    // Non-string actions are dropped; an all-invalid list leaves no actions key at
                    // all.
                    if (token != null) actions.Add(token);
                }
                if (actions.Count > 0) mapped["actions"] = actions;
            }

            var children = Nodes(r["children"] as JArray, depth + 1);
            if (children.Count > 0) mapped["children"] = children;

            return mapped;
        }
    }
}
