/*
 * Value records a bits manifest is built from. An Entry holds one bit's type, description, unit,
 * default as JSON, its older Generation paths and optional bounds and allowed values. A Retired
 * holds a path with its reason.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.BitsManagement.Contracts
{
    public static partial class BitsManifest
    {
        public readonly record struct Generation(string Path, string Tag, string Reason);

        /// <summary>
        /// Every parameter after Older defaults to null or false, so a caller names only the
        /// bounds, step, sentinel or values that apply to the bit.
        /// </summary>
        public readonly record struct Entry(
            string Path,
            string Type,
            string Description,
            string Unit,
            string DefaultJson,
            IReadOnlyList<Generation> Older,
            double? RangeMin = null,
            double? RangeMax = null,
            double? ClampMin = null,
            double? ClampMax = null,
            double? Step = null,
            double? ClampSentinel = null,
            IReadOnlyList<string> Values = null,
            bool RestartRequired = false);

        public readonly record struct Retired(string Path, string Reason);
    }
}
