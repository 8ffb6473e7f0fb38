using Base;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Zalsabex.Broker.Music
{
    // Engine for the album "alternate versions" consolidation.
    public static class LibraryAlternateVersions
    {
        // Build the consolidation partition from materialized albums.
        //   duplicateof       == album.DuplicateOf != null, the engine's existing "alternate versions".
        //   sourceid identity == albums that share a source id are linked to each other.
        // The sourceid view is only collected when requireingroup is false.
        public static Dictionary<T, HashSet<T>> BuildPartition<T>(IEnumerable<T> albums, Func<T, T?> duplicateOf, Action<T, Action<long>> forEachSourceId, bool requireingroup) where T : class
        {
            // Edges are (album, partner) pairs, and the set drops repeated pairs. Only albums that
            // appear in at least one edge end up in the result, so an album with no duplicate and
            // no shared source id gets no entry.
            var edges = new HashSet<(T, T)>();

            // Maps each source id to the albums that reported it. An album that reports the same
            // id twice still appears once.
            var bysid = new Dictionary<long, CheapSet<T>>();
            T? current = null;
            // The callback cannot take the album as a parameter, so it reads it from current,
            // which is set just before forEachSourceId runs.
            Action<long> note = sid =>
            {
                // For a new sid, TryGetValue leaves set at its default. The set is stored back
                // after Add so the dictionary keeps the updated value.
                bysid.TryGetValue(sid, out var set);
                set.Add(current!);
                bysid[sid] = set;
            };

            foreach (var album in albums)
            {
                var target = duplicateOf(album);
                if (target != null)
                {
                    edges.Add((album, target));
                }

                if (!requireingroup)
                {
                    current = album;
                    forEachSourceId(album, note);
                }
            }

            // Linking every album of a sid to the first one is enough to put them all in one
            // group. For A, B, C sharing a sid, the edges (A,B) and (A,C) make the group {A,B,C}.
            foreach (var kv in bysid)
            {
                T? first = null;
                foreach (var album in kv.Value)
                {
                    if (first == null)
                    {
                        first = album;
                    }
                    else
                    {
                        edges.Add((first, album));
                    }
                }
            }

            return Coalesce(edges);
        }

        // Coalesce alternate edges into shared groups (an album in several edges joins all their groups):
        //   one endpoint already in a group: the other endpoint is ADDED to that group;
        //   both unaffiliated: a new shared group;
        //   both in groups: merged.
        // Group identity = the returned HashSet (reference-equal across anchors).
        public static Dictionary<T, HashSet<T>> Coalesce<T>(IEnumerable<(T View, T Target)> edges) where T : class
        {
            var g = new Dictionary<T, HashSet<T>>();
            foreach (var (a, b) in edges)
            {
                g.TryGetValue(a, out var ga);
                g.TryGetValue(b, out var gb);
                // Both endpoints are already grouped, so every member of gb is pointed at ga. When
                // ga and gb are the same set, this just re-adds and reassigns the same members.
                if (ga != null && gb != null)
                {
                    ga.AddAll(gb);
                    foreach (var x in gb) g[x] = ga;
                }
                else if (ga != null)
                {
                    ga.Add(b);
                    g[b] = ga;
                }
                else if (gb != null)
                {
                    gb.Add(a);
                    g[a] = gb;
                }
                else
                {
                    var group = new HashSet<T> { a, b };
                    g[a] = g[b] = group;
                }
            }

            return g;
        }
    }
}
