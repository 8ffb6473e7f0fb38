/*
 * Answers the bits verbs of a remote request. TryAnswer routes get_manifest, set_override and
 * clear_override to private handlers. Each handler replies exactly once through complete, with a
 * status string and an optional JDictionary body. The two write verbs call overridesChanged after
 * changing overrides and pass their reply through WithStored.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.BitsManagement.Contracts
{
    /// <summary>
    /// Extension verbs for the bits: get_manifest, set_override and clear_override.
    ///
    /// Return true if the verb was handled.
    /// </summary>
    public static class BitsRemoteReplies
    {
        public static bool TryAnswer(bool enabled, BitsService bits, string verb, JDictionary request,
            Action overridesChanged, Action<string, JDictionary> complete)
        {
            // When disabled, every verb, known or not, gets a NotEnabled reply and counts as
            // handled, so the caller does not go on to look for another handler.
            if (!enabled)
            {
                complete("NotEnabled", null);
                return true;
            }
            switch (verb)
            {
                case "get_manifest":
                    _GetManifest(bits, complete);
                    return true;
                case "set_override":
                    _SetOverride(bits, request, overridesChanged, complete);
                    return true;
                case "clear_override":
                    _ClearOverride(bits, request, overridesChanged, complete);
                    return true;
                // An unknown verb returns false without calling complete, which leaves the reply
                // to the caller.
                default:
                    return false;
            }
        }

        private static void _GetManifest(BitsService bits, Action<string, JDictionary> complete)
        {
            var bitsObj = new JList();
            // Each manifest entry is wire-encoded in the service's order and sent back as a list
            // under "bits".
            foreach (var entry in bits.GetManifest())
                bitsObj.Add(BitsWire.EncodeManifestEntry(entry));
            complete("Success", new JDictionary {["bits"] = bitsObj});
        }

        private static void _SetOverride(BitsService bits, JDictionary request, Action overridesChanged,
            Action<string, JDictionary> complete)
        {
            var path = request.GetString("path");
            // Only what the service exposes is reachable.
            if (!bits.GetManifest().Any(e => e.Path == path))
            {
                Log.WriteDebug("[roonapi/bits] set_override rejected: '{0}' is not declared", path);
                complete("UndeclaredPath", null);
                return;
            }
            // The declared check runs first, so a path that is both undeclared and protected is
            // answered UndeclaredPath.
            if (BitsEditorGate.IsProtectedPath(path))
            {
                Log.WriteDebug("[roonapi/bits] set_override rejected: '{0}' is protected", path);
                complete("ProtectedPath", null);
                return;
            }
            // The listeners are told only after the override is in place, and the reply carries
            // the encoded state of this one path alone.
            bits.SetOverride(path, request.GetOptObject("value"));
            overridesChanged();
            complete("Success", WithStored(bits, new JDictionary {
                ["bits"] = BitsWire.EncodeState(bits.StateOf(new[] { path }))
            }));
        }

        private static void _ClearOverride(BitsService bits, JDictionary request, Action overridesChanged,
            Action<string, JDictionary> complete)
        {
            var path = request.GetString("path");
            var subtree = request.GetOptBool("subtree") ?? false;
            // Only the requested path is checked here; for a subtree, the protected paths beneath
            // it are filtered out below instead of failing the whole request.
            if (BitsEditorGate.IsProtectedPath(path))
            {
                Log.WriteDebug("[roonapi/bits] clear_override rejected: '{0}' is protected", path);
                complete("ProtectedPath", null);
                return;
            }
            // A subtree reset clears the overrides under the path one by one and leaves the protected ones.
            var root = path.TrimEnd('.');
            // Example: path "a.b." trims to root "a.b", which matches "a.b" and "a.b.x" but not
            // "a.bc". An empty root, from "" or ".", matches every overridden path. Each match is
            // cleared on its own, and the returned lists are joined.
            var cleared = !subtree ? bits.ClearOverride(path)
                : BitsRuntime.OverriddenPaths().Where(p => (root.Length == 0 || p == root || p.StartsWith(root + ".", StringComparison.Ordinal))
                    && !BitsEditorGate.IsProtectedPath(p)).SelectMany(p => bits.ClearOverride(p)).ToList();
            // Listeners are told only when at least one override was actually cleared.
            if (cleared.Count > 0)
                overridesChanged();
            var arr = new JList();
            foreach (var clearedPath in cleared)
                arr.Add(clearedPath);
            complete("Success", WithStored(bits, new JDictionary { ["cleared"] = arr }));
        }

        /// <summary>
        /// The reply gains "stored": false only for a service that does not keep its overrides;
        /// otherwise the key is left out rather than set to true.
        /// </summary>
        private static JDictionary WithStored(BitsService bits, JDictionary reply)
        {
            // Flags the reply when the service does not keep its overrides.
            if (!bits.StoresOverrides)
                reply["stored"] = false;
            return reply;
        }
    }
}
