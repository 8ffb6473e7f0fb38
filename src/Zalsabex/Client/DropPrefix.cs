/*
 * Computes how many leading characters a set of local paths share as whole directory segments,
 * skipping any http, https or zalsabex URL; returns 0 when no local path remains.
 */
using System;
using System.Collections.Generic;

using Base;

namespace Zalsabex.Client
{
    public static class DropPrefix
    {
        public static int CommonLength(IEnumerable<string> pathsOrUrls)
        {
            List<string[]> paths = new List<string[]>();
            int mindepth = int.MaxValue;

            foreach (string s in pathsOrUrls)
            {
                // Lowercasing only serves the scheme test; segments are compared below with their
                // original case.
                string s2 = s.ToLowerInvariant();

                // ignore URLs
                if (s2.StartsWith("http://", StringComparison.Ordinal) == false && s2.StartsWith("https://", StringComparison.Ordinal) == false && s2.StartsWith("zalsabex://", StringComparison.Ordinal) == false)
                {
                    var parts = s.Split(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
                    mindepth = Math.Min(parts.Length, mindepth);
                    paths.Add(parts);
                }
            }

            if (paths.Count == 0)
                return 0;

            var first = paths[0];
            int prefixlen = 0;
            // Stopping at mindepth minus one keeps the last segment, the file name, out of the
            // prefix; for "a/b/x.mp3" and "a/b/y.mp3", levels 0 and 1 match, giving 2 + 2 = 4, the
            // length of "a/b/".
            for (int level = 0; level < mindepth - 1; level++)
            {
                foreach (var p in paths)
                {
                    if (p[level] != first[level])
                        return prefixlen;
                }

                prefixlen = prefixlen + first[level].Length + 1;
            }

            return prefixlen;
        }
    }
}
