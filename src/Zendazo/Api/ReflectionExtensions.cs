using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;

namespace Zendazo.Api
{
    /// <summary>
    /// Per-(type, field) memoization of reflection lookups. Every cached value is
    /// type-determined, so caching can never change a result — only how often the
    /// reflection registry is walked.
    /// </summary>
    internal static class ReflectionExtensions
    {
        // Count of chain walks that missed the cache (how many reflection-registry
        // walks ran).
        internal static long ChainWalks;

        private static readonly ConcurrentDictionary<(Type type, string name), FieldInfo> _fieldCache =
            new ConcurrentDictionary<(Type, string), FieldInfo>();

        /// <summary>
        /// Searches for a private instance field by walking up the type chain.
        /// Caches results, a miss included; returns null if not found.
        /// </summary>
        public static FieldInfo GetInstanceField(this Type type, string name)
        {
            // The cache key is the exact (type, name) pair, so two derived types sharing one base
            // field each get their own entry.
            return _fieldCache.GetOrAdd((type, name), key =>
            {
                // The counter counts factory runs. Under a race, two threads can both walk for the
                // same key, so it can exceed the number of distinct keys.
                Interlocked.Increment(ref ChainWalks);
                for (Type t = key.type; t != null; t = t.BaseType)
                {
                    // Only non-public instance fields are searched. A public field of that name is
                    // never found, and its miss is cached as null.
                    FieldInfo field = t.GetField(key.name, BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field != null) return field;
                }
                return null;
            });
        }
    }
}
