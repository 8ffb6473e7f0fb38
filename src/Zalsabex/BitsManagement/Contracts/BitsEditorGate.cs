using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace Zalsabex.BitsManagement.Contracts
{
    /// <summary>
    /// Whether a surface may let its user change the bits.
    ///
    /// The door is the bit at <see cref="Path"/>: a debug build is always allowed, otherwise
    /// the base layer has to hold <c>true</c> for it.
    /// </summary>
    public static class BitsEditorGate
    {
        /// <summary>
        /// The gate bit itself is also protected, so the editor cannot open its own door.
        /// </summary>
        internal const string Path = "zalsabex.base.bits_editor.allowed";

        /// <summary>
        /// Exact matches only; compared with ordinal equality.
        /// </summary>
        internal static readonly IReadOnlyList<string> ProtectedPaths = new[]
        {
            "zalsabex.base.bits_editor.allowed",
            "zalsabex.broker.update_url",
            "zalsabex.client.webui_base_url",
        };

        /// <summary>A per-client endpoint, carrying that client's own URL.</summary>
        const string ServicePrefix = "zalsabex.broker.services.";
        /// <summary>
        /// Together with ServicePrefix: any path beginning "zalsabex.broker.services." and ending
        /// "_base_url" is protected, at any depth.
        /// </summary>
        const string BaseUrlSuffix = "_base_url";

        /// <summary>
        /// Whether <paramref name="path"/> is something an editor must not offer.
        /// </summary>
        public static bool IsProtectedPath(string path) =>
            ProtectedPaths.Contains(path)
                || (path.StartsWith(ServicePrefix, StringComparison.Ordinal) && path.EndsWith(BaseUrlSuffix, StringComparison.Ordinal));

        /// <summary>
        /// Whether this surface may offer an editor at all.
        /// <list type="bullet">
        ///   <item><description>Debug build: always.</description></item>
        ///   <item><description>Otherwise: when the base layer holds <c>true</c> for <see cref="Path"/>.</description></item>
        /// </list>
        /// </summary>
        public static bool IsAllowed => Evaluate(IsDebugBuild, Bits.LayersOf(Path));

        /// <summary>
        /// Only the cloud layer holding boolean true opens the gate; a string "true" or an override
        /// layer does not.
        /// </summary>
        internal static bool Evaluate(bool debugBuild, IReadOnlyList<KeyValuePair<BitProvenance, object>> layers) =>
            debugBuild
            || layers.Any(layer => layer.Key == BitProvenance.Cloud && layer.Value is true);

        /// <summary>
        /// Constant false, so IsAllowed rests on the base layer alone.
        /// </summary>
        const bool IsDebugBuild = false;
    }
}
